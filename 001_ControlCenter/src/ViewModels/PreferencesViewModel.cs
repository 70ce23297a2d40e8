/*
 * View model for a preferences window that edits working copies of stored settings. Setting
 * IsUIInitialized to true loads those copies from App.AppSettings and the main view model. Each
 * setter that changes a copy calls CheckForChanges, which recomputes SettingsChanged against the
 * stored values. The save-and-close and apply commands write the copies back through SaveSettings,
 * while cancel only raises OnCloseWindow. IsGroupingEnabled and IsHiddenAccessoryExisting are read
 * live from the main window's MainViewModel, and NotifyConnectedDeviceListChange re-raises them
 * when the device list changes.
 */
namespace ControlCenter.ViewModels
{
    using ControlCenter.Configuration;
    using Obvoto.BaseClasses.WPF;
    using System;

    public class PreferencesViewModel : NotifiableData
    {
        private bool isUIInitialized;
        /// <summary>
        /// This field and the ones below are working copies: InitUI fills them from the stored
        /// settings and SaveSettings writes them back.
        /// </summary>
        private string currentSoftwareVersion = "";
        public bool automaticallyCheckForUpdates = true;
        public bool disableWindowsNotifications = false;
        private bool isGrouped = false;
        public bool _switchOffAccessoriesOnSuspend = false;
        /// <summary>
        /// True while any working copy differs from its stored value; InitUI and OnApply reset it
        /// to false.
        /// </summary>
        private bool settingsChanged;

        private readonly RelayCommand saveAndCloseWindowCommand;
        private readonly RelayCommand cancelAndCloseWindowCommand;
        private readonly RelayCommand applyComannd;
        private RelayCommand openLicensesFolderCommand;
        private readonly RelayCommand checkForUpdatesComannd;
        private readonly RelayCommand revealHiddenDevicesCommand;

        /// <summary>
        /// Raised without arguments to ask the view to close; both save-and-close and cancel raise
        /// it, and only when a handler is attached.
        /// </summary>
        public event Action? OnCloseWindow;
        public event MainViewModel.SoftwareUpdateDelegate? OnCheckForUpdates;

        public bool IsUIInitialized
        {
            get => this.isUIInitialized;
            set
            {
                // InitUI runs only when the value actually changes to true. Assigning true while
                // it is already true does nothing, and assigning false leaves the copies as they
                // are.
                if (this.SetProperty(ref this.isUIInitialized, value) && this.isUIInitialized)
                {
                    this.InitUI();
                }
            }
        }
        public string CurrentSoftwareVersion
        {
            get => this.currentSoftwareVersion;
            set => this.SetProperty(ref this.currentSoftwareVersion, value);
        }
        public bool AutomaticallyCheckForUpdates
        {
            get => this.automaticallyCheckForUpdates;
            set
            {
                // SetProperty returns false for an unchanged value, so assigning the same value
                // skips CheckForChanges and SettingsChanged stays as it was.
                if (this.SetProperty(ref this.automaticallyCheckForUpdates, value))
                {
                    this.CheckForChanges();
                }
            }
        }
        public bool DisableWindowsNotifications
        {
            get => this.disableWindowsNotifications;
            set
            {
                if (this.SetProperty(ref this.disableWindowsNotifications, value))
                {
                    this.CheckForChanges();
                }
            }
        }
        public bool IsGrouped
        {
            get => this.isGrouped;
            set
            {
                if (this.SetProperty(ref this.isGrouped, value))
                {
                    this.CheckForChanges();
                }
            }
        }
        public bool IsGroupingEnabled
        {
            get
            {
                bool isGroupingEnabled = false;

                // Returns false when the main window's data context is not a MainViewModel.
                if (System.Windows.Application.Current.MainWindow.DataContext is MainViewModel mainViewModel)
                {
                    lock (mainViewModel.ConnectedDevices)
                    {
                        if (mainViewModel.ConnectedDevices != null)
                        {
                            // Grouping is offered only with at least two visible connected
                            // devices; a count of 1 gives false.
                            isGroupingEnabled = mainViewModel.VisibileConnectedDevicesCount > 1;
                        }
                    }
                }
                return isGroupingEnabled;
            }
        }
        public bool IsHiddenAccessoryExisting
        {
            get
            {
                bool isHiddenAccessoryExisting = false;

                if (System.Windows.Application.Current.MainWindow.DataContext is MainViewModel mainViewModel)
                {
                    // Locks the same ConnectedDevices object that IsGroupingEnabled locks while it
                    // reads.
                    lock (mainViewModel.ConnectedDevices)
                    {
                        isHiddenAccessoryExisting = mainViewModel.IsHiddenConnectedDeviceExisting;
                    }
                }

                return isHiddenAccessoryExisting;
            }
        }

