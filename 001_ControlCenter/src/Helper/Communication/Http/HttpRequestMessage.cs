/*
 * Marks the framework request type as an IRequestMessage, so HttpClient can accept and send it.
 */
using System;
using System.Net.Http;

namespace ControlCenter.Helper.Communication.Http;

public class HttpRequestMessage : System.Net.Http.HttpRequestMessage, IRequestMessage
{
    public HttpRequestMessage(HttpMethod method, Uri requestUri) : base(method, requestUri)
    {
    }
}
