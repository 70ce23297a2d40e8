using Obvoto.BaseClasses.FirmwareUpdate.Models;
using System;
using System.IO;
using System.Windows;
using Obvoto.BaseClasses.Localization;
using Device = Obvoto.BaseClasses.FirmwareUpdate.Models.Device;
using System.Diagnostics;

namespace ControlCenter.ViewModels
{
    using ControlCenter.Configuration;
    using ControlCenter.Helper;
    using ControlCenter.Helper.Utils;
    using ControlCenter.Models;
    using System.Linq;

    /// <summary>
    /// Custom FirmwareUpdateViewModel for ViewModels.FirmwareUpdate.FirmwareUpdateViewView
    /// </summary>
    public class FirmwareUpdateViewModel_CC : Obvoto.BaseClasses.FirmwareUpdate.ViewModels.FirmwareUpdateViewModel
    {
        /// <summary>
        /// Battery threshold in percent. A level of 19.5 fails the check and 20 passes. The same
        /// value is also formatted into the low-battery message.
        /// </summary>
        const double MinimumBatteryPercentage = 20;

        /// <summary>
        /// The base class gets an empty Device and placeholder firmware infos ("", -1), which the
        /// body below fills in. Installation is automatic only for InstallAutomatically.
        /// </summary>
        public FirmwareUpdateViewModel_CC(WiFiAccessoryModel model, FirmwareInstallBehavior installBehavior)
            : base(new Device(),
                 new Obvoto.BaseClasses.FirmwareUpdate.Models.FirmwareInfo("", -1),
                 new Obvoto.BaseClasses.FirmwareUpdate.Models.FirmwareInfo("", -1),
                 string.Empty, installBehavior == FirmwareInstallBehavior.InstallAutomatically)
        {
            _model = model;

            Device.device.DeviceID = model.UniqueID;
            Device.device.DisplayName = model.DisplayName;

            Device.fwInfoDevice.FirmwareVersion = _model.Common.AccessoryInfo.FirmwareVersion;
            Device.fwInfoDevice.FirmwareBuildNumber = (int)_model.Common.AccessoryInfo.FirmwareBuildNumber;

            // Downgrades are allowed only when the user picks the file, so any chosen image can be
            // flashed.
            isDowngradeAllowed = (installBehavior == FirmwareInstallBehavior.AskForFilePath);

            App.TraceLine(TraceLevel.Info, "Start Firmware update for " + _model.DeviceName);

            if (installBehavior == FirmwareInstallBehavior.AskForFilePath)
            {
                // Returns null when the dialog is cancelled. PrepareFirmwareUpdate then fails
                // because File.Exists is false for a null path.
                this.firmwareUpdateFilePath = GetFilePathFromDialog();
            }
            else
            {
                this.firmwareUpdateFilePath = GetFirmwareFilePath();
            }

            App.TraceLine(TraceLevel.Verbose, "Using firmware file path: " + this.firmwareUpdateFilePath);

            string version;
            int buildNumber;
            // If the version cannot be read, fwInfoUpdate keeps the placeholder "" and -1.
            if (Firmware.GetFirmwareVersionFromFile(this.firmwareUpdateFilePath, out version, out buildNumber, true))
            {
                App.TraceLine(TraceLevel.Info, $"New firmware: {version} ({buildNumber})");

                this.fwInfoUpdate.FirmwareVersion = version;
                this.fwInfoUpdate.FirmwareBuildNumber = buildNumber;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device requires a device reboot to apply the firmware update
        /// </summary>
        public override bool RequiresReboot => true;

        /// <summary>
        /// Executes the firmware update.
        /// </summary>
        /// <returns>true if the device needs to be removed</returns>
        public override bool ExecuteFirmwareUpdate()
        {
            FirmwareUpdateState = FirmwareUpdateState.ApplyingFirmwareUpdate;

            bool deviceNeedsToBeRemoved = false;

            // Blocks the calling thread, polling every 200 ms with no timeout, until the model
            // reports the transfer is no longer active.
            while (_model.FirmwareUpdateActive)
            {
                System.Threading.Thread.Sleep(200);
                FirmwareUpdateProgressPercent = _model.FirmwareUpdateProgressPercent;
            }

            // Progress is forced to 100 even when the update failed. The success flag decides the
            // final state.
            FirmwareUpdateProgressPercent = 100;
            FirmwareUpdateState = _model.FirmwareUpdateIsSuccessfullyFinished ? FirmwareUpdateState.SuccessfullyFinished : FirmwareUpdateState.Failed;

            App.TraceLine(TraceLevel.Info, $"Firmware updating done: {FirmwareUpdateState}");

            // This method never requests device removal.
            return deviceNeedsToBeRemoved;
        }

        /// <summary>
        /// Returns a value indicating if the device completed the update and is again available to the user
        /// Called after the execution of the firmware update. Can be used to check for a device reboot or a driver becoming available
        /// </summary>
        bool _isAvailableAgain = false;
        public override bool IsDeviceAvailableAgain()
        {
            return _isAvailableAgain;
        }

        /// <summary>
        /// Prepares the firmware for the update such as transferring the firmware image to the device (if required by device)
        /// </summary>
        public override bool PrepareFirmwareUpdate()
        {
            if (!HasAccessoryEnoughBattery())
            {
                App.TraceLine(TraceLevel.Error, _model.DeviceName + " does not have enough battery for firmware update");
                CustomErrorMessage = string.Format(Loc.GetString("DeviceSettings_FirmwareUpdateLowBattery_Text"), MinimumBatteryPercentage, _model.DisplayName);
                // Low battery is reported with the same state as a missing file. The specific
                // reason is carried in CustomErrorMessage.
                FirmwareUpdateState = FirmwareUpdateState.FailedUpdateFilePathNotFound;
                return false;
            }

            if (!File.Exists(firmwareUpdateFilePath))
            {
                App.TraceLine(TraceLevel.Error, "Firmware update file not found (" + firmwareUpdateFilePath + ")");
                FirmwareUpdateState = FirmwareUpdateState.FailedUpdateFilePathNotFound;
                return false;
            }

            bool result = true;
            int updateTimeoutSecs = 60;

            // Starts the upload. The model's flags below are the only feedback this class reads.
            var upload = _model.Common.PutFirmwareUpdate(firmwareUpdateFilePath);

            // Waits until the model marks the update active, so the initializing check below does
            // not see a stale false, or until the upload has already ended (an early failure can
            // end it before this loop first looks).
            while (!_model.FirmwareUpdateActive && !upload.IsCompleted)
            {
                System.Threading.Thread.Sleep(10);
            }

            FirmwareUpdateState = FirmwareUpdateState.TransferringFirmwareImage;

            bool wasAccessoryWaitedToInitialize = true;
            // The accessory gets 60 seconds to leave the initializing phase. After that the update
            // is treated as failed.
            DateTime timeoutDateTime = DateTime.Now.AddSeconds(updateTimeoutSecs);
            while (_model.FirmwareUpdateInitializing)
            {
                // check if accessory is not initializing for the last nn seconds
                if (DateTime.Now.CompareTo(timeoutDateTime) > 0)
                {
                    wasAccessoryWaitedToInitialize = false;
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }

            if (!wasAccessoryWaitedToInitialize)
            {
                result = false;
                FirmwareUpdateState = FirmwareUpdateState.FailedUpdateFilePathNotFound;
                return result;
            }

            if (result)
            {
                // re-evaluate strip's lights after firmware update from build below 220 to an newer build
                if (_model.HasLights && _model.Lights != null)
                {
                    // AccessoryInfo still holds the build from before the update here. Strips
                    // coming from a build below 220 get their generated scene ids cleared so they
                    // are regenerated.
                    if (_model.Common.AccessoryInfo.FirmwareBuildNumber < 220)
                    {
                        if (_model.Common.AccessoryInfo.HardwareBoardType != null)
                        {
                            if (_model.Common.AccessoryInfo.HardwareBoardType.Value == WiFiAccessoryType.ObvotoLightStrip)
                            {
                                // The shared accessory settings list is locked so the clear and
                                // the save happen together.
                                lock (App.AppSettings.Application_Accessories)
                                {
                                    App.AppSettings.Application_Accessories.FirstOrDefault(d => d.UniqueID == _model.UniqueID).GeneratedSceneIds.Clear();
                                    App.AppSettings.SaveSettings();
                                }
                            }
                        }
                    }
                }

                App.TraceLine(TraceLevel.Info, "Firmware update preparing done with success");
                FirmwareUpdateState = FirmwareUpdateState.DataTransferFinished;
            }

            return result;
        }

        /// <summary>
        /// Called when accessory device is back online and signals FUV about this
        /// </summary>
        /// <param name="device">The device that was added after firmware update</param>
        public void SignalDeviceAdded(WiFiAccessoryModel device)
        {
            // The device is matched by the UniqueID copied into DeviceID in the constructor. Other
            // devices coming online are ignored.
            if (device.UniqueID == this.Device.device.DeviceID)
            {
                _isAvailableAgain = true;
            }
        }

        /// <summary>
        /// Used to check if the accessory has enough battery to receive firmware update.
        /// </summary>
        bool HasAccessoryEnoughBattery()
        {
            // accessory with battery and not charging
            if (_model.HasBattery && !_model.Battery.IsConnectedToPowerSupply)
            {
                if (_model.Battery.BatteryLevel < MinimumBatteryPercentage)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns firmware file path
        /// </summary>
        private string GetFirmwareFilePath()
        {
            string applicationExecutablePath = System.Windows.Forms.Application.ExecutablePath;

            var fwType = _model.Common.AccessoryInfo.HardwareBoardType;
            // A null board type, or a type without a FirmwareAttribute or file name, gives a null
            // path.
            string firmwareFileName = fwType?.GetAttribute<FirmwareAttribute>()?.FirmwareFileName;
            if (string.IsNullOrEmpty(firmwareFileName))
            {
                return null;

            }

            // Builds a path such as <exe directory>\<FirmwareFolderName>\<firmware file>.
            return System.IO.Path.Combine(
                System.IO.Path.Combine(System.IO.Path.GetDirectoryName(applicationExecutablePath), Globals.FirmwareFolderName),
                firmwareFileName);
        }

        /// <summary>
        /// Asks user to select firmware file path
        /// </summary>
        private string GetFilePathFromDialog()
        {
            WiFiAccessoryEventArgsFilePath e = new WiFiAccessoryEventArgsFilePath();
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = App.AppSettings.DeviceSettings_FirmwareUpdate_FileSelectPath,
                RestoreDirectory = true,
                DefaultExt = ".bin",
                Filter = "Firmware|*.bin"
            };
            e.Result = openFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool. Null and false are both treated as a cancel.
            if (e.Result != null)
            {
                if (e.Result.Value)
                {
                    string userSelectedFilePath = openFileDialog.FileName;
                    // Remembers the folder so the next dialog opens there.
                    App.AppSettings.DeviceSettings_FirmwareUpdate_FileSelectPath = System.IO.Path.GetDirectoryName(openFileDialog.FileName);

                    App.TraceLine(TraceLevel.Verbose, "User selected firmware file: " + userSelectedFilePath);

                    return userSelectedFilePath;
                }
            }

            App.TraceLine(TraceLevel.Warning, "User cancelled firmware file selection");
            return null;
        }

        readonly WiFiAccessoryModel _model;
    }
}
