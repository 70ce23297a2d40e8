/*
 * Tracks whether Windows is set to a light or dark theme, separately for the system shell and for
 * apps, and raises an event when either one changes. The constructor reads both values once and
 * then starts a WMI registry watcher. Each change under the current user's Personalize key makes
 * the watcher call RefreshThemes again, which rereads both values and notifies only for those that
 * differ from the stored ones. Callers can read SystemTheme and AppTheme directly or subscribe to
 * the two events.
 */
using Microsoft.Win32;
using System;
using System.Management;
using System.Security.Principal;

namespace Obvoto.BaseClasses
{
    public class ThemeWatcher : IDisposable
    {
        private readonly ManagementEventWatcher watcher;
        /// <summary>
        /// The shared instance is built when the type is initialised, so the WMI watcher starts the
        /// first time the class is used.
        /// </summary>
        private static readonly ThemeWatcher instance = new ThemeWatcher();
        public static ThemeWatcher Instance { get { return instance; } }
        public event EventHandler<WindowsTheme> SystemThemeChanged;
        public event EventHandler<WindowsTheme> AppThemeChanged;

        public WindowsTheme SystemTheme { get; private set; }
        public WindowsTheme AppTheme { get; private set; }

        public ThemeWatcher()
        {
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            // WMI registry events cannot watch HKEY_CURRENT_USER, so the query names the same key
            // through HKEY_USERS and the current user's SID, which is the root of that user's HKCU
            // tree.
            string query = @"SELECT * From RegistryTreeChangeEvent WHERE " +
                @"Hive = 'HKEY_USERS' AND " +
                @"(RootPath = '" + currentIdentity.User.Value + @"' )" +
                @"AND KeyPath = 'SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize'";

            try
            {
                // Both themes are read before any handler can be attached, so the starting values
                // are stored without anyone being notified.
                this.RefreshThemes();
                this.watcher = new ManagementEventWatcher(query);
                this.watcher.EventArrived += new EventArrivedEventHandler(this.Watcher_EventArrived);
                this.watcher.Start();
            }
            catch (Exception wex)
            {
                // If WMI fails, the watcher stays null and the themes keep whatever was read
                // before the failure. Dispose then has no watcher to release.
                ExceptionHandler.Instance.HandleWarning(wex, "WindowsThemeWatcher");
            }
        }

        public void Dispose()
        {
            if (this.watcher == null)
            {
                return;
            }
            this.watcher.EventArrived -= new EventArrivedEventHandler(this.Watcher_EventArrived);
            this.watcher.Dispose();
        }

        private void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            this.RefreshThemes();
        }

        private void RefreshThemes()
        {
            var newSystemTheme = this.GetSystemTheme();
            // The system theme is compared and announced before the app theme. An event fires only
            // when a freshly read value differs from the stored one, so a change under the key
            // that touches neither value raises nothing.
            if (newSystemTheme != this.SystemTheme)
            {
                this.SystemTheme = newSystemTheme;
                this.SystemThemeChanged?.Invoke(this, newSystemTheme);
            }
            var newAppTheme = this.GetAppTheme();
            if (newAppTheme != this.AppTheme)
            {
                this.AppTheme = newAppTheme;
                this.AppThemeChanged?.Invoke(this, newAppTheme);
            }
        }

        private WindowsTheme GetSystemTheme()
        {
            return this.GetWindowsTheme("SystemUsesLightTheme");
        }

        private WindowsTheme GetAppTheme()
        {
            return this.GetWindowsTheme("AppsUseLightTheme");
        }

        private WindowsTheme GetWindowsTheme(string valueName)
        {
            WindowsTheme currentTheme = WindowsTheme.Dark;
            try
            {
                using (RegistryKey themeKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize"))
                {
                    var themeValue = themeKey?.GetValue(valueName);
                    if (themeValue == null)
                    {
                        return WindowsTheme.Dark;
                    }
                    // A DWORD of 1 gives Light and 0 gives Dark. A missing key or value gives
                    // Dark, and so does a value that is not an int, because the cast throws and
                    // the catch returns the still-Dark result.
                    currentTheme = (int)themeValue > 0 ? WindowsTheme.Light : WindowsTheme.Dark;
                }
                return currentTheme;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.HandleWarning(ex, "NoWindowsThemeFound", true);
                return currentTheme;
            }
        }
    }
}
