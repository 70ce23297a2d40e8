using System;
using System.Threading.Tasks;
using ControlCenter.Configuration;
using ControlCenter.Helper.Communication;
using ControlCenter.Models.Dto;

namespace ControlCenter.Models
{
    /// <summary>
    /// The lights of an accessory: on/off, brightness (percent), colour temperature (kelvin), hue
    /// and saturation, the lights settings, and the scene values that the scene manager sends. It
    /// reads them at initialisation and then follows the accessory's notifications; while a value
    /// is being set, notifications are not applied, since the accessory may still answer with the
    /// old state.
    /// </summary>
    public class WiFiAccessoryRequestsLights : WiFiAccessoryRequests
    {
        private RegistrationToken _lightsEventToken;

        public WiFiAccessoryRequestsLights(WiFiAccessoryModel parent) : base(parent)
        {
        }

        #region properties

        public bool IsSettingValue { get; private set; }

        private bool isOn;
        public bool IsOn { get => isOn; private set => SetProperty(ref isOn, value); }

        private int brightness;
        public int Brightness { get => brightness; private set => SetProperty(ref brightness, value); }

        private int temperature;
        public int Temperature { get => temperature; private set => SetProperty(ref temperature, value); }

        private double hue;
        public double Hue { get => hue; private set => SetProperty(ref hue, value); }

        private double saturation;
        public double Saturation { get => saturation; private set => SetProperty(ref saturation, value); }

        public int BrightnessMin => 3;
        public int BrightnessMax => MaximumBrightness ?? 100;
        public int TemperatureMin => 2900;
        public int TemperatureMax => 7000;

        /// <summary>
        /// The brightness cap of the accessory's power source in percent; null when it has none.
        /// </summary>
        public int? MaximumBrightness => Parent.Common.AccessoryInfo.PowerInfo?.MaximumBrightness;

        public OperationMode OperationMode => new OperationMode(BrightnessMax);

        private WiFiAccessoryLightsSettings settings = new WiFiAccessoryLightsSettings();
        public WiFiAccessoryLightsSettings Settings { get => settings; private set => SetProperty(ref settings, value); }

        public bool HasBrightness => Parent.IsSupported<HasBrightnessAttribute>();
        public bool HasTemperature => Parent.IsSupported<HasTemperatureAttribute>();
        public bool HasColors => Parent.IsSupported<HasColorsAttribute>();
        public bool HasProScenes => Parent.IsSupported<HasProScenesAttribute>();
        public bool HasNonProScenes => Parent.IsSupported<HasNonProScenesAttribute>();
        public bool HasScenes => HasProScenes || HasNonProScenes;

        private readonly object sceneManagerLock = new object();
        private SceneManager sceneManager;

        /// <summary>
        /// The scenes and favourite colours of an accessory with scenes or colours (null for
        /// others): made and read from the settings and scene files on first use.
        /// </summary>
        public SceneManager SceneManager
        {
            get
            {
                lock (sceneManagerLock)
                {
                    if (sceneManager == null && (HasScenes || HasColors))
                    {
                        var manager = new SceneManager(this);
                        manager.Initialize();
                        sceneManager = manager;
                    }
                    return sceneManager;
                }
            }
        }

        #endregion

        #region events

        /// <summary>
        /// A notification brought a change made on the accessory (its buttons, its remote, another program).
        /// </summary>
        public event Action<WiFiAccessoryRequests> DevicePropertyChanged;

        #endregion

        #region methods

        /// <summary>
        /// Reads the lights and their settings, then registers for notifications of the lights.
        /// </summary>
        public override async Task<bool> InitializeAsync()
        {
            if (!TryGetCommunicationClient(out var client))
            {
                return SetIsInitialized(false);
            }

            var response = await client.SendAsync(Endpoints.GetLights);
            if (!response.Succeeded || !UpdateLights(response.Parse(), out _))
            {
                return SetIsInitialized(false);
            }

            await UpdateSettingsAsync();

            _lightsEventToken = client.RegisterForNotifications(Endpoints.GetLights,
                notification =>
                {
                    if (notification.Succeeded && !IsSettingValue && UpdateLights(notification.Parse(), out bool changed) && changed)
                    {
                        DevicePropertyChanged?.Invoke(this);
                    }
                    return Task.CompletedTask;
                }, () => Parent.IsHidden || Parent.FirmwareUpdateActive);

            return SetIsInitialized(true);
        }

