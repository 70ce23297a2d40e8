namespace ControlCenter.Configuration
{
	public enum AddWiFiAccessoryFailureReason
	{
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
        /// Minus one marks no cap, so it cannot be read as a percentage like the others.
        /// </summary>
        None = -1,
        Max40 = 40,
        Max65 = 65,
        Max100 = 100
    }

    public enum UsbAccessoryType : ushort
    {
        /// <summary>
        /// The value is a USB identifier, so the underlying type is ushort.
        /// </summary>
        KeyLightNeo = 0xa0
    }
}
