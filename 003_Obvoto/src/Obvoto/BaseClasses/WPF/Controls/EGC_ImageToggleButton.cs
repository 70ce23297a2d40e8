/*
 * Extends the WPF toggle button with several icon strings and a computed IconPath that chooses one
 * of them from the check state. Icon, CheckedIcon and UncheckedIcon are dependency properties, so
 * they can be set or bound from XAML. IconPath is a plain read-only property with no change
 * tracking of its own. The Checked and Unchecked overrides raise PropertyChanged for IconPath,
 * which lets a binding on it pick up the new icon after the button toggles. The remaining boolean
 * dependency properties are only stored, and nothing in this class reads them.
 */
namespace Obvoto.BaseClasses.WPF.Controls
{
    using System.ComponentModel;
    using System.Windows;

    public class EGC_ImageToggleButton : System.Windows.Controls.Primitives.ToggleButton, INotifyPropertyChanged
    {
        /// <summary>
        /// Fallback icon. IconPath uses it when IsChecked is null, or when the icon for the current
        /// state is null, empty or whitespace.
        /// </summary>
        public static readonly DependencyProperty IconProperty
            = DependencyProperty.Register("Icon", typeof(string), typeof(EGC_ImageToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for the CheckedIcon.
        /// </summary>
        public static readonly DependencyProperty CheckedIconProperty
            = DependencyProperty.Register("CheckedIcon", typeof(string), typeof(EGC_ImageToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for the UnCheckedIcon.
        /// </summary>
        public static readonly DependencyProperty UncheckedIconProperty
            = DependencyProperty.Register("UncheckedIcon", typeof(string), typeof(EGC_ImageToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for the TestIsPressed.
        /// </summary>
        public static readonly DependencyProperty TestIsPressedProperty
            = DependencyProperty.Register("TestIsPressed", typeof(bool), typeof(EGC_ImageToggleButton));

        /// <summary>
        /// Dependency property for the TestIsMouseOver.
        /// </summary>
        public static readonly DependencyProperty TestIsMouseOverProperty
            = DependencyProperty.Register("TestIsMouseOver", typeof(bool), typeof(EGC_ImageToggleButton));

        /// <summary>
        /// Dependency property for the button dimmed state.
        /// </summary>
        public static readonly DependencyProperty IsDimmedProperty
			= DependencyProperty.Register("IsDimmed", typeof(bool), typeof(EGC_ImageToggleButton), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to false, and no member of this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsUsingBackgroundColorProperty
            = DependencyProperty.Register("IsUsingBackgroundColor", typeof(bool), typeof(EGC_ImageToggleButton), new PropertyMetadata(false));

        public EGC_ImageToggleButton()
            : base()
        { }

        /// <summary>
        /// Computed on every read rather than stored. For example, with IsChecked true, CheckedIcon
        /// "" and Icon "a.svg", the state icon is blank, so "a.svg" is returned. Changing Icon,
        /// CheckedIcon or UncheckedIcon raises no PropertyChanged for this property, so a bound
        /// view refreshes it only on the next check or uncheck.
        /// </summary>
        public string IconPath
        {
            get
            {
                string iconPath;

                // IsChecked is a nullable bool. The pattern fails for null, which is the
                // indeterminate state of a three-state button, and that case goes straight to
                // Icon.
                if (IsChecked is bool isChecked)
                {
                    iconPath = isChecked ? CheckedIcon : UncheckedIcon;

                    if (string.IsNullOrWhiteSpace(iconPath))
                    {
                        iconPath = Icon;
                    }
                }
                else
                {
                    iconPath = Icon;
                }

                return iconPath;
            }
        }

        /// <summary>
        /// Gets or sets the button icon.
        /// </summary>
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>
        /// Gets or sets the button icon.
        /// </summary>
        public string CheckedIcon
        {
            get => (string)GetValue(CheckedIconProperty);
            set => SetValue(CheckedIconProperty, value);
        }

        /// <summary>
        /// Gets or sets the button icon.
        /// </summary>
        public string UncheckedIcon
        {
            get => (string)GetValue(UncheckedIconProperty);
            set => SetValue(UncheckedIconProperty, value);
        }

        /// <summary>
        /// Both Test properties are registered without metadata, so they default to false. Nothing
        /// in this class sets them.
        /// </summary>
        public bool TestIsPressed
        {
            get => (bool)GetValue(TestIsPressedProperty);
            set => SetValue(TestIsPressedProperty, value);
        }

        public bool TestIsMouseOver
        {
            get => (bool)GetValue(TestIsMouseOverProperty);
            set => SetValue(TestIsMouseOverProperty, value);
        }

        public bool IsDimmed
        {
            get => (bool)GetValue(IsDimmedProperty);
            set => SetValue(IsDimmedProperty, value);
        }

        public bool IsUsingBackgroundColor
        {
            get => (bool)GetValue(IsUsingBackgroundColorProperty);
            set => SetValue(IsUsingBackgroundColorProperty, value);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Base runs first, so the Checked event fires before the notification. IsChecked is
        /// already true at this point, so a binding that re-reads IconPath gets the checked icon.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            // Reload section to update icon.
            this.PropertyChanged?.Invoke(this, new(nameof(IconPath)));
        }

        /// <summary>
        /// The same pattern for unchecking. There is no override for the indeterminate state, so
        /// moving to null raises no IconPath notification.
        /// </summary>
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);

            // Reload section to update icon.
            this.PropertyChanged?.Invoke(this, new(nameof(IconPath)));
        }
    }
}
