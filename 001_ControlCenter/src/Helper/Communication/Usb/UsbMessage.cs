/*
 * Holds a message as an ordered list of USB packets. It rebuilds the full payload by joining each
 * packet's payload bytes in list order, and can decode the result as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace ControlCenter.Helper.Communication.Usb;
public abstract class UsbMessage
{
    public IReadOnlyList<UsbPacket> Packets { get; protected set; } = null!;
    public byte[] GetCombinedPayload()
    {
        // The buffer size is the sum of every packet's payload length; for example, 57 + 57 + 6
        // gives 120 bytes.
        byte[] payload = new byte[Packets.Sum(p => p.GetPayload().Length)];
        int offset = 0;

        for (int i = 0; i < Packets.Count; i++)
        {
            var packetPayload = Packets[i].GetPayload();
            var payloadPart = new Span<byte>(payload, offset, packetPayload.Length);
            packetPayload.CopyTo(payloadPart);
            offset += packetPayload.Length;
        }

        return payload;
    }

    public string GetCombinedStringPayload() => Encoding.UTF8.GetString(GetCombinedPayload());
}
