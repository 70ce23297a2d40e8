// Stand-in for the Windows API Code Pack's NetworkListManager (not served): answers from the
// framework's network information instead of the Windows network list service.
using System.Linq;
using System.Net.NetworkInformation;

namespace Microsoft.WindowsAPICodePack.Net
{
	public static class NetworkListManager
	{
		/// <summary>True when a network interface other than loopback is up.</summary>
		public static bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

		/// <summary>True when an interface that is up has a gateway, i.e. a way beyond the local network.</summary>
		public static bool IsConnectedToInternet => NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface =>
			networkInterface.OperationalStatus == OperationalStatus.Up
			&& networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
			&& networkInterface.GetIPProperties().GatewayAddresses.Count > 0);
	}
}
