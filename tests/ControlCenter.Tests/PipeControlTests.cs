using System;
using System.IO;
using System.Linq;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using AccessoryStandIn;
using ControlCenter.Configuration;
using ControlCenter.Models;
using ControlCenter.ViewModels;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The main view model with an accessory on the stand-in and the pipe control started, counting
    /// the window requests it raises.
    /// </summary>
    public sealed class PipeControlFixture : IAsyncLifetime
    {
        public AccessoryStandInServer Accessory { get; private set; }
        public MainViewModel ViewModel { get; private set; }
        public WiFiAccessoryModel Device { get; private set; }
        /// <summary>
        /// Public fields rather than properties, so Interlocked.Increment can take them by ref; the
        /// handlers may run on another thread than the test.
        /// </summary>
        public int MaximizeCount;
        public int CloseCount;

        public async Task InitializeAsync()
        {
            AppTestSetup.InitializeApp();
            Accessory = AppTestSetup.StartAccessory();
            ViewModel = new MainViewModel();
            Device = await ViewModel.AddDeviceByIpAsync("127.0.0.1:" + Accessory.Port);
            ViewModel.MaximizeRequested += () => Interlocked.Increment(ref MaximizeCount);
            ViewModel.CloseRequested += () => Interlocked.Increment(ref CloseCount);
            // Started after the handlers are attached, so no request raised by a pipe command goes
            // uncounted.
            ViewModel.StartExternalController();
        }

        public async Task DisposeAsync()
        {
            // The view model stops before the accessory server goes away.
            await ViewModel.StopAsync();
            Accessory.Dispose();
        }
    }

    public class PipeControlTests : IClassFixture<PipeControlFixture>
    {
        private readonly PipeControlFixture fixture;

        public PipeControlTests(PipeControlFixture fixture)
        {
            this.fixture = fixture;
            // Fails at once if the fixture could not add the accessory.
            Assert.NotNull(fixture.Device);
        }

        /// <summary>
        /// Writes lines to the pipe as another program does.
        /// </summary>
        private static void WriteToPipe(params string[] lines)
        {
            // The pipe name is the controller's token constant, and this client only writes.
            using (var client = new NamedPipeClientStream(".", EGWA_External_Controller.EGWA_EXTERNAL_CONTROLLER_TOKEN, PipeDirection.Out))
            {
                // Waits up to 10 seconds for the server end and throws a TimeoutException
                // otherwise.
                client.Connect(10000);
                // Disposing the writer flushes the lines and closes the pipe, so the reader sees
                // the end of input.
                using (var writer = new StreamWriter(client))
                {
                    foreach (var line in lines)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }

        private void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms for up to 30 seconds; the condition is checked once more after the
            // loop, so a success at the last moment still passes.
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
            }
            if (!condition())
            {
                // The stand-in's own list, read once the wait is over: which request went last.
                var requests = fixture.Accessory.Requests.ToArray();
                // On a timeout the failure message lists at most the last five requests.
                Assert.True(false, "Last requests to the accessory: " + string.Join(" | ", requests.Skip(Math.Max(0, requests.Length - 5))));
            }
        }

        /// <summary>
        /// Reads the first light's on flag straight from the accessory server's state, where 1
        /// means on.
        /// </summary>
        private bool IsLightOn => (int)fixture.Accessory.Lights["lights"][0]["on"] == 1;

        [Fact]
        public async Task CommandThreeSwitchesTheLightsOffAndCloses()
        {
            Assert.True(await fixture.ViewModel.SetIsOnAsync(fixture.Device, true, Origin.UI));
            // Counts are compared as a delta because the fixture's counters carry over from test
            // to test.
            var closeCount = fixture.CloseCount;

            WriteToPipe("3");

            WaitFor(() => fixture.CloseCount == closeCount + 1);
            Assert.False(IsLightOn);
        }

        [Fact]
        public async Task LineOutsideOneToThreeDoesNothing()
        {
            Assert.True(await fixture.ViewModel.SetIsOnAsync(fixture.Device, true, Origin.UI));
            var closeCount = fixture.CloseCount;
            var maximizeCount = fixture.MaximizeCount;

            // "1" (maximize) last: once it arrived, the lines before it have been read.
            WriteToPipe("0", "4", "-3", "off", "1");

            WaitFor(() => fixture.MaximizeCount == maximizeCount + 1);
            // The close count is unchanged and the light is still on, so none of 0, 4, -3 or off
            // acted as command 3.
            Assert.Equal(closeCount, fixture.CloseCount);
            Assert.True(IsLightOn);
        }
    }
}
