/*
 * Declares configuration enums for Wi-Fi accessory setup failures, brightness caps, a USB
 * accessory type, change origins, firmware install behavior and settings tabs. Only Origin carries
 * behavior, through an extension that maps it to analytics strings.
 */
namespace ControlCenter.Configuration
{
	public enum AddWiFiAccessoryFailureReason
	{
		/// <summary>
		/// None is member zero, so a default-initialized reason reads as no failure.
		/// </summary>
		None,
		DeviceAccessPointNotFound,
		DeviceAccessPointConnectionFailed,
		DeviceAccessPointGatewayAddressFailed,
		DeviceInitializationFailed,
		DevicePutWiFiFailed,
		WiFiNetworkOfDeviceConnectionFailed,
		BonjourDiscoveryTimedOut,
		FailedToResetWiFiAdapter,
	}

    public enum MaximumBrightnessMode : int
    {
        /// <summary>
        /// The other members' underlying ints equal the numbers in their names, while None sits at
        /// -1, outside that range.
        /// </summary>
        None = -1,
        Max40 = 40,
        Max65 = 65,
        Max100 = 100
    }

    public enum UsbAccessoryType : ushort
    {
        KeyLightNeo = 0xa0
    }
}

namespace ControlCenter.Configuration
{
    /// <summary>
    /// Where a change of an accessory's lights came from.
    /// </summary>
    public enum Origin
    {
        UI,
        Device,
        WebSocket,
        ExternalController
    }

    public static class OriginExtensions
    {
        /// <summary>
        /// Known origins map to fixed lowercase strings; any other value falls back to its
        /// lower-cased name, so an undefined (Origin)7 gives "7".
        /// </summary>
        public static string ToAnalyticsString(this Origin origin) => origin switch
        {
            Origin.UI => "ui",
            Origin.Device => "device",
            Origin.WebSocket => "websocket",
            Origin.ExternalController => "external_controller",
            _ => origin.ToString().ToLowerInvariant(),
        };
    }

    public enum FirmwareInstallBehavior
    {
        AskForConfirmation,
        InstallAutomatically,
        AskForFilePath
    }

    /// <summary>
    /// The tabs of the accessory settings window, in their order.
    /// </summary>
    public enum DeviceSettingsTab
    {
        Settings,
        Info,
        Colors,
        Scenes
    }
}
