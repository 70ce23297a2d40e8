// Stand-in for an accessory (a network light), so that ControlCenter and its tests can switch and
// read a "light" without the device: a server on 127.0.0.1 that answers every endpoint of
// ControlCenter's Endpoints (accessory info, identify, lights, lights settings, battery, the
// Bluetooth remote's pairing, firmware prepare/data/execute) from state kept in memory, and prints
// each request it serves. A light strip keeps the scenes it is sent and answers them.
// One port serves both transports: plain HTTP, and at /obvoto/ws the WebSocket connection, whose
// messages are "METHOD /obvoto/path body"; it answers a request with its method and path and the
// answer's body, and pushes the lights to the other connections when they change ("PUT
// /obvoto/lights {...}"). The port's connections are handed on to an HttpListener and to a
// WebSocketListener (Mono's HttpListener takes no WebSocket) on ports of their own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using vtortola.WebSockets;
using vtortola.WebSockets.Rfc6455;

namespace AccessoryStandIn
{
    public sealed class AccessoryStandInServer : IDisposable
    {
        /// <summary>
        /// The accessory types it can be: product name, board type, features, LED count.
        /// </summary>
        public static readonly Dictionary<string, (string ProductName, int BoardType, string[] Features, int LedCount)> Types =
            new Dictionary<string, (string, int, string[], int)>(StringComparer.OrdinalIgnoreCase)
            {
                ["KeyLight"] = ("Obvoto Key Light", 53, new[] { "lights" }, 0),
                ["KeyLightMini"] = ("Obvoto Key Light Mini", 53, new[] { "lights", "battery" }, 0),
                ["KeyLightAir"] = ("Obvoto Key Light Air", 200, new[] { "lights" }, 0),
                ["LightStrip"] = ("Obvoto Light Strip", 70, new[] { "lights" }, 60),
                ["EveLightStrip"] = ("Eve Light Strip", 54, new[] { "lights" }, 30),
            };

        /// <summary>
        /// The types that play scenes: their lights keep the scene values that they are sent.
        /// </summary>
        public static readonly HashSet<string> TypesWithScenes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "LightStrip" };

        private readonly bool _hasScenes;
        private readonly HttpListener _listener = new HttpListener();
        private readonly TcpListener _front;
        private readonly WebSocketListener _webSocketListener;
        private readonly int _httpPort = FreePort();
        private readonly int _webSocketPort = FreePort();
        private readonly List<TcpClient> _connections = new List<TcpClient>();
        private readonly List<WebSocket> _webSockets = new List<WebSocket>();
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private readonly object _lock = new object();
        private readonly Action<string> _print;

        public JObject AccessoryInfo { get; }
        public JObject Lights { get; }
        public JObject LightsSettings { get; }
        public JObject BatteryInfo { get; }

        /// <summary>
        /// Every request served, as "METHOD /path?query", in order: a copy, since the server thread
        /// goes on adding while a test reads it.
        /// </summary>
        public List<string> Requests
        {
            get { lock (_lock) return new List<string>(_requests); }
        }

        private readonly List<string> _requests = new List<string>();

        /// <summary>
        /// The firmware image received; FirmwareSize is the size announced by prepare.
        /// </summary>
        public MemoryStream Firmware { get; private set; }
        public int FirmwareSize { get; private set; } = -1;
        public bool FirmwareExecuted { get; private set; }

        public int Port { get; }

        private readonly Dictionary<string, Queue<int>> _failures = new Dictionary<string, Queue<int>>();

        /// <summary>
        /// The next request to the route ("PUT lights", "PUT firmware-update/data", ...) is answered
        /// with this error status instead of being served, as a busy or failing accessory does.
        /// </summary>
        public void FailNext(string route, int status)
        {
            lock (_lock)
            {
                if (!_failures.TryGetValue(route, out var statuses))
                {
                    _failures[route] = statuses = new Queue<int>();
                }
                statuses.Enqueue(status);
            }
        }

