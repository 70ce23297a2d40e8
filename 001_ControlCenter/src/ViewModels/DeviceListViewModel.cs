using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using ControlCenter.Configuration;
using ControlCenter.Helper.Pairing;
using ControlCenter.Models;
using Obvoto.BaseClasses.Localization;

namespace ControlCenter.ViewModels
{
    public partial class DeviceListViewModel : ObservableObject
    {
        private readonly PairingDeviceStore _deviceStore;
        private readonly Action _onHiddenDeviceSelectionChanged;
        private Timer _searchingTimer;
        private AccessoryPairingType _pairingType;
        private readonly PairingInitialHeaderState _initialHeaderState = new PairingInitialHeaderState();

        public ObservableCollection<WiFiAccessoryModel> HiddenDevices { get; } = new ObservableCollection<WiFiAccessoryModel>();

        internal DeviceListViewModel(PairingDeviceStore deviceStore, Action onHiddenDeviceSelectionChanged)
        {
            _deviceStore = deviceStore ?? throw new ArgumentNullException(nameof(deviceStore));
            // The callback is optional and is invoked only when it is non-null.
            _onHiddenDeviceSelectionChanged = onHiddenDeviceSelectionChanged;
        }

        public ObservableCollection<PairableDeviceViewModel> FilteredPairableDevices => _deviceStore.FilteredDevices;

        public bool AvailableDevicesExisting => _deviceStore.FilteredDevices.Any();

        public bool NoAvailableDevicesExisting => !_deviceStore.FilteredDevices.Any();

        public bool HasAnyDevices => _deviceStore.Devices.Any();

        public void ClearDevices()
        {
            // The store's collections back UI bindings, so clearing is posted to the UI dispatcher
            // when called from another thread. BeginInvoke returns before the clear runs. With no
            // Application or dispatcher, the clear runs inline.
            if (Application.Current?.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(ClearDevices));
                return;
            }

            _deviceStore.Clear();
        }

        /// <summary>
        /// These properties are computed from the store and raise no events of their own, so
        /// callers must invoke this after the store's contents change.
        /// </summary>
        public void NotifyDeviceListChanged()
        {
            OnPropertyChanged(nameof(FilteredPairableDevices));
            OnPropertyChanged(nameof(AvailableDevicesExisting));
            OnPropertyChanged(nameof(NoAvailableDevicesExisting));
            OnPropertyChanged(nameof(NoDevicesPanelVisibility));
            UpdateInitialHeaderState();
        }

