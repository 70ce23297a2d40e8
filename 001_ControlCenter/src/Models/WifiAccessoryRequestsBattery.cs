/*
 * Keeps an accessory's battery level, power-supply flag, icon and tooltip current. InitializeAsync
 * reads the battery info once through the parent's communication client. Only if that read
 * succeeds does it register for pushed notifications on the same endpoint. Both paths feed
 * UpdateBatteryInfo, which sets the values, raises DevicePropertyChanged when the level or power
 * flag changes, and picks an icon and tooltip. When the parent's battery bypass setting is on, a
 * fixed bypass icon and tooltip replace the level display. UninitializeAsync drops the
 * registration.
 */
using ControlCenter.Helper;
using ControlCenter.Helper.Communication;
using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.WPF;
using System;
using System.Threading.Tasks;
using ControlCenter.Models.Dto;

namespace ControlCenter.Models
{
    public class WifiAccessoryRequestsBattery : WiFiAccessoryRequests
    {
        /// <summary>
        /// Set by the registration in InitializeAsync and handed back in UninitializeAsync to stop
        /// the notifications.
        /// </summary>
        private RegistrationToken _eventToken;

        #region static

        /// <summary>
        /// Constant range and default that callers can use for the energy-saving battery threshold.
        /// </summary>
        public int MinimumEnergySavingBatteryThreshold => 5;
        public int MaximumEnergySavingBatteryThreshold => 50;
        public int DefaultEnergySavingBatteryThreshold => 15;

        #endregion

        #region properties

        private Uri batteryIcon = new Uri("pack://application:,,,/resources/battery_notCharging_80-100.svg");
        public Uri BatteryIcon
        {
            get => batteryIcon;
            set => SetProperty(ref batteryIcon, value);
        }

        private string batteryIconTooltip = "";
        public string BatteryIconTooltip
        {
            get => batteryIconTooltip;
            set => SetProperty(ref batteryIconTooltip, value);
        }

        private bool isConnectedToPowerSupply = true;
        public bool IsConnectedToPowerSupply
        {
            get => isConnectedToPowerSupply;
            set
            {
                // The event fires only when SetProperty reports a real change, so repeated
                // identical updates stay silent.
                if (SetProperty(ref isConnectedToPowerSupply, value))
                {
                    DevicePropertyChanged?.Invoke(this);
                }
            }
        }

        private double batteryLevel = 0;
        public double BatteryLevel
        {
            get => batteryLevel;
            set
            {
                if (SetProperty(ref batteryLevel, value))
                {
                    DevicePropertyChanged?.Invoke(this);
                }
            }
        }


        #endregion

        #region constructor

        public WifiAccessoryRequestsBattery(WiFiAccessoryModel parent) : base(parent)
        {
            
        }



        #endregion

        #region events

        public event Action<WiFiAccessoryRequests> DevicePropertyChanged;

        #endregion

        #region methods

        public override async Task<bool> InitializeAsync()
        {
            bool success = await UpdateBatteryInfoAsync();
            // The subscription is made only after a successful first read, and its third argument
            // is a condition that holds while the parent is hidden or a firmware update is active.
            if (success && TryGetCommunicationClient(out ICommunicationClient client))
            {
                _eventToken = client.RegisterForNotifications<WiFiAccessoryBatteryInfo>(
                    Endpoints.GetBatteryInfo,
                    response =>
                    {
                        if (response.Succeeded)
                        {
                            UpdateBatteryInfo(response.Parse());
                        }
                        return Task.CompletedTask;
                    },
                    () => Parent.IsHidden || Parent.FirmwareUpdateActive
                );
            }
            else if (success)
            {
                // The first read worked but the client is gone by registration time, so
                // initialization reports failure and leaves no subscription.
                success = false;
            }

            return SetIsInitialized(success);
        }

