namespace ControlCenter.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings_Spanish {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings_Spanish() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ControlCenter.Localization.Strings_Spanish", typeof(Strings_Spanish).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddWifiAccessoryWindow_AddIpManuallyDescription {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyDescription", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_AddIpManuallyExample {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyExample", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_AddIpManuallyHyperlink {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyHyperlink", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_AddIpManuallyInitialButton {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyInitialButton", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_AddIpManuallyInitialDescription {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyInitialDescription", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_AddIpManuallyIpAddress {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyIpAddress", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_AddIpManuallyNonBonjour {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyNonBonjour", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_Back {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Back", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_BonjourDiscoveryTimedOut {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_BonjourDiscoveryTimedOut", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_Button_ResetWiFi {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Button_ResetWiFi", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_Cancel {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Cancel", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_Connect {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Connect", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_ConnectingDevice {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_ConnectingDevice", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_DeviceAccessPointConnectionFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DeviceAccessPointConnectionFailed", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_DeviceAccessPointGatewayAddressFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DeviceAccessPointGatewayAddressFailed", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_DeviceAccessPointNotFound {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DeviceAccessPointNotFound", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_DeviceInitializationFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DeviceInitializationFailed", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_DevicePutWifiFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DevicePutWifiFailed", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_ExplanationText {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_ExplanationText", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_FailedToConnect {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_FailedToConnect", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_FailedToConnectTo {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_FailedToConnectTo", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_FailedToResetWiFiAdapter {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_FailedToResetWiFiAdapter", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_Finish {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Finish", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_FinishExplanation {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_FinishExplanation", resourceCulture);
            }
        }
        
