using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ControlCenter.Configuration;
using ControlCenter.Helper.Communication;
using ControlCenter.Helper.Utils;
using Obvoto.BaseClasses.WPF;

namespace ControlCenter.Models
{
    /// <summary>
    /// One accessory: its saved DeviceInfo, the transport to it and the request modules Common
    /// (info, identify, firmware), Lights, Battery and Bluetooth (the remote control).
    /// InitializeAsync connects and reads the accessory; it is initialised when every module that
    /// the accessory has could read its state.
    /// </summary>
    public class WiFiAccessoryModel : NotifiableData
    {
        /// <summary>
        /// Names in the accessory's feature list.
        /// </summary>
        public const string LightsFeature = "lights";
        public const string BatteryFeature = "battery";

        public WiFiAccessoryModel(DeviceInfo deviceInfo, bool isDiscovered)
        {
            DeviceInfo = deviceInfo;
            IsDiscovered = isDiscovered;
            LastSeen = DateTime.Now;
            CommunicationInfo = new CommunicationInfo(deviceInfo.IpAddress,
                string.IsNullOrEmpty(deviceInfo.IpAddress) && !string.IsNullOrEmpty(deviceInfo.DevicePath) ? CommunicationType.USB
                : ((WiFiAccessoryType)deviceInfo.DeviceType).GetAttribute<HasWebSocketAttribute>() != null ? CommunicationType.WebSocket : CommunicationType.HTTP);

            Common = new WiFiAccessoryRequestsCommon(this);
            Lights = new WiFiAccessoryRequestsLights(this);
            Battery = new WifiAccessoryRequestsBattery(this);
            Bluetooth = new WifiAccessoryRequestsBluetooth(this);

            Common.FirmwareUpdateStarted += OnFirmwareUpdateStarted;
            Common.FirmwareUpdateProgress += OnFirmwareUpdateProgress;
            Common.FirmwareUpdateFinished += OnFirmwareUpdateFinished;
        }

        #region properties

        public DeviceInfo DeviceInfo { get; }

        /// <summary>
        /// False for an accessory that the user added by its IP address.
        /// </summary>
        public bool IsDiscovered { get; }

        public string UniqueID => DeviceInfo.UniqueID;
        public string DeviceName => DeviceInfo.Name;

        /// <summary>
        /// The name that the user gave, else the accessory's own name.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(DeviceInfo.UserDefinedName) ? DeviceInfo.Name : DeviceInfo.UserDefinedName;

        public WiFiAccessoryRequestsCommon Common { get; }
        public WiFiAccessoryRequestsLights Lights { get; }
        public WifiAccessoryRequestsBattery Battery { get; }
        public WifiAccessoryRequestsBluetooth Bluetooth { get; }

        public CommunicationInfo CommunicationInfo { get; }
        public CommunicationType ConnectionType => CommunicationInfo.CommunicationType;

        /// <summary>
        /// Null while the accessory is not connected.
        /// </summary>
        public ICommunicationClient CommunicationClient { get; private set; }

        /// <summary>
        /// The type that the accessory reports, else the saved one.
        /// </summary>
        public WiFiAccessoryType AccessoryType => Common.AccessoryInfo.HardwareBoardType ?? (WiFiAccessoryType)DeviceInfo.DeviceType;

        public bool HasLights => HasFeature(LightsFeature);
        public bool HasBattery => HasFeature(BatteryFeature) && IsSupported<HasBatteryAttribute>();

        private bool hasWiFiSignalInfo;
        public bool HasWiFiSignalInfo { get => hasWiFiSignalInfo; set => SetProperty(ref hasWiFiSignalInfo, value); }

        public bool IsHidden
        {
            get => DeviceInfo.IsHidden;
            set
            {
                if (DeviceInfo.IsHidden != value)
                {
                    DeviceInfo.IsHidden = value;
                    NotifyPropertyChanged(nameof(IsHidden));
                }
            }
        }

        private bool isInitialized;
        public bool IsInitialized { get => isInitialized; private set => SetProperty(ref isInitialized, value); }

        public DateTime LastSeen { get; set; }

        private bool firmwareUpdateActive;
        public bool FirmwareUpdateActive { get => firmwareUpdateActive; private set => SetProperty(ref firmwareUpdateActive, value); }

