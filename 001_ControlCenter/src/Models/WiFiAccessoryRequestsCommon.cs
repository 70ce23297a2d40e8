/*
 * Keeps one accessory's device information in sync over its communication client and turns it into
 * UI state: a Wi-Fi signal icon and tooltip, remote-control pairing status, and the stored device
 * type. InitializeAsync fetches the info once and then subscribes to pushed updates. Both paths go
 * through UpdateAccessoryInfo, which merges changed fields into a single long-lived AccessoryInfo
 * object and refreshes the derived properties. PutAccessoryInfo and the notification callback
 * share the IsSettingValue flag, so pushed data is ignored while a write is in flight.
 * PutFirmwareUpdate checks the file, then sends prepare, chunked data and execute requests in that
 * order, raising start, progress and finish events. The data-contract classes at the end map the
 * wire field names.
 */
using ControlCenter.Configuration;
using ControlCenter.Helper;
using ControlCenter.Helper.Communication;
using ControlCenter.Models.Dto;
using Obvoto.BaseClasses.WPF;
using Sentry;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using static ControlCenter.Models.WiFiAccessoryModel;

namespace ControlCenter.Models
{
    public class WiFiAccessoryRequestsCommon : WiFiAccessoryRequests
    {
        /// <summary>
        /// Token from RegisterForNotifications, kept so UninitializeAsync can unsubscribe. It stays
        /// at its default until InitializeAsync has registered.
        /// </summary>
        private RegistrationToken _accessoryInfoEventToken;

        /// <summary>
        /// The instance is never replaced. UpdateAccessoryInfo copies changed values into it, so
        /// bindings keep the same reference and are told to re-read it through a property-changed
        /// notification.
        /// </summary>
        public WiFiAccessoryInfo AccessoryInfo { get; } = new WiFiAccessoryInfo();
        /// <summary>
        /// While true, the notification callback in InitializeAsync drops incoming info.
        /// PutAccessoryInfo sets it for the duration of its request.
        /// </summary>
        public bool IsSettingValue { get; set; }

        private Uri wifiSignalIcon = new Uri("pack://application:,,,/resources/wifi_signal_full.svg");
        public Uri WiFiSignalIcon { get { return wifiSignalIcon; } set { SetProperty(ref wifiSignalIcon, value); } }
        private string wifiSignalInfoIconTooltip = "";
        public string WiFiSignalInfoIconTooltip { get { return wifiSignalInfoIconTooltip; } set { SetProperty(ref wifiSignalInfoIconTooltip, value); } }
        private bool isRemoteControlPairing;
        /// <summary>
        /// RemoteControlStatusChanged fires only when SetProperty reports that the value actually
        /// changed.
        /// </summary>
        public bool IsRemoteControlPairing { get { return isRemoteControlPairing; } set { if (SetProperty(ref isRemoteControlPairing, value)) RemoteControlStatusChanged?.Invoke(this); } }

        private bool isRemoteControlPaired;
        /// <summary>
        /// RemoteControlTooltip is derived from this value, so its change is announced here too.
        /// </summary>
        public bool IsRemoteControlPaired { get { return isRemoteControlPaired; } set { if (SetProperty(ref isRemoteControlPaired, value)) { NotifyPropertyChanged(nameof(RemoteControlTooltip)); RemoteControlStatusChanged?.Invoke(this); } } }

        private string remoteControlAssignedTo;
        /// <summary>
        /// Null means no remote control is assigned, and the tooltip falls back to the paired or
        /// disconnected text.
        /// </summary>
        public string RemoteControlAssignedTo { get { return remoteControlAssignedTo; } set { if (SetProperty(ref remoteControlAssignedTo, value)) { NotifyPropertyChanged(nameof(RemoteControlTooltip)); RemoteControlStatusChanged?.Invoke(this); } } }
        /// <summary>
        /// An assignment wins over pairing. With AccessoryId "A1" set, the assigned-to text
        /// formatted with "A1" is shown even when IsRemoteControlPaired is false.
        /// IsRemoteControlPairing has no effect on the tooltip.
        /// </summary>
        public string RemoteControlTooltip
        {
            get
            {
                if (RemoteControlAssignedTo != null)
                    return String.Format(Obvoto.BaseClasses.Localization.Loc.GetString("RemoteControlTooltipAssignedTo"), RemoteControlAssignedTo);
                if (IsRemoteControlPaired)
                    return Obvoto.BaseClasses.Localization.Loc.GetString("RemoteControlTooltipPaired");
                return Obvoto.BaseClasses.Localization.Loc.GetString("RemoteControlTooltipDisconnected");
            }
        }

