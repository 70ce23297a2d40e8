using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ControlCenter.WPF.CustomControl
{
    /// <summary>
    /// WFI問題へのWarning表示
    /// </summary>
    public class AddWifAccessoryWarningControl : Label
    {
        /// <summary>
        /// The default style key points at this type, so the control takes its template from a
        /// theme style for this class rather than from Label. Such a style must exist in the theme
        /// resources.
        /// </summary>
        static AddWifAccessoryWarningControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AddWifAccessoryWarningControl),
                new FrameworkPropertyMetadata(typeof(AddWifAccessoryWarningControl)));
        }

        /// <summary>
        /// このコントロールに割り当てる Warningタイトル
        /// </summary>
        public string WarningTitle
        {
            get { return (string)GetValue(WarningTitleProperty); }
            set { SetValue(WarningTitleProperty, value); }
        }

        /// <summary>
        /// These properties have no default value and no change callback. An unset title, image or
        /// button text is null, and the template binds them as they are.
        /// </summary>
        public static readonly DependencyProperty WarningTitleProperty =
            DependencyProperty.Register("WarningTitle", typeof(string), typeof(AddWifAccessoryWarningControl));

        /// <summary>
        /// このコントロールに割り当てる Warningの画像Uri
        /// </summary>
        public Uri WarningImageSource
        {
            get { return (Uri)GetValue(WarningImageSourceProperty); }
            set { SetValue(WarningImageSourceProperty, value); }
        }

        public static readonly DependencyProperty WarningImageSourceProperty =
            DependencyProperty.Register("WarningImageSource", typeof(Uri), typeof(AddWifAccessoryWarningControl));

        /// <summary>
        /// faqボタンが押下された時に処理する Command
        /// </summary>
        public ICommand FaqCommand
        {
            get { return (ICommand)GetValue(FaqCommandProperty); }
            set { SetValue(FaqCommandProperty, value); }
        }

        /// <summary>
        /// The command is only held here. Whatever the FAQ button in the template binds to it
        /// decides when it runs.
        /// </summary>
        public static readonly DependencyProperty FaqCommandProperty =
            DependencyProperty.Register("FaqCommand", typeof(ICommand), typeof(AddWifAccessoryWarningControl));

        /// <summary>
        /// faqボタンに表示する文字列
        /// </summary>
        public string FaqButtonText
        {
            get { return (string)GetValue(FaqButtonTextProperty); }
            set { SetValue(FaqButtonTextProperty, value); }
        }

        public static readonly DependencyProperty FaqButtonTextProperty =
            DependencyProperty.Register("FaqButtonText", typeof(string), typeof(AddWifAccessoryWarningControl));
    }
}
