/*
 * Low-level Wi-Fi accessory shapes: a fixed-layout firmware file header meant for marshalling,
 * plus enumerations for initialization results and security types.
 */
using System.Runtime.InteropServices;

namespace ControlCenter.Models
{
    /// <summary>
    /// Field order and the SizeConst array lengths set the marshalled layout, so reordering fields
    /// or changing those sizes changes which header bytes land in which field.
    /// </summary>
    public struct WiFiAccessoryFirmwareFileHeader
    {
        public ushort ObvotoVendorConstant;
        public ushort Version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41, ArraySubType = UnmanagedType.U1)]
        public byte[] ObvotoHeader;
        public byte BoardType;
        public ushort VersionMajor;
        public ushort VersionMinor;
        public ushort VersionMinor2;
        public ushort VersionBuildNumber;
        public uint FirmwareSize;
        public ushort FirmwareDataOffset;
        public ushort Reserved;
        public ushort SignatureID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U1)]
        public byte[] Signature;
    }

    public enum WiFIAccessoryInitializationResult
    {
        Success,
        Failure,
        NotSupportedDevice,
        OldDeviceWithSameIP,
    }

    public enum WiFiAccessorySecurityType
    {
        None,
        WEP,
        WPA
    }
}
