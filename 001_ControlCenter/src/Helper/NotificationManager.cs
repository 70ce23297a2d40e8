using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ControlCenter.Models;
using Obvoto.BaseClasses.Localization;

namespace ControlCenter.Helper
{
    /// <summary>
    /// Windows notifications (a balloon of a tray icon) about accessories. The low-battery
    /// notification comes once when an accessory on battery falls to the low level; it comes again
    /// only after the accessory was charged above that level or connected to power. The setting
    /// Application_DisableWindowsNotifications silences it.
    /// </summary>
    public class NotificationManager
    {
        public static NotificationManager Instance { get; } = new NotificationManager();

        /// <summary>
        /// Battery level in percent at and below which the accessory counts as low.
        /// </summary>
        public const double LowBatteryLevel = 15;

        private readonly HashSet<string> _lowBatteryNotified = new HashSet<string>();

        /// <summary>
        /// Returns whether the notification was due (it is shown unless notifications are off).
        /// </summary>
        public bool SendLowBatteryNotifcation(WiFiAccessoryModel accessory)
        {
            var battery = accessory.Battery;
            lock (_lowBatteryNotified)
            {
                if (battery.IsConnectedToPowerSupply || battery.BatteryLevel > LowBatteryLevel)
                {
                    _lowBatteryNotified.Remove(accessory.UniqueID);
                    return false;
                }

                if (!_lowBatteryNotified.Add(accessory.UniqueID))
                {
                    return false;
                }
            }

            App.TraceLine(TraceLevel.Warning, $"{accessory.DisplayName}: low battery level {battery.BatteryLevel}%");
            if (!App.AppSettings.Application_DisableWindowsNotifications)
            {
                Show(accessory.DisplayName + ": " + Loc.GetString("ToastNotification_LowBatteryLevel_Title"),
                     string.Format(Loc.GetString("ToastNotification_LowBatteryLevel"), Math.Round(battery.BatteryLevel)));
            }
            return true;
        }

        private static void Show(string title, string text)
        {
            // The tray icon lives on the UI thread, whose message loop brings its balloon's events.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Show(title, text)));
                return;
            }

            var icon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath) ?? SystemIcons.Information,
                Visible = true,
            };
            icon.BalloonTipClosed += (s, e) => icon.Dispose();
            icon.BalloonTipClicked += (s, e) => icon.Dispose();
            icon.ShowBalloonTip(10000, title, text, ToolTipIcon.Warning);
        }
    }
}
