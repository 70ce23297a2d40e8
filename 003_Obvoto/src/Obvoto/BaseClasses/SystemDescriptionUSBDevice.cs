/*
 * Holds a USB device's vendor ID, product ID and display name.
 */
namespace Obvoto.BaseClasses
{
	public class SystemDescriptionUsbDevice
	{
		public ushort vid = 0x0000;
		public ushort pid = 0x0000;
		public string name = "";
	}
}
