/*
 * Fetches an XML update description from a server, picks the newest version the user may install,
 * shows it in a dialog and, once the user confirms, downloads the installer to the temp folder and
 * starts it; it also reads settings from a remote JSON document. CheckForUpdates drives the flow:
 * DownloadXml fills m_UpdateInfoContent, CheckLatestVersion and CheckLatestMandatoryVersion rank
 * its entries, and ShowUpdate reads the chosen entry through GetUpdateData before showing
 * FormUpdate and FormUpdateDownload. m_UpdateInfoContent is the shared state, so DownloadXml must
 * succeed before any ranking or lookup gives a result. The JSON settings are cached in a static
 * field shared across instances, while the plain-URL overload of GetConfigData downloads afresh on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.Web;
using Microsoft.WindowsAPICodePack.Net;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Obvoto.BaseClasses.UI;
using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.Signature;

namespace Obvoto.BaseClasses.AutoUpdate
{
    /// <summary>
    /// Holds the last parsed update description between calls, so every method that reads it sees
    /// whatever the latest DownloadXml stored.
    /// </summary>
    public class AutoUpdate
    {
        #region Init
        /// <summary>
        /// The language code is matched case-insensitively against release-note entries and is
        /// passed to both update forms.
        /// </summary>
        public AutoUpdate(string language)
        {
            SignatureCheck cd = new SignatureCheck();
            m_Language = language;
        }       
        #endregion

        #region Property
        private string m_SystemSettingsUrl;
        /// <summary>
        /// Address of the JSON settings document read by the service/setting overload of
        /// GetConfigData; it is only used while the static cache is empty.
        /// </summary>
        public string thirdPartySettingsUrl { get => m_SystemSettingsUrl; set => m_SystemSettingsUrl = value; }
        #endregion

        #region Private Member
        private string m_Language = "";

        /// <summary>
        /// Null until a download parses. A failed parse after a successful download resets it to
        /// null, while a failed download leaves the previous value in place.
        /// </summary>
        private AutoUpdateContent m_UpdateInfoContent;

        /// <summary>
        /// Serializes the settings download for calls made on the same instance.
        /// </summary>
        private object m_ConfigDataLock = new object();
        #endregion

        #region Common Interface
        /// <summary>
        /// Returns true when the installer was started, and also when a mandatory update is pending
        /// but was declined or failed to download, so the caller can act on it. skipVersion must
        /// not be null and is replaced when the user chooses to skip the offered version. error is
        /// set only inside ShowUpdate, on a failed or cancelled download or launch.
        /// </summary>
        public bool CheckForUpdates(string updateUrl, string updateFallbackUrl, string productName, Image icon, string currentVersion, ref string skipVersion, bool mandatoryAndBetaOnly, bool includeBeta, bool manualUpdate,    bool showUpToDateMessage, bool force64bit, ref bool error, Control parentControl = null)
        {
            if (!DownloadXml(updateUrl, updateFallbackUrl))
            {
                return false;
            }

            string currentVersionToUse = currentVersion;

            if (skipVersion.Length > 0)
            {
                // Only automatic checks honour a skipped version; a manual check compares against
                // the real current version.
                if (!manualUpdate)
                {
                    try
                    {
                        // A higher skipped version becomes the comparison baseline. Example: with
                        // current 1.2 and skipped 1.3, a release 1.3 is not offered but a release
                        // 1.4 is. If either string fails to parse, the exception is swallowed and
                        // the real version stays the baseline.
                        Version currentVer = new Version(currentVersion);
                        Version skippedVer = new Version(skipVersion);
                        if (skippedVer > currentVer)
                        {
                            currentVersionToUse = skippedVer.ToString();
                        }
                    }
                    catch { }
                }
            }

            AutoUpdateType latestVersion = CheckLatestVersion(currentVersionToUse, includeBeta, manualUpdate, force64bit);
            bool confirmDownload = false;
            if (AutoUpdateType.None != latestVersion)
            {
                // With this flag set, Beta and manual-update candidates are passed over silently,
                // while Release and Mandatory candidates still get the dialog.
                if (mandatoryAndBetaOnly)
                {
                    if (AutoUpdateType.Beta == latestVersion || AutoUpdateType.Release_ManualUpdate == latestVersion)
                    {
                        confirmDownload = false;
                    }
                    else
                    {
                        confirmDownload = ShowUpdate(productName, icon, currentVersion, ref skipVersion, latestVersion, force64bit, ref error, parentControl);
                    }
                }
                else
                {
                    confirmDownload = ShowUpdate(productName, icon, currentVersion, ref skipVersion, latestVersion, force64bit, ref error, parentControl);
                }
            }

            // If nothing was confirmed, the mandatory entry is checked again against the real
            // current version rather than the skip-adjusted one, so skipping cannot hide it.
            // Example: current 1.0, skipped 2.0, mandatory 1.5: the first check finds nothing, and
            // this one finds 1.5 and shows it.
            if (false == confirmDownload)
            {
                if (AutoUpdateType.Mandatory != latestVersion)
                {
                    AutoUpdateType prevUpdateType = latestVersion;
                    latestVersion = CheckLatestMandatoryVersion(currentVersion, force64bit);
                    if (AutoUpdateType.None == latestVersion)
                    {
                        // The up-to-date message appears only when the first check also found
                        // nothing; declining an offered update gives no message.
                        if (showUpToDateMessage && prevUpdateType == AutoUpdateType.None)
                        {
                            string currentVersionMessage = string.Format(Properties.Resources.Label_Version, productName, currentVersion);
                            string message = string.Format(Localization.Loc.GetString("$AU_UPTODATE$"), currentVersionMessage);
                            AdvancedMessageBox.Show("", Localization.Loc.GetString("$AU_UPTODATE_TITLE$"), message, Localization.Loc.GetString("$SELL_BTN_OK$"), MessageBoxIcon.Information);
                        }
                        return false;
                    }
                    // A mandatory version found here is offered even after the user declined
                    // another update type in the first dialog.
                    confirmDownload = ShowUpdate(productName, icon, currentVersion, ref skipVersion, latestVersion, force64bit, ref error, parentControl);
                }
            }

            if (confirmDownload)
            {
                return confirmDownload;
            }
            else if (AutoUpdateType.Mandatory == latestVersion)
            {
                return true;
            }

            return confirmDownload;
        }
        #endregion

        #region Not Used
        /// <summary>
        /// Shows release-notes HTML from a local file in FormUpdate without version numbers, and
        /// returns silently if the file is missing, unreadable or empty.
        /// </summary>
        public void ShowUpdateDialog(string productName, Image icon, string htmlFile)
        {
            if (false == File.Exists(htmlFile))
            {
                return;
            }

            string htmlString = "";
            try
            {
                htmlString = File.ReadAllText(htmlFile);
            }
            catch
            {

            }
            if (string.IsNullOrEmpty(htmlString))
            {
                return;
            }

            FormUpdate formUpdate = new FormUpdate(m_Language);
            formUpdate.ShowDialog(productName, icon, "", "", htmlString, AutoUpdateType.Release);
            formUpdate.Dispose();
        }
        #endregion

        #region XML Parsing Methods

        /// <summary>
        /// Returns true only when the installer was downloaded and started. Ignore stores the
        /// offered version in skipVersion; OK leads to the download; a Cancel from the download
        /// step, a missing file name or a failed launch sets error.
        /// </summary>
        private bool ShowUpdate(string productName, Image icon, string currentVersion, ref string skipVersion, AutoUpdateType updateType, bool force64bit, ref bool error, Control parentControl = null)
        {
            string newVersion = "";
            string downloadUrl = "";
            string releaseNotes = "";
            DialogResult result = DialogResult.Cancel;

            // Reading the entry and showing FormUpdate are wrapped in a delegate so they can run
            // on the UI thread of parentControl.
            MethodInvoker invoker = delegate
            {
                newVersion = GetVersion(updateType);
                releaseNotes = GetReleaseNotes(updateType);
                downloadUrl = GetUrl(updateType, force64bit);
                FormUpdate formUpdate = new FormUpdate(m_Language);
                result = formUpdate.ShowDialog(productName, icon, currentVersion, newVersion, releaseNotes, updateType);
                formUpdate.Dispose();
            };

            if(null != parentControl)
            {
                // Invoke waits until the delegate has run, so result and downloadUrl already hold
                // its values when the checks below run.
                parentControl.Invoke(invoker);
            }
            else
            {
                invoker();
            }

            if(DialogResult.Ignore == result)
            {
                skipVersion = GetVersion(updateType);
            }
            else if (DialogResult.OK == result)
            {
                // Get filename from download url
                string filePath = "";
                try
                {
                    // The file name comes from the last segment of the URL path. If it has no
                    // extension, as with a URL ending in /latest, a request that does not follow
                    // redirects is made and the name is taken from the Location header instead. A
                    // missing header yields a null name, whose Length throws and is caught below.
                    string fileName = Path.GetFileName(downloadUrl);
                    if (Path.GetExtension(fileName).Length <= 0)
                    {
                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(downloadUrl);
                        webRequest.AllowAutoRedirect = false;
                        using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                        {
                            fileName = Path.GetFileName(webResponse.Headers["Location"]);
                        }
                    }

                    if (fileName.Length > 0)
                    {
                        // The installer goes to the temp folder; an existing file of the same name
                        // is deleted first so the download writes a fresh copy.
                        filePath = Path.Combine(Path.GetTempPath(), fileName);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
                catch
                {
                    // Any failure here, from the request or the delete, leaves no path, which
                    // turns into Cancel and so sets error.
                    filePath = "";
                }

                result = (filePath.Length > 0) ? DialogResult.OK : DialogResult.Cancel;

                if (DialogResult.OK == result)
                {
                    FormUpdateDownload formDownload = new FormUpdateDownload(m_Language);
                    result = formDownload.ShowDialog(productName, icon, downloadUrl, filePath);
                    formDownload.Dispose();
                }

                if(DialogResult.OK == result)
                {
                    try
                    {
                        // A file that cannot be started counts as an error and makes the method
                        // return false.
                        Process.Start(filePath);
                    }
                    catch
                    {
                        error = true;
                        return false;
                    }
                    return true;
                }
                else if(DialogResult.Cancel == result)
                {
                    error = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Candidates are compared in a fixed order: Mandatory, Release, then Beta and
        /// manual-update when their flags are set. Each must be strictly greater than the best so
        /// far, so on equal versions the earlier type wins. Example: current 1.0 with Mandatory 2.0
        /// and Release 2.0 gives Mandatory, while Release 2.1 would give Release. MakeVersion skips
        /// entries that are disabled or lack a usable download URL. An unparseable current version
        /// gives None.
        /// </summary>
        private AutoUpdateType CheckLatestVersion(string currentVersion, bool includeBeta, bool manualUpdate, bool force64bit)
        {
            Version curVer = MakeVersion(currentVersion);
            if (null == curVer)
            {
                return AutoUpdateType.None;
            }

            System.Version latestVer = curVer;

            AutoUpdateType latestType = AutoUpdateType.None;

            if (null != m_UpdateInfoContent)
            {
                Version release = MakeVersion(m_UpdateInfoContent.mandatoryVersion, force64bit);
                if (null != release)
                {
                    if (release > latestVer)
                    {
                        latestVer = release;
                        latestType = AutoUpdateType.Mandatory;
                    }
                }

                release = MakeVersion(m_UpdateInfoContent.releaseVersion, force64bit);
                if (null != release)
                {
                    if (release > latestVer)
                    {
                        latestVer = release;
                        latestType = AutoUpdateType.Release;
                    }
                }

                if (includeBeta)
                {
                    release = MakeVersion(m_UpdateInfoContent.betaVersion, force64bit);
                    if (null != release)
                    {
                        if (release > latestVer)
                        {
                            latestVer = release;
                            latestType = AutoUpdateType.Beta;
                        }
                    }
                }

                if (manualUpdate)
                {
                    release = MakeVersion(m_UpdateInfoContent.releaseManualUpdateVersion, force64bit);
                    if (null != release)
                    {
                        if (release > latestVer)
                        {
                            latestVer = release;
                            latestType = AutoUpdateType.Release_ManualUpdate;
                        }
                    }
                }
            }

            return latestType;
        }

        /// <summary>
        /// Applies the same test as CheckLatestVersion but only to the mandatory entry, so a
        /// mandatory update is still found after another type was offered and declined.
        /// </summary>
        private AutoUpdateType CheckLatestMandatoryVersion(string currentVersion, bool force64bit)
        {
            if (null == m_UpdateInfoContent)
            {
                return AutoUpdateType.None;
            }

            Version curVer = MakeVersion(currentVersion);
            if (null == curVer)
            {
                return AutoUpdateType.None;
            }

            System.Version latestVer = curVer;

            AutoUpdateType latestType = AutoUpdateType.None;

            Version mandatoryVer = MakeVersion(m_UpdateInfoContent.mandatoryVersion, force64bit);
            if (null != mandatoryVer)
            {
                if (mandatoryVer > latestVer)
                {
                    latestVer = mandatoryVer;
                    latestType = AutoUpdateType.Mandatory;
                }
            }

            return latestType;
        }

        /// <summary>
        /// Returns the raw version string of the entry, or an empty string when there is none; the
        /// same string is shown to the user and stored as the skipped version.
        /// </summary>
        private string GetVersion(AutoUpdateType updateType)
        {
            AutoUpdateContent_Version versionInfo = GetUpdateData(updateType);
            if (null == versionInfo)
            {
                return "";
            }

            return versionInfo.version;
        }

        /// <summary>
        /// Builds the notes from the localized entries. An entry marked as default language sets
        /// the fallback text; an entry whose language matches m_Language case-insensitively
        /// replaces it when its own text is not empty. The loop stops at a matching entry once some
        /// text exists, so a default entry listed later no longer applies, but one listed after an
        /// empty matching entry still does.
        /// </summary>
        private string GetReleaseNotes(AutoUpdateType updateType)
        {
            AutoUpdateContent_Version versionInfo = GetUpdateData(updateType);
            if (null == versionInfo)
            {
                return "";
            }

            if (null == versionInfo.releaseNotes) return "";

            string releaseNotes = "";
            foreach (AutoUpdateContent_LocalizedText content in versionInfo.releaseNotes)
            {
                if (null != content)
                {
                    if (content.defaultLanguage)
                    {
                        releaseNotes = GetReleaseNotesForLanguage(content);
                    }

                    if (string.Compare(content.language, m_Language, true) == 0)
                    {
                        string languageNotes = GetReleaseNotesForLanguage(content);
                        if (!string.IsNullOrEmpty(languageNotes))
                        {
                            releaseNotes = languageNotes;
                        }

                        if (!string.IsNullOrEmpty(releaseNotes))
                        {
                            break;
                        }
                    }
                }
            }
            // Only spaces and '\n' are trimmed from both ends; '\r' and tabs remain.
            releaseNotes = releaseNotes.Trim(new char[] { ' ', '\n' });
            return releaseNotes;
        }

        /// <summary>
        /// Prefers text downloaded as UTF-8 from the entry's url with a TimeOut of 2000. It falls
        /// back to the inline text when the url is empty, or when the download fails or returns
        /// nothing.
        /// </summary>
        private string GetReleaseNotesForLanguage(AutoUpdateContent_LocalizedText releaseNoteItem)
        {
            if (null == releaseNoteItem) return "";

            string release_notes = "";
            try
            {
                if (releaseNoteItem.url.Length > 0)
                {
                    Uri url = new Uri(releaseNoteItem.url);
                    using (WebClientTimeOut client = new WebClientTimeOut { Encoding = System.Text.Encoding.UTF8, TimeOut = 2000 })
                    {
                        release_notes = client.DownloadString(url);
                    }
                }
            }
            catch
            {

            }

            if (0 == release_notes.Length)
            {
                if (releaseNoteItem.text.Length > 0)
                {
                    release_notes = releaseNoteItem.text;
                }
            }
            return release_notes;
        }

        private string GetUrl(AutoUpdateType updateType, bool force64bit)
        {
            AutoUpdateContent_Version versionInfo = GetUpdateData(updateType);
            if (null == versionInfo)
            {
                return "";
            }

            // The 64-bit URL is chosen when the target is 64-bit, and force64bit judges the
            // operating system instead of the running process. Example: a 32-bit process on 64-bit
            // Windows gets downloadUrl64 only with force64bit set. An empty downloadUrl64 falls
            // back to downloadUrl. This mirrors MakeVersion, so any offered version has a URL
            // here.
            if (force64bit ? Environment.Is64BitOperatingSystem : Environment.Is64BitProcess)
            {
                if (false == string.IsNullOrEmpty(versionInfo.downloadUrl64))
                {
                    return versionInfo.downloadUrl64;
                }
            }

            return versionInfo.downloadUrl;
        }

        #endregion

        #region Conf Data

        /// <summary>
        /// Shared by all instances. Empty means the document has not been downloaded yet or the
        /// last attempt failed, so the next call downloads again.
        /// </summary>
        private static string m_SystemConfigData = "";

        /// <summary>
        /// Returns the raw text at configUrl, or null when the network reports no connection or no
        /// internet access or the download fails; nothing is cached. If the connectivity query
        /// throws, the connection is assumed valid and the download is tried.
        /// </summary>
        public string GetConfigData(string configUrl)
        {
            bool connectionValid = true;
            try
            {
                connectionValid = NetworkListManager.IsConnected;
                if (connectionValid)
                {
                    connectionValid = NetworkListManager.IsConnectedToInternet;
                }
            }
            catch
            {

            }

            if(false == connectionValid)
            {
                return null;
            }

            string config = null;

            try
            {
                using (WebClientTimeOut client = new WebClientTimeOut { TimeOut = 2500 })
                {
                    config = client.DownloadString(configUrl);
                }
            }
            catch
            {

            }

            return config;
        }

        /// <summary>
        /// Looks up a two-level JSON value. Example: with {"svc":{"key":5}}, service "svc" and
        /// setting "key" give configData "5" and true. The service value is turned back into text
        /// and parsed again, so it must hold an object. A missing key, a value that does not parse
        /// or any other error returns false with configData empty.
        /// </summary>
        public bool GetConfigData(string service, string setting, out string configData)
        {
            configData = "";

            lock (m_ConfigDataLock)
            {
                // The download happens inside the lock, so concurrent calls on the same instance
                // fetch the document once. A failure stores an empty string, and the next call
                // retries.
                if (string.IsNullOrEmpty(m_SystemConfigData))
                {
                    string downloadedCfg = "";

                    try
                    {
                        using (WebClientTimeOut client = new WebClientTimeOut())
                        {
                            client.TimeOut = 2500;
                            downloadedCfg = client.DownloadString(thirdPartySettingsUrl);
                        }
                    }
                    catch
                    {

                    }

                    m_SystemConfigData = downloadedCfg;
                }
            }

            if (string.IsNullOrWhiteSpace(m_SystemConfigData))
            {
                return false;
            }

            bool ret = false;
            try
            {
                Dictionary<string, object> services = JsonConvert.DeserializeObject<Dictionary<string, object>>(m_SystemConfigData);
                object svckey = "";
                if (false == services.TryGetValue(service, out svckey))
                {
                    return false;
                }

                Dictionary<string, object> serviceSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(svckey.ToString());
                object settingValue = "";
                if (false == serviceSettings.TryGetValue(setting, out settingValue))
                {
                    return false;
                }

                configData = settingValue.ToString();
                ret = true;
            }
            catch
            {
                return false;
            }

            return ret;
        }
        #endregion

        #region Common Util
        /// <summary>
        /// Returns false when offline or when updateUrl is empty. The primary URL is tried first,
        /// and the fallback only when the primary download or parse fails. Both write the same temp
        /// file, which is deleted at the end whether or not parsing worked; delete errors are
        /// ignored.
        /// </summary>
        private bool DownloadXml(string updateUrl, string updateFallbackUrl)
        {
            bool connectionValid = true;
            try
            {
                connectionValid = NetworkListManager.IsConnected;
                if (connectionValid)
                {
                    connectionValid = NetworkListManager.IsConnectedToInternet;
                }
            }
            catch
            {

            }

            if (false == connectionValid)
            {
                return false;
            }

            if(updateUrl.Length <= 0)
            {
                return false;
            }
            DateTime date = DateTime.Now;
            // The name includes the current time down to the millisecond, so each check uses its
            // own temp file.
            string name = String.Format("updateInfo_{0}_{1}_{2}_{3}_{4}_{5}_{6}.xml", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
            string temppath = Path.Combine(Path.GetTempPath(), name);

            bool success = DownloadFile(updateUrl, temppath);
            if (success)
            {
                m_UpdateInfoContent = ParseXmlFile(temppath);
                success = (null != m_UpdateInfoContent);
            }

            if ((false == success) && (!string.IsNullOrEmpty(updateFallbackUrl)))
            {
                success = DownloadFile(updateFallbackUrl, temppath);
                if (success)
                {
                    m_UpdateInfoContent = ParseXmlFile(temppath);
                    success = (null != m_UpdateInfoContent);
                }
            }

            if (File.Exists(temppath))
            {
                try
                {
                    File.Delete(temppath);
                }
                catch
                {

                }
            }
            return success;
        }

        /// <summary>
        /// Returns true when the file exists after the download. An existing file at filePath is
        /// deleted first, and if that fails nothing is downloaded.
        /// </summary>
        private bool DownloadFile(string url, string filePath)
        {
            if (true == File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                    return false;
                }
            }

            string osBitness = Environment.Is64BitOperatingSystem ? Common.Resources.Version_OS_6432 : Common.Resources.Version_OS_32;
            string processBitness = Environment.Is64BitProcess ? Common.Resources.Version_OS_6432 : Common.Resources.Version_OS_32;

            UriBuilder builder = new UriBuilder(url);
            // Existing query parameters of url are kept. The OS version, OS bitness, product
            // version, process bitness and language code are appended under names taken from
            // resources.
            NameValueCollection queryString = HttpUtility.ParseQueryString(builder.Query);
            queryString.Add(Common.Resources.Query_Version, HttpUtility.UrlEncode(SystemInfo.GetOSVersionNumber()));
            queryString.Add(Common.Resources.Query_OSVersion, HttpUtility.UrlEncode(osBitness));
            queryString.Add(Common.Resources.Query_ProductVersion, HttpUtility.UrlEncode(Application.ProductVersion));
            queryString.Add(Common.Resources.Query_OSVersion2, HttpUtility.UrlEncode(processBitness));
            queryString.Add(Common.Resources.Query_Language, HttpUtility.UrlEncode(Loc.GetLanguageCode()));

            builder.Query = queryString.ToString();

            try
            {
                using (WebClientTimeOut client = new WebClientTimeOut())
                {
                    // Sends the program's user agent with a TimeOut of 5000.
                    client.Headers.Add(HttpRequestHeader.UserAgent, Common.GetUserAgent());
                    client.TimeOut = 5000;
                    client.DownloadFile(builder.Uri.AbsoluteUri, filePath);
                }
            }
            catch (Exception e)
            {
                // Only HTTP failures that carry a response are logged, with their status code;
                // other errors just return false.
                WebException exeption = e as System.Net.WebException;
                if (null != exeption)
                {
                    HttpWebResponse response = exeption.Response as HttpWebResponse;
                    if (null != response)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, String.Format("File Download Failed - {0} - {1}", builder.Uri.AbsoluteUri, response.StatusCode));                                       
                    }
                }
                return false;
            }

            return (File.Exists(filePath)) ? true : false;
        }

        /// <summary>
        /// Deserializes the file into AutoUpdateContent. A missing file or any deserialization
        /// error returns null, and the reader is closed in either case.
        /// </summary>
        private AutoUpdateContent ParseXmlFile(string filePath)
        {
            if (false == File.Exists(filePath))
            {
                return null;
            }

            AutoUpdateContent updateInfo = null;
            StreamReader reader = null;

            try
            {
                reader = new StreamReader(filePath);
                XmlSerializer serializer = new XmlSerializer(typeof(AutoUpdateContent));
                updateInfo = (AutoUpdateContent)serializer.Deserialize(reader);
            }
            catch (Exception)
            {

            }

            if (null != reader)
            {
                reader.Close();
                reader.Dispose();
                reader = null;
            }

            return updateInfo;
        }

        /// <summary>
        /// Maps an update type to its entry. None, or an entry absent from the XML, gives null,
        /// which GetVersion, GetReleaseNotes and GetUrl turn into empty strings.
        /// </summary>
        private AutoUpdateContent_Version GetUpdateData(AutoUpdateType updateType)
        {
            if (null == m_UpdateInfoContent)
            {
                return null;
            }

            switch (updateType)
            {
                case AutoUpdateType.Release:
                    return m_UpdateInfoContent.releaseVersion;
                case AutoUpdateType.Mandatory:
                    return m_UpdateInfoContent.mandatoryVersion;
                case AutoUpdateType.Beta:
                    return m_UpdateInfoContent.betaVersion;
                case AutoUpdateType.Release_ManualUpdate:
                    return m_UpdateInfoContent.releaseManualUpdateVersion;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns the entry's version only when the entry exists, is enabled and has a download
        /// URL for this bitness, so entries that cannot be installed never win a comparison.
        /// Example: a 32-bit process without force64bit gets null for an entry that has only
        /// downloadUrl64 set.
        /// </summary>
        private Version MakeVersion(AutoUpdateContent_Version version, bool force64bit)
        {
            if (null == version)
            {
                return null;
            }

            if (!version.enabled)
            {
                return null;
            }

            if (force64bit ? Environment.Is64BitOperatingSystem : Environment.Is64BitProcess)
            {
                if (false == string.IsNullOrEmpty(version.downloadUrl64))
                {
                    return MakeVersion(version.version);
                }
            }

            if  (false == string.IsNullOrEmpty(version.downloadUrl))
            {
                return MakeVersion(version.version);
            }

            return null;
        }

        private Version MakeVersion(string version)
        {
            if (0 >= version.Length)
            {
                return null;
            }

            System.Version ver = null;
            try
            {
                ver = new Version(version);
            }
            catch
            {

            }
            return ver;
        }
        #endregion
    }

    #region XML Parsing
    /// <summary>
    /// Root of the update description; the XML root element must be named Update.
    /// </summary>
    [XmlRoot("Update")]
    public class AutoUpdateContent
    {
        /// <summary>
        /// Each field maps one child element. An absent element leaves its field null, and that
        /// update type is then never offered.
        /// </summary>
        [XmlElement("Release")]
        public AutoUpdateContent_Version releaseVersion;
        [XmlElement("Mandatory")]
        public AutoUpdateContent_Version mandatoryVersion;
        [XmlElement("Beta")]
        public AutoUpdateContent_Version betaVersion;
        [XmlElement("ReleaseManualUpdate")]
        public AutoUpdateContent_Version releaseManualUpdateVersion;
    }
    #endregion
}