        /// <summary>
        /// Defaults are true so no adapter or permission warning appears before the first real
        /// status arrives.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanAccessWiFiAdapter))]
        [NotifyPropertyChangedFor(nameof(WiFiAdapterAccessWarningTitle))]
        [NotifyPropertyChangedFor(nameof(WiFiAdapterAccessWarningDescription))]
        private bool _hasWiFiAccessPermissions = true;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanAccessWiFiAdapter))]
        [NotifyPropertyChangedFor(nameof(WiFiAdapterAccessWarningTitle))]
        [NotifyPropertyChangedFor(nameof(WiFiAdapterAccessWarningDescription))]
        [NotifyPropertyChangedFor(nameof(WiFiAdapterWarningTitle))]
        [NotifyPropertyChangedFor(nameof(WiFiAdapterWarningDescription))]
        [NotifyPropertyChangedFor(nameof(WiFiSettingsButtonVisibility))]
        private bool _isWiFiAdapterExisting = true;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(WiFiAdapterWarningTitle))]
        [NotifyPropertyChangedFor(nameof(WiFiAdapterWarningDescription))]
        [NotifyPropertyChangedFor(nameof(WiFiSettingsButtonVisibility))]
        private bool _isWiFiEnabled = true;

        internal bool IsWiFiAdapterMissing => !IsWiFiAdapterExisting;

        public string WiFiAdapterWarningTitle => IsWiFiAdapterMissing
            ? Loc.GetString("AddWifiAccessoryWindow_WiFiMissingTitle")
            : Loc.GetString("AddWifiAccessoryWindow_WiFiDisabledTitle");

        public string WiFiAdapterWarningDescription => IsWiFiAdapterMissing
            ? Loc.GetString("AddWifiAccessoryWindow_WiFiMissingDescription")
            : Loc.GetString("AddWifiAccessoryWindow_WiFiDisabledDescription");

        public Visibility WiFiSettingsButtonVisibility => IsWiFiAdapterMissing
            ? Visibility.Collapsed
            : Visibility.Visible;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BluetoothAdapterWarningVisibility))]
        [NotifyPropertyChangedFor(nameof(NoDevicesPanelVisibility))]
        [NotifyPropertyChangedFor(nameof(BluetoothAdapterWarningTitle))]
        [NotifyPropertyChangedFor(nameof(BluetoothAdapterWarningDescription))]
        [NotifyPropertyChangedFor(nameof(BluetoothSettingsButtonVisibility))]
        private bool _isBluetoothAdapterAvailable = true;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BluetoothAdapterWarningTitle))]
        [NotifyPropertyChangedFor(nameof(BluetoothAdapterWarningDescription))]
        [NotifyPropertyChangedFor(nameof(BluetoothSettingsButtonVisibility))]
        private PairingMessageKey? _bluetoothAdapterStatusMessageKey;

        /// <summary>
        /// A null message key counts as "not missing", so the disabled title and text and the
        /// settings button are shown.
        /// </summary>
        internal bool IsBluetoothAdapterMissing =>
            BluetoothAdapterStatusMessageKey == PairingMessageKey.ErrorNoAdapter
            || BluetoothAdapterStatusMessageKey == PairingMessageKey.ErrorNoBluetoothAdapter;

        public string BluetoothAdapterWarningTitle => IsBluetoothAdapterMissing
            ? Loc.GetString("AddWifiAccessoryWindow_BluetoothMissingTitle")
            : Loc.GetString("AddWifiAccessoryWindow_BluetoothDisabledTitle");

        public string BluetoothAdapterWarningDescription => IsBluetoothAdapterMissing
            ? Loc.GetString("AddWifiAccessoryWindow_BluetoothMissingDescription")
            : Loc.GetString("AddWifiAccessoryWindow_BluetoothDisabledDescription");

        public Visibility BluetoothSettingsButtonVisibility => IsBluetoothAdapterMissing
            ? Visibility.Collapsed
            : Visibility.Visible;

        public bool CanAccessWiFiAdapter => HasWiFiAccessPermissions && IsWiFiAdapterExisting;

        /// <summary>
        /// When permission is granted, the title assumes a missing adapter is the reason access
        /// failed.
        /// </summary>
        public string WiFiAdapterAccessWarningTitle => HasWiFiAccessPermissions
            ? Loc.GetString("AddWifiAccessoryWindow_NoWiFiAdapterWarningTitle")
            : Loc.GetString("AddWifiAccessoryWindow_NoWiFiPermissionsWarningTitle");

        public string WiFiAdapterAccessWarningDescription => HasWiFiAccessPermissions
            ? Loc.GetString("AddWifiAccessoryWindow_NoWiFiAdapterWarning")
            : Loc.GetString("AddWifiAccessoryWindow_NoWiFiPermissionsWarning");

        public string NoWiFiInitialAddIpExplanation => App.AppSettings.DeviceDiscovery_EnableDiscovery
            ? Loc.GetString("AddWifiAccessoryWindow_AddIpManuallyInitialDescription")
            : Loc.GetString("AddWifiAccessoryWindow_AddIpManuallyNonBonjour");

        private bool IsWiFiFlowSelected => _pairingType == AccessoryPairingType.WiFi;
        private bool IsBleFlowSelected => _pairingType == AccessoryPairingType.Bluetooth;

        /// <summary>
        /// A missing adapter or a disabled Wi-Fi shows this warning. IsWiFiEnabled also changes
        /// the title and description.
        /// </summary>
        public Visibility WiFiAdapterWarningVisibility =>
            IsWiFiFlowSelected && (!IsWiFiAdapterExisting || !IsWiFiEnabled)
                ? Visibility.Visible
                : Visibility.Collapsed;

        public Visibility BluetoothAdapterWarningVisibility =>
            IsBleFlowSelected && !IsBluetoothAdapterAvailable
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// In the Bluetooth flow with no usable adapter, this panel stays collapsed so that only
        /// the adapter warning shows. No such rule applies in the Wi-Fi flow.
        /// </summary>
        public Visibility NoDevicesPanelVisibility =>
            NoAvailableDevicesExisting
            && (!IsBleFlowSelected || IsBluetoothAdapterAvailable)
                ? Visibility.Visible
                : Visibility.Collapsed;

        public void OnPairingTypeChanged(AccessoryPairingType pairingType)
        {
            // The visibility properties read _pairingType, so it has to be assigned before their
            // change notifications are raised.
            _pairingType = pairingType;
            OnPropertyChanged(nameof(WiFiAdapterWarningVisibility));
            OnPropertyChanged(nameof(BluetoothAdapterWarningVisibility));
            OnPropertyChanged(nameof(NoDevicesPanelVisibility));
            UpdateInitialHeaderState();

            _deviceStore.ApplyFilter(pairingType);
        }

        [ObservableProperty]
        private string _noDevicesWarningTitle = Loc.GetString("AddWifiAccessoryWindow_NoDevicesWarningTitle");

        public string NoDevicesWarning => Loc.GetString("AddWifiAccessoryWindow_NoDevicesWarning");

        [ObservableProperty]
        private Visibility _noDevicesWarningsVisibility = Visibility.Hidden;

        public string InitialHeaderTitle => _initialHeaderState.Title;

        public bool InitialHeaderUsesFailureIcon => _initialHeaderState.UseFailureIcon;

        /// <summary>
        /// The header gets all three visibility flags and their titles, plus a fallback explanation
        /// text. It raises no events itself, so both header properties are notified afterwards.
        /// </summary>
        public void UpdateInitialHeaderState()
        {
            _initialHeaderState.Update(
                BluetoothAdapterWarningVisibility == Visibility.Visible,
                WiFiAdapterWarningVisibility == Visibility.Visible,
                NoDevicesPanelVisibility == Visibility.Visible,
                BluetoothAdapterWarningTitle,
                WiFiAdapterAccessWarningTitle,
                NoDevicesWarningTitle,
                Loc.GetString("AddWifiAccessoryWindow_ExplanationText"));

            OnPropertyChanged(nameof(InitialHeaderTitle));
            OnPropertyChanged(nameof(InitialHeaderUsesFailureIcon));
        }

        /// <summary>
        /// Any running timer is stopped first, so only one countdown exists and an older one cannot
        /// flip the title back after a restart.
        /// </summary>
        public void StartSearchingTimer()
        {
            StopSearchingTimer();
            NoDevicesWarningTitle = Loc.GetString("AddWifiAccessoryWindow_SearchingDevices");
            NoDevicesWarningsVisibility = Visibility.Hidden;
            _searchingTimer = new Timer(Globals.WiFiDiscoverySearchInterval.TotalMilliseconds);
            _searchingTimer.Elapsed += SearchingTimer_Elapsed;
            _searchingTimer.Start();
        }

        public void StopSearchingTimer()
        {
            if (_searchingTimer != null)
            {
                // Unsubscribing before Stop keeps a tick that is already queued from changing the
                // title after the timer has been stopped.
                _searchingTimer.Elapsed -= SearchingTimer_Elapsed;
                _searchingTimer.Stop();
                _searchingTimer.Dispose();
                _searchingTimer = null;
            }
        }

        /// <summary>
        /// The timer's AutoReset is left at its default of true, so stopping it here makes the
        /// switch from "searching" to "no devices found" happen once per StartSearchingTimer call.
        /// A tick from a timer that is no longer the current one is ignored, which also covers
        /// StopSearchingTimer having cleared the field before this handler ran.
        /// </summary>
        private void SearchingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!ReferenceEquals(sender, _searchingTimer))
            {
                return;
            }

            NoDevicesWarningTitle = Loc.GetString("AddWifiAccessoryWindow_NoDevicesWarningTitle");
            NoDevicesWarningsVisibility = Visibility.Visible;
            (sender as Timer)?.Stop();
        }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsSelectedHiddenItemExisting))]
        private WiFiAccessoryModel _selectedHiddenDevice;

        public bool IsSelectedHiddenItemExisting => SelectedHiddenDevice != null;

        public void NotifyWiFiState()
        {
            OnPropertyChanged(nameof(AvailableDevicesExisting));
            OnPropertyChanged(nameof(NoAvailableDevicesExisting));
            OnPropertyChanged(nameof(WiFiAdapterWarningVisibility));
            UpdateInitialHeaderState();
        }

        partial void OnIsWiFiAdapterExistingChanged(bool value)
        {
            NotifyWiFiState();
        }

        partial void OnIsWiFiEnabledChanged(bool value)
        {
            NotifyWiFiState();
        }

        /// <summary>
        /// Warning and panel visibility are already notified through the attributes. The header is
        /// recalculated here because it reads them.
        /// </summary>
        partial void OnIsBluetoothAdapterAvailableChanged(bool value)
        {
            UpdateInitialHeaderState();
        }

        /// <summary>
        /// The header takes the no-devices title, so the searching/no-devices switch must also
        /// refresh it.
        /// </summary>
        partial void OnNoDevicesWarningTitleChanged(string value)
        {
            UpdateInitialHeaderState();
        }

        partial void OnSelectedHiddenDeviceChanged(WiFiAccessoryModel value)
        {
            _onHiddenDeviceSelectionChanged?.Invoke();
        }
    }
}
