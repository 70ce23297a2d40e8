using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace ControlCenter.WPF.Converters
{
    /// <summary>
    /// 選択した色をボタンのSolidColorBrushへ変換するコンバーター
    /// </summary>
    public class ColorSourceToButtonBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The brush is returned as found. It can be null when the chosen source slot holds no
            // SolidColorBrush.
            return FindColorHelper.FindColor(values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
