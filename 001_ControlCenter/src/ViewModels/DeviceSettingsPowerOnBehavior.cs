/*
 * Power-on behavior options; values start at 1, so 0 matches neither.
 */
namespace ControlCenter.ViewModels
{
    public enum DeviceSettingsPowerOnBehavior
    {
        LastSetting=1,
        Defaults=2,
    }
}
