/*
 * Code-behind for the modal update dialog. Each of the three buttons stores a DialogResult and
 * closes: Ignore for skip, Cancel for remind later, OK for install. ShowUpdateWindow returns that
 * value after ShowDialog ends. Release notes are rendered as HTML in an embedded browser, and
 * links clicked inside them open externally instead of navigating the control.
 */
using Obvoto.BaseClasses.WPF.ViewModels;

using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Navigation;

namespace Obvoto.BaseClasses.WPF.Windows
{
    /// <summary>
    /// Interaktionslogik für UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        
        public System.Windows.Forms.DialogResult dialogResult;

        public UpdateWindow()
        {
            this.InitializeComponent();
        }

        public System.Windows.Forms.DialogResult ShowUpdateWindow()
        {
            this.ShowDialog();
            return this.dialogResult;
        }

        public void LoadReleaseNotes(String releaseNotes) 
        {
            if (!String.IsNullOrEmpty(releaseNotes))
            {
                try
                {
                    // If the browser cannot load the string, the whole release notes panel is
                    // collapsed instead of showing an empty area.
                    this.webBrowser.NavigateToString(releaseNotes);
                    this.webBrowser.Navigating += new NavigatingCancelEventHandler(this.WebBrowser_Navigating);
                }
                catch
                {
                    this.releaseNotesStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Remove Close button from window by setting appropriate style on window

            var src = new WindowInteropHelper(this);
            var wndHandle = src.Handle;

            var style = GetWindowLong(wndHandle, GWL_STYLE);
            // Masking out WS_SYSMENU removes the close box, so the dialog closes only through one
            // of its three buttons.
            SetWindowLong(wndHandle, GWL_STYLE, style & ~WS_SYSMENU);
        }

        private void ButtonSkip_Click(object sender, RoutedEventArgs e)
        {
            this.dialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.Close();
        }

        private void ButtonRemindLater_Click(object sender, RoutedEventArgs e)
        {
            this.dialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void ButtonInstall_Click(object sender, RoutedEventArgs e)
        {
            this.dialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Navigation to about:blank is let through. Any other target is cancelled so the notes
            // stay shown, and only web or mail links are handed to the shell through
            // Process.Start.
            if (!e.Uri.ToString().Equals("about:blank", StringComparison.InvariantCultureIgnoreCase))
            {
                if (IsWebLink(e.Uri))
                {
                    Process.Start(e.Uri.AbsoluteUri);
                }
                e.Cancel = true;
            }
        }

        private static bool IsWebLink(Uri uri)
        {
            // Relative URIs and schemes other than http, https and mailto return false, so the
            // handler cancels them without starting any process.
            return null != uri && uri.IsAbsoluteUri &&
                   (uri.Scheme == Uri.UriSchemeHttp ||
                    uri.Scheme == Uri.UriSchemeHttps ||
                    uri.Scheme == Uri.UriSchemeMailto);
        }
    }
}
