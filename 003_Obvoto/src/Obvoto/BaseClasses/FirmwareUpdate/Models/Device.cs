/*
 * Holds a device's name, ID and per-phase timeouts, which default to 60 s for prepare and 120 s
 * each for update and reboot.
 */
using System;

namespace Obvoto.BaseClasses.FirmwareUpdate.Models
{
	public class Device
	{
		public string DisplayName { get; set; } = "Device";
		public string DeviceID = "";

		public TimeSpan timeoutPrepare = new TimeSpan(0, 0, 60);
		public TimeSpan timeoutUpdate = new TimeSpan(0, 0, 120);
		public TimeSpan timeoutReboot = new TimeSpan(0, 0, 120);
	}
}
