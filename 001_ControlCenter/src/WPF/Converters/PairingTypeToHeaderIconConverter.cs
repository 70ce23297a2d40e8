/*
 * Maps an accessory pairing type to a pack URI string for its header icon, returning null for None
 * or for any value that isn't a pairing type.
 */
using ControlCenter.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ControlCenter.WPF.Converters
{
    public class PairingTypeToHeaderIconConverter : IValueConverter
    {
        private const string BluetoothIcon = "pack://application:,,,/resources/icon_bluetooth.svg";
        private const string WifiIcon = "pack://application:,,,/resources/icon_wifi.svg";
        private const string GlobeIcon = "pack://application:,,,/resources/icon_globe.svg";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is not AccessoryPairingType pairingType || pairingType == AccessoryPairingType.None)
            {
                return null;
            }
            // Bluetooth gets the Bluetooth icon and AddIP the globe; every other non-None member
            // falls through to the Wi-Fi icon, including members not listed here.
            return pairingType switch
            {
                AccessoryPairingType.Bluetooth => BluetoothIcon,
                AccessoryPairingType.AddIP => GlobeIcon,
                _ => WifiIcon,
            };
        }

        /// <summary>
        /// Returning Binding.DoNothing means a two-way binding never writes an icon path back to
        /// the pairing type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
