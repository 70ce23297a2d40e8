/*
 * Keeps the program's persistent settings in one object graph that is loaded from and saved to an
 * XML file in a per-user application data folder, and exposes each stored value as a flat
 * property. Initialize must run first: it builds and creates the folders, loads the file or falls
 * back to defaults, loads scenes and validates the result. Every property setter goes through
 * SetProperty, which writes straight into the shared AppSettings fields and raises a dirty flag
 * only when a value really changes. SaveSettings and Release write the graph back through a
 * backup, write and verify sequence, while the AppSettings_* classes define the XML layout, the
 * defaults and the clamping rules.
 */
using Obvoto.BaseClasses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using ControlCenter.Helper;
using ControlCenter.Configuration;
using System.Threading;
using System.Linq;
using Obvoto.BaseClasses.Localization;
using Microsoft.Win32;
using System.IO;

namespace ControlCenter.Models
{
    /// <summary>
    /// Wraps one AppSettings instance and the file paths derived at startup; until Initialize has
    /// returned true, every property that reads settings throws a NullReferenceException because
    /// the instance is still null.
    /// </summary>
    public class SettingsContainer
    {
        //
        // Private Fields

        private string settingsFilePath = "";
        /// <summary>
        /// These paths are assigned only through the out parameters of CreateSettingsPaths during
        /// Initialize; until then they hold empty strings.
        /// </summary>
        private string logFilePath = "";
        private string werCrashDumpFolderPath = "";
        private string sentryCacheFolderPath = "";
        private string scenesFolderPath = "";
        private string proScenesFolderPath = "";

        /// <summary>
        /// Created together with the container, but it only gets its scenes once Initialize calls
        /// LoadScenesFromFile.
        /// </summary>
        private ScenesFileManager scenesFileManager = new ScenesFileManager();

        /// <summary>
        /// The live settings graph: property setters write into its fields by reference, so the
        /// object saved later is exactly the one the setters changed.
        /// </summary>
        private AppSettings settings;
        /// <summary>
        /// Dirty flag, set by SetProperty on a real change and cleared after loading and after a
        /// successful Release; Validate corrections write fields directly and do not set it.
        /// </summary>
        private bool settingsChanged = false;
        private bool SettingsChanged
        {
            get { return settingsChanged; }
        }
        /// <summary>
        /// Serializes the load in Initialize with the public SaveSettings, so a save cannot run
        /// against a half-assigned settings reference.
        /// </summary>
        private object settingsLock = new object();

        //
        // Public Properties

        public string SettingsFolder
        {
            get { return System.IO.Path.GetDirectoryName(settingsFilePath); }
        }

        public string SettingsFile
        {
            get { return settingsFilePath; }
        }

        public string LogFile
        {
            get { return logFilePath; }
        }

        public string WERCrashDumpFolder
        {
            get { return werCrashDumpFolderPath; }
        }

        public string SentryCacheFolder
        {
            get { return sentryCacheFolderPath; }
        }

        public string ScenesFolderPath
        {
            get { return scenesFolderPath; }
        }

        public string ProScenesFolderPath
        {
            get { return proScenesFolderPath; }
        }

        public AppSettings Settings
        {
            get { return settings; }
        }

        public ScenesFileManager ScenesFileManager
        {
            get { return scenesFileManager; }
        }

        /// <summary>
        /// The value read depends on overwriteLanguage: with it false the stored language is
        /// ignored and the culture-derived defaultLanguage is returned.
        /// </summary>
        public string Application_Language
        {
            get
            {
                if (settings.Application.overwriteLanguage)
                {
                    return settings.Application.language;
                }
                else
                {
                    return settings.Application.defaultLanguage;
                }
            }
            // The setter stores into language only and leaves overwriteLanguage unchanged, so a
            // value set here is returned by the getter only once overwriteLanguage is true.
            set { SetProperty(ref settings.Application.language, value); }
        }

        public DateTime Application_LastCrashReport
        {
            get { return settings.Application.lastCrashReport; }
            set { SetProperty(ref settings.Application.lastCrashReport, value); }
        }

