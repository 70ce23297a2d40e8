using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ControlCenter.Helper.Discovery;

namespace ControlCenter.Helper.Communication
{
    public enum CommunicationType
    {
        HTTP,
        USB,
        WebSocket
    }

    /// <summary>
    /// Why a transport's connection closed.
    /// </summary>
    public enum CloseReason
    {
        GoingAway
    }

    /// <summary>
    /// One request to an accessory. RelativePath is "/obvoto/" + Name + Parameter, where Parameter
    /// carries a query such as "?offset=4096".
    /// </summary>
    public record Endpoint<TResponse>(HttpMethod Method, string Name, string Parameter = "")
    {
        public string RelativePath => "/obvoto/" + Name + Parameter;
    }

    public interface IRequestMessage : IDisposable
    {
    }

    public interface IResponseMessage : IDisposable
    {
        HttpStatusCode StatusCode { get; }
        bool IsSuccessStatusCode { get; }
        Task<string> ReadAsStringAsync();
    }

    /// <summary>
    /// A transport to one accessory (HTTP, USB, WebSocket): it builds and sends the requests and
    /// serves notifications.
    /// </summary>
    public interface IClient : IAsyncDisposable
    {
        event EventHandler<CloseReason> ConnectionClosed;
        bool SupportsConnectionClosed { get; }

        IRequestMessage CreateEmptyRequestMessage<TResponse>(Endpoint<TResponse> endpoint);
        IRequestMessage CreateStringRequestMessage<TResponse>(Endpoint<TResponse> endpoint, string message);
        IRequestMessage CreateByteArrayRequestMessage<TResponse>(Endpoint<TResponse> endpoint, byte[] message, bool isDeflated);
        Task<IResponseMessage> SendAsync(IRequestMessage request, CancellationToken cancellationToken = default);

        RegistrationToken RegisterForNotifications<TResponse>(Endpoint<TResponse> endpoint, NotificationRegistration registration);
        void UnregisterFromNotifications(RegistrationToken token);
    }

    public interface ICommunicationClient
    {
        Task<Response<TResponse>> SendAsync<TResponse>(Endpoint<TResponse> endpoint);
        Task<Response<TResponse>> SendAsync<TResponse>(Endpoint<TResponse> endpoint, byte[] data);
        Task<Response<TResponse>> SendAsync<TRequest, TResponse>(Endpoint<TResponse> endpoint, TRequest request);
        RegistrationToken RegisterForNotifications<TResponse>(Endpoint<TResponse> endpoint, Func<Response<TResponse>, Task> handler, Func<bool> shouldPause);
        void UnregisterFromNotifications(RegistrationToken token);
    }

    /// <summary>
    /// The answer to one request: its status and, when it succeeded, its body, parsed on demand.
    /// A request that got no answer has status 0 and did not succeed.
    /// </summary>
    public class Response<T>
    {
        private readonly string _body;

        public Response(HttpStatusCode statusCode, bool succeeded, string body)
        {
            StatusCode = statusCode;
            Succeeded = succeeded;
            _body = body;
        }

        public bool Succeeded { get; }
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// The body as T; default when the body is empty.
        /// </summary>
        public T Parse() => string.IsNullOrWhiteSpace(_body) ? default : (T)Obvoto.BaseClasses.Json.Deserialize(_body, typeof(T));
    }

    /// <summary>
    /// Names one notification registration, so that it can be removed again.
    /// </summary>
    public sealed class RegistrationToken
    {
        private static int _lastId;

        public int Id { get; } = Interlocked.Increment(ref _lastId);
    }

    public sealed class NotificationRegistration
    {
        public NotificationRegistration(Func<IResponseMessage, Task> notificationHandler, Func<bool> shouldPausePredicate)
        {
            NotificationHandler = notificationHandler;
            ShouldPausePredicate = shouldPausePredicate;
        }

        /// <summary>
        /// While it returns true, no notification is fetched.
        /// </summary>
        public Func<bool> ShouldPausePredicate { get; }
        public Func<IResponseMessage, Task> NotificationHandler { get; }
    }

    public interface ICommunicationConfig
    {
        Frequency Frequency { get; set; }
        event EventHandler<Frequency> FrequencyChanged;
    }

    /// <summary>
    /// How often accessories are asked: Full while the program is in front, less in the background.
    /// </summary>
    public class CommunicationConfig : ICommunicationConfig
    {
        public static readonly Lazy<ICommunicationConfig> Instance = new Lazy<ICommunicationConfig>(() => new CommunicationConfig());

        private Frequency _frequency = Frequency.Full;

        public Frequency Frequency
        {
            get => _frequency;
            set
            {
                if (_frequency == value)
                {
                    return;
                }

                _frequency = value;
                FrequencyChanged?.Invoke(this, value);
            }
        }

        public event EventHandler<Frequency> FrequencyChanged;
    }
}
