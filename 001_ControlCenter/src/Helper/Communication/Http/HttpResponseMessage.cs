/*
 * Adapts a framework HTTP response to IResponseMessage by forwarding the status, the success flag
 * and body reading to the wrapped response.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ControlCenter.Helper.Communication.Http;

public sealed class HttpResponseMessage : IResponseMessage
{
    private readonly System.Net.Http.HttpResponseMessage _httpResponseMessage;

    public HttpStatusCode StatusCode => _httpResponseMessage.StatusCode;

    public bool IsSuccessStatusCode => _httpResponseMessage.IsSuccessStatusCode;

    public HttpResponseMessage(System.Net.Http.HttpResponseMessage httpResponseMessage)
    {
        _httpResponseMessage = httpResponseMessage;
    }

    public Task<string> ReadAsStringAsync() => _httpResponseMessage.Content.ReadAsStringAsync();

    /// <summary>
    /// Disposing releases the wrapped response and its content, so the body should be read before
    /// this is called.
    /// </summary>
    public void Dispose()
    {
        _httpResponseMessage.Dispose();
    }
}
