namespace ControlCenter.Configuration;

/// <summary>
/// Add ModelName attribute to each products ModelCapabilities for the purpose of logging known devices.
/// </summary>
public class ModelNameAttribute(string modelName, int matchPriority = default) : AccessoryFeatureAttribute()
{
    /// <summary>
    /// Name of the accessory model.
    /// </summary>
    public string ModelName { get; } = modelName;

    /// <summary>
    /// Less specific accessories automatically match some more specific ones.
    /// When this happens, prefer the accessory with higher priority.
    /// </summary>
    public int MatchPriority { get; } = matchPriority;
}

/// <summary>
/// Add Has5GHzWiFi attribute to each products ModelCapabilities for the purpose of showing available Wi-Fi channels.
/// </summary>
public class Has5GHzWiFiAttribute() : AccessoryFeatureAttribute()
{
}

/// <summary>
/// Add HasBrightness attribute to each products ModelCapabilities for the purpose of reading/writing brightness.
/// </summary>
public class HasBrightnessAttribute() : AccessoryFeatureAttribute()
{
}

/// <summary>
/// Add HasTemperature attribute to each products ModelCapabilities for the purpose of reading/writing temperature.
/// </summary>
public class HasTemperatureAttribute() : AccessoryFeatureAttribute()
{
}

/// <summary>
/// Add HasBattery attribute to each products ModelCapabilities to determine if a battery is present.
/// </summary>
public class HasBatteryAttribute() : AccessoryFeatureAttribute()
{
}

/// <summary>
/// Add HasColors attribute to each products ModelCapabilities for the purpose of reading/writing colors.
/// </summary>
public class HasColorsAttribute() : AccessoryFeatureAttribute()
{
}

/// <summary>
/// Add HasNonProScenes attribute to each products ModelCapabilities for the purpose of reading/writing non-pro scenes.
/// </summary>
public class HasNonProScenesAttribute(int minFirmwareBuild) : AccessoryFeatureAttribute(minFirmwareBuild)
{
}

/// <summary>
/// Add HasProScenes attribute to each products ModelCapabilities for the purpose of reading/writing pro scenes.
/// </summary>
public class HasProScenesAttribute() : AccessoryFeatureAttribute()
{
}

/// <summary>
/// Add FastScenesSwitching attribute to each products ModelCapabilities for the purpose of enabling/disabling proper scene switching.
/// </summary>
public class HasFastScenesSwitchingAttribute(int minFirmwareBuild) : AccessoryFeatureAttribute(minFirmwareBuild)
{
}

/// <summary>
/// Add HasLightRemote attribute to each products ModelCapabilities for the purpose of enabling/disabling light remote actions.
/// </summary>
public class HasLightRemoteAttribute : AccessoryFeatureAttribute
{
    public HasLightRemoteAttribute()
    {
    }

    /// <summary>
    /// Add HasLightRemote attribute with a minimum firmware requirement for light remote actions.
    /// </summary>
    /// <param name="minFirmwareBuild">The minimum firmware build required for light remote functionality</param>
    public HasLightRemoteAttribute(int minFirmwareBuild) : base(minFirmwareBuild)
    {
    }
}

/// <summary>
/// Add HasWebSocket attribute to each products ModelCapabilities for the purpose of enabling/disabling web socket requests.
/// </summary>
public class HasWebSocketAttribute() : AccessoryFeatureAttribute()
{
}

/// <summary>
/// Marks accessories that use firmware-provided USB HID notifications for lighting changes.
/// </summary>
/// <remarks>
/// Recent USB HID firmware can push brightness and temperature changes back to the desktop app
/// without relying on WebSocket or HTTP polling. Older USB firmware uses polling fallback.
/// </remarks>
/// <param name="minFirmwareBuild">The firmware build where USB lighting notifications start being available.</param>
public class HasUsbHidNotificationsAttribute(int minFirmwareBuild) : AccessoryFeatureAttribute(minFirmwareBuild)
{
}

/// <summary>
/// Add HasDisplayNameSaveSupport attribute to each products ModelCapabilities for the purpose of determining if the product can save a display name to the device.
/// </summary>
public class HasDisplayNameSaveSupportAttribute : AccessoryFeatureAttribute
{
    public HasDisplayNameSaveSupportAttribute()
    {
    }

    /// <summary>
    /// Add HasDisplayNameSaveSupport attribute with a minimum firmware requirement.
    /// </summary>
    /// <param name="minFirmwareBuild">The minimum firmware build required</param>
    public HasDisplayNameSaveSupportAttribute(int minFirmwareBuild) : base(minFirmwareBuild)
    {
    }
}

/// <summary>
/// Add Analytics attribute to accessory models for the purpose of analytics logging.
/// </summary>
public class AnalyticsAttribute(string shortName, string longName) : AccessoryFeatureAttribute()
{
    public string ShortAnalyticsName { get; } = shortName;
    public string LongAnalyticsName { get; } = longName;
}

/// <summary>
/// Add firmware attribute to each products ModelCapabilities to determine if fw update is available.
/// </summary>
public class FirmwareAttribute(string firmwareFilePath) : AccessoryFeatureAttribute()
{
    /// <summary>
    /// CriticalFirmwareBuild stays null when only a path is given.
    /// </summary>
    public FirmwareAttribute(string firmwareFilePath, int criticalFirmwareBuild) : this(firmwareFilePath)
    {
        CriticalFirmwareBuild = criticalFirmwareBuild;
    }

    /// <summary>
    /// This holds the value passed as firmwarePath even though it is named as a file name.
    /// </summary>
    public string FirmwareFileName { get; } = firmwareFilePath;
    public int? CriticalFirmwareBuild { get; }
}


/// <summary>
/// UsbProductIdAttribute is used to specify the product ID for USB devices.
/// </summary>
public class UsbProductIdAttribute : AccessoryFeatureAttribute
{
    public UsbProductIdAttribute(ushort productId)
    {
        ProductId = productId;
    }

    public ushort ProductId { get; }
}

public class BleProductIdAttribute : AccessoryFeatureAttribute
{
    public BleProductIdAttribute(ushort productId)
    {
        ProductId = productId;
    }

    public ushort ProductId { get; }
}

/// <summary>
/// Base for model capability markers. The constructors are internal so only this assembly can
/// define feature kinds.
/// </summary>
public abstract class AccessoryFeatureAttribute : System.Attribute
{
    internal AccessoryFeatureAttribute()
    {
    }

    internal AccessoryFeatureAttribute(int? minFirmwareBuild) => MinFirmwareBuild = minFirmwareBuild;

    public int? MinFirmwareBuild { get; }

    /// <summary>
    /// A feature with no minimum is always supported. With a minimum, a null firmware build
    /// compares false, so it is unsupported. For example, minimum 120 against build 119 is false,
    /// and against 120 is true.
    /// </summary>
    public bool IsSupportedByFirmwareBuild(int? firmwareBuild)
        => MinFirmwareBuild is null || firmwareBuild >= MinFirmwareBuild;
}
