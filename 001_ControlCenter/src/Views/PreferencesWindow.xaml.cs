/*
 * Hosts PreferencesViewModel and ties it to the main view model for the window's lifetime. Update
 * checks go to MainViewModel.CheckForUpdates, and device list changes reach the view model on the
 * UI thread. Both subscriptions are removed when the window closes. InverseBooleanConverter shows
 * a "disable" setting as an enabling check box.
 */
using ControlCenter.Helper;
using ControlCenter.ViewModels;
using Obvoto.BaseClasses.Localization;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ControlCenter.Views
{
    /// <summary>
    /// The preferences, bound to PreferencesViewModel.
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        private readonly PreferencesViewModel viewModel = new PreferencesViewModel();

        public PreferencesWindow(MainViewModel mainViewModel)
        {
            InitializeComponent();
            // InitUI loads the settings into the fields without notifications, so before binding.
            viewModel.IsUIInitialized = true;
            DataContext = viewModel;
            viewModel.OnCloseWindow += Close;
            viewModel.OnCheckForUpdates += mainViewModel.CheckForUpdates;
            // Kept in a local variable so the same delegate can be removed on close.
            Action onDevicesChanged = () => Dispatcher.BeginInvoke(new Action(viewModel.NotifyConnectedDeviceListChange));
            mainViewModel.ConnectedDevicesChanged += onDevicesChanged;
            // Unsubscribing stops the main view model from keeping the closed window's view model
            // alive and calling into it.
            Closed += (s, e) =>
            {
                viewModel.OnCheckForUpdates -= mainViewModel.CheckForUpdates;
                mainViewModel.ConnectedDevicesChanged -= onDevicesChanged;
            };
            Loc.LocalizeWindow(this);
            // Set after LocalizeWindow, so this text is the one that remains.
            Title = Loc.GetString("PreferencesWindow");
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Analytics.Instance.SendEvent_ScreenView(Analytics.Screen.Preferences);
        }
    }

    /// <summary>
    /// Shows a "disable" setting as a check box that enables.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Null or non-bool input gives true, and true gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        /// <summary>
        /// Uses the same mapping back, so the binding works in both directions.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}
