/*
 * Maps a power-on behaviour combo entry to Visibility: Collapsed when the value is null, not a
 * ComboBoxEntryPowerOnBehavior, or set to LastSetting, and Visible otherwise. Conversion is
 * one-way, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using ControlCenter.ViewModels;

namespace ControlCenter.WPF.Converters
{
	public class PowerOnBehaviorToVisibilityConverter : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			DeviceSettingsViewModel.ComboBoxEntryPowerOnBehavior entry = value as DeviceSettingsViewModel.ComboBoxEntryPowerOnBehavior;
			return ((entry == null) || (entry.PowerOnBehavior == DeviceSettingsPowerOnBehavior.LastSetting)) ?
				Visibility.Collapsed :
				Visibility.Visible;
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
