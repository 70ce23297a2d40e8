/*
 * Converts between a point on a hue/saturation picker surface and a color, in both directions. A
 * mouse point is clamped to the associated element's size. Its x gives the hue (0 to 360) and its
 * y gives the saturation, which falls from top to bottom, always at full value; the result is
 * written to SelectedColor. The reverse method places the marker from the current SelectedColor.
 * Both directions subtract half the marker size so the marker is centred on the point.
 */
using ControlCenter.Helper.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ControlCenter.WPF.Behaviors
{
    public class RgbSelectionBehavior : ColorSelectionBehavior
    {
        protected override void CalculateColorAtMousePosition(Point pos)
        {
            double selectionMarkerSize = (double)Application.Current.MainWindow.FindResource("ECC_ColorPickerSelectionMarkerSize");

            double x = pos.X;
            double y = pos.Y;

            if (x < 0)
                x = 0;

            if (x > AssociatedObject.ActualWidth)
                x = AssociatedObject.ActualWidth;

            if (y < 0)
                y = 0;

            if (y > AssociatedObject.ActualHeight)
                y = AssociatedObject.ActualHeight;

            SelectedPosX = x - selectionMarkerSize / 2;
            SelectedPosY = y - selectionMarkerSize / 2;

            // Example: x at half the width gives a hue of 180. Math.Max keeps the hue at least 1,
            // so the left edge yields 1 rather than 0.
            var newHue = Math.Max(1, Math.Round((x / AssociatedObject.ActualWidth) * 360));
            // The top edge gives saturation 1 and the bottom edge gives 0.
            var newSaturation = 1.0 - (y / AssociatedObject.ActualHeight);

            var selectedColor = ControlCenterExtensions.ColorFromHSV(newHue, newSaturation, 1.0);

            // IsSettingColor is true only while SelectedColor is assigned here, and the
            // temperature flag is cleared before that assignment.
            IsSettingColor = true;
            IsTemperatureColorSelected = false;
            SelectedColor = new SolidColorBrush(selectedColor);
            IsSettingColor = false;
        }

        public override void CalculateMousePositionFromColor(SolidColorBrush color, Canvas canvas)
        {
            // The marker stays where it is when there is no color or canvas, or when a temperature
            // color is selected.
            if (SelectedColor == null || canvas == null || IsTemperatureColorSelected)
                return;

            var saturation = SelectedColor.Color.GetHSVSaturation();
            var hue = SelectedColor.Color.GetHSVHue();

            var selectionMarkerSize = (double)Application.Current.MainWindow.FindResource("ECC_ColorPickerSelectionMarkerSize");

            double x = canvas.ActualWidth * (hue / 360D);
            // Inverts the saturation mapping. For example, saturation 0.25 with a height of 200
            // gives y = 150.
            double y = -1 * saturation * canvas.ActualHeight + canvas.ActualHeight;

            if (x < 0)
                x = 0;

            if (x > AssociatedObject.ActualWidth)
                x = AssociatedObject.ActualWidth;

            if (y < 0)
                y = 0;

            if (y > AssociatedObject.ActualHeight)
                y = AssociatedObject.ActualHeight;

            SelectedPosX = x - selectionMarkerSize / 2;
            SelectedPosY = y - selectionMarkerSize / 2;
        }

        public double SelectedPosX
        {
            get { return (double)GetValue(SelectedPosXProperty); }
            set { SetValue(SelectedPosXProperty, value); }
        }

        public double SelectedPosY
        {
            get { return (double)GetValue(SelectedPosYProperty); }
            set { SetValue(SelectedPosYProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so both positions default to 0.
        /// </summary>
        public static readonly DependencyProperty SelectedPosXProperty =
            DependencyProperty.Register("SelectedPosX", typeof(double), typeof(RgbSelectionBehavior));

        public static readonly DependencyProperty SelectedPosYProperty =
            DependencyProperty.Register("SelectedPosY", typeof(double), typeof(RgbSelectionBehavior));
    }
}
