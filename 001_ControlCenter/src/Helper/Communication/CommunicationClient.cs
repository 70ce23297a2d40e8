using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Obvoto.BaseClasses;

namespace ControlCenter.Helper.Communication
{
    /// <summary>
    /// The request modules' access to one accessory over any transport (IClient): serialises the
    /// request bodies as JSON, sends them and hands back the status and body as Response. A request
    /// that gets no answer at all (accessory gone, connection refused) returns a failed Response
    /// with status 0 instead of throwing.
    /// </summary>
    public sealed class CommunicationClient : ICommunicationClient, IAsyncDisposable
    {
        public CommunicationClient(IClient client)
        {
            Client = client;
        }

        public IClient Client { get; }

        public Task<Response<TResponse>> SendAsync<TResponse>(Endpoint<TResponse> endpoint)
            => SendAsync(endpoint, Client.CreateEmptyRequestMessage(endpoint), null);

        public Task<Response<TResponse>> SendAsync<TResponse>(Endpoint<TResponse> endpoint, byte[] data)
            => SendAsync(endpoint, Client.CreateByteArrayRequestMessage(endpoint, data, false), $"{data.Length} bytes");

        public Task<Response<TResponse>> SendAsync<TRequest, TResponse>(Endpoint<TResponse> endpoint, TRequest request)
        {
            string body = Json.Serialize(request);
            return SendAsync(endpoint, Client.CreateStringRequestMessage(endpoint, body), body);
        }

        public RegistrationToken RegisterForNotifications<TResponse>(Endpoint<TResponse> endpoint, Func<Response<TResponse>, Task> handler, Func<bool> shouldPause)
            => Client.RegisterForNotifications(endpoint, new NotificationRegistration(
                async responseMessage =>
                {
                    using (responseMessage)
                    {
                        await handler(await ToResponseAsync<TResponse>(responseMessage));
                    }
                },
                shouldPause));

        public void UnregisterFromNotifications(RegistrationToken token)
        {
            if (token != null)
            {
                Client.UnregisterFromNotifications(token);
            }
        }

        private async Task<Response<TResponse>> SendAsync<TResponse>(Endpoint<TResponse> endpoint, IRequestMessage request, string requestLog)
        {
            bool verbose = App.AppSettings?.Settings != null && App.AppSettings.Application_VerboseDeviceCommunicationLog;
            using (request)
            {
                try
                {
                    using (IResponseMessage responseMessage = await Client.SendAsync(request))
                    {
                        var response = await ToResponseAsync<TResponse>(responseMessage);
                        if (verbose)
                        {
                            App.TraceLine(TraceLevel.Verbose, $"{endpoint.Method} {endpoint.RelativePath} {requestLog} -> {(int)response.StatusCode}");
                        }
                        return response;
                    }
                }
                catch (Exception e)
                {
                    App.TraceLine(TraceLevel.Warning, $"{endpoint.Method} {endpoint.RelativePath} failed: {e.GetBaseException().Message}");
                    return new Response<TResponse>(0, false, null);
                }
            }
        }

        private static async Task<Response<TResponse>> ToResponseAsync<TResponse>(IResponseMessage responseMessage)
        {
            string body = responseMessage.IsSuccessStatusCode ? await responseMessage.ReadAsStringAsync() : null;
            return new Response<TResponse>(responseMessage.StatusCode, responseMessage.IsSuccessStatusCode, body);
        }

        public ValueTask DisposeAsync() => Client.DisposeAsync();
    }
}
