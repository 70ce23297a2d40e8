// Stand-in for an accessory (a network light), so that ControlCenter and its tests can switch and
// read a "light" without the device: an HTTP server on 127.0.0.1 that answers every endpoint of
// ControlCenter's Endpoints (accessory info, identify, lights, lights settings, battery, the
// Bluetooth remote's pairing, firmware prepare/data/execute) from state kept in memory, and prints
// each request it serves. A light strip keeps the scenes it is sent and answers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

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
                ["macAddress"] = "02:00:00:10:20:30",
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

            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "AccessoryStandIn" }.Start();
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
            string path = request.Url.AbsolutePath;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            lock (_lock)
            {
                _requests.Add(request.HttpMethod + " " + request.Url.PathAndQuery);
                string method = request.HttpMethod;
                string route = path.StartsWith("/obvoto/") ? path.Substring("/obvoto/".Length) : null;
                if (_failures.TryGetValue(method + " " + route, out var failures) && failures.Count > 0)
                {
                    Reply(context, failures.Dequeue(), null, "failed as asked");
                    return;
                }

                switch (method + " " + route)
                {
                    case "GET accessory-info": Reply(context, 200, AccessoryInfo, $"{body.Length} bytes"); return;
                    case "PUT accessory-info": Merge(AccessoryInfo, body); Reply(context, 200, null, Encoding.UTF8.GetString(body)); return;
                    case "POST identify": Reply(context, 200, null, "the light blinks"); return;
                    case "GET lights": Reply(context, 200, Lights, Lights.ToString(Newtonsoft.Json.Formatting.None)); return;
                    case "PUT lights": PutLights(body); Reply(context, 200, null, Encoding.UTF8.GetString(body)); return;
                    case "GET lights/settings": Reply(context, 200, LightsSettings, ""); return;
                    case "PUT lights/settings": Merge(LightsSettings, body); Reply(context, 200, null, Encoding.UTF8.GetString(body)); return;
                    case "GET battery-info": Reply(context, 200, BatteryInfo, BatteryInfo.ToString(Newtonsoft.Json.Formatting.None)); return;
                    case "PUT firmware-update/prepare":
                        FirmwareSize = (int?)JObject.Parse(Encoding.UTF8.GetString(body))["size"] ?? -1;
                        Firmware = new MemoryStream();
                        FirmwareExecuted = false;
                        Reply(context, FirmwareSize > 0 ? 200 : 400, null, $"size {FirmwareSize}");
                        return;
                    case "PUT firmware-update/data":
                        int offset = int.TryParse(request.QueryString["offset"], out int o) ? o : -1;
                        // A chunk sent again (same offset) replaces the one received before.
                        if (Firmware == null || offset < 0 || offset > Firmware.Length || offset + body.Length > FirmwareSize)
                        {
                            Reply(context, 400, null, $"offset {offset}, {body.Length} bytes out of order");
                            return;
                        }
                        Firmware.SetLength(offset);
                        Firmware.Write(body, 0, body.Length);
                        Reply(context, 200, null, $"offset {offset}, {body.Length} bytes");
                        return;
                    case "POST firmware-update/execute":
                        FirmwareExecuted = Firmware != null && Firmware.Length == FirmwareSize;
                        Reply(context, FirmwareExecuted ? 200 : 400, null, $"{Firmware?.Length ?? 0} of {FirmwareSize} bytes");
                        return;
                    default: Reply(context, 404, null, "unknown endpoint"); return;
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

        private void Reply(HttpListenerContext context, int status, JObject body, string note)
        {
            var request = context.Request;
            _print($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status}" + (string.IsNullOrEmpty(note) ? "" : "  " + note));
            context.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(body?.ToString(Newtonsoft.Json.Formatting.None) ?? "");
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
            if (_listener.IsListening)
            {
                _listener.Stop();
                _listener.Close();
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
                Console.WriteLine($"{args[1]} stand-in at http://127.0.0.1:{port}/obvoto/ (Enter ends it)");
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
