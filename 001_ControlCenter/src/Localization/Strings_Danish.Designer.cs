namespace ControlCenter.Localization {
    using System;

    /// <summary>
    ///   Resource class for Danish strings that returns translations.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Strings_Danish {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings_Danish() {
        }
        
        /// <summary>
        ///   Resource Manager for Danish strings that returns translations.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ControlCenter.Localization.Strings_Danish", typeof(Strings_Danish).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property, for all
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
        
        /// <summary>
        ///   Looks up a localized string similar to If Bonjour does not detect your accessory, you can add it manually if you know its IP address..
        /// </summary>
        public static string AddWifiAccessoryWindow_AddIpManuallyDescription {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Example: 192.168.1.100.
        /// </summary>
        public static string AddWifiAccessoryWindow_AddIpManuallyExample {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyExample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don’t know the IP address? Find out here.
        /// </summary>
        public static string AddWifiAccessoryWindow_AddIpManuallyHyperlink {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyHyperlink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Manually.
        /// </summary>
        public static string AddWifiAccessoryWindow_AddIpManuallyInitialButton {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyInitialButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If this accessory supports WiFi and has already been added to a WiFi network, but Bonjour hasn’t detected it, you can add it manually..
        /// </summary>
        public static string AddWifiAccessoryWindow_AddIpManuallyInitialDescription {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyInitialDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP Address:.
        /// </summary>
        public static string AddWifiAccessoryWindow_AddIpManuallyIpAddress {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyIpAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sadly, there was no device found.
        /// </summary>
        public static string AddWifiAccessoryWindow_AddIpManuallyNonBonjour {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_AddIpManuallyNonBonjour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back.
        /// </summary>
        public static string AddWifiAccessoryWindow_Back {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No new devices were found..
        /// </summary>
        public static string AddWifiAccessoryWindow_BonjourDiscoveryTimedOut {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_BonjourDiscoveryTimedOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset adapter.
        /// </summary>
        public static string AddWifiAccessoryWindow_Button_ResetWiFi {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Button_ResetWiFi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string AddWifiAccessoryWindow_Cancel {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect.
        /// </summary>
        public static string AddWifiAccessoryWindow_Connect {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Connect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connecting the device to {0}....
        /// </summary>
        public static string AddWifiAccessoryWindow_ConnectingDevice {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_ConnectingDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to connect to the accessory&apos;s WiFi network..
        /// </summary>
        public static string AddWifiAccessoryWindow_DeviceAccessPointConnectionFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DeviceAccessPointConnectionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connecting to the accessory temporarily failed..
        /// </summary>
        public static string AddWifiAccessoryWindow_DeviceAccessPointGatewayAddressFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DeviceAccessPointGatewayAddressFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Accessory not found..
        /// </summary>
        public static string AddWifiAccessoryWindow_DeviceAccessPointNotFound {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DeviceAccessPointNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device initialization failed..
        /// </summary>
        public static string AddWifiAccessoryWindow_DeviceInitializationFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DeviceInitializationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to publish WiFi network to accessory.
        /// </summary>
        public static string AddWifiAccessoryWindow_DevicePutWifiFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_DevicePutWifiFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adds accessories to a WiFi network..
        /// </summary>
        public static string AddWifiAccessoryWindow_ExplanationText {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_ExplanationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to connect....
        /// </summary>
        public static string AddWifiAccessoryWindow_FailedToConnect {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_FailedToConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to connect to the device to {0} WiFi network.
        ///
        ///{1}.
        /// </summary>
        public static string AddWifiAccessoryWindow_FailedToConnectTo {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_FailedToConnectTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to reset adapter..
        /// </summary>
        public static string AddWifiAccessoryWindow_FailedToResetWiFiAdapter {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_FailedToResetWiFiAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finish.
        /// </summary>
        public static string AddWifiAccessoryWindow_Finish {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Finish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can now close this window.
        ///
        ///The accessories will appear in the main window after a few seconds. You can then rename and arrange them..
        /// </summary>
        public static string AddWifiAccessoryWindow_FinishExplanation {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_FinishExplanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hidden Devices.
        /// </summary>
        public static string AddWiFiAccessoryWindow_HiddenDevices {
            get {
                return ResourceManager.GetString("AddWiFiAccessoryWindow_HiddenDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Legrand @Home and BTicino 3EASYHOME WiFi accessories have to be added with the DIGITAL HOME Classic app..
        /// </summary>
        public static string AddWifiAccessoryWindow_HomeKitWarning {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_HomeKitWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identify.
        /// </summary>
        public static string AddWifiAccessoryWindow_Identify {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Identify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Network:.
        /// </summary>
        public static string AddWifiAccessoryWindow_NetworkLabel {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NetworkLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Devices.
        /// </summary>
        public static string AddWifiAccessoryWindow_NewDevices {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NewDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No new devices were found..
        /// </summary>
        public static string AddWifiAccessoryWindow_NoDevicesWarning {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoDevicesWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No devices found.
        /// </summary>
        public static string AddWifiAccessoryWindow_NoDevicesWarningTitle {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoDevicesWarningTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No networks have been found..
        /// </summary>
        public static string AddWifiAccessoryWindow_NoNetworks {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoNetworks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No WiFi adapter has been found. Please first set up WiFi on your computer..
        /// </summary>
        public static string AddWifiAccessoryWindow_NoWiFiAdapterWarning {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiAdapterWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No WiFi adapter found.
        /// </summary>
        public static string AddWifiAccessoryWindow_NoWiFiAdapterWarningTitle {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiAdapterWarningTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open ms-settings://privacy/locationservices.
        /// </summary>
        public static string AddWifiAccessoryWindow_NoWiFiPermissionsButton {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiPermissionsButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please go to Windows Settings &gt; Privacy &amp; security &gt; Location and allow your desktop apps to access the device&apos;s location..
        /// </summary>
        public static string AddWifiAccessoryWindow_NoWiFiPermissionsWarning {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiPermissionsWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Location access denied.
        /// </summary>
        public static string AddWifiAccessoryWindow_NoWiFiPermissionsWarningTitle {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_NoWiFiPermissionsWarningTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password:.
        /// </summary>
        public static string AddWifiAccessoryWindow_PasswordLabel {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_PasswordLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reveal.
        /// </summary>
        public static string AddWifiAccessoryWindow_Reveal {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Reveal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Searching for new devices....
        /// </summary>
        public static string AddWifiAccessoryWindow_SearchingDevices {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SearchingDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the WiFi network you want to add your accessories to..
        /// </summary>
        public static string AddWifiAccessoryWindow_SelectWiFiNetwork {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SelectWiFiNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can change the network’s password.
        ///
        ///IMPORTANT: Do not change the network’s name!.
        /// </summary>
        public static string AddWifiAccessoryWindow_SelectWiFiNetworkExplanation {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SelectWiFiNetworkExplanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully connected..
        /// </summary>
        public static string AddWifiAccessoryWindow_SuccessfullyConnected {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SuccessfullyConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully connected to the device to {0}. {1}.
        ///
        ///You can now minimize this window..
        /// </summary>
        public static string AddWifiAccessoryWindow_SuccessfullyConnectedTo {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SuccessfullyConnectedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WiFi login code revealed..
        /// </summary>
        public static string AddWifiAccessoryWindow_SuccessfullyRevealed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_SuccessfullyRevealed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set up WiFi.
        /// </summary>
        public static string AddWifiAccessoryWindow_Title {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Try again.
        /// </summary>
        public static string AddWifiAccessoryWindow_TryAgain {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_TryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow a couple of seconds for the accessory to switch its WiFi frequency band..
        /// </summary>
        public static string AddWifiAccessoryWindow_WaitFor {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WaitFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If a device cannot connect to a WiFi network, try to reset WiFi adapter.
        ///
        ///It might take some seconds for WiFi connection to be established again..
        /// </summary>
        public static string AddWifiAccessoryWindow_WiFiAdapterProblem {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiAdapterProblem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WiFi Band:.
        /// </summary>
        public static string AddWifiAccessoryWindow_WiFiBand {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiBand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 2.4 GHz.
        /// </summary>
        public static string AddWifiAccessoryWindow_WiFiBand2_4GHz {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiBand2_4GHz", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 5 GHz.
        /// </summary>
        public static string AddWifiAccessoryWindow_WiFiBand5GHz {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiBand5GHz", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic.
        /// </summary>
        public static string AddWifiAccessoryWindow_WiFiBandAutomatic {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiBandAutomatic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to connect to the accessory&apos;s WiFi network: {0}.
        /// </summary>
        public static string AddWifiAccessoryWindow_WiFiNetworkOfDeviceConnectionFailed {
            get {
                return ResourceManager.GetString("AddWifiAccessoryWindow_WiFiNetworkOfDeviceConnectionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates a new scene based on your description. Let your light design your days..
        /// </summary>
        public static string AiSceneGenerator_Description {
            get {
                return ResourceManager.GetString("AiSceneGenerator_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ask anything about your light.
        /// </summary>
        public static string AiSceneGenerator_EnterAPrompt {
            get {
                return ResourceManager.GetString("AiSceneGenerator_EnterAPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to These are just some common examples.
        ///
        ///Please use one of your own.
        /// </summary>
        public static string AiSceneGenerator_ErrorDescription {
            get {
                return ResourceManager.GetString("AiSceneGenerator_ErrorDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate.
        /// </summary>
        public static string AiSceneGenerator_Generate {
            get {
                return ResourceManager.GetString("AiSceneGenerator_Generate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to AI Scene Generator.
        /// </summary>
        public static string AiSceneGenerator_Title {
            get {
                return ResourceManager.GetString("AiSceneGenerator_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In order to enable Studio mode, set the battery level of the remote control to a value greater or equal then {0}%..
        /// </summary>
        public static string DeviceSettings_CantEnableStudioModeMessageBox_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_CantEnableStudioModeMessageBox_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Studio mode not available.
        /// </summary>
        public static string DeviceSettings_CantEnableStudioModeMessageBox_Title {
            get {
                return ResourceManager.GetString("DeviceSettings_CantEnableStudioModeMessageBox_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In Studio mode, your accessory uses the same LEDs as the remote control..
        /// </summary>
        public static string DeviceSettings_EnableStudioModeMessageBox_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_EnableStudioModeMessageBox_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Studio mode enabled.
        /// </summary>
        public static string DeviceSettings_EnableStudioModeMessageBox_Title {
            get {
                return ResourceManager.GetString("DeviceSettings_EnableStudioModeMessageBox_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control has battery level lower than 20%.
        ///Please charge it before updating firmware..
        /// </summary>
        public static string DeviceSettings_FirmwareUpdateLowBattery_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_FirmwareUpdateLowBattery_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low battery.
        /// </summary>
        public static string DeviceSettings_FirmwareUpdateLowBattery_Title {
            get {
                return ResourceManager.GetString("DeviceSettings_FirmwareUpdateLowBattery_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string DeviceSettings_WarningMessageBox_Cancel {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBox_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide.
        /// </summary>
        public static string DeviceSettings_WarningMessageBox_Hide {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBox_Hide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can always use the on-off button to hide this product..
        /// </summary>
        public static string DeviceSettings_WarningMessageBox_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBox_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to hide this product from the main window?.
        /// </summary>
        public static string DeviceSettings_WarningMessageBox_TitleQuestion {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBox_TitleQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string DeviceSettings_WarningMessageBoxFavorite_Cancel {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavorite_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        public static string DeviceSettings_WarningMessageBoxFavorite_Delete {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavorite_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete &quot;{0}&quot; as a favorite color?.
        /// </summary>
        public static string DeviceSettings_WarningMessageBoxFavoriteColor_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavoriteColor_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to delete this color as a favorite?.
        /// </summary>
        public static string DeviceSettings_WarningMessageBoxFavoriteColor_TitleQuestion {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavoriteColor_TitleQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete &quot;{0}&quot; as a favorite scene?.
        /// </summary>
        public static string DeviceSettings_WarningMessageBoxFavoriteScene_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavoriteScene_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to delete this scene as a favorite?.
        /// </summary>
        public static string DeviceSettings_WarningMessageBoxFavoriteScene_TitleQuestion {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxFavoriteScene_TitleQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete &quot;{0}&quot; as scene color?.
        /// </summary>
        public static string DeviceSettings_WarningMessageBoxSceneColor_Text {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxSceneColor_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This will not modify the scene, the color will still be available in the color picker..
        /// </summary>
        public static string DeviceSettings_WarningMessageBoxSceneColor_TitleQuestion {
            get {
                return ResourceManager.GetString("DeviceSettings_WarningMessageBoxSceneColor_TitleQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Scene.
        /// </summary>
        public static string DeviceSettingsAddSceneButton {
            get {
                return ResourceManager.GetString("DeviceSettingsAddSceneButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Favorites.
        /// </summary>
        public static string DeviceSettingsFavorites {
            get {
                return ResourceManager.GetString("DeviceSettingsFavorites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To add favorite scenes, right click on the scene in the list on the left..
        /// </summary>
        public static string DeviceSettingsNoScenesSelectedText {
            get {
                return ResourceManager.GetString("DeviceSettingsNoScenesSelectedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No scenes available..
        /// </summary>
        public static string DeviceSettingsNoScenesText {
            get {
                return ResourceManager.GetString("DeviceSettingsNoScenesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Colors.
        /// </summary>
        public static string DeviceSettingsTabHeaderColors {
            get {
                return ResourceManager.GetString("DeviceSettingsTabHeaderColors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to General.
        /// </summary>
        public static string DeviceSettingsTabHeaderGeneral {
            get {
                return ResourceManager.GetString("DeviceSettingsTabHeaderGeneral", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scenes.
        /// </summary>
        public static string DeviceSettingsTabHeaderScenes {
            get {
                return ResourceManager.GetString("DeviceSettingsTabHeaderScenes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wi-Fi Settings.
        /// </summary>
        public static string DeviceSettingsWindow_AdvancedRegionExpander {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_AdvancedRegionExpander", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apply.
        /// </summary>
        public static string DeviceSettingsWindow_Apply {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery.
        /// </summary>
        public static string DeviceSettingsWindow_BatteryRegionExpander {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_BatteryRegionExpander", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brightness.
        /// </summary>
        public static string DeviceSettingsWindow_Brightness {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Brightness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string DeviceSettingsWindow_Cancel {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adjust brightness while dimming.
        /// </summary>
        public static string DeviceSettingsWindow_CheckBox_AdjustBrightness {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_AdjustBrightness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable WiFi.
        /// </summary>
        public static string DeviceSettingsWindow_CheckBox_DisableWifi {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_DisableWifi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Studio Mode.
        /// </summary>
        public static string DeviceSettingsWindow_CheckBox_EnableStudioMode {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_EnableStudioMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable automatic dimming at min. battery level.
        /// </summary>
        public static string DeviceSettingsWindow_CheckBox_SaveEnergy_Part1 {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_SaveEnergy_Part1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable automatic dimming at min. battery level of:.
        /// </summary>
        public static string DeviceSettingsWindow_CheckBox_SaveEnergy_Part2 {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_CheckBox_SaveEnergy_Part2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Defaults.
        /// </summary>
        public static string DeviceSettingsWindow_Defaults {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Defaults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product.
        /// </summary>
        public static string DeviceSettingsWindow_Device {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A scene is played until its matching duration time has passed. For eternal options scenes stop at 3 minutes..
        /// </summary>
        public static string DeviceSettingsWindow_DurationExplanation {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_DurationExplanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware.
        /// </summary>
        public static string DeviceSettingsWindow_Firmware {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Firmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide.
        /// </summary>
        public static string DeviceSettingsWindow_HideProduct {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_HideProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identify.
        /// </summary>
        public static string DeviceSettingsWindow_IdentifyProduct {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_IdentifyProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local IP:.
        /// </summary>
        public static string DeviceSettingsWindow_Ip {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Ip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min. Battery Level:.
        /// </summary>
        public static string DeviceSettingsWindow_MinimumBatteryLevel {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_MinimumBatteryLevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string DeviceSettingsWindow_Ok {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power.
        /// </summary>
        public static string DeviceSettingsWindow_PowerInfo {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_PowerInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last settings restored.
        /// </summary>
        public static string DeviceSettingsWindow_PowerRestored {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_PowerRestored", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name:.
        /// </summary>
        public static string DeviceSettingsWindow_ProductName {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_ProductName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start brightness:.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlAutoBrightness {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Balanced Middle.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlAutoBrightness_Balanced {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightness_Balanced", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bright Middle.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlAutoBrightness_Bright {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightness_Bright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bright Low.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlAutoBrightness_Cozy {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightness_Cozy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start playing scene with chosen brightness after waking up from standby mode..
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlAutoBrightnessDescription {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightnessDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Learn more…
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlAutoBrightnessDescriptionLink {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightnessDescriptionLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start brightness: {0}.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlAutoBrightnessFormat {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlAutoBrightnessFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to assigned to button {0}.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlButtonAssigned {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlButtonAssigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware Version:.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlFirmwareVersion {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlFirmwareVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On paired systems, press and hold p1 for 10 seconds to start pairing. You might need to let go for one of the later steps. The cover flaps on a paired systems need to be closed..
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlPairedButNotConnectedDescription {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlPairedButNotConnectedDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Press the Reset button behind the cover and keep it pressed. Remove the battery, then put it back in. Now release the Reset button and the LED will start flashing blue for 1 minute..
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlPairingDescription {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlPairingDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pairing started..
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlPairingStarted {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlPairingStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Control.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlRegionExpander {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlRegionExpander", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start pairing.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlStartPairing {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlStartPairing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Control Status:.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlStatus {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connected.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlStatusConnected {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlStatusConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paired.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlStatusPaired {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlStatusPaired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unpair.
        /// </summary>
        public static string DeviceSettingsWindow_RemoteControlUnpair {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RemoteControlUnpair", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore all defaults.
        /// </summary>
        public static string DeviceSettingsWindow_RestoreDefaults {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RestoreDefaults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore last used.
        /// </summary>
        public static string DeviceSettingsWindow_RestoreLastUsed {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_RestoreLastUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activation:.
        /// </summary>
        public static string DeviceSettingsWindow_Scene_Activate {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Scene_Activate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Double-click a scene to activate it..
        /// </summary>
        public static string DeviceSettingsWindow_Scene_ActivateDescription {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Scene_ActivateDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UDN:.
        /// </summary>
        public static string DeviceSettingsWindow_SerialNumber {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_SerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to These settings are stored per power source..
        /// </summary>
        public static string DeviceSettingsWindow_Tooltip_MinimumBatteryLevel {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_Tooltip_MinimumBatteryLevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        public static string DeviceSettingsWindow_UpdateFirmware {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_UpdateFirmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview brightness in WiFi-Accessory tile.
        /// </summary>
        public static string DeviceSettingsWindow_WiFiLEDBrightness {
            get {
                return ResourceManager.GetString("DeviceSettingsWindow_WiFiLEDBrightness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy.
        /// </summary>
        public static string DeviceSettingsWindowCopyScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowCopyScene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        public static string DeviceSettingsWindowDeleteScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowDeleteScene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate.
        /// </summary>
        public static string DeviceSettingsWindowDuplicateScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowDuplicateScene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste.
        /// </summary>
        public static string DeviceSettingsWindowPasteScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowPasteScene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rename.
        /// </summary>
        public static string DeviceSettingsWindowRenameScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowRenameScene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Revert.
        /// </summary>
        public static string DeviceSettingsWindowResetScene {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowResetScene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy of ....
        /// </summary>
        public static string DeviceSettingsWindowSceneCopyPlaceholder {
            get {
                return ResourceManager.GetString("DeviceSettingsWindowSceneCopyPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set up WiFi....
        /// </summary>
        public static string MainWindow_AddAccessory {
            get {
                return ResourceManager.GetString("MainWindow_AddAccessory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adds an accessory to your WiFi network..
        /// </summary>
        public static string MainWindow_buttonAddAccessory_Tooltip {
            get {
                return ResourceManager.GetString("MainWindow_buttonAddAccessory_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch all accessories on / off.
        ///Ctrl+B.
        /// </summary>
        public static string MainWindow_buttonGlobalOnOff_Tooltip {
            get {
                return ResourceManager.GetString("MainWindow_buttonGlobalOnOff_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show preferences ....
        /// </summary>
        public static string MainWindow_buttonPreferences_Tooltip {
            get {
                return ResourceManager.GetString("MainWindow_buttonPreferences_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome!.
        /// </summary>
        public static string MainWindow_Welcome {
            get {
                return ResourceManager.GetString("MainWindow_Welcome", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to renmetor distinguishes between different WiFi LED devices. Their respective surface will appear in this main window. Adding a device does not automatically switch the device on, unlike the original app..
        /// </summary>
        public static string MainWindow_WelcomeText {
            get {
                return ResourceManager.GetString("MainWindow_WelcomeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to preferences.
        /// </summary>
        public static string PreferencesWindow {
            get {
                return ResourceManager.GetString("PreferencesWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apply.
        /// </summary>
        public static string PreferencesWindow_Apply {
            get {
                return ResourceManager.GetString("PreferencesWindow_Apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatically update devices.
        /// </summary>
        public static string PreferencesWindow_AutomaticallyUpdate {
            get {
                return ResourceManager.GetString("PreferencesWindow_AutomaticallyUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string PreferencesWindow_Cancel {
            get {
                return ResourceManager.GetString("PreferencesWindow_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check for Updates.
        /// </summary>
        public static string PreferencesWindow_CheckForUpdates {
            get {
                return ResourceManager.GetString("PreferencesWindow_CheckForUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link accessory controls.
        /// </summary>
        public static string PreferencesWindow_LinkAccessoryControls {
            get {
                return ResourceManager.GetString("PreferencesWindow_LinkAccessoryControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This will also affect the on / off switch..
        /// </summary>
        public static string PreferencesWindow_LinkAccessoryControls_Info {
            get {
                return ResourceManager.GetString("PreferencesWindow_LinkAccessoryControls_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to More.
        /// </summary>
        public static string PreferencesWindow_More {
            get {
                return ResourceManager.GetString("PreferencesWindow_More", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string PreferencesWindow_OK {
            get {
                return ResourceManager.GetString("PreferencesWindow_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reveal hidden accessories.
        /// </summary>
        public static string PreferencesWindow_RevealHiddenAccessories {
            get {
                return ResourceManager.GetString("PreferencesWindow_RevealHiddenAccessories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hidden accessories are displayed in the main window as well..
        /// </summary>
        public static string PreferencesWindow_RevealHiddenAccessories_Info {
            get {
                return ResourceManager.GetString("PreferencesWindow_RevealHiddenAccessories_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch off accessories on suspend / resume.
        /// </summary>
        public static string PreferencesWindow_SwitchOffAccessoriesOnSuspend {
            get {
                return ResourceManager.GetString("PreferencesWindow_SwitchOffAccessoriesOnSuspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch accessories off when notebook goes to suspend mode. HID products only..
        /// </summary>
        public static string PreferencesWindow_SwitchOffAccessoriesOnSuspend_Info {
            get {
                return ResourceManager.GetString("PreferencesWindow_SwitchOffAccessoriesOnSuspend_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows notifications.
        /// </summary>
        public static string PreferencesWindow_WindowsNotifications {
            get {
                return ResourceManager.GetString("PreferencesWindow_WindowsNotifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Another instance of this program is already running..
        /// </summary>
        public static string Program_ApplicationAlreadyRunningText {
            get {
                return ResourceManager.GetString("Program_ApplicationAlreadyRunningText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application is already running.
        /// </summary>
        public static string Program_ApplicationAlreadyRunningTitle {
            get {
                return ResourceManager.GetString("Program_ApplicationAlreadyRunningTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to assigned to button {0}.
        /// </summary>
        public static string RemoteControlTooltipAssignedTo {
            get {
                return ResourceManager.GetString("RemoteControlTooltipAssignedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control disconnected.
        /// </summary>
        public static string RemoteControlTooltipDisconnected {
            get {
                return ResourceManager.GetString("RemoteControlTooltipDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control paired, not connected.
        /// </summary>
        public static string RemoteControlTooltipPaired {
            get {
                return ResourceManager.GetString("RemoteControlTooltipPaired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Background.
        /// </summary>
        public static string Scene_Background {
            get {
                return ResourceManager.GetString("Scene_Background", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backwards.
        /// </summary>
        public static string Scene_Backwards {
            get {
                return ResourceManager.GetString("Scene_Backwards", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Breathing.
        /// </summary>
        public static string Scene_Breathing {
            get {
                return ResourceManager.GetString("Scene_Breathing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Candy.
        /// </summary>
        public static string Scene_Candy {
            get {
                return ResourceManager.GetString("Scene_Candy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Colors.
        /// </summary>
        public static string Scene_Colors {
            get {
                return ResourceManager.GetString("Scene_Colors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Comet.
        /// </summary>
        public static string Scene_Comet {
            get {
                return ResourceManager.GetString("Scene_Comet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Crossfade.
        /// </summary>
        public static string Scene_Crossfade {
            get {
                return ResourceManager.GetString("Scene_Crossfade", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define 2 colors for your scene..
        /// </summary>
        public static string Scene_Define_2_colors_for_your_scene_ {
            get {
                return ResourceManager.GetString("Scene_Define 2 colors for your scene.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define how long each color is shown..
        /// </summary>
        public static string Scene_Define_how_long_each_color_is_shown_ {
            get {
                return ResourceManager.GetString("Scene_Define how long each color is shown.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define up to 6 colors for your scene..
        /// </summary>
        public static string Scene_Define_up_to_6_colors_for_your_scene_ {
            get {
                return ResourceManager.GetString("Scene_Define up to 6 colors for your scene.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define up to 7 colors for your scene..
        /// </summary>
        public static string Scene_Define_up_to_7_colors_for_your_scene_ {
            get {
                return ResourceManager.GetString("Scene_Define up to 7 colors for your scene.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Direction.
        /// </summary>
        public static string Scene_Direction {
            get {
                return ResourceManager.GetString("Scene_Direction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duration.
        /// </summary>
        public static string Scene_Duration {
            get {
                return ResourceManager.GetString("Scene_Duration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dynamic.
        /// </summary>
        public static string Scene_Dynamic {
            get {
                return ResourceManager.GetString("Scene_Dynamic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fast.
        /// </summary>
        public static string Scene_Fast {
            get {
                return ResourceManager.GetString("Scene_Fast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flow.
        /// </summary>
        public static string Scene_Flow {
            get {
                return ResourceManager.GetString("Scene_Flow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Foreground.
        /// </summary>
        public static string Scene_Foreground {
            get {
                return ResourceManager.GetString("Scene_Foreground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forward.
        /// </summary>
        public static string Scene_Forward {
            get {
                return ResourceManager.GetString("Scene_Forward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fusion.
        /// </summary>
        public static string Scene_Fusion {
            get {
                return ResourceManager.GetString("Scene_Fusion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Glitch.
        /// </summary>
        public static string Scene_Glitch {
            get {
                return ResourceManager.GetString("Scene_Glitch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instant.
        /// </summary>
        public static string Scene_Instant {
            get {
                return ResourceManager.GetString("Scene_Instant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kaleidoscope.
        /// </summary>
        public static string Scene_Kaleidoscope {
            get {
                return ResourceManager.GetString("Scene_Kaleidoscope", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Medium.
        /// </summary>
        public static string Scene_Medium {
            get {
                return ResourceManager.GetString("Scene_Medium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of stars.
        /// </summary>
        public static string Scene_Number_of_stars {
            get {
                return ResourceManager.GetString("Scene_Number of stars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pendulum.
        /// </summary>
        public static string Scene_Pendulum {
            get {
                return ResourceManager.GetString("Scene_Pendulum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pulse Width.
        /// </summary>
        public static string Scene_Pulse_Width {
            get {
                return ResourceManager.GetString("Scene_Pulse Width", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rainbow.
        /// </summary>
        public static string Scene_Rainbow {
            get {
                return ResourceManager.GetString("Scene_Rainbow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Siren.
        /// </summary>
        public static string Scene_Siren {
            get {
                return ResourceManager.GetString("Scene_Siren", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Slow.
        /// </summary>
        public static string Scene_Slow {
            get {
                return ResourceManager.GetString("Scene_Slow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spectrum.
        /// </summary>
        public static string Scene_Spectrum {
            get {
                return ResourceManager.GetString("Scene_Spectrum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed.
        /// </summary>
        public static string Scene_Speed {
            get {
                return ResourceManager.GetString("Scene_Speed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stargazer.
        /// </summary>
        public static string Scene_Stargazer {
            get {
                return ResourceManager.GetString("Scene_Stargazer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sunrise.
        /// </summary>
        public static string Scene_Sunrise {
            get {
                return ResourceManager.GetString("Scene_Sunrise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This scene uses pre-defined colors..
        /// </summary>
        public static string Scene_This_scene_uses_pre_defined_colors_ {
            get {
                return ResourceManager.GetString("Scene_This scene uses pre-defined colors.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This scene uses random colors..
        /// </summary>
        public static string Scene_This_scene_uses_random_colors_ {
            get {
                return ResourceManager.GetString("Scene_This scene uses random colors.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trailblazer.
        /// </summary>
        public static string Scene_Trailblazer {
            get {
                return ResourceManager.GetString("Scene_Trailblazer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transition.
        /// </summary>
        public static string Scene_Transition {
            get {
                return ResourceManager.GetString("Scene_Transition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transition Speed.
        /// </summary>
        public static string Scene_Transition_Speed {
            get {
                return ResourceManager.GetString("Scene_Transition Speed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trickle.
        /// </summary>
        public static string Scene_Trickle {
            get {
                return ResourceManager.GetString("Scene_Trickle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Untitled Scene.
        /// </summary>
        public static string Scene_Untitled_Scene {
            get {
                return ResourceManager.GetString("Scene_Untitled Scene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Very Slow.
        /// </summary>
        public static string Scene_Very_Slow {
            get {
                return ResourceManager.GetString("Scene_Very Slow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The software installed on the remote control is outdated, please update it.  Thank you..
        /// </summary>
        public static string ToastNotification_FimwareUpdate {
            get {
                return ResourceManager.GetString("ToastNotification_FimwareUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware Update Available.
        /// </summary>
        public static string ToastNotification_FimwareUpdate_Title {
            get {
                return ResourceManager.GetString("ToastNotification_FimwareUpdate_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The battery level of the remote control has reached {0}%, it should be replaced soon. Thank you..
        /// </summary>
        public static string ToastNotification_LowBatteryLevel {
            get {
                return ResourceManager.GetString("ToastNotification_LowBatteryLevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low Battery Level.
        /// </summary>
        public static string ToastNotification_LowBatteryLevel_Title {
            get {
                return ResourceManager.GetString("ToastNotification_LowBatteryLevel_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A new version is now available. You can download the latest version of this application at:.
        /// </summary>
        public static string ToastNotification_SoftwareUpdate {
            get {
                return ResourceManager.GetString("ToastNotification_SoftwareUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Thanks for using renmetor!.
        /// </summary>
        public static string ToastNotification_SoftwareUpdate_Title {
            get {
                return ResourceManager.GetString("ToastNotification_SoftwareUpdate_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check Internet connection.
        /// </summary>
        public static string Update_UpdateErrorText {
            get {
                return ResourceManager.GetString("Update_UpdateErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update unavailable.
        /// </summary>
        public static string Update_UpdateErrorTitle {
            get {
                return ResourceManager.GetString("Update_UpdateErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activating &apos;{0}&apos;....
        /// </summary>
        public static string WifiAccessory_ActivatingScene {
            get {
                return ResourceManager.GetString("WifiAccessory_ActivatingScene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery Level: {0}%.
        /// </summary>
        public static string WifiAccessory_BatteryInfoTooltip {
            get {
                return ResourceManager.GetString("WifiAccessory_BatteryInfoTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 39772_setting_Toolbar1_000.png.
        /// </summary>
        public static string WifiAccessory_Button_DeviceSettings {
            get {
                return ResourceManager.GetString("WifiAccessory_Button_DeviceSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 39785_sonstRC_on-off_000.png.
        /// </summary>
        public static string WifiAccessory_Button_OnOff {
            get {
                return ResourceManager.GetString("WifiAccessory_Button_OnOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update critical, installation enforced.
        /// </summary>
        public static string WifiAccessory_CriticalUpdateAvailable {
            get {
                return ResourceManager.GetString("WifiAccessory_CriticalUpdateAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Eve Locks are managed by a hub. It might not respond to all changes..
        /// </summary>
        public static string WifiAccessory_Eve_Lock_Explanation {
            get {
                return ResourceManager.GetString("WifiAccessory_Eve_Lock_Explanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Eve Lock might not respond to changes.
        /// </summary>
        public static string WifiAccessory_Eve_Lock_Warning {
            get {
                return ResourceManager.GetString("WifiAccessory_Eve_Lock_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a random color from your favorites to get started..
        /// </summary>
        public static string WifiAccessory_No_Color_Explanation {
            get {
                return ResourceManager.GetString("WifiAccessory_No_Color_Explanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a scene you like from your favorites to get started..
        /// </summary>
        public static string WifiAccessory_No_Scene_Explanation {
            get {
                return ResourceManager.GetString("WifiAccessory_No_Scene_Explanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Accessory is using battery as power source..
        /// </summary>
        public static string WifiAccessory_PowerSource_Battery {
            get {
                return ResourceManager.GetString("WifiAccessory_PowerSource_Battery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Accessory is using mains power as power source..
        /// </summary>
        public static string WifiAccessory_PowerSource_PowerAdapter {
            get {
                return ResourceManager.GetString("WifiAccessory_PowerSource_PowerAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brightness.
        /// </summary>
        public static string WifiAccessory_Slider_Brightness {
            get {
                return ResourceManager.GetString("WifiAccessory_Slider_Brightness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color temperature.
        /// </summary>
        public static string WifiAccessory_Slider_ColorTemperature {
            get {
                return ResourceManager.GetString("WifiAccessory_Slider_ColorTemperature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum.
        /// </summary>
        public static string WifiAccessory_Slider_MAX {
            get {
                return ResourceManager.GetString("WifiAccessory_Slider_MAX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please turn it off to safe battery charge..
        /// </summary>
        public static string WifiAccessory_StudioModeTooltip {
            get {
                return ResourceManager.GetString("WifiAccessory_StudioModeTooltip", resourceCulture);
            }
        }
    }
}
