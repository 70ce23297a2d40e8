/*
 * Drives the add-accessory window through WindowMode. SelectPairingTypeAsync opens a
 * PairingSession and wires the chosen pairing service's discovery events, which fill the
 * PairingDeviceStore on the UI thread. ConnectAsync then moves from Initial through Connecting to
 * Credentials and Result, using the session's orchestrator. BackAsync and FinishAsync restart or
 * leave that flow, and each restart first stops the previous session through StopSessionAsync, so
 * one service's events are wired at a time. Adding by IP address needs no session and goes
 * straight to MainViewModel.AddDeviceByIpAsync.
 */
namespace ControlCenter.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ControlCenter.Helper.Pairing;
using ControlCenter.Helper.Pairing.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

/// <summary>
/// The add-accessory window: choose Bluetooth or Wi-Fi, pick a found accessory (and identify it),
/// choose the network and password, connect, see the result; or add an accessory by its IP address,
/// or show a hidden one again.
/// </summary>
public partial class WiFiAccessoryConfigViewModel : ObservableObject, IDisposable
{
    private readonly MainViewModel _mainViewModel;
    private readonly PairingDeviceStore _deviceStore = new PairingDeviceStore();
    /// <summary>
    /// Null between sessions. SelectPairingTypeAsync sets it and StopSessionAsync clears it, which
    /// is why ConnectAsync and FinishAsync check it first.
    /// </summary>
    private PairingSession? _session;
    /// <summary>
    /// The service whose events are currently wired. StopSessionAsync nulls it, and
    /// SelectPairingTypeAsync compares against it after its await to notice that the session ended
    /// meanwhile.
    /// </summary>
    private IPairingService? _discoveryService;

    public WiFiAccessoryConfigViewModel(MainViewModel mainViewModel)
    {
        _mainViewModel = mainViewModel;
        // The device list gets a callback that re-queries whether RevealHiddenDeviceCommand can
        // run.
        DeviceList = new DeviceListViewModel(_deviceStore, () => RevealHiddenDeviceCommand.NotifyCanExecuteChanged());
        // Hidden accessories are copied once, under the collection's lock. This class does not
        // refresh the list later, except by removing an accessory it reveals itself.
        lock (mainViewModel.ConnectedDevices)
        {
            foreach (var device in mainViewModel.ConnectedDevices.Where(d => d.IsHidden))
            {
                DeviceList.HiddenDevices.Add(device);
            }
        }
    }

    /// <summary>
    /// Raised when the window should close.
    /// </summary>
    public event Action? OnCloseWindow;

    public DeviceListViewModel DeviceList { get; }

    public PairingResultState Result { get; } = new PairingResultState();

    public ObservableCollection<NetworkViewModel> Networks { get; } = new ObservableCollection<NetworkViewModel>();

