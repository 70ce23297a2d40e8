using Microsoft.Win32;
using System;
using System.Linq;

namespace Obvoto.BaseClasses
{
    public static class WebBrowserSettings
    {
        /// <summary>
        /// Adds or removes this executable's per-user entries under the IE FeatureControl keys.
        /// appExeName must be the bare process file name that the browser control looks up.
        /// </summary>
        public static void SetWebBrowserCompatibility(bool enable, string appExeName)
        {
            try
            {
                RegistryKey browserEmulationKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl", true);
                // Throws if the FeatureControl key is missing, because OpenSubKey returns null.
                // The catch below then reports the error, and nothing is written.
                string[] browserEmulationSubKeys = browserEmulationKey.GetSubKeyNames();

                RegistryKey appBrowserSettings;
                if (browserEmulationSubKeys.Contains("FEATURE_BROWSER_EMULATION"))
                {
                    appBrowserSettings = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }
                else
                {
                    // The feature subkey is created only when it is absent. If it already exists,
                    // it is opened writable so that existing entries for other applications are
                    // kept.
                    appBrowserSettings = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }

                RegistryKey protocolHandlerSettings;
                if (browserEmulationSubKeys.Contains("FEATURE_USE_WinInet_PROTOCOL_HANDLER"))
                {
                    protocolHandlerSettings = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_USE_WinInet_PROTOCOL_HANDLER", true);
                }
                else
                {
                    protocolHandlerSettings = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_USE_WinInet_PROTOCOL_HANDLER", true);
                }

                if (enable)
                {
                    // The emulation value is written as zero.
                    uint browserEmulationMode = 0000;
                    appBrowserSettings.SetValue(appExeName, browserEmulationMode, RegistryValueKind.DWord);
                    protocolHandlerSettings.SetValue(appExeName, 1, RegistryValueKind.DWord);
                }
                else
                {
                    // DeleteValue throws if the value does not exist. The protocol handler value
                    // is removed first, so a missing value there also leaves the emulation entry
                    // in place.
                    protocolHandlerSettings.DeleteValue(appExeName);
                    appBrowserSettings.DeleteValue(appExeName);
                }

                // These calls are skipped when an exception is thrown, so on failure the keys are
                // left for the finalizer to release.
                appBrowserSettings.Close();
                protocolHandlerSettings.Close();
                browserEmulationKey.Close();
                appBrowserSettings.Dispose();
                protocolHandlerSettings.Dispose();
                browserEmulationKey.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.HandleError(ex, "SetWebBrowserCompatibilityModeFailed", true);
            }
        }
    }
}
