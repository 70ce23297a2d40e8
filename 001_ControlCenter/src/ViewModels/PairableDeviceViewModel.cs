using ControlCenter.Configuration;
using ControlCenter.Helper.Pairing;
using ControlCenter.Helper.Pairing.BLE;
using ControlCenter.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obvoto.BaseClasses;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ControlCenter.ViewModels;

/// <summary>
/// ViewModel for displaying pairable devices in the accessory picker (WiFi and BLE)
/// </summary>
public partial class PairableDeviceViewModel : ObservableObject, IDisposable
{
    private readonly IPairableDevice _device;
    private readonly Func<IPairableDevice, Task> _identifyAsync;
    private readonly Func<bool> _canIdentify;
    private readonly Action _onIdentifyStateChanged;
    private DeviceInfo _cachedDeviceInfo;
    private readonly SignalStrengthThreshold _signalThreshold;
    private bool _isSignalStrengthWeak;

    public PairableDeviceViewModel(
        IPairableDevice device,
        Func<IPairableDevice, Task> identifyAsync = null,
        Func<bool> canIdentify = null,
        Action onIdentifyStateChanged = null)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _identifyAsync = identifyAsync;
        _canIdentify = canIdentify;
        _onIdentifyStateChanged = onIdentifyStateChanged;
        // The threshold is picked per transport, so Wi-Fi and BLE devices are judged weak by their
        // own limits.
        _signalThreshold = SignalStrengthThreshold.For(device.TransportType);
        _isSignalStrengthWeak = _signalThreshold.IsWeak(device.SignalStrength);
        // Set directly once here; after this only signal-change events update it.
        IsSignalWeak = _isSignalStrengthWeak || IsUnreachable;

        // Subscribing keeps this view model referenced by the device; Dispose must run to detach
        // it.
        device.SignalChanged += Device_SignalChanged;
    }

    private void Device_SignalChanged(object sender, EventArgs e)
    {
        // Signal events may arrive on a background thread; the handler re-posts itself to the UI
        // dispatcher so the property change is raised there. With no application or dispatcher it
        // runs on the calling thread.
        Dispatcher dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(new Action(() => Device_SignalChanged(sender, e)));
            return;
        }

        // Passes the previous state so the threshold can decide based on it instead of a single
        // cut-off, which may keep the warning from flickering near the limit.
        _isSignalStrengthWeak = _signalThreshold.IsWeak(_device.SignalStrength, _isSignalStrengthWeak);
        // An unreachable BLE device shows the warning even when its last RSSI is strong.
        IsSignalWeak = _isSignalStrengthWeak || IsUnreachable;
    }

    public void Dispose()
    {
        _device.SignalChanged -= Device_SignalChanged;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdentifyEnabled))]
    [NotifyCanExecuteChangedFor(nameof(IdentifyCommand))]
    private bool _isIdentifying;

    [ObservableProperty]
    public partial bool IsSignalWeak { get; private set; }

    private bool IsUnreachable => _device is BLEPairableDevice ble && ble.IsUnreachable;

    /// <summary>
    /// The underlying pairable device
    /// </summary>
    public IPairableDevice Device => _device;

    /// <summary>
    /// The transport type of this device
    /// </summary>
    public PairingTransportType TransportType => _device.TransportType;

    /// <summary>
    /// Whether this is a WiFi device
    /// </summary>
    public bool IsWiFiDevice => TransportType == PairingTransportType.WiFi;

    /// <summary>
    /// Whether this is a BLE device
    /// </summary>
    public bool IsBLEDevice => TransportType == PairingTransportType.BLE;

    /// <summary>
    /// Whether this accessory can currently be identified (is discovered and has a network binding)
    /// </summary>
    public bool IsIdentifyEnabled => CanIdentify();

    /// <summary>
    /// Unique identifier for the accessory
    /// </summary>
    public string UniqueId => _device.UniqueId;

    /// <summary>
    /// Display name for the accessory
    /// </summary>
    public string DisplayName => _device.Name;

    /// <summary>
    /// Icon path based on accessory type
    /// </summary>
    public string IconPath
    {
        get
        {
            // Currently both WiFi and BLE use the lamp icon
            // Could be expanded to different icons per type
            return IsWiFiDevice
                ? "pack://application:,,,/resources/lamp_full.svg"
                : "pack://application:,,,/resources/lamp_full.svg";
        }
    }

    /// <summary>
    /// Small icon to show transport type
    /// </summary>
    public string TransportIconPath =>
        IsWiFiDevice ? "pack://application:,,,/resources/icon_wifi.svg" : "pack://application:,,,/resources/icon_bluetooth.svg";

    /// <summary>
    /// Whether to show the transport icon (only for BLE)
    /// </summary>
    public bool ShowTransportIcon => IsBLEDevice;

    /// <summary>
    /// Accessory type
    /// </summary>
    public WiFiAccessoryType AccessoryType => _device.AccessoryType;

    /// <summary>
    /// Whether the accessory supports 5GHz
    /// </summary>
    public bool Is5GHzSupported => _device.Is5GHzSupported;

    /// <summary>
    /// DeviceInfo for compatibility with existing code
    /// </summary>
    public DeviceInfo DeviceInfo
    {
        get
        {
            // Built on first access and cached; later changes to the device's name or model are
            // not reflected.
            if (_cachedDeviceInfo == null)
            {
                _cachedDeviceInfo = new DeviceInfo
                {
                    Name = _device.Name,
                    UniqueID = _device.UniqueId,
                    Model = _device.Model,
                    Manufacturer = _device.Manufacturer,
                    DeviceType = (int)_device.AccessoryType
                };
            }
            return _cachedDeviceInfo;
        }
    }

    /// <summary>
    /// Lets the owner refresh the button state when the outside canIdentify condition changes,
    /// since nothing here observes it.
    /// </summary>
    public void NotifyIdentifyAvailabilityChanged()
    {
        OnPropertyChanged(nameof(IsIdentifyEnabled));
        IdentifyCommand.NotifyCanExecuteChanged();
    }

    private bool CanIdentify()
    {
        // Without an identify callback this is always false; without a canIdentify predicate only
        // the running identify blocks it.
        return !IsIdentifying && _identifyAsync != null && (_canIdentify?.Invoke() ?? true);
    }

    [RelayCommand(CanExecute = nameof(CanIdentify))]
    private async Task IdentifyAsync()
    {
        // Checked again because the command can be invoked directly, bypassing CanExecute.
        if (_identifyAsync == null || !CanIdentify())
            return;

        IsIdentifying = true;
        try
        {
            await _identifyAsync(_device);
        }
        catch (Exception ex)
        {
            // Failures are reported as warnings and never propagate to the command.
            Obvoto.BaseClasses.ExceptionHandler.Instance.HandleWarning(ex, "Failed to Identify", true);
        }
        finally
        {
            // Reset in finally so the button re-enables after success or failure.
            IsIdentifying = false;
        }
    }

    partial void OnIsIdentifyingChanged(bool value)
    {
        // Fires on both start and end of identifying, letting the owner re-evaluate other devices'
        // availability.
        _onIdentifyStateChanged?.Invoke();
    }

    partial void OnIsSignalWeakChanged(bool value)
    {
        App.TraceLine(TraceLevel.Info, $"[{TransportType}] Weak signal warning for {_device.Name} {(value ? "shown" : "hidden")}: " + $"RSSI={_device.SignalStrength}dBm, Unreachable={IsUnreachable}");
    }
}