        public override Task UninitializeAsync()
        {
            // Uses the plain property, so a missing client is skipped without a warning trace.
            CommunicationClient?.UnregisterFromNotifications(_eventToken);
            SetIsInitialized(false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null when there is no client or the response failed; UpdateBatteryInfo then
        /// returns false.
        /// </summary>
        private async Task<WiFiAccessoryBatteryInfo> GetBatteryInfo()
        {
            WiFiAccessoryBatteryInfo info = null;
            if (!TryGetCommunicationClient(out ICommunicationClient client))
            {
                return info;
            }

            Response<WiFiAccessoryBatteryInfo> response = await client.SendAsync<WiFiAccessoryBatteryInfo>(Endpoints.GetBatteryInfo);

            if (response.Succeeded)
            {
                info = response.Parse();
            }

            return info;
        }

        public async Task<bool> UpdateBatteryInfoAsync()
        {
            var info = await GetBatteryInfo();
            return UpdateBatteryInfo(info);
        }

        public bool UpdateBatteryInfo(WiFiAccessoryBatteryInfo batteryInfo)
        {
            if (batteryInfo == null)
                return false;

            // Only PowerAdapter counts as connected, whereas the icon choice below treats any
            // source other than Battery as charging.
            IsConnectedToPowerSupply = batteryInfo.PowerSource == WiFiAccessoryPowerSource.PowerAdapter;
            // A missing level is stored as 0.
            BatteryLevel = batteryInfo.Level ?? 0;

            // A null battery section in the settings counts as no bypass.
            bool bypass = Parent.Lights.Settings.Battery?.Bypass == true;

            if (bypass)
            {
                BatteryIcon = new Uri("pack://application:,,,/resources/bypassMode.svg");
                BatteryIconTooltip = Loc.GetString("WifiAccessory_StudioModeTooltip");
            }
            else
            {
                string status = Loc.GetString("WifiAccessory_PowerSource_Battery");

                if (batteryInfo.PowerSource == WiFiAccessoryPowerSource.Battery)
                {
                    // The ranges include their upper bound, so 20 gives the 0-20 icon and 21 gives
                    // 20-40. A null or negative level matches no range and falls through to the
                    // 80-100 icon.
                    if (batteryInfo.Level >= 0 && batteryInfo.Level <= 20)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_notCharging_0-20.svg");
                    else if (batteryInfo.Level > 20 && batteryInfo.Level <= 40)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_notCharging_20-40.svg");
                    else if (batteryInfo.Level > 40 && batteryInfo.Level <= 60)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_notCharging_40-60.svg");
                    else if (batteryInfo.Level > 60 && batteryInfo.Level <= 80)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_notCharging_60-80.svg");
                    else
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_notCharging_80-100.svg");

                    status = Loc.GetString("WifiAccessory_PowerSource_Battery");
                }
                else
                {
                    // The charging icons split the top range at 95, so 90 gives 80-95 and 96 gives
                    // 95-100.
                    if (batteryInfo.Level >= 0 && batteryInfo.Level <= 20)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_charging_0-20.svg");
                    else if (batteryInfo.Level > 20 && batteryInfo.Level <= 40)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_charging_20-40.svg");
                    else if (batteryInfo.Level > 40 && batteryInfo.Level <= 60)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_charging_40-60.svg");
                    else if (batteryInfo.Level > 60 && batteryInfo.Level <= 80)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_charging_60-80.svg");
                    else if (batteryInfo.Level > 80 && batteryInfo.Level <= 95)
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_charging_80-95.svg");
                    else
                        BatteryIcon = new Uri("pack://application:,,,/resources/battery_charging_95-100.svg");

                    status = Loc.GetString("WifiAccessory_PowerSource_PowerAdapter");
                }

                // The level is divided by 5, rounded and multiplied by 5, so the tooltip shows
                // steps of 5; a missing level gives 0.
                int batteryLevelInPercent = (int)(Math.Round((batteryInfo.Level ?? 0) / 5) * 5);
                // Runs on every update outside bypass mode, from polling or from a pushed
                // notification, after the level and power flag above are set.
                NotificationManager.Instance.SendLowBatteryNotifcation(Parent);

                // The voltage arrives in millivolts and is shown in volts, so 3700 becomes 3.7.
                BatteryIconTooltip = string.Format(
                    Loc.GetString("WifiAccessory_BatteryInfoTooltip"),
                    status,
                    batteryLevelInPercent,
                    batteryInfo.CurrentBatteryVoltage_mV / 1000.0
                );
            }
            return true;
        }

        #endregion
    }
}
