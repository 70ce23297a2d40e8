/*
 * Base for canvas color pickers that keeps a SelectedColor brush and an on-canvas selection in
 * step in both directions. Mouse down captures the mouse, and it and every move with a button held
 * ask the derived class to turn the pointer position into a color; mouse up releases the capture.
 * Changes to SelectedColor, IsTemperatureColorSelected, the canvas size or its visibility go the
 * other way and ask the derived class to place the selection for the current color.
 * IsSettingColor, when true, makes both property callbacks skip that repositioning.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ControlCenter.Helper.Utils;

using Microsoft.Xaml.Behaviors;

namespace ControlCenter.WPF.Behaviors
{
    public abstract class ColorSelectionBehavior : Behavior<Canvas>
    {
        #region Properties

        #region SelectedColor (DP)

        /// <summary>
        /// Gets the value of the SelectedColor DependencyProperty
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor",
            typeof(SolidColorBrush),
            typeof(ColorSelectionBehavior),
            new PropertyMetadata(OnSourcePropertyChanged));
        
        public SolidColorBrush SelectedColor
        {
            get => (SolidColorBrush)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }
        /// <summary>
        /// Repositions only for a non-null brush while IsSettingColor is false. A first assignment
        /// always repositions, but a new brush whose color IsRgbaEqual reports as equal to the old
        /// one is ignored, so swapping in an equal copy does not move the selection.
        /// </summary>
        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newColor = e.NewValue as SolidColorBrush;
            if (d is ColorSelectionBehavior behavior && newColor != null && !behavior.IsSettingColor)
            {
                if (e.OldValue == null || e.OldValue is SolidColorBrush oldBrush && !oldBrush.Color.IsRgbaEqual(newColor.Color))
                {
                    behavior.CalculateMousePositionFromColor(newColor, behavior.AssociatedObject);
                }
            }
        }

        #endregion //SelectedColor

        #region IsTemperatureColorSelected (DP)

        /// <summary>
        /// Gets the value of the IsTemperatureColorSelected DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsTemperatureColorSelectedProperty = DependencyProperty.Register(
            "IsTemperatureColorSelected",
            typeof(bool),
            typeof(ColorSelectionBehavior),
            new PropertyMetadata(OnIsTemperatureColorSelectedPropertyChanged));

        public bool IsTemperatureColorSelected
        {
            get => (bool)GetValue(IsTemperatureColorSelectedProperty);
            set => SetValue(IsTemperatureColorSelectedProperty, value);
        }
        private static void OnIsTemperatureColorSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ColorSelectionBehavior behavior && !behavior.IsSettingColor)
            {
                // if there was no value assigned before OR the old value was false and the new is true -> re-render
                if ((e.OldValue == null || e.OldValue is bool oldValue && oldValue == false))
                {
                    // A change from true back to false does not reposition; the selection stays
                    // put until the next color, size or visibility change.
                    behavior.CalculateMousePositionFromColor(behavior.SelectedColor, behavior.AssociatedObject);
                }
            }
        }

        #endregion //IsTemperatureColorSelectedProperty

        /// <summary>
        /// If true, then when the SelectedColor or IsTemperatureColorSelected properties are changed, the new value
        /// will NOT be assigned to the selection
        /// </summary>
        /// <remarks>
        /// prevents an endless loop when assigning a new value from within the callback
        /// </remarks>
        public bool IsSettingColor { get; set; }

        #endregion //Properties

        /// <summary>
        /// These subscriptions must match the removals in OnDetaching one for one, or a detached
        /// behavior keeps reacting to the canvas.
        /// </summary>
        protected override void OnAttached()
        {
            AssociatedObject.MouseDown += OnCanvasMouseDown;
            AssociatedObject.MouseMove += OnCanvasMouseMove;
            AssociatedObject.MouseUp += OnCanvasMouseUp;
            AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
            AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseDown -= OnCanvasMouseDown;
            AssociatedObject.MouseMove -= OnCanvasMouseMove;
            AssociatedObject.MouseUp -= OnCanvasMouseUp;
            AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
            AssociatedObject.IsVisibleChanged -= AssociatedObject_IsVisibleChanged;
            base.OnDetaching();
        }


        #region Event handlers

        private void OnCanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the capture taken in OnCanvasMouseDown, so the canvas stops getting moves once
            // the button is released.
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// Runs when the canvas is hidden as well as when it is shown, and recomputes the selection
        /// from SelectedColor each time.
        /// </summary>
        private void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CalculateMousePositionFromColor(SelectedColor, AssociatedObject);
        }
        /// <summary>
        /// Recomputing on resize lets the derived class place the selection against the canvas's
        /// new dimensions.
        /// </summary>
        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateMousePositionFromColor(SelectedColor, AssociatedObject);
        }
        private void OnCanvasMouseMove(object sender, MouseEventArgs e)
        {
            // Either button held counts as dragging; hovering without a button changes nothing.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                Point mousePosition = e.GetPosition(AssociatedObject);
                CalculateColorAtMousePosition(mousePosition);
            }
        }
        private void OnCanvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing first means moves outside the canvas bounds still reach OnCanvasMouseMove
            // until mouse up, so dragging past the edge keeps updating the color.
            AssociatedObject.CaptureMouse();
            var result = AssociatedObject.Focus();
            Point mousePosition = e.GetPosition(AssociatedObject);
            CalculateColorAtMousePosition(mousePosition);
            // The event is marked handled only when Focus succeeded; otherwise it keeps routing to
            // parent elements even though a color was already picked.
            if (result == true)
            {
                e.Handled = true;
            }
        }

        #endregion // Event handlers

        /// <summary>
        /// Implemented by derived classes to turn a point in canvas coordinates into a color;
        /// called on mouse down and on each move while a button is held.
        /// </summary>
        protected abstract void CalculateColorAtMousePosition(Point pos);

        /// <summary>
        /// Inverse of CalculateColorAtMousePosition. It can receive a null SelectedColor from the
        /// size, visibility and temperature-flag paths, since only OnSourcePropertyChanged checks
        /// for null.
        /// </summary>
        public abstract void CalculateMousePositionFromColor(SolidColorBrush color, Canvas canvas);
    }
}
