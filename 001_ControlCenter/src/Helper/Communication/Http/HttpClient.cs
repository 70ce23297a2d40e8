/*
 * Sends endpoint requests over HTTP by resolving each endpoint's relative path against a settable
 * base URI, and wraps framework responses in the IResponseMessage adapter. Notifications are
 * simulated by polling. Each registration gives the polling manager a callback that builds a fresh
 * request for the endpoint, sends it through SendAsync and passes the response to the
 * registration's handler. BaseUri is read each time a request is built, so changing it redirects
 * both later calls and polls that are already registered.
 */
using ControlCenter.Configuration;
using ControlCenter.Helper.Pairing.WiFi;
using Obvoto.BaseClasses;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ControlCenter.Helper.Communication.Http;

internal sealed class HttpClient : System.Net.Http.HttpClient, IClient
{
    private readonly PollingNotificationManager _pollingManager;

    public event EventHandler<CloseReason>? ConnectionClosed;

    /// <summary>
    /// ConnectionClosed is never raised when a connection drops; it fires only from DisposeAsync.
    /// </summary>
    public bool SupportsConnectionClosed => false;

    public Uri BaseUri { get; set; }

    public HttpClient(Uri baseUri, ICommunicationConfig config)
    {
        BaseUri = baseUri;
        DefaultRequestHeaders.UserAgent.Add(Globals.HttpUserAgent);
        // The polling manager is labelled "HTTP" and belongs to this client; DisposeAsync disposes
        // it.
        _pollingManager = new PollingNotificationManager(config, "HTTP");
    }

    public IRequestMessage CreateEmptyRequestMessage<TResponse>(Endpoint<TResponse> endpoint)
    {
        return CreateHttpRequest(endpoint);
    }

    public IRequestMessage CreateStringRequestMessage<TResponse>(Endpoint<TResponse> endpoint, string message)
    {
        HttpRequestMessage request = CreateHttpRequest(endpoint);
        request.Content = new StringContent(message, Encoding.UTF8, "application/json");
        return request;
    }

    public IRequestMessage CreateByteArrayRequestMessage<TResponse>(Endpoint<TResponse> endpoint, byte[] message, bool isDeflated)
    {
        HttpRequestMessage request = CreateHttpRequest(endpoint);
        request.Content = new ByteArrayContent(message);
        // Any existing Content-Type is removed first so that the one value added below is the only
        // one.
        request.Content.Headers.Remove("Content-Type");

        // Deflated bodies are labelled as JSON with deflate encoding, while raw bytes are labelled
        // octet-stream.
        if (isDeflated)
        {
            request.Content.Headers.Add("Content-Type", "application/json");
            request.Content.Headers.Remove("Content-Encoding");
            request.Content.Headers.Add("Content-Encoding", "deflate");
        }
        else
        {
            request.Content.Headers.Add("Content-Type", "application/octet-stream");
        }

        return request;
    }

    public async Task<IResponseMessage> SendAsync(IRequestMessage request, CancellationToken cancellationToken = default)
    {
        // Only requests built by this client's Create methods are accepted; a request of any other
        // transport type throws.
        if (request is not HttpRequestMessage httpRequestMessage)
        {
            throw new ArgumentException(nameof(request));
        }

        System.Net.Http.HttpResponseMessage httpResponseMessage = await base.SendAsync(httpRequestMessage, cancellationToken);
        return new HttpResponseMessage(httpResponseMessage);
    }

    public RegistrationToken RegisterForNotifications<TResponse>(Endpoint<TResponse> endpoint, NotificationRegistration registration) =>
        _pollingManager.Register(async () =>
        {
            try
            {
                // While the registration's pause predicate returns true, a poll tick returns early
                // and sends no request.
                if (registration.ShouldPausePredicate())
                {
                    return;
                }

                HttpRequestMessage request = CreateHttpRequest(endpoint);
                IResponseMessage responseMessage = await SendAsync(request);
                await registration.NotificationHandler(responseMessage);
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception e)
            {
                // Cancellation is ignored silently. Other failures are logged as non-fatal
                // warnings, except during Wi-Fi pairing, when polling errors are suppressed.
                if (!WiFiPairingService.IsWiFiPairingInProgress)
                {
                    ExceptionHandler.Instance.HandleWarning(e, $"Failed to poll endpoint {endpoint.RelativePath}", false);
                }
            }
        });

    public void UnregisterFromNotifications(RegistrationToken token)
        => _pollingManager.Unregister(token);

    private HttpRequestMessage CreateHttpRequest<TResponse>(Endpoint<TResponse> endpoint)
    {
        // The URI is resolved with the standard relative-resolution rules, so a base path without
        // a trailing slash loses its last segment.
        Uri requestUri = new Uri(BaseUri, endpoint.RelativePath);

        // Turning off Expect: 100-continue and Nagle for this URI's service point lets small JSON
        // requests go out without waiting for a continue reply or for coalescing.
        ServicePoint servicePoint = ServicePointManager.FindServicePoint(requestUri);
        servicePoint.Expect100Continue = false;
        servicePoint.UseNagleAlgorithm = false;
        return new HttpRequestMessage(endpoint.Method, requestUri)
        {
            Headers =
            {
                { "Accept", "application/json" },
            }
        };
    }

    public ValueTask DisposeAsync()
    {
        // Listeners are told the connection went away before the polling manager and the
        // underlying client are disposed.
        ConnectionClosed?.Invoke(this, CloseReason.GoingAway);
        _pollingManager.Dispose();
        base.Dispose();
        return default;
    }
}
