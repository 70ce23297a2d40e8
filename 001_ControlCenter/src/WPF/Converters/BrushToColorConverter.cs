/*
 * Turns two bool flags and three brushes into one color for a multi-binding, picking the brush by
 * the flags and returning its color, or white when that brush is missing or not a SolidColorBrush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ControlCenter.WPF.Converters
{
    public class BrushToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Color returnValue = Color.FromRgb(255, 255, 255);
            SolidColorBrush selBrush;

            // If either of the first two values isn't a bool, the code falls back to the values[2]
            // brush, the same one used when the first flag is false.
            if (!(values[0] != null && values[0] is bool && values[1] != null && values[1] is bool))
                selBrush = values[2] as SolidColorBrush;
            else if ((bool)values[0] == false) // no mouseover, no selection
                selBrush = values[2] as SolidColorBrush;
            else if ((bool)values[1] == false) // mouseover, no selection
                selBrush = values[3] as SolidColorBrush;
            else
                selBrush = values[4] as SolidColorBrush; // mouseover and selection

            // If the chosen brush is absent or not solid, the result is white.
            if (selBrush is null)
                return returnValue;

            return selBrush.Color;
        }

        /// <summary>
        /// Only one-way use is supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
