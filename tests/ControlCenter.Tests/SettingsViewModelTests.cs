/*
 * Drives DeviceSettingsViewModel against locally served accessories and checks what reaches the
 * accessory and what the view model shows afterwards. There are two setups. OpenSettingsAsync
 * starts an accessory through FirmwareUpdateTests.StartAccessoryAsync and opens the settings
 * without a main view model. AddByIpAsync goes through MainViewModel.AddDeviceByIpAsync, so the
 * accessory is also saved. Both setups store into the fields that Dispose reads. Each setting
 * change is awaited through the SettingsUpdate task, and effects that arrive later are polled with
 * AccessoryTests.WaitForAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AccessoryStandIn;
using ControlCenter.Configuration;
using ControlCenter.Models;
using ControlCenter.ViewModels;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The settings window's view model on an accessory of the accessory stand-in: what its
    /// controls show and what a change sends.
    /// </summary>
    public class SettingsViewModelTests : IDisposable
    {
        private AccessoryStandInServer _standIn;
        private WiFiAccessoryModel _model;
        private MainViewModel _main;

        public SettingsViewModelTests()
        {
            AppTestSetup.InitializeApp();
        }

        public void Dispose()
        {
            // Stops the main view model, then the model, then the server; the null checks skip
            // whatever the test did not make.
            _main?.StopAsync().Wait();
            _model?.UninitializeAsync().Wait();
            _standIn?.Dispose();
        }

        /// <summary>
        /// The view model as the settings window makes it and shows it.
        /// </summary>
        private async Task<DeviceSettingsViewModel> OpenSettingsAsync(string type)
        {
            (_standIn, _model) = await FirmwareUpdateTests.StartAccessoryAsync(type);
            return new DeviceSettingsViewModel(null, _model, false, DeviceSettingsTab.Settings) { IsUIInitialized = true };
        }

        /// <summary>
        /// A light strip added by IP address, as the add accessory window and the pairing add it.
        /// </summary>
        private async Task<SceneManager> AddLightStripByIpAsync()
            => (await AddByIpAsync("LightStrip")).Lights.SceneManager;

        /// <summary>
        /// An accessory added by IP address, as the add accessory window and the pairing add it (and save it).
        /// </summary>
        private async Task<WiFiAccessoryModel> AddByIpAsync(string type)
        {
            _standIn = AppTestSetup.StartAccessory(type);
            _main = new MainViewModel();
            // Keeps both the main view model and the added accessory, for the test and for
            // Dispose.
            return _model = await _main.AddDeviceByIpAsync("127.0.0.1:" + _standIn.Port);
        }

        [Fact]
        public async Task LightStripAddedByIpAddressHasItsScenesAtOnce()
        {
            var scenes = await AddLightStripByIpAsync();

            Assert.NotEmpty(scenes.Scenes);
            Assert.NotEmpty(scenes.Schemas);
            // A newly added strip must already list the default favourite colour.
            Assert.Contains(FavoriteColor.Default(), scenes.FavoriteColors);
        }

        [Fact]
        public async Task ChosenAndAddedScenesPlayOnTheAccessory()
        {
            var scenes = await AddLightStripByIpAsync();
            var viewModel = new DeviceSettingsViewModel(_main, _model, false, DeviceSettingsTab.Scenes) { IsUIInitialized = true };

            // Highlighting a scene plays it; the wait checks both the scene id on the accessory
            // and the manager's active scene.
            viewModel.HighlightedScene = scenes.Scenes[1];
            // The program makes a scene active once the accessory has answered.
            await AccessoryTests.WaitForAsync(() => (string)_standIn.Lights["lights"][0]["id"] == scenes.Scenes[1].Id && scenes.ActiveScene == scenes.Scenes[1]);
            // A new scene of a type already in the list.
            viewModel.SelectedSchema = scenes.Schemas.First(s => s.Id == scenes.Scenes[1].Id);
            var added = viewModel.HighlightedScene;
            // Choosing a schema adds a new scene with an id of its own and highlights it at once.
            Assert.NotEqual(scenes.Scenes[1].Id, added.Id);
            await AccessoryTests.WaitForAsync(() => (string)_standIn.Lights["lights"][0]["id"] == added.Id && scenes.ActiveScene != scenes.Scenes[1]);
            Assert.Same(added, scenes.ActiveScene);
        }

        [Fact]
        public async Task PowerOnBehaviourAndItsValuesReachTheAccessory()
        {
            var viewModel = await OpenSettingsAsync("KeyLight");
            // The initial values come from the accessory: the last-setting behaviour and 4000 K.
            Assert.Equal(DeviceSettingsPowerOnBehavior.LastSetting, viewModel.SelectedPowerOnBehavior.PowerOnBehavior);
            Assert.Equal(4000, viewModel.PowerOnTemperature);

            viewModel.SelectedPowerOnBehavior = viewModel.PowerOnBehaviors.Single(p => p.PowerOnBehavior == DeviceSettingsPowerOnBehavior.Defaults);
            // Each change is awaited before the next one is set, so they reach the accessory one
            // after another.
            Assert.True(await viewModel.SettingsUpdate);
            // Beyond the light's range (2900 K to 7000 K) the temperature is sent as its end.
            viewModel.PowerOnTemperature = 9000;
            Assert.True(await viewModel.SettingsUpdate);
            viewModel.PowerOnBrightness = 55.4;
            Assert.True(await viewModel.SettingsUpdate);

            // The Defaults behaviour arrives as 2.
            Assert.Equal(2, (int)_standIn.LightsSettings["powerOnBehavior"]);
            Assert.Equal(7000, (int)_standIn.LightsSettings["powerOnTemperature"]);
            // 55.4 arrives as 55.0, a whole percent.
            Assert.Equal(55.0, (double)_standIn.LightsSettings["powerOnBrightness"]);
            Assert.Equal(DeviceSettingsPowerOnBehavior.Defaults, viewModel.SelectedPowerOnBehavior.PowerOnBehavior);
            // The view model shows the 7000 that was sent, not the 9000 entered.
            Assert.Equal(7000, viewModel.PowerOnTemperature);
        }

        [Fact]
        public async Task BatterySettingsChangeOnlyTheirOwnPart()
        {
            var viewModel = await OpenSettingsAsync("KeyLightMini");

            viewModel.IsEnergySavingEnabled = true;
            Assert.True(await viewModel.SettingsUpdate);
            viewModel.EnergySavingBrightness = 30;
            Assert.True(await viewModel.SettingsUpdate);
            viewModel.IsStudioModeEnabled = true;
            Assert.True(await viewModel.SettingsUpdate);

            // Each of the three changes touched its own part of the battery settings, and all
            // three must be present together; studio mode shows up as bypass.
            var battery = _standIn.LightsSettings["battery"];
            Assert.True((bool)battery["bypass"]);
            Assert.True((bool)battery["energySaving"]["enable"]);
            // The test never sets 15, yet it must still be there after the other changes.
            Assert.Equal(15.0, (double)battery["energySaving"]["minimumBatteryLevel"]);
            Assert.Equal(30.0, (double)battery["energySaving"]["adjustBrightness"]["brightness"]);
            Assert.True(viewModel.IsEnergySavingEnabled);
            Assert.True(viewModel.IsStudioModeEnabled);
        }

        [Fact]
        public async Task RejectedChangeShowsTheAccessorysValueAgain()
        {
            var viewModel = await OpenSettingsAsync("KeyLight");
            var changed = new List<string>();
            viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            // Only the next PUT to lights/settings answers 500, so only the change below fails.
            _standIn.FailNext("PUT lights/settings", 500);

            viewModel.PowerOnTemperature = 5000;

            Assert.False(await viewModel.SettingsUpdate);
            Assert.Equal(4000, viewModel.PowerOnTemperature);
            // The rejected value goes back to 4000, and PropertyChanged is raised for it so the
            // control shows it again.
            Assert.Contains(nameof(viewModel.PowerOnTemperature), changed);
        }

        [Fact]
        public async Task NameGivenInTheInfoTabReachesTheAccessoryAndTheSavedSettings()
        {
            var viewModel = new DeviceSettingsViewModel(_main, await AddByIpAsync("KeyLight"), false, DeviceSettingsTab.Info) { IsUIInitialized = true };

            viewModel.DisplayName = "Desk";

            // The name reaches the accessory later, so the test polls until it has arrived.
            await AccessoryTests.WaitForAsync(() => (string)_standIn.AccessoryInfo["displayName"] == "Desk");
            Assert.Equal("Desk", viewModel.DisplayName);
            // A separately initialized SettingsContainer, so the name is checked as saved and not
            // from the running view model.
            var saved = new SettingsContainer();
            Assert.True(saved.Initialize());
            Assert.Equal("Desk", saved.Application_Accessories.Single(d => d.UniqueID == _model.UniqueID).UserDefinedName);
        }

        [Fact]
        public async Task IdentifyOfTheInfoTabReachesTheAccessory()
        {
            var viewModel = await OpenSettingsAsync("KeyLight");

            // Identify goes to the accessory as a POST to its identify endpoint, and the test
            // waits until the accessory has logged that request.
            viewModel.Device.Common.IdentifyCommand.Execute(null);

            await AccessoryTests.WaitForAsync(() => _standIn.Requests.Contains("POST /obvoto/identify"));
        }
    }
}
