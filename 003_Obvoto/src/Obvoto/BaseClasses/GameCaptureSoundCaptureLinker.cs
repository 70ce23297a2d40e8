/*
 * Keeps a set of sound-capture settings as values under one per-user registry key, and exposes
 * each one as a property backed by a cached field. Each setter stores the new value and then
 * rewrites every value to the key. The constructor opens or creates the key and fills the cache.
 * Start adds a WMI watcher on the same key, and each change event reloads the cache under the
 * shared lock and then raises SettingsChanged. Dispose stops the watcher and closes the key; after
 * that, reloads yield empty strings, Off and false, and writes are skipped.
 */
using Microsoft.Win32;
using System;

namespace Obvoto.BaseClasses
{
    public class GameCaptureSoundCaptureLinker: IDisposable
    {
        // Registry
        private static string RegSubKey = @"Software\Obvoto Systems\GameCapture";
        private static string RegMode = @"SoundCaptureMode";
        private static string RegSelectedAudioInput = @"SelectedAudioInput";
        private static string RegDefaultAudioInput = @"DefaultAudioInput";
        private static string RegDefaultAudioOutput = @"DefaultAudioOutput";
        private static string RegInstaller = @"Installer";
        private static string RegSoundCaptureIsRunning = @"Running";
        private static string RegIsUsingSoundCapture = @"IsUsingSoundCapture";
        private static string RegSelectedAudioEndpointName = @"SelectedAudioEndpointName";
        private static string RegPcGamingSoundOutput = @"PcGamingSoundOutput";
        private static string RegExePath = @"ExePath";
        /// <summary>
        /// Opened once by the constructor through CreateSubKey, which opens it for writing. It is
        /// null if that failed or after Dispose, and in that case reads return defaults and
        /// WriteRegistryValues returns false.
        /// </summary>
        private Microsoft.Win32.RegistryKey m_exeKey;

        // Watch for RegChange
        private System.Management.ManagementEventWatcher m_watcher;
        /// <summary>
        /// Serializes the setters' write-all with the change handler's reload, so a reload cannot
        /// interleave with a write; getters read the cached fields without taking it.
        /// </summary>
        private readonly object m_sync = new object();

        private bool ms_soundCaptureRunning;
        private bool ms_isUsingSoundCapture;

        public SoundCaptureMode SelectedMode
        {
            get
            {
                return ms_selectedMode;
            }
            set
            {
                // Every setter follows this pattern: assigning the current value returns before
                // locking, so no registry write happens, while any real change rewrites all
                // values, not only the one that changed.
                if (ms_selectedMode == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    ms_selectedMode = value;
                    WriteRegistryValues();
                }
            }
        }
        public bool SoundCaptureIsRunning
        {
            get
            {
                return ms_soundCaptureRunning;
            }
            set
            {
                if (ms_soundCaptureRunning == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    ms_soundCaptureRunning = value;
                    WriteRegistryValues();
                }
            }
        }
        public string SelectedAudioInput
        {
            get
            {
                return ms_audioInput;
            }
            set
            {
                if (ms_audioInput == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    ms_audioInput = value;
                    WriteRegistryValues();
                }
            }
        }
        public string DefaultAudioInput
        {
            get
            {
                return ms_defaultInput;
            }
            set
            {
                if (ms_defaultInput == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    ms_defaultInput = value;
                    WriteRegistryValues();
                }
            }
        }
        public string DefaultAudioOutput
        {
            get
            {
                return ms_defaultOutput;
            }
            set
            {
                if (ms_defaultOutput == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    ms_defaultOutput = value;
                    WriteRegistryValues();
                }
            }
        }
        /// <summary>
        /// Read-only: this value is loaded by ReadRegistryValues but never written back by
        /// WriteRegistryValues.
        /// </summary>
        public string InstalledBy
        {
            get
            {
                return ms_Installer;
            }
        }
        public string SelectedAudioEndpointName
        {
            get
            {
                return ms_audioEndpointName;
            }
            set
            {
                if (ms_audioEndpointName == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    ms_audioEndpointName = value;
                    WriteRegistryValues();
                }
            }
        }
        public string PcGamingSoundOutput
        {
            get
            {
                return ms_pcGamingSoundOutput;
            }
            set
            {
                if (ms_pcGamingSoundOutput == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    ms_pcGamingSoundOutput = value;
                    WriteRegistryValues();
                }
            }
        }
        public string ExePath
        {
            get
            {
                return s_ExePath;
            }
            set
            {
                if (s_ExePath == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    s_ExePath = value;
                    WriteRegistryValues();
                }
            }
        }
        public bool UseSoundCapture
        {
            get
            {
                return ms_isUsingSoundCapture;
            }
            set
            {
                if (ms_isUsingSoundCapture == value)
                {
                    return;
                }
                lock (m_sync)
                {
                    ms_isUsingSoundCapture = value;
                    WriteRegistryValues();
                }
            }
        }
        
