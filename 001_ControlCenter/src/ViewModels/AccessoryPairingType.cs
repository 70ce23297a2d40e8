/*
 * Pairing path chosen for a new accessory, or None.
 */
namespace ControlCenter.ViewModels
{
    public enum AccessoryPairingType
    {
        None,
        Bluetooth,
        WiFi,
        AddIP
    }
}