        /// <summary>
        /// SetProperty compares collections by reference, so assigning the same collection instance
        /// does not mark the settings as changed, and editing its items never does.
        /// </summary>
        public ObservableCollection<DeviceInfo> Application_Accessories
        {
            get { return settings.Application.Accessories; }
            set { SetProperty(ref settings.Application.Accessories, value); }
        }

        public bool Application_IsGrouping
        {
            get { return settings.Application.isGrouping; }
            set { SetProperty(ref settings.Application.isGrouping, value); }
        }

        public bool Application_IsSyncing
        {
            get { return settings.Application.isSyncing; }
            set { SetProperty(ref settings.Application.isSyncing, value); }
        }

        public int Application_DevicePollingMs
        {
            get { return settings.Application.devicePollingMs; }
            set { SetProperty(ref settings.Application.devicePollingMs, value); }
        }

        public int Application_WiFiScanTimeout
        {
            get { return settings.Application.wiFiScanTimeout; }
            set { SetProperty(ref settings.Application.wiFiScanTimeout, value); }
        }

        public int Application_WebSocketServerPort
        {
            get { return settings.Application.webSocketServerPort; }
            set { SetProperty(ref settings.Application.webSocketServerPort, value); }
        }

        public bool Application_WebSocketServerLimitLocal
        {
            get { return settings.Application.webSocketServerLimitLocal; }
            set { SetProperty(ref settings.Application.webSocketServerLimitLocal, value); }
        }

        public bool Application_WebSocketServerVerboseLogging
        {
            get { return settings.Application.webSocketServerVerboseLogging; }
            set { SetProperty(ref settings.Application.webSocketServerVerboseLogging, value); }
        }

        public bool Application_VerboseDeviceCommunicationLog
        {
            get { return settings.Application.verboseDeviceCommunicationLog; }
            set { SetProperty(ref settings.Application.verboseDeviceCommunicationLog, value); }
        }

        public bool Application_DisplayWifiSignalStrength
        {
            get { return settings.Application.displayWifiSignalStrength; }
            set { SetProperty(ref settings.Application.displayWifiSignalStrength, value); }
        }

        public bool Application_DisableWindowsNotifications
        {
            get { return settings.Application.disableWindowsNotifications; }
            set { SetProperty(ref settings.Application.disableWindowsNotifications, value); }
        }

        public int Application_FirmwareUpdateMaxTimeouts
        {
            get { return settings.Application.firmwareUpdateMaxTimeouts; }
            set { SetProperty(ref settings.Application.firmwareUpdateMaxTimeouts, value); }
        }

        public bool Application_EnableEfficiencyMode
        {
            get { return settings.Application.enableEfficiencyMode; }
            set { SetProperty(ref settings.Application.enableEfficiencyMode, value); }
        }

        public EndpointEnvironment Application_EndpointEnvironment
        {
            get { return settings.Application.endpointEnvironment; }
            set { SetProperty(ref settings.Application.endpointEnvironment, value); }
        }

        public bool Application_DisableCriticalFirmwareUpdateOverlay
        {
            get { return settings.Application.disableCriticalFirmwareUpdateOverlay; }
            set { SetProperty(ref settings.Application.disableCriticalFirmwareUpdateOverlay, value); }
        }

        public bool Application_SwitchOffAccessoriesOnSuspend
        {
            get { return settings.Application.switchOffAccessoriesOnSuspend; }
            set { SetProperty(ref settings.Application.switchOffAccessoriesOnSuspend, value); }
        }

        public bool DeviceSettings_BatteryExpanded
        {
            get { return settings.Application.batterySettingsExpanded; }
            set { SetProperty(ref settings.Application.batterySettingsExpanded, value); }
        }

        public bool DeviceSettings_AdvancedExpanded
        {
            get { return settings.Application.advancedSettingsExpanded; }
            set { SetProperty(ref settings.Application.advancedSettingsExpanded, value); }
        }

        public bool DeviceSettings_RemoteControlExpanded
        {
            get { return settings.Application.remoteControlSettingsExpanded; }
            set { SetProperty(ref settings.Application.remoteControlSettingsExpanded, value); }
        }