        /// <summary>
        /// From the start of a firmware upload until the accessory accepted the first data.
        /// </summary>
        private bool firmwareUpdateInitializing;
        public bool FirmwareUpdateInitializing { get => firmwareUpdateInitializing; private set => SetProperty(ref firmwareUpdateInitializing, value); }

        private bool firmwareUpdateIsSuccessfullyFinished;
        public bool FirmwareUpdateIsSuccessfullyFinished { get => firmwareUpdateIsSuccessfullyFinished; private set => SetProperty(ref firmwareUpdateIsSuccessfullyFinished, value); }

        private double firmwareUpdateProgressPercent;
        public double FirmwareUpdateProgressPercent { get => firmwareUpdateProgressPercent; private set => SetProperty(ref firmwareUpdateProgressPercent, value); }

        #endregion

        #region events

        public event Action<WiFiAccessoryModel, bool> FirmwareUpdateFinished;

        /// <summary>
        /// An accessory added by IP address answered; it now carries its own id.
        /// </summary>
        public event Action<WiFiAccessoryModel> AddIpDeviceInitialized;

        /// <summary>
        /// The user asked for the accessory's settings window (or its firmware update).
        /// </summary>
        public event Action<WiFiAccessoryModel, WiFiAccessoryOpenSettingsEventArgs> OpenSettings;

        #endregion

        #region methods

        public void RequestOpenSettings(WiFiAccessoryOpenSettingsEventArgs args) => OpenSettings?.Invoke(this, args);

        /// <summary>
        /// Connects and reads the accessory: its info first, then the lights, battery and remote
        /// modules of the features it reports.
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            CommunicationClient ??= CreateCommunicationClient();

            bool isInitialized = await Common.InitializeAsync();
            if ((CommunicationClient as CommunicationClient)?.Client is Helper.Communication.Usb.UsbClient usbClient)
            {
                // Firmware that pushes its changes over USB needs no polling.
                usbClient.HasHidNotifications = IsSupported<HasUsbHidNotificationsAttribute>();
            }
            if (isInitialized && HasLights)
            {
                isInitialized = await Lights.InitializeAsync();
            }
            if (isInitialized && HasBattery)
            {
                isInitialized = await Battery.InitializeAsync();
            }
            if (isInitialized && IsSupported<HasBluetoothAttribute>())
            {
                isInitialized = await Bluetooth.InitializeAsync();
            }

            if (isInitialized && UniqueID == Globals.AddIpPlaceholderDeviceID)
            {
                // The accessory added by IP address takes its own name and id, as discovery gives them.
                var info = Common.AccessoryInfo;
                DeviceInfo.Name = string.IsNullOrEmpty(info.DisplayName) ? ControlCenterExtensions.GenerateDeviceName(info.ProductName, info.SerialNumber) : info.DisplayName;
                DeviceInfo.SerialNumber = info.SerialNumber;
                DeviceInfo.UniqueID = ControlCenterExtensions.GenerateDeviceUniqueId(DeviceInfo.Name, info.MacAddress, info.SerialNumber);
                DeviceInfo.Model = info.ProductName;
                NotifyPropertyChanged(nameof(UniqueID));
                NotifyPropertyChanged(nameof(DisplayName));
                AddIpDeviceInitialized?.Invoke(this);
            }

            IsInitialized = isInitialized;
            App.TraceLine(isInitialized ? TraceLevel.Info : TraceLevel.Warning, $"{DisplayName} ({CommunicationInfo.IpAddress}) initialized: {isInitialized}");
            if (isInitialized)
            {
                Helper.Analytics.Instance.SendEvent_AccessoryInitialized(this);
            }
            return isInitialized;
        }

        public async Task UninitializeAsync()
        {
            await Bluetooth.UninitializeAsync();
            await Battery.UninitializeAsync();
            await Lights.UninitializeAsync();
            await Common.UninitializeAsync();
            IsInitialized = false;

            if (CommunicationClient is IAsyncDisposable disposable)
            {
                CommunicationClient = null;
                await disposable.DisposeAsync();
            }
        }

