/*
 * Converts a FavoriteColor, or the Color of a SceneColorParamModel, into a solid brush from its
 * hue and saturation at full brightness, and converts a picked brush back into a FavoriteColor.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;

namespace ControlCenter.WPF.Converters
{
    public class HSOneToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // White is the fallback for null, any other value type, or a SceneColorParamModel
            // whose Color is null.
            var brush = Brushes.White;
            var color = value as FavoriteColor;
            if (color == null)
            {
                SceneColorParamModel model = value as SceneColorParamModel;
                if (model != null)
                {
                    color = model.Color;
                }
            }

            if (color != null)
            {
                // The value is fixed at 1, so the color's own Brightness never darkens the swatch.
                brush = new SolidColorBrush(ControlCenterExtensions
                       .ColorFromHSV(color.Hue, color.Saturation, 1));
            }
            return brush;
        }

        /// <summary>
        /// A picked brush back to hue and saturation at full brightness; the binding's target keeps
        /// its own brightness.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a SolidColorBrush returns Binding.DoNothing, leaving the source
            // unchanged.
            return value is SolidColorBrush brush ? brush.ToFavoriteColor(FavoriteColor.MaximumBrightness) : Binding.DoNothing;
        }
    }
}
