namespace ControlCenter.Helper.Utils
{
    using NativeWifi;
    using NativeWifi.Wlan;

    /// <summary>
    /// Data transfer object for a wlan connection attempt.
    /// </summary>
    public class WlanConnectionDto
    {
        /// <summary>
        /// The wlan interface that is being connected to or is connected to.
        /// </summary>
        public WlanClient.WlanInterface WlanInterface { get; set; }

        /// <summary>
        /// If the connection attempt was successful, this property will contain the connection attributes of the current connection.
        /// </summary>
        public WlanConnectionAttributes? CurrentWlanConnection { get; set; }

        /// <summary>
        /// Indicates if the connection attempt is successful.
        /// </summary>
        public bool IsConnectionSuccessful { get; set; }
    }
}
