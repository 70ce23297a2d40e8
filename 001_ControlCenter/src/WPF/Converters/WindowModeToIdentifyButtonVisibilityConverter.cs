using System;
using System.Globalization;

namespace ControlCenter.WPF.Converters
{
    using ControlCenter.ViewModels;
    using System;
    using System.Windows;
    using System.Windows.Data;

    public class WindowModeToIdentifyButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast assumes the binding source is always an AddWiFiAccessoryWindowMode;
            // a null or other type throws instead of falling back.
            var mode = (AddWiFiAccessoryWindowMode)value;
            // Only the credentials step, where an accessory is chosen, shows the identify button;
            // any other or new mode collapses it.
            switch (mode)
            {
                case AddWiFiAccessoryWindowMode.Credentials:
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// One-way converter: binding back to the source is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
