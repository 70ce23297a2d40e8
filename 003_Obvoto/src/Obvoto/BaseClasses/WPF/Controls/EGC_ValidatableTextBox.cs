namespace Obvoto.BaseClasses.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Models a <see cref="TextBox"/> which validates whether the text is valid, otherwise it replaces the text with its previous valid string.
    /// </summary>
    public abstract class EGC_ValidatableTextBox : TextBox
    {
        /// <summary>
        /// Last text that passed IsTextValid; restored when an edit is rejected.
        /// </summary>
        private string _ValidText;
        /// <summary>
        /// Caret position saved on each selection change, so a rejected edit puts the caret back
        /// where it was before that edit.
        /// </summary>
        private int _ValidCaretPosition;

        /// <summary>
        /// Determines if the specified <paramref name="text"/> is valid.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns><see langword="true"/> if the <paramref name="text"/> is valid; otherwise, <see langword="false"/>.
        protected abstract bool IsTextValid(string text);

        /// <summary>
        /// Initializes a new instance of the <see cref="EGC_ValidatableTextBox"/> class.
        /// </summary>
        protected EGC_ValidatableTextBox()
        {
            // Subscribed in the constructor, so validation also runs for Text set during
            // construction, before Loaded.
            TextChanged += TextChangedHandler;
            SelectionChanged += SelectionChangedHandler;
            Loaded += LoadedHandler;
        }

        /// <summary>
        /// Handles the text changing, determining whether it is valid.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Parameters that describe the event.</param>
        private void TextChangedHandler(object sender, TextChangedEventArgs e)
        {
            // Any edit, typed or set from code, must pass; a failing one is undone at once.
            bool isTextValid = IsTextValid(Text);

            if (!isTextValid)
            {
                // Detached while restoring so setting Text does not run validation again on the
                // restored text.
                TextChanged -= TextChangedHandler;
                Text = _ValidText;
                TextChanged += TextChangedHandler;

                // Detached so moving the caret does not overwrite the saved position with the
                // value being restored.
                SelectionChanged -= SelectionChangedHandler;
                CaretIndex = _ValidCaretPosition;
                SelectionChanged += SelectionChangedHandler;
                return;
            }

            _ValidText = Text;
        }

        /// <summary>
        /// Handles the caret changing.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Parameters that describe the event.</param>
        private void SelectionChangedHandler(object sender, RoutedEventArgs e) => _ValidCaretPosition = CaretIndex;

        /// <summary>
        /// Handles the <see cref="EGC_ValidatableTextBox"/> loading.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Parameters that describe the event.</param>
        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // Captures the initial text as the baseline for the first rejected edit.
            _ValidText = Text;
            _ValidCaretPosition = CaretIndex;
        }
    }
}
