using ControlCenter.Configuration;
using ControlCenter.Helper.Utils;

namespace ControlCenter.Helper.Pairing
{
    public static class PairableDeviceExtensions
    {
        /// <summary>
        /// Indicates if accessory supports the use of 5 GHz Wi-Fi bandwidth
        /// </summary>
        /// <returns>Boolean value indicating if device supports 5 GHz.</returns>
        public static bool GetIs5GHzSupported(this IPairableDevice device)
        {
            // True only when the accessory type's enum member carries Has5GHzWiFiAttribute;
            // combined or undefined values give false.
            return device.AccessoryType.HasAttribute<Has5GHzWiFiAttribute>();
        }
    }
}