        public AccessoryStandInServer(int port, string type, Action<string> print = null)
        {
            if (!Types.TryGetValue(type, out var t))
            {
                throw new ArgumentException($"unknown accessory type '{type}'; one of {string.Join(", ", Types.Keys)}");
            }

            Port = port;
            _hasScenes = TypesWithScenes.Contains(type);
            _print = print ?? (_ => { });
            AccessoryInfo = new JObject
            {
                ["productName"] = t.ProductName,
                ["hardwareBoardType"] = t.BoardType,
                // A locally administered address of its own, from the port as the serial number is.
                ["macAddress"] = $"02:00:00:10:{port >> 8 & 0xFF:X2}:{port & 0xFF:X2}",
                ["firmwareBuildNumber"] = 230,
                ["firmwareVersion"] = "1.1.0",
                ["serialNumber"] = "SI" + port,
                ["features"] = new JArray(t.Features),
                ["displayName"] = "",
                ["ledCount"] = t.LedCount,
                ["wifi-info"] = new JObject { ["ssid"] = "StandIn", ["frequencyMHz"] = 2437, ["rssi"] = -50 },
                ["bt-info"] = new JObject { ["pairing"] = false, ["paired"] = false },
                ["power-info"] = new JObject { ["operationMode"] = 1, ["maximumBrightness"] = 100 },
            };
            Lights = new JObject
            {
                ["numberOfLights"] = 1,
                ["lights"] = new JArray(new JObject { ["on"] = 0, ["brightness"] = 50, ["temperature"] = 4000, ["hue"] = 0.0, ["saturation"] = 0.0 }),
            };
            LightsSettings = new JObject
            {
                ["powerOnBehavior"] = 1,
                ["powerOnBrightness"] = 20.0,
                ["powerOnTemperature"] = 4000,
                ["switchOnDurationMs"] = 100,
                ["switchOffDurationMs"] = 300,
                ["colorChangeDurationMs"] = 100,
            };
            BatteryInfo = new JObject { ["level"] = 80.0, ["powerSource"] = 0, ["currentBatteryVoltage"] = 3850 };
            if (t.Features.Contains("battery"))
            {
                LightsSettings["battery"] = new JObject { ["bypass"] = false, ["energySaving"] = new JObject { ["enable"] = false, ["minimumBatteryLevel"] = 15.0 } };
            }

            _listener.Prefixes.Add($"http://127.0.0.1:{_httpPort}/");
            _front = new TcpListener(IPAddress.Loopback, port);
            var options = new WebSocketListenerOptions();
            options.Standards.Add(new WebSocketFactoryRfc6455());
            _webSocketListener = new WebSocketListener(new IPEndPoint(IPAddress.Loopback, _webSocketPort), options);
        }

        /// <summary>
        /// The WebSocket connections open now.
        /// </summary>
        public int WebSocketCount
        {
            get { lock (_lock) return _webSockets.Count; }
        }

