/*
 * Picks a power-info icon URI from an operation mode's brightness percentage by stepping through
 * fixed bands. Anything that isn't an OperationMode gives an empty string instead of a URI.
 */
using ControlCenter.Models;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ControlCenter.WPF.Converters
{
    public class PowerInfoToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not OperationMode opMode)
                return string.Empty;
            Uri res;
            // Cases are tested top-down and each upper bound is inclusive, so a value takes the
            // first band it fits. For example, 20 or any negative value gives powerinfo_20, 50
            // gives powerinfo_60, 63 gives powerinfo_65, 80 gives powerinfo_80 and 81 gives
            // powerinfo_100.
            switch (opMode.BrightnessPercentage)
            {
                case <= 20:
                    res = new Uri("pack://application:,,,/resources/powerinfo_20.svg");
                    break;
                case <= 40:
                    res = new Uri("pack://application:,,,/resources/powerinfo_40.svg");
                    break;
                case <= 60:
                    res = new Uri("pack://application:,,,/resources/powerinfo_60.svg");
                    break;
                case <= 65:
                    res = new Uri("pack://application:,,,/resources/powerinfo_65.svg");
                    break;
                case <= 80:
                    res = new Uri("pack://application:,,,/resources/powerinfo_80.svg");
                    break;
                default:
                    res = new Uri("pack://application:,,,/resources/powerinfo_100.svg");
                    break;
            }
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
