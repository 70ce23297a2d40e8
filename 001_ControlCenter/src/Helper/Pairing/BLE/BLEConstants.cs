using System;

namespace ControlCenter.Helper.Pairing.BLE
{
    /// <summary>
    /// BLE GATT Service and Characteristic UUIDs for device communication.
    /// </summary>
    public static class BLEConstants
    {
        // Service UUID
        public static readonly Guid ServiceUuid = new Guid("0D27FA90-F0D4-469D-AFD3-605A6EBBDB13");

        // Characteristic UUIDs
        public static readonly Guid MacAddressCharUuid = new Guid("0D27FB92-F0D4-469D-AFD3-605A6EBBDB13"); // READ - MAC address of device
        /// <summary>
        /// All characteristic UUIDs share the service UUID's pattern and differ only in the first
        /// group.
        /// </summary>
        public static readonly Guid StateCharUuid = new Guid("0D27FB93-F0D4-469D-AFD3-605A6EBBDB13"); // READ, NOTIFY - Device state
        public static readonly Guid WiFiScanResultsCharUuid = new Guid("0D27FB94-F0D4-469D-AFD3-605A6EBBDB13"); // READ, NOTIFY - WiFi scan results
        public static readonly Guid WiFiCredentialCharUuid = new Guid("0D27FB95-F0D4-469D-AFD3-605A6EBBDB13"); // WRITE, NOTIFY - WiFi credentials
        public static readonly Guid WiFiIpAddressCharUuid = new Guid("0D27FB9E-F0D4-469D-AFD3-605A6EBBDB13"); // READ, NOTIFY - WiFi IP address
        public static readonly Guid RemoteIdentifyCharUuid = new Guid("0D27FB9F-F0D4-469D-AFD3-605A6EBBDB13"); // WRITE - Remote identify trigger
        /// <summary>
        /// Receives the segmented header-plus-content stream built by BLECertificateInstaller.
        /// </summary>
        public static readonly Guid CertInstallCharUuid = new Guid("0D27FB9B-F0D4-469D-AFD3-605A6EBBDB13"); // WRITE, NOTIFY - Certificate installation data
        /// <summary>
        /// Written with command text and then read back repeatedly until the reply begins with ACK
        /// or NAK.
        /// </summary>
        public static readonly Guid CertInstallCmdCharUuid = new Guid("0D27FB9C-F0D4-469D-AFD3-605A6EBBDB13"); // READ, WRITE - Certificate command/response protocol
        public static readonly Guid WiFiConnectOptionCharUuid = new Guid("0D27FB9D-F0D4-469D-AFD3-605A6EBBDB13"); // READ - WiFi connection options bitmask

        // Certificate types
        public const string CertTypeServer = "SRVC";
        /// <summary>
        /// Each type tag is copied as exactly 4 bytes into the certificate header, so every tag
        /// must be 4 ASCII characters.
        /// </summary>
        public const string CertTypeCa = "CACR";
        public const string CertTypeTlsKey = "TLSK";

        // Certificate command protocol
        public const string CertCmdInit = "CMD_INIT";
        /// <summary>
        /// Command strings are sent as UTF-8 without a terminator.
        /// </summary>
        public const string CertCmdInstState = "CMD_INST_STATE";
        public const string CertAckReady = "ACK_READY";
        public const string CertAck = "ACK";
        public const string CertNak = "NAK";

        /// <summary>
        /// How long the device may take to report the Wi-Fi networks it scanned.
        /// </summary>
        public const int ScanTimeoutMs = 30000;

        // Message size limits
        public const int MaxCertSegmentSize = 242;
        /// <summary>
        /// 32 bytes is the 802.11 SSID maximum.
        /// </summary>
        public const int MaxSsidLength = 32;
        /// <summary>
        /// 63 characters is the WPA/WPA2 passphrase maximum.
        /// </summary>
        public const int MaxPasswordLength = 63;
        public const int MaxWiFiScanResultsPayloadLength = 52; // 1 count + 24*2
        /// <summary>
        /// 32-byte SSID plus 64-byte password field plus 8 bytes.
        /// </summary>
        public const int MaxWiFiCredentialPayloadLength = 104; // 32 + 64 + 8

        // CRC calculation (CRC-16/KERMIT)
        public const ushort Crc16KermitPreset = 0x0000;
        /// <summary>
        /// 0x8408 is the bit-reversed form of polynomial 0x1021, as used by the reflected KERMIT
        /// variant with a zero preset.
        /// </summary>
        public const ushort Crc16KermitPolynomial = 0x8408;
    }
}
