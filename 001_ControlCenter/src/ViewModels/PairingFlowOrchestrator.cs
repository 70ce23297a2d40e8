namespace ControlCenter.ViewModels;

using ControlCenter.Helper.Pairing;
using ControlCenter.Helper.Pairing.BLE;
using ControlCenter.Helper.Pairing.WiFi;
using ControlCenter.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Drives one pairing: prepares the accessory, hands it the network, waits until it shows up among
/// the main window's accessories, and turns the outcome into the result page.
/// </summary>
internal sealed class PairingFlowOrchestrator : IDisposable
{
    private static readonly TimeSpan DeviceJoinTimeout = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan DeviceAppearTimeout = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan DeviceAppearPollInterval = TimeSpan.FromSeconds(1);

    private readonly BLEPairingService _bleService;
    private readonly WiFiPairingService _wifiService;
    private readonly MainViewModel _mainViewModel;
    private bool _credentialsSent;

    public PairingFlowOrchestrator(BLEPairingService bleService, WiFiPairingService wifiService, MainViewModel mainViewModel)
    {
        _bleService = bleService ?? throw new ArgumentNullException(nameof(bleService));
        _wifiService = wifiService ?? throw new ArgumentNullException(nameof(wifiService));
        _mainViewModel = mainViewModel;
    }

    public IPairingService ServiceFor(AccessoryPairingType pairingType) =>
        pairingType == AccessoryPairingType.Bluetooth ? _bleService : _wifiService;

    /// <summary>
    /// Connects to the accessory and lists the networks it can join, strongest first.
    /// </summary>
    public async Task<(PairingResult Result, IReadOnlyList<NetworkViewModel> Networks)> PrepareAsync(IPairableDevice device, CancellationToken cancellationToken)
    {
        var service = PairingServiceResolver.Resolve(device, _bleService, _wifiService);
        if (service == null)
        {
            return (PairingResult.Failed(PairingFailureReason.DeviceNotFound), Array.Empty<NetworkViewModel>());
        }

        _credentialsSent = false;
        var result = await service.PrepareForPairingAsync(device, cancellationToken);
        if (!result.Success)
        {
            return (result, Array.Empty<NetworkViewModel>());
        }

        var networks = service == _wifiService
            ? _wifiService.HomeNetworks.Select(n => new NetworkViewModel(n))
            : service.AvailableNetworks.GroupBy(n => n.SSID).Select(g => new NetworkViewModel(g.OrderByDescending(n => n.RSSI)));
        return (result, networks.OrderByDescending(n => n.SignalQuality).ToList());
    }

    /// <summary>
    /// Hands the accessory the network, then waits for it among the main window's accessories.
    /// </summary>
    public async Task<PairingResult> CompleteAsync(IPairableDevice device, NetworkViewModel network, string password, WiFiBandPreference preference, CancellationToken cancellationToken)
    {
        var service = PairingServiceResolver.Resolve(device, _bleService, _wifiService);
        if (service == null || network == null)
        {
            return PairingResult.Failed(PairingFailureReason.NoConnectedDevice);
        }

        _credentialsSent = true;
        var credentials = new WiFiCredentials(network.SSID, password ?? string.Empty, network.SecurityType);
        var result = await service.CompletePairingAsync(credentials, preference, DeviceJoinTimeout, cancellationToken);
        if (!result.Success)
        {
            return result;
        }

        return await WaitForDeviceAsync(device, result, cancellationToken)
            ? result
            : PairingResult.Failed(PairingFailureReason.ConnectionTimeout);
    }

    /// <summary>
    /// After the accessory refused the credentials, a Bluetooth accessory that is still linked keeps
    /// its network list, so only the password page is shown again.
    /// </summary>
    /// <returns>True if the credentials page can be shown again without preparing anew.</returns>
    public bool PrepareRetry(IPairableDevice device)
    {
        if (device is not BLEPairableDevice || !_credentialsSent || _bleService.LostLink)
        {
            return false;
        }

        _bleService.ResetForRetry();
        return _bleService.State == PairingState.NetworksReady;
    }

    public void UpdateResult(PairingResultState resultState, PairingResult result, IPairableDevice device, string? networkName)
    {
        // A link lost before the accessory reported its address is a radio dropout, not the
        // hand-over to the network.
        var lostBluetoothLink = device is BLEPairableDevice && _bleService.LostLink && !_bleService.ReceivedIpAddress;
        resultState.UpdateFromPairingResult(result.FailureReason, device?.Name ?? string.Empty, networkName ?? string.Empty, pairedDevice: device, lostBluetoothLink: lostBluetoothLink);
    }

    private async Task<bool> WaitForDeviceAsync(IPairableDevice device, PairingResult result, CancellationToken cancellationToken)
    {
        if (_mainViewModel == null)
        {
            return true;
        }

        if (!string.IsNullOrEmpty(result.DeviceIpAddress) && await _mainViewModel.AddDeviceByIpAsync(result.DeviceIpAddress) != null)
        {
            return true;
        }

        var deadline = DateTime.UtcNow + DeviceAppearTimeout;
        while (DateTime.UtcNow < deadline)
        {
            if (FindPairedDevice(device, result) != null)
            {
                return true;
            }

            await Task.Delay(DeviceAppearPollInterval, cancellationToken);
        }

        return false;
    }

    private WiFiAccessoryModel? FindPairedDevice(IPairableDevice device, PairingResult result)
    {
        lock (_mainViewModel.ConnectedDevices)
        {
            // The expected id is the accessory's MAC address, which an accessory's UniqueID holds as "Name (MAC)".
            return _mainViewModel.ConnectedDevices.FirstOrDefault(d => d.DeviceInfo.HasSameMacAddress(result.ExpectedUniqueId))
                ?? _mainViewModel.ConnectedDevices.FirstOrDefault(d => d.DeviceName == device.Name || d.DisplayName == device.Name);
        }
    }

    public void Dispose()
    {
        _ = _bleService.ResetAsync();
        _ = _wifiService.ResetAsync();
    }
}
