/*
 * Makes a slider's thumb start dragging when the pointer slides onto it with the left button
 * already held down.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BaseClasses.UI
{
    public class AdvancedSlider : Slider
    {
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// The template must be applied first, or PART_Track cannot yet be found.
			ApplyTemplate();
			(Template.FindName("PART_Track", this) as Track).Thumb.MouseEnter += new MouseEventHandler(thumb_MouseEnter);
		}

		private void thumb_MouseEnter(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && e.MouseDevice.Captured == null)
			{
				// The thumb starts a drag on MouseLeftButtonDown, so raising a synthetic one turns
				// this hover into a drag; the no-capture check skips drags that are already
				// running.
				MouseButtonEventArgs mouseButtonEventArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
				mouseButtonEventArgs.RoutedEvent = MouseLeftButtonDownEvent;
				(sender as Thumb).RaiseEvent(mouseButtonEventArgs);
			}
		}
    }
}
