/*
 * Chooses a remote-control icon from two bound values: a slot value and a flag that allows the
 * paired icons.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ControlCenter.WPF.Converters
{
    public class RemoteControlToIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any icon other than disconnected needs exactly two values and a second value of
            // true; false, null or a non-bool keeps the disconnected icon.
            bool canShowIcons = values.Length == 2 && values[1] is bool b && b;

            // A null slot with the flag set gives the plain paired icon. The strings A, B and C
            // are matched case-sensitively, and any other string or type falls through to
            // disconnected.
            if (canShowIcons && values[0] is null)
            {
                return new Uri("pack://application:,,,/resources/remotecontrol_paired.svg");
            }
            if (canShowIcons && values[0] is string s)
            {
                if (s == "A") return new Uri("pack://application:,,,/resources/remotecontrol_a.svg");
                if (s == "B") return new Uri("pack://application:,,,/resources/remotecontrol_b.svg");
                if (s == "C") return new Uri("pack://application:,,,/resources/remotecontrol_c.svg");
            }
            return new Uri("pack://application:,,,/resources/remotecontrol_disconnected.svg");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