        public bool DeviceSettings_LEDSettingsExpanded
        {
            get { return settings.Application.ledSettingsExpanded; }
            set { SetProperty(ref settings.Application.ledSettingsExpanded, value); }
        }
        public string DeviceSettings_FirmwareUpdate_FileSelectPath
        {
            get { return settings.Application.firmwareUpdateFileSelectPath; }
            set { SetProperty(ref settings.Application.firmwareUpdateFileSelectPath, value); }
        }

        public bool AutoUpdate_CheckForUpdates
        {
            get { return settings.AutoUpdate.checkForUpdates; }
            set { SetProperty(ref settings.AutoUpdate.checkForUpdates, value); }
        }

        public string AutoUpdate_LastSkippedUpdate
        {
            get { return settings.AutoUpdate.lastSkippedUpdate; }
            set { SetProperty(ref settings.AutoUpdate.lastSkippedUpdate, value); }
        }

        public bool AutoUpdate_CheckForBetaVersions
        {
            get { return settings.AutoUpdate.checkForBetaVersions; }
            set { SetProperty(ref settings.AutoUpdate.checkForBetaVersions, value); }
        }

        public string AddAccessory_LastSelectedNetwork
        {
            get { return settings.AddAccessory.selectedNetwork; }
            set { SetProperty(ref settings.AddAccessory.selectedNetwork, value); }
        }

        public int DeviceDiscovery_PingTimeoutMs
        {
            get { return settings.DeviceDiscovery.pingTimeoutMsV2; }
            set { SetProperty(ref settings.DeviceDiscovery.pingTimeoutMsV2, value); }
        }
        public int DeviceDiscovery_PingIntervalMs
        {
            get { return settings.DeviceDiscovery.pingIntervalMs; }
            set { SetProperty(ref settings.DeviceDiscovery.pingIntervalMs, value); }
        }
        public int DeviceDiscovery_PingMaxTimeouts
        {
            get { return settings.DeviceDiscovery.pingMaxTimeouts; }
            set { SetProperty(ref settings.DeviceDiscovery.pingMaxTimeouts, value); }
        }

        public bool DeviceDiscovery_EnableVerboseLogging
        {
            get { return settings.DeviceDiscovery.enableVerboseLogging; }
            set { SetProperty(ref settings.DeviceDiscovery.enableVerboseLogging, value); }
        }


        public bool DeviceDiscovery_IsModeV2Enabled
        {
            get { return settings.DeviceDiscovery.isModeV2Enabled; }
            set { SetProperty(ref settings.DeviceDiscovery.isModeV2Enabled, value); }
        }

        /// <summary>
        /// Read from the registry on every access rather than from the XML file, and it has no
        /// setter.
        /// </summary>
        public bool DeviceDiscovery_EnableDiscovery
        {
            get
            {
                // True is the result whenever the key or value is missing or any step below
                // throws.
                bool enableDiscovery = true;

                try
                {
                    string strRegKeyPath = string.Format(@"Software\{0}\{1}", "Obvoto Systems GmbH", "Obvoto Control Center");
                    string strRegKeyName = "EnableBonjourDiscovery";

                    RegistryKey key;
                    // OpenSubKey returns null when the key is absent; the using block accepts a
                    // null key and the null-conditional call then yields a null result.
                    using (key = Registry.CurrentUser.OpenSubKey(strRegKeyPath))
                    {
                        object result = key?.GetValue(strRegKeyName);
                        if (result != null)
                        {
                            // Convert.ToBoolean turns a DWORD 0 into false and any other number
                            // into true, and a string "True" or "False" into the matching value; a
                            // string it cannot parse throws, and the catch leaves the result true.
                            enableDiscovery = Convert.ToBoolean(result);
                        }
                    }
                }
                catch (Exception e)
                {
                }

                return enableDiscovery;
            }
        }

        //
        // Settings File

        public bool Initialize()
        {
            if (!CreateSettingsPaths(out settingsFilePath, out logFilePath, out werCrashDumpFolderPath, out sentryCacheFolderPath, out scenesFolderPath, out proScenesFolderPath))
            {
                return false;
            }

            lock (settingsLock)
            {
                // A missing or unreadable file both come back as null, and either way the defaults
                // from new AppSettings() take over.
                settings = LoadSettings(settingsFilePath);

                if (settings == null)
                {
                    settings = new AppSettings();
                }
            }

            // Scenes are loaded after the settings, so a failed scene load cannot interfere with
            // the settings defaults.
            scenesFileManager.LoadScenesFromFile();

            // Clearing here means the flag only reflects setter changes made after startup.
            settingsChanged = false;

            // A little validation here might save us some headaches later
            settings.Validate();

            return true;
        }

