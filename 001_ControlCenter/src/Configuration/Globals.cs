using System;
using System.Diagnostics;
using System.Net.Http.Headers;

namespace ControlCenter.Configuration
{
    /// <summary>
    /// Constants of the program: folder and file names under the settings folder, scene ids,
    /// throttling intervals, discovery names and the HTTP user agent.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The three built-in scenes, in the order of Defaults.Default1 to Default3.
        /// </summary>
        public static readonly string[] LightStripSceneDefaultIds =
        {
            "com.elmetec.cc.sc.rainbow",
            "com.elmetec.cc.sc.sunset",
            "com.elmetec.cc.sc.aurora",
        };

        /// <summary>
        /// An accessory added by IP address stands under this id and name until it answers with
        /// its own.
        /// </summary>
        public const string AddIpPlaceholderDeviceID = "AddIpPlaceholderDevice";
        public const string AddIpPlaceholderDeviceName = "AddIpPlaceholderDevice";
        public const string AddIpDeviceNameInUI = "Accessory";

        public const bool LightsThrottlingIntermediateSteps = true;
        public const int LightsThrottlingMs = 100;
        public const int SceneThrottlingMs = 300;

        public static readonly ProductInfoHeaderValue HttpUserAgent =
            new ProductInfoHeaderValue("ControlCenter", typeof(Globals).Assembly.GetName().Version.ToString());

        public static readonly TimeSpan WiFiDiscoverySearchInterval = TimeSpan.FromSeconds(30);

        public const string SettingsFilename = "settings.xml";
        public const string LogFolder = "Logs";
        public const string LogFilename = "ControlCenter.log";
        public const string WERCrashDumpFolder = "CrashDumps";
        public const string SentryCacheFolder = "SentryCache";
        public const string LightStripScenesFolder = "Scenes";
        public const string LightStripProScenesFolder = "ProScenes";

        /// <summary>
        /// Folders and files beside the program's executable.
        /// </summary>
        public const string LICENSES_FOLDER = "Licenses";
        public const string FirmwareFolderName = "Firmware";
        public const string KEY_LIGHT_FIRMWARE_FILE = "KeyLight.odm";

        /// <summary>
        /// DNS-SD service type that the accessories announce.
        /// </summary>
        public const string BonjourDiscoveryTypeObvoto = "_elg._tcp";

        /// <summary>
        /// The update manifest that 003's AutoUpdate reads (its XML root "Update"). The host is a
        /// placeholder: the repository holds none.
        /// </summary>
        public static string UpdateManifestUrl = "https://updates.vendor.example/controlcenter/update.xml";

        public static class HelpLink
        {
            public const string BaseUrl = "https://help.vendor.example/";

            /// <summary>
            /// Opens the help page of the key in the default browser.
            /// </summary>
            public static void Open(string key)
            {
                Process.Start(new ProcessStartInfo(BaseUrl + Uri.EscapeDataString(key)) { UseShellExecute = true });
            }
        }
    }
}
