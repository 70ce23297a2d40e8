/*
 * Screens of the add-accessory window: the pairing steps, plus states for a missing permission or
 * a disabled or missing adapter.
 */
namespace ControlCenter.ViewModels
{
    public enum AddWiFiAccessoryWindowMode
    {
        SelectType,
        Initial,
        Credentials,
        Connecting,
        Result,
        AddIP,
        WiFiPermissionRequired,
        BluetoothDisabled,
        BluetoothAdapterMissing,
        WiFiDisabled,
        WiFiAdapterMissing
    }
}
