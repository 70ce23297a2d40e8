/*
 * Code-behind for the modal download dialog. ShowUpdateDownloadWindow blocks in ShowDialog and
 * returns the public dialogResult field, which the controlling code sets before calling Close.
 * Once loaded, the window clears its system-menu style so the title bar has no close button.
 */
using Obvoto.BaseClasses.WPF.ViewModels;

using System;
using System.Linq;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace Obvoto.BaseClasses.WPF.Windows
{
    /// <summary>
    /// Interaktionslogik für UpdateDownloadWindow.xaml
    /// </summary>
    public partial class UpdateDownloadWindow : Window
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// Holds DialogResult.None unless it is set before the window closes.
        /// </summary>
        public System.Windows.Forms.DialogResult dialogResult;

        public UpdateDownloadWindow()
        {
            this.InitializeComponent();
        }

        public System.Windows.Forms.DialogResult ShowUpdateDownloadWindow()
        {
            this.ShowDialog();
            return this.dialogResult;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Remove Close button from window by setting appropriate style on window

            var src = new WindowInteropHelper(this);
            var wndHandle = src.Handle;

            var style = GetWindowLong(wndHandle, GWL_STYLE);
            // Masking out WS_SYSMENU removes the system menu and the title-bar close box, leaving
            // the view's button as the way to close.
            SetWindowLong(wndHandle, GWL_STYLE, style & ~WS_SYSMENU);
        }
    }
}