        /// <summary>
        /// SoundCaptureModes
        /// </summary>
        public enum SoundCaptureMode : int
        {
            /// <summary>
            /// SoundCapture is Off
            /// </summary>
            Off = 0,
            /// <summary>
            /// Team Chat is enabled
            /// </summary>
            TeamChat = 1,
            /// <summary>
            /// Music SoundCapture is on
            /// </summary>
            Music = 2,
            /// <summary>
            /// PCGaming Audio is on
            /// </summary>
            PcGameAudio = 3,
            /// <summary>
            /// Advanced Mode 
            /// </summary>
            Advanced = 4,
            /// <summary>
            /// Not Valid 
            /// </summary>
            Invalid = 5
        }
        /// <summary>
        /// Event if Changed
        /// </summary>
        public event EventHandler SettingsChanged;
        /// <summary>
        /// Starts as Invalid; the constructor's read replaces it with Off when no mode value
        /// exists, or with the stored mode, and Invalid itself is never written.
        /// </summary>
        private SoundCaptureMode ms_selectedMode = SoundCaptureMode.Invalid;
        private string ms_audioInput = "";
        private string ms_defaultInput = "";
        private string ms_defaultOutput = "";
        private string ms_Installer = "";
        private string ms_audioEndpointName = "";
        private string ms_pcGamingSoundOutput = "";
        private string s_ExePath = "";

        /// <summary>
        /// The key must be opened before reading, because every read goes through m_exeKey.
        /// </summary>
        public GameCaptureSoundCaptureLinker()
        {
            m_exeKey = GetRegistrySubKey();
            ReadRegistryValues();
        }
        /// <summary>
        /// Dispose nulls both the watcher and the key after releasing them, so calling it again
        /// from here is harmless.
        /// </summary>
        ~GameCaptureSoundCaptureLinker()
        {
            Dispose();
        }

        public void Dispose()
        {
            StopRegistryListener();
            if (m_exeKey != null)
            {
                m_exeKey.Close();
                m_exeKey.Dispose();
            }
            m_exeKey = null;
        }
        /// <summary>
        /// Starts the Registry Watcher
        /// enables your Application to be informed
        /// if someting change
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            // Returns false if no Windows identity is available or the watcher cannot be created;
            // calling it again replaces any running watcher.
            return StartRegistryListener();
        }
        /// <summary>
        /// Stops the Registry Watcher
        /// </summary>
        public void Stop()
        {
            StopRegistryListener();
        }

