using System;
using System.Linq;
using System.Text;

namespace ControlCenter.Helper.Communication.Usb;

/// <summary>
/// Converts <see cref="Endpoint{T}"/> command metadata into USB HID request packets.
/// </summary>
/// <remarks>
/// The firmware-specific USB command values remain in the internal helper protocol and are not
/// stored in <see cref="Endpoint{T}"/>. HTTP endpoints already model the stable application-level
/// HTTP method, command name, path, and parameter, so the USB factories only add the protocol
/// details that HTTP does not define.
/// </remarks>
public static class UsbRequestFactory
{
    /// <summary>
    /// Command byte values placed in CMD; the status request carries an empty payload.
    /// </summary>
    public const byte CMD_JSON = 0x03;
    public const byte CMD_STATUS = 0x04;

    /// <summary>
    /// Create a request message for retrieving the gleamlink binary data
    /// </summary>
    /// <param name="reportSize">Max size of USB packet</param>
    /// <returns>UsbRequestMessage object to send via USB</returns>
    public static UsbRequestMessage CreateStatusRequest(ushort reportSize)
    {
        return new UsbRequestMessage(reportSize, CMD_STATUS, []);
    }

    /// <summary>
    /// Create a JSON request
    /// </summary>
    /// <typeparam name="TResponse">Type of the expected object in the response</typeparam>
    /// <param name="reportSize">Max size of USB packet</param>
    /// <param name="endpoint">Endpoint object which contains all info necessary to build the request</param>
    /// <param name="data">JSON body</param>
    /// <returns>UsbRequestMessage object to send via USB</returns>
    public static UsbRequestMessage CreateJsonRequest<TResponse>(ushort reportSize, Endpoint<TResponse> endpoint, string data)
    {
        // A null body is sent as an empty payload, leaving just "METHOD /obvoto/path ".
        byte[] payload = System.Text.Encoding.UTF8.GetBytes(data ?? "");
        return CreateJsonRequest(reportSize, endpoint, payload);
    }

    /// <summary>
    /// Create a JSON request with binary data
    /// </summary>
    /// <typeparam name="TResponse">Type of the expected object in the response</typeparam>
    /// <param name="reportSize">Max size of USB packet</param>
    /// <param name="endpoint">Endpoint object which contains all info necessary to build the request</param>
    /// <param name="data">Binary data</param>
    /// <returns>UsbRequestMessage object to send via USB</returns>
    public static UsbRequestMessage CreateJsonRequest<TResponse>(ushort reportSize, Endpoint<TResponse> endpoint, Span<byte> data)
    {
        // Build as METHOD /obvoto/path JSON-body without newline at the end
        string pathString = endpoint.Method.Method + " /obvoto/" + endpoint.Name + endpoint.Parameter + " ";
        // Name and Parameter are joined with no separator, so Parameter must carry any leading
        // slash or query itself.
        byte[] payload = System.Text.Encoding.UTF8.GetBytes(pathString).Concat(data.ToArray()).ToArray();

        return new UsbRequestMessage(reportSize, CMD_JSON, payload);
    }
}
