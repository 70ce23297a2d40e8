/*
 * Describes the JSON shapes of an accessory's settings, lights, battery state and scene data as
 * DataContract types, and reads typed settings from XML files. Nearly every member uses
 * EmitDefaultValue=false on a nullable or reference type, so only members that hold a value reach
 * the wire and a partly filled object yields a partial document. Settings nest by object: lights
 * settings hold battery, remote-control and LED-indicator branches, which in turn hold
 * energy-saving, favourites and auto-mode objects. XmlSettingsReader stands apart, loading a file
 * into an XmlDocument and handing it to XmlSerializer.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;
using System.Runtime.CompilerServices;

namespace ControlCenter.Models
{
    /// <summary>
    /// Any null branch or value is left out when serialized, so setting only PowerOnBehavior sends
    /// just that key. On read, absent keys stay null, which lets callers tell a missing value from
    /// zero.
    /// </summary>
    [DataContract]
    public class WiFiAccessoryLightsSettings
    {


        [DataMember(Name = "powerOnBehavior", EmitDefaultValue = false)]
        public int? PowerOnBehavior { get; set; }

        [DataMember(Name = "powerOnHue", EmitDefaultValue = false)]
        public double? PowerOnHue { get; set; }

        [DataMember(Name = "powerOnSaturation", EmitDefaultValue = false)]
        public double? PowerOnSaturation { get; set; }

        [DataMember(Name = "powerOnBrightness", EmitDefaultValue = false)]
        public double? PowerOnBrightness { get; set; }

        [DataMember(Name = "powerOnTemperature", EmitDefaultValue = false)]
        public int? PowerOnTemperature { get; set; }

        [DataMember(Name = "switchOnDurationMs", EmitDefaultValue = false)]
        public int? SwitchOnDurationMs { get; set; }

        [DataMember(Name = "switchOffDurationMs", EmitDefaultValue = false)]
        public int? SwitchOffDurationMs { get; set; }

        [DataMember(Name = "colorChangeDurationMs", EmitDefaultValue = false)]
        public int? ColorChangeDurationMs { get; set; }

        [DataMember(Name = "battery", EmitDefaultValue = false)]
        public WiFiAccessoryBattery Battery { get; set; }

        [DataMember(Name = "remoteControl", EmitDefaultValue = false)]
        public WiFiAccessoryRemoteControl RemoteControl { get; set; }

        [DataMember(Name = "ledIndicator", EmitDefaultValue = false)]
        public WiFiAccessoryLEDIndicators LEDIndicator { get; set; }

    }

    [DataContract]
    public class WiFiAccessoryLEDIndicators
    {
        [DataMember(Name = "wifi", EmitDefaultValue = false)]
        public WiFiAccessoryLEDIndicator WiFi { get; set; }

        /// <summary>
        /// Wire names use favourite while the properties use Favorite. Renaming a property leaves
        /// the JSON unchanged, but changing Name breaks the contract.
        /// </summary>
        [DataMember(Name = "favourite1", EmitDefaultValue = false)]
        public WiFiAccessoryLEDIndicator Favorite1 { get; set; }

        [DataMember(Name = "favourite2", EmitDefaultValue = false)]
        public WiFiAccessoryLEDIndicator Favorite2 { get; set; }
    }

    [DataContract]
    public class WiFiAccessoryLEDIndicator
    {
        [DataMember(Name = "brightness", EmitDefaultValue = false)]
        public double? Brightness { get; set; }

        [DataMember(Name = "color", EmitDefaultValue = false)]
        public string Color { get; set; }

    }

    [DataContract]
    public class WiFiAccessoryBattery
    {
        [DataMember(Name = "bypass", EmitDefaultValue = false)]
        public bool? Bypass { get; set; }
        [DataMember(Name = "energySaving", EmitDefaultValue = false)]
        public WiFiAccessoryEnergySaving EnergySaving { get; set; }

    }

    [DataContract]
    public class WiFiAccessoryEnergySaving
    {
        [DataMember(Name = "enable", EmitDefaultValue = false)]
        public bool? Enable { get; set; }
        [DataMember(Name = "minimumBatteryLevel", EmitDefaultValue = false)]
        public double? MinimumBatteryLevel { get; set; }
        [DataMember(Name = "disableWifi", EmitDefaultValue = false)]
        public bool? DisableWifi { get; set; }
        [DataMember(Name = "adjustBrightness", EmitDefaultValue = false)]
        public WiFiAccessoryAdjustBrightness AdjustBrightness { get; set; }
    }

    [DataContract]
    public class WiFiAccessoryAdjustBrightness
    {
        [DataMember(Name = "enable", EmitDefaultValue = false)]
        public bool? Enable { get; set; }
        [DataMember(Name = "brightness", EmitDefaultValue = false)]
        public double? Brightness { get; set; }

    }

    [DataContract]
    public class WiFiAccessoryLightsPWM
    {
        [DataMember(Name = "pwm", EmitDefaultValue = false)]
        public int? PWMHz { get; set; }

    }

    [DataContract]
    public class WiFiAccessoryRemoteControl
    {
        /// <summary>
        /// An array, so favourites are addressed by position. A null array is omitted, while an
        /// empty one is still written as [].
        /// </summary>
        [DataMember(Name = "favourites", EmitDefaultValue = false)]
        public WiFiAccessoryRemoteControlFavourite[] Favourites { get; set; }
        [DataMember(Name = "autoMode", EmitDefaultValue = false)]
        public WiFiAccessoryRemoteControlAutoMode AutoMode { get; set; }

    }

    [DataContract]
    public class WiFiAccessoryRemoteControlFavourite
    {
        [DataMember(Name = "on", EmitDefaultValue = false)]
        public int? On { get; set; }
        [DataMember(Name = "brightness", EmitDefaultValue = false)]
        public double? Brightness { get; set; }
        [DataMember(Name = "temperature", EmitDefaultValue = false)]
        public int? Temperature { get; set; }


    }

    [DataContract]
    public class WiFiAccessoryRemoteControlAutoMode
    {
        [DataMember(Name = "targetLuxValue", EmitDefaultValue = false)]
        public int? TargetLuxValue { get; set; }
        [DataMember(Name = "lastMeasuredLuxValue", EmitDefaultValue = false)]
        public int? LastMeasuredLuxValue { get; set; }

    }


    /// <summary>
    /// The lights of an accessory, as read from and written to its lights endpoint. A light
    /// strip's scene travels as one value with its scene elements.
    /// </summary>
    [DataContract]
    public class WiFiAccessoryLightsValues
    {
        /// <summary>
        /// Unlike the nullable members, this int has a default of 0, so a zero count is omitted
        /// entirely rather than sent as 0.
        /// </summary>
        [DataMember(Name = "numberOfLights", EmitDefaultValue = false)]
        public int NumberOfLights { get; set; }

        [DataMember(Name = "lights", EmitDefaultValue = false)]
        public WiFiAccessoryLightsValue[] Values { get; set; }
    }

    [DataContract]
    public class WiFiAccessoryLightsValue
    {
        /// <summary>
        /// An int? rather than bool. Null is omitted, but 0 is not the default of int? and so is
        /// written as 0.
        /// </summary>
        [DataMember(Name = "on", EmitDefaultValue = false)]
        public int? On { get; set; }

        [DataMember(Name = "brightness", EmitDefaultValue = false)]
        public double? Brightness { get; set; }

        /// <summary>
        /// Colour temperature of white lights in kelvin.
        /// </summary>
        [DataMember(Name = "temperature", EmitDefaultValue = false)]
        public int? Temperature { get; set; }

        [DataMember(Name = "hue", EmitDefaultValue = false)]
        public double? Hue { get; set; }

        [DataMember(Name = "saturation", EmitDefaultValue = false)]
        public double? Saturation { get; set; }

        /// <summary>
        /// The active scene's id and name.
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Sent apart from the array below, and nothing here keeps it equal to
        /// SceneElements.Length, so callers that set one must set the other.
        /// </summary>
        [DataMember(Name = "numberOfSceneElements", EmitDefaultValue = false)]
        public int? NumberOfSceneElements { get; set; }

        [DataMember(Name = "scene", EmitDefaultValue = false)]
        public WiFiAccessoryLightsSceneElement[] SceneElements { get; set; }
    }

    [DataContract]
    public class WiFiAccessoryLightsSceneElement
    {
        [DataMember(Name = "hue", EmitDefaultValue = false)]
        public double? Hue { get; set; }

        [DataMember(Name = "saturation", EmitDefaultValue = false)]
        public double? Saturation { get; set; }

        [DataMember(Name = "brightness", EmitDefaultValue = false)]
        public double? Brightness { get; set; }

        [DataMember(Name = "durationMs", EmitDefaultValue = false)]
        public int? DurationMs { get; set; }

        [DataMember(Name = "transitionMs", EmitDefaultValue = false)]
        public int? TransitionMs { get; set; }
    }

    /// <summary>
    /// The implicit values are Battery = 0 and PowerAdapter = 1, so reordering the members changes
    /// any mapping that goes through those numbers.
    /// </summary>
    public enum WiFiAccessoryPowerSource
    {
        Battery,
        PowerAdapter
    }

    [DataContract]
    public class WiFiAccessoryBatteryInfo
    {
        /// <summary>
        /// Charge in percent.
        /// </summary>
        [DataMember(Name = "level", EmitDefaultValue = false)]
        public double? Level { get; set; }

        /// <summary>
        /// Nullable so that an absent key stays null instead of reading as Battery, the member
        /// whose value is 0.
        /// </summary>
        [DataMember(Name = "powerSource", EmitDefaultValue = false)]
        public WiFiAccessoryPowerSource? PowerSource { get; set; }

        /// <summary>
        /// There is no EmitDefaultValue=false here, so this int is always written, including 0 when
        /// no reading was set.
        /// </summary>
        [DataMember(Name = "currentBatteryVoltage", EmitDefaultValue = false)]
        public int CurrentBatteryVoltage_mV { get; set; }
    }

    /// <summary>
    /// The brightness cap that the accessory's power source allows, in percent.
    /// </summary>
    public class OperationMode
    {
        /// <summary>
        /// Stores the value as given, with no range check. The property has no setter, so the cap
        /// cannot change after construction.
        /// </summary>
        public OperationMode(int brightnessPercentage)
        {
            BrightnessPercentage = brightnessPercentage;
        }

        public int BrightnessPercentage { get; }
    }

    /// <summary>
    /// Loads the whole file into an XmlDocument first, then deserializes from that tree through an
    /// XmlNodeReader, so the file is parsed once and read in memory.
    /// </summary>
    internal static class XmlSettingsReader
    {
        internal static T ReadXmlSettings<T>(string filePath)
        {
            var document = new XmlDocument();
            // With no resolver, external DTDs and entities that the file points to are not fetched
            // or resolved during Load.
            document.XmlResolver = null;
            // Throws if the file is missing or is not well-formed XML, and nothing is caught here.
            document.Load(filePath);

            var serializer = new XmlSerializer(typeof(T));

            var reader = new XmlNodeReader(document);

            // XmlSerializer needs T to be public with a parameterless constructor. It throws
            // InvalidOperationException when the root element or content does not match T.
            return (T)serializer.Deserialize(reader);

        }
    }
}
