/*
 * Runs a firmware update dialog for one device as a state machine over FirmwareUpdateState, and
 * every display property is derived from UpdateState. The constructor either starts an update at
 * once from a given file path, or reads the header of the firmware file next to the executable and
 * picks UpToDate, Confirmation or Error. Starting an update launches two background tasks that
 * share a cancellation token. One uploads the file through the device's Common object and sets
 * firmwareUpdateSuccess, or cancels the token on failure. The other polls device flags and moves
 * the state through Preparing, Progress and Reboot. Reboot ends when SignalDeviceAdded sees the
 * same UniqueID and sets resetEvent, or after 120 seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.WPF;
using Obvoto.CCIL;
using Obvoto.CCIL.JsonMessages;

using ControlCenter.Configuration;
using ControlCenter.Models;

namespace ControlCenter.ViewModels
{
	/// <summary>
	/// Confirmation is the enum's default value, so a new view model starts in it until the
	/// constructor assigns another state.
	/// </summary>
	public enum FirmwareUpdateState
	{
		Confirmation,
		Preparing,
		Progress,
		Reboot,
		Success,
		Error,
		UpToDate,
	}

	// ViewModel for the FirmwareUpdateWindow.

	public class FirmwareUpdateViewModel : NotifiableData
	{
		/// <summary>
		/// Set only on the explicit-file route, where it selects the DEVICE_NEWER texts for
		/// Confirmation and Success.
		/// </summary>
		private Boolean deviceFirmwareNewer;
		/// <summary>
		/// Written by the upload task when PutFirmwareUpdate returns true, and polled by
		/// CheckFirmwareUpdateState on another thread.
		/// </summary>
		private Boolean firmwareUpdateSuccess;
		/// <summary>
		/// Created unsignalled; set by SignalDeviceAdded for the updating device and awaited during
		/// the Reboot phase.
		/// </summary>
		private ManualResetEvent resetEvent;
		private DeviceSettingsViewModel parentViewModel;
		private FirmwareUpdateState updateState;
		private Boolean isFirmwareRequiringAlternateMode;
		/// <summary>
		/// Empty until the constructor chooses either the given path or the file next to the
		/// executable.
		/// </summary>
		private String updateFileName = "";
		/// <summary>
		/// Formatted as "version (build)", e.g. "1.2.5 (300)"; it stays empty on the explicit-file
		/// route.
		/// </summary>
		private String newFirmwareVersion = "";
		/// <summary>
		/// UniqueID captured when the update starts, so SignalDeviceAdded can recognise the same
		/// device after its reboot.
		/// </summary>
		private String updateDeviceID = "";

		// ----------------------------------------------------------------------

		public DeviceSettingsViewModel ParentViewModel
		{
			get
			{
				return this.parentViewModel;
			}
		}

		public FirmwareUpdateState UpdateState
		{
			get
			{
				return this.updateState;
			}
			set
			{
				// SetProperty returns true only when the value changes. The properties below have
				// no fields of their own, so each is re-announced here, or bindings would keep
				// stale text, icons and buttons.
				if (SetProperty(ref this.updateState, value))
				{
					NotifyPropertyChanged(nameof(this.StringHeader));
					NotifyPropertyChanged(nameof(this.StringText));
					NotifyPropertyChanged(nameof(this.ShowProgressBar));
					NotifyPropertyChanged(nameof(this.ProgressBarIsIndeterminate));
					NotifyPropertyChanged(nameof(this.ShowButtons));
					NotifyPropertyChanged(nameof(this.ShowUpdateCancelButton));
					NotifyPropertyChanged(nameof(this.ShowOkButton));
					NotifyPropertyChanged(nameof(this.IconPath));
				}
			}
		}

		// ----------------------------------------------------------------------

		public String StringHeader
		{
			get
			{
				switch (UpdateState)
				{
					case FirmwareUpdateState.Confirmation: return Loc.GetString("STR_FIRMWARE_UPDATE_TITLE_CONFIRMATION");
					case FirmwareUpdateState.Preparing: return Loc.GetString("STR_FIRMWARE_UPDATE_TITLE_PREPARING");
					case FirmwareUpdateState.Progress: return Loc.GetString("STR_FIRMWARE_UPDATE_TITLE_PROGRESS");
					case FirmwareUpdateState.Reboot: return Loc.GetString("STR_FIRMWARE_UPDATE_TITLE_REBOOT");
					case FirmwareUpdateState.Success: return Loc.GetString("STR_FIRMWARE_UPDATE_TITLE_SUCCESS");
					case FirmwareUpdateState.Error: return Loc.GetString("STR_FIRMWARE_UPDATE_TITLE_ERROR");
					case FirmwareUpdateState.UpToDate: return Loc.GetString("STR_FIRMWARE_UPDATE_TITLE_LATEST_DEVICE_FIRMWARE_INSTALLED");
					default: return "";
				}
			}
		}

		// ----------------------------------------------------------------------

		public String StringText
		{
			get
			{
				switch (UpdateState)
				{
					case FirmwareUpdateState.Confirmation:
						if (this.deviceFirmwareNewer)
						{
							return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_CONFIRMATION_DEVICE_NEWER"), this.parentViewModel.Device.DisplayName);
						}
						else
						{
							// Placeholders are the file version, the device name, and the
							// installed version with its build in parentheses, e.g. "1.0.3 (200)".
							return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_CONFIRMATION_DEVICE_OLDER"), this.newFirmwareVersion, this.parentViewModel.Device.DisplayName, $"{this.parentViewModel.Device.Common.AccessoryInfo.FirmwareVersion} ({this.parentViewModel.Device.Common.AccessoryInfo.FirmwareBuildNumber})");
						}
					case FirmwareUpdateState.Preparing: return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_PREPARING"), this.parentViewModel.Device.DisplayName);
					case FirmwareUpdateState.Progress: return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_PROGRESS"), this.parentViewModel.Device.DisplayName);
					case FirmwareUpdateState.Reboot: return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_REBOOT"), this.parentViewModel.Device.DisplayName);
					case FirmwareUpdateState.Success:
						if (this.deviceFirmwareNewer)
						{
							return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_SUCCESS_DEVICE_NEWER"), this.parentViewModel.Device.DisplayName);
						}
						else
						{
							return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_SUCCESS_DEVICE_OLDER"), this.parentViewModel.Device.DisplayName, this.newFirmwareVersion);
						}
					case FirmwareUpdateState.Error: return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_ERROR"), this.parentViewModel.Device.DisplayName);
					case FirmwareUpdateState.UpToDate: return String.Format(Loc.GetString("STR_FIRMWARE_UPDATE_TEXT_LATEST_DEVICE_FIRMWARE_INSTALLED_DETAIL"), this.newFirmwareVersion, this.parentViewModel.Device.DisplayName);
					default: return "";
				}
			}
		}

		// ----------------------------------------------------------------------

		public Boolean ShowButtons
		{
			get
			{
				// No buttons are shown in Preparing, Progress and Reboot, which are also the
				// states in which the window refuses to close.
				return (ShowUpdateCancelButton || ShowOkButton);
			}
		}

		// ----------------------------------------------------------------------

		public Boolean ShowUpdateCancelButton
		{
			get
			{
				// Update and Cancel appear only while the dialog waits for confirmation.
				switch (UpdateState)
				{
					case FirmwareUpdateState.Confirmation: return true;
					default: return false;
				}
			}
		}

		// ----------------------------------------------------------------------

		public Boolean ShowOkButton
		{
			get
			{
				switch (UpdateState)
				{
					// OK appears only in the three end states, where closing is the only action
					// left.
					case FirmwareUpdateState.Success: return true;
					case FirmwareUpdateState.Error: return true;
					case FirmwareUpdateState.UpToDate: return true;
					default: return false;
				}
			}
		}

		// ----------------------------------------------------------------------

		public String StringButtonUpdate
		{
			get
			{
				return Loc.GetString("STR_FIRMWARE_UPDATE_BUTTON_UPDATE");
			}
		}

		// ----------------------------------------------------------------------

		public String StringButtonCancel
		{
			get
			{
				return Loc.GetString("STR_FIRMWARE_UPDATE_BUTTON_CANCEL");
			}
		}

		// ----------------------------------------------------------------------

		public String StringButtonOk
		{
			get
			{
				return Loc.GetString("STR_OK");
			}
		}

		// ----------------------------------------------------------------------

		public Boolean ShowProgressBar
		{
			get
			{
				switch (UpdateState)
				{
					case FirmwareUpdateState.Preparing: return true;
					case FirmwareUpdateState.Progress: return true;
					case FirmwareUpdateState.Reboot: return true;
					default: return false;
				}
			}
		}

		// ----------------------------------------------------------------------

		public Boolean ProgressBarIsIndeterminate
		{
			get
			{
				// Progress is the only shown state with a determinate bar.
				switch (UpdateState)
				{
					case FirmwareUpdateState.Preparing: return true;
					case FirmwareUpdateState.Reboot: return true;
					default: return false;
				}
			}
		}

		// ----------------------------------------------------------------------

		public String IconPath
		{
			get
			{
				switch (UpdateState)
				{
					case FirmwareUpdateState.UpToDate:	// fall through...
					case FirmwareUpdateState.Success:
						return "pack://application:,,,/ControlCenter;component/Resources/Icons/CheckMarkIcon.svg";
					case FirmwareUpdateState.Error: return "pack://application:,,,/ControlCenter;component/Resources/Icons/ErrorIcon.svg";
					default: return "/ControlCenter;component/Resources/Icons/UpdateIcon.svg";
				}
			}
		}

		// ----------------------------------------------------------------------

		public Boolean UseAlternateMode
		{
			get
			{
				return this.isFirmwareRequiringAlternateMode;
			}
		}

		// ----------------------------------------------------------------------

		public event Action OnCloseWindow;

		// ----------------------------------------------------------------------

		public RelayCommand CloseWindowCommand
		{
			get
			{
				// Despite the field name, this command only raises OnCloseWindow and does not stop
				// a running update.
				return this.cancelUpdateCommand;
			}
		} RelayCommand cancelUpdateCommand;

		// ----------------------------------------------------------------------

		public RelayCommand UpdateStartCommand
		{
			get
			{
				return this.updateStartCommand;
			}
		} RelayCommand updateStartCommand;

		// ======================================================================

		public FirmwareUpdateViewModel(DeviceSettingsViewModel parentViewModel, String filePath)
		{
			this.parentViewModel = parentViewModel;
			this.resetEvent = new ManualResetEvent(false);

			// The comparison below needs both the installed version and its build number; without
			// them the dialog opens in Error.
			if ((parentViewModel.Device.Common.AccessoryInfo.FirmwareVersion != null) && (parentViewModel.Device.Common.AccessoryInfo.FirmwareBuildNumber.HasValue))
			{
				if (!String.IsNullOrWhiteSpace(filePath))
				{
					// Use the given file path.
					this.updateFileName = filePath;
					// An explicit file skips the version check and the confirmation and starts at
					// once. If that file does not exist, OnUpdateStart does nothing and the state
					// stays at the default Confirmation.
					this.deviceFirmwareNewer = true;
					OnUpdateStart();
				}
				else
				{
					// Firmware Update (odm file) next to the main executable.
					String exePath = System.Windows.Forms.Application.ExecutablePath;
					String fileName = Globals.KEY_LIGHT_FIRMWARE_FILE;
					this.updateFileName = Path.Combine(Path.GetDirectoryName(exePath), fileName);

					// On failure the file version cannot be read, so the dialog opens in the
					// Error state.
					if (!GetFirmwareVersionFromFile(this.updateFileName, out String newVersion, out String buildNumber))
					{
						this.UpdateState = FirmwareUpdateState.Error;
					}
					else
					{
						this.newFirmwareVersion = $"{newVersion} ({buildNumber})";

						// Compare the installed firmware version with the version of the file.
						Version versionDevice = new Version(parentViewModel.Device.Common.AccessoryInfo.FirmwareVersion + "." + parentViewModel.Device.Common.AccessoryInfo.FirmwareBuildNumber.ToString());
						Version versionNew = new Version(newVersion + "." + buildNumber.ToString());
						if (versionDevice.CompareTo(versionNew) >= 0)
						{
							// That file is older or equal - no need to do anything!
							this.UpdateState = FirmwareUpdateState.UpToDate;
						}
						else
						{
							// The file is newer - ask for confirmation.
							this.UpdateState = FirmwareUpdateState.Confirmation;
						}
					}
				}
			}
			else
			{
				this.UpdateState = FirmwareUpdateState.Error;
			}

			this.cancelUpdateCommand = new RelayCommand(() => OnCancelOrCloseWindow());
			this.updateStartCommand = new RelayCommand(() => OnUpdateStart());
		}

		// ----------------------------------------------------------------------

		~FirmwareUpdateViewModel()
		{
			// The finalizer releases the wait handle and nulls the field, which is why
			// SignalDeviceAdded reaches it through ?.
			if (this.resetEvent != null)
			{
				this.resetEvent.Close();
				this.resetEvent.Dispose();
				this.resetEvent = null;
			}
		}

		// ----------------------------------------------------------------------

		private void OnCancelOrCloseWindow()
		{
			this.OnCloseWindow?.Invoke();
		}

		// ----------------------------------------------------------------------

		private void OnUpdateStart()
		{
			this.updateDeviceID = this.parentViewModel.Device.UniqueID;

			// When the file is missing, nothing happens: the state does not change and no task
			// starts.
			if (File.Exists(this.updateFileName))
			{
				// The token links the two tasks: the upload cancels it on failure, which ends
				// every wait loop in CheckFirmwareUpdateState with Error.
				CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
				CancellationToken cancellationToken = cancellationTokenSource.Token;

				// Leave the Confirmation state at once so the Update button is hidden.
				this.UpdateState = FirmwareUpdateState.Preparing;

				Task.Run(async () =>
				{
					if (this.parentViewModel.Device.Common != null)
					{
						App.TraceLine(System.Diagnostics.TraceLevel.Info, "Start Update");

						// The monitor learns of a true result only through firmwareUpdateSuccess.
						Boolean result = await this.parentViewModel.Device.Common.PutFirmwareUpdate(this.updateFileName);
						if (result)
						{
							this.firmwareUpdateSuccess = true;
						}
						else
						{
							cancellationTokenSource?.Cancel();
							// The token is cancelled first so the monitor's loops end and the
							// monitor also finishes in Error.
							this.UpdateState = FirmwareUpdateState.Error;
						}
					}
				});

				// If the upload has already cancelled the token before this task is scheduled,
				// Task.Run never starts the monitor, and the upload task has set Error itself.
				Task.Run(() => CheckFirmwareUpdateState(cancellationToken), cancellationToken);
			}
		}

		// ----------------------------------------------------------------------

		// Checks and follows the state of the firmware update.
		public Boolean CheckFirmwareUpdateState(CancellationToken ct)
		{
			// Runs on a background thread and blocks it with Thread.Sleep polling. It returns true
			// only after the device is re-added within the reboot timeout, and it sets Error
			// itself on every false return.
			Boolean success = true;

			if (success)
			{
				// Check for firmware preparing in progress.
				const Int32 timeoutPreparation = 60;
				// This loop has no timeout: only FirmwareUpdateActive becoming true, or
				// cancellation, ends it. After cancellation, the check below reports Error.
				while (!this.parentViewModel.Device.FirmwareUpdateActive && !ct.IsCancellationRequested)
				{
					// Wait till firmware update starts.
					Thread.Sleep(10);
				}

				// Firmware progress active.
				UpdateState = FirmwareUpdateState.Preparing;

				// Wait for end of progress.
				Boolean notTimedOut = true;
				// Initializing may last at most 60 seconds from this point, checked every 100 ms.
				DateTime endDate = DateTime.Now.AddSeconds(timeoutPreparation);
				while (this.parentViewModel.Device.FirmwareUpdateInitializing)
				{
					// Cancel or Timeout?
					if ((DateTime.Now.CompareTo(endDate) > 0) || ct.IsCancellationRequested)
					{
						// Set on cancellation as well as on timeout, and both lead to Error.
						notTimedOut = false;
						break;
					}

					// Wait for end of progress.
					Thread.Sleep(100);
				}

				if (!notTimedOut || ct.IsCancellationRequested)
				{
					success = false;
					UpdateState = FirmwareUpdateState.Error;

					return success;
				}
			}

			// Wait for real start of firmware update.
			if (success)
			{
				UpdateState = FirmwareUpdateState.Progress;
			}

			// Check and wait for succeeded progress.
			if (success)
			{
				// Check for firmware progress in progress.
				while (this.parentViewModel.Device.FirmwareUpdateActive && !ct.IsCancellationRequested)
				{
					// Wait for end of progress.
					Thread.Sleep(100);
				}
			}

			// Check and wait for succeeded update.
			if (success)
			{
				// Wait for putFirmwareUpdate to end.
				while (!this.firmwareUpdateSuccess && !ct.IsCancellationRequested)
				{
					// The device can stop reporting activity before the upload task returns, so
					// this waits for its result. A failed upload cancels the token instead.
					Thread.Sleep(10);
				}

				if (ct.IsCancellationRequested)
				{
					this.UpdateState = FirmwareUpdateState.Error;
					success = false;

					return success;
				}

				const Int32 timeout = 120;

				UpdateState = FirmwareUpdateState.Reboot;
				// 120 × 1000 = 120000 ms. The event is manual-reset and stays set, so a matching
				// SignalDeviceAdded that arrives before this wait still releases it.
				if (!this.resetEvent.WaitOne(timeout * 1000))
				{
					success = false;
					this.UpdateState = FirmwareUpdateState.Error;

					return success;
				}
			}

			// Success!
			if (success)
			{
				UpdateState = FirmwareUpdateState.Success;
			}
			else
			{
				UpdateState = FirmwareUpdateState.Error;
			}

			return success;
		}

		// ----------------------------------------------------------------------

		public void SignalDeviceAdded(WiFiAccessoryModel device)
		{
			// Called for each added device; only the device captured at update start releases the
			// Reboot wait.
			if (device.UniqueID == this.updateDeviceID)
			{
				this.resetEvent?.Set();
			}
		}

		// ----------------------------------------------------------------------

		private Boolean GetFirmwareVersionFromFile(String fileName, out String firmwareVersion, out String firmwareBuildNumber)
		{
			// These placeholders are what the caller receives along with false on any failure.
			firmwareVersion = "---";
			firmwareBuildNumber = "-";

			// Expected layout: bytes 0–1 signature, 2–3 content type, 4–44 name, 46–53 four 16-bit
			// little-endian numbers. A file shorter than 54 bytes fails a check or throws
			// IndexOutOfRangeException, which the catch turns into false.
			try
			{
				Byte[] fileContent = File.ReadAllBytes(fileName);
				Byte[] headerSignature = fileContent.Take(2).ToArray();

				if (!headerSignature.SequenceEqual(new Byte[] { 0xCE, 0x00 }))
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Error, "KL Main updater verification file not supported!");
					return false;
				}

				Byte[] contentType = fileContent.Skip(2).Take(2).ToArray();
				if (!contentType.SequenceEqual(new Byte[] { 0x01, 0x00 }))
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Error, "Not a Binary file!");
					return false;
				}

				// The name field is 41 bytes of null-terminated ASCII text, and the text before
				// the terminator must equal "Main Firmware" exactly.
				Byte[] nameOfElf = fileContent.Skip(4).Take(41).TakeWhile(b => b != 0x00).ToArray();
				Byte[] expectedELfEncoded = Encoding.ASCII.GetBytes("Main Firmware");

				if (!nameOfElf.SequenceEqual(expectedELfEncoded))
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Error, "Firmware file name is different than expected!");
					return false;
				}

				// Low byte first: bytes 01 00 02 00 05 00 2C 01 give version "1.2.5" and build 300
				// (0x2C | 0x01 << 8).
				UInt32 versionMajor = (UInt32)fileContent[46] | ((UInt32)fileContent[47] << 8);
				UInt32 versionMinor = (UInt32)fileContent[48] | ((UInt32)fileContent[49] << 8);
				UInt32 versionMinor2 = (UInt32)fileContent[50] | ((UInt32)fileContent[51] << 8);
				UInt32 versionBuildNumber = (UInt32)fileContent[52] | ((UInt32)fileContent[53] << 8);

				firmwareVersion = $"{versionMajor}.{versionMinor}.{versionMinor2}";
				firmwareBuildNumber = versionBuildNumber.ToString();

				return true;
			}
			catch (Exception exception)
			{
				// Read errors, such as a missing file, end here and return false.
				App.TraceLine(System.Diagnostics.TraceLevel.Error, "Error reading firmware version!");
				App.TraceLine(System.Diagnostics.TraceLevel.Error, exception.Message);
			}

			return false;
		}
	}
}
