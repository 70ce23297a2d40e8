using ControlCenter.Configuration;
using ControlCenter.Helper;
using ControlCenter.Helper.Discovery;
using ControlCenter.Models;
using Obvoto.BaseClasses.AutoUpdate;
using Obvoto.BaseClasses.WPF;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ControlCenter.ViewModels
{
    /// <summary>
    /// The main window's view model; the file of its websocket classes calls it ControlCenterViewModel.
    /// It holds the accessories that discovery finds or that are added by IP address, the hidden
    /// ones, the grouping of their controls and the update check. Its other parts are the websocket
    /// API (ControlCenterViewModel_WebSocket.cs) and the pipe control (MainViewModel_Pipe.cs).
    /// No member has a WPF type, so that it also runs where WPF does not.
    /// </summary>
    public partial class MainViewModel : NotifiableData
    {
        /// <summary>
        /// Runs an update check: with beta versions, started by the user, telling also "up to
        /// date", showing the update dialog, mandatory and beta updates only.
        /// </summary>
        public delegate void SoftwareUpdateDelegate(bool includeBeta, bool manualUpdate, bool showUpToDateMessage, bool showUpdateDialog, bool mandatoryAndBetaOnly);

        private static readonly TimeSpan UpdateCheckInterval = TimeSpan.FromHours(24);

        private readonly IDeviceDiscoveryService discoveryService;
        private Timer updateCheckTimer;
        private bool isNewSoftwareUpdateAvailable;

        /// <summary>
        /// Without a discovery service only accessories added by IP address are shown.
        /// </summary>
        public MainViewModel(IDeviceDiscoveryService discoveryService = null)
        {
            this.discoveryService = discoveryService;
        }

        /// <summary>
        /// Every accessory known in this session, hidden ones included. Lock it to enumerate.
        /// </summary>
        public ObservableCollection<WiFiAccessoryModel> ConnectedDevices { get; } = new ObservableCollection<WiFiAccessoryModel>();

        public int VisibileConnectedDevicesCount
        {
            get { lock (ConnectedDevices) return ConnectedDevices.Count(d => !d.IsHidden); }
        }

        public bool IsHiddenConnectedDeviceExisting
        {
            get { lock (ConnectedDevices) return ConnectedDevices.Any(d => d.IsHidden); }
        }

        /// <summary>
        /// Linked controls: a change made on one accessory is made on every visible one.
        /// </summary>
        public bool IsGrouped
        {
            get => App.AppSettings.Application_IsGrouping;
            set
            {
                if (App.AppSettings.Application_IsGrouping != value)
                {
                    App.AppSettings.Application_IsGrouping = value;
                    NotifyPropertyChanged(nameof(IsGrouped));
                }
            }
        }

        public bool IsNewSoftwareUpdateAvailable
        {
            get => isNewSoftwareUpdateAvailable;
            set => SetProperty(ref isNewSoftwareUpdateAvailable, value);
        }

        /// <summary>
        /// Carries out an update check; the start hands in 003's AutoUpdate.
        /// </summary>
        public event SoftwareUpdateDelegate OnCheckForUpdates;

        /// <summary>
        /// An accessory asks for its settings window (its settings button, a firmware notice).
        /// </summary>
        public event Action<WiFiAccessoryModel, WiFiAccessoryOpenSettingsEventArgs> OpenSettingsRequested;

        /// <summary>
        /// Raised when the accessory list changed (added, removed, hidden or revealed).
        /// </summary>
        public event Action ConnectedDevicesChanged;

        /// <summary>
        /// Starts discovery, the websocket API and the pipe control.
        /// </summary>
        public async Task StartAsync()
        {
            StartExternalController();
            await StartWebSocketServerAsync(App.AppSettings.Application_WebSocketServerPort, App.AppSettings.Application_WebSocketServerLimitLocal);

            // Discovery also reaches the saved accessories (those added by IP address included).
            if (discoveryService != null)
            {
                discoveryService.DeviceAdded += OnDeviceAdded;
                discoveryService.DeviceRemoved += OnDeviceRemoved;
                await discoveryService.StartAsync(CreateDiscoveryConfiguration());
            }

            IsNewUpdateAvailable(App.AppSettings.AutoUpdate_CheckForBetaVersions, false, !App.AppSettings.AutoUpdate_CheckForUpdates);
        }

        public async Task StopAsync()
        {
            updateCheckTimer?.Dispose();
            updateCheckTimer = null;
            if (discoveryService != null)
            {
                discoveryService.DeviceAdded -= OnDeviceAdded;
                discoveryService.DeviceRemoved -= OnDeviceRemoved;
                await discoveryService.StopAsync();
            }
            await StopWebSocketServerAsync();

            WiFiAccessoryModel[] devices;
            lock (ConnectedDevices) devices = ConnectedDevices.ToArray();
            foreach (var device in devices)
            {
                await device.UninitializeAsync();
            }
        }

        private static DeviceDiscoveryConfiguration CreateDiscoveryConfiguration()
        {
            var settings = App.AppSettings;
            return new DeviceDiscoveryConfiguration
            {
                Types = new System.Collections.Generic.List<string> { Globals.BonjourDiscoveryTypeObvoto },
                SupportedModels = ControlCenter.Helper.Utils.ControlCenterExtensions.GetSupportedModels().Select(m => m.Item2.ModelName).ToList(),
                PingTimeout = TimeSpan.FromMilliseconds(settings.DeviceDiscovery_PingTimeoutMs),
                PingInterval = TimeSpan.FromMilliseconds(settings.DeviceDiscovery_PingIntervalMs),
                PingMaxTimeouts = settings.DeviceDiscovery_PingMaxTimeouts,
                EnableVerboseLogging = settings.DeviceDiscovery_EnableVerboseLogging,
                EnableDiscovery = settings.DeviceDiscovery_EnableDiscovery,
                IsNewDiscoveryModeActive = settings.DeviceDiscovery_IsModeV2Enabled,
            };
        }

        #region Accessories

        private void OnDeviceAdded(object sender, DeviceInfo deviceInfo) => _ = AddDeviceAsync(deviceInfo, true);

        private void OnDeviceRemoved(object sender, DeviceInfo deviceInfo)
        {
            var device = FindDevice(d => d.DeviceInfo == deviceInfo || d.UniqueID == deviceInfo.UniqueID);
            if (device != null)
            {
                _ = RemoveDeviceAsync(device);
            }
        }

        public WiFiAccessoryModel FindDevice(string uniqueId) => FindDevice(d => d.UniqueID == uniqueId);

        private WiFiAccessoryModel FindDevice(Func<WiFiAccessoryModel, bool> predicate)
        {
            lock (ConnectedDevices) return ConnectedDevices.FirstOrDefault(predicate);
        }

        /// <summary>
        /// Adds an accessory that is reached at an IP address (with ":port" if not 80), as the add
        /// accessory window does. It is saved with the settings once it answered.
        /// </summary>
        public async Task<WiFiAccessoryModel> AddDeviceByIpAsync(string ipAddress)
        {
            var deviceInfo = new DeviceInfo
            {
                IpAddress = ipAddress,
                UniqueID = Globals.AddIpPlaceholderDeviceID,
                Name = Globals.AddIpPlaceholderDeviceName,
                IsAvailable = true,
            };
            var device = await AddDeviceAsync(deviceInfo, false);
            if (device != null)
            {
                SaveDevice(device);
            }
            return device;
        }

        private static void SaveDevice(WiFiAccessoryModel device)
        {
            lock (App.AppSettings.Application_Accessories)
            {
                if (App.AppSettings.Application_Accessories.Any(d => d.UniqueID == device.UniqueID))
                {
                    return;
                }
                App.AppSettings.Application_Accessories.Add(device.DeviceInfo);
            }
            App.AppSettings.SaveSettings();
        }

        private async Task<WiFiAccessoryModel> AddDeviceAsync(DeviceInfo deviceInfo, bool isDiscovered)
        {
            var existing = FindDevice(d => d.HasSameConnectionIdentity(deviceInfo) || (!string.IsNullOrEmpty(deviceInfo.UniqueID) && deviceInfo.UniqueID != Globals.AddIpPlaceholderDeviceID && d.UniqueID == deviceInfo.UniqueID));
            if (existing != null)
            {
                existing.LastSeen = DateTime.Now;
                return existing;
            }

            var device = new WiFiAccessoryModel(deviceInfo, isDiscovered);
            if (!await device.InitializeAsync())
            {
                App.TraceLine(TraceLevel.Warning, "Accessory at " + deviceInfo.IpAddress + " did not answer");
                await device.UninitializeAsync();
                return null;
            }

            // Found twice while it was starting (e.g. by discovery and by IP address): keep the first.
            lock (ConnectedDevices)
            {
                existing = ConnectedDevices.FirstOrDefault(d => d.UniqueID == device.UniqueID);
                if (existing == null)
                {
                    ConnectedDevices.Add(device);
                }
            }
            if (existing != null)
            {
                await device.UninitializeAsync();
                return existing;
            }

            if (!isDiscovered)
            {
                // Saved before its lights' scenes and colours are made: they are read from the saved accessory.
                SaveDevice(device);
            }
            App.TraceLine(TraceLevel.Info, "Accessory '" + device.DisplayName + "' added");
            device.PropertyChanged += OnDevicePropertyChanged;
            device.OpenSettings += OnDeviceOpenSettings;
            if (device.HasLights)
            {
                device.Lights.DevicePropertyChanged += OnDeviceLightsChanged;
                var sceneManager = device.Lights.SceneManager;
                if (sceneManager != null)
                {
                    sceneManager.Changing += (s, e) => NotifyDeviceConfigurationIsChanging(device, e.NewScene?.Id);
                    sceneManager.Changed += (s, e) => NotifyDeviceConfigurationChanged(device);
                }
            }
            OnConnectedDevicesChanged();
            NotifyDeviceAddedOrRemoved(device);
            return device;
        }

        private async Task RemoveDeviceAsync(WiFiAccessoryModel device)
        {
            bool removed;
            lock (ConnectedDevices) removed = ConnectedDevices.Remove(device);
            if (!removed)
            {
                return;
            }

            device.PropertyChanged -= OnDevicePropertyChanged;
            device.OpenSettings -= OnDeviceOpenSettings;
            if (device.HasLights)
            {
                device.Lights.DevicePropertyChanged -= OnDeviceLightsChanged;
            }
            await device.UninitializeAsync();
            App.TraceLine(TraceLevel.Info, "Accessory '" + device.DisplayName + "' removed");
            OnConnectedDevicesChanged();
            NotifyDeviceAddedOrRemoved(device);
        }

        private void OnDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WiFiAccessoryModel.IsHidden))
            {
                OnConnectedDevicesChanged();
            }
        }

        private void OnDeviceOpenSettings(WiFiAccessoryModel device, WiFiAccessoryOpenSettingsEventArgs args) => OpenSettingsRequested?.Invoke(device, args);

        private void OnConnectedDevicesChanged()
        {
            NotifyPropertyChanged(nameof(VisibileConnectedDevicesCount));
            NotifyPropertyChanged(nameof(IsHiddenConnectedDeviceExisting));
            ConnectedDevicesChanged?.Invoke();
        }

        /// <summary>
        /// Shows every hidden accessory again.
        /// </summary>
        public void RevealHiddenDevices()
        {
            WiFiAccessoryModel[] hidden;
            lock (ConnectedDevices) hidden = ConnectedDevices.Where(d => d.IsHidden).ToArray();
            foreach (var device in hidden)
            {
                device.IsHidden = false;
            }
            App.AppSettings.SaveSettings();
            OnConnectedDevicesChanged();
        }

        /// <summary>
        /// Switches every accessory's lights on or off.
        /// </summary>
        public async Task SwitchAllLightsAsync(bool isOn, Origin origin)
        {
            WiFiAccessoryModel[] devices;
            lock (ConnectedDevices) devices = ConnectedDevices.Where(d => d.HasLights).ToArray();
            await Task.WhenAll(devices.Select(d => SetIsOnAsync(d, isOn, origin, false)));
        }

        /// <summary>
        /// The accessories a change on the device goes to: with linked controls (or linked given,
        /// as the websocket API can) every visible accessory with lights, else the device alone.
        /// </summary>
        private WiFiAccessoryModel[] GetChangeTargets(WiFiAccessoryModel device, bool? linked)
        {
            if (!(linked ?? IsGrouped) || device.IsHidden)
            {
                return new[] { device };
            }
            lock (ConnectedDevices) return ConnectedDevices.Where(d => d == device || (!d.IsHidden && d.HasLights)).ToArray();
        }

        /// <summary>
        /// Makes a change on the targets that support it and tells the websocket clients.
        /// </summary>
        private async Task<bool> ChangeAsync(WiFiAccessoryModel device, bool? linked, Func<WiFiAccessoryRequestsLights, bool> supports, Func<WiFiAccessoryRequestsLights, Task<bool>> change)
        {
            var targets = GetChangeTargets(device, linked).Where(d => d.HasLights && supports(d.Lights)).ToArray();
            var results = await Task.WhenAll(targets.Select(d => change(d.Lights)));
            foreach (var target in targets)
            {
                NotifyDeviceConfigurationChanged(target);
            }
            return results.All(r => r);
        }

        public async Task<bool> SetIsOnAsync(WiFiAccessoryModel device, bool isOn, Origin origin, bool? linked = null)
        {
            Analytics.Instance.SendEvent_IsOnChanged(device, isOn, origin);
            return await ChangeAsync(device, linked, l => true, l => l.SetIsOnAsync(isOn));
        }

        public async Task<bool> SetBrightnessAsync(WiFiAccessoryModel device, int brightness, Origin origin, bool? linked = null)
        {
            Analytics.Instance.SendEvent_BrightnessChanged(device, brightness, origin);
            return await ChangeAsync(device, linked, l => l.HasBrightness, l => l.SetBrightnessAsync(brightness));
        }

        /// <summary>
        /// Sets the colour temperature in Kelvin.
        /// </summary>
        public async Task<bool> SetTemperatureAsync(WiFiAccessoryModel device, int temperature, Origin origin, bool? linked = null)
        {
            Analytics.Instance.SendEvent_TemperatureChanged(device, temperature, origin);
            return await ChangeAsync(device, linked, l => l.HasTemperature, l => l.SetTemperatureAsync(temperature));
        }

        public Task<bool> SetHueSaturationAsync(WiFiAccessoryModel device, double hue, double saturation, bool? linked = null)
        {
            return ChangeAsync(device, linked, l => l.HasColors, l => l.SetHueSaturationAsync(hue, saturation));
        }

        #endregion

        #region Update check

        /// <summary>
        /// Runs an update check now (the preferences' button).
        /// </summary>
        public void CheckForUpdates(bool includeBeta, bool manualUpdate, bool showUpToDateMessage, bool showUpdateDialog, bool mandatoryAndBetaOnly)
        {
            OnCheckForUpdates?.Invoke(includeBeta, manualUpdate, showUpToDateMessage, showUpdateDialog, mandatoryAndBetaOnly);
        }

        /// <summary>
        /// Sets the update check timer: with beta versions, checks now, or stops the timer.
        /// </summary>
        public void IsNewUpdateAvailable(bool includeBeta, bool checkNow, bool disableTimer)
        {
            updateCheckTimer?.Dispose();
            updateCheckTimer = null;
            if (disableTimer)
            {
                return;
            }

            var dueTime = checkNow ? TimeSpan.Zero : TimeSpan.FromMinutes(1);
            updateCheckTimer = new Timer(_ => OnCheckForUpdates?.Invoke(includeBeta, false, false, true, false), null, dueTime, UpdateCheckInterval);
        }

        /// <summary>
        /// The update check through 003's AutoUpdate and the manifest at Globals.UpdateManifestUrl:
        /// AutoUpdate shows its own windows (a newer version, the installer download, "up to
        /// date"); the version the user skips is kept in the settings. It has no check without
        /// its window, so showUpdateDialog changes nothing. The start calls it on the UI thread.
        /// </summary>
        public void RunUpdateCheck(bool includeBeta, bool manualUpdate, bool showUpToDateMessage, bool showUpdateDialog, bool mandatoryAndBetaOnly)
        {
            var skipVersion = App.AppSettings.AutoUpdate_LastSkippedUpdate ?? "";
            var error = false;
            // True when the user started the installer or a mandatory update is pending.
            IsNewSoftwareUpdateAvailable = new AutoUpdate(App.AppSettings.Application_Language).CheckForUpdates(
                Globals.UpdateManifestUrl, "", "Obvoto Control Center", null, typeof(MainViewModel).Assembly.GetName().Version.ToString(),
                ref skipVersion, mandatoryAndBetaOnly, includeBeta, manualUpdate, showUpToDateMessage, false, ref error);
            App.AppSettings.AutoUpdate_LastSkippedUpdate = skipVersion;
        }

        #endregion
    }
}
