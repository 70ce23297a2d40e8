/*
 * Exercises the Bluetooth and WLAN pairing services with no accessory in reach, and the
 * orchestrator's lookup of a paired accessory. The discovery tests start discovery, wait briefly,
 * stop it, and check the events, the device list and the end state. Bluetooth ends Failed; WLAN
 * returns to Idle and clears its static in-progress flag. Preparing with an unreachable access
 * point or with a null device returns a failure result. The orchestrator is not referenced
 * directly, so it is built and its FindPairedDevice method is called by reflection, against a view
 * model that has joined a local accessory.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using ControlCenter.Helper.Discovery;
using ControlCenter.Helper.Pairing;
using ControlCenter.Helper.Pairing.BLE;
using ControlCenter.Helper.Pairing.WiFi;
using ControlCenter.ViewModels;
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
            // Gives discovery a short window to report something before it is stopped.
            await Task.Delay(200);
            await service.StopDiscoveryAsync();

            Assert.Equal(0, found);
            Assert.Empty(service.DiscoveredDevices);
            // With nothing found, the Bluetooth service ends in Failed after StopDiscoveryAsync,
            // while the WLAN service below goes back to Idle.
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
            // IsWiFiPairingInProgress is static and shared by every WiFiPairingService, so a true
            // left behind here would carry into other tests.
            Assert.False(WiFiPairingService.IsWiFiPairingInProgress);
        }

        [Fact]
        public async Task WiFiPrepare_AccessPointOutOfRange_FailsAndReturnsHome()
        {
            using var service = new WiFiPairingService();
            var device = new WiFiPairableDevice(new WiFiNetwork { SSID = "Key Light Setup", Name = "Key Light", Rssi = -50 });
            PairingFailureReason? reported = null;
            // ErrorOccurred must report the same reason that the returned result carries.
            service.ErrorOccurred += (s, e) => reported = e.Reason;

            var result = await service.PrepareForPairingAsync(device);

            Assert.Equal(PairingFailureReason.ConnectionFailed, result.FailureReason);
            Assert.Equal(PairingFailureReason.ConnectionFailed, reported);
            Assert.Equal(PairingState.Failed, service.State);
            // After the failure no device stays connected and the shared flag is back to false.
            Assert.Null(service.ConnectedDevice);
            Assert.False(WiFiPairingService.IsWiFiPairingInProgress);
        }

        [Fact]
        public async Task WiFiPairing_FindsTheJoinedAccessoryByItsMacAddress()
        {
            AppTestSetup.InitializeApp();
            using var accessory = AppTestSetup.StartAccessory();
            var viewModel = new MainViewModel();
            var joined = await viewModel.AddDeviceByIpAsync("127.0.0.1:" + accessory.Port);
            var mac = (string)accessory.AccessoryInfo["macAddress"];
            using var ble = new BLEPairingService();
            using var wifi = new WiFiPairingService();
            // The orchestrator type is looked up by its full name and constructed with the
            // Bluetooth service, the WLAN service and the view model, in that order.
            var orchestrator = Activator.CreateInstance(typeof(MainViewModel).Assembly.GetType("ControlCenter.ViewModels.PairingFlowOrchestrator"), ble, wifi, viewModel);
            var findPairedDevice = orchestrator.GetType().GetMethod("FindPairedDevice", BindingFlags.Instance | BindingFlags.NonPublic);
            // The accessory's access point, by another name than the accessory's: only its MAC address tells.
            var network = new WiFiNetwork { SSID = "Setup", Name = "Setup" };
            // The WAC unique id holds the joined accessory's MAC address, the only link between
            // this access point and that accessory.
            network.Interfaces.Add(new WiFiNetworkInterface { WAC = new WifiNetworkWAC { UniqueId = mac } });
            var device = new WiFiPairableDevice(network);
            try
            {
                // With the device's own UniqueId as the result id, the lookup returns the very
                // object the view model added; with an unknown MAC it returns null.
                Assert.Same(joined, findPairedDevice.Invoke(orchestrator, new object[] { device, PairingResult.Succeeded(null, device.UniqueId) }));
                Assert.Null(findPairedDevice.Invoke(orchestrator, new object[] { device, PairingResult.Succeeded(null, "02:00:00:99:99:99") }));
            }
            finally
            {
                // In finally, so the view model stops even when an assertion fails.
                await viewModel.StopAsync();
            }
        }

        [Fact]
        public async Task PrepareWithoutADevice_FailsAsDeviceNotFound()
        {
            using var ble = new BLEPairingService();
            using var wifi = new WiFiPairingService();

            // Both services report DeviceNotFound for a null device rather than throwing.
            Assert.Equal(PairingFailureReason.DeviceNotFound, (await ble.PrepareForPairingAsync(null)).FailureReason);
            Assert.Equal(PairingFailureReason.DeviceNotFound, (await wifi.PrepareForPairingAsync(null)).FailureReason);
        }
    }
}
