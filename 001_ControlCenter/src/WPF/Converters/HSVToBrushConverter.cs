/*
 * Converts a FavoriteColor, or the Color of a SceneColorParamModel, into a solid brush from hue,
 * saturation and brightness, with white when neither gives a color. Conversion is one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;

namespace ControlCenter.WPF.Converters
{
    public class HSVToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = Brushes.White;
            var color = value as FavoriteColor;
            if (color == null)
            {
                SceneColorParamModel model = value as SceneColorParamModel;
                if(model != null)
                {
                    color = model.Color;
                }
            }
            
            if(color != null)
            {
                // Brightness is read as a percentage and scaled to the 0–1 value range; for
                // example, Brightness 40 gives value 0.4.
                brush = new SolidColorBrush(ControlCenterExtensions
                       .ColorFromHSV(color.Hue, color.Saturation, System.Convert.ToDouble(color.Brightness) / 100));
            }
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
