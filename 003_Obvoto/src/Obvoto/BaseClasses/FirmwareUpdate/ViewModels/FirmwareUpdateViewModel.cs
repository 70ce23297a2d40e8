namespace Obvoto.BaseClasses.FirmwareUpdate.ViewModels {

    using Obvoto.BaseClasses.FirmwareUpdate.Models;
    using Obvoto.BaseClasses.Localization;
    using Obvoto.BaseClasses.WPF;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;


    ///<summary>
    /// A view model that is displayed in an update dialog of the GUI.
    /// It provides an abstract process that can be used to update the firmware.
    /// The workflow and the messages to be displayed depend on the specific device.
    /// Those specific things need to be implemented in derived classes.
    ///</summary>
    public abstract class FirmwareUpdateViewModel : NotifiableData {

        #region Variables

        // FIRMWARE UPDATE INFORMATION

        /// <summary>Firmware update information.</summary>
        protected FirmwareInfo fwInfoUpdate;

        /// <summary>True if firmware update should be run automatically e.g. begin/finish without presenting dialog.</summary>
        private bool autoStartFirmwareUpdate;

        /// <summary>True if the firmware version has to updated/changed no matter if the new version is newer than the old one.</summary>
        protected bool forceUpdate;

        /// <summary>Message to be displayed in the confirmation dialog.</summary>
        private string customConfirmationMessage;

        /// <summary>Message to be displayed after a successful update.</summary>
        private string customSuccessMessage;

        /// <summary>Message to be displayed after an unsuccessful update.</summary>
        private string customErrorMessage;

        /// <summary>
        ///  on this is used when the specific device can have Multiple OnPeak updates.
        ///  the Peak has specific requirements to update Bootloader->Firmware
        ///  Which could be done in multiple updates runs. e.g. update Bootloader -> finish run
        ///  -> reboot and Update Firmware. The Peaks updated firmware contains the compiled 
        ///  Bootloader Versions. so all Peak variables starting with deviceSupportsMultipleUpdates
        ///  are specifics for that run. mus not be false e.g. previous run can not influence the next runs.
        /// default false to not affect all other devices to be true
        /// </summary>
        protected bool deviceSupportsMultipleUpdates = false;

        /// <summary>
        ///  Sentence to warn the user that it is necessary to shutdown the PC before removing the device
        /// default false to not affect all other devices to be true
        /// </summary>
        protected bool coldRebootPCIWarning = false;

        /// <summary>
        /// True if the Firmware can be downgraded.
        /// </summary>
        protected bool isDowngradeAllowed = false;


        // UPDATE COMPUTATION PROGRESS

        /// <summary>Progress in percent to know how long the update process takes en example for DVI-D Dual Pro Update</summary>
        private double firmwareUpdateProgressPercent;

        // FIRMWARE UPDATE STATE

        /// <summary>Determines which buttons or progress bars are visible and indicates the process.</summary>
        private FirmwareUpdateState firmwareUpdateState = FirmwareUpdateState.Confirmation;


        // CHECKBOX MUST DISCONNECT HDMI

        /// <summary>True if checkbox "disconnect HDMI cable" has to be shown.</summary>
        private bool showCheckBoxMustDisconnectHDMI;

        /// <summary>True if "Update" button has to be blocked.</summary>
        private bool blockUpdateButton;

        /// <summary>True if the checkbox for disconnecting the HDMI cable may be shown.</summary>
        private bool showCheckBoxMustDisconnectHDMI_;

        /// <summary>True if HDMI cable has been disconnected.</summary>
        private bool checkBoxCheckedMustDisconnectHDMI_;


        // FIRMWARE UPDATE FILE

        /// <summary>True if firmware file has to be selected manually.</summary>
        private bool isManualUpdate;

        /// <summary>Path to the firmware update file.</summary>
        protected string firmwareUpdateFilePath = "";

        /// <summary>Action needed after a successful update (negative if none).</summary>
        protected int postAction = -1;

        /// <summary>Number of update runs.</summary>
        protected int numberUpdates = 1;


        // MANUAL FIRMWARE UPDATE

        /// <summary>List of available manual firmware types.</summary>
        private System.Collections.ObjectModel.ObservableCollection<FirmwareTypeBase> availableManualFirmwareType = new System.Collections.ObjectModel.ObservableCollection<FirmwareTypeBase>();

        /// <summary>Selected manual firmware type.</summary>
        private FirmwareTypeBase manualFirmwareType;

        /// <summary>List of firmware types that need a disconnected HDMI cable.</summary>
        protected System.Collections.Generic.List<FirmwareTypeBase> firmwareTypesMustDisconnectHDMI = new System.Collections.Generic.List<FirmwareTypeBase>();

        /// <summary>Path to selected firmware file.</summary>
        private string manualFirmwareFilepath = "";

        /// <summary>Selected manual firmware version as string.</summary>
        private string manualFirmwareVersion = "";

        #endregion


        #region Properties

        /// <summary>The a view model of the UI used to interface with a device.</summary>
        private readonly DeviceViewModel device;

        /// <summary>Gets the view model of the UI used to interface with a device.</summary>
        public DeviceViewModel Device
        {
            get { return device; }
        }

        /// <summary>Gets or sets the time out of the prepare phase.</summary>
        public TimeSpan TimeOutPrepare
        {
            // The timeouts are stored on the wrapped device, so the phase limits are read from it
            // each time they are used.
            get { return Device.device.timeoutPrepare; }
            protected set { Device.device.timeoutPrepare = value; }
        }

        /// <summary>Gets or sets the time out of the update phase.</summary>
        public TimeSpan TimeOutUpdate
        {
            get { return Device.device.timeoutUpdate; }
            protected set { Device.device.timeoutUpdate = value; }
        }

        /// <summary>Gets or sets the time out of the reboot phase.</summary>
        public TimeSpan TimeOutReboot
        {
            get { return Device.device.timeoutReboot; }
            protected set { Device.device.timeoutReboot = value; }
        }

        /// <summary>True if the update needs an additional reboot of the device.</summary>
        public abstract bool RequiresReboot { get; }


        // UPDATE COMPUTATION PROGRESS

        /// <summary>
        /// Gets or sets the firmware update progress in percent.
        /// </summary>
        /// <value>
        /// The firmware update progress in percent.
        /// </value>
        public double FirmwareUpdateProgressPercent
        {
            get { return firmwareUpdateProgressPercent; }
            set { SetProperty(ref firmwareUpdateProgressPercent, value, "FirmwareUpdateProgressPercent"); }
        }


        // FIRMWARE UPDATE STATE

        /// <summary>Gets or sets the firmware update state.</summary>
        public FirmwareUpdateState FirmwareUpdateState
        {
            get { return firmwareUpdateState; }
            set
            {
                // Setting the current state again raises no notification, because SetProperty
                // reports no change.
                if (SetProperty(ref firmwareUpdateState, value, "FirmwareUpdateState")) {
                    // update dependent properties
                    switch (value) {

                        // The *Done* states are only handoff signals between the derived code and
                        // the phase loops, which poll the state. The view does not depend on them,
                        // so no extra notifications are raised.
                        case FirmwareUpdateState.PreparingDoneWithSuccess:
                        case FirmwareUpdateState.PreparingDoneWithError:
                        case FirmwareUpdateState.UpdatingDoneWithSuccess:
                        case FirmwareUpdateState.UpdatingDoneWithError:
                        case FirmwareUpdateState.RebootingDoneWithSuccess:
                        case FirmwareUpdateState.RebootingDoneWithError: {

                                // intermediate states: nothing to notify
                                break;
                            }

                        case FirmwareUpdateState.Confirmation:
                        case FirmwareUpdateState.Preparing:
                        case FirmwareUpdateState.Updating:
                        case FirmwareUpdateState.Rebooting:
                        case FirmwareUpdateState.Success:

                        case FirmwareUpdateState.Error:

                        case FirmwareUpdateState.UpToDate:

                        // Visible states, and any value not listed, re-raise every property the
                        // view derives from the state. A new state-dependent property must be
                        // added to this list, or the view will not refresh when the state changes.
                        default: {

                                // notify the views: check every possibility to be on the safe side
                                List<string> properties = new List<string>()
                                { // All properties that can have changed:
                                "ShowButtons",
                                "PostActionNeeded",
                                "ShowUpdateCancelButton",
                                "ShowOkButton",
                                "ShowMustDisconnectHDMI",
                                "ShowShutdownLaterButton",
                                "ShowProgressBar",
                                "ProgressBarIsIndeterminate",
                                "IconPath",
                                "ShowManualUpdateControls",

                                //Label Text
                                "StringHeader",
                                "StringText"
                                };

                                foreach (string property in properties) {
                                    NotifyPropertyChanged(property);
                                }

                                break;
                            }
                    }
                }
            }
        }


        // CUSTOM MESSAGE

        /// <summary>Gets or sets the message to be displayed in the confirmation dialog.</summary>
        public string CustomConfirmationMessage
        {
            get { return customConfirmationMessage; }
            set
            {
                customConfirmationMessage = value;
                if (FirmwareUpdateState == FirmwareUpdateState.Confirmation) {
                    NotifyPropertyChanged("StringText");
                }
            }
        }

        /// <summary>Gets or sets the message to be displayed after a successful update.</summary>
        public string CustomSuccessMessage
        {
            get { return customSuccessMessage; }
            set
            {
                customSuccessMessage = value;
                if (FirmwareUpdateState == FirmwareUpdateState.Success) {
                    NotifyPropertyChanged("StringText");
                }
            }
        }

        /// <summary>Gets or sets the message to be displayed after an unsuccessful update.</summary>
        public string CustomErrorMessage
        {
            get { return customErrorMessage; }
            set
            {
                customErrorMessage = value;
                if (FirmwareUpdateState == FirmwareUpdateState.Error) {
                    NotifyPropertyChanged("StringText");
                }
            }
        }


        // LABEL String

        /// <summary>Gets the title to be displayed.</summary>
        public string StringTitle
        {
            get { return Loc.GetString("BC_FIRMWARE_UPDATE_TITLE"); }
        }

        /// <summary>Gets the headline to be displayed.</summary>
        public string StringHeader
        {
            get {
                switch (FirmwareUpdateState) {

                    case FirmwareUpdateState.Confirmation: {

                            return Loc.GetString("BC_FIRMWARE_UPDATE_HEADER_CONFIRMATION");
                        }

                    case FirmwareUpdateState.Preparing: {

                            return Loc.GetString("BC_FIRMWARE_UPDATE_HEADER_PREPARING");
                        }

                    case FirmwareUpdateState.Updating: {

                            return Loc.GetString("BC_FIRMWARE_UPDATE_HEADER_UPDATING");
                        }

                    case FirmwareUpdateState.Rebooting: {

                            return Loc.GetString("BC_FIRMWARE_UPDATE_HEADER_REBOOTING");
                        }

                    case FirmwareUpdateState.Success: {

                            return Loc.GetString("BC_FIRMWARE_UPDATE_HEADER_SUCCESS");
                        }

                    case FirmwareUpdateState.Error: {

                            return Loc.GetString("BC_FIRMWARE_UPDATE_HEADER_ERROR");
                        }
                    case FirmwareUpdateState.UpToDate: {

                            return Loc.GetString("BC_FIRMWARE_UPDATE_HEADER_UPTODATE");
                        }
                    case FirmwareUpdateState.ManualUpdateConfirmation: {

                            return Loc.GetString("FW_UPDATE_MANUAL_CONFIRMATION_HEADER");
                        }
                    default:
                        return "";
                }
            }
        }

        /// <summary>Gets a specific warning about predefined things.</summary>
        public string StringText
        {
            get {
                // States without their own case return the resource key itself. This key is never
                // passed through Loc.
                string text = "BC_FIRMWARE_UPDATE_PLEASE_WAIT";

                string productname = Device.device.DisplayName;

                switch (FirmwareUpdateState) {

                    case FirmwareUpdateState.Confirmation: {

                            // A non-empty custom message replaces the whole confirmation text,
                            // including the force and version variants.
                            if (!string.IsNullOrEmpty(CustomConfirmationMessage)) {
                                // use custom message
                                text = CustomConfirmationMessage;
                                break;
                            }

                            if (forceUpdate) {
                                text = string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_CONFIRMATION_FORCE"), productname);
                            } else {
                                // The format arguments are the offered version, the product name
                                // and the installed version, in that order, and the localized
                                // string must expect them in that order.
                                text = string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_CONFIRMATION"), fwInfoUpdate.ToString(), productname, Device.fwInfoDevice.ToString());
                            }
                            break;
                        }

                    case FirmwareUpdateState.Preparing: {

                            text = string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_PREPARING"), productname);
                            break;
                        }

                    case FirmwareUpdateState.Updating: {

                            text = string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_UPDATING"), productname);
                            break;
                        }

                    // no WARNING
                    case FirmwareUpdateState.Rebooting: {

                            text = string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_REBOOTING"), productname);
                            break;
                        }

                    case FirmwareUpdateState.Success: {

                            if (!string.IsNullOrEmpty(CustomSuccessMessage)) {
                                // use custom message
                                text = CustomSuccessMessage;
                            } else if (forceUpdate) {
                                text = string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_SUCCESS_FORCE"), productname);
                            } else {
                                text = string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_SUCCESS"), productname, fwInfoUpdate.ToString());
                            }

                            // postAction selects an extra sentence: 0 adds the reboot text and 1
                            // adds the shutdown text. A value of 2 only sets coldRebootPCIWarning,
                            // which hides the OK button and shows the Shutdown Later button and
                            // the cold reboot sentence. Any negative value adds nothing.
                            if (postAction >= 0) {
                                // add special message for the device if reboot is needed
                                text += " ";

                                switch (postAction) {

                                    case 0: {
                                            text += string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_SUCCESS_REBOOT"), productname);
                                            break;
                                        }

                                    case 1: {
                                            text += string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_SUCCESS_SHUTDOWN"), productname);
                                            break;
                                        }

                                    case 2: {
                                            // Add in the string a reminder to ask a Pc shutdown before changing the device
                                            coldRebootPCIWarning = true;
                                            break;
                                        }

                                    default: {

                                            break;
                                        }
                                }
                            }

                            break;
                        }

                    case FirmwareUpdateState.Error: {

                            if (!string.IsNullOrEmpty(CustomErrorMessage)) {
                                // use custom message
                                text = CustomErrorMessage;
                            } else {
                                text = string.Format(Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_ERROR"), productname);
                            }

                            break;
                        }

                    case FirmwareUpdateState.UpToDate: {

                            text = string.Format(Loc.GetString("FW_UPDATE_UPTODATE_TEXT"), fwInfoUpdate.ToString(), productname);
                            break;
                        }

                    case FirmwareUpdateState.ManualUpdateConfirmation: {

                            text = string.Format(Loc.GetString("FW_UPDATE_MANUAL_CONFIRMATION_TEXT"), productname);
                            break;
                        }

                    default: {

                            break;
                        }
                }

                return text;
            }
        }


        // BUTTON VISIBILITY

        /// <summary>Gets a value indicating whether the Shutdown and Update button should be displayed at all.</summary>
        public bool ShowButtons
        {
            get {
                if (ShowUpdateCancelButton || ShowOkButton || ShowShutdownLaterButton) {
                    return true;
                }

                return false;
            }
        }

        /// <summary>Gets a value indicating whether the Update and Cancel button should be displayed.</summary>
        public bool ShowUpdateCancelButton
        {
            get { return (FirmwareUpdateState == FirmwareUpdateState.Confirmation || FirmwareUpdateState == FirmwareUpdateState.ManualUpdateConfirmation); }
        }

        /// <summary>True if update or shutdown button is enabled</summary>
        public virtual bool EnableUpdateButton
        {
            get {
                if (ShowUpdateCancelButton) {

                    bool checkBoxMustDisconnectHDMIIsVisble = ShowCheckBoxMustDisconnectHDMI;
                    bool checkBoxMustDisconnectHDMIIsChecked = CheckBoxCheckedMustDisconnectHDMI;

                    // The update button is enabled only when the HDMI checkbox state matches its
                    // visibility: either hidden and unchecked, or shown and checked. A checkbox
                    // left checked while hidden therefore keeps the button disabled.
                    if (checkBoxMustDisconnectHDMIIsVisble == checkBoxMustDisconnectHDMIIsChecked && !BlockUpdateButton) {
                        if (IsManualUpdate) {
                            // A manual update also needs both a chosen file and a chosen firmware
                            // type.
                            return !string.IsNullOrEmpty(ManualFirmwareFilepath) && ManualFirmwareType != null;
                        } else {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>True if Button to Update is blocked until Critical conditions are withfilled</summary>
        public bool BlockUpdateButton
        {
            get { return blockUpdateButton; }
            set {
                // Notifies EnableUpdateButton whether or not the value changed, so the view always
                // re-evaluates the button after this setter runs.
                if (SetProperty(ref blockUpdateButton, value, "BlockUpdateButton")) {
                    NotifyPropertyChanged("EnableUpdateButton");
                } else {
                    NotifyPropertyChanged("EnableUpdateButton");
                }

                NotifyPropertyChanged("ShowIconMustDisconnectHDMI");
            }
        }

        /// <summary>Path to warning icon.</summary>
        public string IconPathWarning
        {
            get { return "BaseClasses/Icons/AlertYellow.png"; }
        }


        // CHECKBOX MUST DISCONNECT HDMI

        /// <summary>Indication whether checkbox and icon for disconnecting HDMI cable is visible or not.</summary>
        public bool ShowMustDisconnectHDMI
        {
            get {
                // Returns true only in a confirmation state. In a manual update it is also limited
                // to firmware types listed in firmwareTypesMustDisconnectHDMI.
                if (showCheckBoxMustDisconnectHDMI && ShowUpdateCancelButton) {
                    if (IsManualUpdate) {
                        return SelectedFirmwareTypeIsMustDisconnectHDMI;
                    } else {
                        return true;
                    }
                }

                return false;
            }
            set { SetProperty(ref showCheckBoxMustDisconnectHDMI, value, "ShowMustDisconnectHDMI"); }
        }

        /// <summary>
        /// Shows the icon which warns the user to disconnect the HDMI cable.
        /// </summary>
        public bool ShowIconMustDisconnectHDMI
        {
            get { return BlockUpdateButton; }
        }

        /// <summary>Name of the text which is warning to disconnect HDMI cable.</summary>
        public string StringTextMustDisconnectHDMI
        {
            get { return Loc.GetString("BC_FIRMWARE_UPDATE_TEXT_DISCONNECT_HDMI_WARNING"); }
        }

        /// <summary>Name of the checkbox which asks to remove cables.</summary>
        public string StringCheckBoxMustDisconnectHDMI
        {
            get { return Loc.GetString("BC_FIRMWARE_UPDATE_CHECKBOX_DISCONNECT_HDMI"); }
        }

        /// <summary>Indication whether to show checkbox for disconecting HDMI or not.</summary>
        public bool ShowCheckBoxMustDisconnectHDMI
        {
            // Needs both its own flag and ShowMustDisconnectHDMI. This property does not raise a
            // notification when ShowMustDisconnectHDMI changes.
            get { return (showCheckBoxMustDisconnectHDMI_ && ShowMustDisconnectHDMI); }
            set { SetProperty(ref showCheckBoxMustDisconnectHDMI_, value, "ShowCheckBoxMustDisconnectHDMI"); }
        }

        /// <summary>Indication to check box for disconecting HDMI or not.</summary>
        public bool CheckBoxCheckedMustDisconnectHDMI
        {
            get { return checkBoxCheckedMustDisconnectHDMI_; }
            set {
                SetProperty(ref checkBoxCheckedMustDisconnectHDMI_, value, "CheckBoxCheckedMustDisconnectHDMI");
                NotifyPropertyChanged("EnableUpdateButton");
            }
        }

        public bool ShowColdRebootPCIWarning
        {
            get { return FirmwareUpdateState == FirmwareUpdateState.Success && coldRebootPCIWarning; }
        }

        public string StringTextColdRebootPCIWarning
        {
            get { return Loc.GetString("BC_FIRMWARE_UPDATE_COLD_REBOOT_PCI_WARNING_SENTENCE"); }
        }


        // FIRMWARE UPDATE FILE

        /// <summary>Indication whether the selected firmware requires disconnecting HDMI cable.</summary>
        public bool SelectedFirmwareTypeIsMustDisconnectHDMI
        {
            // Always false outside a manual update, whatever was last stored.
            get { return selectedFirmwareTypeIsMustDisconnectHDMI && IsManualUpdate; }
            set {
                SetProperty(ref selectedFirmwareTypeIsMustDisconnectHDMI, value, "SelectedFirmwareTypeIsMustDisconnectHDMI");
                NotifyPropertyChanged("ShowMustDisconnectHDMI");
            }
        }

        private bool selectedFirmwareTypeIsMustDisconnectHDMI;


        // OK BUTTON

        /// <summary>True if the OK button has to be displayed, false if the "Update" and "Shutdown" button displayed.</summary>
        public bool ShowOkButton
        {
            get {
                switch (FirmwareUpdateState) {
                    case FirmwareUpdateState.Success: {

                            // In the Success state with the cold reboot warning, Shutdown Later
                            // replaces OK. The two conditions exclude each other.
                            if (coldRebootPCIWarning) {
                                return false;
                            } else {
                                return true;
                            }
                        }

                    case FirmwareUpdateState.Error:
                    case FirmwareUpdateState.UpToDate: {

                            return true;
                        }

                    default: {

                            return false;
                        }
                }
            }
        }

        /// <summary>Gets a value indicating whether the Shutdown Later button should be displayed.</summary>
        public bool ShowShutdownLaterButton
        {
            get { return FirmwareUpdateState == FirmwareUpdateState.Success && coldRebootPCIWarning; }
        }


        // BUTTON CAPTION

        /// <summary>Gets the label displayed on the update button.</summary>
        public string StringButtonUpdate
        {
            get { return Loc.GetString("BC_FIRMWARE_UPDATE_BUTTON_UPDATE"); }
        }

        /// <summary>Gets the label displayed on the cancel button.</summary>
        public string StringButtonCancel
        {
            get { return Loc.GetString("BC_DIALOG_BUTTON_CANCEL"); }
        }

        /// <summary>Gets the label displayed on the ok button.</summary>
        public string StringButtonOk
        {
            get { return Loc.GetString("BC_DIALOG_BUTTON_OK"); }
        }

        /// <summary>Gets the label displayed on the shutdown button.</summary>
        public string StringButtonShutdown
        {
            get { return Loc.GetString("BC_FIRMWARE_UPDATE_BUTTON_SHUTDOWN"); }
        }

        /// <summary>Gets the label displayed on the later button.</summary>
        public string StringButtonLater
        {
            get { return Loc.GetString("BC_FIRMWARE_UPDATE_BUTTON_LATER"); }
        }


        // PROGRESS BAR

        /// <summary>Gets a value indicating whether the progress bar should be displayed.</summary>
        public bool ShowProgressBar
        {
            get {
                if (FirmwareUpdateState == FirmwareUpdateState.Preparing || FirmwareUpdateState == FirmwareUpdateState.Updating || FirmwareUpdateState == FirmwareUpdateState.Rebooting) {
                    return true;
                }

                return false;
            }
        }

        /// <summary>Gets a value indicating whether the progress bar should be indeterminate.</summary>
        public bool ProgressBarIsIndeterminate
        {
            // The update phase shows determinate progress through FirmwareUpdateProgressPercent,
            // while the prepare and reboot phases do not.
            get { return FirmwareUpdateState == FirmwareUpdateState.Preparing || FirmwareUpdateState == FirmwareUpdateState.Rebooting; }
        }


        // IMAGES

        /// <summary>Gets the path to the icon currently to be displayed.</summary>
        public string IconPath
        {
            get {
                // The file name suffix is appended to this prefix. The Error state replaces the
                // whole path with the warning icon.
                string ret = "BaseClasses/Icons/SoftwareUpdate";

                switch (FirmwareUpdateState) {

                    case FirmwareUpdateState.Success:
                    case FirmwareUpdateState.UpToDate: {

                            ret += "Success.png";
                            break;
                        }

                    case FirmwareUpdateState.Error: {
                            ret = IconPathWarning;
                            break;
                        }

                    default: {
                            ret += "Generic.png";
                            break;
                        }
                }

                return ret;
            }
        }

        /// <summary>Indication whether user selected the update process with a firmware file.</summary>
        public bool IsManualUpdate
        {
            get { return isManualUpdate; }
            set { SetProperty(ref isManualUpdate, value, "IsManualUpdate"); }
        }

        /// <summary>Indication whether controls for the manual update process are shown or not.</summary>
        public bool ShowManualUpdateControls
        {
            get { return FirmwareUpdateState == FirmwareUpdateState.ManualUpdateConfirmation; }
        }

        /// <summary>All manually selectable update types.</summary>
        public System.Collections.ObjectModel.ObservableCollection<FirmwareTypeBase> AvailableManualFirmwareType
        {
            get { return availableManualFirmwareType; }
            set { SetProperty(ref availableManualFirmwareType, value, "AvailableManualFirmwareType"); }
        }

        /// <summary>The manual update type.</summary>
        public FirmwareTypeBase ManualFirmwareType
        {
            get { return manualFirmwareType; }
            set {
                SetProperty(ref manualFirmwareType, value, "ManualFirmwareType");
                // Recomputes the HDMI requirement on every selection. A null type or an unlisted
                // type gives false.
                SelectedFirmwareTypeIsMustDisconnectHDMI = firmwareTypesMustDisconnectHDMI.Contains(value);

                NotifyPropertyChanged("EnableUpdateButton");
            }
        }

        /// <summary>Selected firmware file path to be updated.</summary>
        public string ManualFirmwareFilepath
        {
            get { return manualFirmwareFilepath; }
            set {
                SetProperty(ref manualFirmwareFilepath, value, "ManualFirmwareFilepath");
                NotifyPropertyChanged("EnableUpdateButton");
            }
        }

        /// <summary>Gets the manually selected firmware version as string.</summary>
        public string ManualFirmwareVersion
        {
            get { return manualFirmwareVersion; }
            set { SetProperty(ref manualFirmwareVersion, value, "ManualFirmwareVersion"); }
        }

        /// <summary>Headline of the manual firmware type selection.</summary>
        public string LabelFirmwareType
        {
            get { return Loc.GetString("FW_UPDATE_LABEL_FIRMWARE_TYPE"); }
        }

        /// <summary>Headline of the manual firmware file selection.</summary>
        public string LabelFilePath
        {
            get { return Loc.GetString("FW_UPDATE_LABEL_FILE_PATH"); }
        }

        /// <summary>The text of the file browsing button.</summary>
        public string LabelFileSelectButton
        {
            get { return Loc.GetString("FW_UPDATE_BUTTON_FILE_BROWSE"); }
        }

        /// <summary>Headline of the manual firmware version.</summary>
        public string LabelFirmwareVersion
        {
            get { return Loc.GetString("FW_UPDATE_LABEL_FIRMWARE_VERSION"); }
        }


        // COMMAND

        /// <summary>Update command defined by RelayCommand</summary>
        private readonly RelayCommand updateStartCommand;

        /// <summary> gets the command to start the update. </summary>
        public RelayCommand UpdateStartCommand
        {
            get { return updateStartCommand; }
        }

        /// <summary>Shutdown command defined by RelayCommand</summary>
        private readonly RelayCommand shutdownCommand;

        /// <summary> gets the command to start the shutdown, e.g. after Update finished. </summary>
        public RelayCommand ShutdownCommand
        {
            get { return shutdownCommand; }
        }

        /// <summary>Select firmware file path command defined by RelayCommand</summary>
        private RelayCommand selectFirmwareFilepathCommand;

        /// <summary> Command to select the firmware file path.</summary>
        public RelayCommand SelectFirmwareFilepathCommand
        {
            get { return selectFirmwareFilepathCommand; }
            set { SetProperty(ref selectFirmwareFilepathCommand, value, "SelectFirmwareFilepathCommand"); }
        }

        #endregion


        #region Events

        /// <summary>Raised when the shutdown command was executed.</summary>
        public event Action ShutdownEvent;

        #endregion


        #region Public Methods

        /// <summary>Constructor.</summary>
        /// <param name="inDevice">The device to update</param>
        /// <param name="inFirmwareInfoDevice">The firmware info that is currently installed on the device.</param>
        /// <param name="inFirmwareInfoUpdate">The firmware to update to.</param>
        /// <param name="inFilePath">The firmware file.</param>
        /// <param name="inAutoStartFirmwareUpdate">True if firmware update should be run automatically e.g. begin/finish without presenting dialog.</param>
        public FirmwareUpdateViewModel(Device inDevice, FirmwareInfo inFirmwareInfoDevice, FirmwareInfo inFirmwareInfoUpdate, string inFilePath, bool inAutoStartFirmwareUpdate = false)
        {
            // The view model creates its own DeviceViewModel wrapper around the given device and
            // the installed firmware info.
            this.device = new DeviceViewModel();
            this.device.device = inDevice;
            this.device.fwInfoDevice = inFirmwareInfoDevice;

            this.fwInfoUpdate = inFirmwareInfoUpdate;
            firmwareUpdateFilePath = inFilePath;
            this.autoStartFirmwareUpdate = inAutoStartFirmwareUpdate;

            this.updateStartCommand = new RelayCommand(this.OnStartFirmwareUpdate);
            this.shutdownCommand = new RelayCommand(this.OnShutdownCommand);
            selectFirmwareFilepathCommand = new RelayCommand(this.SelectFirmwareFilepath);
        }

        ~FirmwareUpdateViewModel()
        {
            // nothing to destruct yet
        }

        /// <summary>Called when the update command was executed from outside. Starts the update process.</summary>
        private void OnStartFirmwareUpdate()
        {
            StartFirmwareUpdate();
        }

        /// <summary>Called when the shutdown command was executed from outside.</summary>
        private void OnShutdownCommand()
        {
            // Copies the handler before testing it, so an unsubscribe between the null check and
            // the call cannot cause a null call.
            Action handler = ShutdownEvent;
            if (handler != null) {
                handler();
            }
        }

        protected void SelectFirmwareFilepath()
        {
            string filepath = "";
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The filter pairs are separated by "|". Each entry is a localized label followed by
            // its pattern, with .fwp files first and then all files.
            string fwp_filter = Loc.GetString("FW_UPDATE_FILTER_FIRMWARE_FILETYPE") + " (*.fwp)|*.fwp|" + Loc.GetString("FW_UPDATE_FILTER_ALL_FILETYPES") + " (*.*)|*.*";
            openFileDialog.Filter = fwp_filter;
            // Leaves the previous path unchanged if the dialog is cancelled or returns an empty
            // name.
            if (openFileDialog.ShowDialog() == DialogResult.OK) {
                filepath = openFileDialog.FileName;
            }
            if (!string.IsNullOrEmpty(filepath)) {
                ManualFirmwareFilepath = filepath;
            }
        }

        /// <summary>
        /// Starts the firmware update if possible.
        /// </summary>
        public void Init()
        {
            // Manual mode skips all version and file checks and only shows the selection controls.
            if (IsManualUpdate) {
                // the firmware version is manually selected
                FirmwareUpdateState = FirmwareUpdateState.ManualUpdateConfirmation;
            } else {
                // perform update if we have the firmware update file
                if (!Device.fwInfoDevice.IsValid || !fwInfoUpdate.IsValid) {
                    FirmwareUpdateState = FirmwareUpdateState.Error;
                } else {
                    // A device version equal to the offered one counts as up to date. When
                    // downgrades are allowed the comparison is skipped, so an equal or older
                    // offered version still proceeds.
                    if (!isDowngradeAllowed && Device.fwInfoDevice.AsVersion() >= fwInfoUpdate.AsVersion()) {
                        // firmware is up-to-date
                        FirmwareUpdateState = FirmwareUpdateState.UpToDate;
                    } else {
                        // Without auto start and with an existing file, the state is left as it
                        // is, normally Confirmation, so the user can confirm.
                        if (autoStartFirmwareUpdate && File.Exists(firmwareUpdateFilePath)) {
                            // auto start firmware update, so run without presenting dialog.
                            StartFirmwareUpdate();
                        } else {
                            if (!File.Exists(firmwareUpdateFilePath)) {
                                // file not found
                                FirmwareUpdateState = FirmwareUpdateState.Error;
                            }
                        }
                    }
                }
            }
        }

        private void StartFirmwareUpdate()
        {
            // The token source is local and never cancelled, so the token never signals and the
            // phases end only by state change or timeout.
            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;

            // Runs the cycle off the calling thread because the phases block with Thread.Sleep.
            // The state setters therefore raise change notifications from a pool thread.
            Task.Run(() => {
                RunFirmwareUpdateCycle(ct);
            }, ct);
        }

        /// <summary>
        /// Performs firmware update cycle.
        /// <para>
        /// Cycle is prepare - update - reboot (reboot is optional in some cases)
        /// </para>
        /// </summary>
        /// <returns>Indication whether the full cycle is successful executed</returns>
        public bool RunFirmwareUpdateCycle(CancellationToken ct)
        {
            bool result = true;

            int updateCount = 0;
            // When deviceSupportsMultipleUpdates is false the loop always runs once, whatever
            // numberUpdates is. When it is true, numberUpdates full prepare, update and optional
            // reboot cycles run. If numberUpdates is zero or negative, no phase runs and the
            // result stays true.
            while (updateCount < numberUpdates) {

                result = Phase1_Prepare(ref ct, TimeOutPrepare);
                if (result) {
                    result = Phase2_Update(ref ct, TimeOutUpdate);
                }

                if (result && RequiresReboot) {
                    result = Phase3_Reboot(ct, TimeOutReboot);
                }

                // A failed phase ends all remaining runs, so a later run never starts after an
                // earlier one failed.
                if (!result || !deviceSupportsMultipleUpdates) {
                    break;
                }

                updateCount++;
            }

            // This is the only place the final Success or Error state is set. The setter then
            // refreshes all dependent UI properties.
            FirmwareUpdateState = (result ? FirmwareUpdateState.Success : FirmwareUpdateState.Error);

            return result;
        }

        private bool Phase1_Prepare(ref CancellationToken ct, TimeSpan timeout)
        {
            Task.Run(() => PrepareFirmwareUpdate());

            // Waits for the derived PrepareFirmwareUpdate, running on its own task, to move the
            // state to Preparing, or to report its end without entering Preparing. Nothing bounds
            // this wait except cancellation, and the timeout only starts once Preparing is seen,
            // so the time spent before the state changes never counts against TimeOutPrepare.
            while (FirmwareUpdateState.Preparing != FirmwareUpdateState
                && FirmwareUpdateState.PreparingDoneWithSuccess != FirmwareUpdateState
                && FirmwareUpdateState.PreparingDoneWithError != FirmwareUpdateState
                && !ct.IsCancellationRequested) {
                Thread.Sleep(10);
            }
            var end = DateTime.Now.Add(timeout);

            // Polls every 100 ms, so a phase end is noticed up to about 100 ms late. Leaving
            // Preparing for any state ends the wait, and only PreparingDoneWithSuccess counts as
            // success.
            while (FirmwareUpdateState.Preparing == FirmwareUpdateState && !ct.IsCancellationRequested && DateTime.Now < end) {
                Thread.Sleep(100);
            }

            if (FirmwareUpdateState.PreparingDoneWithSuccess == FirmwareUpdateState && !ct.IsCancellationRequested) {
                // Even a PreparingDoneWithSuccess that arrives counts as failure when the deadline
                // has already passed. With a 30 s timeout, success reported at 30.05 s gives
                // false.
                return DateTime.Now < end;
            }

            return false;
        }

        private bool Phase2_Update(ref CancellationToken ct, TimeSpan timeout)
        {
            Task.Run(() => ExecuteFirmwareUpdate());

            // Also stops waiting when the derived code reports PreparingDoneWithError or
            // UpdatingDoneWithError before it ever enters Updating, or ends the update before
            // Updating is seen. Otherwise the loop would spin
            // forever, since only cancellation could end it.
            while (FirmwareUpdateState.Updating != FirmwareUpdateState
                && FirmwareUpdateState.UpdatingDoneWithSuccess != FirmwareUpdateState
                && FirmwareUpdateState.PreparingDoneWithError != FirmwareUpdateState
                && FirmwareUpdateState.UpdatingDoneWithError != FirmwareUpdateState
                && !ct.IsCancellationRequested) {
                Thread.Sleep(10);
            }

            var end = DateTime.Now.Add(timeout);

            while (FirmwareUpdateState.Updating == FirmwareUpdateState && !ct.IsCancellationRequested && DateTime.Now < end) {
                Thread.Sleep(100);
            }

            // Any state other than UpdatingDoneWithSuccess, including Updating still set at the
            // deadline, makes this phase fail.
            if (FirmwareUpdateState.UpdatingDoneWithSuccess == FirmwareUpdateState && !ct.IsCancellationRequested) {
                return DateTime.Now < end;
            }

            return false;
        }

        private bool Phase3_Reboot(CancellationToken ct, TimeSpan timeout)
        {
            // The reboot phase sets its own state, unlike the other two phases whose states are
            // set by the derived code.
            FirmwareUpdateState = FirmwareUpdateState.Rebooting;
            const int initialPollingTime = 500;            // millisecs

            // Waits half a second before the first poll, and this time is not counted against
            // TimeOutReboot.
            Thread.Sleep(initialPollingTime);

            var now = DateTime.Now;
            var end = now.Add(timeout);

            while (!IsDeviceAvailableAgain() && !ct.IsCancellationRequested && DateTime.Now < end) {
                Thread.Sleep(100);
            }

            // Success here only means the device answered before the deadline. The loop exits true
            // as soon as IsDeviceAvailableAgain returns true and the deadline has not yet passed.
            if (!ct.IsCancellationRequested) {
                return DateTime.Now < end;
            }

            return false;
        }


        /// <summary>
        /// Prepare Firmware Update.
        /// </summary>
        /// <returns>Indication whether firmware update prepare succeeded.</returns>
        public abstract bool PrepareFirmwareUpdate();

        /// <summary>
        /// Execute Firmware Update.
        /// </summary>
        /// <returns>Indication whether firmware update succeeded.</returns>
        public abstract bool ExecuteFirmwareUpdate();

        /// <summary>
        /// Check if device is available (again).
        /// </summary>
        /// <returns>Returns true if device could be detected, false otherwise.</returns>
        public abstract bool IsDeviceAvailableAgain();

        #endregion
    }
}
