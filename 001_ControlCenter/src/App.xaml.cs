using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using ControlCenter.Models;
using Obvoto.BaseClasses;

namespace ControlCenter
{
    /// <summary>
    /// The program. Its static members serve the whole program: the settings and the log.
    /// Keep its fields free of WPF types, so that the static members also run where WPF does not.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            CurrentApp = this;
        }

        public static App CurrentApp { get; private set; }

        /// <summary>
        /// The settings; the start loads them with Initialize().
        /// </summary>
        public static SettingsContainer AppSettings { get; } = new SettingsContainer();

        /// <summary>
        /// Writes one line to the log file: the settings' LogFile once the settings are
        /// initialised, Log's own file before.
        /// </summary>
        public static void TraceLine(TraceLevel level, string message)
        {
            string logFile = AppSettings.LogFile;
            if (!string.IsNullOrEmpty(logFile) && Log.Instance.FilePath != logFile)
            {
                Log.Instance.FilePath = logFile;
            }

            Log.Instance.TraceLine(level, message);
        }

        public static void TraceIn([CallerMemberName] string member = "") => TraceLine(TraceLevel.Verbose, "-> " + member);

        public static void TraceOut([CallerMemberName] string member = "") => TraceLine(TraceLevel.Verbose, "<- " + member);

        /// <summary>
        /// Names of the Windows device-property system that the DNS-SD watcher asks for.
        /// </summary>
        public static class PropertySystemNameNamespace
        {
            public const string ServiceType = "System.Devices.Dnssd.ServiceName";
            public const string IPAddresses = "System.Devices.IpAddress";
            public const string HostName = "System.Devices.Dnssd.HostName";
            public const string TxtEntry = "System.Devices.Dnssd.TextAttributes";
            public const string IsEnabled = "System.Devices.AepService.IsEnabled";
            public const string anyDotLocalSuffix = ".local";
        }
    }
}
