using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ControlCenter.Helper.Pairing.Events;
using ControlCenter.Models;

namespace ControlCenter.Helper.Pairing;

/// <summary>
/// Each pairing step returns a PairingResult instead of throwing, so callers branch on the result
/// and on ErrorOccurred rather than catching exceptions.
/// </summary>
public interface IPairingService : IDisposable
{
    // Properties
    PairingState State { get; }
    /// <summary>
    /// Null while no device is connected.
    /// </summary>
    IPairableDevice? ConnectedDevice { get; }
    IReadOnlyList<IPairableDevice> DiscoveredDevices { get; }
    /// <summary>
    /// Filled by ScanNetworksAsync after a device is connected, so it stays empty before that.
    /// </summary>
    IReadOnlyList<WiFiNetworkInfo> AvailableNetworks { get; }
    PairingTransportType TransportType { get; }
    /// <summary>
    /// Lets the UI block a second pairing step while one is still running.
    /// </summary>
    bool IsBusy { get; }
    bool IsDiscovering { get; }
    bool IsAdapterAvailable { get; }

    /// <summary>
    /// Message key for why the adapter is not available (if IsAdapterAvailable is false).
    /// </summary>
    PairingMessageKey? AdapterStatusMessageKey { get; }

    /// <summary>
    /// False until RequestAccessPermissionsAsync succeeds; AccessPermissionsChanged is raised when
    /// this changes.
    /// </summary>
    bool HasAccessPermissions { get; }

    // Access Permissions

    /// <summary>
    /// Requests access permissions from the user (e.g., Windows location consent for WiFi).
    /// This method should be called after a DeviceNotFound error to allow the user to grant permissions.
    /// </summary>
    /// <returns>True if permissions were granted, false if denied or request failed.</returns>
    Task<bool> RequestAccessPermissionsAsync();

    // Scan Lifecycle
    Task StartDiscoveryAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Stops scanning for good, unlike SuspendDiscovery, which pauses it so ResumeDiscovery can
    /// carry on afterwards.
    /// </summary>
    Task StopDiscoveryAsync();

    /// <summary>
    /// Suspends discovery operations during pairing to avoid location-based restrictions on Windows.
    /// Discovery should be suspended before connecting to a device.
    /// </summary>
    void SuspendDiscovery();

    /// <summary>
    /// Resumes discovery operations if they were suspended for pairing.
    /// </summary>
    void ResumeDiscovery();

    // Connection
    Task<PairingResult> ConnectToDeviceAsync(IPairableDevice device, CancellationToken cancellationToken = default);
    Task DisconnectAsync();

    // WiFi Network Scanning (after device connection)
    Task<PairingResult> ScanNetworksAsync(CancellationToken cancellationToken = default);

    // Access Point Mode (for devices without BLE)
    /// <summary>
    /// Waits for a device to connect to the access point (Wi-Fi connectivity).
    /// </summary>
    /// <param name="timeout">Maximum time to wait for connection.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>PairingResult indicating success/failure.</returns>
    Task<PairingResult> WaitForConnectionAsync(TimeSpan timeout, CancellationToken cancellationToken = default);
    /// <summary>
    /// Used in access point mode, where no Bluetooth LE link exists to pick the device by.
    /// </summary>
    Task<PairingResult> IdentifyAsync(IPairableDevice device, CancellationToken cancellationToken = default);

    // Pairing Steps
    Task<PairingResult> InstallCertificatesAsync(string serverChainPem, string caCertPem, string serverKeyPem, CancellationToken cancellationToken = default);
    /// <summary>
    /// Must run before CompletePairingAsync; certificates and credentials go to the device this
    /// prepares.
    /// </summary>
    Task<PairingResult> PrepareForPairingAsync(IPairableDevice device, CancellationToken cancellationToken = default);
    /// <summary>
    /// The timeout limits how long to wait for the device to join the given network before the call
    /// fails.
    /// </summary>
    Task<PairingResult> CompletePairingAsync(WiFiCredentials credentials, WiFiBandPreference preference, TimeSpan timeout, CancellationToken cancellationToken = default);

    /// <summary>
    /// Resets the BLE pairing manager. Should be called in cleanup to reset the device state.
    /// </summary>
    Task ResetAsync();

    // Events - Discovery
    event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
    /// <summary>
    /// Raised when a device found earlier is no longer reported by discovery.
    /// </summary>
    event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;

