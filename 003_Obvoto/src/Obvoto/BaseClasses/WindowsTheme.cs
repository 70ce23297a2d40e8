/*
 * Two theme values; Light is 0, so an unassigned WindowsTheme reads as Light.
 */
namespace Obvoto.BaseClasses
{
    public enum WindowsTheme
    {
        Light,
        Dark
    }
}