        public override Task UninitializeAsync()
        {
            CommunicationClient?.UnregisterFromNotifications(_lightsEventToken);
            SetIsInitialized(false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// On/off and brightness changes send an active legacy scene again with the new value, and
        /// a brightness change an active colour too (the SceneManager's TryUpdateIsOn and
        /// TryUpdateBrightness).
        /// </summary>
        public async Task<bool> SetIsOnAsync(bool on)
        {
            var isSet = await PutLightAsync(new WiFiAccessoryLightsValue { On = on ? 1 : 0 });
            if (isSet && SceneManager?.CanUpdateIsOn == true)
            {
                await SceneManager.TryUpdateIsOn(SceneOptions.ForIsOn);
            }
            return isSet;
        }

        public async Task<bool> SetBrightnessAsync(int value)
        {
            var isSet = await PutLightAsync(new WiFiAccessoryLightsValue { Brightness = Math.Max(BrightnessMin, Math.Min(BrightnessMax, value)) });
            if (isSet && SceneManager?.CanUpdateBrightness == true)
            {
                await SceneManager.TryUpdateBrightness(SceneOptions.ForBrightness);
            }
            return isSet;
        }

        public Task<bool> SetTemperatureAsync(int kelvin)
            => PutLightAsync(new WiFiAccessoryLightsValue { Temperature = Math.Max(TemperatureMin, Math.Min(TemperatureMax, kelvin)) });

        public Task<bool> SetHueSaturationAsync(double hueValue, double saturationValue)
            => PutLightAsync(new WiFiAccessoryLightsValue { Hue = hueValue, Saturation = saturationValue });

        /// <summary>
        /// Sends a colour or a scene made of colours.
        /// </summary>
        public Task SetSceneColorValues(WiFiAccessoryLightsValues values) => PutLightsAsync(values);

        /// <summary>
        /// Sends a scene generated from a pro scene.
        /// </summary>
        public Task SetSceneValues(WiFiAccessoryLightsValues values) => PutLightsAsync(values);

        private Task<bool> PutLightAsync(WiFiAccessoryLightsValue value)
            => PutLightsAsync(new WiFiAccessoryLightsValues { NumberOfLights = 1, Values = new[] { value } });

        /// <summary>
        /// Sends the values and, when the accessory took them, shows them.
        /// </summary>
        public async Task<bool> PutLightsAsync(WiFiAccessoryLightsValues values)
        {
            if (!TryGetCommunicationClient(out var client))
            {
                return false;
            }

            IsSettingValue = true;
            try
            {
                var response = await client.SendAsync<WiFiAccessoryLightsValues, EmptyResponse>(Endpoints.PutLights, values);
                if (response.Succeeded)
                {
                    UpdateLights(values, out _);
                }
                return response.Succeeded;
            }
            finally
            {
                IsSettingValue = false;
            }
        }

        /// <summary>
        /// Sends the settings given (the others stay on the accessory) and reads them all back.
        /// </summary>
        public async Task<bool> PutSettingsAsync(WiFiAccessoryLightsSettings changedSettings)
        {
            if (!TryGetCommunicationClient(out var client))
            {
                return false;
            }

            var response = await client.SendAsync<WiFiAccessoryLightsSettings, EmptyResponse>(Endpoints.PutLightsSettings, changedSettings);
            await UpdateSettingsAsync();
            return response.Succeeded;
        }

        public async Task<bool> UpdateSettingsAsync()
        {
            if (!TryGetCommunicationClient(out var client))
            {
                return false;
            }

            var response = await client.SendAsync(Endpoints.GetLightsSettings);
            var newSettings = response.Succeeded ? response.Parse() : null;
            if (newSettings != null)
            {
                Settings = newSettings;
            }
            return newSettings != null;
        }

        /// <summary>
        /// Takes the values of the first light that are given; false for values without lights.
        /// </summary>
        private bool UpdateLights(WiFiAccessoryLightsValues values, out bool changed)
        {
            changed = false;
            var light = values?.Values?.Length > 0 ? values.Values[0] : null;
            if (light == null)
            {
                return false;
            }

            if (light.On.HasValue && IsOn != (light.On.Value != 0))
            {
                IsOn = light.On.Value != 0;
                changed = true;
            }
            if (light.Brightness.HasValue && Brightness != (int)Math.Round(light.Brightness.Value))
            {
                Brightness = (int)Math.Round(light.Brightness.Value);
                changed = true;
            }
            if (light.Temperature.HasValue && Temperature != light.Temperature.Value)
            {
                Temperature = light.Temperature.Value;
                changed = true;
            }
            if (light.Hue.HasValue && Hue != light.Hue.Value)
            {
                Hue = light.Hue.Value;
                changed = true;
            }
            if (light.Saturation.HasValue && Saturation != light.Saturation.Value)
            {
                Saturation = light.Saturation.Value;
                changed = true;
            }
            return true;
        }

        #endregion
    }
}
