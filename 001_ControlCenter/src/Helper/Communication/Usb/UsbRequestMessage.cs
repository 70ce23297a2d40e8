/*
 * Splits one payload into fixed-size USB packets. Each packet is tagged with its index in SEQ, the
 * total count in RCNT, and the same command byte.
 */
using System;
using System.Collections.Generic;
using ControlCenter.Helper.Communication;
using ControlCenter.Helper.Utils;

namespace ControlCenter.Helper.Communication.Usb;

public sealed class UsbRequestMessage : UsbMessage, IRequestMessage
{
    public byte Command { get; }

    public UsbRequestMessage(ushort maxPacketLength, byte command, Span<byte> payload)
    {
        int maxPayloadLength = maxPacketLength - UsbPacket.HeaderAndFooterLength;
        if (maxPayloadLength < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxPacketLength));
        }
        // Taking at least one packet means an empty payload still produces a single packet with
        // LEN 0; the count, and each SEQ, is held in a byte.
        byte packetCount = (byte)Math.Max(payload.Length.DivideByCeil(maxPayloadLength), 1);

        int remainingPayloadLength = payload.Length;
        var packets = new List<UsbPacket>(packetCount);
        for (byte i = 0; i < packetCount; i++)
        {
            // Build the packet
            UsbPacket packet = new UsbPacket(maxPacketLength)
            {
                SEQ = i,
                RCNT = packetCount,
                CMD = command,
            };

            // Each packet takes the next slice of the payload; with 64-byte packets (57 payload
            // bytes), a 120-byte payload split into three packets carries 57, 57 and 6 bytes.
            int currentBytesOffset = i * maxPayloadLength;
            int payloadLength = Math.Min(maxPayloadLength, remainingPayloadLength);
            remainingPayloadLength -= payloadLength;
            Span<byte> packetPayload = payload.Slice(currentBytesOffset, payloadLength);
            packet.SetPayload(packetPayload);

            packets.Add(packet);
        }
        this.Packets = packets;
        this.Command = command;
    }

    public void Dispose()
    {
    }
}
