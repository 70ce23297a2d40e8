/*
 * Event argument types for accessory actions. A base type carries a nullable Result that handlers
 * may set, and subclasses add a settings tab and firmware options, Wi-Fi info or a file path. A
 * separate type reports a changed user property with its value, origin and link flag.
 */
using ControlCenter.Configuration;
using ControlCenter.Helper;
using System;
using System.Windows.Input;

namespace ControlCenter.Models
{
    public class WiFiAccessoryEventArgs : EventArgs
    {
        public bool? Result { get; set; }
    }

    public class WiFiAccessoryOpenSettingsEventArgs : WiFiAccessoryEventArgs
    {
        public DeviceSettingsTab StartTab { get; set; }
        public FirmwareInstallBehavior FirmwareInstallBehavior { get; set; }
        public bool ExecuteFirmwareUpdateCommand { get; set; }
        /// <summary>
        /// Read once from the keyboard modifiers when the object is created, so it records whether
        /// Ctrl was held when the arguments were built, not when a handler reads them.
        /// </summary>
        public bool IsCtrlPressed { get; set; } = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
    }

    public class WiFiAccessoryEventArgsConnectToWiFi : WiFiAccessoryEventArgs
    {
        public WiFiAccessoryWiFiInfo WiFiInfo { get; set; }
    }


    public class WiFiAccessoryEventArgsFilePath : WiFiAccessoryEventArgs
    {
        public string FilePath { get; set; }
    }

    public class UserPropertyChangedEventArgs : EventArgs
    {
        public string PropertyName { get; set; }
        public object ChangedValue { get; set; }
        public Origin Origin { get; set; }
        public bool? IsAccessoryLinkEnabled { get; set; }
    }
}
