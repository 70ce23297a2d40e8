using ControlCenter.Configuration;

namespace ControlCenter.Helper.Pairing
{
    /// <summary>
    /// Represents a Wi-Fi network available for pairing/provisioning.
    /// </summary>
    public class WiFiNetworkInfo
    {
        /// <summary>
        /// Network SSID (name).
        /// </summary>
        public string SSID { get; }

        /// <summary>
        /// BSSID (MAC address of the access point).
        /// </summary>
        public string MacAddress { get; }

        /// <summary>
        /// Channel number.
        /// </summary>
        public int Channel { get; }

        /// <summary>
        /// Signal strength in dBm (-30 = excellent, -90 = poor).
        /// </summary>
        public int RSSI { get; }

        /// <summary>
        /// Frequency band.
        /// </summary>
        public WiFiBand Band { get; }

        /// <summary>
        /// Security type required.
        /// </summary>
        public WiFiSecurityType SecurityType { get; }

        /// <summary>
        /// Nothing is validated. Null strings and any channel or RSSI value are stored as given.
        /// </summary>
        public WiFiNetworkInfo(string ssid, string macAddress, int channel, int rssi, WiFiBand band, WiFiSecurityType securityType)
        {
            SSID = ssid;
            MacAddress = macAddress;
            Channel = channel;
            // RSSI is a negative dBm value, and a value closer to zero means a stronger signal.
            RSSI = rssi;
            Band = band;
            SecurityType = securityType;
        }

        public override string ToString()
        {
            // SSID "Home" on channel 6 at -55 dBm gives "Home (<band>, Ch6, -55dBm, <security>)".
            // The band and security type print as their enum member names.
            return $"{SSID} ({Band}, Ch{Channel}, {RSSI}dBm, {SecurityType})";
        }
    }

    /// <summary>
    /// Wi-Fi credentials for Stream Link onboarding.
    /// </summary>
    public record WiFiCredentials(string SSID, string Password, WiFiSecurityType SecurityType);
}
