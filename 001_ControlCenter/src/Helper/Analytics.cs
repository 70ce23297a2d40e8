using BaseClasses;
using ControlCenter.Configuration;
using ControlCenter.Helper.Communication;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;
using Obvoto.BaseClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ControlCenter.Helper
{
    /// <summary>
    /// Singleton that turns app and accessory state into analytics events. Null attribute values
    /// are left out of every event rather than sent empty.
    /// </summary>
    public class Analytics
    {
        public enum Screen
        {
            MainWindow,
            Preferences,
            AccessorySettings,
            AddAccessory,
        }

        /// <summary>
        /// mParticle single instance.
        /// </summary>
        private static Analytics instance = null;

        /// <summary>
        /// Minimum time to pass between two 'LightSettingsChanged' events.
        /// </summary>
        private static readonly TimeSpan ThrottleTimeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// mParticle service.
        /// </summary>
        private IAnalyticsService mParticle;

        /// <summary>
        /// mParticle constructor.
        /// </summary>
        private Analytics()
        {
            mParticle = new DataMaster(
                        "Obvoto Control Center",
                        "com.obvoto.controlcenter-windows",
                        "eccw",
                        "<ANALYTICS_KEY>",
                        "<ANALYTICS_SECRET>");
        }

        /// <summary>
        /// mParticle destructor.
        /// </summary>
        ~Analytics()
        {
            this.Dispose();
        }

        /// <summary>
        /// mParticle dispose.
        /// </summary>
        public void Dispose()
        {
            // After Dispose the service is null, so later sends guarded by a null check or ?. are
            // skipped.
            if (this.mParticle != null)
            {
                this.mParticle.Dispose();
                this.mParticle = null;
            }
        }

        /// <summary>
        /// mParticle singleton.
        /// </summary>
        public static Analytics Instance
        {
            get
            {
                // Created on first access. The constructor builds the analytics service.
                if (instance == null)
                    instance = new Analytics();

                return instance;
            }
        }

        /// <summary>
        /// Starts a new analytics session. Called once when a user starts Control Center.
        /// </summary>
        public void StartSession()
        {
            var customAttributes = new Dictionary<string, object>();

            AddAttribute(customAttributes, "app_settings_link_accessory_controls", App.AppSettings.Application_IsGrouping);
            AddAttribute(customAttributes, "app_settings_auto_switch_off_accessories", App.AppSettings.Application_SwitchOffAccessoriesOnSuspend);
            AddAttribute(customAttributes, "app_settings_check_for_updates", App.AppSettings.AutoUpdate_CheckForUpdates);
            // The returned task is not awaited, so StartSession returns before the session start
            // is sent.
            mParticle?.SendEventSessionStartAsync(customAttributes);
        }

        /// <summary>
        /// Ends an analytics session. Called once when a user quits Control Center.
        /// </summary>
        public async Task EndSessionAsync()
        {
            await (mParticle?.SendEventSessionEndAsync() ?? Task.CompletedTask);
        }

        /// <summary>
        /// An event that is sent when a screen of Control Center is displayed.
        /// </summary>
        public void SendEvent_ScreenView(Screen screen)
        {
            if (mParticle != null)
            {
                var screenString = "";

                switch (screen)
                {
                    case Screen.MainWindow: screenString = "Main window"; break;
                    case Screen.Preferences: screenString = "Preferences"; break;
                    case Screen.AccessorySettings: screenString = "Accessory settings"; break;
                    case Screen.AddAccessory: screenString = "Add accessory"; break;
                }

                mParticle.SendEventScreenViewAsync(screenString);
            }
        }

        /// <summary>
        /// An event that is sent once an accessory has been initialized.
        /// </summary>
        /// <param name="accessory">Accessory for which the event is sent.</param>
        public void SendEvent_AccessoryInitialized(WiFiAccessoryModel accessory)
        {
            // Returns false for a null accessory, Common or AccessoryInfo. CreateCustomAttributes
            // relies on this when it reads Common.AccessoryInfo without checks.
            if (!IsValidAccessory(accessory)) return;

            // Only this event carries firmware fields. Change events pass false.
            var customAttributes = CreateCustomAttributes(accessory, true, null);
            AddAttribute(customAttributes, "wifi_frequency", accessory.Common.AccessoryInfo.WiFiInfo?.FrequencyMHz);
            AddAttribute(customAttributes, "wifi_rssi", accessory.Common.AccessoryInfo.WiFiInfo?.RSSI);
            AddAttribute(customAttributes, "remote_paired", accessory.Common.IsRemoteControlPaired);
            // Connection types other than HTTP and USB map to null, so connection_type is left
            // out.
            AddAttribute(customAttributes, "connection_type", CommunicationTypeToAnalyticsString(accessory.ConnectionType));
            AddAttribute(customAttributes, "max_brightness_percentage", accessory.Lights.MaximumBrightness);

            mParticle?.SendEventCustomEventAsync(Events.DeviceInitialized, AnalyticsCustomEventType.Other, customAttributes);
        }

        /// <summary>
        /// An event that is sent once an accessory is being set on or off.
        /// </summary>
        /// <param name="accessory">Accessory for which the event is sent.</param>
        /// <param name="isOn">Whether the accessory is on or off.</param>
        public void SendEvent_IsOnChanged(WiFiAccessoryModel accessory, bool isOn, Origin origin)
        {
            if (!IsValidAccessory(accessory)) return;

            var customAttributes = CreateCustomAttributes(accessory, false, origin);
            AddAttribute(customAttributes, "on", isOn);

            // LightSettingsComparer decides which attribute sets ExecuteAsync treats as equal.
            // Same accessory plus same key sequence counts as equal, whatever the values.
            ActionHelper.ExecuteAsync(SendEvent_LightsSettingsChanged_Throttled, customAttributes, ThrottleTimeout, comparer: LightSettingsComparer.Instance);
        }

        /// <summary>
        /// An event that is sent once an accessory's temperature has changed.
        /// </summary>
        /// <param name="accessory">Accessory for which the event is sent.</param>
        /// <param name="temperature">Temoperature that has been changed.</param>
        public void SendEvent_TemperatureChanged(WiFiAccessoryModel accessory, int temperature, Origin origin)
        {
            if (!IsValidAccessory(accessory)) return;

            var customAttributes = CreateCustomAttributes(accessory, false, origin);
            AddAttribute(customAttributes, "temperature", temperature);

            ActionHelper.ExecuteAsync(SendEvent_LightsSettingsChanged_Throttled, customAttributes, ThrottleTimeout, comparer: LightSettingsComparer.Instance);
        }

        /// <summary>
        /// An event that is sent once an accessory's brightness has changed.
        /// </summary>
        /// <param name="accessory">Accessory for which the event is sent.</param>
        /// <param name="brightness">Brightness that has been changed.</param>
        public void SendEvent_BrightnessChanged(WiFiAccessoryModel accessory, int brightness, Origin origin)
        {
            if (!IsValidAccessory(accessory)) return;

            var customAttributes = CreateCustomAttributes(accessory, false, origin);
            AddAttribute(customAttributes, "brightness", brightness);

            ActionHelper.ExecuteAsync(SendEvent_LightsSettingsChanged_Throttled, customAttributes, ThrottleTimeout, comparer: LightSettingsComparer.Instance);
        }

        /// <summary>
        /// An event that is sent once an accessory's scene has changed.
        /// </summary>
        /// <param name="accessory">Accessory for which the event is sent.</param>
        /// <param name="newScene">New scene that has been selected.</param>
        public void SendEvent_SceneChanged(WiFiAccessoryModel accessory, LightStripSceneModel newScene, Origin origin)
        {
            if (!IsValidAccessory(accessory) || newScene == null) return;

            var customAttributes = CreateCustomAttributes(accessory, false, origin);
            // A null scene name drops this key, which changes the key sequence and therefore the
            // comparer's result.
            AddAttribute(customAttributes, "scene_name", newScene.Name);
            AddAttribute(customAttributes, "num_scene_elements", newScene.Colors.Count);

            ActionHelper.ExecuteAsync(SendEvent_LightsSettingsChanged_Throttled, customAttributes, ThrottleTimeout, comparer: LightSettingsComparer.Instance);
        }

        /// <summary>
        /// An event that is sent once an accessory's color has changed.
        /// </summary>
        /// <param name="accessory">Accessory for which the event is sent.</param>
        /// <param name="newColor">New color that has been selected.</param>
        public void SendEvent_ColorChanged(WiFiAccessoryModel accessory, FavoriteColor newColor, Origin origin)
        {
            if (!IsValidAccessory(accessory) || newColor == null) return;

            var customAttributes = CreateCustomAttributes(accessory, false, origin);
            // Colour events also use the "brightness" key. When hue and saturation are present,
            // their extra keys keep them unequal to brightness events under the comparer.
            AddAttribute(customAttributes, "brightness", newColor.Brightness);
            AddAttribute(customAttributes, "hue", newColor.Hue);
            AddAttribute(customAttributes, "saturation", newColor.Saturation);

            ActionHelper.ExecuteAsync(SendEvent_LightsSettingsChanged_Throttled, customAttributes, ThrottleTimeout, comparer: LightSettingsComparer.Instance);
        }

        /// <summary>
        /// Sends one lights_settings_changed event with the attribute set it is given.
        /// </summary>
        private async void SendEvent_LightsSettingsChanged_Throttled(Dictionary<string, object> customAttributes)
        {
            await (mParticle?.SendEventCustomEventAsync(Events.LightsSettingsChanged, AnalyticsCustomEventType.Other, customAttributes) ?? Task.CompletedTask);
        }

        /// <summary>
        /// Create a list of custom attributes from basic accessory information.
        /// </summary>
        /// <param name="accessory">Accessory that must contain a valid AccessoryInfo object.</param>
        /// <param name="addFirmwareInfo">Whether firmware information is added.</param>
        /// <param name="origin">Origin of the change, added when present.</param>
        /// <returns>Dictionary with custom attributes.</returns>
        private Dictionary<string, object> CreateCustomAttributes(WiFiAccessoryModel accessory, bool addFirmwareInfo, Origin? origin)
        {
            var customAttributes = new Dictionary<string, object>();

            // Null when the board type is not known. The model then becomes "Unknown" and
            // product_id is omitted.
            WiFiAccessoryType? type = accessory.Common.AccessoryInfo.HardwareBoardType;

            AddAttribute(customAttributes, "manufacturer", accessory.DeviceInfo.Manufacturer);
            AddAttribute(customAttributes, "model", WiFiAccessoryTypeToString(type));
            // Sends the numeric enum value, e.g. a member with value 3 sends 3. Null stays null
            // and is skipped.
            AddAttribute(customAttributes, "product_id", (int?)type);
            // Key order matters here because LightSettingsComparer compares key sequences, so
            // attributes must keep this insertion order. product_uuid also keeps one accessory's
            // changes apart from another's.
            AddAttribute(customAttributes, "product_uuid", accessory.Common.AccessoryInfo.SerialNumber);

            if (addFirmwareInfo)
            {
                AddAttribute(customAttributes, "firmware_version", accessory.Common.AccessoryInfo.FirmwareVersion);
                AddAttribute(customAttributes, "firmware_build_number", accessory.Common.AccessoryInfo.FirmwareBuildNumber);
            }

            if (origin.HasValue)
            {
                // Added after the common keys and before the caller's event-specific keys, so its
                // position in the key sequence is fixed.
                AddAttribute(customAttributes, "origin", origin.Value.ToAnalyticsString());
            }

            return customAttributes;
        }

        /// <summary>
        /// Check whether an accessory object is valid.
        /// </summary>
        /// <param name="accessoryModel">Accessory that must contain a valid AccessoryInfo object.</param>
        /// <returns>True if the accessory object is valid.</returns>
        private bool IsValidAccessory(WiFiAccessoryModel accessoryModel)
        {
            try
            {
                // The exceptions are thrown only to route each case through HandleWarning with its
                // parameter name. None leave this method.
                if (accessoryModel == null)
                {
                    throw new ArgumentNullException(nameof(accessoryModel));
                }

                if (accessoryModel.Common == null)
                {
                    throw new ArgumentNullException(nameof(accessoryModel.Common));
                }

                if (accessoryModel.Common.AccessoryInfo == null)
                {
                    throw new ArgumentNullException(nameof(accessoryModel.Common.AccessoryInfo));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.HandleWarning(ex, "Failed to send event", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Helper function that checks attribute values before adding them to the dictionary.
        /// </summary>
        private void AddAttribute(Dictionary<string, object> customAttributes, string attributeName, object attributeValue)
        {
            // Null values are skipped so that absent data adds no key. Dictionary.Add throws on a
            // repeated name, so each name may be added only once per dictionary.
            if (attributeValue == null) return;

            customAttributes.Add(attributeName, attributeValue);
        }

        /// <summary>
        /// Convert a WiFiAccessoryType to a string supported by mParticle.
        /// </summary>
        /// <returns>Model name string.</returns>
        public static string WiFiAccessoryTypeToString(WiFiAccessoryType? type)
        {
            // A null type, or a type without AnalyticsAttribute, yields "Unknown".
            var attribute = type?.GetAttribute<AnalyticsAttribute>();
            return attribute?.LongAnalyticsName ?? "Unknown";
        }

        private static string CommunicationTypeToAnalyticsString(CommunicationType communicationType)
        {
            switch (communicationType)
            {
                case CommunicationType.HTTP: return "wifi";
                case CommunicationType.USB: return "usb";
                default: return null;
            }
        }

        /// <summary>
        /// Class that contains all custom mParticle events.
        /// </summary>
        class Events
        {
            public static string DeviceInitialized = "device_initialized";
            public static string LightsSettingsChanged = "lights_settings_changed";
        }

        /// <summary>
        /// Equality for throttled attribute sets: false if either set is null or the two carry
        /// different product_uuid values, otherwise true when the key sequences match. Values are
        /// ignored, so brightness 10 and brightness 80 for one accessory compare equal.
        /// </summary>
        private class LightSettingsComparer : IEqualityComparer<Dictionary<string, object>>
        {
            public static LightSettingsComparer Instance { get; } = new LightSettingsComparer();

            public bool Equals(Dictionary<string, object> x, Dictionary<string, object> y)
            {
                if (x == null || y == null)
                {
                    return false;
                }

                // If we're comparing attribtes of a different accessory, fail comparison
                if (x.TryGetValue("product_uuid", out var accessoryOfX)
                    && y.TryGetValue("product_uuid", out var accessoryOfY)
                    && (accessoryOfX as string) != (accessoryOfY as string))
                {
                    return false;
                }

                // Otherwise, we can only compare if attribute keys are the same.
                // We therefore need to ensure that the keys are inserted in the same order.
                return x.Keys.SequenceEqual(y.Keys);
            }

            public int GetHashCode(Dictionary<string, object> obj)
            {
                // Equal sets have equal key sequences and therefore equal counts, which keeps the
                // hash consistent with Equals. For example, brightness and temperature events both
                // have six keys (manufacturer, model, product_id, product_uuid, origin, value).
                // They share a hash, yet Equals separates them by their last key.
                return obj == null ? 0 : obj.Count;
            }
        }
    }
}
