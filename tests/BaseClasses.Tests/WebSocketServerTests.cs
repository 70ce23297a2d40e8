/*
 * Runs a WebSocketServer on a free loopback port for each test and talks to it with
 * ClientWebSocket as a JSON-RPC client. The constructor installs a handler that answers with the
 * method name and params, then starts the server; Dispose stops it. AskAsync sends one text
 * message and puts one reply back together from its frames.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obvoto.BaseClasses.HttpServer;
using System.Net.WebSockets;
using System.Text;
using Xunit;

namespace BaseClasses.Tests
{
	public class WebSocketServerTests : IDisposable
	{
		[DataContract]
		private class EchoResponse : WebSocketResponse
		{
			[DataMember(Name = "result")]
			public string Result { get; set; }
		}

		private readonly WebSocketServer server = new WebSocketServer();
		private readonly int port;
		/// <summary>
		/// One 20-second token bounds every connect, send and receive, so a silent server fails the
		/// test instead of hanging it.
		/// </summary>
		private readonly CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));

		public WebSocketServerTests()
		{
			// Listening on port 0 lets the system pick a free port; the listener is stopped again
			// so the server can bind that number.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			// The program's request handler: answers each method with its name.
			server.OnClientRequestReceived += (client, request, json) =>
				server.SendResponse(client, new EchoResponse { ID = request.ID, Result = request.Method + ":" + JObject.Parse(json)["params"] });
			Assert.True(server.StartAsync(port, 1, false).Result);
		}

		public void Dispose()
		{
			server.StopAsync().Wait();
			timeout.Dispose();
		}

		private async Task<ClientWebSocket> ConnectAsync()
		{
			var socket = new ClientWebSocket();
			await socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/"), timeout.Token);
			return socket;
		}

		private async Task<JObject> AskAsync(ClientWebSocket socket, string text)
		{
			await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, timeout.Token);
			var buffer = new byte[4096];
			int count = 0;
			WebSocketReceiveResult result;
			do
			{
				// Each receive writes after the bytes already read, so a reply split over several
				// frames ends up in one piece; one reply can hold at most 4096 bytes.
				result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), timeout.Token);
				count += result.Count;
			}
			while (!result.EndOfMessage);
			return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
		}

		[Fact]
		public async Task Request_GetsResponse_TextThatIsNoRequestGetsParseError()
		{
			using (ClientWebSocket socket = await ConnectAsync())
			{
				JObject response = await AskAsync(socket, "{\"jsonrpc\":\"2.0\",\"method\":\"getLights\",\"params\":7,\"id\":1}");
				Assert.Equal("2.0", (string)response["jsonrpc"]);
				Assert.Equal(1, (int)response["id"]);
				Assert.Equal("getLights:7", (string)response["result"]);

				JObject parseError = await AskAsync(socket, "{not json");
				Assert.Equal(-32700, (int)parseError["error"]["code"]);
				// -32700 is the JSON-RPC parse error code; text that could not be parsed has no
				// id, so the reply's id is null.
				Assert.Equal(JTokenType.Null, parseError["id"].Type);

				JObject notAnObject = await AskAsync(socket, "[1,2]");
				Assert.Equal(-32700, (int)notAnObject["error"]["code"]);

				// a client that closes is let go
				var disconnected = new TaskCompletionSource<object>();
				// The handler is added before the close so the event cannot be missed; WhenAny
				// with a 5-second delay turns a missing event into a failed assertion.
				server.OnClientDisconnected += client => disconnected.TrySetResult(client);
				await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", timeout.Token);
				Assert.Same(disconnected.Task, await Task.WhenAny(disconnected.Task, Task.Delay(5000)));
			}
		}
	}
}
