/*
 * Turns the outcome of a pairing attempt into bindable title, subtitle, icon and flags for a
 * result screen. UpdateFromPairingResult is the entry point. It substitutes a fallback device
 * name, takes either the success or the failure path, and then sets HasWeakSignal through
 * IsWeakSignalLikelyCause. The failure path gets its text from BuildFailureMessageParts, which
 * starts from the generic messages of GetDefaultFailureMessage and replaces them for the reasons
 * it lists. The toolkit generates a property for each [ObservableProperty] field, so each
 * assignment raises a change notification.
 */
namespace ControlCenter.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using ControlCenter.Configuration;
using ControlCenter.Helper.Pairing;
using Obvoto.BaseClasses.Localization;
using System;

/// <summary>
/// Represents the observable state of a pairing attempt result.
/// </summary>
public partial class PairingResultState : ObservableObject
{
    /// <summary>
    /// Starts empty and keeps its last value until UpdateFromPairingResult runs again; the update
    /// methods write the generated TitleText property.
    /// </summary>
    [ObservableProperty]
    private string titleText = string.Empty;

    [ObservableProperty]
    private string subtitleText = string.Empty;

    /// <summary>
    /// Null until the first update, then a pack URI that points to either the checkmark icon or the
    /// failure icon.
    /// </summary>
    [ObservableProperty]
    private Uri? imageSource = null;

    [ObservableProperty]
    private bool isSuccess = false;

    /// <summary>
    /// Only UpdateFromPairingResult writes this, after the success or failure branch; the two
    /// branch methods leave it alone.
    /// </summary>
    [ObservableProperty]
    private bool hasWeakSignal = false;

    /// <summary>
    /// Updates the result state from a pairing result.
    /// </summary>
    public void UpdateFromPairingResult(PairingFailureReason failureReason, string deviceName, string networkName, bool isRevealingHiddenDevice = false, string? revealedDeviceName = null, IPairableDevice? pairedDevice = null, bool lostBluetoothLink = false)
    {
        // A null or empty name is replaced here, before branching, so the success path and the
        // failure path both format Globals.AddIpDeviceNameInUI instead of an empty name.
        deviceName = string.IsNullOrEmpty(deviceName) ? Globals.AddIpDeviceNameInUI : deviceName;

        // Any reason other than None counts as a failure, and None counts as a success.
        if (failureReason != PairingFailureReason.None)
        {
            this.UpdateForFailure(failureReason, deviceName, networkName);
        }
        else
        {
            this.UpdateForSuccess(deviceName, networkName, isRevealingHiddenDevice, revealedDeviceName);
        }

        // This is evaluated on success too, but there it is false: None is neither a timeout nor
        // in either failure set. While a hidden device is being revealed it is false whatever the
        // reason.
        this.HasWeakSignal = !isRevealingHiddenDevice &&
                             IsWeakSignalLikelyCause(failureReason, pairedDevice, lostBluetoothLink);
    }

    /// <summary>
    /// Determines whether a connection failure likely caused by low Bluetooth or WiFi signal strength.
    /// </summary>
    internal static bool IsWeakSignalLikelyCause(PairingFailureReason failureReason, IPairableDevice? pairedDevice, bool lostBluetoothLink = false)
    {
        // A null device yields a null transport, which falls to default and returns false, so the
        // branches below can read SignalStrength directly.
        switch (pairedDevice?.TransportType)
        {
            // Example: ConnectionTimeout with lostBluetoothLink true returns true whatever the
            // signal strength. DeviceNotFound returns true if the strength is weak, or if the
            // device is an unreachable BLEPairableDevice even at a strong signal.
            case PairingTransportType.BLE:
                // Weak BLE is either a genuine radio dropout (PlayWithBLE: lostBluetoothLink)
                // or a setup failure where the accessory is not reachable at the current
                // signal strength.
                return (lostBluetoothLink &&
                        failureReason is PairingFailureReason.ConnectionTimeout
                                      or PairingFailureReason.WiFiConnectionTimeout) ||
                       (IsBluetoothCommunicationFailure(failureReason) &&
                        (SignalStrengthThreshold.Bluetooth.IsWeak(pairedDevice.SignalStrength) ||
                         (pairedDevice is Helper.Pairing.BLE.BLEPairableDevice device && device.IsUnreachable)));
            // lostBluetoothLink plays no part here; only an access-point failure combined with a
            // weak WiFi strength counts.
            case PairingTransportType.WiFi:
                // Weak WiFi is a setup failure where the accessory's access point could not
                // be joined or reached at the current signal strength.
                return IsAccessPointCommunicationFailure(failureReason) &&
                       SignalStrengthThreshold.WiFi.IsWeak(pairedDevice.SignalStrength);
            default:
                return false;
        }
    }

