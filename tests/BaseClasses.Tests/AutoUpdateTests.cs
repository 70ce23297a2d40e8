/*
 * Serves a fixed update manifest from an HttpListener on a free loopback port and runs the
 * library's update check against it. The manifest offers release 1.5.0 and beta 2.0.0, each
 * linking to release notes. The check shows nothing beyond true or false, so the tests read which
 * paths the server was asked for. A fetch of a notes page shows that an update was offered and its
 * dialog was being built. The serving loop records each request on a pool thread and ends when
 * Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BaseClasses.Tests
{
	public class AutoUpdateTests : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly string baseUrl;
		private readonly List<string> requests = new List<string>();

		public AutoUpdateTests()
		{
			// Port 0 makes the OS pick a free port, and the probe is stopped at once so that the
			// HttpListener can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			baseUrl = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(baseUrl);
			listener.Start();
			Task.Run(ServeAsync);
		}

		public void Dispose()
		{
			listener.Close();
		}

		private string Manifest => @"<Update>
  <Release Enabled=""true"" Version=""1.5.0""><DownloadUrl>" + baseUrl + @"setup.exe</DownloadUrl>
    <ReleaseNotes><LocalizedText Default=""true"" Language=""English"" Url=""" + baseUrl + @"notes/release"" /></ReleaseNotes></Release>
  <Beta Enabled=""true"" Version=""2.0.0""><DownloadUrl>" + baseUrl + @"setup-beta.exe</DownloadUrl>
    <ReleaseNotes><LocalizedText Default=""true"" Language=""English"" Url=""" + baseUrl + @"notes/beta"" /></ReleaseNotes></Beta>
</Update>";

		/// <summary>Serves the manifest at /update.xml and release notes under /notes/; anything else is 404.</summary>
		private async Task ServeAsync()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				// Closing the listener in Dispose makes the pending GetContextAsync throw, which
				// ends this loop.
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				lock (requests) requests.Add(context.Request.Url.PathAndQuery);
				string path = context.Request.Url.AbsolutePath;
				string body = path == "/update.xml" ? Manifest : path.StartsWith("/notes/") ? "<p>notes</p>" : null;
				context.Response.StatusCode = body == null ? 404 : 200;
				byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		/// <summary>
		/// The second address is the fallback manifest, and error must stay false even when the
		/// first address gives 404.
		/// </summary>
		private bool Check(string url, string currentVersion, ref string skipVersion, bool mandatoryAndBetaOnly, bool includeBeta)
		{
			bool error = false;
			bool result = new Obvoto.BaseClasses.AutoUpdate.AutoUpdate("English").CheckForUpdates(
				url, baseUrl + "update.xml", "Product", null, currentVersion, ref skipVersion, mandatoryAndBetaOnly, includeBeta, false, false, false, ref error);
			Assert.False(error);
			return result;
		}

		[Fact]
		public void CheckForUpdates_NoNewerVersion_FalseWithoutDialog_FallbackUrlUsed()
		{
			string skip = "";
			// The current 1.5.0 equals the release and the beta is not asked for, so nothing is
			// newer. The primary address gives 404, and the fallback is tried after it.
			Assert.False(Check(baseUrl + "missing.xml", "1.5.0", ref skip, false, false));
			Assert.StartsWith("/missing.xml?", requests[0]);
			Assert.StartsWith("/update.xml?", requests[1]);
			Assert.Contains("language=", requests[1]);
			// a newer release that the user skipped is no update either
			requests.Clear();
			skip = "1.5.0";
			Assert.False(Check(baseUrl + "update.xml", "1.0.0", ref skip, false, false));
			Assert.DoesNotContain(requests, request => request.StartsWith("/notes/"));
			// a newer beta is not offered when only mandatory and beta updates are asked for
			skip = "";
			Assert.False(Check(baseUrl + "update.xml", "1.0.0", ref skip, true, true));
			Assert.DoesNotContain(requests, request => request.StartsWith("/notes/"));
		}

		[Fact]
		public void CheckForUpdates_NewerRelease_OpensTheUpdateDialogForIt()
		{
			string skip = "";
			// The dialog is a WPF window, which does not run here: the check is seen fetching the
			// release notes it shows, then failing to open it.
			Record.Exception(() => Check(baseUrl + "update.xml", "1.0.0", ref skip, false, false));
			Assert.Contains("/notes/release", requests);
			Assert.DoesNotContain("/notes/beta", requests);

			requests.Clear();
			// With the beta included, 2.0.0 is newer than both the current 1.0.0 and the release,
			// so the beta's notes are fetched.
			Record.Exception(() => Check(baseUrl + "update.xml", "1.0.0", ref skip, false, true));
			Assert.Contains("/notes/beta", requests);
		}
	}
}