        /// <summary>
        /// With saveSettings false nothing is written, and result stays true, so the dirty flag is
        /// still cleared.
        /// </summary>
        public void Release(bool saveSettings = true)
        {
            bool result = true;

            if (saveSettings)
            {
                result = SaveSettings(settings, settingsFilePath);
                // The scene save runs whether or not the settings save succeeded, and its outcome
                // does not affect the dirty flag.
                scenesFileManager.SaveScenes();
            }

            // The flag stays set after a failed save, so a later save attempt can still see
            // pending changes.
            if (result) settingsChanged = false;
        }

        /// <summary>
        /// Returns null when the file does not exist or deserialization throws, and a validated
        /// object otherwise; SaveSettings also uses it as a read-back check.
        /// </summary>
        private static AppSettings LoadSettings(string filePath)
        {
            if (!System.IO.File.Exists(filePath)) return null;

            AppSettings settings = null;

            try
            {
                settings = XmlSettingsReader.ReadXmlSettings<AppSettings>(filePath);
            }
            catch (Exception)
            {
                // Something went wrong
            }

            // Validate newly loaded settings
            if (settings != null)
            {
                // Only these two sections are validated here; AddAccessory and DeviceDiscovery
                // keep whatever values the file held until a full Validate runs.
                settings.Application.Validate();
                settings.AutoUpdate.Validate();
            }

            return settings;
        }

        /// <summary>
        /// Locked wrapper around the static save; it returns false when settings is null, which
        /// happens before Initialize.
        /// </summary>
        public bool SaveSettings()
        {
            bool result = false;
            lock (settingsLock)
            {
                result = SaveSettings(settings, settingsFilePath);
            }
            return result;
        }

        private static bool SaveSettings(AppSettings settings, string filePath)
        {
            // Validation runs before writing, so clamped or replaced values, such as a language
            // outside the supported list, are what reaches the file.
            if (settings == null) return false;
            else settings.Validate();

            // ChangeExtension keeps the folder and base name, so a file named x.xml gets its
            // backup as x.bak next to it.
            string tempFilePath = System.IO.Path.ChangeExtension(filePath, ".bak");

            // Create a backup of the current settings file
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    // Any older backup is removed first, because File.Move refuses to overwrite an
                    // existing target and would throw.
                    Common.SafeDeleteFile(tempFilePath);
                    // Moving rather than copying leaves no file at filePath, so the writer below
                    // starts from an empty file; if this step throws, nothing has been written and
                    // the original file stays in place.
                    System.IO.File.Move(filePath, tempFilePath);
                }
                catch (Exception)
                {
                    // Creating a backup failed
                    return false;
                }
            }

            bool result = true;

            System.IO.StreamWriter writer = null;

            try
            {
                // The StreamWriter truncates or creates the file at filePath; it uses UTF-8
                // without a byte-order mark.
                writer = new System.IO.StreamWriter(filePath);

                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;
                // Entitize writes line breaks inside values as character references, so text
                // containing newlines reads back with the same characters instead of normalized
                // ones.
                xmlSettings.NewLineHandling = NewLineHandling.Entitize;

                XmlWriter xmlWriter = XmlWriter.Create(writer, xmlSettings);
                xmlWriter.WriteStartDocument();

                // The serializer is built from the runtime type, so the element layout follows the
                // fields and XML attributes of AppSettings and its section classes.
                XmlSerializer xmlSerializer = new XmlSerializer(settings.GetType());
                xmlSerializer.Serialize(xmlWriter, settings);

                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();

                if (writer != null)
                {
                    // Closing here inside the try means a failure while flushing the last buffered
                    // data is still caught and turns result false.
                    writer.Close();
                    writer.Dispose();
                    writer = null;
                }
            }
            catch (Exception)
            {
                // A write failure leaves a partial file that the restore branch below deletes.
                result = false;
            }
            finally
            {
                try
                {
                    // Disposing flushes what is left, which throws again when the write failed.
                    writer?.Dispose();
                }
                catch (Exception)
                {
                    result = false;
                }
            }