        public bool SwitchOffAccessoriesOnSuspend
        {
            get => this._switchOffAccessoriesOnSuspend;
            set
            {
                if (this.SetProperty(ref this._switchOffAccessoriesOnSuspend, value))
                {
                    this.CheckForChanges();
                } 
            }
        }

        public bool SettingsChanged
        {
            get => this.settingsChanged;
            set => this.SetProperty(ref this.settingsChanged, value);
        }

        public RelayCommand SaveAndCloseWindowCommand => this.saveAndCloseWindowCommand;
        public RelayCommand CancelAndCloseWindowCommand => this.cancelAndCloseWindowCommand;
        public RelayCommand ApplyCommand => this.applyComannd;
        public RelayCommand OpenLicensesFolderCommand => this.openLicensesFolderCommand;
        public RelayCommand CheckForUpdatesCommand => this.checkForUpdatesComannd;
        public RelayCommand RevealHiddenDevicesCommand => this.revealHiddenDevicesCommand;
        public RelayCommand OpenSwitchOffAccessoriesOnSuspendFAQCommand { get; }

        /// <summary>
        /// Joins the directory of the executing assembly with Globals.LICENSES_FOLDER and hands
        /// that path to Process.Start.
        /// </summary>
        private void OpenLicensesFolder()
            => System.Diagnostics.Process.Start(
                System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(
                        System.Reflection.Assembly.GetExecutingAssembly().Location)!,
                        Globals.LICENSES_FOLDER));

        /// <summary>
        /// Each command wraps one private handler and is created once, here.
        /// </summary>
        public PreferencesViewModel()
        {
            this.saveAndCloseWindowCommand = new RelayCommand(this.OnSaveAndCloseWindow);
            this.cancelAndCloseWindowCommand = new RelayCommand(this.OnCancelAndCloseWindow);
            this.applyComannd = new RelayCommand(this.OnApply);
            this.openLicensesFolderCommand = new RelayCommand(this.OpenLicensesFolder);
            this.checkForUpdatesComannd = new RelayCommand(this.CheckForUpdates);
            this.revealHiddenDevicesCommand = new RelayCommand(this.OnRevealHiddenDevices);
            this.OpenSwitchOffAccessoriesOnSuspendFAQCommand = new RelayCommand(this.OnOpenSwitchOffAccessoriesOnSuspendFAQCommand);
        }

        ~PreferencesViewModel()
        {
        }

        private void OnSaveAndCloseWindow()
        {
            App.TraceLine(System.Diagnostics.TraceLevel.Info, "Save settings and close window");

            // Saves first, so the stored settings already hold the working copies when close
            // handlers run.
            this.SaveSettings();

            if (this.OnCloseWindow != null)
            {
                this.OnCloseWindow.Invoke();
            }
        }

        private void OnCancelAndCloseWindow()
        {
            App.TraceLine(System.Diagnostics.TraceLevel.Info, "Close window");

            // Closes without SaveSettings, so the stored settings keep their previous values.
            if (this.OnCloseWindow != null)
            {
                this.OnCloseWindow.Invoke();
            }
        }

        private void OnApply()
        {
            App.TraceLine(System.Diagnostics.TraceLevel.Info, "Apply");

            this.SaveSettings();
            // After saving, the stored values equal the copies, so false matches what
            // CheckForChanges would now compute.
            this.SettingsChanged = false;
        }

        private void CheckForUpdates()
        {
            App.TraceLine(System.Diagnostics.TraceLevel.Info, "Check for updates");

            // The handler is raised inside ActionHelper.ExecuteAsync and receives the beta-version
            // flag from the stored settings.
            BaseClasses.ActionHelper.ExecuteAsync(() =>
            {
                if (this.OnCheckForUpdates != null)
                {
                    this.OnCheckForUpdates.Invoke(App.AppSettings.AutoUpdate_CheckForBetaVersions, true, true, true, false);
                }
            });
        }

