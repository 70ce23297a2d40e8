/*
 * Maps a bool to Visibility for WPF bindings, using Hidden rather than Collapsed so that a hidden
 * element keeps its layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obvoto.BaseClasses.WPF
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Only a boxed true gives Visible. False, null or a non-bool value, whose cast throws
            // and is caught, gives Hidden.
            try
            {
                if ((bool)value == true)
                {
                    return Visibility.Visible;
                }
            }
            catch { }

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            try
            {
                // Only Visible converts back to true; Hidden, Collapsed and values of another type
                // give false.
                if ((Visibility)value == Visibility.Visible)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }
    }
}
