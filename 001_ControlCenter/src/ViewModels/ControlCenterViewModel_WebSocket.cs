/*
 * Serves a JSON-RPC API to outside programs. It starts and stops a WebSocketServer and queues each
 * incoming request on one task chain, so requests run strictly in the order they arrived. Each
 * request is dispatched by method name, either to builders that read the accessory models or to
 * ApplyConfigurationAsync, which writes through the view model's Set*Async methods. Replies carry
 * the request's ID; a bad version, an unknown method, a missing device or a thrown exception goes
 * back as an error response. Notices of added or removed accessories and of configuration changes
 * are sent only while a server exists.
 */
using ControlCenter.Configuration;
using ControlCenter.Models;
using Obvoto.BaseClasses;
using Obvoto.BaseClasses.HttpServer;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ControlCenter.ViewModels
{
    /// <summary>
    /// The JSON-RPC 2.0 API for other programs, over 003's WebSocketServer: the dispatcher of the
    /// requests, responses, notifications and errors in ControlCenterViewModel_WebSocket_Classes.cs.
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// The JSON-RPC method names.
        /// </summary>
        public static class WebSocketMethods
        {
            /// <summary>
            /// The first four names are matched against the "method" of incoming requests in the
            /// dispatcher; the last three are set as the Method of outgoing notifications.
            /// </summary>
            public const string GetApplicationInfo = "getApplicationInfo";
            public const string GetDevices = "getDevices";
            public const string GetDeviceConfiguration = "getDeviceConfiguration";
            public const string SetDeviceConfiguration = "setDeviceConfiguration";
            public const string DeviceAddedOrRemoved = "deviceAddedOrRemoved";
            public const string DeviceConfigurationChanged = "deviceConfigurationChanged";
            public const string DeviceConfigurationIsChanging = "deviceConfigurationIsChanging";
        }

        /// <summary>
        /// Null while no server runs; the dispatcher and the notifiers check it, so they do nothing
        /// before a start or after a stop.
        /// </summary>
        private WebSocketServer webSocketServer;

        public async Task<bool> StartWebSocketServerAsync(int port, bool limitToLocal)
        {
            // Stopping first means a restart with another port or limit never leaves two servers
            // or two handler subscriptions.
            await StopWebSocketServerAsync();
            webSocketServer = new WebSocketServer();
            webSocketServer.OnClientRequestReceived += OnWebSocketRequestReceived;
            try
            {
                // An exception from StartAsync is logged and turned into false, so callers only
                // ever see a bool.
                return await webSocketServer.StartAsync(port, 1, limitToLocal);
            }
            catch (Exception ex)
            {
                App.TraceLine(TraceLevel.Error, "WebSocket server did not start on port " + port + ": " + ex.Message);
                return false;
            }
        }

        public async Task StopWebSocketServerAsync()
        {
            if (webSocketServer != null)
            {
                // Unsubscribing before the stop keeps requests that arrive during shutdown from
                // being queued.
                webSocketServer.OnClientRequestReceived -= OnWebSocketRequestReceived;
                await webSocketServer.StopAsync();
                webSocketServer = null;
            }
        }

        private void TraceWebSocket(string message)
        {
            if (App.AppSettings.Application_WebSocketServerVerboseLogging)
            {
                // Only with the verbose setting on; the dispatcher logs every raw request through
                // here.
                App.TraceLine(TraceLevel.Verbose, "WebSocket: " + message);
            }
        }

        private void OnWebSocketRequestReceived(object client, WebSocketRequest request, string json)
        {
            // One after the other, in the order they came in: a set after a set must not overtake it.
            lock (webSocketRequestLock)
            {
                // ContinueWith runs the dispatch after the previous task ends, whether or not it
                // faulted. Unwrap makes the chain wait for the whole async dispatch, not just its
                // start; without it, the next request could begin at the first await.
                webSocketRequests = webSocketRequests.ContinueWith(_ => DispatchWebSocketRequestAsync(client, request, json)).Unwrap();
            }
        }

        private readonly object webSocketRequestLock = new object();
        /// <summary>
        /// Tail of the queue; it starts completed so the first request runs at once. The lock makes
        /// reading and replacing it one step, so two requests never chain onto the same tail.
        /// </summary>
        private Task webSocketRequests = Task.CompletedTask;

        private async Task DispatchWebSocketRequestAsync(object client, WebSocketRequest request, string json)
        {
            TraceWebSocket("<- " + json);
            // Read once so a stop during an await cannot null the server between uses; requests
            // still queued after a stop end here.
            var server = webSocketServer;
            if (server == null)
            {
                return;
            }

            try
            {
                // A failed version check answers with an error and skips the method entirely.
                if (!HasVersion(request, json))
                {
                    server.SendResponseError(client, (int)WebSocketServer_Error.NoVersion, "JSON-RPC version missing or not " + WebSocketServer.JSONRPCVersion, request.ID);
                    return;
                }

                WebSocketResponse response;
                // Each case either sets response or sends its own error and returns, which skips
                // the shared reply below.
                switch (request.Method)
                {
                    case WebSocketMethods.GetApplicationInfo:
                        response = CreateApplicationInfo();
                        break;

                    case WebSocketMethods.GetDevices:
                        response = new WebSocketResponse_GetDevices { Result = GetVisibleDevices().Select(CreateDeviceEntry).ToArray() };
                        break;

                    case WebSocketMethods.GetDeviceConfiguration:
                    {
                        // The JSON is parsed again into the typed request to read its params.
                        var getRequest = (WebSocketRequest_GetDeviceConfiguration)Json.Deserialize(json, typeof(WebSocketRequest_GetDeviceConfiguration));
                        var device = FindDevice(getRequest.Params?.DeviceID);
                        if (device == null)
                        {
                            // With no params the id is null, and string concatenation shows it as
                            // an empty name in the message.
                            SendDeviceNotFound(server, client, request.ID, getRequest.Params?.DeviceID);
                            return;
                        }
                        response = new WebSocketResponse_GetDeviceConfiguration { Result = CreateConfiguration(device) };
                        break;
                    }

                    case WebSocketMethods.SetDeviceConfiguration:
                    {
                        var setRequest = (WebSocketRequest_SetDeviceConfiguration)Json.Deserialize(json, typeof(WebSocketRequest_SetDeviceConfiguration));
                        var device = FindDevice(setRequest.Params?.DeviceID);
                        if (device == null)
                        {
                            SendDeviceNotFound(server, client, request.ID, setRequest.Params?.DeviceID);
                            return;
                        }
                        // Result true means applying returned without throwing; a throw goes to
                        // the catch and becomes an error response instead.
                        await ApplyConfigurationAsync(device, setRequest.Params);
                        response = new WebSocketResponse_SetDeviceConfiguration { Result = true };
                        break;
                    }

                    default:
                        server.SendResponseError(client, (int)WebSocketServer_Error.Unknown, "Unknown method '" + request.Method + "'", request.ID);
                        return;
                }

                // The request's ID is copied so the client can match the reply to its request.
                response.ID = request.ID;
                server.SendResponse(client, response);
            }
            catch (Exception ex)
            {
                // Exceptions, such as unparsable JSON from JObject.Parse or a failed cast of a
                // favourite scene, are logged and returned with their message under the Unknown
                // code.
                App.TraceLine(TraceLevel.Warning, "WebSocket request '" + request.Method + "' failed: " + ex.Message);
                server.SendResponseError(client, (int)WebSocketServer_Error.Unknown, ex.Message, request.ID);
            }
        }

        /// <summary>
        /// Json fills a missing "jsonrpc" with the class's default, so the text itself is asked too.
        /// </summary>
        private static bool HasVersion(WebSocketRequest request, string json)
        {
            // Example: a request without "jsonrpc" passes the first test on the filled default,
            // but the token lookup yields null, the cast gives null, and the check fails.
            return request.JSONRPC == WebSocketServer.JSONRPCVersion
                && (string)Newtonsoft.Json.Linq.JObject.Parse(json)["jsonrpc"] == WebSocketServer.JSONRPCVersion;
        }

        private static void SendDeviceNotFound(WebSocketServer server, object client, object id, string deviceId)
        {
            server.SendResponseError(client, (int)WebSocketServer_Error.DeviceNotFound, "Device '" + deviceId + "' not found", id);
        }

        private WiFiAccessoryModel[] GetVisibleDevices()
        {
            // The list is copied under its lock so it cannot change during enumeration; hidden
            // accessories are never reported.
            lock (ConnectedDevices) return ConnectedDevices.Where(d => !d.IsHidden).ToArray();
        }

        private static WebSocketResponse_GetApplicationInfo CreateApplicationInfo()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var response = new WebSocketResponse_GetApplicationInfo();
            response.Result.Build = version.Revision;
            response.Result.Version = version.Major + "." + version.Minor + "." + version.Build;
            return response;
        }

        private static WebSocketResponse_GetDevices._Result CreateDeviceEntry(WiFiAccessoryModel device)
        {
            // A null name, firmware build or firmware version becomes "" or 0, so these fields are
            // never null in the reply.
            var info = device.Common.AccessoryInfo;
            return new WebSocketResponse_GetDevices._Result
            {
                DeviceID = device.UniqueID,
                Name = device.DisplayName ?? "",
                Type = device.DeviceInfo.DeviceType,
                FirmwareBuild = info.FirmwareBuildNumber ?? 0,
                FirmwareVersion = info.FirmwareVersion ?? "",
            };
        }

        private static WebSocketResponse_GetDeviceConfiguration._Result CreateConfiguration(WiFiAccessoryModel device)
        {
            // Sections are filled only for what the accessory has: battery with the battery
            // feature and support, lights with the lights feature, and brightness, temperature and
            // colour only where the firmware supports them.
            var result = new WebSocketResponse_GetDeviceConfiguration._Result { DeviceID = device.UniqueID };
            if (device.HasBattery)
            {
                // BypassMode comes from the lights settings, not the battery module; it is false
                // when the settings or their battery part are missing.
                result.Battery = new WebSocketResponse_GetDeviceConfiguration._Result._Battery
                {
                    Level = device.Battery.BatteryLevel,
                    ConnectedToPowerSupply = device.Battery.IsConnectedToPowerSupply,
                    BypassMode = device.Lights.Settings?.Battery?.Bypass == true,
                };
            }

            if (device.HasLights)
            {
                var lights = device.Lights;
                result.Lights.On = lights.IsOn;
                if (lights.HasBrightness)
                {
                    result.Lights.Brightness = lights.Brightness;
                    result.Lights.BrightnessMin = lights.BrightnessMin;
                    result.Lights.BrightnessMax = lights.BrightnessMax;
                }
                if (lights.HasTemperature)
                {
                    result.Lights.Temperature = lights.Temperature;
                    result.Lights.TemperatureMin = lights.TemperatureMin;
                    result.Lights.TemperatureMax = lights.TemperatureMax;
                }
                if (lights.HasColors)
                {
                    result.Lights.Hue = lights.Hue;
                    // Rounded to the nearest integer with Math.Round's default to-even rule: 42.6
                    // gives 43, 42.5 gives 42.
                    result.Lights.Saturation = (int)Math.Round(lights.Saturation);
                }

                // Reading SceneManager creates and loads it on first use, so this request can be
                // the one that loads the scenes.
                var sceneManager = lights.SceneManager;
                if (sceneManager != null)
                {
                    result.Lights.SceneId = sceneManager.ActiveScene?.Id;
                    result.FavoriteColors = sceneManager.FavoriteColors.Select(c => new WebSocketResponse_GetDeviceConfiguration._Result._FavoriteColor
                    {
                        Hue = c.Hue,
                        Saturation = c.Saturation,
                        Brightness = c.Brightness,
                    }).ToArray();
                    // FavoriteScenes may be null, leaving the field null; every favourite scene
                    // must be a LightStripSceneModel or the cast throws.
                    result.FavoriteScenes = sceneManager.FavoriteScenes?.Cast<LightStripSceneModel>().Select(scene => new WebSocketResponse_GetDeviceConfiguration._Result._FavoriteScene
                    {
                        Id = scene.Id,
                        Name = scene.Name,
                        SceneElements = scene.Colors.Select(c => new WebSocketResponse_GetDeviceConfiguration._Result._FavoriteScene._SceneElement
                        {
                            Hue = c.Hue,
                            Saturation = c.Saturation,
                            Brightness = c.Brightness,
                        }).ToArray(),
                    }).ToArray();
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the given fields, leaving out the ones the request does not name. With
        /// isAccessoryLinkEnabled (or, when not given, with linked controls) the change also goes
        /// to the other accessories.
        /// </summary>
        private async Task ApplyConfigurationAsync(WiFiAccessoryModel device, WebSocketRequest_SetDeviceConfiguration._Params parameters)
        {
            // No lights section, or an accessory without lights, changes nothing, yet the reply is
            // still true.
            var lights = parameters.Lights;
            if (lights == null || !device.HasLights)
            {
                return;
            }

            var linked = parameters.IsAccessoryLinkEnabled;
            // Steps run in a fixed order (on, brightness, temperature, colour, then scene), each
            // awaited, so they reach the accessory one after the other.
            if (lights.On.HasValue)
                await SetIsOnAsync(device, lights.On.Value, Origin.WebSocket, linked);
            if (lights.Brightness.HasValue)
                await SetBrightnessAsync(device, lights.Brightness.Value, Origin.WebSocket, linked);
            if (lights.Temperature.HasValue)
                await SetTemperatureAsync(device, lights.Temperature.Value, Origin.WebSocket, linked);
            // One of hue or saturation may be given alone; the other keeps its current value.
            // Example: Hue 120 alone with a current saturation of 80 sends (120, 80).
            if (lights.Hue.HasValue || lights.Saturation.HasValue)
                await SetHueSaturationAsync(device, lights.Hue ?? device.Lights.Hue, lights.Saturation ?? device.Lights.Saturation, linked);

            var sceneManager = device.Lights.SceneManager;
            if (lights.SceneId != null && sceneManager != null)
            {
                // Searched under the manager's collection lock; an unknown scene id is ignored
                // without an error.
                var scene = sceneManager.WithCollectionLock(m => m.Scenes.FirstOrDefault(s => s.Id == lights.SceneId));
                if (scene != null)
                {
                    // The nullable link flag maps true to IsLinked, false to IsNotLinked and null
                    // to None.
                    await sceneManager.SetActiveSceneAsync(scene, true, SceneOptions.FromWebSocket | SceneOptions.ForScene | (linked == true ? SceneOptions.IsLinked : linked == false ? SceneOptions.IsNotLinked : SceneOptions.None));
                }
            }
        }

        private void NotifyDeviceAddedOrRemoved(WiFiAccessoryModel device)
        {
            // The device entry is reused, so the notice has exactly the fields of a getDevices
            // entry; it is the same for an addition and a removal.
            var entry = CreateDeviceEntry(device);
            var notification = new WebSocketNotification_DeviceAddedOrRemoved { Method = WebSocketMethods.DeviceAddedOrRemoved };
            notification.Params.DeviceID = entry.DeviceID;
            notification.Params.Name = entry.Name;
            notification.Params.Type = entry.Type;
            notification.Params.FirmwareBuild = entry.FirmwareBuild;
            notification.Params.FirmwareVersion = entry.FirmwareVersion;
            webSocketServer?.SendNotification(notification);
        }

        private void NotifyDeviceConfigurationIsChanging(WiFiAccessoryModel device, string sceneId)
        {
            var notification = new WebSocketNotification_DeviceConfigurationIsChanging { Method = WebSocketMethods.DeviceConfigurationIsChanging };
            notification.Params.DeviceID = device.UniqueID;
            // With no server, the ?. below sends nothing.
            notification.Params.Lights.SceneId = sceneId;
            webSocketServer?.SendNotification(notification);
        }

        /// <summary>
        /// Matches the signature of the lights' DevicePropertyChanged event; Parent leads back to
        /// the accessory.
        /// </summary>
        private void OnDeviceLightsChanged(WiFiAccessoryRequests requests) => NotifyDeviceConfigurationChanged(requests.Parent);

        /// <summary>
        /// Tells the websocket clients the accessory's configuration; the notice has the fields of
        /// the configuration read.
        /// </summary>
        private void NotifyDeviceConfigurationChanged(WiFiAccessoryModel device)
        {
            // The early return avoids building the configuration, and loading a scene manager,
            // when no server runs.
            if (webSocketServer == null)
            {
                return;
            }

            var notification = new WebSocketNotification_DeviceConfigurationChanged { Method = WebSocketMethods.DeviceConfigurationChanged };
            // Serialising the configuration and deserialising it into the notice's params copies
            // the fields by their JSON names, so the two classes need not share a type; fields the
            // params lack are dropped.
            notification.Params = (WebSocketNotification_DeviceConfigurationChanged._Params)Json.Deserialize(Json.Serialize(CreateConfiguration(device)), typeof(WebSocketNotification_DeviceConfigurationChanged._Params));
            webSocketServer.SendNotification(notification);
        }
    }
}