        private bool StartRegistryListener()
        {
            // Reloads first so that changes made since construction or the last Stop are in the
            // cache before events start arriving.
            ReadRegistryValues();
            try
            {
                System.Security.Principal.WindowsIdentity securityPrincipal = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (securityPrincipal == null)
                {
                    return false;
                }
                // WMI registry events cannot watch HKEY_CURRENT_USER, so the query reaches the
                // same key through HKEY_USERS under the current user's SID.
                string userSid = securityPrincipal.User.Value;
                // WQL string literals need doubled backslashes, so Software\Obvoto
                // Systems\GameCapture becomes Software\\Obvoto Systems\\GameCapture.
                string query = String.Format(@"SELECT * FROM RegistryKeyChangeEvent WHERE Hive = 'HKEY_USERS' AND KeyPath = '{0}\\{1}'", userSid, RegSubKey.Replace(@"\", @"\\"));
                System.Management.WqlEventQuery wql = new System.Management.WqlEventQuery(query);
                // Drops any earlier watcher before creating a new one, so a repeated Start does
                // not leave a second watcher raising events.
                StopRegistryListener();
                m_watcher = new System.Management.ManagementEventWatcher(wql);
                m_watcher.EventArrived += RegistryChanged;

                // Start listening for events
                m_watcher.Start();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private void StopRegistryListener()
        {
            // Exceptions from stopping or disposing are swallowed, so Stop and Dispose never throw
            // to the caller.
            try
            {
                // Stop listening for events
                if (m_watcher != null)
                {
                    m_watcher.Stop();
                    m_watcher.Dispose();
                }
                m_watcher = null;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs on a WMI thread for each change to the key. The reload is done under the lock, and
        /// the event is raised after the lock is released, so setters on other threads are not held
        /// up while handlers run. The event is raised even if the reload failed.
        /// </summary>
        private void RegistryChanged(object sender, System.Management.EventArrivedEventArgs e)
        {
            lock (m_sync)
            {
                ReadRegistryValues();
            }

            // inform the Application
            if (SettingsChanged != null)
            {
                SettingsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// CreateSubKey opens the key if it exists or creates it otherwise; on any exception, such
        /// as denied access, null is returned and the class runs without a registry.
        /// </summary>
        private RegistryKey GetRegistrySubKey()
        {
            RegistryKey subKey = null;
            // in every case, try to open an existing/create the registry key
            try
            {
                subKey = Registry.CurrentUser.CreateSubKey(RegSubKey);
            }
            catch (Exception)
            {
            }
            return subKey;
        }

        private bool ReadRegistryValues()
        {
            try
            {
                ms_audioInput = ReadRegistryValue_String(RegSelectedAudioInput);
                // get default input device
                ms_defaultInput = ReadRegistryValue_String(RegDefaultAudioInput);
                // get default Output device
                ms_defaultOutput = ReadRegistryValue_String(RegDefaultAudioOutput);
                // The mode is read as text; a missing or empty value means Off.
                string readMode = ReadRegistryValue_String(RegMode);
                // Set Mode
                if (!string.IsNullOrEmpty(readMode))
                {
                    // Enum.Parse accepts either the member name or its number, so "Music" and "2"
                    // both give Music, and "7" parses without error to an undefined value. Unknown
                    // text throws and ends in the catch below.
                    ms_selectedMode = (SoundCaptureMode)Enum.Parse(typeof(SoundCaptureMode), readMode);
                }
                else
                {
                    ms_selectedMode = SoundCaptureMode.Off;
                }

                // Installer
                ms_Installer = ReadRegistryValue_String(RegInstaller);

                object running = ReadRegistryValue(RegSoundCaptureIsRunning);
                if (running != null)
                {
                    // The flag is kept as a DWord, so the value must be a boxed int; for example,
                    // 1 becomes true and 0 false. Any other value type throws
                    // InvalidCastException, which is caught below.
                    ms_soundCaptureRunning = Convert.ToBoolean((int)running);
                }
                else
                {
                    ms_soundCaptureRunning = false;
                }

                // read endpoint telling us which device is in use
                ms_audioEndpointName = ReadRegistryValue_String(RegSelectedAudioEndpointName);

                // read which sound output if pc gaming is on
                ms_pcGamingSoundOutput = ReadRegistryValue_String(RegPcGamingSoundOutput);
                s_ExePath = ReadRegistryValue_String(RegExePath);
                // Get if we are using sound capture for PC Gaming
                object isUsingSoundCapture = ReadRegistryValue(RegIsUsingSoundCapture);
                if (isUsingSoundCapture != null)
                {
                    ms_isUsingSoundCapture = Convert.ToBoolean((int)isUsingSoundCapture);
                }
                else
                {
                    ms_isUsingSoundCapture = false;
                }

                return true;
            }
            catch (Exception)
            {
                // Fields read before the failing step keep their new values and later ones keep
                // their old values. Marking the mode Invalid stops WriteRegistryValues from
                // overwriting the stored mode.
                ms_selectedMode = SoundCaptureMode.Invalid;
            }
            return false;
        }
        /// <summary>
        /// Returns an empty string for a missing value or a missing key, never null.
        /// </summary>
        private string ReadRegistryValue_String(string name)
        {
            object regValue = ReadRegistryValue(name);
            if (regValue != null)
            {
                return regValue.ToString();
            }
            return "";
        }
        /// <summary>
        /// GetValue returns null when no value of that name exists.
        /// </summary>
        private object ReadRegistryValue(string name)
        {
            if (m_exeKey == null)
            {
                return null;
            }
            return m_exeKey.GetValue(name);
        }

        /// <summary>
        /// writes the Audio Input IDs
        /// </summary>
        /// <returns></returns>
        private bool WriteRegistryValues()
        {
            // Rewrites the whole cached state, so the key always reflects every field at once.
            if (m_exeKey == null)
            {
                return false;
            }
            try
            {
                // Skipping Invalid keeps a failed read from replacing a good stored mode.
                if (ms_selectedMode != SoundCaptureMode.Invalid)
                {
                    m_exeKey.SetValue(RegMode, ms_selectedMode);
                }
                // Strings are stored as given; the installer value is never written here.
                m_exeKey.SetValue(RegSelectedAudioInput, ms_audioInput);
                m_exeKey.SetValue(RegDefaultAudioInput, ms_defaultInput);
                m_exeKey.SetValue(RegDefaultAudioOutput, ms_defaultOutput);
                // Booleans are stored as DWord 0 or 1, which matches the int cast used when
                // reading them.
                m_exeKey.SetValue(RegSoundCaptureIsRunning, Convert.ToInt32(ms_soundCaptureRunning), RegistryValueKind.DWord);
                m_exeKey.SetValue(RegSelectedAudioEndpointName, ms_audioEndpointName);
                m_exeKey.SetValue(RegPcGamingSoundOutput, ms_pcGamingSoundOutput);
                m_exeKey.SetValue(RegExePath, s_ExePath);
                m_exeKey.SetValue(RegIsUsingSoundCapture, Convert.ToInt32(ms_isUsingSoundCapture), RegistryValueKind.DWord);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
