/*
 * Shows the accessories held by MainViewModel and turns clicks and slider releases into the view
 * model's async calls, each tagged Origin.UI and not awaited. Events that the view model may raise
 * off the UI thread are queued to the Dispatcher. ConnectedDevices serves as its own lock, both
 * for WPF binding and for reading it here. Closing this window shuts the whole application down.
 */
using ControlCenter.Configuration;
using ControlCenter.Helper;
using ControlCenter.Models;
using ControlCenter.ViewModels;
using Obvoto.BaseClasses.Localization;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ControlCenter.Views
{
    /// <summary>
    /// The main window: the accessories with on/off, brightness and temperature, and the buttons
    /// that open an accessory's settings, the preferences and the add-accessory window.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel viewModel;

        public MainWindow(MainViewModel viewModel)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;

            // Discovery adds accessories on other threads; WPF then takes the list's own lock.
            BindingOperations.EnableCollectionSynchronization(viewModel.ConnectedDevices, viewModel.ConnectedDevices);
            // Show comes first because the window may be hidden, then it is maximized and brought
            // to the front.
            viewModel.MaximizeRequested += () => Dispatcher.BeginInvoke(new Action(() =>
            {
                Show();
                WindowState = WindowState.Maximized;
                Activate();
            }));

            // Opens the settings window on the UI thread, passing the device and the start tab
            // through unchanged.
            viewModel.OpenSettingsRequested += (device, args) => Dispatcher.BeginInvoke(new Action(() => OpenDeviceSettings(device, args)));

            Loc.LocalizeWindow(this);
            buttonAddAccessory.ToolTip = Loc.GetString("MainWindow_buttonAddAccessory_Tooltip");
            buttonGlobalOnOff.ToolTip = Loc.GetString("MainWindow_buttonGlobalOnOff_Tooltip");
            buttonPreferences.ToolTip = Loc.GetString("MainWindow_buttonPreferences_Tooltip");
            // These keys feed the item templates. Only a non-empty lookup is stored, so a missing
            // text leaves whatever the window's resources already hold.
            foreach (var key in new[] { "WifiAccessory_Slider_Brightness", "WifiAccessory_Slider_ColorTemperature", "WifiAccessory_Button_DeviceSettings" })
            {
                var text = Loc.GetString(key);
                if (text.Length > 0)
                {
                    Resources[key] = text;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Analytics.Instance.SendEvent_ScreenView(Analytics.Screen.MainWindow);
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Ends the application, including any settings windows that are still open without a
            // dialog.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Null when the sender is not a FrameworkElement or its DataContext is not an accessory.
        /// </summary>
        private static WiFiAccessoryModel DeviceOf(object sender) => (sender as FrameworkElement)?.DataContext as WiFiAccessoryModel;

        private void OnIsOnClick(object sender, RoutedEventArgs e)
        {
            var device = DeviceOf(sender);
            if (device != null)
            {
                // An IsChecked of null counts as off.
                _ = viewModel.SetIsOnAsync(device, ((CheckBox)sender).IsChecked == true, Origin.UI);
            }
        }

        /// <summary>
        /// A slider's value goes to the accessory when the user lets it go.
        /// </summary>
        private void OnSliderChangedByUser(object sender, RoutedEventArgs e)
        {
            var slider = sender as Slider;
            var device = DeviceOf(sender);
            if (slider == null || device == null)
            {
                return;
            }

            // The slider's Tag picks the value. It is rounded first, so 42.6 becomes 43. When the
            // rounded value equals the current one, nothing is sent, for example on a release
            // without movement.
            var value = (int)Math.Round(slider.Value);
            if ((string)slider.Tag == "Brightness" && value != device.Lights.Brightness)
            {
                _ = viewModel.SetBrightnessAsync(device, value, Origin.UI);
            }
            else if ((string)slider.Tag == "Temperature" && value != device.Lights.Temperature)
            {
                _ = viewModel.SetTemperatureAsync(device, value, Origin.UI);
            }
        }

        /// <summary>
        /// Switches everything off when any light is on, else everything on.
        /// </summary>
        private void OnGlobalOnOffClick(object sender, RoutedEventArgs e)
        {
            bool anyOn;
            // Uses the same lock that the binding uses, so a discovery thread cannot change the
            // list during the scan. Hidden accessories and those without lights are ignored. If
            // every visible light is off, anyOn is false and all lights are switched on.
            lock (viewModel.ConnectedDevices)
            {
                anyOn = viewModel.ConnectedDevices.Any(d => !d.IsHidden && d.HasLights && d.Lights.IsOn);
            }
            _ = viewModel.SwitchAllLightsAsync(!anyOn, Origin.UI);
        }

        private void OnSettingsClick(object sender, RoutedEventArgs e)
        {
            var device = DeviceOf(sender);
            // The request goes through the device and comes back by way of OpenSettingsRequested
            // to OpenDeviceSettings.
            device?.RequestOpenSettings(new WiFiAccessoryOpenSettingsEventArgs { StartTab = DeviceSettingsTab.Settings });
        }

        private void OpenDeviceSettings(WiFiAccessoryModel device, WiFiAccessoryOpenSettingsEventArgs args)
        {
            // Shown without a dialog, so several settings windows can be open at once.
            new DeviceSettingsWindow(viewModel, device, args) { Owner = this }.Show();
        }

        private void OnPreferencesClick(object sender, RoutedEventArgs e)
        {
            // Modal, so the main window waits until the preferences close.
            new PreferencesWindow(viewModel) { Owner = this }.ShowDialog();
        }

        private void OnAddAccessoryClick(object sender, RoutedEventArgs e)
        {
            new AddWiFiAccessoryWindow(viewModel) { Owner = this }.ShowDialog();
        }
    }
}
