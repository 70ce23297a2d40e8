/*
 * Three help link cases; NoDevicesFound is 0 and so is the default value.
 */
namespace ControlCenter.Configuration
{
    public enum HelpLinkType
    {
        NoDevicesFound,
        NoWifiAdapterFound,
        AddIpManually
    }
}
