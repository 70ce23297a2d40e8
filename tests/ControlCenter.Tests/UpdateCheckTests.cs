using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ControlCenter.Configuration;
using ControlCenter.ViewModels;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The main view model's update check, joined to AutoUpdate as the start joins it, against an
    /// update manifest served on 127.0.0.1.
    /// </summary>
    public class UpdateCheckTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl = "http://127.0.0.1:" + AppTestSetup.FreePort() + "/";
        private readonly List<string> requests = new List<string>();
        private string releaseVersion;

        public UpdateCheckTests()
        {
            AppTestSetup.InitializeApp();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task.Run(ServeAsync);
            Globals.UpdateManifestUrl = baseUrl + "update.xml";
        }

        public void Dispose()
        {
            listener.Close();
            App.AppSettings.AutoUpdate_LastSkippedUpdate = "";
        }

        /// <summary>Serves the manifest with releaseVersion at /update.xml and its release notes at /notes.</summary>
        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                lock (requests) requests.Add(context.Request.Url.AbsolutePath);
                string body = context.Request.Url.AbsolutePath == "/notes" ? "notes" : @"<Update><Release Enabled=""true"" Version=""" + releaseVersion
                    + @"""><DownloadUrl>" + baseUrl + @"setup.exe</DownloadUrl><ReleaseNotes><LocalizedText Default=""true"" Language=""English"" Url=""" + baseUrl + @"notes"" /></ReleaseNotes></Release></Update>";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        [Fact]
        public void NewerVersionOpensTheUpdateWindow_EqualOrSkippedOneDoesNot()
        {
            var viewModel = new MainViewModel();
            viewModel.OnCheckForUpdates += viewModel.RunUpdateCheck;
            var version = typeof(MainViewModel).Assembly.GetName().Version;
            Assert.True(version > new Version(0, 0));

            releaseVersion = version.ToString();
            viewModel.CheckForUpdates(false, false, false, true, false);
            Assert.Contains("/update.xml", requests);
            Assert.DoesNotContain("/notes", requests);
            Assert.False(viewModel.IsNewSoftwareUpdateAvailable);

            // A newer release: AutoUpdate fetches its notes for the window, which is WPF and does not open here.
            releaseVersion = new Version(version.Major + 1, 0).ToString();
            Record.Exception(() => viewModel.CheckForUpdates(false, false, false, true, false));
            Assert.Contains("/notes", requests);

            // The version the user skipped (kept in the settings) is not offered again.
            requests.Clear();
            App.AppSettings.AutoUpdate_LastSkippedUpdate = releaseVersion;
            viewModel.CheckForUpdates(false, false, false, true, false);
            Assert.Contains("/update.xml", requests);
            Assert.DoesNotContain("/notes", requests);
            Assert.False(viewModel.IsNewSoftwareUpdateAvailable);
        }
    }
}
