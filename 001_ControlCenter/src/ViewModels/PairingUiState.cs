namespace ControlCenter.ViewModels;

using ControlCenter.Helper.Utils;

/// <summary>
/// Derives the pairing window's UI state from its inputs.
/// </summary>
internal sealed class PairingUiState
{
    private readonly AddWiFiAccessoryWindowMode _windowMode;
    private readonly AccessoryPairingType _pairingType;
    private readonly PairableDeviceViewModel? _selectedPairableDevice;
    private readonly bool _enableConnectButton;
    private readonly string? _userSelectedIpAddress;
    private readonly bool _isIdentifying;

    /// <summary>
    /// Initializes a new instance of the <see cref="PairingUiState"/> class.
    /// </summary>
    public PairingUiState(
        AddWiFiAccessoryWindowMode windowMode,
        AccessoryPairingType pairingType,
        PairableDeviceViewModel? selectedPairableDevice,
        bool enableConnectButton,
        string? userSelectedIpAddress,
        bool isIdentifying = false)
    {
        _windowMode = windowMode;
        _pairingType = pairingType;
        _selectedPairableDevice = selectedPairableDevice;
        _enableConnectButton = enableConnectButton;
        _userSelectedIpAddress = userSelectedIpAddress;
        _isIdentifying = isIdentifying;
    }

    /// <summary>
    /// Gets a value indicating whether the connect button is enabled.
    /// </summary>
    public bool IsConnectButtonEnabled
    {
        get
        {
            // Identifying disables the button in every mode and overrides all rules below.
            if (_isIdentifying)
            {
                return false;
            }

            // Each window mode has its own enabling rule; a rule only applies in its mode, so the
            // Connecting and Result modes always end up disabled.
            if ((_pairingType != AccessoryPairingType.None) && _selectedPairableDevice != null && _windowMode == AddWiFiAccessoryWindowMode.Initial)
            {
                return true;
            }
            else if (_enableConnectButton && _windowMode == AddWiFiAccessoryWindowMode.Credentials)
            {
                return true;
            }
            else if (_userSelectedIpAddress.IsValidIpAdress() && _windowMode == AddWiFiAccessoryWindowMode.AddIP)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the connect button is visible.
    /// </summary>
    public bool IsConnectButtonVisible => true;

    /// <summary>
    /// Gets a value indicating whether the back button is enabled.
    /// </summary>
    public bool IsBackButtonEnabled
    {
        get
        {
            // The first page has nothing to go back to, and in-progress or finished attempts
            // cannot be stepped back from; every other mode allows it.
            if (_windowMode == AddWiFiAccessoryWindowMode.SelectType)
            {
                return false;
            }

            if (_windowMode == AddWiFiAccessoryWindowMode.Connecting ||
                _windowMode == AddWiFiAccessoryWindowMode.Result)
            {
                return false;
            }

            return true;
        }
    }
}
