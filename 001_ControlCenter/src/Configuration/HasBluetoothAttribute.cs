/*
 * Attribute subclass of AccessoryFeatureAttribute for Bluetooth, passing an optional minimum
 * firmware build to its base.
 */
namespace ControlCenter.Configuration
{
    public class HasBluetoothAttribute : AccessoryFeatureAttribute
    {
        public HasBluetoothAttribute() : base() { }

        public HasBluetoothAttribute(int minFirmwareBuild) : base(minFirmwareBuild) { }
    }
}
