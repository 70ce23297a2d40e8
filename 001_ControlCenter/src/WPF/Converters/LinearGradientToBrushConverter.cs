/*
 * Picks a solid color from a gradient at the point where a value lies between a start and an end.
 * A multi-binding supplies brush, value, start and end in that order.
 */
using ControlCenter.Views;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ControlCenter.WPF.Converters
{
    public class LinearGradientToBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Light gray is returned for fewer than four values or a non-double input, and stays
            // as the result when the first value isn't a LinearGradientBrush.
            Color color = Color.FromRgb(216, 216, 216);
            if(values.Length < 4)
            {
                return new SolidColorBrush(color);
            }
            var gradientBrush = values[0] as LinearGradientBrush;
            if(values[1] == null || values[2] == null || values[3] == null
                || !(values[1] is double) || !(values[2] is double) || !(values[3] is double))
            {
                return new SolidColorBrush(color);
            }

            double value = (double)values[1];
            double start = (double)values[2];
            double end = (double)values[3];
            if (gradientBrush != null)
            {
                var stops = gradientBrush.GradientStops;
                double range = end - start;
                // Normalizes the value to a gradient offset: value 75 between start 50 and end 100
                // gives (75 − 50) / 50 = 0.5, the middle of the stops.
                double offset = (value - start) / range;
                color = stops.GetRelativeColor(offset);
            }
            return new SolidColorBrush(color);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
