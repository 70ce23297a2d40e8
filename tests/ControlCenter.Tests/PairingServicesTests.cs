using System.Threading.Tasks;
using ControlCenter.Helper.Discovery;
using ControlCenter.Helper.Pairing;
using ControlCenter.Helper.Pairing.BLE;
using ControlCenter.Helper.Pairing.WiFi;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The pairing services on the Bluetooth and WLAN stand-ins: an adapter with no accessory in range.
    /// </summary>
    public class PairingServicesTests
    {
        [Fact]
        public async Task BluetoothDiscovery_FindsNothingAndEndsFailed()
        {
            using var service = new BLEPairingService();
            var found = 0;
            service.DeviceDiscovered += (s, e) => found++;

            await service.StartDiscoveryAsync();
            Assert.True(service.IsAdapterAvailable);
            Assert.Equal(PairingState.Discovering, service.State);
            await Task.Delay(200);
            await service.StopDiscoveryAsync();

            Assert.Equal(0, found);
            Assert.Empty(service.DiscoveredDevices);
            Assert.Equal(PairingState.Failed, service.State);
        }

        [Fact]
        public async Task WiFiDiscovery_FindsNothingAndReturnsToIdle()
        {
            using var service = new WiFiPairingService();
            var found = 0;
            service.DeviceDiscovered += (s, e) => found++;

            await service.StartDiscoveryAsync();
            Assert.Equal(PairingState.Discovering, service.State);
            await Task.Delay(200);
            await service.StopDiscoveryAsync();

            Assert.Equal(0, found);
            Assert.Empty(service.DiscoveredDevices);
            Assert.Equal(PairingState.Idle, service.State);
            Assert.False(WiFiPairingService.IsWiFiPairingInProgress);
        }

        [Fact]
        public async Task WiFiPrepare_AccessPointOutOfRange_FailsAndReturnsHome()
        {
            using var service = new WiFiPairingService();
            var device = new WiFiPairableDevice(new WiFiNetwork { SSID = "Key Light Setup", Name = "Key Light", Rssi = -50 });
            PairingFailureReason? reported = null;
            service.ErrorOccurred += (s, e) => reported = e.Reason;

            var result = await service.PrepareForPairingAsync(device);

            Assert.Equal(PairingFailureReason.ConnectionFailed, result.FailureReason);
            Assert.Equal(PairingFailureReason.ConnectionFailed, reported);
            Assert.Equal(PairingState.Failed, service.State);
            Assert.Null(service.ConnectedDevice);
            Assert.False(WiFiPairingService.IsWiFiPairingInProgress);
        }

        [Fact]
        public async Task PrepareWithoutADevice_FailsAsDeviceNotFound()
        {
            using var ble = new BLEPairingService();
            using var wifi = new WiFiPairingService();

            Assert.Equal(PairingFailureReason.DeviceNotFound, (await ble.PrepareForPairingAsync(null)).FailureReason);
            Assert.Equal(PairingFailureReason.DeviceNotFound, (await wifi.PrepareForPairingAsync(null)).FailureReason);
        }
    }
}
