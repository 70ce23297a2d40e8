using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AccessoryStandIn;

namespace ControlCenter.Tests
{
    /// <summary>
    /// What the start does before the main view model runs, for tests: the settings (in a folder of
    /// the test run, not the user's) and the string tables. The temporary folder of the run also
    /// holds the named pipe, so that parallel runs on one machine do not share it.
    /// </summary>
    internal static class AppTestSetup
    {
        private static readonly object InitLock = new object();
        private static bool initialized;

        public static void InitializeApp()
        {
            lock (InitLock)
            {
                if (initialized)
                {
                    return;
                }

                // WPF registers the "pack" scheme of the models' icon URIs when it loads.
                if (!UriParser.IsKnownScheme("pack"))
                {
                    UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
                }

                var folder = Path.Combine(Path.GetTempPath(), "ControlCenter.Tests." + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
                Environment.SetEnvironmentVariable("TMPDIR", folder);
                App.AppSettings.Initialize();
                App.AddStringTables();
                initialized = true;
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A started accessory stand-in on 127.0.0.1 with its light on.
        /// </summary>
        public static AccessoryStandInServer StartAccessory(string type = "KeyLight")
        {
            var accessory = new AccessoryStandInServer(FreePort(), type);
            accessory.Lights["lights"][0]["on"] = 1;
            accessory.Start();
            return accessory;
        }
    }
}
