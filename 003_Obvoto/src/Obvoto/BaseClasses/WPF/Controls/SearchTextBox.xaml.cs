/*
 * A search input control whose dependency properties carry the search text, a cue text, an
 * autocomplete list and three styles for its parts. The constructor loads the component, fills in
 * a localized cue and gives each instance its own empty autocomplete list. Three handlers keep the
 * cue text block in step with the input: focus hides it, losing focus shows it only when the text
 * is empty, and the button click clears the text and shows it.
 */
namespace Obvoto.BaseClasses.WPF.Controls
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

    using Obvoto.BaseClasses.Localization;

    /// <summary>
    /// A control for searching by free text
    /// </summary>
    public partial class SearchTextBox: UserControl
    {
        #region Fields
        /// <summary>
        /// Registered without metadata, so the default is null and a change runs no callback; the
        /// focus handler reads the value directly instead.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(SearchTextBox));
        public static readonly DependencyProperty CueTextProperty = DependencyProperty.Register("CueText", typeof(string), typeof(SearchTextBox));
        /// <summary>
        /// Each SearchTextBox that doesn't assign its own list gets a separate default list in its
        /// constructor, so items added through one control's default stay in that control.
        /// </summary>
        public static readonly DependencyProperty AutoCompleteListProperty = DependencyProperty.Register("AutoCompleteList", typeof(ObservableCollection<string>), typeof(SearchTextBox), new PropertyMetadata(null));
        public static readonly DependencyProperty AutoCompleteBoxStyleProperty = DependencyProperty.Register("AutoCompleteBoxStyle", typeof(Style), typeof(SearchTextBox));
        public static readonly DependencyProperty BorderStyleProperty = DependencyProperty.Register("BorderStyle", typeof(Style), typeof(SearchTextBox));
        public static readonly DependencyProperty CueTextBlockStyleProperty = DependencyProperty.Register("CueTextBlockStyle", typeof(Style), typeof(SearchTextBox));
        #endregion Fields

        #region Constructors
        public SearchTextBox()
        {
            this.InitializeComponent();
            // Set as a local value here, so a CueText assigned by the control's user after
            // construction replaces this localized default.
            this.CueText = Loc.GetString("LOCStringsSearch");
            // SetCurrentValue changes the effective value without changing its value source, so a
            // binding or style setter on AutoCompleteList is not cleared by this default.
            this.SetCurrentValue(AutoCompleteListProperty, new ObservableCollection<string>());
        }
        #endregion Constructors

        #region Properties

        public string SearchText
        {
            get
            {
                return (string)GetValue(SearchTextProperty);
            }
            set
            {
                SetValue(SearchTextProperty, value);
            }
        }

        public string CueText
        {
            get
            {
                return (string)GetValue(CueTextProperty);
            }
            set
            {
                SetValue(CueTextProperty, value);
            }
        }

        public ObservableCollection<string> AutoCompleteList
        {
            get
            {
                return (ObservableCollection<string>)GetValue(AutoCompleteListProperty);
            }
            set
            {
                SetValue(AutoCompleteListProperty, value);
            }
        }

        public Style AutoCompleteBoxStyle
        {
            get
            {
                return (Style)GetValue(AutoCompleteBoxStyleProperty);
            }
            set
            {
                SetValue(AutoCompleteBoxStyleProperty, value);
            }
        }

        public Style BorderStyle
        {
            get
            {
                return (Style)GetValue(BorderStyleProperty);
            }
            set
            {
                SetValue(BorderStyleProperty, value);
            }
        }

        public Style CueTextBlockStyle
        {
            get
            {
                return (Style)GetValue(CueTextBlockStyleProperty);
            }
            set
            {
                SetValue(CueTextBlockStyleProperty, value);
            }
        }
        #endregion Properties

        #region Methods

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clears with string.Empty rather than null, and the next line shows the cue right
            // away instead of waiting for a LostFocus, since the text is now empty.
            this.SearchText = string.Empty;
            this.CueTextBlock.Visibility = Visibility.Visible;
        }

        private void AutoCompleteBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the cue's layout space, so the control does not
            // change size while the box has focus.
            this.CueTextBlock.Visibility = Visibility.Hidden;
        }

        private void AutoCompleteBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as content here, so for example a single space keeps the
            // cue hidden after focus leaves.
            if (string.IsNullOrEmpty(this.SearchText))
            {
                this.CueTextBlock.Visibility = Visibility.Visible;
            }
        }
        #endregion Methods
    }
}
