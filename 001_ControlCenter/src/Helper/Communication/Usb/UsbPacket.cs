/*
 * Wraps one fixed-size USB report buffer and exposes its framing fields as properties that are
 * read and written in place. STX is at byte 0, SEQ at 1, RCNT at 2, a shared CMD/STAT byte at 3, a
 * little-endian LEN at bytes 4–5, the payload from byte 6, and ETX right after the payload.
 * SetPayload writes STX, LEN, ETX and the payload together and zeroes everything after ETX.
 */
using System;
using System.Text;
namespace ControlCenter.Helper.Communication.Usb;

public class UsbPacket
{
    /// <summary>
    /// The six header bytes plus one ETX byte make seven bytes of overhead per packet.
    /// </summary>
    public const ushort HeaderLength = 6;
    public const ushort HeaderAndFooterLength = 7;

    public const byte STX_OK = 0x02;
    public const byte ETX_OK = 0x03;

    public const byte STAT_OK = 0x00;
    public const byte STAT_ACCEPTED = 0x01;
    public const byte STAT_BAD_REQUEST = 0x02;
    public const byte STAT_FORBIDDEN = 0x03;
    public const byte STAT_NOT_FOUND = 0x04;
    public const byte STAT_REQUEST_TIMEOUT = 0x05;
    public const byte STAT_INTERNAL_SERVER_ERROR = 0x06;
    public const byte STAT_UNDEFINED_ERROR = 0x07;
    // Firmware-initiated asynchronous notifications use a dedicated STAT value and carry the
    // HTTP-style payload (for example "PUT /obvoto/lights/settings {...}") instead of a response body.
    public const byte STAT_NOTIFICATION = 0x08;


    public UsbPacket(ushort bufferSize)
    {
        // A buffer smaller than seven bytes could not hold the header and ETX, even with an empty
        // payload.
        if (bufferSize < (UsbPacket.HeaderAndFooterLength))
        {
            throw new ArgumentOutOfRangeException(nameof(bufferSize));
        }

        this.Buffer = new byte[bufferSize];
    }

    public byte[] Buffer { get; }
    public byte STX { get => Buffer[0]; private set => Buffer[0] = value; }
    public byte SEQ { get => Buffer[1]; set => Buffer[1] = value; }
    public byte RCNT { get => Buffer[2]; set => Buffer[2] = value; }
    public byte CMD { get => Buffer[3]; set => Buffer[3] = value; }
    /// <summary>
    /// CMD and STAT share one byte: requests write a command there, and responses read a status
    /// from it.
    /// </summary>
    public byte STAT { get => Buffer[3]; private set => Buffer[3] = value; }
    public ushort LEN { get => ReadUshort(Buffer, 4); private set => WriteUshort(Buffer, value, 4); }
    /// <summary>
    /// ETX has no fixed offset; it sits at index 6 + LEN, so it only has meaning after LEN is set.
    /// </summary>
    public byte ETX { get => Buffer[UsbPacket.HeaderLength + LEN]; private set => Buffer[UsbPacket.HeaderLength + LEN] = value; }

    public void SetPayload(Span<byte> payload)
    {
        // A 64-byte buffer holds at most 57 payload bytes.
        if (payload.Length > Buffer.Length - UsbPacket.HeaderAndFooterLength)
        {
            throw new ArgumentOutOfRangeException(nameof(payload));
        }

        // LEN must be written before ETX, because the ETX setter uses LEN to find its position.
        this.STX = STX_OK;
        this.LEN = (ushort)payload.Length;
        this.ETX = ETX_OK;

        var payloadArea = new Span<byte>(Buffer, UsbPacket.HeaderLength, LEN);
        payload.CopyTo(payloadArea);
        // Example: with a 64-byte buffer and a 10-byte payload, ETX lands at index 16 and indices
        // 17 to 63 are cleared, so no bytes from earlier use remain.
        System.Array.Clear(Buffer, UsbPacket.HeaderAndFooterLength + LEN, Buffer.Length - UsbPacket.HeaderAndFooterLength - LEN);
    }

    public ReadOnlySpan<byte> GetPayload() => new ReadOnlySpan<byte>(Buffer, UsbPacket.HeaderLength, LEN);

    public string GetStringPayload() => Encoding.UTF8.GetString(Buffer, UsbPacket.HeaderLength, LEN);

    private static void WriteUshort(byte[] array, ushort value, int offset)
    {
        if (array == null)
        {
            throw new ArgumentException("Array cannot be null");
        }
        if (array.Length < offset + 2)
        {
            throw new ArgumentException("Not enough space in the array");
        }

        for (int i = 0; i < 2; i++)
        {
            // The low byte comes first, so 0x0102 is stored as 0x02 and then 0x01.
            array[offset + i] = (byte)(value >> (8 * i));
        }

    }

    private static ushort ReadUshort(byte[] array, int offset)
    {
        if (array == null)
        {
            throw new ArgumentException("Array cannot be null");
        }
        if (array.Length < offset + 2)
        {
            throw new ArgumentException("Not enough space in the array");
        }

        ushort value = 0;
        for (int i = 0; i < 2; i++)
        {
            value |= (ushort)(array[offset + i] << (8 * i));
        }
        return value;
    }
}
