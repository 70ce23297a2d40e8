using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AccessoryStandIn;

// The test classes share the process-wide App.AppSettings (its accessory list, which discovery
// follows and the tests change, and its file), Loc and the "pack" scheme: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ControlCenter.Tests
{
    /// <summary>
    /// What the start does before the main view model runs, for tests: the settings (in a folder of
    /// the test run, see AccessoryTests) and the string tables. The pipe of the pipe control lives in
    /// a temporary folder of the run, so that parallel runs on one machine do not share it.
    /// </summary>
    internal static class AppTestSetup
    {
        private static readonly object InitLock = new object();
        private static bool initialized;

        public static void InitializeApp()
        {
            AccessoryTests.StartProgramSettings();
            lock (InitLock)
            {
                if (initialized)
                {
                    return;
                }

                var folder = Path.Combine(Path.GetTempPath(), "ControlCenter.Tests." + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                Environment.SetEnvironmentVariable("TMPDIR", folder);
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
