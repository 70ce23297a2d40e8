/*
 * Where a Wi-Fi network list came from: discovery or device scan.
 */
namespace ControlCenter.ViewModels
{
    public enum NetworkSource
    {
        WiFiDiscovery,
        BLEDeviceScan
    }
}
