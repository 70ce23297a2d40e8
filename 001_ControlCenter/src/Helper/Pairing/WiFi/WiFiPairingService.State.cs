namespace ControlCenter.Helper.Pairing.WiFi
{
    public partial class WiFiPairingService
    {
        /// <summary>
        /// True while a Wi-Fi pairing switches this computer's network; polling errors are expected then.
        /// </summary>
        public static bool IsWiFiPairingInProgress { get; internal set; }
    }
}