    /// <summary>
    /// Timeouts are absent from this set, so on BLE they count only through the lostBluetoothLink
    /// route above.
    /// </summary>
    private static bool IsBluetoothCommunicationFailure(PairingFailureReason failureReason) => failureReason is
        PairingFailureReason.DeviceNotFound or
        PairingFailureReason.ConnectionFailed or
        PairingFailureReason.NetworkScanFailed or
        PairingFailureReason.CredentialsSendFailed or
        PairingFailureReason.BLEConnectionLost or
        PairingFailureReason.CharacteristicsNotInitialized or
        PairingFailureReason.NoConnectedDevice;

    /// <summary>
    /// Unlike the Bluetooth set, this includes GatewayAddressFailed and DeviceInitializationFailed
    /// and excludes the BLE-only reasons.
    /// </summary>
    private static bool IsAccessPointCommunicationFailure(PairingFailureReason failureReason) => failureReason is
        PairingFailureReason.DeviceNotFound or
        PairingFailureReason.ConnectionFailed or
        PairingFailureReason.GatewayAddressFailed or
        PairingFailureReason.DeviceInitializationFailed or
        PairingFailureReason.CredentialsSendFailed;

    private void UpdateForSuccess(string deviceName, string? networkName, bool isRevealingHiddenDevice, string? revealedDeviceName)
    {
        this.IsSuccess = true;
        this.ImageSource = new Uri("pack://application:,,,/resources/checkmark_icon.svg");

        // The revealed-name title needs both the flag and a non-empty name; otherwise the title
        // depends on whether there is a network name.
        if (isRevealingHiddenDevice && !string.IsNullOrEmpty(revealedDeviceName))
        {
            // Show CLCC's own information without resolving via the device
            this.TitleText = string.Format(Loc.GetString("AddWifiAccessoryWindow_SuccessfullyRevealed"), revealedDeviceName);
        }
        else if (string.IsNullOrEmpty(networkName))
        {
            // Connected without a setup network, e.g. a renamed device reachable by IP
            this.TitleText = string.Format(Loc.GetString("AddWifiAccessoryWindow_SuccessfullyConnected"), deviceName);
        }
        else
        {
            // The format takes the device as the first argument and the network as the second.
            this.TitleText = string.Format(Loc.GetString("AddWifiAccessoryWindow_SuccessfullyConnectedTo"), deviceName, networkName);
        }

        // Every success case gets the same subtitle; only the title varies.
        this.SubtitleText = Loc.GetString("AddWifiAccessoryWindow_SuccessSubtitle");
    }

    private void UpdateForFailure(PairingFailureReason failureReason, string deviceName, string? networkName)
    {
        this.IsSuccess = false;
        this.ImageSource = new Uri("pack://application:,,,/resources/failure_icon.svg");

        // Only the generic fallback with a network name returns a non-empty hint, because every
        // listed reason clears it.
        var (primaryMessage, hintMessage) = BuildFailureMessageParts(failureReason, deviceName, networkName);

        this.TitleText = Loc.GetString("AddWifiAccessoryWindow_ConnectionFailed");
        // The hint is joined after a blank line. Example: primary "A" and hint "B" give "A\n\nB",
        // while an empty hint leaves just "A".
        this.SubtitleText = string.IsNullOrEmpty(hintMessage)
                                ? primaryMessage
                                : $"{primaryMessage}\n\n{hintMessage}";
    }

