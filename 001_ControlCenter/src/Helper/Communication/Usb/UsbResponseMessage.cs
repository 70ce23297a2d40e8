/*
 * Rebuilds a response from received USB packets. It checks that the packet count matches the first
 * packet's RCNT and derives an HTTP status from that packet's STAT byte. The joined payload is
 * then exposed as a UTF-8 JSON string through an internal framework HttpResponseMessage, which is
 * built at construction and filled with content on the first read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ControlCenter.Helper.Communication;

namespace ControlCenter.Helper.Communication.Usb;

public class UsbResponseMessage : UsbMessage, IResponseMessage
{
    private readonly HttpResponseMessage _httpResponseMessage;

    public System.Net.HttpStatusCode StatusCode => _httpResponseMessage.StatusCode;

    public bool IsSuccessStatusCode => _httpResponseMessage.IsSuccessStatusCode;

    public UsbResponseMessage(IReadOnlyList<UsbPacket> packets)
    {
        // An empty list throws before packets[0] is read; the list must then hold exactly as many
        // packets as the first packet announces.
        if (packets.Count == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(packets), "No packets provided");
        }
        if (packets[0].RCNT != packets.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(packets), "Count of packets doesn't match RCNT in message");
        }

        Packets = packets;

        // In USB we only have the 1st packet for information about the status code
        HttpStatusCode httpStatusCode = GetStatusCode(Packets[0].STAT);
        // Create a HttpResponseMessage that in the next steps we can fill with the actual data
        _httpResponseMessage = new HttpResponseMessage(httpStatusCode);
    }

    public async Task<string> ReadAsStringAsync()
    {
        // Content is created on the first read and reused after that, so later calls decode the
        // same bytes without joining the packets again.
        _httpResponseMessage.Content ??= new ByteArrayContent(GetCombinedPayload());
        // The explicit UTF-8 charset makes the framework decode the bytes as UTF-8 when the string
        // is read.
        _httpResponseMessage.Content.Headers.ContentType ??= new MediaTypeHeaderValue("application/json")
        {
            CharSet = Encoding.UTF8.WebName,
        };

        return await _httpResponseMessage.Content.ReadAsStringAsync();
    }

    public void Dispose()
    {
        _httpResponseMessage.Dispose();
    }

    /// <summary>
    /// Any STAT value not listed, including STAT_NOTIFICATION, falls through to 500, as does
    /// STAT_UNDEFINED_ERROR; STAT_ACCEPTED maps to 202, which still counts as success.
    /// </summary>
    private HttpStatusCode GetStatusCode(byte stat)
    {
        // USB status codes differ from actual HTTP status codes
        return stat switch
        {
            UsbPacket.STAT_OK => HttpStatusCode.OK,
            UsbPacket.STAT_ACCEPTED => HttpStatusCode.Accepted,
            UsbPacket.STAT_BAD_REQUEST => HttpStatusCode.BadRequest,
            UsbPacket.STAT_FORBIDDEN => HttpStatusCode.Forbidden,
            UsbPacket.STAT_NOT_FOUND => HttpStatusCode.NotFound,
            UsbPacket.STAT_REQUEST_TIMEOUT => HttpStatusCode.RequestTimeout,
            UsbPacket.STAT_INTERNAL_SERVER_ERROR => HttpStatusCode.InternalServerError,
            UsbPacket.STAT_UNDEFINED_ERROR => HttpStatusCode.InternalServerError,
            _ => HttpStatusCode.InternalServerError,
        };
    }
}
