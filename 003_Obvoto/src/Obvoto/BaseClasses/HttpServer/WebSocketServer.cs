/*
 * Runs a JSON-RPC WebSocket server. StartAsync tries consecutive ports until a listener starts,
 * then a background loop accepts connections and wraps each socket in a WebSocketClient. Each
 * wrapper is kept in a dictionary keyed by its socket, and its request and disconnect events are
 * passed on to this class's events. Responses go to one client looked up by its socket, and
 * notifications go to every tracked client. StartAsync calls StopAsync first, so a restart
 * replaces the previous listener and clients.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using vtortola.WebSockets;
using vtortola.WebSockets.Rfc6455;

namespace Obvoto.BaseClasses.HttpServer
{
	public class WebSocketServer : IDisposable
	{
		public delegate void ConnectionDelegate(object client);

		public delegate void RequestDelegate(object client, WebSocketRequest request, string json);

		public event ConnectionDelegate OnClientConnected;

		public event ConnectionDelegate OnClientDisconnected;

		public event RequestDelegate OnClientRequestReceived;

		public static string JSONRPCVersion = "2.0";

		/// <summary>
		/// Keyed by the raw socket, which is also the object passed to consumers as client, so
		/// SendResponse and disconnect handling can find the wrapper from it.
		/// </summary>
		private readonly ConcurrentDictionary<WebSocket, WebSocketClient> clients = new ConcurrentDictionary<WebSocket, WebSocketClient>();

		private WebSocketListener server;

		private CancellationTokenSource cancellation;

		public void Dispose()
		{
			StopAsync();
		}

		/// <summary>
		/// Returns false without trying when numPorts is below 1. With startPort 8080 and numPorts
		/// 3, ports 8080, 8081 and 8082 are tried in order, stopping at the first that starts.
		/// </summary>
		public async Task<bool> StartAsync(int startPort, int numPorts = 1, bool limitToLocalPC = true)
		{
			await StopAsync().ConfigureAwait(continueOnCapturedContext: false);
			if (numPorts < 1)
			{
				return false;
			}
			bool result = false;
			for (int port = startPort; port < startPort + numPorts; port++)
			{
				WebSocketListenerOptions options = new WebSocketListenerOptions();
				if (limitToLocalPC)
				{
					// When limited to the local machine, a handshake is accepted only if its Host
					// header equals a fixed name, in addition to binding to loopback.
					options.HttpAuthenticationHandler = async (WebSocketHttpRequest request, WebSocketHttpResponse response) =>
					{
						await Task.Delay(TimeSpan.FromMilliseconds(1.0));
						return request != null && request.Headers != null && request.Headers.Contains("Host") && request.Headers["Host"] == "www.enigmalight.com";
					};
				}
				options.Standards.Add(new WebSocketFactoryRfc6455());
				server = new WebSocketListener(new IPEndPoint(limitToLocalPC ? IPAddress.Parse("127.0.0.1") : IPAddress.Any, port), options);
				try
				{
					await server.StartAsync();
				}
				catch (Exception ex)
				{
					server.Dispose();
					server = null;
					// Failures on earlier ports are skipped silently, and only the last port's
					// exception is reported, with rethrow set.
					if (port == startPort + numPorts - 1)
					{
						ExceptionHandler.Instance.HandleError(ex, "", rethrow: true);
					}
					continue;
				}
				Log.Instance.TraceLine(TraceLevel.Info, $"WebSocket server is listening on port {port}");
				result = true;
				// The token source must exist before the loop starts, because the loop exits once
				// it is null or cancelled.
				cancellation = new CancellationTokenSource();
				Task.Run(AcceptWebSocketClientsAsync);
				break;
			}
			return result;
		}

		public async Task StopAsync()
		{
			// Each client is removed and unsubscribed before disposal, so the disconnect handler
			// cannot dispose it a second time. An exception is logged and the remaining clients
			// are still processed.
			foreach (KeyValuePair<WebSocket, WebSocketClient> client in clients)
			{
				try
				{
					clients.TryRemove(client.Key, out _);
					client.Value.OnRequestReceived -= OnWebSocketRequestReceived;
					client.Value.OnDisconnected -= OnWebSocketDisconnected;
					await client.Value.DisposeAsync().ConfigureAwait(continueOnCapturedContext: false);
					this.OnClientDisconnected?.Invoke(client.Key);
				}
				catch (Exception ex)
				{
					ExceptionHandler.Instance.HandleWarning(ex, "", rethrow: false);
				}
			}
			clients.Clear();
			try
			{
				cancellation?.Cancel();
				if (server != null)
				{
					await server.StopAsync().ConfigureAwait(continueOnCapturedContext: false);
					server.Dispose();
					server = null;
				}
				if (cancellation != null)
				{
					cancellation.Dispose();
					cancellation = null;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.Instance.HandleWarning(ex, "", rethrow: false);
			}
		}

		private async Task AcceptWebSocketClientsAsync()
		{
			// Cancellation from StopAsync ends the pending accept, and its exception is swallowed.
			// Other errors are logged and the loop keeps accepting.
			while (cancellation != null && !cancellation.IsCancellationRequested)
			{
				try
				{
					WebSocket client = await server.AcceptWebSocketAsync(cancellation.Token);
					if (client != null)
					{
						// Handlers are attached and the client is recorded before Start, so early
						// requests already find it in the dictionary.
						WebSocketClient aClient = new WebSocketClient(client);
						aClient.OnRequestReceived += OnWebSocketRequestReceived;
						aClient.OnDisconnected += OnWebSocketDisconnected;
						clients.TryAdd(client, aClient);
						this.OnClientConnected?.Invoke(client);
						aClient.Start();
					}
					else
					{
						Log.Instance.TraceLine(TraceLevel.Warning, $"WebSocket returned invalid client");
					}
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					ExceptionHandler.Instance.HandleWarning(ex, "Failed to accept WebSocket client", rethrow: false);
				}
			}
		}

		public bool SendResponse(object client, WebSocketResponse response)
		{
			if (response == null || !response.IsValid)
			{
				return false;
			}
			// Also returns false when the client is not a connected socket or is not tracked by
			// this server.
			if (!(client is WebSocket webSocket) || !webSocket.IsConnected)
			{
				return false;
			}
			if (!clients.TryGetValue(webSocket, out var webSocketClient))
			{
				return false;
			}
			string text = Json.Serialize(response);
			webSocketClient.Send(text);
			return true;
		}

		public bool SendResponseError(object client, int code, string message, object id)
		{
			WebSocketResponseError response = new WebSocketResponseError();
			response.ID = id;
			response.Error.Code = code;
			response.Error.Message = message;
			return SendResponse(client, response);
		}

		public bool SendNotification(WebSocketNotification notification)
		{
			if (notification == null || !notification.IsValid)
			{
				return false;
			}
			// The notification is serialized once and sent to every tracked client with no
			// connection check.
			string text = Json.Serialize(notification);
			foreach (KeyValuePair<WebSocket, WebSocketClient> client in clients)
			{
				client.Value.Send(text);
			}
			return true;
		}

		private void OnWebSocketRequestReceived(object client, WebSocketRequest request, string json)
		{
			this.OnClientRequestReceived?.Invoke(client, request, json);
		}

		private async void OnWebSocketDisconnected(object client)
		{
			// TryRemove makes the cleanup run once, even if StopAsync already removed this client.
			if (client is WebSocket webSocket && clients.TryRemove(webSocket, out var webSocketClient))
			{
				webSocketClient.OnRequestReceived -= OnWebSocketRequestReceived;
				webSocketClient.OnDisconnected -= OnWebSocketDisconnected;
				await webSocketClient.DisposeAsync().ConfigureAwait(continueOnCapturedContext: false);
				this.OnClientDisconnected?.Invoke(client);
			}
		}
	}
}