        public void Start()
        {
            _listener.Start();
            _webSocketListener.StartAsync().GetAwaiter().GetResult();
            _front.Start();
            new Thread(Serve) { IsBackground = true, Name = "AccessoryStandIn" }.Start();
            new Thread(Relay) { IsBackground = true, Name = "AccessoryStandIn port" }.Start();
            Task.Run(AcceptWebSocketsAsync);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Reads the head of each connection's first request and hands the connection on: a
        /// WebSocket upgrade to the WebSocket listener, anything else to the HTTP listener.
        /// </summary>
        private void Relay()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _front.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_lock) _connections.Add(client);
                Task.Run(async () =>
                {
                    using (client)
                    using (var backend = new TcpClient())
                    {
                        try
                        {
                            var stream = client.GetStream();
                            var head = new MemoryStream();
                            var buffer = new byte[8192];
                            int read;
                            while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n") && (read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                head.Write(buffer, 0, read);
                            }
                            bool isWebSocket = Regex.IsMatch(Encoding.ASCII.GetString(head.ToArray()), @"^Upgrade:\s*websocket", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            await backend.ConnectAsync(IPAddress.Loopback, isWebSocket ? _webSocketPort : _httpPort);
                            var backendStream = backend.GetStream();
                            await backendStream.WriteAsync(head.ToArray(), 0, (int)head.Length);
                            await Task.WhenAny(stream.CopyToAsync(backendStream), backendStream.CopyToAsync(stream));
                        }
                        catch (Exception)
                        {
                            // One side went away.
                        }
                    }
                    lock (_lock) _connections.Remove(client);
                });
            }
        }

        private async Task AcceptWebSocketsAsync()
        {
            while (_webSocketListener.IsStarted)
            {
                WebSocket webSocket;
                try
                {
                    webSocket = await _webSocketListener.AcceptWebSocketAsync(CancellationToken.None);
                }
                catch (Exception)
                {
                    return;
                }
                if (webSocket != null)
                {
                    _ = Task.Run(() => ServeWebSocketAsync(webSocket));
                }
            }
        }

        /// <summary>
        /// Serves the messages of one WebSocket connection until it closes.
        /// </summary>
        private async Task ServeWebSocketAsync(WebSocket webSocket)
        {
            lock (_lock) _webSockets.Add(webSocket);
            try
            {
                while (webSocket.IsConnected)
                {
                    byte[] message;
                    using (var stream = await webSocket.ReadMessageAsync(CancellationToken.None))
                    {
                        if (stream == null)
                        {
                            break;
                        }
                        using (var buffer = new MemoryStream())
                        {
                            await stream.CopyToAsync(buffer);
                            message = buffer.ToArray();
                        }
                    }

                    // "METHOD /obvoto/path body": the body starts after the second space.
                    int methodEnd = Array.IndexOf(message, (byte)' ');
                    int pathEnd = methodEnd < 0 ? -1 : Array.IndexOf(message, (byte)' ', methodEnd + 1);
                    int end = pathEnd < 0 ? message.Length : pathEnd;
                    string method = methodEnd < 0 ? "" : Encoding.UTF8.GetString(message, 0, methodEnd);
                    string pathAndQuery = methodEnd < 0 ? "" : Encoding.UTF8.GetString(message, methodEnd + 1, end - methodEnd - 1);
                    byte[] body = pathEnd < 0 ? new byte[0] : message.Skip(pathEnd + 1).ToArray();

                    var (status, answer, note) = Serve(method, pathAndQuery, body, webSocket);
                    _print($"{method} {pathAndQuery} (WebSocket) -> {status}" + (string.IsNullOrEmpty(note) ? "" : "  " + note));
                    if (status == 200)
                    {
                        await WriteAsync(webSocket, $"{method} {pathAndQuery} {answer}");
                    }
                }
            }
            catch (Exception e)
            {
                _print("WebSocket closed: " + e.Message);
            }
            lock (_lock) _webSockets.Remove(webSocket);
            webSocket.Dispose();
        }

        /// <summary>
        /// One message at a time: an answer and a push may go out together.
        /// </summary>
        private async Task WriteAsync(WebSocket webSocket, string message)
        {
            await _writeLock.WaitAsync();
            try
            {
                await webSocket.WriteStringAsync(message, CancellationToken.None);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>
        /// Sends the lights to every WebSocket connection but the one that changed them, as an accessory
        /// does when they change (a test calls it for a change made on the accessory itself).
        /// </summary>
        public void PushLights(WebSocket except = null)
        {
            List<WebSocket> webSockets;
            string message;
            lock (_lock)
            {
                webSockets = _webSockets.Where(w => w != except).ToList();
                message = "PUT /obvoto/lights " + Lights.ToString(Newtonsoft.Json.Formatting.None);
            }
            foreach (var webSocket in webSockets)
            {
                try
                {
                    WriteAsync(webSocket, message).Wait();
                }
                catch (Exception e)
                {
                    _print("push failed: " + e.GetBaseException().Message);
                }
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    _print($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} failed: {e.Message}");
                    try { context.Response.Abort(); } catch (Exception) { }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            var (status, answer, note) = Serve(request.HttpMethod, request.Url.PathAndQuery, body);
            Reply(context, status, answer, note);
        }

        /// <summary>
        /// Serves one request, whichever transport brought it (a WebSocket names its connection): its
        /// status, the answer's JSON and a note for the print. Lights that it changed are pushed to
        /// the other WebSocket connections.
        /// </summary>
        private (int Status, string Answer, string Note) Serve(string method, string pathAndQuery, byte[] body, WebSocket from = null)
        {
            var result = Answer(method, pathAndQuery, body);
            if (result.Status == 200 && method == "PUT" && pathAndQuery == "/obvoto/lights")
            {
                PushLights(from);
            }
            return result;
        }

        private (int Status, string Answer, string Note) Answer(string method, string pathAndQuery, byte[] body)
        {
            string path = pathAndQuery.Split('?')[0];
            lock (_lock)
            {
                _requests.Add(method + " " + pathAndQuery);
                string route = path.StartsWith("/obvoto/") ? path.Substring("/obvoto/".Length) : null;
                if (_failures.TryGetValue(method + " " + route, out var failures) && failures.Count > 0)
                {
                    return (failures.Dequeue(), null, "failed as asked");
                }

                switch (method + " " + route)
                {
                    case "GET accessory-info": return (200, AccessoryInfo.ToString(Newtonsoft.Json.Formatting.None), $"{body.Length} bytes");
                    case "PUT accessory-info": Merge(AccessoryInfo, body); return (200, null, Encoding.UTF8.GetString(body));
                    case "POST identify": return (200, null, "the light blinks");
                    case "GET lights": string lights = Lights.ToString(Newtonsoft.Json.Formatting.None); return (200, lights, lights);
                    case "PUT lights": PutLights(body); return (200, null, Encoding.UTF8.GetString(body));
                    case "GET lights/settings": return (200, LightsSettings.ToString(Newtonsoft.Json.Formatting.None), "");
                    case "PUT lights/settings": Merge(LightsSettings, body); return (200, null, Encoding.UTF8.GetString(body));
                    case "GET battery-info": string batteryInfo = BatteryInfo.ToString(Newtonsoft.Json.Formatting.None); return (200, batteryInfo, batteryInfo);
                    case "PUT firmware-update/prepare":
                        FirmwareSize = (int?)JObject.Parse(Encoding.UTF8.GetString(body))["size"] ?? -1;
                        Firmware = new MemoryStream();
                        FirmwareExecuted = false;
                        return (FirmwareSize > 0 ? 200 : 400, null, $"size {FirmwareSize}");
                    case "PUT firmware-update/data":
                        int offset = Regex.Match(pathAndQuery, @"[?&]offset=(\d+)") is { Success: true } match ? int.Parse(match.Groups[1].Value) : -1;
                        // A chunk sent again (same offset) replaces the one received before.
                        if (Firmware == null || offset < 0 || offset > Firmware.Length || offset + body.Length > FirmwareSize)
                        {
                            return (400, null, $"offset {offset}, {body.Length} bytes out of order");
                        }
                        Firmware.SetLength(offset);
                        Firmware.Write(body, 0, body.Length);
                        return (200, null, $"offset {offset}, {body.Length} bytes");
                    case "POST firmware-update/execute":
                        FirmwareExecuted = Firmware != null && Firmware.Length == FirmwareSize;
                        return (FirmwareExecuted ? 200 : 400, null, $"{Firmware?.Length ?? 0} of {FirmwareSize} bytes");
                    default: return (404, null, "unknown endpoint");
                }
            }
        }

        /// <summary>
        /// Takes the fields of the first light that are given. A type with scenes keeps a scene
        /// (lights with "scene" elements: one light for a colour scene, one for each LED for a pro
        /// scene) as it is sent, on top of the strip's on/brightness; a colour ends the scene, and
        /// on/brightness alone reach every light of it.
        /// </summary>
        private void PutLights(byte[] body)
        {
            var put = JObject.Parse(Encoding.UTF8.GetString(body));
            if (!(put["lights"] is JArray lights && lights.Count > 0 && lights[0] is JObject light))
            {
                return;
            }

            var current = (JObject)Lights["lights"][0];
            if (!_hasScenes)
            {
                current.Merge(light);
                return;
            }

            if (lights.OfType<JObject>().Any(l => l["scene"] != null))
            {
                Lights["numberOfLights"] = put["numberOfLights"] ?? lights.Count;
                Lights["lights"] = new JArray(lights.OfType<JObject>().Select(l =>
                {
                    var sceneLight = new JObject { ["on"] = current["on"], ["brightness"] = current["brightness"] };
                    sceneLight.Merge(l);
                    return sceneLight;
                }));
                return;
            }

            if (light["hue"] != null || light["saturation"] != null || light["temperature"] != null)
            {
                foreach (var name in new[] { "id", "name", "numberOfSceneElements", "scene" })
                {
                    current.Remove(name);
                }
                Lights["numberOfLights"] = 1;
                Lights["lights"] = new JArray(current);
            }
            foreach (var stored in Lights["lights"].OfType<JObject>())
            {
                stored.Merge(light);
            }
        }

        /// <summary>
        /// Takes the fields given; Bluetooth "pairing" starts (true) or ends (false) the pairing with
        /// the remote, which then counts as paired or unpaired.
        /// </summary>
        private static void Merge(JObject target, byte[] body)
        {
            var put = JObject.Parse(Encoding.UTF8.GetString(body));
            target.Merge(put, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            if (put["bt-info"]?["pairing"] is JToken pairing && pairing.Type == JTokenType.Boolean)
            {
                target["bt-info"]["paired"] = (bool)pairing;
            }
        }

        private void Reply(HttpListenerContext context, int status, string body, string note)
        {
            var request = context.Request;
            _print($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status}" + (string.IsNullOrEmpty(note) ? "" : "  " + note));
            context.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            if (bytes.Length > 0)
            {
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        public void Dispose()
        {
            _front.Stop();
            if (_listener.IsListening)
            {
                _listener.Stop();
                _listener.Close();
            }
            _webSocketListener.Dispose();
            lock (_lock)
            {
                _connections.ForEach(c => c.Close());
            }
        }

        /// <summary>
        /// AccessoryStandIn &lt;port&gt; &lt;type&gt;: serves until Enter; without input, until it is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port) || !Types.ContainsKey(args[1]))
            {
                Console.Error.WriteLine($"usage: AccessoryStandIn <port> <{string.Join("|", Types.Keys)}>");
                return 2;
            }

            using (var server = new AccessoryStandInServer(port, args[1], Console.WriteLine))
            {
                server.Start();
                Console.WriteLine($"{args[1]} stand-in at http://127.0.0.1:{port}/obvoto/ and ws://127.0.0.1:{port}/obvoto/ws (Enter ends it)");
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
