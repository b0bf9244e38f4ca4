/*
 * Walks up from the test binaries to the first folder holding serve.sh and takes its example
 * folder as the site. The constructor lets the OS pick a free loopback port, starts serve.sh with
 * that port in PORT and records all its output. It then polls a script handler every 500 ms until
 * it answers with success. It gives up when the process exits or three minutes pass, and then
 * stops the server and throws with the recorded output. xUnit creates the fixture once for every
 * class in the "site" collection, so those tests share one server and one client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SyriVex.Web.Tests
{
	//starts the example site with the README's start command on a free loopback port, and stops it at the end
	public class SiteFixture : IDisposable
	{
		public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
		public static readonly string Site = Path.Combine(Root, "example");

		readonly Process server;
		readonly StringBuilder output = new StringBuilder();

		public HttpClient Client { get; private set; }

		public SiteFixture()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Port 0 lets the OS choose; the listener is stopped so the server can bind that port.
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var start = new ProcessStartInfo("bash", "serve.sh") { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			start.EnvironmentVariables["PORT"] = port.ToString();
			server = Process.Start(start);
			// Both streams raise events on other threads, so they append to one buffer under a
			// lock.
			server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			server.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			server.BeginOutputReadLine();
			server.BeginErrorReadLine();

			// Redirects are not followed, so tests see the 302 itself. The cookie container keeps
			// the token cookie between the GET of a page and its POST.
			Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }) { BaseAddress = new Uri("http://127.0.0.1:" + port + "/") };
			for (var until = DateTime.Now.AddMinutes(3); ; Thread.Sleep(500))
			{
				try
				{
					if (Client.GetAsync("scripts.cpn?js=/Scripts/site.js").Result.IsSuccessStatusCode)
						return;
				}
				catch (AggregateException) { }

				if (server.HasExited || DateTime.Now > until)
				{
					// Stops the server before the exception leaves the constructor.
					Dispose();
					throw new InvalidOperationException("The site did not start:\n" + output);
				}
			}
		}

		static string FindRoot(string dir)
		{
			while (!File.Exists(Path.Combine(dir, "serve.sh")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			return dir;
		}

		public void Dispose()
		{
			if (!server.HasExited)
				Process.Start("kill", "-TERM " + server.Id).WaitForExit();
			server.WaitForExit(30000);
		}
	}

	/// <summary>
	/// Binds the name used in [Collection("site")] to one shared SiteFixture.
	/// </summary>
	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
