using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AccessoryStandIn;
using ControlCenter.Configuration;
using ControlCenter.Models;
using ControlCenter.ViewModels;
using Obvoto.BaseClasses.FirmwareUpdate.Models;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The firmware update of an accessory on the accessory stand-in, run by
    /// FirmwareUpdateViewModel_CC through 003's update cycle as the update dialog starts it.
    /// </summary>
    public class FirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// Both are set by the test and released in Dispose. A test that fails before setting them
        /// leaves them null.
        /// </summary>
        private AccessoryStandInServer _standIn;
        private WiFiAccessoryModel _model;

        public FirmwareUpdateTests()
        {
            AppTestSetup.InitializeApp();
        }

        public void Dispose()
        {
            _model?.UninitializeAsync().Wait();
            _standIn?.Dispose();
        }

        internal static async Task<(AccessoryStandInServer, WiFiAccessoryModel)> StartAccessoryAsync(string type, Action<AccessoryStandInServer> prepare = null)
        {
            var standIn = AppTestSetup.StartStandIn(type, prepare);
            int port = standIn.Port;
            var model = new WiFiAccessoryModel(new DeviceInfo { UniqueID = $"{type}-{port}", Name = type, IpAddress = $"127.0.0.1:{port}" }, false);
            Assert.True(await model.InitializeAsync());
            return (standIn, model);
        }

        /// <summary>
        /// A firmware image of version 1.2.0 (build 240), newer than the stand-in's 1.1.0 (230),
        /// where the program looks for the image of the accessory's type.
        /// </summary>
        private static byte[] WriteFirmwareImage(string fileName, int size)
        {
            // The Random is seeded with the size, so one size always gives the same bytes. The
            // first 128 bytes are cleared and then set as a header.
            var image = new byte[size];
            new Random(size).NextBytes(image);
            Array.Clear(image, 0, 128);
            image[0] = 0xCE;
            image[2] = 0x01;
            Encoding.ASCII.GetBytes("Main Firmware").CopyTo(image, 4);
            image[46] = 1;
            image[48] = 2;
            image[52] = 240;

            // The firmware folder sits next to the running executable and is created if missing. A
            // second write of the same file name overwrites the first.
            var folder = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), Globals.FirmwareFolderName);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, fileName), image);
            return image;
        }

        /// <summary>
        /// Starts the update as the dialog does (Init) and follows its states to the end. When the
        /// cycle waits for the accessory's reboot, the accessory restarts: it is read anew.
        /// </summary>
        private static async Task<List<FirmwareUpdateState>> RunUpdateAsync(FirmwareUpdateViewModel_CC update, WiFiAccessoryModel model)
        {
            var states = new List<FirmwareUpdateState>();
            // Every change of FirmwareUpdateState is recorded under a lock, because the handler
            // can run on another thread than the polling loop.
            update.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(update.FirmwareUpdateState))
                {
                    lock (states) states.Add(update.FirmwareUpdateState);
                    if (update.FirmwareUpdateState == FirmwareUpdateState.Rebooting)
                    {
                        // On Rebooting the model is uninitialized and initialized again on another
                        // thread, so the update can see the accessory come back.
                        Task.Run(async () =>
                        {
                            await model.UninitializeAsync();
                            await model.InitializeAsync();
                        });
                    }
                }
            };
            update.Init();
            // Polls every 100 ms, up to 300 times, for at most 30 seconds. It stops early on
            // Success or Error. After a timeout the caller's state assertion fails.
            for (int i = 0; i < 300 && update.FirmwareUpdateState != FirmwareUpdateState.Success && update.FirmwareUpdateState != FirmwareUpdateState.Error; i++)
            {
                await Task.Delay(100);
            }
            lock (states) return states.ToList();
        }

        [Fact]
        public async Task UpdateSendsPrepareDataAndExecuteAndEndsInSuccess()
        {
            (_standIn, _model) = await StartAccessoryAsync("KeyLight");
            var image = WriteFirmwareImage("KeyLight.bin", 10000);

            // As the settings window starts it: the command opens the dialog with the update's view model.
            var settings = new DeviceSettingsViewModel(null, _model, false, DeviceSettingsTab.Info) { IsUIInitialized = true };
            var opened = false;
            settings.OpenFirmwareUpdateWindow += () => opened = true;
            settings.FirmwareUpdateCommand.Execute(FirmwareInstallBehavior.InstallAutomatically);
            Assert.True(opened);
            var update = settings.FirmwareUpdateViewModel;
            var states = await RunUpdateAsync(update, _model);

            Assert.Equal(FirmwareUpdateState.Success, update.FirmwareUpdateState);
            // Distinct drops repeated states, such as several TransferringFirmwareImage updates,
            // so the order of the distinct phases is what gets checked.
            Assert.Equal(new[] { FirmwareUpdateState.TransferringFirmwareImage, FirmwareUpdateState.DataTransferFinished, FirmwareUpdateState.ApplyingFirmwareUpdate, FirmwareUpdateState.SuccessfullyFinished, FirmwareUpdateState.Rebooting, FirmwareUpdateState.Success },
                states.Distinct().ToArray());
            Assert.Equal(image.Length, _standIn.FirmwareSize);
            Assert.Equal(image, _standIn.Firmware.ToArray());
            Assert.True(_standIn.FirmwareExecuted);
            // Requests are snapshotted with ToArray before filtering. The first firmware request
            // must be prepare and the last must be execute.
            var firmwareRequests = _standIn.Requests.ToArray().Where(r => r.Contains("firmware-update")).ToList();
            Assert.Contains("prepare", firmwareRequests.First());
            Assert.Contains("execute", firmwareRequests.Last());
            Assert.Equal(3, firmwareRequests.Count(r => r.Contains("data")));
        }

        [Fact]
        public async Task UpdateIsRefusedOnLowBatteryBeforeAnythingIsSent()
        {
            (_standIn, _model) = await StartAccessoryAsync("KeyLightMini", s => s.BatteryInfo["level"] = 19.5);
            WriteFirmwareImage("KeyLight.bin", 1000);

            var update = new FirmwareUpdateViewModel_CC(_model, FirmwareInstallBehavior.InstallAutomatically);
            await RunUpdateAsync(update, _model);

            Assert.Equal(FirmwareUpdateState.Error, update.FirmwareUpdateState);
            Assert.Contains("20%", update.CustomErrorMessage);
            Assert.DoesNotContain(_standIn.Requests.ToArray(), r => r.Contains("firmware-update"));
        }

        [Fact]
        public async Task UpdateEndsInErrorWhenTheAccessoryRejectsIt()
        {
            (_standIn, _model) = await StartAccessoryAsync("KeyLight");
            WriteFirmwareImage("KeyLight.bin", 1000);
            _standIn.FailNext("PUT firmware-update/prepare", 500);

            var update = new FirmwareUpdateViewModel_CC(_model, FirmwareInstallBehavior.InstallAutomatically);
            await RunUpdateAsync(update, _model);

            Assert.Equal(FirmwareUpdateState.Error, update.FirmwareUpdateState);
            Assert.False(_standIn.FirmwareExecuted);
            Assert.DoesNotContain(_standIn.Requests.ToArray(), r => r.Contains("execute"));
        }
    }
}