        public RelayCommand IdentifyCommand { get; }

        /// <summary>
        /// PutFirmwareUpdate raises Started before any check, Progress after each sent chunk with a
        /// percentage up to 100, and Finished with the overall result, including on failure.
        /// </summary>
        public event Action<WiFiAccessoryRequestsCommon> FirmwareUpdateStarted;
        public event Action<WiFiAccessoryRequestsCommon, double> FirmwareUpdateProgress;
        public event Action<WiFiAccessoryRequestsCommon, bool> FirmwareUpdateFinished;

        public event Action<WiFiAccessoryRequestsCommon> RemoteControlStatusChanged;

        public WiFiAccessoryRequestsCommon(WiFiAccessoryModel parent) : base(parent)
        {
            IdentifyCommand = new RelayCommand(OnIdentify);
        }

        /// <summary>
        /// Initialization succeeds only if the first fetch returns valid info and a communication
        /// client is available for the subscription.
        /// </summary>
        public override async Task<bool> InitializeAsync()
        {
            var isInitialized = await UpdateAccessoryInfoAsync();
            if (isInitialized && TryGetCommunicationClient(out var communicationClient))
            {
                // The second delegate returns true while the parent is hidden or a firmware update
                // is active.
                _accessoryInfoEventToken = communicationClient.RegisterForNotifications<WiFiAccessoryInfo>(Endpoints.GetAccessoryInfo,
                    response =>
                    {
                        // Failed notifications, and those arriving during a PUT, are skipped.
                        // Invalid payloads are rejected inside UpdateAccessoryInfo.
                        if (response.Succeeded && !IsSettingValue)
                        {
                            UpdateAccessoryInfo(response.Parse());
                        }
                        return Task.CompletedTask;
                    }, () => { return Parent.IsHidden || Parent.FirmwareUpdateActive; });
            }
            else if (isInitialized)
            {
                // The info was loaded but no client could be subscribed, so the initialization is
                // reported as failed.
                isInitialized = false;
            }

            return SetIsInitialized(isInitialized);
        }

        public override Task UninitializeAsync()
        {
            // With no client there is nothing to unregister. The token may still hold its default
            // if registration never happened.
            CommunicationClient?.UnregisterFromNotifications(_accessoryInfoEventToken);
            SetIsInitialized(false);
            return Task.CompletedTask;
        }

        void OnIdentify()
        {
            // Runs Identify on the thread pool without waiting for it; the boolean result is
            // discarded.
            Task.Run(async () => await Identify());
        }

        /// <summary>
        /// Returns null both when no client is available and when the request fails.
        /// UpdateAccessoryInfo treats null as invalid.
        /// </summary>
        async Task<WiFiAccessoryInfo> GetAccessoryInfo()
        {
            WiFiAccessoryInfo info = null;
            if (!TryGetCommunicationClient(out var communicationClient))
            {
                return info;
            }

            var response = await communicationClient.SendAsync<WiFiAccessoryInfo>(Endpoints.GetAccessoryInfo);
            if (response.Succeeded)
            {
                info = response.Parse();
            }

            return info;
        }

        public async Task<bool> PutAccessoryInfo(WiFiAccessoryInfo accessoryInfo)
        {
            // A null argument returns before IsSettingValue is touched.
            if (accessoryInfo == null)
            {
                return false;
            }

            // block notification events while setting values
            // the accessory would return old values for Keylight Mini, because it is still processing the changes when the GET request is answered by the plugin.
            IsSettingValue = true;
            try
            {
                if (!TryGetCommunicationClient(out var communicationClient))
                {
                    return false;
                }

                var response = await communicationClient.SendAsync<WiFiAccessoryInfo, EmptyResponse>(Endpoints.PutAccessoryInfo, accessoryInfo);
                return response.Succeeded;
            }
            finally
            {
                // Resets the flag on every exit, including the early return for a missing client
                // and any exception from SendAsync.
                IsSettingValue = false;
            }
        }