    // Events - Status
    event EventHandler<PairingStateChangedEventArgs> StateChanged;
    event EventHandler<NetworksAvailableEventArgs> NetworksAvailable;
    event EventHandler<PairingProgressEventArgs> ProgressChanged;
    /// <summary>
    /// Carries a PairingFailureReason and a PairingMessageKey so the ViewModel can pick localized
    /// text.
    /// </summary>
    event EventHandler<PairingErrorEventArgs> ErrorOccurred;
    event EventHandler<DeviceConnectedEventArgs> DeviceConnected;

    // Events - Transport
    event EventHandler<AdapterAvailabilityChangedEventArgs> AdapterAvailabilityChanged;
    /// <summary>
    /// Raised after RequestAccessPermissionsAsync changes HasAccessPermissions.
    /// </summary>
    event EventHandler<AccessPermissionsChangedEventArgs> AccessPermissionsChanged;
}

/// <summary>
/// Represents the current state of the pairing process.
/// </summary>
public enum PairingState
{
    /// <summary>
    /// Discovering and Connecting come before Connected; Completed and Failed are the end states of
    /// one pairing attempt.
    /// </summary>
    Idle,
    Discovering,
    Connecting,
    Connected,
    ScanningNetworks,
    NetworksReady,
    SendingCredentials,
    /// <summary>
    /// Set while the device is joining the Wi-Fi network after credentials were sent.
    /// </summary>
    WaitingForConnection,
    Completed,
    Failed
}

/// <summary>
/// Identifies the transport mechanism used for pairing.
/// </summary>
public enum PairingTransportType
{
    WiFi,
    BLE
}

/// <summary>
/// Structured failure reason for pairing operations.
/// Communicates specific failure cause for ViewModel-driven UI.
/// </summary>
public enum PairingFailureReason
{
    /// <summary>
    /// None means no failure; Unknown is a failure with no known cause.
    /// </summary>
    None,
    Unknown,
    DeviceNotFound,
    ConnectionFailed,
    ConnectionTimeout,
    GatewayAddressFailed,
    DeviceInitializationFailed,
    NetworkScanFailed,
    CredentialsSendFailed,
    WiFiConnectionFailed,
    WiFiConnectionTimeout,
    InvalidCredentials,
    Cancelled,
    BLENotAvailable,
    BLEConnectionLost,
    AdapterNotAvailable,
    CertificateInstallationFailed,
    CharacteristicsNotInitialized,
    NoConnectedDevice,
    WiFiAdapterResetFailed
}

/// <summary>
/// Structured message key for localization in ViewModel.
/// ViewModel uses these keys to look up localized strings.
/// </summary>
public enum PairingMessageKey
{
    // Success messages (progress)
    ProgressDiscovering,
    /// <summary>
    /// Progress keys come first and error keys after; the ViewModel looks each one up by name to
    /// find localized text.
    /// </summary>
    ProgressConnecting,
    ProgressConnected,
    ProgressScanningNetworks,
    ProgressNetworksFound,
    ProgressInstallingCertificates,
    ProgressSendingCredentials,
    ProgressWaitingForDevice,
    ProgressDeviceConnected,

    // Error messages
    ErrorNoAdapter,
    ErrorNoWiFiAdapter,
    ErrorNoBluetoothAdapter,
    ErrorAdapterDisabled,
    ErrorDeviceNotFound,
    ErrorConnectionFailed,
    ErrorNetworkScanFailed,
    ErrorInvalidCredentials,
    ErrorCredentialsFailed,
    ErrorCertificateFailed,
    ErrorTimeout,
    ErrorCancelled,
    ErrorDeviceError,
    ErrorGeneral
}

/// <summary>
/// WiFi band preference for device connection.
/// </summary>
public enum WiFiBandPreference
{
    /// <summary>
    /// Converted to a BLEWiFiConnectionMethod when credentials are sent over Bluetooth LE.
    /// </summary>
    Auto,
    Prefer2_4GHz,
    Prefer5GHz
}

/// <summary>
/// WiFi band type for network scanning and connection.
/// </summary>
public enum WiFiBand
{
    Band2_4GHz,
    Band5GHz
}

/// <summary>
/// WiFi security type for network connection.
/// </summary>
public enum WiFiSecurityType
{
    None,
    WEP,
    WPA,
    WPA3
}
