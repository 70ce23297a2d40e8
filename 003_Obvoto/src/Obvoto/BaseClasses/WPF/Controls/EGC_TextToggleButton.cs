namespace Obvoto.BaseClasses.WPF.Controls
{
    using System.Windows;

    /// <summary>
    /// Models a <see cref="ToggleButton"/> with text.
    /// </summary>
    public class EGC_TextToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// Defines the <see cref="StaticColor"/> property.
        /// </summary>
        public static readonly DependencyProperty StaticColorProperty =
            DependencyProperty.Register("StaticColor", typeof(bool), typeof(EGC_TextToggleButton));

        /// <summary>
        /// Initializes a new instance of the <see cref="EGC_TextToggleButton"/> class.
        /// </summary>
        public EGC_TextToggleButton()
            : base()
        { }

        /// <summary>
        /// Gets or sets a value indicating whether to use a static icon color based on the button state.
        /// </summary>
        public bool StaticColor
        {
            // Registered with no metadata, so the default is false.
            get => (bool)GetValue(StaticColorProperty);
            set => SetValue(StaticColorProperty, value);
        }
    }
}
