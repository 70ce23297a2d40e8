using ControlCenter.Configuration;

namespace ControlCenter.Models
{
    /// <summary>
    /// The numbers are fixed codes, not positions, so new members need their own explicit value.
    /// Unknown is -1 so it can't clash with one.
    /// The attributes give each accessory's model name (the longer name matches first), analytics
    /// names, firmware file and features; a feature with a build number needs at least that
    /// firmware build.
    /// </summary>
    public enum WiFiAccessoryType
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Obvoto Key Light/Key Light Mini.
        /// </summary>
        [ModelName("Obvoto Key Light")]
        [Analytics("KL", "Key Light")]
        [Firmware("KeyLight.bin")]
        [HasBrightness, HasTemperature, HasBattery, HasBluetooth, HasLightRemote]
        [HasDisplayNameSaveSupport(200)]
        KeyLight = 53,
        /// <summary>
        /// Obvoto Eve Light Strip.
        /// </summary>
        [ModelName("Eve Light Strip")]
        [Analytics("ELS", "Eve Light Strip")]
        [HasBrightness, HasColors]
        EveLightStrip = 54,
        /// <summary>
        /// Obvoto Light Strip Prototyp.
        /// </summary>
        [Analytics("LSP", "Light Strip Prototype")]
        [HasBrightness, HasColors]
        ObvotoLightStripPrototyp = 57,
        /// <summary>
        /// Obvoto Light Strip.
        /// </summary>
        [ModelName("Obvoto Light Strip")]
        [Analytics("LS", "Light Strip")]
        [Firmware("LightStrip.bin")]
        [HasBrightness, HasColors, HasNonProScenes(100), HasProScenes, HasFastScenesSwitching(220)]
        [HasDisplayNameSaveSupport(220)]
        ObvotoLightStrip = 70,
        /// <summary>
        /// Obvoto Key Light Air.
        /// </summary>
        [ModelName("Obvoto Key Light Air", 1)]
        [Analytics("KLA", "Key Light Air")]
        [Firmware("KeyLightAir.bin")]
        [HasBrightness, HasTemperature, Has5GHzWiFi, HasWebSocket]
        [BleProductId(200)]
        [HasDisplayNameSaveSupport]
        KeyLightAir = 200,
        /// <summary>
        /// Obvoto Key Light Neo, connected over USB; its code is its USB product id.
        /// </summary>
        [ModelName("Obvoto Key Light Neo", 1)]
        [Analytics("KLN", "Key Light Neo")]
        [HasBrightness, HasTemperature]
        [UsbProductId((ushort)UsbAccessoryType.KeyLightNeo)]
        KeyLightNeo = (int)UsbAccessoryType.KeyLightNeo
    }
}
