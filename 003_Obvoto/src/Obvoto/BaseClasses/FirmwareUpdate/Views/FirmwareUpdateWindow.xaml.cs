/*
 * Hosts the firmware update view. The constructor initialises the supplied view model, subscribes
 * to its shutdown event and makes it the data context, which OnClosing later reads back to refuse
 * closing while the state is Shutdown, Updating or Rebooting. Pressing Escape closes the window
 * through that same check. When the view model raises its shutdown event, the window queues a
 * system power-off and then ends the application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvoto.BaseClasses.FirmwareUpdate.ViewModels;
using Obvoto.BaseClasses.FirmwareUpdate.Models;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Obvoto.BaseClasses.Localization;

namespace Obvoto.BaseClasses.FirmwareUpdate.Views
{
    /// <summary>
    ///     Interaktionslogik für FirmwareUpdateWindow.xaml
    /// </summary>
    public partial class FirmwareUpdateWindow : Window
    {
        #region Constructor

        public FirmwareUpdateWindow(FirmwareUpdateViewModel firmwareUpdateViewModel)
        {
            InitializeComponent();
            Loc.LocalizeWindow(this);

            // Init runs before the event subscription and before the DataContext is set, so
            // bindings attach to an already initialised view model.
            firmwareUpdateViewModel.Init();
            firmwareUpdateViewModel.ShutdownEvent += ShutdownSystem;
            DataContext = firmwareUpdateViewModel;

        }

        #endregion

        #region Event

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FirmwareUpdateWindow_Update.Focus();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            FirmwareUpdateViewModel firmwareUpdateViewModel = DataContext as FirmwareUpdateViewModel;

            if (firmwareUpdateViewModel != null)
            {
                switch (firmwareUpdateViewModel.FirmwareUpdateState)
                {
                    case FirmwareUpdateState.Shutdown:
                    case FirmwareUpdateState.Updating:
                    case FirmwareUpdateState.Rebooting:
                        // Cancelling here blocks both Escape and the title-bar close, while every
                        // other state falls through and closes normally.
                        e.Cancel = true;
                        break;
                }

            }
            base.OnClosing(e);
        }
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    e.Handled = true;
                    Close();
                    break;
            }
        }

        private void ShutdownSystem()
        {
            // BeginInvoke queues the work on the window's UI thread, so the event may be raised
            // from another thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Process.Start("shutdown", "/s /t 0");
                Application.Current.Shutdown();

            }));
        }

        #endregion
    }
}
