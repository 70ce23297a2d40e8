using ControlCenter.Helper;
using System.Windows;
using System.Windows.Controls;
using ControlCenter.ViewModels;
using Obvoto.BaseClasses.Localization;

namespace ControlCenter.Views
{
    /// <summary>
    /// The add-accessory window over <see cref="WiFiAccessoryConfigViewModel"/>.
    /// </summary>
    public partial class AddWiFiAccessoryWindow : Window
    {
        private readonly WiFiAccessoryConfigViewModel _viewModel;

        public AddWiFiAccessoryWindow(MainViewModel mainViewModel)
        {
            InitializeComponent();
            _viewModel = new WiFiAccessoryConfigViewModel(mainViewModel);
            _viewModel.OnCloseWindow += Close;
            DataContext = _viewModel;
            Loc.LocalizeWindow(this);
            Loaded += (sender, e) => Analytics.Instance.SendEvent_ScreenView(Analytics.Screen.AddAccessory);
            Closed += (sender, e) => _viewModel.Dispose();
        }

        /// <summary>
        /// A PasswordBox does not bind its password, so it is handed on here.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.Password = ((PasswordBox)sender).Password;
        }
    }
}