            if (result)
            {
                // Make sure settings file gets deserializable
                var checkSettings = LoadSettings(filePath);
                // Reading the written file back through LoadSettings proves it deserializes; a
                // file that was written but cannot be read counts as a failed save.
                result = checkSettings != null;
            }

            // On success the backup is discarded; on failure the new file is removed and the
            // backup, if one was made, is moved back under the original name.
            if (result)
            {
                // Saving was successful: Remove backup file
                Common.SafeDeleteFile(tempFilePath);
            }
            else
            {
                // Something went wrong - delete the last successfully saved file and restore the backup
                Common.SafeDeleteFile(filePath);

                // When no settings file existed before this save there is no backup, so a failed
                // first save leaves no settings file at all.
                if (System.IO.File.Exists(tempFilePath))
                {
                    try
                    {
                        System.IO.File.Move(tempFilePath, filePath);
                    }
                    catch (Exception)
                    {
                        // Restoring the backup failed
                        return false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the folder layout under the roaming application data folder and creates every
        /// folder that is missing; it returns false if any folder could not be created.
        /// </summary>
        public static bool CreateSettingsPaths(out string settingsFilePath, out string logFilePath, out string werCrashDumpFolderPath, out string sentryCachePath, out string scenesFolderPath, out string proScenesFolderPath)
        {
            bool createAllPathsSuccessful = true;

            // The settings and log file paths start empty and are only filled after all folders
            // exist, while the folder outputs are assigned before creation and keep their values
            // even when the method returns false.
            settingsFilePath = "";
            logFilePath = "";
            scenesFolderPath = "";
            string appDataFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Obvoto");
            string controlCenterFolderPath = System.IO.Path.Combine(appDataFolderPath, "ControlCenter");
            string logFolderPath = System.IO.Path.Combine(controlCenterFolderPath, Globals.LogFolder);
            werCrashDumpFolderPath = System.IO.Path.Combine(controlCenterFolderPath, Globals.WERCrashDumpFolder);
            sentryCachePath = System.IO.Path.Combine(controlCenterFolderPath, Globals.SentryCacheFolder);
            scenesFolderPath = System.IO.Path.Combine(controlCenterFolderPath, Globals.LightStripScenesFolder);
            proScenesFolderPath = System.IO.Path.Combine(controlCenterFolderPath, Globals.LightStripProScenesFolder);

            // Parents come before children, so each entry is checked only after the folder that
            // holds it was handled.
            string[] pathsToCreate = new string[]
            {
                appDataFolderPath,
                controlCenterFolderPath,
                logFolderPath,
                werCrashDumpFolderPath,
                sentryCachePath,
                scenesFolderPath,
                proScenesFolderPath
            };

            // A failure does not stop the loop, so every remaining folder is still attempted
            // before the overall result is decided.
            foreach (var pathToCreate in pathsToCreate)
            {
                try
                {
                    if (!System.IO.Directory.Exists(pathToCreate))
                    {
                        System.IO.Directory.CreateDirectory(pathToCreate);
                    }
                }
                catch
                {
                    createAllPathsSuccessful = false;
                }
            }

            // On failure settingsFilePath and logFilePath stay empty, which Initialize relies on
            // by returning false before any load.
            if (!createAllPathsSuccessful) return false;

            // The file names come from Globals, so changing them there moves where settings and
            // logs are read and written.
            settingsFilePath = System.IO.Path.Combine(controlCenterFolderPath, Globals.SettingsFilename);
            logFilePath = System.IO.Path.Combine(logFolderPath, Globals.LogFilename);

            return createAllPathsSuccessful;
        }

        //
        // Private Methods

        protected bool SetProperty<T>(ref T field, T value)
        {
            // EqualityComparer<T>.Default compares strings and numbers by value but reference
            // types such as collections by reference.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            settingsChanged = true;
            return true;
        }
    }

    /// <summary>
    /// Root object of the settings file; with no XmlRoot attribute its root element is named after
    /// the class, and each section field becomes a child element named after the field.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Calls each section's own checks, which correct invalid values in place instead of
        /// rejecting the file.
        /// </summary>
        public void Validate()
        {
            Application.Validate();
            AutoUpdate.Validate();
            AddAccessory.Validate();
            DeviceDiscovery.Validate();
        }
        //
        // Public Members

        public AppSettings_Application Application = new AppSettings_Application();

        public AppSettings_AutoUpdate AutoUpdate = new AppSettings_AutoUpdate();

        public AppSettings_AddAccessory AddAccessory = new AppSettings_AddAccessory();

        public AppSettings_DeviceDiscovery DeviceDiscovery = new AppSettings_DeviceDiscovery();

    }

    /// <summary>
    /// XmlRoot only takes effect when this class is the document root; as a field of AppSettings
    /// its element is named Application after the field.
    /// </summary>
    [XmlRoot("Application")]
    public class AppSettings_Application : IAppSetting
    {
        /// <summary>
        /// Language names as English display names; Validate accepts only these exact,
        /// case-sensitive strings, so "german" would be replaced.
        /// </summary>
        [XmlIgnore]
        private static String[] supportedLanguages = new string[]
            {
                "Chinese",
                "Danish",
                "Dutch",
                "English",
                "German",
                "French",
                "Italian",
                "Spanish",
                "Japanese",
                "Korean",
                "Portuguese (Portugal)",
                "Portuguese (Brazil)",
                "Russian",
                "Swedish"
            };

        [XmlElement("Language")]
        public string language = "";

        [XmlElement("OverwriteLanguage")]
        public bool overwriteLanguage = false;

        /// <summary>
        /// Taken from the UI culture at construction and never serialized: an English name of
        /// "German (Germany)" is split at the parenthesis to "German " and trimmed to "German".
        /// </summary>
        [XmlIgnore]
        public string defaultLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName.Split('(')[0].TrimEnd();

        /// <summary>
        /// Initialized to the current time whenever the object is created, so a file without this
        /// element reads back as the load time.
        /// </summary>
        [XmlElement("LastCrashReport")]
        public DateTime lastCrashReport = DateTime.Now;

        [XmlElement("BatterySettingsExpanded")]
        public bool batterySettingsExpanded = true;

        [XmlElement("AdvancedSettingsExpanded")]
        public bool advancedSettingsExpanded = true;

        [XmlElement("RemoteControlSettingsExpanded")]
        public bool remoteControlSettingsExpanded = true;

        [XmlElement("LEDSettingsExpanded")]
        public bool ledSettingsExpanded = true;

        [XmlElement("IsSyncing")]
        public bool isSyncing = true;

        [XmlElement("devicePollingMs")]
        public int devicePollingMs = 1000;

        [XmlElement("WiFiScanTimeout")]
        public int wiFiScanTimeout = 12000;

        [XmlElement("WebSocketServerPort")]
        public int webSocketServerPort = 1804;

        [XmlElement("WebSocketServerLimitToLocal")]
        public bool webSocketServerLimitLocal = false;

        [XmlElement("WebSocketServerVerboseLogging")]
        public bool webSocketServerVerboseLogging = false;

        [XmlElement("VerboseDeviceCommunicationLog")]
        public bool verboseDeviceCommunicationLog = false;

        [XmlElement("FirmwareUpdateFileSelectPath")]
        public string firmwareUpdateFileSelectPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// Serialized as an Accessories element holding one Accessory element per DeviceInfo.
        /// </summary>
        [XmlArrayItem("Accessory")]
        public ObservableCollection<DeviceInfo> Accessories = new ObservableCollection<DeviceInfo>();

        [XmlElement("DisplayWifiSignalStrength")]
        public bool displayWifiSignalStrength = true;

        [XmlElement("DisableWindowsNotifications")]
        public bool disableWindowsNotifications = false;

        [XmlElement("FirmwareUpdateMaxTimeouts")]
        public int firmwareUpdateMaxTimeouts = 10;

        [XmlElement("EnableEfficiencyMode")]
        public bool enableEfficiencyMode = true;

        /// <summary>
        /// XmlSerializer leaves out a member whose value equals its DefaultValue, so Production is
        /// never written and a missing element reads back as the Production initializer.
        /// </summary>
        [XmlElement("EndpointEnvironment")]
        [DefaultValue(EndpointEnvironment.Production)]
        public EndpointEnvironment endpointEnvironment = EndpointEnvironment.Production;

        /// <summary>
        /// Likewise omitted while false, so the element only appears in the file once it is turned
        /// on.
        /// </summary>
        [XmlElement("DisableCriticalFirmwareUpdateOverlay")]
        [DefaultValue(false)]
        public bool disableCriticalFirmwareUpdateOverlay = false;

        [XmlElement("SwitchOffAccessoriesOnSuspend")]
        public bool switchOffAccessoriesOnSuspend = false;

        /// <summary>
        /// Not stored in the file; it only switches whether supportLightStrip is written.
        /// </summary>
        [XmlIgnore]
        public bool shouldSerialize = false;

        /// <summary>
        /// XmlSerializer looks for a ShouldSerialize method named after the member, so this
        /// controls supportLightStrip and keeps it out of the file while shouldSerialize is false,
        /// which is its default.
        /// </summary>
        public bool ShouldSerializesupportLightStrip()
        {
            return shouldSerialize;
        }

        [XmlElement("SupportLightStrip")]
        public bool supportLightStrip = false;

        [XmlElement("IsGrouping")]
        public bool isGrouping = false;

        /// <summary>
        /// Corrects the language in two steps and clamps the crash report time to the present.
        /// </summary>
        public void Validate()
        {
            // An empty or unknown stored language is first replaced by the result of
            // Loc.GetLanguage().
            if (!supportedLanguages.Contains(language))
            {
                this.language = Loc.GetLanguage();
            }

            // If that replacement is not a supported name either, English is used, so after
            // Validate language always holds one of the listed names.
            if (!supportedLanguages.Contains(language))
            {
                this.language = "English";
            }

            // A crash report time in the future, for example after the system clock moved back, is
            // reset to now so later comparisons against it behave.
            if (lastCrashReport.CompareTo(DateTime.Now) > 0)
            {
                lastCrashReport = DateTime.Now;
            }
        }
    }

    [XmlRoot("AutoUpdate")]
    public class AppSettings_AutoUpdate : IAppSetting
    {
        [XmlElement("CheckForBetaVersions")]
        public bool checkForBetaVersions = false;

        [XmlElement("CheckForUpdates")]
        public bool checkForUpdates = true;

        [XmlElement("LastSkippedUpdate")]
        public string lastSkippedUpdate = "0.0.0.0";

        /// <summary>
        /// Only repairs a null or empty value, which a file with an empty LastSkippedUpdate element
        /// would produce; other strings are kept as they are.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrEmpty(lastSkippedUpdate))
            {
                lastSkippedUpdate = "0.0.0.0";
            }
        }
    }

