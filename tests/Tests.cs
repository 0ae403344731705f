using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Xunit;
namespace WebCacheHelper.Tests
{
	/// <summary>
	///   Runs a job inside an ASP.NET application hosted over a temporary folder, in an
	///   AppDomain of its own, with a request to map paths with.
	/// </summary>
	public class Host : MarshalByRefObject
	{
		/// <summary>
		///   Hosts a new application over a new temporary folder, <paramref name="root"/>.
		/// </summary>
		public static Host Create(out string root)
		{
			root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string bin = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;
			foreach (string dll in new[] { typeof(Host).Assembly.Location, typeof(FileCache).Assembly.Location })
				File.Copy(dll, Path.Combine(bin, Path.GetFileName(dll)));
			return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", root);
		}

		/// <summary>
		///   Runs <paramref name="job"/> in the hosted application and returns its result.
		/// </summary>
		public string Run(Func<string> job)
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", TextWriter.Null));
			return job();
		}
	}

	/// <summary>
	///   One test a job of the library, through its public classes.
	/// </summary>
	public class Tests
	{
		/// <summary>
		///   Polls <paramref name="done"/> for up to five seconds.
		/// </summary>
		private static bool Within(Func<bool> done)
		{
			for (int i = 0; i < 50 && !done(); i++)
				Thread.Sleep(100);
			return done();
		}

		[Fact]
		public void CacheStoresTypedValueByName()
		{
			string name = Guid.NewGuid().ToString();
			new Cache<string>(name).Value = "v";
			Assert.Equal("v", new Cache<string>(name).Value);
			Assert.Equal(0, new Cache<int>(name).Value);
			Assert.Null(new Cache<string>(Guid.NewGuid().ToString()).Value);
			var own = new Cache<string>();
			own.Value = "v";
			Assert.Equal("v", own.Value);
			Assert.Null(new Cache<string>().Value);
		}

		[Fact]
		public void SlidingCacheDropsValueAfterWindowWithoutReads()
		{
			// Mono drops sliding entries only from a timer that other entries stall: use a new AppDomain.
			string root;
			Assert.Equal("v,", Host.Create(out root).Run(() =>
			{
				var cache = new Cache<string>(TimeSpan.FromSeconds(1));
				cache.Value = "v";
				Thread.Sleep(500);
				string kept = cache.Value;
				Thread.Sleep(2500);
				return kept + "," + cache.Value;
			}));
		}

		[Fact]
		public void AbsoluteCacheDropsValueAfterTime()
		{
			var cache = new Cache<string>(Guid.NewGuid().ToString(), DateTime.Now.AddMilliseconds(500));
			cache.Value = "v";
			Assert.Equal("v", cache.Value);
			Thread.Sleep(1000);
			Assert.Null(cache.Value);
		}

		[Fact]
		public void IntervalCacheRefreshesFromFactory()
		{
			int n = 0;
			var cache = new Cache<int>(TimeSpan.FromMilliseconds(200), () => ++n);
			Assert.Equal(1, cache.Value);
			Assert.True(Within(() => cache.Value > 1));
			// A tick whose factory throws keeps the last value, and the next tick refreshes it.
			int m = 0;
			var failing = new Cache<int>(TimeSpan.FromMilliseconds(200), () => ++m == 2 ? throw new InvalidOperationException() : m);
			Assert.Equal(1, failing.Value);
			Assert.True(Within(() => failing.Value == 3));
			var named = new Cache<string>(Guid.NewGuid().ToString(), TimeSpan.FromMilliseconds(200), null);
			named.Value = "a";
			named.Value = "b";
			Thread.Sleep(500);
			Assert.Equal("b", named.Value);
		}

		[Fact]
		public void FileCacheMapsPath()
		{
			string root;
			Host host = Host.Create(out root);
			Assert.Equal(Path.Combine(root, "file.txt"), host.Run(() => FileCache.MapPath("~/file.txt")));
		}

		[Fact]
		public void FileCacheReadsChangedFile()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "one");
			Assert.Equal("one", FileCache.ReadAllText(path));
			File.WriteAllText(path, "second");
			Assert.True(Within(() => FileCache.ReadAllText(path) == "second"));
		}

		[Fact]
		public void FileCacheReadsRelativeFile()
		{
			string root;
			Host host = Host.Create(out root);
			File.WriteAllText(Path.Combine(root, "file.txt"), "text");
			Assert.Equal("text", host.Run(() => FileCache.ReadAllTextRelative("~/file.txt")));
		}

		[Fact]
		public void SessionStoresValueByName()
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
			SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("id",
				new SessionStateItemCollection(), null, 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			new Session<string>("name").Value = "v";
			Assert.Equal("v", new Session<string>("name").Value);
			Assert.Null(new Session<string>().Value);
		}
	}
}
