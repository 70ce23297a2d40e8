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
            return StartStandIn(type, accessory => accessory.Lights["lights"][0]["on"] = 1);
        }

        /// <summary>
        /// A started accessory stand-in on 127.0.0.1, prepared before it starts. Its ports are found
        /// free and bound only when it starts, and another test's listener can take one in between:
        /// then it is made again on other ports.
        /// </summary>
        public static AccessoryStandInServer StartStandIn(string type, Action<AccessoryStandInServer> prepare = null)
        {
            for (int attempt = 1; ; attempt++)
            {
                var standIn = new AccessoryStandInServer(FreePort(), type);
                prepare?.Invoke(standIn);
                try
                {
                    standIn.Start();
                    return standIn;
                }
                catch (Exception e) when (attempt < 10 && (e is SocketException || e is HttpListenerException))
                {
                    standIn.Dispose();
                }
            }
        }
    }
}
