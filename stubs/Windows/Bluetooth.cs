// Stand-in for the WinRT Bluetooth LE API of Windows (Windows.Devices.Bluetooth, .Advertisement,
// .GenericAttributeProfile, Windows.Devices.Radios): one adapter whose radio is on and with no
// accessory in range. The watcher receives no advertisements, no LE device is found at any address,
// and the GATT types, which only a found device hands out, answer Unreachable.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Radios;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Radios
{
    public enum RadioState { Unknown, On, Off, Disabled }

    public sealed class Radio
    {
        internal Radio(RadioState state) { State = state; }

        public RadioState State { get; }

        public event TypedEventHandler<Radio, object> StateChanged;
    }
}

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus { Disconnected, Connected }

    public enum BluetoothCacheMode { Cached, Uncached }

    public enum BluetoothError { Success, RadioNotAvailable, ResourceInUse, DeviceNotConnected, OtherError, DisabledByPolicy, NotSupported, DisabledByUser, ConsentRequired, TransportNotSupported }

    public sealed class BluetoothAdapter
    {
        private static readonly BluetoothAdapter Default = new BluetoothAdapter();
        /// <summary>
        /// The radio is fixed at On here and StateChanged is never raised; on Windows the state
        /// follows the real radio and the event fires when it changes.
        /// </summary>
        private readonly Radio _radio = new Radio(RadioState.On);

        private BluetoothAdapter() { }

        /// <summary>
        /// Always hands back the one adapter here; on Windows the result is null when the machine
        /// has no Bluetooth adapter.
        /// </summary>
        public static Task<BluetoothAdapter> GetDefaultAsync() => Task.FromResult(Default);

        public static string GetDeviceSelector() => "System.Devices.InterfaceClassGuid:=\"{92383B0E-F90E-4AC9-8D44-8C2D0D0EBDA2}\"";

        public Task<Radio> GetRadioAsync() => Task.FromResult(_radio);

        public string DeviceId => "BTHENUM\\StandInAdapter";
        /// <summary>
        /// Fixed at 0 here; Windows reports the adapter's own Bluetooth address.
        /// </summary>
        public ulong BluetoothAddress => 0;
        public bool IsLowEnergySupported => true;
        public bool AreLowEnergySecureConnectionsSupported => true;
        public bool IsCentralRoleSupported => true;
        public bool IsExtendedAdvertisingSupported => false;
    }

    public sealed class BluetoothDeviceId
    {
        internal BluetoothDeviceId(string id) { Id = id; }

        public string Id { get; }
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private BluetoothLEDevice() { }

        /// <summary>No accessory is in range, so no address leads to a device.</summary>
        public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress) => Task.FromResult<BluetoothLEDevice>(null);

        public string Name { get; private set; }
        public BluetoothConnectionStatus ConnectionStatus => BluetoothConnectionStatus.Disconnected;
        public BluetoothDeviceId BluetoothDeviceId { get; private set; }
        public IReadOnlyList<GattDeviceService> GattServices { get; } = new GattDeviceService[0];

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid) => GetGattServicesForUuidAsync(serviceUuid, BluetoothCacheMode.Cached);

        /// <summary>
        /// The UUID and the cache mode are both ignored here and the answer is always Unreachable
        /// with no services; Windows asks the device for the services with that UUID.
        /// </summary>
        public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid, BluetoothCacheMode cacheMode) =>
            Task.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, new GattDeviceService[0]));

        public void Dispose() { }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode { Passive, Active }

    public enum BluetoothLEAdvertisementWatcherStatus { Created, Started, Stopping, Stopped, Aborted }

    public sealed class BluetoothLEManufacturerData
    {
        public ushort CompanyId { get; set; }
        public IBuffer Data { get; set; }
    }

    public sealed class BluetoothLEAdvertisement
    {
        public string LocalName { get; set; }
        public IList<BluetoothLEManufacturerData> ManufacturerData { get; } = new List<BluetoothLEManufacturerData>();
    }

    public sealed class BluetoothLEAdvertisementFilter
    {
        public BluetoothLEAdvertisement Advertisement { get; set; } = new BluetoothLEAdvertisement();
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        private BluetoothLEAdvertisementReceivedEventArgs() { }

        public BluetoothLEAdvertisement Advertisement { get; private set; }
        public ulong BluetoothAddress { get; private set; }
        public short RawSignalStrengthInDBm { get; private set; }
    }

    public sealed class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
        internal BluetoothLEAdvertisementWatcherStoppedEventArgs(BluetoothError error) { Error = error; }

        public BluetoothError Error { get; }
    }

    /// <summary>Scans until stopped; with no accessory in range nothing is ever received.</summary>
    public sealed class BluetoothLEAdvertisementWatcher
    {
        public BluetoothLEScanningMode ScanningMode { get; set; }
        public BluetoothLEAdvertisementFilter AdvertisementFilter { get; set; } = new BluetoothLEAdvertisementFilter();
        public BluetoothLEAdvertisementWatcherStatus Status { get; private set; }

        /// <summary>
        /// Never raised in this stub; Windows raises it for each advertisement that passes
        /// AdvertisementFilter.
        /// </summary>
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        public void Start() => Status = BluetoothLEAdvertisementWatcherStatus.Started;

        /// <summary>
        /// Here Stop goes straight to Stopped and raises Stopped with Success on the caller's
        /// thread; Windows passes through Stopping and raises Stopped later, asynchronously.
        /// </summary>
        public void Stop()
        {
            if (Status != BluetoothLEAdvertisementWatcherStatus.Started)
                return;
            Status = BluetoothLEAdvertisementWatcherStatus.Stopped;
            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs(BluetoothError.Success));
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus { Success, Unreachable, ProtocolError, AccessDenied }

    public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify, Indicate }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        None = 0, Broadcast = 1, Read = 2, WriteWithoutResponse = 4, Write = 8, Notify = 16, Indicate = 32,
        AuthenticatedSignedWrites = 64, ExtendedProperties = 128, ReliableWrites = 256, WritableAuxiliaries = 512
    }

    public enum GattWriteOption { WriteWithResponse, WriteWithoutResponse }

    public sealed class GattReadResult
    {
        internal GattReadResult(GattCommunicationStatus status, IBuffer value) { Status = status; Value = value; }

        public GattCommunicationStatus Status { get; }
        public IBuffer Value { get; }
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services) { Status = status; Services = services; }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics) { Status = status; Characteristics = characteristics; }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value) { CharacteristicValue = value; }

        public IBuffer CharacteristicValue { get; }
    }

    public sealed class GattSession : IDisposable
    {
        private GattSession() { }

        /// <summary>No accessory is in range, so no session opens.</summary>
        public static Task<GattSession> FromDeviceIdAsync(BluetoothDeviceId deviceId) => Task.FromResult<GattSession>(null);

        public bool MaintainConnection { get; set; }

        public void Dispose() { }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private GattDeviceService() { }

        public Guid Uuid { get; private set; }

        public Task<GattCharacteristicsResult> GetCharacteristicsAsync() =>
            Task.FromResult(new GattCharacteristicsResult(GattCommunicationStatus.Unreachable, new GattCharacteristic[0]));

        public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid) => GetCharacteristicsAsync();

        public void Dispose() { }
    }

    public sealed class GattCharacteristic
    {
        private GattCharacteristic() { }

        public Guid Uuid { get; private set; }
        public GattCharacteristicProperties CharacteristicProperties { get; private set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public Task<GattReadResult> ReadValueAsync() => ReadValueAsync(BluetoothCacheMode.Cached);

        public Task<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode) => Task.FromResult(new GattReadResult(GattCommunicationStatus.Unreachable, null));

        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value) => WriteValueAsync(value, GattWriteOption.WriteWithResponse);

        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption) => Task.FromResult(GattCommunicationStatus.Unreachable);

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value) =>
            Task.FromResult(GattCommunicationStatus.Unreachable);
    }
}
