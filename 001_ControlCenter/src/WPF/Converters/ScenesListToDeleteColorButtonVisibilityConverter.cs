/*
 * Decides whether a delete-color button applies, from a show flag and the device settings view
 * model. The result is true only when the flag is set and the highlighted scene's color list has
 * more entries than its minimum.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using ControlCenter.Models;
using ControlCenter.ViewModels;

namespace ControlCenter.WPF.Converters
{
    public class ScenesListToDeleteColorButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values.Length == 2 
                && values[0] is bool showDeleteButton
                && values[1] is DeviceSettingsViewModel vm)
            {
                if(showDeleteButton)
                {
                    var sceneColorParam = vm.HighlightedScene?.Parameters
                        .OfType<SceneColorListParamModel>().FirstOrDefault();
                    // Strictly greater keeps at least Min colors after a deletion: with Min 2,
                    // three colors give true and two give false. A missing highlighted scene or
                    // color-list parameter also gives false.
                    if(sceneColorParam is not null 
                        && sceneColorParam.Colors.Count > sceneColorParam.Min)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
