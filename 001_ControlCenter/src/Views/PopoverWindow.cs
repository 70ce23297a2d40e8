using System;
using System.Windows;
using System.Windows.Input;

namespace ControlCenter.Views
{
    /// <summary>
    /// A borderless window that shows one control below an element of its owner, like a popup, and
    /// closes as soon as it loses focus. A press inside it (the start of a drag) holds it open
    /// until the release or the drop. Escape closes it as dismissed.
    /// </summary>
    public class PopoverWindow : Window
    {
        private readonly UIElement _userControl;
        private bool _isClosingStopped;
        private bool _isClosing;
        private bool _dialogResult = true;

        public event PopoverWindowClosedDelegate PopoverClosed;

        public PopoverWindow(Window owner, UIElement userControl, FrameworkElement placementTarget)
        {
            _userControl = userControl;
            Owner = owner;
            Content = userControl;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.Manual;

            // Screen pixels of the target's lower left corner, turned into the window's units.
            var corner = placementTarget.PointToScreen(new Point(0, placementTarget.ActualHeight));
            var source = PresentationSource.FromVisual(placementTarget);
            if (source?.CompositionTarget != null)
            {
                corner = source.CompositionTarget.TransformFromDevice.Transform(corner);
            }
            Left = corner.X;
            Top = corner.Y;
        }

        public void AllowPopoverClosing()
        {
            _isClosingStopped = false;
        }

        public void StopPopoverFromClosing()
        {
            _isClosingStopped = true;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (!_isClosingStopped && !_isClosing)
            {
                Close();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape && !_isClosing)
            {
                _dialogResult = false;
                Close();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            _isClosing = true;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The control is handed back free of this window, so that it can be shown again.
            Content = null;
            PopoverClosed?.Invoke(_userControl, _dialogResult);
        }
    }
}
