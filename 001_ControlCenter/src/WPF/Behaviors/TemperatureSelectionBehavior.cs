using ControlCenter.Helper.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ControlCenter.WPF.Behaviors
{
    /// <summary>
    /// White picker on a horizontal strip: the left edge is the warmest white (MinimumKelvin), the
    /// right edge the coolest (MaximumKelvin), the colours in between come from ColorFromKelvin.
    /// </summary>
    public class TemperatureSelectionBehavior : ColorSelectionBehavior
    {
        public const double MinimumKelvin = 2900;
        public const double MaximumKelvin = 7000;

        protected override void CalculateColorAtMousePosition(Point pos)
        {
            double selectionMarkerSize = (double)Application.Current.MainWindow.FindResource("ECC_ColorPickerSelectionMarkerSize");

            double x = Math.Min(Math.Max(pos.X, 0), AssociatedObject.ActualWidth);
            SelectedPosX = x - selectionMarkerSize / 2;

            var kelvin = MinimumKelvin + (x / AssociatedObject.ActualWidth) * (MaximumKelvin - MinimumKelvin);

            IsSettingColor = true;
            IsTemperatureColorSelected = true;
            SelectedColor = new SolidColorBrush(ControlCenterExtensions.ColorFromKelvin(kelvin));
            IsSettingColor = false;
        }

        public override void CalculateMousePositionFromColor(SolidColorBrush color, Canvas canvas)
        {
            // An RGB colour has no spot on this strip, so the marker stays put.
            if (color == null || canvas == null || !IsTemperatureColorSelected)
                return;

            var selectionMarkerSize = (double)Application.Current.MainWindow.FindResource("ECC_ColorPickerSelectionMarkerSize");

            SelectedPosX = canvas.ActualWidth * ((KelvinFromColor(color.Color) - MinimumKelvin) / (MaximumKelvin - MinimumKelvin)) - selectionMarkerSize / 2;
        }

        /// <summary>
        /// The Kelvin value in the strip's range, in 10 K steps, whose colour lies nearest to the
        /// given one. Only hue and saturation count, as a stored colour carries its brightness apart.
        /// </summary>
        public static double KelvinFromColor(Color color)
        {
            color.ColorToHSV(out var hue, out var saturation, out var value);
            var fullColor = ControlCenterExtensions.ColorFromHSV(hue, saturation, 1);

            var bestKelvin = MinimumKelvin;
            var bestDistance = double.MaxValue;
            for (var kelvin = MinimumKelvin; kelvin <= MaximumKelvin; kelvin += 10)
            {
                var c = ControlCenterExtensions.ColorFromKelvin(kelvin);
                var distance = Math.Pow(c.R - fullColor.R, 2) + Math.Pow(c.G - fullColor.G, 2) + Math.Pow(c.B - fullColor.B, 2);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestKelvin = kelvin;
                }
            }
            return bestKelvin;
        }

        public double SelectedPosX
        {
            get { return (double)GetValue(SelectedPosXProperty); }
            set { SetValue(SelectedPosXProperty, value); }
        }

        public static readonly DependencyProperty SelectedPosXProperty =
            DependencyProperty.Register("SelectedPosX", typeof(double), typeof(TemperatureSelectionBehavior));
    }
}
