using ControlCenter.Helper;
using ControlCenter.Models;
using ControlCenter.ViewModels;
using ControlCenter.Views;
using ControlCenter.WPF.CustomControl;
using Sentry;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlCenter.Views
{
    /// <summary>
    /// Interaction logic for DeviceSettingsWindow.xaml
    /// </summary>
    public partial class DeviceSettingsWindow : Window
    {
        private readonly WiFiAccessoryOpenSettingsEventArgs _settingsArgs;
        public DeviceSettingsWindow(MainViewModel mainViewModel, WiFiAccessoryModel wifiAccessoryModel, WiFiAccessoryOpenSettingsEventArgs args)
        {
            InitializeComponent();
            Obvoto.BaseClasses.Localization.Loc.LocalizeWindow(this);
            // Kept so that OnContentRendered can act on the same open request after the window has
            // rendered.
            _settingsArgs = args;
            DataContext = new DeviceSettingsViewModel(mainViewModel, wifiAccessoryModel, args.IsCtrlPressed, args.StartTab);
        }

        /// <summary>
        /// Subscribes only when the DataContext is a DeviceSettingsViewModel; Window_Closing
        /// removes the same handlers, so the two must stay paired.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is DeviceSettingsViewModel viewModel)
            {
                viewModel.IsUIInitialized = true;
                viewModel.OnCloseWindow += ViewModel_OnCloseWindow;
                viewModel.OpenFirmwareUpdateWindow += ViewModel_OpenFirmwareUpdateWindow;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Analytics.Instance.SendEvent_ScreenView(Analytics.Screen.AccessorySettings);
        }

        /// <summary>
        /// The firmware update runs here instead of in the constructor so that it starts only after
        /// the window is shown.
        /// </summary>
        private void OnContentRendered(object sender, EventArgs e)
        {
            if (_settingsArgs.ExecuteFirmwareUpdateCommand)
            {
                if (DataContext is DeviceSettingsViewModel viewModel)
                {
                    viewModel.FirmwareUpdateCommand.Execute(_settingsArgs.FirmwareInstallBehavior);
                }
            }
        }

        /// <summary>
        /// Unhooks the view model events so that a closed window no longer receives close or
        /// firmware requests.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DataContext is DeviceSettingsViewModel viewModel)
            {
                viewModel.IsUIInitialized = false;
                viewModel.OnCloseWindow -= ViewModel_OnCloseWindow;
                viewModel.OpenFirmwareUpdateWindow -= ViewModel_OpenFirmwareUpdateWindow;
            }
        }

        private void ViewModel_OnCloseWindow()
        {
            // Raised from the discovery threads when the accessory goes away.
            Dispatcher.BeginInvoke(new Action(Close));
        }

        /// <summary>
        /// ShowDialog blocks until the update window closes, so the device check below sees the
        /// state after the update.
        /// </summary>
        private void ViewModel_OpenFirmwareUpdateWindow()
        {
            if (DataContext is not DeviceSettingsViewModel viewModel)
            {
                return;
            }

            var firmwareUpdateWindow = new Obvoto.BaseClasses.FirmwareUpdate.Views.FirmwareUpdateWindow(viewModel.FirmwareUpdateViewModel);
            firmwareUpdateWindow.Owner = this;
            firmwareUpdateWindow.ShowDialog();

            // Close this window if the device is no longer initialized.
            if (viewModel.Device?.IsInitialized != true)
            {
                Close();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is DeviceSettingsViewModel viewModel)
            {
                // Ctrl is tracked as a held state: set on KeyDown and cleared on KeyUp.
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    viewModel.IsCtrlPressed = true;
                }
                else if (e.Key == Key.Delete)
                {
                    viewModel.DeleteKeyPressed();
                }
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (DataContext is DeviceSettingsViewModel viewModel)
            {
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    viewModel.IsCtrlPressed = false;
                }
            }
        }

        /// <summary>
        /// The ListBox sits inside a Popup, which has its own root: no Window is found above it. The
        /// popup is open while the dropdown toggle is checked, so unchecking it closes the panel.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Close the dropdown panel whenever the user has selected a new scene.
            SceneDropdownToggle.IsChecked = false;
        }

        /// <summary>
        /// A double click on a scene edits its colour in a popover below the list: a colour
        /// parameter as a whole, a colour list at its first entry. Closing the popover keeps the
        /// edit, Escape discards it.
        /// </summary>
        private void OnSceneDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (DeviceSettingsViewModel)DataContext;
            var param = viewModel.HighlightedScene?.Parameters.FirstOrDefault(p => p is SceneColorParamModel || p is SceneColorListParamModel);
            if (param == null)
            {
                return;
            }

            var popover = new SceneColorPopover { DeviceSettings = viewModel, InitialSceneParam = param };
            if (param is SceneColorListParamModel colorList)
            {
                popover.InitialSceneColor = colorList.Colors.FirstOrDefault();
            }
            var popoverWindow = new PopoverWindow(this, popover, deviceScenesList);
            popoverWindow.PopoverClosed += (_, keep) => viewModel.EndSceneEdit(keep);
            popoverWindow.Show();
        }

        /// <summary>
        /// A double click on the favourite colours edits the accessory's colour in a popover, with
        /// the favourites to add to, pick from, reorder and delete.
        /// </summary>
        private void OnFavoriteColorsDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (DeviceSettingsViewModel)DataContext;
            var edit = viewModel.CreateColorEdit();
            var popover = new SceneColorPopover { DeviceSettings = viewModel, InitialSceneParam = edit };
            var popoverWindow = new PopoverWindow(this, popover, FavoriteColorsList);
            popoverWindow.PopoverClosed += (_, keep) => viewModel.EndColorEdit(edit, keep);
            popoverWindow.Show();
        }

        private void OnAiSceneGeneratorButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens as a modal dialog with this window as owner, for the currently highlighted
            // scene.
            var aiSceneGenerator = new AiSceneGeneratorWindow(this, ((DeviceSettingsViewModel)DataContext).HighlightedScene);
            aiSceneGenerator.ShowDialog();
            // A palette taken from the generator is saved and shown on the accessory.
            ((DeviceSettingsViewModel)DataContext).EndSceneEdit(true);
        }

        private void OnCopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Store copy in global object
            LightStripSceneClipboardManager.Set(((DeviceSettingsViewModel)DataContext).HighlightedScene);
        }

        private void OnPasteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = (DeviceSettingsViewModel)DataContext;
            var clipboardValue = LightStripSceneClipboardManager.Get();
            // The clipboard value is a tuple, passed to the duplicate command as a pair.
            viewModel.DuplicateSceneCommand.Execute((clipboardValue.Item1, clipboardValue.Item2));
        }

        private void OnDeleteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ((DeviceSettingsViewModel)DataContext).DeleteSceneCommand.Execute(null);
        }

        private void CanExecutePasteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var viewModel = (DeviceSettingsViewModel)DataContext;
            // Paste is offered only when the clipboard content matches the device's HasProScenes
            // kind.
            e.CanExecute = LightStripSceneClipboardManager.IsSet(viewModel.Device.Lights.HasProScenes);
        }
    }
}
