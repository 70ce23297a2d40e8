using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Obvoto.BaseClasses.WPF.Controls
{
    /// <summary>
    /// Models a text box for a user to enter a <see cref="TimeSpan"/>.
    /// </summary>
    public class EGC_TimeSpanTextBox : EGC_ValidatableTextBox
    {
        /// <summary>
        /// Models the TimeSpan used as a default value.
        /// </summary>
        private static readonly TimeSpan DefaultValue = TimeSpan.Zero;

        /// <summary>
        /// Defines the <see cref="Value"/> property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(TimeSpan), typeof(EGC_TimeSpanTextBox), new PropertyMetadata(DefaultValue, ValueChangedCallback));

        /// <summary>
        /// Models a listing of valid <see cref="TimeSpan"/> sub-formats.
        /// </summary>
        private IList<string> _ValidSubFormats;

        /// <summary>
        /// Occurs when the user changes the value.
        /// </summary>
        private Action ValueChangedDelegate;

        /// <summary>
        /// Occurs when the value changes, for example, from the <see cref="TextBox.Text"/> changing.
        /// </summary>
        public event Action ValueChanged
        {
            // Explicit accessors over a private delegate so the static property callback can
            // invoke it through the instance.
            add => ValueChangedDelegate += value;
            remove => ValueChangedDelegate -= value;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the time span value.
        /// </summary>
        public TimeSpan Value
        {
            get => (TimeSpan)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets a listing of valid <see cref="TimeSpan"/> sub-formats.
        /// </summary>
        private IList<string> ValidSubFormats => _ValidSubFormats ?? (_ValidSubFormats = GetValidSubFormats());

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EGC_TimeSpanTextBox" /> class.
        /// </summary>
        public EGC_TimeSpanTextBox()
            : base() => Text = Print(DefaultValue);

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets a listing of valid sub-formats for the <see cref="TimeSpan"/> that can exist within the text box.
        /// </summary>
        private static IList<string> GetValidSubFormats()
        {
            // Produces 27 custom formats: three separators after hours, three after minutes, three
            // after seconds. For example ":" + "\:" + "" + "\:" + "." gives ":\:\:.".
            IList<string> subFormats = new List<string>();

            string[] hoursSeparators = new string[] { "", ":", "." };
            string[] minutesSeparators = new string[] { "", ":", "." };
            string[] secondsSeparators = new string[] { "", ".", ":" };
            // The escaped colon is the literal colon between hours, minutes and seconds in a
            // custom TimeSpan format.
            string delimiter = @"\:";

            foreach (string hoursSeparator in hoursSeparators)
            {
                foreach (string minutesSeparator in minutesSeparators)
                {
                    foreach (string secondsSeparator in secondsSeparators)
                    {
                        subFormats.Add(hoursSeparator + delimiter + minutesSeparator + delimiter + secondsSeparator);
                    }
                }
            }

            return subFormats;
        }

        /// <summary>
        /// Gets a string representation of a given <see cref="TimeSpan"/>.
        /// </summary>
        private static string Print(TimeSpan timeSpan)
        {
            // Zero is shown as "0:00:00.000". Hours are unpadded, and days are left out of this
            // format.
            string format = @"h\:mm\:ss\.fff";
        
            return timeSpan.ToString(format, CultureInfo.CurrentCulture);
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs on changes of the <see cref="ValueProperty"/>.
        /// </summary>
        /// <param name="uiElement">The ui element.</param>
        /// <param name="e">Parameters that describe the event.</param>
        private static void ValueChangedCallback(DependencyObject uiElement, DependencyPropertyChangedEventArgs e)
        {
            EGC_TimeSpanTextBox textBox = (EGC_TimeSpanTextBox)uiElement;

            // While the user is typing, rewriting Text would move the caret and reformat partial
            // input, so reformatting waits until focus is lost.
            if (!textBox.IsFocused)
            {
                textBox.Text = Print(textBox.Value);
            }

            // Fire the value changed event, signifying that the user changed the timespan within the text box.
            textBox.ValueChangedDelegate?.Invoke();
        }

        /// <summary>
        /// Called before the <see cref="LostFocus"/> event occurs.
        /// </summary>
        /// <param name="e">Parameters that describe the event.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            // Replaces whatever the user left with the canonical form of the last accepted value.
            Text = Print(Value);
        }

        /// <summary>
        /// Determines if the specified <paramref name="text"/> is valid.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns><see langword="true"/> if the <paramref name="text"/> is valid; otherwise, <see langword="false"/>.
        protected override bool IsTextValid(string text)
        {
            // Text matching none of the formats is rejected, and the base class then restores the
            // last valid text.
            if (!TimeSpan.TryParseExact(text, ValidSubFormats.ToArray(), CultureInfo.CurrentCulture, out TimeSpan timeSpan))
            {
                return false;
            }

            // Set the time span value.
            // Note, setting the value refreshes the text (i.e. formatting) when the text box is not focused.
            Value = timeSpan;
            return true;
        }


        #endregion
    }
}
