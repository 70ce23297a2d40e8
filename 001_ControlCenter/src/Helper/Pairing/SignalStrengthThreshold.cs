namespace ControlCenter.Helper.Pairing
{
    /// <summary>
    /// Hysteresis threshold pair for signal strength alerts.
    /// </summary>
    /// <param name="weakThresholdDbm">RSSI below this value triggers a weak signal alert.</param>
    /// <param name="recoveredThresholdDbm">RSSI above this value clears the weak signal alert. Should be greater than <paramref name="weakThresholdDbm"/>.</param>
    public sealed class SignalStrengthThreshold(int weakThresholdDbm, int recoveredThresholdDbm)
    {
        /// <summary>
        /// Bluetooth uses a 5 dBm hysteresis band to avoid alert toggling near the weak threshold.
        /// </summary>
        public static SignalStrengthThreshold Bluetooth { get; } = new SignalStrengthThreshold(-77, -72);

        /// <summary>
        /// Wi-Fi also uses a 5 dBm band: weak below -70, cleared above -65. For() maps every
        /// transport other than WiFi, including USB, to the Bluetooth pair.
        /// </summary>
        public static SignalStrengthThreshold WiFi { get; } = new SignalStrengthThreshold(-70, -65);

        /// <summary>
        /// The single-argument IsWeak test is strict: exactly -77 on Bluetooth is not weak, and -78
        /// is weak.
        /// </summary>
        public int WeakThresholdDbm { get; } = weakThresholdDbm;

        /// <summary>
        /// With the Bluetooth pair, a weak link stays weak at -74 or -72 and clears at -71. A
        /// non-weak link stays non-weak at -76 and turns weak at -78.
        /// </summary>
        public int RecoveredThresholdDbm { get; } = recoveredThresholdDbm;

        /// <summary>
        /// Returns the preset threshold pair for the specified adapter transport type.
        /// </summary>
        public static SignalStrengthThreshold For(PairingTransportType transportType) =>
            transportType != PairingTransportType.WiFi ? Bluetooth : WiFi;

        /// <summary>
        /// Whether the given RSSI is below the weak alert threshold.
        /// Use the single-arg overload for spot checks, and the <see cref="IsWeak(int, bool)"/> overload
        /// in stateful callers that track the prior alert state to avoid flicker near the threshold.
        /// </summary>
        public bool IsWeak(int rssi) => rssi < WeakThresholdDbm;

        /// <summary>
        /// Whether the given RSSI is below the weak alert threshold, applying hysteresis
        /// based on whether the adapter was already flagged as weak.
        /// </summary>
        public bool IsWeak(int rssi, bool wasWeak) =>
            wasWeak ? rssi <= RecoveredThresholdDbm : IsWeak(rssi);
    }
}
