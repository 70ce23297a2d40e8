/*
 * Defines three discovery frequency levels, from Full down to Background.
 */
using System.Net.NetworkInformation;

namespace ControlCenter.Helper.Discovery
{
	public enum Frequency
	{
		Full,
		Reduced,
		Background
	}
}
