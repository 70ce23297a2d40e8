/*
 * Records install status for three certificate items, with a combined check and a compact text
 * summary.
 */
namespace ControlCenter.Helper.Pairing.BLE
{
    public class CertificateInstallState
    {
        public bool ServerCertInstalled { get; set; }
        public bool CaCertInstalled { get; set; }
        public bool TlsKeyInstalled { get; set; }

        /// <summary>
        /// Each flag defaults to false, so this stays false until all three are set true.
        /// </summary>
        public bool AllInstalled => ServerCertInstalled && CaCertInstalled && TlsKeyInstalled;

        public override string ToString()
            => $"SRVC={ServerCertInstalled}, CACR={CaCertInstalled}, TLSK={TlsKeyInstalled}";
    }
}
