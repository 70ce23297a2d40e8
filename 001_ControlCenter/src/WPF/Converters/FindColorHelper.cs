using ControlCenter.Models;
using System;
using System.Linq;
using ControlCenter.Helper.Utils;
using System.Windows.Media;

namespace ControlCenter.WPF.Converters
{
    public class FindColorHelper
    {
        enum ColorSource
        {
            TemperatureSlider,
            SingleColor,
            SceneColor
        }
        /// <summary>
        /// Expected values: [0] mode flag (false means temperature), [1] temperature brush, [2]
        /// scene model, [3] single-colour brush, [4] favourite colour.
        /// </summary>
        public static SolidColorBrush FindColor(object[] values)
        {
            var ResultColor = Brushes.White;

            var sourceType = ColorSource.TemperatureSlider;

            // A null or non-bool flag, or a true flag with two or fewer values, falls back to the
            // temperature brush.
            if (values[0] != null && values[0] is bool b)
            {
                if (!b)
                {
                    sourceType = ColorSource.TemperatureSlider;
                }
                else
                {
                    if (values.Count() > 2)
                    {
                        if (values[2] != null && values[2] is LightStripSceneModel)
                        {
                            sourceType = ColorSource.SceneColor;
                        }
                        else
                        {
                            sourceType = ColorSource.SingleColor;
                        }
                    }
                }
            }


            switch (sourceType)
            {
                case ColorSource.TemperatureSlider:

                    // "as" gives null, not white, when values[1] is not a SolidColorBrush.
                    ResultColor = values[1] as SolidColorBrush;

                    break;

                case ColorSource.SceneColor:

                    if (values.Length > 2)
                    {
                        if (values[2] is LightStripSceneModel scene)
                        {
                            // Only the first scene colour's hue and saturation are used. An empty
                            // colour list keeps white.
                            var color = scene.Colors.FirstOrDefault();
                            if (color is { })
                            {
				                ResultColor = new SolidColorBrush(ControlCenterExtensions.ColorFromHSV(color.Hue, color.Saturation, 1));
				            }
                        }
                    }

                    break;

                case ColorSource.SingleColor:
                    if(values.Length > 4)
                    {
                        if(values[4] is FavoriteColor favoriteColor)
                        {
			                // A favourite colour in values[4] takes precedence over the brush in
			                // values[3].
			                ResultColor = new SolidColorBrush(ControlCenterExtensions.ColorFromHSV(favoriteColor.Hue, favoriteColor.Saturation, 1));
                            break;
                        }
                    }

                    ResultColor = values[3] as SolidColorBrush;

					break;
            }

            return ResultColor;
        }
    }
}
