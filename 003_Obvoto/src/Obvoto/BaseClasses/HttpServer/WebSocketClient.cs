using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using vtortola.WebSockets;

namespace Obvoto.BaseClasses.HttpServer
{
	/// <summary>
	/// One connected client of the WebSocketServer: reads its JSON-RPC requests and writes the
	/// server's messages to it one after the other. The events name the client by its WebSocket.
	/// </summary>
	public class WebSocketClient
	{
		/// <summary>JSON-RPC 2.0 error code for text that is no JSON request object.</summary>
		public const int ParseError = -32700;

		private readonly WebSocket webSocket;
		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
		private readonly object sendLock = new object();
		private Task sending = Task.CompletedTask;
		private Task reading = Task.CompletedTask;

		public event WebSocketServer.RequestDelegate OnRequestReceived;

		public event WebSocketServer.ConnectionDelegate OnDisconnected;

		public WebSocketClient(WebSocket webSocket)
		{
			this.webSocket = webSocket;
		}

		/// <summary>Starts reading requests; the handlers are attached before.</summary>
		public void Start()
		{
			reading = Task.Run(ReadAsync);
		}

		/// <summary>Queues the text for sending; texts go out in the order they were queued.</summary>
		public void Send(string text)
		{
			lock (sendLock)
			{
				sending = sending.ContinueWith(previous => WriteAsync(text), TaskScheduler.Default).Unwrap();
			}
		}

		private async Task WriteAsync(string text)
		{
			try
			{
				if (webSocket.IsConnected)
					await webSocket.WriteStringAsync(text, cancellation.Token).ConfigureAwait(false);
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				ExceptionHandler.Instance.HandleWarning(ex, "Failed to send to WebSocket client", rethrow: false);
			}
		}

		private async Task ReadAsync()
		{
			try
			{
				while (webSocket.IsConnected && !cancellation.IsCancellationRequested)
				{
					string json = await webSocket.ReadStringAsync(cancellation.Token).ConfigureAwait(false);
					if (json == null)
						break;
					OnMessage(json);
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Info, "WebSocket client closed: " + ex.Message);
			}
			OnDisconnected?.Invoke(webSocket);
		}

		/// <summary>
		/// Hands each request object on, valid or not, for the program to answer; text that is no
		/// JSON object is answered here with a JSON-RPC parse error.
		/// </summary>
		private void OnMessage(string json)
		{
			WebSocketRequest request = null;
			try
			{
				request = Json.Deserialize(json, typeof(WebSocketRequest)) as WebSocketRequest;
			}
			catch (Newtonsoft.Json.JsonException)
			{
			}

			if (request == null)
			{
				SendError(null, ParseError, "Parse error");
				return;
			}

			OnRequestReceived?.Invoke(webSocket, request, json);
		}

		private void SendError(object id, int code, string message)
		{
			var response = new WebSocketResponseError { ID = id };
			response.Error.Code = code;
			response.Error.Message = message;
			Send(Json.Serialize(response));
		}

		/// <summary>Lets the queued texts go out (for a second at most), stops reading, then closes the connection.</summary>
		public async Task DisposeAsync()
		{
			Task lastSend;
			lock (sendLock)
				lastSend = sending;
			await Task.WhenAny(lastSend, Task.Delay(TimeSpan.FromSeconds(1))).ConfigureAwait(false);
			cancellation.Cancel();
			try
			{
				if (webSocket.IsConnected)
					await webSocket.CloseAsync().ConfigureAwait(false);
				await reading.ConfigureAwait(false);
			}
			finally
			{
				webSocket.Dispose();
				cancellation.Dispose();
			}
		}
	}
}
