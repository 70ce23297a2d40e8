/*
 * Exercises WiFiAccessoryModel and its parts against a local accessory server started by
 * AppTestSetup.StartStandIn on 127.0.0.1. Each test starts one server and builds a model for it by
 * IP address and port. It then asserts on the model's state and on the requests the server
 * recorded, each as method plus path, to check what was sent and in what order. All tests depend
 * on StartProgramSettings having set up App.AppSettings once for the process, because the model
 * reads its polling interval and notification options from there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AccessoryStandIn;
using ControlCenter.Configuration;
using ControlCenter.Helper;
using ControlCenter.Helper.Communication;
using ControlCenter.Helper.Discovery;
using ControlCenter.Models;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The accessory model against the accessory stand-in on 127.0.0.1: each test starts one
    /// stand-in and adds it as the program does, by IP address and port.
    /// </summary>
    public class AccessoryTests : IDisposable
    {
        /// <summary>
        /// Kept in fields so Dispose can uninitialize the model and then stop the server, even
        /// after an assertion failed.
        /// </summary>
        private AccessoryStandInServer _standIn;
        private WiFiAccessoryModel _model;

        public AccessoryTests()
        {
            StartProgramSettings();
        }

        /// <summary>
        /// What the program's start does before accessories come: the WPF host's "pack" URI scheme
        /// (the modules' icons), the settings (here in a temporary folder), a short polling interval.
        /// </summary>
        internal static void StartProgramSettings()
        {
            // Locks on the App type so test classes built on different threads set up the settings
            // once; the null check inside the lock makes every later call return at once.
            lock (typeof(App))
            {
                if (App.AppSettings.Settings != null)
                {
                    return;
                }

                RegisterPackScheme();
                // Set before Initialize, so the settings file is read and written in a fresh
                // temporary folder for this run.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "ControlCenter.Tests." + Guid.NewGuid().ToString("N")));
                Assert.True(App.AppSettings.Initialize());
                // A 100 ms polling interval keeps waits for polled values short, and the polling
                // tests below use it as the full interval.
                App.AppSettings.Application_DevicePollingMs = 100;
                App.AppSettings.Application_DisableWindowsNotifications = true;
            }
        }

        /// <summary>
        /// The "pack" URI scheme that WPF registers; once for all test classes, which run in parallel.
        /// </summary>
        internal static void RegisterPackScheme()
        {
            lock (typeof(UriParser))
            {
                // UriParser.Register throws when the scheme is already registered, so the check
                // and the register run under one lock.
                if (!UriParser.IsKnownScheme("pack"))
                {
                    UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
                }
            }
        }

        private async Task<WiFiAccessoryModel> AddAccessoryAsync(string type, string uniqueId = null)
        {
            // Without a uniqueId the model gets the add-by-IP placeholder ID and name and is left
            // uninitialized, so the test can watch InitializeAsync replace them; with one, it is
            // initialized here and must succeed.
            _standIn = AppTestSetup.StartStandIn(type);
            int port = _standIn.Port;
            _model = new WiFiAccessoryModel(new DeviceInfo
            {
                UniqueID = uniqueId ?? Globals.AddIpPlaceholderDeviceID,
                Name = Globals.AddIpPlaceholderDeviceName,
                IpAddress = $"127.0.0.1:{port}",
            }, false);
            if (uniqueId != null)
            {
                Assert.True(await _model.InitializeAsync());
            }
            return _model;
        }

        /// <summary>
        /// Checks every 50 ms for up to 20 s, then asserts the condition once more, so a timeout
        /// fails the test instead of returning quietly.
        /// </summary>
        internal static async Task WaitForAsync(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < end)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Waits until the count has stayed the same for 300 ms (at most 20 s) and returns it: on a
        /// busy machine a request sent before polling paused can be served some time later.
        /// </summary>
        private static async Task<int> WaitUntilStillAsync(Func<int> count)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            int last = count();
            var still = Stopwatch.StartNew();
            // After 20 s the latest count is returned even if it never settled.
            while (still.ElapsedMilliseconds < 300 && DateTime.UtcNow < end)
            {
                await Task.Delay(50);
                // Each change restarts the 300 ms window: counts of 12, 12 and then 13 after 100
                // ms start the window again at 13, and 13 is returned once it has held for a full
                // 300 ms.
                if (count() != last)
                {
                    last = count();
                    still.Restart();
                }
            }
            return last;
        }

        public void Dispose()
        {
            // Waits for UninitializeAsync to finish before the server is disposed; either field is
            // null when a test built nothing or failed early.
            _model?.UninitializeAsync().Wait();
            _standIn?.Dispose();
        }

        [Fact]
        public async Task AccessoryAddedByIp_InitializesAndTakesItsOwnNameAndId()
        {
            var model = await AddAccessoryAsync("KeyLight");
            WiFiAccessoryModel initialized = null;
            // Subscribed before InitializeAsync so the event raised during it is caught.
            model.AddIpDeviceInitialized += m => initialized = m;

            Assert.True(await model.InitializeAsync());

            Assert.Same(model, initialized);
            Assert.True(model.IsInitialized);
            Assert.Equal("Obvoto Key Light", model.Common.AccessoryInfo.ProductName);
            Assert.Equal(WiFiAccessoryType.KeyLight, model.AccessoryType);
            Assert.StartsWith("Obvoto Key Light ", model.DisplayName);
            // The ID is the device name plus an address whose last two octets are the server's
            // port, high byte first: port 5000 (0x1388) gives 02:00:00:10:13:88.
            Assert.Equal(model.DeviceName + $" (02:00:00:10:{_standIn.Port >> 8:X2}:{_standIn.Port & 0xFF:X2})", model.UniqueID);
            Assert.True(model.HasLights && model.Lights.IsInitialized);
            Assert.False(model.HasBattery);
            Assert.True(model.HasWiFiSignalInfo);
            // Distinct().Take(3) checks only the order in which each request first appeared, so
            // the polls repeated after initialization don't matter.
            Assert.Equal(new[] { "GET /obvoto/accessory-info", "GET /obvoto/lights", "GET /obvoto/lights/settings" }, _standIn.Requests.Distinct().Take(3));
        }

        [Fact]
        public async Task Lights_SetValuesReachTheAccessory_AndItsOwnChangesArrive()
        {
            var lights = (await AddAccessoryAsync("KeyLight", "Desk Light (02:00:00:10:20:30)")).Lights;
            // The first entry of the server's lights array is the JSON object this test reads and
            // writes directly.
            var light = _standIn.Lights["lights"][0];

            // Each setter awaits its request, so when it returns the server's object already holds
            // the value.
            Assert.True(await lights.SetIsOnAsync(true));
            Assert.True(await lights.SetBrightnessAsync(70));
            Assert.True(await lights.SetTemperatureAsync(9000));

            Assert.Equal(1, (int)light["on"]);
            Assert.Equal(70, (int)light["brightness"]);
            // Above the range the temperature is sent as the maximum.
            Assert.Equal(lights.TemperatureMax, (int)light["temperature"]);
            Assert.True(lights.IsOn);
            Assert.Equal(70, lights.Brightness);
            Assert.Equal(lights.TemperatureMax, lights.Temperature);

            bool changedOnDevice = false;
            lights.DevicePropertyChanged += _ => changedOnDevice = true;
            // A failed poll does not end the polling.
            _standIn.FailNext("GET lights", 500);
            light["brightness"] = 30;
            // The program takes the new value, then tells of it.
            await WaitForAsync(() => lights.Brightness == 30 && changedOnDevice);
            Assert.True(changedOnDevice);
        }

        [Fact]
        public async Task Polling_PausesWhileTheAccessoryIsHidden()
        {
            var model = await AddAccessoryAsync("KeyLight", "Desk Light (02:00:00:10:20:30)");

            model.IsHidden = true;
            // After the count settles, 500 ms with no new request, five intervals of 100 ms, shows
            // that polling stopped.
            int served = await WaitUntilStillAsync(() => _standIn.Requests.Count);
            await Task.Delay(500);
            Assert.Equal(served, _standIn.Requests.Count);

            model.IsHidden = false;
            await WaitForAsync(() => _standIn.Requests.Count > served);
        }

        [Fact]
        public async Task Polling_FollowsTheFrequencyAtOnce()
        {
            // A PollingNotificationManager built on a fresh CommunicationConfig with no accessory,
            // so only the timing is tested.
            var config = new CommunicationConfig();
            using (var polling = new PollingNotificationManager(config, "test"))
            {
                int polls = 0;
                // The callback only counts calls, and returns a completed task so each poll ends
                // at once.
                polling.Register(() => { polls++; return Task.CompletedTask; });
                await WaitForAsync(() => polls >= 2);

                // In the background the interval is fifteen times the full one (100 ms here).
                config.Frequency = Frequency.Background;
                // Fifteen times 100 ms gives 1500 ms between background polls, longer than the 300
                // ms settle plus the 600 ms watched, so no poll should fall inside that time.
                int backgroundPolls = await WaitUntilStillAsync(() => polls);
                await Task.Delay(600);
                Assert.Equal(backgroundPolls, polls);

                config.Frequency = Frequency.Full;
                await WaitForAsync(() => polls > backgroundPolls);
            }
        }

        [Fact]
        public async Task UserDefinedName_GoesToTheAccessoryOnlyFromTheUserAndFromFirmwareThatKeepsIt()
        {
            var model = await AddAccessoryAsync("KeyLight", "Desk Light (02:00:00:10:20:30)");

            // The call with true sends nothing: the single PUT counted at the end of the test is
            // the one that carries "Desk".
            model.SetUserDefinedName("From the accessory", true);
            model.SetUserDefinedName("Desk", false);
            await WaitForAsync(() => (string)_standIn.AccessoryInfo["displayName"] == "Desk");
            Assert.Equal("Desk", model.DisplayName);

            // Key Lights keep a name from firmware build 200 on.
            _standIn.AccessoryInfo["firmwareBuildNumber"] = 199;
            await WaitForAsync(() => model.Common.AccessoryInfo.FirmwareBuildNumber == 199);
            model.SetUserDefinedName("Shelf", false);
            // Gives a PUT that must not happen 200 ms to arrive before the requests are counted.
            await Task.Delay(200);
            Assert.Equal("Shelf", model.DisplayName);
            Assert.Equal(1, _standIn.Requests.Count(r => r == "PUT /obvoto/accessory-info"));
        }

        [Fact]
        public async Task FailedRequests_ReportFailure_AndChangeNothing()
        {
            var model = await AddAccessoryAsync("KeyLight", "Desk Light (02:00:00:10:20:30)");

            // The refused PUT returns false and leaves Brightness at 50, its value before the
            // call.
            _standIn.FailNext("PUT lights", 503);
            Assert.False(await model.Lights.SetBrightnessAsync(80));
            Assert.Equal(50, model.Lights.Brightness);

            // With the server disposed, requests cannot connect: both calls return false and IsOn
            // stays false.
            _standIn.Dispose();
            Assert.False(await model.Common.Identify());
            Assert.False(await model.Lights.SetIsOnAsync(true));
            Assert.False(model.Lights.IsOn);
        }

        [Fact]
        public async Task Battery_IsReadAndFollowed_AndALowLevelNotifiesOncePerDischarge()
        {
            var model = await AddAccessoryAsync("KeyLightMini", "Mini (02:00:00:10:20:30)");
            var battery = model.Battery;

            Assert.True(model.HasBattery && battery.IsInitialized);
            Assert.Equal(80, battery.BatteryLevel);
            Assert.False(battery.IsConnectedToPowerSupply);
            _standIn.BatteryInfo["powerSource"] = 1;
            await WaitForAsync(() => battery.IsConnectedToPowerSupply);

            // A battery info without level counts as 0.
            Assert.True(battery.UpdateBatteryInfo(new WiFiAccessoryBatteryInfo { PowerSource = WiFiAccessoryPowerSource.PowerAdapter }));
            Assert.Equal(0, battery.BatteryLevel);

            // The properties are set by hand to test the low-battery rule. At level 10 and
            // unplugged the first notice is sent and a repeat is not. Plugging in arms the notice
            // again, and unplugging sends one more.
            var notifications = NotificationManager.Instance;
            battery.IsConnectedToPowerSupply = false;
            battery.BatteryLevel = 10;
            Assert.True(notifications.SendLowBatteryNotifcation(model));
            Assert.False(notifications.SendLowBatteryNotifcation(model));
            battery.IsConnectedToPowerSupply = true;
            Assert.False(notifications.SendLowBatteryNotifcation(model));
            battery.IsConnectedToPowerSupply = false;
            Assert.True(notifications.SendLowBatteryNotifcation(model));
        }

        /// <summary>
        /// A type that speaks WebSocket: requests, the accessory's own changes and the firmware (in
        /// larger chunks) go over its one connection, and nothing is polled.
        /// </summary>
        [Fact]
        public async Task WebSocketAccessory_SendsOverOneConnection_AndIsPushedItsChanges()
        {
            _standIn = AppTestSetup.StartStandIn("KeyLightAir");
            int port = _standIn.Port;
            _model = new WiFiAccessoryModel(new DeviceInfo { UniqueID = "Air (02:00:00:10:20:30)", Name = "Air", IpAddress = $"127.0.0.1:{port}", DeviceType = (int)WiFiAccessoryType.KeyLightAir }, true);
            Assert.Equal(CommunicationType.WebSocket, _model.ConnectionType);
            Assert.True(await _model.InitializeAsync());
            Assert.Equal(1, _standIn.WebSocketCount);
            Assert.True(await _model.Lights.SetBrightnessAsync(70));
            Assert.Equal(70, (int)_standIn.Lights["lights"][0]["brightness"]);

            // Counts the requests before the pushed change; after the model shows 30, another 300
            // ms with no new request shows the value came by push and not by a poll.
            int requests = _standIn.Requests.Count;
            _standIn.Lights["lights"][0]["brightness"] = 30;
            _standIn.PushLights();
            await WaitForAsync(() => _model.Lights.Brightness == 30);
            await Task.Delay(300);
            Assert.Equal(requests, _standIn.Requests.Count);

            // The 10128-byte image goes in 8192-byte chunks here, at offsets 0 and 8192; the fixed
            // seed gives known content that the server's copy is compared with byte for byte.
            var image = new byte[128 + 10000];
            new Random(2).NextBytes(image);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            Assert.True(await _model.Common.PutFirmwareUpdate(path));
            Assert.Equal(new[]
            {
                "PUT /obvoto/firmware-update/prepare",
                "PUT /obvoto/firmware-update/data?offset=0",
                "PUT /obvoto/firmware-update/data?offset=8192",
                "POST /obvoto/firmware-update/execute",
            }, _standIn.Requests.Where(r => r.Contains("firmware-update")));
            Assert.Equal(image, _standIn.Firmware.ToArray());
            File.Delete(path);
        }

        [Fact]
        public async Task FirmwareUpload_SendsPrepareChunksAndExecuteInOrder_RetryingARefusedChunk()
        {
            var model = await AddAccessoryAsync("KeyLight", "Desk Light (02:00:00:10:20:30)");
            // Over HTTP the 10128-byte image goes in 4096-byte chunks at offsets 0, 4096 and 8192,
            // and the last chunk carries 1936 bytes.
            var image = new byte[128 + 10000];
            new Random(1).NextBytes(image);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            bool? finished = null;
            model.FirmwareUpdateFinished += (m, success) => finished = success;
            // The first data PUT is refused with 408 and the same offset is sent again, which is
            // why offset 0 appears twice below.
            _standIn.FailNext("PUT firmware-update/data", 408);

            Assert.True(await model.Common.PutFirmwareUpdate(path));

            Assert.Equal(new[]
            {
                "PUT /obvoto/firmware-update/prepare",
                "PUT /obvoto/firmware-update/data?offset=0",
                "PUT /obvoto/firmware-update/data?offset=0",
                "PUT /obvoto/firmware-update/data?offset=4096",
                "PUT /obvoto/firmware-update/data?offset=8192",
                "POST /obvoto/firmware-update/execute",
            }, _standIn.Requests.Where(r => r.Contains("firmware-update")));
            Assert.Equal(image, _standIn.Firmware.ToArray());
            Assert.True(_standIn.FirmwareExecuted);
            Assert.True(finished);
            Assert.True(model.FirmwareUpdateIsSuccessfullyFinished);
            Assert.False(model.FirmwareUpdateActive);
            Assert.Equal(100, model.FirmwareUpdateProgressPercent);

            // Execute refused: the upload fails.
            _standIn.FailNext("POST firmware-update/execute", 500);
            // FirmwareUpdateFinished is raised again, now with false, so finished changes from
            // true to false.
            Assert.False(await model.Common.PutFirmwareUpdate(path));
            Assert.False(finished);
            File.Delete(path);
        }

        [Fact]
        public async Task FirmwareUpload_RetriesAChunkRefusedTwice()
        {
            var model = await AddAccessoryAsync("KeyLight", "Desk Light (02:00:00:10:20:31)");
            var image = new byte[128 + 10000];
            new Random(2).NextBytes(image);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            // Two 408s in a row must not end the upload: the third try at offset 0 is accepted.
            _standIn.FailNext("PUT firmware-update/data", 408);
            _standIn.FailNext("PUT firmware-update/data", 408);

            Assert.True(await model.Common.PutFirmwareUpdate(path));

            Assert.Equal(3, _standIn.Requests.Count(r => r == "PUT /obvoto/firmware-update/data?offset=0"));
            Assert.Equal(image, _standIn.Firmware.ToArray());
            Assert.True(_standIn.FirmwareExecuted);
            File.Delete(path);
        }

        [Fact]
        public async Task AccessoryWithoutSignalReading_InitializesWithoutTheWiFiIndicator()
        {
            // Replaces the server's wifi-info with one that has an SSID and a frequency but no
            // signal reading, so HasWiFiSignalInfo must come out false.
            _standIn = AppTestSetup.StartStandIn("KeyLight", s => s.AccessoryInfo["wifi-info"] = new Newtonsoft.Json.Linq.JObject { ["ssid"] = "StandIn", ["frequencyMHz"] = 2437 });
            _model = new WiFiAccessoryModel(new DeviceInfo { UniqueID = "No Rssi (02:00:00:10:20:32)", Name = "KeyLight", IpAddress = $"127.0.0.1:{_standIn.Port}" }, false);

            Assert.True(await _model.InitializeAsync());

            Assert.False(_model.HasWiFiSignalInfo);
        }

        [Fact]
        public void Settings_SaveAndLoadRoundTrip_AndAFailedSaveRestoresTheBackup()
        {
            var settings = App.AppSettings;
            var accessory = new DeviceInfo { UniqueID = "Round Trip (02:00:00:00:00:01)", Name = "Round Trip", UserDefinedName = "Desk", IpAddress = "127.0.0.1:9" };
            // The accessory goes into the shared App settings and is taken out again at the end,
            // so it is not carried into later saves.
            lock (settings.Application_Accessories)
            {
                settings.Application_Accessories.Add(accessory);
            }
            // The backup sits beside the settings file with the .bak extension; after a successful
            // save none may be left.
            string backup = Path.ChangeExtension(settings.SettingsFile, ".bak");

            Assert.True(settings.SaveSettings());
            Assert.False(File.Exists(backup));
            // A fresh SettingsContainer reads the same file, so the user-defined name must survive
            // both the write and the read.
            var loaded = new SettingsContainer();
            Assert.True(loaded.Initialize());
            Assert.Equal("Desk", loaded.Application_Accessories.Single(d => d.UniqueID == accessory.UniqueID).UserDefinedName);

            // A name that XML cannot hold makes the write fail: the file saved before comes back.
            string saved = File.ReadAllText(settings.SettingsFile);
            accessory.Name = "Round\u0001Trip";
            Assert.False(settings.SaveSettings());
            Assert.Equal(saved, File.ReadAllText(settings.SettingsFile));
            Assert.False(File.Exists(backup));

            lock (settings.Application_Accessories)
            {
                settings.Application_Accessories.Remove(accessory);
            }
        }
    }
}