    /// <summary>
    /// Holds the last selected network; it has nothing to validate.
    /// </summary>
    public class AppSettings_AddAccessory : IAppSetting
    {
        [XmlElement("SelectedNetwork")]
        public string selectedNetwork = string.Empty;

        public void Validate()
        {
        }
    }

    [XmlRoot("DeviceDiscovery")]
    public class AppSettings_DeviceDiscovery : IAppSetting
    {
        [XmlElement("EnableVerboseLogging")]
        public bool enableVerboseLogging = false;

        /// <summary>
        /// The XML element name, not the field name, decides what is read, so only a
        /// PingTimeoutMsV3 element fills this field and a file without one keeps the 3000 default.
        /// </summary>
        [XmlElement("PingTimeoutMsV3")]
        public int pingTimeoutMsV2 = 3000;

        [XmlElement("PingIntervalMsV2")]
        public int pingIntervalMs = 6000;

        [XmlElement("PingMaxTimeouts")]
        public int pingMaxTimeouts = 3;

        [XmlElement("IsModeV2Enabled")]
        public bool isModeV2Enabled = true;

        /// <summary>
        /// Sets a lower bound of 1 on each timing and count value, without any upper bound: a
        /// stored interval of 0 or -5 becomes 1, while 600000 stays as it is.
        /// </summary>
        public void Validate()
        {
            if (pingTimeoutMsV2 < 1) pingTimeoutMsV2 = 1;
            if (pingIntervalMs < 1) pingIntervalMs = 1;
            if (pingMaxTimeouts < 1) pingMaxTimeouts = 1;
        }
    }
}
