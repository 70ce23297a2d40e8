/*
 * Reports whether a network interface with the given GUID exists and is an 802.11 wireless
 * interface, giving false when none matches or an ID can't be parsed.
 */
namespace AlraRia
{
    using System;
	using System.Net.NetworkInformation;
    using System.Linq;

    public class NetworkDiscovery
    {
        public static bool IsWiFiNetwork(Guid interfaceGuid)
        {
            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();

            try
            {
                // Any stops at the first match, so an interface ID that isn't a GUID string
                // throws, and ends the check with false, only if it is reached first.
                return networks.Any(net => (new Guid(net.Id) == interfaceGuid) && net.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            }
            catch (Exception)
            {
                Console.WriteLine(string.Format("Invalid guid"));
			}
			return false;
        }
    }
}
