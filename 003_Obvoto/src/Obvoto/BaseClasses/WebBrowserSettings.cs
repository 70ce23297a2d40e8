/*
 * Turns two per-user Internet Explorer feature settings on or off for one executable name: the
 * browser emulation mode and the WinInet protocol handler flag. Both are stored as DWORD values
 * named after the executable under the FeatureControl key in HKEY_CURRENT_USER. Each feature key
 * is opened for writing or created, then its value is set or deleted, and all three keys are
 * closed in the finally block.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace Obvoto.BaseClasses
{
    public static class WebBrowserSettings
    {
        public static void SetWebBrowserCompatibility(bool enable, string appExeName)
        {
            RegistryKey browserEmulationKey = null;
            RegistryKey appBrowserSettings = null;
            RegistryKey protocolHandlerSettings = null;
            try
            {
                browserEmulationKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl", true);
                // The FeatureControl key is created if it is missing.
                string[] browserEmulationSubKeys = browserEmulationKey.GetSubKeyNames();

                // Both feature keys are checked against the subkey list read once above. Each is
                // opened writable if present or created if not, so the SetValue and DeleteValue
                // calls below work on a writable key.
                if (browserEmulationSubKeys.Contains("FEATURE_BROWSER_EMULATION"))
                {
                    appBrowserSettings = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }
                else
                {
                    appBrowserSettings = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }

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
                    // 11000 lets the browser control show pages in Internet Explorer 11 standards mode.
                    uint browserEmulationMode = 11000;
                    // appExeName is used as the value name, so enabling for app.exe writes app.exe
                    // = 11000 under FEATURE_BROWSER_EMULATION and app.exe = 1 under
                    // FEATURE_USE_WinInet_PROTOCOL_HANDLER.
                    appBrowserSettings.SetValue(appExeName, browserEmulationMode, RegistryValueKind.DWord);
                    protocolHandlerSettings.SetValue(appExeName, 1, RegistryValueKind.DWord);
                }
                else
                {
                    // A value that does not exist is skipped. The protocol handler value
                    // is removed first.
                    protocolHandlerSettings.DeleteValue(appExeName, false);
                    appBrowserSettings.DeleteValue(appExeName, false);
                }
            }
            catch (Exception ex)
            {
                // Registry failures are reported through ExceptionHandler and not rethrown, so the
                // method returns normally whether or not the setting changed.
                ExceptionHandler.Instance.HandleError(ex, "SetWebBrowserCompatibilityModeFailed", true);
            }
            finally
            {
                // The keys are released whether or not an exception was thrown.
                appBrowserSettings?.Close();
                protocolHandlerSettings?.Close();
                browserEmulationKey?.Close();
                appBrowserSettings?.Dispose();
                protocolHandlerSettings?.Dispose();
                browserEmulationKey?.Dispose();
            }
        }
    }
}