        public async Task<bool> Identify()
        {
            if (!TryGetCommunicationClient(out var communicationClient))
            {
                return false;
            }

            var response = await communicationClient.SendAsync<EmptyResponse>(Endpoints.PostIdentify);
            return response.Succeeded;
        }

        /// <summary>
        /// Each stage runs only if isSuccess is still true after the previous one: file check,
        /// open, prepare with the file size, chunked data upload, then execute. The stream is
        /// disposed and Finished is raised in all cases.
        /// </summary>
        public async Task<bool> PutFirmwareUpdate(string filePath)
        {
            App.TraceIn();

            FirmwareUpdateStarted?.Invoke(this);

            var isSuccess = IsFirmwareFileValid(filePath);

            // open firmware file stream for reading
            FileStream fileStream = null;
            if (isSuccess)
            {
                // An exception while opening is swallowed and leaves the stream null, which fails
                // the update.
                try { fileStream = File.OpenRead(filePath); } catch { }
                if (fileStream == null)
                {
                    isSuccess = false;
                }
            }

            // send firmware update prepare
            if (isSuccess)
            {
                var prepare = new WiFiAccessoryFirmwareUpdatePrepare()
                {
                    Size = (int)fileStream.Length,
                };
                if (!TryGetCommunicationClient(out var communicationClient))
                {
                    isSuccess = false;
                }
                else
                {
                    var prepareResponse = await communicationClient.SendAsync<WiFiAccessoryFirmwareUpdatePrepare, EmptyResponse>(Endpoints.PutFirmwareUpdatePrepare, prepare);
                    isSuccess = prepareResponse.Succeeded;
                    if (!prepareResponse.Succeeded)
                    {
                        App.TraceLine(System.Diagnostics.TraceLevel.Error, $"Firmware Update: Prepare failed with {(int)prepareResponse.StatusCode}");
                    }
                }
            }


            // send firmware file content
            if (isSuccess)
            {
                // For a 10000-byte file over WebSocket, two chunks are sent, 8192 bytes at offset
                // 0 and 1808 bytes at offset 8192, with progress reported as 81.92 and then 100.
                // Other transports use 4096-byte chunks.
                int chunkSize = Parent.CommunicationInfo.CommunicationType == CommunicationType.WebSocket ? 8192 : 4096;
                int fileSize = (int)fileStream.Length;

                int offset = 0;
                // The retry budget is shared by the whole upload, not reset per chunk.
                int maxRetries = App.AppSettings.Application_FirmwareUpdateMaxTimeouts;
                int retries = 0;
                while (fileSize > offset)
                {
                    // The last chunk is shortened to the remaining bytes.
                    int size = Math.Min(fileSize - offset, chunkSize);
                    byte[] chunk = new byte[size];
                    try { fileStream.Read(chunk, 0, size); }
                    catch
                    {
                        // A read error ends the loop with offset below fileSize, which the check
                        // after the loop turns into failure.
                        break;
                    }

                    // Copies the endpoint record with the chunk offset as its query, for example
                    // "?offset=8192".
                    var putFirmwareUpdateDataEndpoint = Endpoints.PutFirmwareUpdateData with { Parameter = $"?offset={offset}" };
                    if (!TryGetCommunicationClient(out var communicationClient))
                    {
                        isSuccess = false;
                        break;
                    }

                    var dataResponse = await communicationClient.SendAsync<EmptyResponse>(putFirmwareUpdateDataEndpoint, chunk);
                    if (!dataResponse.Succeeded)
                    {
                        App.TraceLine(System.Diagnostics.TraceLevel.Error, $"Firmware Update: Send data failed with {(int)dataResponse.StatusCode}");
                        // Only BadRequest and RequestTimeout are retried. Any other status ends
                        // the upload.
                        if (dataResponse.StatusCode == HttpStatusCode.BadRequest || dataResponse.StatusCode == HttpStatusCode.RequestTimeout)
                        {
                            if (retries < maxRetries)
                            {
                                retries++;
                                // Thread.Sleep blocks the current thread for 200 ms before the
                                // resend.
                                Thread.Sleep(200);
                                App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"Retry to upload the firmware request for the {retries} time");
                                if (!TryGetCommunicationClient(out communicationClient))
                                {
                                    isSuccess = false;
                                    break;
                                }

                                // Resends the same chunk right away. If this succeeds, execution
                                // falls through to the offset advance below.
                                dataResponse = await communicationClient.SendAsync<EmptyResponse>(putFirmwareUpdateDataEndpoint, chunk);
                                if (!dataResponse.Succeeded)
                                {
                                    App.TraceLine(System.Diagnostics.TraceLevel.Error, $"Firmware Update: Send data failed with {(int)dataResponse.StatusCode}");
                                    // If the resend fails again with a retryable status and budget
                                    // remains, the stream is rewound to the chunk start. The
                                    // continue then re-reads and re-sends the same chunk, because
                                    // offset was not advanced.
                                    if ((dataResponse.StatusCode == HttpStatusCode.BadRequest || dataResponse.StatusCode == HttpStatusCode.RequestTimeout) && retries < maxRetries)
                                    {
                                        retries++;
                                        Thread.Sleep(200);
                                        fileStream.Position = offset;
                                        continue;
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Reached only after the chunk was accepted, either on the first try or after
                    // a retry.
                    offset += size;
                    FirmwareUpdateProgress?.Invoke(this, (offset * 100.0) / fileSize);
                }
                // Every break leaves offset short of fileSize, so success here means every byte
                // was acknowledged.
                isSuccess = fileSize == offset;
            }

            // send firmware update execute
            if (isSuccess)
            {
                // Execute is sent only after the full image has been uploaded.
                if (!TryGetCommunicationClient(out var communicationClient))
                {
                    isSuccess = false;
                }
                else
                {
                    var executeResponse = await communicationClient.SendAsync<EmptyResponse>(Endpoints.PostFirmwareUpdateExecute);
                    isSuccess = executeResponse.Succeeded;
                }
            }

            // The stream is null when validation or opening failed.
            fileStream?.Dispose();

            FirmwareUpdateFinished?.Invoke(this, isSuccess);

            App.TraceOut();

            return isSuccess;
        }

        /// <summary>
        /// A file passes if it exists, can be opened, is longer than 128 bytes, and its first 128
        /// bytes read fully and marshal into the header struct. The parsed header is not inspected.
        /// A 128-byte file fails; a 129-byte file passes.
        /// </summary>
        bool IsFirmwareFileValid(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            FileStream fileStream = null;
            try { fileStream = File.OpenRead(filePath); } catch { }
            if (fileStream == null)
            {
                return false;
            }

            var isValid = false;

            var byteCount = 128; // 128 bytes for file header
            if (fileStream.Length > byteCount)
            {
                var byteArray = new byte[byteCount];
                if (fileStream.Read(byteArray, 0, byteCount) == byteCount)
                {
                    // Marshal.PtrToStructure throws if the bytes cannot be converted to the header
                    // layout, and that exception leaves this method.
                    ByteArrayToStructure<WiFiAccessoryFirmwareFileHeader>(byteArray);

                    isValid = true;
                }
            }

            fileStream.Close();
            fileStream.Dispose();

            return isValid;
        }

        /// <summary>
        /// Pins the array so the garbage collector cannot move it while Marshal copies its bytes
        /// into a new T. The handle is freed even if the copy throws. The array must hold at least
        /// the marshalled size of T.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public bool IsFirmwareVersionSupportingDisplayNameSave()
        {
            return Parent.IsSupported<HasDisplayNameSaveSupportAttribute>();
        }

        /// <summary>
        /// A null result from GetAccessoryInfo reaches UpdateAccessoryInfo, which hides the Wi-Fi
        /// indicator and returns false.
        /// </summary>
        public async Task<bool> UpdateAccessoryInfoAsync()
        {
            return UpdateAccessoryInfo(await GetAccessoryInfo());
        }

        /// <summary>
        /// Invalid or null info hides the Wi-Fi indicator and returns false without touching
        /// AccessoryInfo. Otherwise changed fields are copied one by one. Nested sections that are
        /// absent from the new info keep their old values and are never cleared.
        /// </summary>
        public bool UpdateAccessoryInfo(WiFiAccessoryInfo newAccessoryInfo)
        {
            if (newAccessoryInfo == null || !newAccessoryInfo.IsValid())
            {
                Parent.HasWiFiSignalInfo = false;
                return false;
            }

            var hasChanges = false;
            var hasDisplayNameChanges = false;
            if (newAccessoryInfo.ProductName != AccessoryInfo.ProductName)
            {
                AccessoryInfo.ProductName = newAccessoryInfo.ProductName;
                hasChanges = true;
            }
            if (newAccessoryInfo.HardwareBoardType != AccessoryInfo.HardwareBoardType)
            {
                AccessoryInfo.HardwareBoardType = newAccessoryInfo.HardwareBoardType;
                hasChanges = true;
            }
            if (newAccessoryInfo.MacAddress != AccessoryInfo.MacAddress)
            {
                AccessoryInfo.MacAddress = newAccessoryInfo.MacAddress;
                hasChanges = true;
            }
            if (newAccessoryInfo.FirmwareBuildNumber != AccessoryInfo.FirmwareBuildNumber)
            {
                AccessoryInfo.FirmwareBuildNumber = newAccessoryInfo.FirmwareBuildNumber;
                hasChanges = true;
            }
            if (newAccessoryInfo.FirmwareVersion != AccessoryInfo.FirmwareVersion)
            {
                AccessoryInfo.FirmwareVersion = newAccessoryInfo.FirmwareVersion;
                hasChanges = true;
            }
            if (newAccessoryInfo.SerialNumber != AccessoryInfo.SerialNumber)
            {
                AccessoryInfo.SerialNumber = newAccessoryInfo.SerialNumber;
                hasChanges = true;
            }
            // Features is an array, so != compares references. Two distinct arrays with equal
            // contents still count as a change.
            if (newAccessoryInfo.Features != AccessoryInfo.Features)
            {
                AccessoryInfo.Features = newAccessoryInfo.Features;
                hasChanges = true;
            }
            // A new display name is also passed to the parent after the merge.
            if (newAccessoryInfo.DisplayName != AccessoryInfo.DisplayName)
            {
                AccessoryInfo.DisplayName = newAccessoryInfo.DisplayName;
                hasDisplayNameChanges = true;
                hasChanges = true;
            }
            if (newAccessoryInfo.LedCount != AccessoryInfo.LedCount)
            {
                AccessoryInfo.LedCount = newAccessoryInfo.LedCount;
                hasChanges = true;
            }
            // Nested objects are created the first time the accessory reports them, so later
            // comparisons never run against null.
            if (newAccessoryInfo.WiFiInfo != null)
            {
                if (AccessoryInfo.WiFiInfo == null)
                {
                    AccessoryInfo.WiFiInfo = new WiFiAccessoryWiFiSignalInfo();
                }
                if (newAccessoryInfo.WiFiInfo.SSID != AccessoryInfo.WiFiInfo.SSID)
                {
                    AccessoryInfo.WiFiInfo.SSID = newAccessoryInfo.WiFiInfo.SSID;
                    hasChanges = true;
                }
                if (newAccessoryInfo.WiFiInfo.FrequencyMHz != AccessoryInfo.WiFiInfo.FrequencyMHz)
                {
                    AccessoryInfo.WiFiInfo.FrequencyMHz = newAccessoryInfo.WiFiInfo.FrequencyMHz;
                    hasChanges = true;
                }
                if (newAccessoryInfo.WiFiInfo.RSSI != AccessoryInfo.WiFiInfo.RSSI)
                {
                    AccessoryInfo.WiFiInfo.RSSI = newAccessoryInfo.WiFiInfo.RSSI;
                    hasChanges = true;
                }
            }
            if (newAccessoryInfo.BluetoothInfo != null)
            {
                if (AccessoryInfo.BluetoothInfo == null)
                {
                    AccessoryInfo.BluetoothInfo = new WiFiAccessoryBluetoothInfo();
                }
                if (newAccessoryInfo.BluetoothInfo.IsPairing != AccessoryInfo.BluetoothInfo.IsPairing)
                {
                    AccessoryInfo.BluetoothInfo.IsPairing = newAccessoryInfo.BluetoothInfo.IsPairing;
                    hasChanges = true;
                }
                if (newAccessoryInfo.BluetoothInfo.IsPaired != AccessoryInfo.BluetoothInfo.IsPaired)
                {
                    AccessoryInfo.BluetoothInfo.IsPaired = newAccessoryInfo.BluetoothInfo.IsPaired;
                    hasChanges = true;
                }
                if (newAccessoryInfo.BluetoothInfo.RemoteControlInfo != null)
                {
                    if (AccessoryInfo.BluetoothInfo.RemoteControlInfo == null)
                    {
                        AccessoryInfo.BluetoothInfo.RemoteControlInfo = new WiFiAccessoryBluetoothInfoRemoteControl();
                    }
                    if (newAccessoryInfo.BluetoothInfo.RemoteControlInfo.Id != AccessoryInfo.BluetoothInfo.RemoteControlInfo.Id)
                    {
                        AccessoryInfo.BluetoothInfo.RemoteControlInfo.Id = newAccessoryInfo.BluetoothInfo.RemoteControlInfo.Id;
                        hasChanges = true;
                    }
                    if (newAccessoryInfo.BluetoothInfo.RemoteControlInfo.FirmwareBuildNumber != AccessoryInfo.BluetoothInfo.RemoteControlInfo.FirmwareBuildNumber)
                    {
                        AccessoryInfo.BluetoothInfo.RemoteControlInfo.FirmwareBuildNumber = newAccessoryInfo.BluetoothInfo.RemoteControlInfo.FirmwareBuildNumber;
                        hasChanges = true;
                    }
                    if (newAccessoryInfo.BluetoothInfo.RemoteControlInfo.FirmwareVersion != AccessoryInfo.BluetoothInfo.RemoteControlInfo.FirmwareVersion)
                    {
                        AccessoryInfo.BluetoothInfo.RemoteControlInfo.FirmwareVersion = newAccessoryInfo.BluetoothInfo.RemoteControlInfo.FirmwareVersion;
                        hasChanges = true;
                    }
                    if (newAccessoryInfo.BluetoothInfo.RemoteControlInfo.AccessoryId != AccessoryInfo.BluetoothInfo.RemoteControlInfo.AccessoryId)
                    {
                        AccessoryInfo.BluetoothInfo.RemoteControlInfo.AccessoryId = newAccessoryInfo.BluetoothInfo.RemoteControlInfo.AccessoryId;
                        hasChanges = true;
                    }
                }
            }
            if (newAccessoryInfo.PowerInfo != null)
            {
                if (AccessoryInfo.PowerInfo == null)
                {
                    AccessoryInfo.PowerInfo = new WiFiAccessoryPowerInfo();
                }
                if (newAccessoryInfo.PowerInfo.OperationMode != AccessoryInfo.PowerInfo.OperationMode)
                {
                    AccessoryInfo.PowerInfo.OperationMode = newAccessoryInfo.PowerInfo.OperationMode;
                    hasChanges = true;
                }
                if (newAccessoryInfo.PowerInfo.MaximumBrightness != AccessoryInfo.PowerInfo.MaximumBrightness)
                {
                    AccessoryInfo.PowerInfo.MaximumBrightness = newAccessoryInfo.PowerInfo.MaximumBrightness;
                    hasChanges = true;
                }
                if (newAccessoryInfo.PowerInfo.MaximumLumen != AccessoryInfo.PowerInfo.MaximumLumen)
                {
                    AccessoryInfo.PowerInfo.MaximumLumen = newAccessoryInfo.PowerInfo.MaximumLumen;
                    hasChanges = true;
                }
            }

            // Runs on every valid update, whether or not anything changed. Settings are written
            // only when the reported board type differs from the parent's device type, and only
            // for the saved entry matching the parent's UniqueID.
            if (AccessoryInfo.HardwareBoardType.HasValue && Parent.DeviceInfo != null)
            {
                if (Parent.DeviceInfo.DeviceType != (int)AccessoryInfo.HardwareBoardType)
                {
                    Parent.DeviceInfo.DeviceType = (int)AccessoryInfo.HardwareBoardType;
                    var savedDevice = App.AppSettings.Application_Accessories.FirstOrDefault(d => d.UniqueID == Parent.UniqueID);
                    if (savedDevice != null)
                    {
                        savedDevice.DeviceType = (int)AccessoryInfo.HardwareBoardType;
                        App.AppSettings.SaveSettings();
                    }
                }
            }

            // The Wi-Fi and remote-control properties are recomputed only when some field changed.
            // Identical repeated notifications leave the UI alone.
            if (hasChanges)
            {
                UpdateWiFiInfo(AccessoryInfo);
                UpdateBluetoothInfo(AccessoryInfo);

                NotifyPropertyChanged(nameof(AccessoryInfo));
            }

            if (hasDisplayNameChanges)
            {
                Parent.SetUserDefinedName(newAccessoryInfo.DisplayName, true);
            }

            // Returns true for any valid info, even when nothing changed.
            return true;
        }

        /// <summary>
        /// Warning throttle for weak signals. Up to 10 warnings are logged first. After that, one
        /// more is logged once 5 minutes have passed since the last one, and the counter is reset,
        /// which allows a new run of 10.
        /// </summary>
        private int lastWiFiQualityLogCount = 0;
        private DateTime lastWiFiQualityLogTime = DateTime.Now;
        /// <summary>
        /// Readings at or below this quality are logged as warnings. The same value is the upper
        /// bound of the low-signal icon.
        /// </summary>
        private const int CriticalWiFiQuality = 40;

        void UpdateWiFiInfo(WiFiAccessoryInfo accessoryInfo)
        {
            // Without Wi-Fi data or a signal reading, the icon and tooltip keep their previous
            // values and only the indicator is hidden.
            if (accessoryInfo.WiFiInfo == null || accessoryInfo.WiFiInfo.RSSI == null)
            {
                Parent.HasWiFiSignalInfo = false;
                return;
            }

            var quality = 0.0;
            double bestDBm = -20; // full signal
            double worstDBm = -85;  // usable signal

            double totalWidth = bestDBm - worstDBm;
            if (accessoryInfo.WiFiInfo.RSSI <= worstDBm)
            {
                quality = 0.0;
            }
            else if (accessoryInfo.WiFiInfo.RSSI >= bestDBm)
            {
                quality = 100;
            }
            else
            {
                // With W = 65 and d = -20 minus RSSI, the formula equals 100 - 15(d/W) -
                // 62(d/W)^2. At -50 dBm (d = 30) quality is about 79.9, giving the full icon. At
                // -70 dBm it is about 51.8, giving the medium icon. At -80 dBm it is about 33.3,
                // giving the low icon and a warning. At -84 dBm it is about 25.1, while -85 dBm
                // and below give 0.
                quality = (100.0 * totalWidth * totalWidth - (bestDBm - accessoryInfo.WiFiInfo.RSSI.Value) * (15 * totalWidth + 62 * (bestDBm - accessoryInfo.WiFiInfo.RSSI.Value))) / (totalWidth * totalWidth);
            }

            if (quality >= 60.0)
            {
                WiFiSignalIcon = new Uri("pack://application:,,,/resources/wifi_signal_full.svg");
            }
            else if (quality <= 40.0)
            {
                WiFiSignalIcon = new Uri("pack://application:,,,/resources/wifi_signal_low.svg");
            }
            else
            {
                WiFiSignalIcon = new Uri("pack://application:,,,/resources/wifi_signal_medium.svg");
            }

            // Frequency is shown in GHz with one decimal, so 2412 MHz becomes "2.4 GHz" and 5180
            // MHz becomes "5.2 GHz". A null frequency formats as an empty number.
            WiFiSignalInfoIconTooltip = $"{accessoryInfo.WiFiInfo.SSID}\n{(accessoryInfo.WiFiInfo.FrequencyMHz / 1000.0):0.0} GHz";
            if (App.AppSettings.Application_DisplayWifiSignalStrength)
            {
                // Quality is rounded to a whole percent, so 79.87 is shown as 80%.
                WiFiSignalInfoIconTooltip += $"\n{quality:0}%";
            }

            if (quality <= CriticalWiFiQuality)
            {
                var doLog = false;
                if (lastWiFiQualityLogCount < 10)
                {
                    doLog = true;
                    lastWiFiQualityLogCount++;
                }
                else if (DateTime.Now.Subtract(lastWiFiQualityLogTime) > TimeSpan.FromMinutes(5))
                {
                    doLog = true;
                    lastWiFiQualityLogCount = 0;
                }

                if (doLog)
                {
                    App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"{Parent.DeviceName}: Low Wi-Fi signal strength : {quality}%");
                    lastWiFiQualityLogTime = DateTime.Now;
                }
            }

            // The indicator is shown only after the icon and tooltip have been updated.
            Parent.HasWiFiSignalInfo = true;
        }

        /// <summary>
        /// A missing Bluetooth section maps to not pairing, not paired and unassigned. Each
        /// property that changes raises RemoteControlStatusChanged, so one update can fire the
        /// event up to three times.
        /// </summary>
        void UpdateBluetoothInfo(WiFiAccessoryInfo accessoryInfo)
        {
            IsRemoteControlPairing = accessoryInfo.BluetoothInfo?.IsPairing ?? false;
            IsRemoteControlPaired = accessoryInfo.BluetoothInfo?.IsPaired ?? false;
            RemoteControlAssignedTo = accessoryInfo.BluetoothInfo?.RemoteControlInfo?.AccessoryId;
        }
    }

    /// <summary>
    /// Wire format of the accessory-info endpoint. EmitDefaultValue = false leaves nulls, and a
    /// LedCount of 0, out of serialized output, so PutAccessoryInfo sends only the fields that are
    /// set.
    /// </summary>
    [DataContract]
    public class WiFiAccessoryInfo
    {
        [DataMember(Name = "productName", EmitDefaultValue = false)]
        public string ProductName { get; set; }
        [DataMember(Name = "hardwareBoardType", EmitDefaultValue = false)]
        public WiFiAccessoryType? HardwareBoardType { get; set; }
        [DataMember(Name = "macAddress", EmitDefaultValue = false)]
        public string MacAddress { get; set; }
        [DataMember(Name = "firmwareBuildNumber", EmitDefaultValue = false)]
        public int? FirmwareBuildNumber { get; set; }
        [DataMember(Name = "firmwareVersion", EmitDefaultValue = false)]
        public string FirmwareVersion { get; set; }
        [DataMember(Name = "serialNumber", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }
        [DataMember(Name = "features", EmitDefaultValue = false)]
        public string[] Features { get; set; }
        [DataMember(Name = "displayName", EmitDefaultValue = false)]
        public string DisplayName { get; set; }
        [DataMember(Name = "wifi-info", EmitDefaultValue = false)]
        public WiFiAccessoryWiFiSignalInfo WiFiInfo { get; set; }
        [DataMember(Name = "ledCount", EmitDefaultValue = false)]
        public int LedCount { get; set; }
        [DataMember(Name = "bt-info", EmitDefaultValue = false)]
        public WiFiAccessoryBluetoothInfo BluetoothInfo { get; set; }
        [DataMember(Name = "power-info", EmitDefaultValue = false)]
        public WiFiAccessoryPowerInfo PowerInfo { get; set; }

        /// <summary>
        /// Valid info needs a non-blank product name, at least one feature, and a board type that
        /// is either absent or not negative. A payload with "features": [] is rejected.
        /// </summary>
        public bool IsValid()
        {
            if(string.IsNullOrWhiteSpace(ProductName) || (HardwareBoardType != null && HardwareBoardType < 0) || Features == null || Features.Length == 0 )
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Network settings contract that carries credentials, security type and channel in addition to
    /// SSID and frequency. Each field is omitted when null.
    /// </summary>
    [DataContract]
    public class WiFiAccessoryWiFiInfo
    {
        [DataMember(Name = "ssid", EmitDefaultValue = false)]
        public string SSID { get; set; }
        [DataMember(Name = "passphrase", EmitDefaultValue = false)]
        public string Passphrase { get; set; }
        [DataMember(Name = "securityType", EmitDefaultValue = false)]
        public WiFiAccessorySecurityType? SecurityType { get; set; }
        [DataMember(Name = "channel", EmitDefaultValue = false)]
        public int? Channel { get; set; }
        [DataMember(Name = "frequencyMHz", EmitDefaultValue = false)]
        public int? FrequencyMHz { get; set; }
    }

    /// <summary>
    /// Read-only signal report used by UpdateWiFiInfo. RSSI is in dBm and drives the quality value,
    /// and FrequencyMHz is shown in the tooltip converted to GHz.
    /// </summary>
    [DataContract]
    public class WiFiAccessoryWiFiSignalInfo
    {
        [DataMember(Name = "ssid", EmitDefaultValue = false)]
        public string SSID { get; set; }
        [DataMember(Name = "frequencyMHz", EmitDefaultValue = false)]
        public int? FrequencyMHz { get; set; }
        [DataMember(Name = "rssi", EmitDefaultValue = false)]
        public int? RSSI { get; set; }
    }
}
