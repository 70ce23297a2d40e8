/*
 * An image control that acts as a button by swapping its displayed Source among up to five
 * per-state images as the mouse enters, leaves, presses and releases. The per-state images are
 * plain fields, while IsChecked is a dependency property whose change callback picks the checked
 * or normal image. With HasCheckedState set, mouse up flips IsChecked; otherwise it restores the
 * hover or normal image. Click is raised after that. On a DPI change, each state image is reloaded
 * from a URL that ImageDpiHelper picks for the inherited bestScale.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BaseClasses.UI
{
    public class ButtonImageDpiAware : ImageDpiAware
    {
        private bool hasCheckedState;
        private ImageSource normalSource;
        private ImageSource mouseOverSource;
        private ImageSource pressedSource;
        private ImageSource checkedSource;
        private ImageSource disabledSource;

        /// <summary>
        /// Two-way binding by default lets toggles made by clicks flow back to a bound source. The
        /// callback keeps Source in step whether the change comes from a click or from a binding.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
                "IsChecked",
                typeof(bool),
                typeof(ButtonImageDpiAware),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ButtonImageDpiAware)d;
            var value = (bool)e.NewValue;
            // A missing state image leaves Source as it is. For example, checking with no
            // CheckedSource keeps whatever was last shown, such as the pressed image.
            if (value && button.CheckedSource != null)
                button.Source = button.CheckedSource;
            else if (!value && button.NormalSource != null)
                button.Source = button.NormalSource;
            button.InvalidateVisual();
        }

        #region Public Definition

        /// <summary>
        /// When true, mouse up toggles IsChecked instead of restoring the hover or normal image.
        /// </summary>
        [Category("Common")]
        public bool HasCheckedState
        {
            get => hasCheckedState;
            set { hasCheckedState = value; InvalidateVisual(); }
        }

        /// <summary>
        /// These setters only store the image and invalidate. They never assign Source, so a new
        /// image appears only at the next mouse or check-state change.
        /// </summary>
        [Category("Common")]
        public ImageSource NormalSource
        {
            get => normalSource;
            set { normalSource = value; InvalidateVisual(); }
        }

        [Category("Common")]
        public ImageSource MouseOverSource
        {
            get => mouseOverSource;
            set { mouseOverSource = value; InvalidateVisual(); }
        }

        [Category("Common")]
        public ImageSource PressedSource
        {
            get => pressedSource;
            set { pressedSource = value; InvalidateVisual(); }
        }

        [Category("Common")]
        public ImageSource CheckedSource
        {
            get => checkedSource;
            set { checkedSource = value; InvalidateVisual(); }
        }

        [Category("Common")]
        public ImageSource DisabledSource
        {
            get => disabledSource;
            set { disabledSource = value; InvalidateVisual(); }
        }


        [Category("Common")]
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        /// <summary>
        /// Raised from OnMouseUp with the mouse event args, including when IsEnabled is false.
        /// </summary>
        public event RoutedEventHandler Click;

        #endregion

        #region MouseEvent

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (IsEnabled)
            {
                if (PressedSource != null)
                    Source = PressedSource;
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IsEnabled)
            {
                if (HasCheckedState)
                {
                    // The IsChecked change callback replaces the pressed image with the checked or
                    // normal image, not the hover image.
                    IsChecked = !IsChecked;
                }
                else
                {
                    // After a press and release inside the control, IsMouseOver is true, so the
                    // hover image comes back.
                    if (MouseOverSource != null && IsMouseOver)
                        Source = MouseOverSource;
                    else if (NormalSource != null)
                        Source = NormalSource;
                }
            }

            Click?.Invoke(this, e);
            base.OnMouseUp(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (IsEnabled)
            {
                // While checked, entering and leaving keep the checked image.
                if (!IsChecked)
                    if (MouseOverSource != null)
                        Source = MouseOverSource;
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (IsEnabled)
            {
                if (!IsChecked)
                    if (NormalSource != null)
                        Source = NormalSource;
            }

            base.OnMouseLeave(e);
        }

        #endregion

        #region Dpi Event

        /// <summary>
        /// The base handler runs first. Each non-null state image is then passed as its string
        /// form, which for a URI-loaded BitmapImage is that URI, to ImageDpiHelper along with
        /// bestScale. The result is reloaded into the same property. Source itself is not
        /// reassigned, so the old bitmap stays on screen until the next state change.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            if (NormalSource != null)
            {
                var normalUrl = ImageDpiHelper.GetImageUrlForDpi(bestScale, NormalSource.ToString());
                NormalSource = GetSourceForUrl(normalUrl);
            }
            if (MouseOverSource != null)
            {
                var normalUrl = ImageDpiHelper.GetImageUrlForDpi(bestScale, MouseOverSource.ToString());
                MouseOverSource = GetSourceForUrl(normalUrl);
            }
            if (PressedSource != null)
            {
                var normalUrl = ImageDpiHelper.GetImageUrlForDpi(bestScale, PressedSource.ToString());
                PressedSource = GetSourceForUrl(normalUrl);
            }
            if (CheckedSource != null)
            {
                var normalUrl = ImageDpiHelper.GetImageUrlForDpi(bestScale, CheckedSource.ToString());
                CheckedSource = GetSourceForUrl(normalUrl);
            }
            if (DisabledSource != null)
            {
                var normalUrl = ImageDpiHelper.GetImageUrlForDpi(bestScale, DisabledSource.ToString());
                DisabledSource = GetSourceForUrl(normalUrl);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// An empty URL yields null, which the callers' null checks treat as no image for that
        /// state.
        /// </summary>
        ImageSource GetSourceForUrl(string imageUrl)
        {
            if (string.IsNullOrEmpty(imageUrl))
            {
                return null;
            }
            else
            {
                // RelativeOrAbsolute accepts both pack or relative paths and full URIs returned by
                // the helper.
                var url = new Uri(imageUrl, UriKind.RelativeOrAbsolute);
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = url;
                image.EndInit();
                return image;
            }
        }

        #endregion
    }
}
