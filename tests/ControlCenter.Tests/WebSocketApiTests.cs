/*
 * The fixture starts two accessory servers, builds a MainViewModel with both added by IP address,
 * and starts the websocket API on a free port. IClassFixture shares this one setup with every test
 * in the class. Each test opens its own ClientWebSocket and sends JSON-RPC 2.0 text through
 * CallAsync, which returns the reply whose id matches. The tests then check the reply, or the
 * light state stored on the accessory server. The lights are shared across tests, so a test that
 * changes them sets every value it later checks.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AccessoryStandIn;
using ControlCenter.Models;
using ControlCenter.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The main view model with an accessory on the stand-in, added by IP address, and its
    /// websocket API started on a free port.
    /// </summary>
    public sealed class WebSocketApiFixture : IAsyncLifetime
    {
        /// <summary>
        /// This is the accessory behind Device, and the one the single-device tests check.
        /// </summary>
        public AccessoryStandInServer Accessory { get; private set; }
        /// <summary>
        /// This accessory exists only to show that linked changes reach more than one device.
        /// </summary>
        public AccessoryStandInServer SecondAccessory { get; private set; }
        public MainViewModel ViewModel { get; private set; }
        public WiFiAccessoryModel Device { get; private set; }
        public int Port { get; private set; }

        public async Task InitializeAsync()
        {
            AppTestSetup.InitializeApp();
            Accessory = AppTestSetup.StartAccessory();
            ViewModel = new MainViewModel();
            // The first accessory's model is kept, because tests address the API with its
            // UniqueID.
            Device = await ViewModel.AddDeviceByIpAsync("127.0.0.1:" + Accessory.Port);
            SecondAccessory = AppTestSetup.StartAccessory();
            // The second model is only checked for being added.
            Assert.NotNull(await ViewModel.AddDeviceByIpAsync("127.0.0.1:" + SecondAccessory.Port));
            // The port is chosen before the server starts, and the tests connect to it.
            Port = AppTestSetup.FreePort();
            Assert.True(await ViewModel.StartWebSocketServerAsync(Port, false));
        }

        public async Task DisposeAsync()
        {
            // The view model stops before the accessories are disposed.
            await ViewModel.StopAsync();
            Accessory.Dispose();
            SecondAccessory.Dispose();
        }
    }

    public class WebSocketApiTests : IClassFixture<WebSocketApiFixture>, IDisposable
    {
        private readonly WebSocketApiFixture fixture;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own connection.
        /// </summary>
        private readonly ClientWebSocket socket = new ClientWebSocket();
        /// <summary>
        /// One 20-second limit covers the connect in the constructor and every send and receive in
        /// the test.
        /// </summary>
        private readonly CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));

        public WebSocketApiTests(WebSocketApiFixture fixture)
        {
            this.fixture = fixture;
            Assert.NotNull(fixture.Device);
            // A constructor cannot await, so the connect is waited on.
            socket.ConnectAsync(new Uri("ws://127.0.0.1:" + fixture.Port + "/"), timeout.Token).Wait();
        }

        public void Dispose()
        {
            socket.Dispose();
            timeout.Dispose();
        }

        /// <summary>
        /// Sends one request and returns the answer with its id; notifications in between are skipped.
        /// </summary>
        private async Task<JObject> CallAsync(string request)
        {
            // The id is kept as a token, so numeric ids and string ids both compare by DeepEquals.
            var id = JObject.Parse(request)["id"];
            await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(request)), WebSocketMessageType.Text, true, timeout.Token);
            var buffer = new byte[65536];
            while (true)
            {
                var text = new StringBuilder();
                WebSocketReceiveResult result;
                do
                {
                    // A message can span several frames, and chunks are appended until
                    // EndOfMessage.
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token);
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                } while (!result.EndOfMessage);

                var message = JObject.Parse(text.ToString());
                // Messages with a "method" are notifications pushed by the server and are skipped.
                // The loop ends only on the matching reply or when the timeout cancels.
                if (message["method"] == null && JToken.DeepEquals(message["id"], id))
                {
                    return message;
                }
            }
        }

        [Fact]
        public async Task ApplicationInfoNamesTheProgramAndItsVersion()
        {
            var answer = await CallAsync("{\"jsonrpc\":\"2.0\",\"method\":\"getApplicationInfo\",\"id\":1}");

            var version = typeof(App).Assembly.GetName().Version;
            Assert.Equal("2.0", (string)answer["jsonrpc"]);
            Assert.Equal("eccw", (string)answer["result"]["appID"]);
            // The version string has three parts and leaves out the revision.
            Assert.Equal(version.Major + "." + version.Minor + "." + version.Build, (string)answer["result"]["version"]);
        }

        [Fact]
        public async Task DeviceListHoldsTheAccessory()
        {
            var answer = await CallAsync("{\"jsonrpc\":\"2.0\",\"method\":\"getDevices\",\"id\":\"list\"}");

            // The list holds both accessories, so the one entry with the first device's id is
            // picked.
            var device = Assert.Single(((JArray)answer["result"]).Where(d => (string)d["deviceID"] == fixture.Device.UniqueID));
            Assert.Equal(fixture.Device.DisplayName, (string)device["name"]);
            Assert.Equal((string)fixture.Accessory.AccessoryInfo["firmwareVersion"], (string)device["firmwareVersion"]);
            // The accessory's firmwareBuildNumber is returned as firmwareVersionBuild.
            Assert.Equal((int)fixture.Accessory.AccessoryInfo["firmwareBuildNumber"], (int)device["firmwareVersionBuild"]);
        }

        [Fact]
        public async Task DeviceConfigurationReadsTheLight()
        {
            var answer = await CallAsync("{\"jsonrpc\":\"2.0\",\"method\":\"getDeviceConfiguration\",\"params\":{\"deviceID\":\"" + fixture.Device.UniqueID + "\"},\"id\":3}");

            var light = fixture.Accessory.Lights["lights"][0];
            var lights = answer["result"]["lights"];
            Assert.Equal(fixture.Device.UniqueID, (string)answer["result"]["deviceID"]);
            // The accessory stores on as 1 or 0, while the API returns a bool.
            Assert.Equal((int)light["on"] == 1, (bool)lights["on"]);
            Assert.Equal((int)light["brightness"], (int)lights["brightness"]);
            // The minimum temperature is compared with the model, not with the accessory.
            Assert.Equal(fixture.Device.Lights.TemperatureMin, (int)lights["temperatureMin"]);
        }

        [Fact]
        public async Task SetSwitchesTheLightAndChangesBrightness()
        {
            // Both fields are set first to other values, so the second call changes each of them
            // whatever earlier tests left.
            await CallAsync("{\"jsonrpc\":\"2.0\",\"method\":\"setDeviceConfiguration\",\"params\":{\"deviceID\":\"" + fixture.Device.UniqueID + "\",\"lights\":{\"on\":true,\"brightness\":64}},\"id\":4}");
            var answer = await CallAsync("{\"jsonrpc\":\"2.0\",\"method\":\"setDeviceConfiguration\",\"params\":{\"deviceID\":\"" + fixture.Device.UniqueID + "\",\"lights\":{\"on\":false,\"brightness\":40}},\"id\":5}");

            Assert.Null(answer["error"]);
            // The accessory's stored state shows that the change reached the device.
            var light = fixture.Accessory.Lights["lights"][0];
            Assert.Equal(0, (int)light["on"]);
            Assert.Equal(40, (int)light["brightness"]);

            // Reading back through the API shows that the model also holds the new values.
            var read = await CallAsync("{\"jsonrpc\":\"2.0\",\"method\":\"getDeviceConfiguration\",\"params\":{\"deviceID\":\"" + fixture.Device.UniqueID + "\"},\"id\":6}");
            Assert.False((bool)read["result"]["lights"]["on"]);
            Assert.Equal(40, (int)read["result"]["lights"]["brightness"]);
        }

        [Fact]
        public async Task LinkedSetGoesToEveryAccessory()
        {
            // LINKED and BRIGHTNESS are placeholders that are replaced before each call.
            var request = "{\"jsonrpc\":\"2.0\",\"method\":\"setDeviceConfiguration\",\"params\":{\"deviceID\":\"" + fixture.Device.UniqueID + "\",\"isAccessoryLinkEnabled\":LINKED,\"lights\":{\"brightness\":BRIGHTNESS}},\"id\":9}";

            await CallAsync(request.Replace("LINKED", "false").Replace("BRIGHTNESS", "20"));
            Assert.Equal(20, (int)fixture.Accessory.Lights["lights"][0]["brightness"]);
            // Without linking, the second accessory keeps the brightness it had. This assumes it
            // was not 20.
            Assert.NotEqual(20, (int)fixture.SecondAccessory.Lights["lights"][0]["brightness"]);

            await CallAsync(request.Replace("LINKED", "true").Replace("BRIGHTNESS", "70"));
            Assert.Equal(70, (int)fixture.Accessory.Lights["lights"][0]["brightness"]);
            Assert.Equal(70, (int)fixture.SecondAccessory.Lights["lights"][0]["brightness"]);
        }

        [Fact]
        public async Task UnknownDeviceIsAnError()
        {
            // The id matches no added device.
            var answer = await CallAsync("{\"jsonrpc\":\"2.0\",\"method\":\"setDeviceConfiguration\",\"params\":{\"deviceID\":\"no such device\",\"lights\":{\"on\":true}},\"id\":7}");

            // WebSocketServer_Error.DeviceNotFound
            Assert.Equal(-31097, (int)answer["error"]["code"]);
        }

        [Fact]
        public async Task RequestWithoutVersionIsAnError()
        {
            // The "jsonrpc" member is missing.
            var answer = await CallAsync("{\"method\":\"getDevices\",\"id\":8}");

            // WebSocketServer_Error.NoVersion
            Assert.Equal(-31098, (int)answer["error"]["code"]);
        }
    }
}
