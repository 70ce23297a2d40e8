namespace ControlCenter.Helper.Pairing
{
    /// <summary>
    /// Result of a pairing operation.
    /// </summary>
    public class PairingResult
    {
        /// <summary>
        /// Whether the operation succeeded.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// IP address of the device (on success).
        /// </summary>
        public string DeviceIpAddress { get; }

        /// <summary>
        /// Expected UniqueId for verification.
        /// </summary>
        public string ExpectedUniqueId { get; }

        /// <summary>
        /// Reason for failure, if not successful.
        /// </summary>
        public PairingFailureReason FailureReason { get; }

        public PairingResult(bool success, string deviceIpAddress = null, string expectedUniqueId = null, PairingFailureReason failureReason = PairingFailureReason.None)
        {
            Success = success;
            DeviceIpAddress = deviceIpAddress;
            ExpectedUniqueId = expectedUniqueId;
            // A success always gets FailureReason None, whatever reason is passed in. A failure
            // built without a reason also reports None.
            FailureReason = success ? PairingFailureReason.None : failureReason;
        }

        public static PairingResult Succeeded(string deviceIpAddress = null, string expectedUniqueId = null)
        {
            return new PairingResult(true, deviceIpAddress, expectedUniqueId, PairingFailureReason.None);
        }

        /// <summary>
        /// A failed result never carries an IP address or an expected UniqueId.
        /// </summary>
        public static PairingResult Failed(PairingFailureReason reason)
        {
            return new PairingResult(false, null, null, reason);
        }
    }
}
