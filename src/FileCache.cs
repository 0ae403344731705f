using System;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.IO;
namespace WebCacheHelper
{
	/// <summary>
	///   Provides a series of methods for tracking changes in the files that they cache and
	///   methods to simulate the functionality of "File.*" and "Server.MapPath" without going to
	///   the file system to determine the result each time.
	/// </summary>
	public class FileCache
	{
		/// <summary>
		///   How long  the results of the cache type methods are to be kept before refreshing them
		///   from the file system to check for changes in the files being cached.
		/// </summary>
		public static TimeSpan Duration = new TimeSpan(1, 0, 0);

		/// <summary>
		///   A method that takes a relative path and returns an absolute path and simulates
		///   <see cref="HostingEnvironment.MapPath"/> with a cached result.
		/// </summary>
		/// <param name="relativePath">The relative/virtual path.</param>
		/// <returns>
		///   The absolute path mapped to <paramref name="relativePath"/>.
		/// </returns>
		public static string MapPath(string relativePath)
		{
			// The prefix keeps mapped paths apart from ReadAllText entries that have the same
			// string as key.
			string key = "MapPath_" + relativePath;
			string result = (string)HttpRuntime.Cache[key];

			// An empty or null result is treated as a miss, so it is looked up again on every
			// call.
			if (string.IsNullOrEmpty(result))
			{
				result = HostingEnvironment.MapPath(relativePath);
				// Duration is applied as sliding expiry, so a path read at least once an hour
				// stays cached.
				HttpRuntime.Cache.Insert(key, result, null, Cache.NoAbsoluteExpiration, FileCache.Duration, CacheItemPriority.Normal, null);
			}

			return result;
		}
		
		/// <summary>
		///   A method that simulates <see cref="File.ReadAllText(string)"/> with a cached result.
		/// </summary>
		/// <param name="path">The path of the file to be read into a string.</param>
		/// <returns>The contents of the file at <paramref name="path"/> as a string.</returns>
		public static string ReadAllText(string path)
		{
			string key = "ReadAllText_" + path;
			string result = (string)HttpRuntime.Cache[key];

			// An empty file caches an empty string, which counts as a miss, so it is read from
			// disk on each call.
			if (string.IsNullOrEmpty(result))
			{
				// The dependency is created before the file is read, so a change made during the
				// read still evicts the entry.
				CacheDependency cacheDependency = new CacheDependency(path);
				try
				{
					result = File.ReadAllText(path);
				}
				catch
				{
					// A file that can't be read is not cached, so its dependency is released.
					cacheDependency.Dispose();
					throw;
				}
				// Low priority lets cached file contents be evicted before most other entries
				// under memory pressure.
				HttpRuntime.Cache.Insert(key, result, cacheDependency, Cache.NoAbsoluteExpiration, FileCache.Duration, CacheItemPriority.Low, null);
			}

			return result;
		}

		/// <summary>
		///   Method that takes a relative path and simulates
		///   <see cref="HostingEnvironment.MapPath"/> with a cached result and simulates
		///   <see cref="File.ReadAllText(string)"/> with a cached result.
		/// </summary>
		/// <param name="relativePath">The relative path.</param>
		/// <returns>The contents of a file as a string.</returns>
		public static string ReadAllTextRelative(string relativePath)
		{
			return FileCache.ReadAllText(FileCache.MapPath(relativePath));
		}
	}
}