        private void OnRevealHiddenDevices()
        {
            App.TraceLine(System.Diagnostics.TraceLevel.Info, "Reveal hidden devices");

            if (System.Windows.Application.Current.MainWindow.DataContext is MainViewModel mainViewModel)
            {
                mainViewModel.RevealHiddenDevices();
                // The reveal changes whether any hidden device exists, so the binding is told to
                // re-read the property.
                this.NotifyPropertyChanged(nameof(this.IsHiddenAccessoryExisting));
            }
        }

        private void OnOpenSwitchOffAccessoriesOnSuspendFAQCommand()
        {
            Globals.HelpLink.Open("ecchelp_auto_switch_off_accessories");
        }

        /// <summary>
        /// Neither property has a backing field, so bindings update only when these notifications
        /// are raised.
        /// </summary>
        public void NotifyConnectedDeviceListChange()
        {
            this.NotifyPropertyChanged(nameof(this.IsHiddenAccessoryExisting));
            this.NotifyPropertyChanged(nameof(this.IsGroupingEnabled));
        }

        private string GetProductVersion()
        {
            var currentSoftwareVersion = "";

            try
            {
                var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                currentSoftwareVersion = $"Obvoto Control Center {assemblyName.Version.Major}.{assemblyName.Version.Minor}.{assemblyName.Version.Build} ({assemblyName.Version.Revision})";
            }
            catch
            {   
            }

            return currentSoftwareVersion;
        }

        private void InitUI()
        {
            App.TraceLine(System.Diagnostics.TraceLevel.Info, "Initialize UI");

            // Assigns fields rather than properties, so loading does not trigger CheckForChanges.
            this.currentSoftwareVersion = this.GetProductVersion();
            this.automaticallyCheckForUpdates = App.AppSettings.AutoUpdate_CheckForUpdates;
            this.disableWindowsNotifications = App.AppSettings.Application_DisableWindowsNotifications;
            this._switchOffAccessoriesOnSuspend = App.AppSettings.Application_SwitchOffAccessoriesOnSuspend;
            this.isGrouped = App.CurrentApp.MainViewModel.IsGrouped;

            // Cleared because the copies now match the stored values.
            this.settingsChanged = false;
        }

        private void SaveSettings()
        {
            // Save the settings values in the Control Center app settings obj
            App.AppSettings.AutoUpdate_CheckForUpdates = this.automaticallyCheckForUpdates;
            App.AppSettings.Application_DisableWindowsNotifications = this.disableWindowsNotifications;
            App.AppSettings.Application_SwitchOffAccessoriesOnSuspend = this.SwitchOffAccessoriesOnSuspend;

            // Set the interval value of the timer that checks for updates
            App.CurrentApp.MainViewModel.IsNewUpdateAvailable(App.AppSettings.AutoUpdate_CheckForBetaVersions, false, !App.AppSettings.AutoUpdate_CheckForUpdates);
            // Grouping is kept on MainViewModel rather than in AppSettings, and is set before the
            // settings file is saved.
            App.CurrentApp.MainViewModel.IsGrouped = this.isGrouped;

            // Save the settings in the config file
            App.AppSettings.SaveSettings();
        }

        private void CheckForChanges()
        {
            // The first mismatch sets true, and only when all four copies match does it become
            // false. Example: turning the update check off and then on again makes every
            // comparison equal, so it goes back to false.
            if (App.AppSettings.AutoUpdate_CheckForUpdates != this.automaticallyCheckForUpdates)
            {
                this.SettingsChanged = true;
            }
            else if (App.AppSettings.Application_DisableWindowsNotifications != this.disableWindowsNotifications)
            {
                this.SettingsChanged = true;
            }
            else if (App.CurrentApp.MainViewModel.IsGrouped != this.isGrouped)
            {
                this.SettingsChanged = true;
            }
            else if (App.AppSettings.Application_SwitchOffAccessoriesOnSuspend != this.SwitchOffAccessoriesOnSuspend)
            {
                this.SettingsChanged = true;
            }
            else
            {
                this.SettingsChanged = false;
            }
        }
    }
}
