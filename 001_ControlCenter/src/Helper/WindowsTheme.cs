using ControlCenter.Properties;
using Microsoft.Win32;

namespace ControlCenter.Helper
{
    /// <summary>
    /// Light or dark look applied to the window.
    /// </summary>
    public enum WindowsTheme
    {
        Light,
        Dark
    }
}
