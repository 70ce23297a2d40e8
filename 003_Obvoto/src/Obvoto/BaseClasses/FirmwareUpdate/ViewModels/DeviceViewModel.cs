/*
 * Pairs a Device with a FirmwareInfo built from an empty string and -1.
 */
using Obvoto.BaseClasses.FirmwareUpdate.Models;

namespace Obvoto.BaseClasses.FirmwareUpdate.ViewModels
{
    public class DeviceViewModel
    {
        public Device device = new Device();

        public FirmwareInfo fwInfoDevice = new FirmwareInfo("", -1);
    }
}