        public static string AddWiFiAccessoryWindow_HiddenDevices {
            get {
                return ResourceManager.GetString("AddWiFiAccessoryWindow_HiddenDevices", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_HomeKitWarning {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_HomeKitWarning", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_Identify {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Identify", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NetworkLabel {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NetworkLabel", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NewDevices {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NewDevices", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NoDevicesWarning {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoDevicesWarning", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NoDevicesWarningTitle {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoDevicesWarningTitle", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NoNetworks {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoNetworks", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NoWiFiAdapterWarning {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiAdapterWarning", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NoWiFiAdapterWarningTitle {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiAdapterWarningTitle", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NoWiFiPermissionsButton {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiPermissionsButton", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NoWiFiPermissionsWarning {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiPermissionsWarning", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_NoWiFiPermissionsWarningTitle {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiPermissionsWarningTitle", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_PasswordLabel {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_PasswordLabel", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_Reveal {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Reveal", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_SearchingDevices {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SearchingDevices", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_SelectWiFiNetwork {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SelectWiFiNetwork", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_SelectWiFiNetworkExplanation {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SelectWiFiNetworkExplanation", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_SuccessfullyConnected {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SuccessfullyConnected", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_SuccessfullyConnectedTo {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SuccessfullyConnectedTo", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_SuccessfullyRevealed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SuccessfullyRevealed", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_Title {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Title", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_TryAgain {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_TryAgain", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_WaitFor {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WaitFor", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_WiFiAdapterProblem {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiAdapterProblem", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_WiFiBand {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiBand", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_WiFiBand2_4GHz {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiBand2_4GHz", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_WiFiBand5GHz {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiBand5GHz", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_WiFiBandAutomatic {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiBandAutomatic", resourceCulture);
            }
        }
        
        public static string AddWifiAccessoryWindow_WiFiNetworkOfDeviceConnectionFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiNetworkOfDeviceConnectionFailed", resourceCulture);
            }
        }
        
        public static string AiSceneGenerator_Description {
            get {
                return ResourceManager.GetString("AiSceneGenerator_Description", resourceCulture);
            }
        }
        
        public static string AiSceneGenerator_EnterAPrompt {
            get {
                return ResourceManager.GetString("AiSceneGenerator_EnterAPrompt", resourceCulture);
            }
        }
        
        public static string AiSceneGenerator_ErrorDescription {
            get {
                return ResourceManager.GetString("AiSceneGenerator_ErrorDescription", resourceCulture);
            }
        }
        
        public static string AiSceneGenerator_Generate {
            get {
                return ResourceManager.GetString("AiSceneGenerator_Generate", resourceCulture);
            }
        }
        
        public static string AiSceneGenerator_Title {
            get {
                return ResourceManager.GetString("AiSceneGenerator_Title", resourceCulture);
            }
        }
        
        public static string DeviceSettings_CantEnableStudioModeMessageBox_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_CantEnableStudioModeMessageBox_Text", resourceCulture);
            }
        }
        
        public static string DeviceSettings_CantEnableStudioModeMessageBox_Title {
            get {
                return ResourceManager.GetString("DeviceSettings_CantEnableStudioModeMessageBox_Title", resourceCulture);
            }
        }
        
        public static string DeviceSettings_EnableStudioModeMessageBox_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_EnableStudioModeMessageBox_Text", resourceCulture);
            }
        }
        
        public static string DeviceSettings_EnableStudioModeMessageBox_Title {
            get {
                return ResourceManager.GetString("DeviceSettings_EnableStudioModeMessageBox_Title", resourceCulture);
            }
        }
        
        public static string DeviceSettings_FirmwareUpdateLowBattery_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_FirmwareUpdateLowBattery_Text", resourceCulture);
            }
        }
        
        public static string DeviceSettings_FirmwareUpdateLowBattery_Title {
            get {
                return ResourceManager.GetString("DeviceSettings_FirmwareUpdateLowBattery_Title", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBox_Cancel {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBox_Cancel", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBox_Hide {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBox_Hide", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBox_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBox_Text", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBox_TitleQuestion {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBox_TitleQuestion", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBoxFavorite_Cancel {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavorite_Cancel", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBoxFavorite_Delete {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavorite_Delete", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBoxFavoriteColor_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavoriteColor_Text", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBoxFavoriteColor_TitleQuestion {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavoriteColor_TitleQuestion", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBoxFavoriteScene_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavoriteScene_Text", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBoxFavoriteScene_TitleQuestion {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavoriteScene_TitleQuestion", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBoxSceneColor_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxSceneColor_Text", resourceCulture);
            }
        }
        
        public static string DeviceSettings_WarningMessageBoxSceneColor_TitleQuestion {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxSceneColor_TitleQuestion", resourceCulture);
            }
        }
        
        public static string DeviceSettingsAddSceneButton {
            get {
                return ResourceManager.GetString("DeviceSettingsAddSceneButton", resourceCulture);
            }
        }
        
        public static string DeviceSettingsFavorites {
            get {
                return ResourceManager.GetString("DeviceSettingsFavorites", resourceCulture);
            }
        }
        
        public static string DeviceSettingsNoScenesSelectedText {
            get {
                return ResourceManager.GetString("DeviceSettingsNoScenesSelectedText", resourceCulture);
            }
        }
        
        public static string DeviceSettingsNoScenesText {
            get {
                return ResourceManager.GetString("DeviceSettingsNoScenesText", resourceCulture);
            }
        }
        
        public static string DeviceSettingsTabHeaderColors {
            get {
                return ResourceManager.GetString("DeviceSettingsTabHeaderColors", resourceCulture);
            }
        }
        
        public static string DeviceSettingsTabHeaderGeneral {
            get {
                return ResourceManager.GetString("DeviceSettingsTabHeaderGeneral", resourceCulture);
            }
        }
        
        public static string DeviceSettingsTabHeaderScenes {
            get {
                return ResourceManager.GetString("DeviceSettingsTabHeaderScenes", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_AdvancedRegionExpander {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_AdvancedRegionExpander", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Apply {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Apply", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_BatteryRegionExpander {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_BatteryRegionExpander", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Brightness {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Brightness", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Cancel {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Cancel", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_CheckBox_AdjustBrightness {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_AdjustBrightness", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_CheckBox_DisableWifi {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_DisableWifi", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_CheckBox_EnableStudioMode {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_EnableStudioMode", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_CheckBox_SaveEnergy_Part1 {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_SaveEnergy_Part1", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_CheckBox_SaveEnergy_Part2 {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_SaveEnergy_Part2", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Defaults {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Defaults", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Device {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Device", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_DurationExplanation {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_DurationExplanation", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Firmware {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Firmware", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_HideProduct {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_HideProduct", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_IdentifyProduct {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_IdentifyProduct", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Ip {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Ip", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_MinimumBatteryLevel {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_MinimumBatteryLevel", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Ok {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Ok", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_PowerInfo {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_PowerInfo", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_PowerRestored {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_PowerRestored", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_ProductName {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_ProductName", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlAutoBrightness {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightness", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlAutoBrightness_Balanced {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightness_Balanced", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlAutoBrightness_Bright {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightness_Bright", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlAutoBrightness_Cozy {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightness_Cozy", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlAutoBrightnessDescription {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightnessDescription", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlAutoBrightnessDescriptionLink {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightnessDescriptionLink", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlAutoBrightnessFormat {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightnessFormat", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlButtonAssigned {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlButtonAssigned", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlFirmwareVersion {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlFirmwareVersion", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlPairedButNotConnectedDescription {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlPairedButNotConnectedDescription", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlPairingDescription {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlPairingDescription", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlPairingStarted {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlPairingStarted", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlRegionExpander {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlRegionExpander", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlStartPairing {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlStartPairing", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlStatus {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlStatus", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlStatusConnected {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlStatusConnected", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlStatusPaired {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlStatusPaired", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RemoteControlUnpair {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlUnpair", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RestoreDefaults {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RestoreDefaults", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_RestoreLastUsed {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RestoreLastUsed", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Scene_Activate {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Scene_Activate", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Scene_ActivateDescription {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Scene_ActivateDescription", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_SerialNumber {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_SerialNumber", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_Tooltip_MinimumBatteryLevel {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Tooltip_MinimumBatteryLevel", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_UpdateFirmware {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_UpdateFirmware", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindow_WiFiLEDBrightness {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_WiFiLEDBrightness", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindowCopyScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowCopyScene", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindowDeleteScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowDeleteScene", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindowDuplicateScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowDuplicateScene", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindowPasteScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowPasteScene", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindowRenameScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowRenameScene", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindowResetScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowResetScene", resourceCulture);
            }
        }
        
        public static string DeviceSettingsWindowSceneCopyPlaceholder {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowSceneCopyPlaceholder", resourceCulture);
            }
        }
        
        public static string MainWindow_AddAccessory {
            get {
                return ResourceManager.GetString("MainWindow_AddAccessory", resourceCulture);
            }
        }
        
        public static string MainWindow_buttonAddAccessory_Tooltip {
            get {
                return ResourceManager.GetString("MainWindow_buttonAddAccessory_Tooltip", resourceCulture);
            }
        }
        
        public static string MainWindow_buttonGlobalOnOff_Tooltip {
            get {
                return ResourceManager.GetString("MainWindow_buttonGlobalOnOff_Tooltip", resourceCulture);
            }
        }
        
        public static string MainWindow_buttonPreferences_Tooltip {
            get {
                return ResourceManager.GetString("MainWindow_buttonPreferences_Tooltip", resourceCulture);
            }
        }
        
        public static string MainWindow_Welcome {
            get {
                return ResourceManager.GetString("MainWindow_Welcome", resourceCulture);
            }
        }
        
        public static string MainWindow_WelcomeText {
            get {
                return ResourceManager.GetString("MainWindow_WelcomeText", resourceCulture);
            }
        }
        
        public static string PreferencesWindow {
            get {
                return ResourceManager.GetString("PreferencesWindow", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_Apply {
            get {
                return ResourceManager.GetString("PreferencesWindow_Apply", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_AutomaticallyUpdate {
            get {
                return ResourceManager.GetString("PreferencesWindow_AutomaticallyUpdate", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_Cancel {
            get {
                return ResourceManager.GetString("PreferencesWindow_Cancel", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_CheckForUpdates {
            get {
                return ResourceManager.GetString("PreferencesWindow_CheckForUpdates", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_LinkAccessoryControls {
            get {
                return ResourceManager.GetString("PreferencesWindow_LinkAccessoryControls", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_LinkAccessoryControls_Info {
            get {
                return ResourceManager.GetString("PreferencesWindow_LinkAccessoryControls_Info", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_More {
            get {
                return ResourceManager.GetString("PreferencesWindow_More", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_OK {
            get {
                return ResourceManager.GetString("PreferencesWindow_OK", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_RevealHiddenAccessories {
            get {
                return ResourceManager.GetString("PreferencesWindow_RevealHiddenAccessories", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_RevealHiddenAccessories_Info {
            get {
                return ResourceManager.GetString("PreferencesWindow_RevealHiddenAccessories_Info", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_SwitchOffAccessoriesOnSuspend {
            get {
                return ResourceManager.GetString("PreferencesWindow_SwitchOffAccessoriesOnSuspend", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_SwitchOffAccessoriesOnSuspend_Info {
            get {
                return ResourceManager.GetString("PreferencesWindow_SwitchOffAccessoriesOnSuspend_Info", resourceCulture);
            }
        }
        
        public static string PreferencesWindow_WindowsNotifications {
            get {
                return ResourceManager.GetString("PreferencesWindow_WindowsNotifications", resourceCulture);
            }
        }
        
        public static string Program_ApplicationAlreadyRunningText {
            get {
                return ResourceManager.GetString("Program_ApplicationAlreadyRunningText", resourceCulture);
            }
        }
        
        public static string Program_ApplicationAlreadyRunningTitle {
            get {
                return ResourceManager.GetString("Program_ApplicationAlreadyRunningTitle", resourceCulture);
            }
        }
        
        public static string RemoteControlTooltipAssignedTo {
            get {
                return ResourceManager.GetString("RemoteControlTooltipAssignedTo", resourceCulture);
            }
        }
        
        public static string RemoteControlTooltipDisconnected {
            get {
                return ResourceManager.GetString("RemoteControlTooltipDisconnected", resourceCulture);
            }
        }
        
        public static string RemoteControlTooltipPaired {
            get {
                return ResourceManager.GetString("RemoteControlTooltipPaired", resourceCulture);
            }
        }
        
        public static string Scene_Background {
            get {
                return ResourceManager.GetString("Scene_Background", resourceCulture);
            }
        }
        
        public static string Scene_Backwards {
            get {
                return ResourceManager.GetString("Scene_Backwards", resourceCulture);
            }
        }
        
        public static string Scene_Breathing {
            get {
                return ResourceManager.GetString("Scene_Breathing", resourceCulture);
            }
        }
        
        public static string Scene_Candy {
            get {
                return ResourceManager.GetString("Scene_Candy", resourceCulture);
            }
        }
        
        public static string Scene_Colors {
            get {
                return ResourceManager.GetString("Scene_Colors", resourceCulture);
            }
        }
        
        public static string Scene_Comet {
            get {
                return ResourceManager.GetString("Scene_Comet", resourceCulture);
            }
        }
        
        public static string Scene_Crossfade {
            get {
                return ResourceManager.GetString("Scene_Crossfade", resourceCulture);
            }
        }
        
        public static string Scene_Define_2_colors_for_your_scene_ {
            get {
                return ResourceManager.GetString("Scene_Define 2 colors for your scene.", resourceCulture);
            }
        }
        
        public static string Scene_Define_how_long_each_color_is_shown_ {
            get {
                return ResourceManager.GetString("Scene_Define how long each color is shown.", resourceCulture);
            }
        }
        
        public static string Scene_Define_up_to_6_colors_for_your_scene_ {
            get {
                return ResourceManager.GetString("Scene_Define up to 6 colors for your scene.", resourceCulture);
            }
        }
        
        public static string Scene_Define_up_to_7_colors_for_your_scene_ {
            get {
                return ResourceManager.GetString("Scene_Define up to 7 colors for your scene.", resourceCulture);
            }
        }
        
        public static string Scene_Direction {
            get {
                return ResourceManager.GetString("Scene_Direction", resourceCulture);
            }
        }
        
        public static string Scene_Duration {
            get {
                return ResourceManager.GetString("Scene_Duration", resourceCulture);
            }
        }
        
        public static string Scene_Dynamic {
            get {
                return ResourceManager.GetString("Scene_Dynamic", resourceCulture);
            }
        }
        
        public static string Scene_Fast {
            get {
                return ResourceManager.GetString("Scene_Fast", resourceCulture);
            }
        }
        
        public static string Scene_Flow {
            get {
                return ResourceManager.GetString("Scene_Flow", resourceCulture);
            }
        }
        
        public static string Scene_Foreground {
            get {
                return ResourceManager.GetString("Scene_Foreground", resourceCulture);
            }
        }
        
        public static string Scene_Forward {
            get {
                return ResourceManager.GetString("Scene_Forward", resourceCulture);
            }
        }
        
        public static string Scene_Fusion {
            get {
                return ResourceManager.GetString("Scene_Fusion", resourceCulture);
            }
        }
        
        public static string Scene_Glitch {
            get {
                return ResourceManager.GetString("Scene_Glitch", resourceCulture);
            }
        }
        
        public static string Scene_Instant {
            get {
                return ResourceManager.GetString("Scene_Instant", resourceCulture);
            }
        }
        
        public static string Scene_Kaleidoscope {
            get {
                return ResourceManager.GetString("Scene_Kaleidoscope", resourceCulture);
            }
        }
        
        public static string Scene_Medium {
            get {
                return ResourceManager.GetString("Scene_Medium", resourceCulture);
            }
        }
        
        public static string Scene_Number_of_stars {
            get {
                return ResourceManager.GetString("Scene_Number of stars", resourceCulture);
            }
        }
        
        public static string Scene_Pendulum {
            get {
                return ResourceManager.GetString("Scene_Pendulum", resourceCulture);
            }
        }
        
        public static string Scene_Pulse_Width {
            get {
                return ResourceManager.GetString("Scene_Pulse Width", resourceCulture);
            }
        }
        
        public static string Scene_Rainbow {
            get {
                return ResourceManager.GetString("Scene_Rainbow", resourceCulture);
            }
        }
        
        public static string Scene_Siren {
            get {
                return ResourceManager.GetString("Scene_Siren", resourceCulture);
            }
        }
        
        public static string Scene_Slow {
            get {
                return ResourceManager.GetString("Scene_Slow", resourceCulture);
            }
        }
        
        public static string Scene_Spectrum {
            get {
                return ResourceManager.GetString("Scene_Spectrum", resourceCulture);
            }
        }
        
        public static string Scene_Speed {
            get {
                return ResourceManager.GetString("Scene_Speed", resourceCulture);
            }
        }
        
        public static string Scene_Stargazer {
            get {
                return ResourceManager.GetString("Scene_Stargazer", resourceCulture);
            }
        }
        
        public static string Scene_Sunrise {
            get {
                return ResourceManager.GetString("Scene_Sunrise", resourceCulture);
            }
        }
        
        public static string Scene_This_scene_uses_pre_defined_colors_ {
            get {
                return ResourceManager.GetString("Scene_This scene uses pre-defined colors.", resourceCulture);
            }
        }
        
        public static string Scene_This_scene_uses_random_colors_ {
            get {
                return ResourceManager.GetString("Scene_This scene uses random colors.", resourceCulture);
            }
        }
        
        public static string Scene_Trailblazer {
            get {
                return ResourceManager.GetString("Scene_Trailblazer", resourceCulture);
            }
        }
        
        public static string Scene_Transition {
            get {
                return ResourceManager.GetString("Scene_Transition", resourceCulture);
            }
        }
        
        public static string Scene_Transition_Speed {
            get {
                return ResourceManager.GetString("Scene_Transition Speed", resourceCulture);
            }
        }
        
        public static string Scene_Trickle {
            get {
                return ResourceManager.GetString("Scene_Trickle", resourceCulture);
            }
        }
        
        public static string Scene_Untitled_Scene {
            get {
                return ResourceManager.GetString("Scene_Untitled Scene", resourceCulture);
            }
        }
        
        public static string Scene_Very_Slow {
            get {
                return ResourceManager.GetString("Scene_Very Slow", resourceCulture);
            }
        }
        
        public static string ToastNotification_FimwareUpdate {
            get {
                return ResourceManager.GetString("ToastNotification_FimwareUpdate", resourceCulture);
            }
        }
        
        public static string ToastNotification_FimwareUpdate_Title {
            get {
                return ResourceManager.GetString("ToastNotification_FimwareUpdate_Title", resourceCulture);
            }
        }
        
        public static string ToastNotification_LowBatteryLevel {
            get {
                return ResourceManager.GetString("ToastNotification_LowBatteryLevel", resourceCulture);
            }
        }
        
        public static string ToastNotification_LowBatteryLevel_Title {
            get {
                return ResourceManager.GetString("ToastNotification_LowBatteryLevel_Title", resourceCulture);
            }
        }
        
        public static string ToastNotification_SoftwareUpdate {
            get {
                return ResourceManager.GetString("ToastNotification_SoftwareUpdate", resourceCulture);
            }
        }
        
        public static string ToastNotification_SoftwareUpdate_Title {
            get {
                return ResourceManager.GetString("ToastNotification_SoftwareUpdate_Title", resourceCulture);
            }
        }
        
        public static string Update_UpdateErrorText {
            get {
                return ResourceManager.GetString("Update_UpdateErrorText", resourceCulture);
            }
        }
        
        public static string Update_UpdateErrorTitle {
            get {
                return ResourceManager.GetString("Update_UpdateErrorTitle", resourceCulture);
            }
        }
        
        public static string WifiAccessory_ActivatingScene {
            get {
                return ResourceManager.GetString("WifiAccessory_ActivatingScene", resourceCulture);
            }
        }
        
        public static string WifiAccessory_BatteryInfoTooltip {
            get {
                return ResourceManager.GetString("WifiAccessory_BatteryInfoTooltip", resourceCulture);
            }
        }
        
        public static string WifiAccessory_Button_DeviceSettings {
            get {
                return ResourceManager.GetString("WifiAccessory_Button_DeviceSettings", resourceCulture);
            }
        }
        
        public static string WifiAccessory_Button_OnOff {
            get {
                return ResourceManager.GetString("WifiAccessory_Button_OnOff", resourceCulture);
            }
        }
        
        public static string WifiAccessory_CriticalUpdateAvailable {
            get {
                return ResourceManager.GetString("WifiAccessory_CriticalUpdateAvailable", resourceCulture);
            }
        }
        
        public static string WifiAccessory_Eve_Lock_Explanation {
            get {
                return ResourceManager.GetString("WifiAccessory_Eve_Lock_Explanation", resourceCulture);
            }
        }
        
        public static string WifiAccessory_Eve_Lock_Warning {
            get {
                return ResourceManager.GetString("WifiAccessory_Eve_Lock_Warning", resourceCulture);
            }
        }
        
        public static string WifiAccessory_No_Color_Explanation {
            get {
                return ResourceManager.GetString("WifiAccessory_No_Color_Explanation", resourceCulture);
            }
        }
        
        public static string WifiAccessory_No_Scene_Explanation {
            get {
                return ResourceManager.GetString("WifiAccessory_No_Scene_Explanation", resourceCulture);
            }
        }
        
        public static string WifiAccessory_PowerSource_Battery {
            get {
                return ResourceManager.GetString("WifiAccessory_PowerSource_Battery", resourceCulture);
            }
        }
        
        public static string WifiAccessory_PowerSource_PowerAdapter {
            get {
                return ResourceManager.GetString("WifiAccessory_PowerSource_PowerAdapter", resourceCulture);
            }
        }
        
        public static string WifiAccessory_Slider_Brightness {
            get {
                return ResourceManager.GetString("WifiAccessory_Slider_Brightness", resourceCulture);
            }
        }
        
        public static string WifiAccessory_Slider_ColorTemperature {
            get {
                return ResourceManager.GetString("WifiAccessory_Slider_ColorTemperature", resourceCulture);
            }
        }
        
        public static string WifiAccessory_Slider_MAX {
            get {
                return ResourceManager.GetString("WifiAccessory_Slider_MAX", resourceCulture);
            }
        }
        
        public static string WifiAccessory_StudioModeTooltip {
            get {
                return ResourceManager.GetString("WifiAccessory_StudioModeTooltip", resourceCulture);
            }
        }
    }
}