    /// <summary>
    /// Both buttons depend on the mode through PairingUiState, so a mode change re-raises their
    /// enabled state and their commands' CanExecute.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnectButtonEnabled), nameof(IsBackButtonEnabled))]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand), nameof(BackCommand))]
    private AddWiFiAccessoryWindowMode _windowMode = AddWiFiAccessoryWindowMode.SelectType;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnectButtonEnabled))]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private AccessoryPairingType _pairingType = AccessoryPairingType.None;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnectButtonEnabled))]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private PairableDeviceViewModel? _selectedPairableDevice;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnectButtonEnabled))]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private NetworkViewModel? _selectedNetwork;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnectButtonEnabled))]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private string _userSelectedIpAddress = string.Empty;

    [ObservableProperty]
    private WiFiBandPreference _bandPreference = WiFiBandPreference.Auto;

    [ObservableProperty]
    private string _progressText = string.Empty;

    /// <summary>
    /// Built fresh on every read. The last argument tells whether any found accessory is
    /// identifying itself, which is why OnIdentifyStateChanged re-raises IsConnectButtonEnabled.
    /// </summary>
    private PairingUiState UiState => new PairingUiState(WindowMode, PairingType, SelectedPairableDevice, SelectedNetwork != null, UserSelectedIpAddress,
        _deviceStore.Devices.Any(d => d.IsIdentifying));

    public bool IsConnectButtonEnabled => UiState.IsConnectButtonEnabled;

    public bool IsBackButtonEnabled => UiState.IsBackButtonEnabled;

    [RelayCommand]
    private async Task SelectPairingTypeAsync(AccessoryPairingType pairingType)
    {
        // Ending the previous session first unhooks its events and clears the list, so accessories
        // of the old type never appear under the new one.
        await StopSessionAsync();
        PairingType = pairingType;
        if (pairingType == AccessoryPairingType.AddIP)
        {
            WindowMode = AddWiFiAccessoryWindowMode.AddIP;
            return;
        }

        WindowMode = AddWiFiAccessoryWindowMode.Initial;
        DeviceList.OnPairingTypeChanged(pairingType);

        _session = new PairingSession(_mainViewModel);
        // Stored before the await so that a StopSessionAsync running meanwhile (Back, or Dispose
        // on close) can unhook it and set it to null.
        var service = _discoveryService = _session.Orchestrator.ServiceFor(pairingType);
        service.DeviceDiscovered += OnDeviceDiscovered;
        service.DeviceRemoved += OnDeviceRemoved;
        service.AdapterAvailabilityChanged += OnAdapterAvailabilityChanged;
        service.ProgressChanged += OnProgressChanged;
        DeviceList.StartSearchingTimer();
        await service.StartDiscoveryAsync(_session.Cancellation.Token);
        if (service != _discoveryService)
        {
            // The window closed, or went back, while the adapter started: stop what started after the session ended.
            await service.StopDiscoveryAsync();
            return;
        }

        // Sets the starting adapter state once discovery has started; later changes arrive through
        // OnAdapterAvailabilityChanged.
        ApplyAdapterState(service.IsAdapterAvailable, service.AdapterStatusMessageKey);
    }

    [RelayCommand(CanExecute = nameof(IsConnectButtonEnabled))]
    private async Task ConnectAsync()
    {
        // The IP path needs no session. A null from AddDeviceByIpAsync, meaning the accessory did
        // not answer, becomes an Unknown failure; otherwise the result page shows the accessory's
        // display name.
        if (WindowMode == AddWiFiAccessoryWindowMode.AddIP)
        {
            WindowMode = AddWiFiAccessoryWindowMode.Connecting;
            var added = await _mainViewModel.AddDeviceByIpAsync(UserSelectedIpAddress);
            Result.UpdateFromPairingResult(added != null ? PairingFailureReason.None : PairingFailureReason.Unknown, added?.DisplayName ?? string.Empty, string.Empty);
            WindowMode = AddWiFiAccessoryWindowMode.Result;
            return;
        }

        var device = SelectedPairableDevice?.Device;
        // After StopSessionAsync has cleared the session or the selection, Connect does nothing.
        if (_session == null || device == null)
        {
            return;
        }

        var token = _session.Cancellation.Token;
        try
        {
            // Connect has two steps. On the list page it prepares the accessory and loads its
            // networks; on the network page it sends the chosen network and password.
            if (WindowMode == AddWiFiAccessoryWindowMode.Initial)
            {
                WindowMode = AddWiFiAccessoryWindowMode.Connecting;
                var (result, networks) = await _session.Orchestrator.PrepareAsync(device, token);
                if (!result.Success)
                {
                    ShowResult(result, device, null);
                    return;
                }

                Networks.Clear();
                foreach (var network in networks)
                {
                    Networks.Add(network);
                }

                // PrepareAsync returns the networks sorted by signal quality, strongest first, so
                // the strongest one is preselected.
                SelectedNetwork = Networks.FirstOrDefault();
                WindowMode = AddWiFiAccessoryWindowMode.Credentials;
            }
            else if (WindowMode == AddWiFiAccessoryWindowMode.Credentials && SelectedNetwork != null)
            {
                WindowMode = AddWiFiAccessoryWindowMode.Connecting;
                var network = SelectedNetwork;
                var result = await _session.Orchestrator.CompleteAsync(device, network, Password, BandPreference, token);
                ShowResult(result, device, network.SSID);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Cancel, or closing the window, ended the session: the pairing ends quietly.
        }
    }

    [RelayCommand(CanExecute = nameof(IsBackButtonEnabled))]
    private async Task BackAsync()
    {
        // Back from the network page restarts discovery for the same type, which ends the session
        // and drops the prepared accessory.
        if (WindowMode == AddWiFiAccessoryWindowMode.Credentials)
        {
            await SelectPairingTypeAsync(PairingType);
            return;
        }

        await StopSessionAsync();
        PairingType = AccessoryPairingType.None;
        WindowMode = AddWiFiAccessoryWindowMode.SelectType;
    }

    /// <summary>
    /// On the result page: close after success, else try again from the network page (a Bluetooth
    /// accessory still linked) or from the accessory list.
    /// </summary>
    [RelayCommand]
    private async Task FinishAsync()
    {
        var device = SelectedPairableDevice?.Device;
        if (Result.IsSuccess)
        {
            Close();
        }
        else if (PairingType == AccessoryPairingType.AddIP)
        {
            WindowMode = AddWiFiAccessoryWindowMode.AddIP;
        }
        else if (_session == null || device == null)
        {
            Close();
        }
        else if (_session.Orchestrator.PrepareRetry(device))
        {
            // PrepareRetry is true only for a Bluetooth accessory that is still linked after its
            // credentials were sent and whose networks are ready again, so the network list and
            // the selection are kept.
            WindowMode = AddWiFiAccessoryWindowMode.Credentials;
        }
        else
        {
            // Otherwise the search restarts for the same type, clearing the found accessories and
            // the selection.
            await SelectPairingTypeAsync(PairingType);
        }
    }

    private bool CanRevealHiddenDevice() => DeviceList.IsSelectedHiddenItemExisting;

    /// <summary>
    /// Shows a hidden accessory in the main window again.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRevealHiddenDevice))]
    private void RevealHiddenDevice()
    {
        // The command runs only while CanRevealHiddenDevice is true, so a hidden accessory is
        // selected here.
        var device = DeviceList.SelectedHiddenDevice;
        device.IsHidden = false;
        // The flag is saved at once. The main window hears of it through the accessory's IsHidden
        // change, which MainViewModel handles by raising ConnectedDevicesChanged.
        App.AppSettings.SaveSettings();
        DeviceList.HiddenDevices.Remove(device);
        Result.UpdateFromPairingResult(PairingFailureReason.None, device.DisplayName, string.Empty, true, device.DisplayName);
        WindowMode = AddWiFiAccessoryWindowMode.Result;
    }

    /// <summary>
    /// Opens the Bluetooth or Wi-Fi page of the Windows settings, where an adapter is switched on.
    /// </summary>
    [RelayCommand]
    private void OpenSystemSettings(string settingsUri)
    {
        // UseShellExecute lets Windows open the settings URI with its registered handler rather
        // than start it as a program.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(settingsUri) { UseShellExecute = true });
    }

    public string OpenBluetoothSettingsText => Obvoto.BaseClasses.Localization.Loc.GetString("AddWifiAccessoryWindow_OpenBluetoothSettings");

    public string OpenWiFiSettingsText => Obvoto.BaseClasses.Localization.Loc.GetString("AddWifiAccessoryWindow_OpenWiFiSettings");

    [RelayCommand]
    private void Close()
    {
        // The window's Closed handler disposes the view model.
        OnCloseWindow?.Invoke();
    }

    private void ShowResult(PairingResult result, IPairableDevice device, string? networkName)
    {
        // Without a session the result state keeps its old content, but the page still switches to
        // Result.
        _session?.Orchestrator.UpdateResult(Result, result, device, networkName);
        WindowMode = AddWiFiAccessoryWindowMode.Result;
    }

    /// <summary>
    /// Picks the service that fits the device from the current session. When none fits, identifying
    /// finishes at once and does nothing.
    /// </summary>
    private Task IdentifyAsync(IPairableDevice device) =>
        PairingServiceResolver.Resolve(device, _session?.BleService, _session?.WiFiService)?.IdentifyAsync(device, _session!.Cancellation.Token) ?? Task.CompletedTask;

    /// <summary>
    /// Discovery events may arrive off the UI thread, so the store is changed on the dispatcher. An
    /// id already in the store is ignored, keeping its first view model.
    /// </summary>
    private void OnDeviceDiscovered(object sender, DeviceDiscoveredEventArgs e) => OnUiThread(() =>
    {
        if (_deviceStore.Find(e.Device.UniqueId) != null)
        {
            return;
        }

        // Each view model gets the identify action, a check that no accessory is identifying at
        // the moment (one at a time), and the callback that refreshes them all.
        _deviceStore.Add(new PairableDeviceViewModel(e.Device, IdentifyAsync, () => !_deviceStore.Devices.Any(d => d.IsIdentifying), OnIdentifyStateChanged));
        DeviceList.NotifyDeviceListChanged();
    });

    private void OnDeviceRemoved(object sender, DeviceRemovedEventArgs e) => OnUiThread(() =>
    {
        // The selected accessory is kept once pairing has left the list page, because Remove would
        // dispose the view model that pairing still uses.
        if (SelectedPairableDevice?.UniqueId == e.DeviceId && WindowMode != AddWiFiAccessoryWindowMode.Initial)
        {
            return;
        }

        _deviceStore.Remove(e.DeviceId);
        DeviceList.NotifyDeviceListChanged();
    });

    private void OnAdapterAvailabilityChanged(object sender, AdapterAvailabilityChangedEventArgs e) =>
        OnUiThread(() => ApplyAdapterState(e.IsAvailable, e.StatusMessageKey));

    /// <summary>
    /// The key is the suffix of a localized string's name; for example, the key Foo reads
    /// AddWifiAccessoryWindow_Foo.
    /// </summary>
    private void OnProgressChanged(object sender, PairingProgressEventArgs e) =>
        OnUiThread(() => ProgressText = Obvoto.BaseClasses.Localization.Loc.GetString("AddWifiAccessoryWindow_" + e.MessageKey));

    private void ApplyAdapterState(bool isAvailable, PairingMessageKey? statusMessageKey)
    {
        // For Bluetooth, a status message key comes along with availability; for Wi-Fi, only
        // whether an adapter exists is kept.
        if (PairingType == AccessoryPairingType.Bluetooth)
        {
            DeviceList.BluetoothAdapterStatusMessageKey = statusMessageKey;
            DeviceList.IsBluetoothAdapterAvailable = isAvailable;
        }
        else
        {
            DeviceList.IsWiFiAdapterExisting = isAvailable;
        }
    }

    private void OnIdentifyStateChanged()
    {
        // Each accessory re-checks whether its identify action is allowed, since the allowance
        // depends on every other accessory's state.
        foreach (var device in _deviceStore.Devices)
        {
            device.NotifyIdentifyAvailabilityChanged();
        }

        OnPropertyChanged(nameof(IsConnectButtonEnabled));
        ConnectCommand.NotifyCanExecuteChanged();
    }

    private async Task StopSessionAsync()
    {
        DeviceList.StopSearchingTimer();
        // Unhooks before stopping, so that the service's later events no longer reach this window.
        if (_discoveryService != null)
        {
            _discoveryService.DeviceDiscovered -= OnDeviceDiscovered;
            _discoveryService.DeviceRemoved -= OnDeviceRemoved;
            _discoveryService.AdapterAvailabilityChanged -= OnAdapterAvailabilityChanged;
            _discoveryService.ProgressChanged -= OnProgressChanged;
            await _discoveryService.StopDiscoveryAsync();
            // SelectPairingTypeAsync compares against this null after its own await to find that
            // its session has ended.
            _discoveryService = null;
        }

        // Disposes the session and drops it; the next type choice creates a new one.
        _session?.Dispose();
        _session = null;
        SelectedPairableDevice = null;
        DeviceList.ClearDevices();
        DeviceList.NotifyDeviceListChanged();
    }

    private static void OnUiThread(Action action)
    {
        // With no running Application or when already on the UI thread, the action runs inline;
        // otherwise it is queued without waiting.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(action);
        }
        else
        {
            action();
        }
    }

    public void Dispose()
    {
        // Not awaited: the window closes without waiting for discovery to stop.
        _ = StopSessionAsync();
    }
}