    /// <summary>
    /// Builds the localized pairing failure message parts for the given failure reason.
    /// </summary>
    internal static (string primaryMessage, string hintMessage) BuildFailureMessageParts(PairingFailureReason failureReason, string deviceName, string? networkName)
    {
        // The generic messages are the fallback for any reason not listed in the switch, including
        // None if it is passed here directly.
        var (primaryMessage, hintMessage) = GetDefaultFailureMessage(deviceName, networkName);

        // Unlisted reasons keep the default pair, hint included; every listed case replaces the
        // primary text and empties the hint.
        switch (failureReason)
        {
            case PairingFailureReason.DeviceNotFound:
                primaryMessage = string.Format(Loc.GetString("AddWifiAccessoryWindow_DeviceAccessPointNotFound"), deviceName);
                hintMessage = string.Empty;
                break;

            case PairingFailureReason.ConnectionFailed:
                primaryMessage = string.Format(Loc.GetString("AddWifiAccessoryWindow_DeviceAccessPointConnectionFailed"), deviceName);
                hintMessage = string.Empty;
                break;

            case PairingFailureReason.GatewayAddressFailed:
                primaryMessage = string.Format(Loc.GetString("AddWifiAccessoryWindow_DeviceAccessPointGatewayAddressFailed"), deviceName);
                hintMessage = string.Empty;
                break;

            // Both initialization reasons share one message.
            case PairingFailureReason.DeviceInitializationFailed:
            case PairingFailureReason.CharacteristicsNotInitialized:
                primaryMessage = string.Format(Loc.GetString("AddWifiAccessoryWindow_DeviceInitializationFailed"), deviceName);
                hintMessage = string.Empty;
                break;

            case PairingFailureReason.CredentialsSendFailed:
                primaryMessage = string.Format(Loc.GetString("AddWifiAccessoryWindow_DevicePutWifiFailed"), deviceName);
                hintMessage = string.Empty;
                break;

            // These messages name the network rather than the device.
            case PairingFailureReason.WiFiConnectionFailed:
            case PairingFailureReason.InvalidCredentials:
                primaryMessage = string.Format(Loc.GetString("AddWifiAccessoryWindow_WiFiNetworkOfDeviceConnectionFailed"), networkName);
                hintMessage = string.Empty;
                break;

            // Both timeout kinds produce the discovery-timeout text, formatted with the device
            // first and the network second.
            case PairingFailureReason.ConnectionTimeout:
            case PairingFailureReason.WiFiConnectionTimeout:
                primaryMessage = string.Format(Loc.GetString("AddWifiAccessoryWindow_BonjourDiscoveryTimedOut"), deviceName, networkName);
                hintMessage = string.Empty;
                break;

            case PairingFailureReason.WiFiAdapterResetFailed:
                primaryMessage = Loc.GetString("AddWifiAccessoryWindow_FailedToResetWiFiAdapter");
                hintMessage = string.Empty;
                break;

            // Both "not available" reasons show the Bluetooth-disabled warning, which takes no
            // format arguments.
            case PairingFailureReason.BLENotAvailable:
            case PairingFailureReason.AdapterNotAvailable:
                primaryMessage = Loc.GetString("AddWifiAccessoryWindow_BluetoothDisabledWarning");
                hintMessage = string.Empty;
                break;

            case PairingFailureReason.BLEConnectionLost:
            // A lost link and no connected device reuse the access-point connection-failed text.
            case PairingFailureReason.NoConnectedDevice:
                // Note: Signal drop during credentials upload is handled separately via CouldNotConnectToDiscoveredDeviceDuringPairing
                primaryMessage = string.Format(Loc.GetString("AddWifiAccessoryWindow_DeviceAccessPointConnectionFailed"), deviceName);
                hintMessage = string.Empty;
                break;
        }

        return (primaryMessage, hintMessage);
    }

    /// <summary>
    /// Gets the default (generic) failure messages used when no specific cause is identified.
    /// </summary>
    private static (string primaryMessage, string hintMessage) GetDefaultFailureMessage(string deviceName, string? networkName)
    {
        // Example: a null or empty network gives FailedToConnect with the device only and an empty
        // hint. A network "HomeNet" gives FailedToConnectTo with both names, plus a FailedHint
        // naming "HomeNet".
        var primaryMessage = string.IsNullOrEmpty(networkName)
            ? string.Format(Loc.GetString("AddWifiAccessoryWindow_FailedToConnect"), deviceName)
            : string.Format(Loc.GetString("AddWifiAccessoryWindow_FailedToConnectTo"), deviceName, networkName);

        var hintMessage = string.IsNullOrEmpty(networkName)
            ? string.Empty
            : string.Format(Loc.GetString("AddWifiAccessoryWindow_FailedHint"), networkName);

        return (primaryMessage, hintMessage);
    }
}
