using System;
using System.Threading.Tasks;

namespace ControlCenter.Helper.Communication.Usb;

/// <summary>
/// Adapts a decoded USB notification payload to the regular <see cref="IResponseMessage"/> flow.
/// </summary>
internal sealed class UsbNotificationResponseMessage : IResponseMessage, IDisposable
{
    private readonly string _body;

    /// <summary>
    /// Null is stored as an empty body, so ReadAsStringAsync never returns null.
    /// </summary>
    public UsbNotificationResponseMessage(string body)
    {
        _body = body ?? string.Empty;
    }

    /// <summary>
    /// Notifications carry no status, so they are always reported as a successful 200.
    /// </summary>
    public System.Net.HttpStatusCode StatusCode => System.Net.HttpStatusCode.OK;

    public bool IsSuccessStatusCode => true;

    public Task<string> ReadAsStringAsync() => Task.FromResult(_body);

    public void Dispose()
    {
        // Nothing to dispose for in-memory payload wrapper
    }
}
