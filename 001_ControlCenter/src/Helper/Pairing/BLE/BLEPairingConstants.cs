namespace ControlCenter.Helper.Pairing.BLE;

/// <summary>
/// State machine states for BLE Pairing (mirrors device state).
/// </summary>
public enum BLEPairingManagerState : byte
{
    /// <summary>
    /// The numbers match the state byte the device reports, so values must not be renumbered.
    /// </summary>
    Uninit = 0,
    Init = 1,
    Connected = 2,
    Disconnect = 3,
    WiFiScanning = 4,
    WiFiScanDone = 5,
    WiFiCredentialReceived = 6,
    WiFiConnected = 7,
    AwsConnecting = 8,
    AwsConnected = 9,
    Close = 10,
    InstallingCertificates = 11,
    /// <summary>
    /// Values of 100 and above are device error states, kept apart from the normal flow values 0 to
    /// 11.
    /// </summary>
    ErrorScan = 100,
    ErrorWiFiCredentialFail = 101,
    ErrorWiFiConnectFail = 102,
    ErrorAwsFail = 103,
    ErrorApiServerFail = 104,
    ErrorNotInstallCertificates = 105,
    ErrorWrongPassword = 106
}

/// <summary>
/// WiFi connection method for device connection.
/// </summary>
public enum BLEWiFiConnectionMethod : byte
{
    /// <summary>
    /// This byte value is sent to the device, so values must stay fixed.
    /// </summary>
    Default = 0,
    BestRssi = 1,
    Prefer5GHz = 2,
    Prefer2_4GHz = 3
}

/// <summary>
/// WiFi security type for BLE Pairing.
/// </summary>
public enum BLEWiFiSecurityType : ushort
{
    /// <summary>
    /// Grouped by family: 0 to 2 WEP or open, 100s WPA, 200s WPA2, 300s WPA3, 0xFFFF unknown.
    /// </summary>
    Open = 0,
    WepPsk = 1,
    WepShared = 2,
    WpaTkipPsk = 100,
    WpaAesPsk = 101,
    Wpa2AesPsk = 200,
    Wpa2TkipPsk = 201,
    Wpa2MixedPsk = 202,
    WpaWpa2Mixed = 203,
    Wpa3AesPsk = 300,
    Unknown = 0xFFFF
}