        private ICommunicationClient CreateCommunicationClient()
        {
            if (CommunicationInfo.CommunicationType == CommunicationType.HTTP && !string.IsNullOrEmpty(CommunicationInfo.IpAddress))
            {
                var baseUri = new Uri("http://" + CommunicationInfo.IpAddress + "/");
                return new CommunicationClient(new Helper.Communication.Http.HttpClient(baseUri, Helper.Communication.CommunicationConfig.Instance.Value));
            }

            if (CommunicationInfo.CommunicationType == CommunicationType.WebSocket && !string.IsNullOrEmpty(CommunicationInfo.IpAddress))
            {
                return new CommunicationClient(new Helper.Communication.WebSocket.WebSocketClient(new Uri("ws://" + CommunicationInfo.IpAddress + "/obvoto/ws")));
            }

            if (CommunicationInfo.CommunicationType == CommunicationType.USB)
            {
                try
                {
                    return new CommunicationClient(new Helper.Communication.Usb.UsbClient(DeviceInfo.DevicePath, Helper.Communication.CommunicationConfig.Instance.Value));
                }
                catch (Exception e)
                {
                    App.TraceLine(TraceLevel.Warning, $"{DisplayName}: cannot open {DeviceInfo.DevicePath}: {e.Message}");
                    return null;
                }
            }

            App.TraceLine(TraceLevel.Warning, $"{DisplayName}: no transport for {CommunicationInfo.CommunicationType}");
            return null;
        }

        /// <summary>
        /// Whether the accessory's type has the feature and its firmware build is new enough.
        /// </summary>
        public bool IsSupported<T>() where T : AccessoryFeatureAttribute
            => AccessoryType.GetAttribute<T>()?.IsSupportedByFirmwareBuild(Common.AccessoryInfo.FirmwareBuildNumber) == true;

        private bool HasFeature(string feature) => Common.AccessoryInfo.Features?.Contains(feature) == true;

        /// <summary>
        /// Sets the name that the user gave and saves it; a name given here, not on the accessory,
        /// also goes to the accessory when its firmware can keep it.
        /// </summary>
        public void SetUserDefinedName(string name, bool fromDevice)
        {
            if (DeviceInfo.UserDefinedName == name)
            {
                return;
            }

            DeviceInfo.UserDefinedName = name;
            NotifyPropertyChanged(nameof(DisplayName));

            lock (App.AppSettings.Application_Accessories)
            {
                var saved = App.AppSettings.Application_Accessories.FirstOrDefault(d => d.UniqueID == UniqueID);
                if (saved != null)
                {
                    saved.UserDefinedName = name;
                    App.AppSettings.SaveSettings();
                }
            }

            if (!fromDevice && Common.IsFirmwareVersionSupportingDisplayNameSave())
            {
                _ = Common.PutAccessoryInfo(new WiFiAccessoryInfo { DisplayName = name });
            }
        }

        private void OnFirmwareUpdateStarted(WiFiAccessoryRequestsCommon common)
        {
            FirmwareUpdateProgressPercent = 0;
            FirmwareUpdateIsSuccessfullyFinished = false;
            FirmwareUpdateInitializing = true;
            FirmwareUpdateActive = true;
        }

        private void OnFirmwareUpdateProgress(WiFiAccessoryRequestsCommon common, double percent)
        {
            FirmwareUpdateInitializing = false;
            FirmwareUpdateProgressPercent = percent;
        }

        private void OnFirmwareUpdateFinished(WiFiAccessoryRequestsCommon common, bool isSuccess)
        {
            FirmwareUpdateIsSuccessfullyFinished = isSuccess;
            FirmwareUpdateInitializing = false;
            FirmwareUpdateActive = false;
            FirmwareUpdateFinished?.Invoke(this, isSuccess);
        }

        #endregion
    }

    /// <summary>
    /// How the accessory is reached: its IP address (with ":port" where it is not 80) and the transport.
    /// </summary>
    public class CommunicationInfo
    {
        public CommunicationInfo(string ipAddress, CommunicationType communicationType)
        {
            IpAddress = ipAddress;
            CommunicationType = communicationType;
        }

        public string IpAddress { get; }
        public CommunicationType CommunicationType { get; }
    }
}
