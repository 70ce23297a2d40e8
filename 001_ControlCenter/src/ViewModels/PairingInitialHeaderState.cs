namespace ControlCenter.ViewModels;

/// <summary>
/// Picks the header of the accessory list page: an adapter warning first, then the no-devices
/// title, else the explanation.
/// </summary>
internal sealed class PairingInitialHeaderState
{
    public string Title { get; private set; } = string.Empty;

    /// <summary>
    /// True while an adapter warning is the title.
    /// </summary>
    public bool UseFailureIcon { get; private set; }

    public void Update(bool bluetoothWarningVisible, bool wifiWarningVisible, bool noDevicesVisible, string bluetoothWarningTitle, string wifiWarningTitle, string noDevicesTitle, string explanation)
    {
        UseFailureIcon = bluetoothWarningVisible || wifiWarningVisible;
        Title = bluetoothWarningVisible ? bluetoothWarningTitle
            : wifiWarningVisible ? wifiWarningTitle
            : noDevicesVisible ? noDevicesTitle
            : explanation;
    }
}
