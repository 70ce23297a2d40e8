using ControlCenter.Configuration;
using ControlCenter.Models;
using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.WPF;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ControlCenter.ViewModels
{
    /// <summary>
    /// The settings window of one accessory: its battery, remote control, LED and power-on
    /// settings, its info, its colours and scenes, and the start of its firmware update. Each
    /// change is sent to the accessory at once; the values shown are those the accessory reports.
    /// </summary>
    public partial class DeviceSettingsViewModel : NotifiableData
    {
        private readonly MainViewModel _mainViewModel;

        public DeviceSettingsViewModel(MainViewModel mainViewModel, WiFiAccessoryModel model, bool isCtrlPressed, DeviceSettingsTab startTab)
        {
            _mainViewModel = mainViewModel;
            Device = model;
            IsCtrlPressed = isCtrlPressed;
            selectedTabIndex = (int)startTab;

            PowerOnBehaviors = new List<ComboBoxEntryPowerOnBehavior>
            {
                new ComboBoxEntryPowerOnBehavior(DeviceSettingsPowerOnBehavior.LastSetting, Loc.GetString("DeviceSettingsWindow_RestoreLastUsed")),
                new ComboBoxEntryPowerOnBehavior(DeviceSettingsPowerOnBehavior.Defaults, Loc.GetString("DeviceSettingsWindow_RestoreDefaults")),
            };

            FirmwareUpdateCommand = new RelayCommand<object>(OnFirmwareUpdateCommand);
            InitializeSceneCommands();

            Device.PropertyChanged += OnDevicePropertyChanged;
            Device.Common.PropertyChanged += OnDevicePropertyChanged;
            if (Device.HasLights)
            {
                Device.Lights.PropertyChanged += OnLightsPropertyChanged;
            }
            if (_mainViewModel?.ConnectedDevices is INotifyCollectionChanged devices)
            {
                devices.CollectionChanged += OnConnectedDevicesChanged;
            }
        }

        partial void InitializeSceneCommands();

        #region window

        public WiFiAccessoryModel Device { get; }

        /// <summary>
        /// True while the window shows this view model; changes are sent to the accessory only then.
        /// </summary>
        public bool IsUIInitialized { get; set; }

        public bool IsCtrlPressed { get; set; }

        private int selectedTabIndex;
        public int SelectedTabIndex { get => selectedTabIndex; set => SetProperty(ref selectedTabIndex, value); }

        /// <summary>
        /// The accessory is gone: the window closes.
        /// </summary>
        public event Action OnCloseWindow;

        /// <summary>
        /// FirmwareUpdateViewModel is set: the window shows the firmware-update dialog for it.
        /// </summary>
        public event Action OpenFirmwareUpdateWindow;

        private void OnConnectedDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An accessory that comes back (after the reboot of a firmware update) is the same
            // accessory again; one that leaves closes the window, unless an update is running.
            foreach (var added in e.NewItems?.OfType<WiFiAccessoryModel>() ?? Enumerable.Empty<WiFiAccessoryModel>())
            {
                FirmwareUpdateViewModel?.SignalDeviceAdded(added);
            }
            if (FirmwareUpdateViewModel == null && e.OldItems?.OfType<WiFiAccessoryModel>().Any(d => d.UniqueID == Device.UniqueID) == true)
            {
                OnCloseWindow?.Invoke();
            }
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WiFiAccessoryModel.IsInitialized) && Device.IsInitialized)
            {
                FirmwareUpdateViewModel?.SignalDeviceAdded(Device);
            }
            if (e.PropertyName == nameof(WiFiAccessoryModel.DisplayName))
            {
                // Only then: each poll would put the name back into the box while it is typed in.
                NotifyPropertyChanged(nameof(DisplayName));
            }
            NotifyPropertyChanged(nameof(FirmwareVersionText));
            NotifyPropertyChanged(nameof(PowerInfoText));
            NotifyPropertyChanged(nameof(HasRemoteControl));
        }

        private void OnLightsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WiFiAccessoryRequestsLights.Settings))
            {
                foreach (var name in SettingsPropertyNames)
                {
                    NotifyPropertyChanged(name);
                }
            }
            else
            {
                OnLightsValueChanged(e.PropertyName);
            }
        }

        partial void OnLightsValueChanged(string propertyName);

        private static readonly string[] SettingsPropertyNames =
        {
            nameof(IsStudioModeEnabled), nameof(IsEnergySavingEnabled), nameof(IsEnergySavingDisableWiFi),
            nameof(IsEnergySavingAdjustBrightness), nameof(EnergySavingBrightness), nameof(HasLEDSettings),
            nameof(WiFiLedBrightness), nameof(FavoriteLedBrightness), nameof(SelectedPowerOnBehavior),
            nameof(PowerOnTemperature), nameof(PowerOnBrightness),
        };

        #endregion

        #region settings tab

        private WiFiAccessoryLightsSettings Settings => Device.HasLights ? Device.Lights.Settings : null;

        public bool IsBatteryExpanded
        {
            get => Device.HasBattery && App.AppSettings.DeviceSettings_BatteryExpanded;
            set { App.AppSettings.DeviceSettings_BatteryExpanded = value; NotifyPropertyChanged(); }
        }

        public bool IsRemoteControlExpanded
        {
            get => HasRemoteControl && App.AppSettings.DeviceSettings_RemoteControlExpanded;
            set { App.AppSettings.DeviceSettings_RemoteControlExpanded = value; NotifyPropertyChanged(); }
        }

        public bool IsLEDSettingsExpanded
        {
            get => HasLEDSettings && App.AppSettings.DeviceSettings_LEDSettingsExpanded;
            set { App.AppSettings.DeviceSettings_LEDSettingsExpanded = value; NotifyPropertyChanged(); }
        }

        public bool IsAdvancedExpanded
        {
            get => Device.HasLights && App.AppSettings.DeviceSettings_AdvancedExpanded;
            set { App.AppSettings.DeviceSettings_AdvancedExpanded = value; NotifyPropertyChanged(); }
        }

        public bool HasColors => Device.HasLights && Device.Lights.HasColors;

        public bool HasScenes => Device.HasLights && Device.Lights.HasScenes;

        public bool HasRemoteControl => Device.Common.AccessoryInfo.BluetoothInfo != null || Settings?.RemoteControl != null;

        public bool HasLEDSettings => Settings?.LEDIndicator != null;

        /// <summary>
        /// Studio mode: the accessory runs from its power supply and leaves the battery aside.
        /// </summary>
        public bool IsStudioModeEnabled
        {
            get => Settings?.Battery?.Bypass ?? false;
            set => Send(new WiFiAccessoryLightsSettings { Battery = new WiFiAccessoryBattery { Bypass = value } });
        }

        public bool IsEnergySavingEnabled
        {
            get => Settings?.Battery?.EnergySaving?.Enable ?? false;
            set => SendEnergySaving(new WiFiAccessoryEnergySaving { Enable = value });
        }

        public bool IsEnergySavingDisableWiFi
        {
            get => Settings?.Battery?.EnergySaving?.DisableWifi ?? false;
            set => SendEnergySaving(new WiFiAccessoryEnergySaving { DisableWifi = value });
        }

        public bool IsEnergySavingAdjustBrightness
        {
            get => Settings?.Battery?.EnergySaving?.AdjustBrightness?.Enable ?? false;
            set => SendEnergySaving(new WiFiAccessoryEnergySaving { AdjustBrightness = new WiFiAccessoryAdjustBrightness { Enable = value } });
        }

        public double EnergySavingBrightness
        {
            get => Settings?.Battery?.EnergySaving?.AdjustBrightness?.Brightness ?? BrightnessMinimum;
            set => SendEnergySaving(new WiFiAccessoryEnergySaving { AdjustBrightness = new WiFiAccessoryAdjustBrightness { Brightness = Math.Round(value) } });
        }

        private void SendEnergySaving(WiFiAccessoryEnergySaving energySaving)
        {
            Send(new WiFiAccessoryLightsSettings { Battery = new WiFiAccessoryBattery { EnergySaving = energySaving } });
        }

        public double WiFiLedBrightness
        {
            get => Settings?.LEDIndicator?.WiFi?.Brightness ?? 0;
            set => Send(new WiFiAccessoryLightsSettings { LEDIndicator = new WiFiAccessoryLEDIndicators { WiFi = new WiFiAccessoryLEDIndicator { Brightness = Math.Round(value) } } });
        }

        /// <summary>
        /// Both favourite LEDs shine alike; the first one is shown.
        /// </summary>
        public double FavoriteLedBrightness
        {
            get => Settings?.LEDIndicator?.Favorite1?.Brightness ?? 0;
            set => Send(new WiFiAccessoryLightsSettings
            {
                LEDIndicator = new WiFiAccessoryLEDIndicators
                {
                    Favorite1 = new WiFiAccessoryLEDIndicator { Brightness = Math.Round(value) },
                    Favorite2 = new WiFiAccessoryLEDIndicator { Brightness = Math.Round(value) },
                }
            });
        }

        public IReadOnlyList<ComboBoxEntryPowerOnBehavior> PowerOnBehaviors { get; }

        /// <summary>
        /// The accessory's powerOnBehavior is the enum's value; a missing or unknown value reads as
        /// LastSetting.
        /// </summary>
        public ComboBoxEntryPowerOnBehavior SelectedPowerOnBehavior
        {
            get => PowerOnBehaviors.FirstOrDefault(p => (int)p.PowerOnBehavior == Settings?.PowerOnBehavior) ?? PowerOnBehaviors[0];
            set
            {
                if (value != null)
                {
                    Send(new WiFiAccessoryLightsSettings { PowerOnBehavior = (int)value.PowerOnBehavior });
                }
            }
        }

        /// <summary>
        /// In Kelvin, within the accessory's temperature range.
        /// </summary>
        public double PowerOnTemperature
        {
            get => Math.Min(Math.Max(Settings?.PowerOnTemperature ?? TemperatureMinimum, TemperatureMinimum), TemperatureMaximum);
            set => Send(new WiFiAccessoryLightsSettings { PowerOnTemperature = (int)Math.Round(Math.Min(Math.Max(value, TemperatureMinimum), TemperatureMaximum)) });
        }

        public double PowerOnBrightness
        {
            get => Math.Min(Math.Max(Settings?.PowerOnBrightness ?? BrightnessMaximum, BrightnessMinimum), BrightnessMaximum);
            set => Send(new WiFiAccessoryLightsSettings { PowerOnBrightness = Math.Round(Math.Min(Math.Max(value, BrightnessMinimum), BrightnessMaximum)) });
        }

        public int BrightnessMinimum => Device.HasLights ? Device.Lights.BrightnessMin : 0;
        public int BrightnessMaximum => Device.HasLights ? Device.Lights.BrightnessMax : 100;
        public int TemperatureMinimum => Device.HasLights ? Device.Lights.TemperatureMin : 2900;
        public int TemperatureMaximum => Device.HasLights ? Device.Lights.TemperatureMax : 7000;

        /// <summary>
        /// The last change sent to the accessory; the accessory's settings are read back after it.
        /// </summary>
        public Task<bool> SettingsUpdate { get; private set; } = Task.FromResult(true);

        private void Send(WiFiAccessoryLightsSettings changes)
        {
            if (!IsUIInitialized || !Device.HasLights)
            {
                return;
            }
            SettingsUpdate = SendAsync(changes);
        }

        private async Task<bool> SendAsync(WiFiAccessoryLightsSettings changes)
        {
            var isSuccess = await Device.Lights.PutSettingsAsync(changes);
            if (!isSuccess)
            {
                App.TraceLine(TraceLevel.Warning, $"{Device.DisplayName}: the settings were not accepted");
                // The controls go back to what the accessory holds.
                foreach (var name in SettingsPropertyNames)
                {
                    NotifyPropertyChanged(name);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// An entry of the power-on behaviour list: the behaviour and its text.
        /// </summary>
        public class ComboBoxEntryPowerOnBehavior
        {
            public ComboBoxEntryPowerOnBehavior(DeviceSettingsPowerOnBehavior powerOnBehavior, string name)
            {
                PowerOnBehavior = powerOnBehavior;
                Name = name;
            }

            public DeviceSettingsPowerOnBehavior PowerOnBehavior { get; }
            public string Name { get; }
        }

        #endregion

        #region info tab

        /// <summary>
        /// The accessory's name; a name given here renames it: saved with the settings, and sent
        /// to the accessory when its firmware keeps names.
        /// </summary>
        public string DisplayName
        {
            get => Device.DisplayName;
            set => Device.SetUserDefinedName(value, false);
        }

        public string FirmwareVersionText
        {
            get
            {
                var info = Device.Common.AccessoryInfo;
                return info.FirmwareBuildNumber is int build ? $"{info.FirmwareVersion} ({build})" : info.FirmwareVersion;
            }
        }

        /// <summary>
        /// Whether the power source caps the brightness, and the cap.
        /// </summary>
        public string PowerInfoText
        {
            get
            {
                var maximum = Device.Common.AccessoryInfo.PowerInfo?.MaximumBrightness;
                return maximum is int max && max < 100
                    ? $"{Loc.GetString("WifiAccessory_PowerMode_Tooltip")} ({max} %)"
                    : Loc.GetString("WifiAccessory_PowerModeMax_Tooltip");
            }
        }

        #endregion

        #region firmware update

        public FirmwareUpdateViewModel_CC FirmwareUpdateViewModel { get; private set; }

        /// <summary>
        /// Its parameter is a FirmwareInstallBehavior; without one the user confirms in the dialog.
        /// With Ctrl held the user picks the firmware file.
        /// </summary>
        public ICommand FirmwareUpdateCommand { get; }

        private void OnFirmwareUpdateCommand(object parameter)
        {
            var installBehavior = IsCtrlPressed ? FirmwareInstallBehavior.AskForFilePath
                : parameter is FirmwareInstallBehavior behavior ? behavior : FirmwareInstallBehavior.AskForConfirmation;
            FirmwareUpdateViewModel = new FirmwareUpdateViewModel_CC(Device, installBehavior);
            OpenFirmwareUpdateWindow?.Invoke();
        }

        #endregion
    }
}
