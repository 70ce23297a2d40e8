using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ControlCenter.WPF.Converters
{
    /// <summary>
    /// 選択した色をスライダの値に変換するコンバーター
    /// スライダーの値が変更されたタイミングではなく、選択した色が変更されたタイミングで変更する必要がある
    /// </summary>
    public class ColorSourceToSliderColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // White is the fallback when no brush is found. A Color is returned, not a brush, so
            // the target must take a Color. The conversion is one-way.
            Color ResultColor = Color.FromRgb(0xFF, 0xFF, 0xFF);

            var FoundBrush = FindColorHelper.FindColor(values);

            if(FoundBrush is { })
            {
                ResultColor = FoundBrush.Color;
            }

            return ResultColor;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
