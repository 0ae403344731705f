using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
namespace Example
{
	/// <summary>
	///   Hosts this folder as an ASP.NET application in-process and requests Default.aspx a few
	///   times, seconds apart, writing each response to the console.
	/// </summary>
	public class Program : MarshalByRefObject
	{
		public static void Main()
		{
			// The program lies in bin/ of the folder it hosts.
			string root = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location));
			var host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", root);
			for (int i = 1; i <= 3; i++)
			{
				if (i > 1)
					Thread.Sleep(2000);
				Console.WriteLine("Request " + i + ":\n" + host.Request("Default.aspx").Trim() + "\n");
			}
		}

		/// <summary>
		///   Requests <paramref name="page"/> in the hosted application and returns the response.
		/// </summary>
		public string Request(string page)
		{
			var writer = new StringWriter();
			HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", writer));
			return writer.ToString();
		}
	}
}
