using System;

namespace ControlCenter.Helper.Pairing.BLE
{
    /// <summary>
    /// CRC-16/KERMIT (reflected polynomial 0x1021, zero preset, no final XOR) over the BLE payloads.
    /// </summary>
    public static class CRC16
    {
        public static ushort Calculate(byte[] data)
        {
            return Calculate(data, 0, data.Length);
        }

        public static ushort Calculate(byte[] data, int offset, int length)
        {
            ushort crc = BLEConstants.Crc16KermitPreset;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ BLEConstants.Crc16KermitPolynomial) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Returns the data followed by its CRC, low byte first, as the device reads it.
        /// </summary>
        public static byte[] AppendCrc(byte[] data)
        {
            var crc = Calculate(data);
            var result = new byte[data.Length + 2];
            Array.Copy(data, result, data.Length);
            result[data.Length] = (byte)(crc & 0xFF);
            result[data.Length + 1] = (byte)(crc >> 8);
            return result;
        }
    }
}
