/*
 * Drives iTunes through its COM automation object and finds the folder where iTunes keeps movies.
 * An instance must be initialized first: Initialize creates the COM object and brings the iTunes
 * window forward, Version and AddFileToLibrary call into it, and Release frees the COM reference.
 * The static helpers need no instance. IsiTunesInstalled asks Common.IsComPresent about the iTunes
 * ProgID, FindImportFolder reads the iTunes library XML to find the media folder and then a
 * localized movies subfolder, and NavigateToiTunesDownload offers to open a download page.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Obvoto.BaseClasses.iTunes
{
    public class iTunesHelper
    {
        /// <summary>
        /// Null until Initialize succeeds and again after Release; Version, AddFileToLibrary and
        /// Release check it before use.
        /// </summary>
        private iTunesLib.IiTunes _iTunes = null;

        public string Version
        {
            get 
            {
                // Returns an empty string when iTunes is not initialized or the COM call throws.
                if (_iTunes != null)
                {
                    try
                    {
                        return _iTunes.Version;
                    }
                    catch (Exception) { }
                }
                return "";
            }
        }

        public iTunesHelper()
        {
        }
       
        /// <summary>
        /// Returns true whenever the COM object was created, even if the window is not found or the
        /// window calls throw, since the catch swallows them.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                _iTunes = new iTunesLib.iTunesAppClass();
                //Bring iTunes to the foreground:
                IntPtr iTunesFormHandle = Win32.FindWindowByCaption(IntPtr.Zero, "iTunes");
                if (IntPtr.Zero != iTunesFormHandle)
                    Win32.SetForegroundWindow(iTunesFormHandle);
            }
            catch (Exception)
            {
            }
            
            return _iTunes != null;
        }

        /// <summary>
        /// Releases the COM reference, clears the field and forces a garbage collection. Calling it
        /// twice, or before Initialize, does nothing.
        /// </summary>
        public void Release()
        {
            if (_iTunes != null)
            {
                Marshal.ReleaseComObject(_iTunes);
                _iTunes = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Returns false when not initialized, when the file is missing or when the COM call
        /// throws. The returned operation status is released at once without being inspected, so
        /// true means only that AddFile did not throw.
        /// </summary>
        public bool AddFileToLibrary(string filePath)
        {
            if (_iTunes == null)
                return false;

            if (!System.IO.File.Exists(filePath))
                return false;

            try
            {
                iTunesLib.IITOperationStatus addToLibraryStatus = _iTunes.LibraryPlaylist.AddFile(filePath);
                if (addToLibraryStatus != null)
                {
                    Marshal.ReleaseComObject(addToLibraryStatus);
                    addToLibraryStatus = null;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares a playlist name case-insensitively against localized names of the Home Videos
        /// playlist.
        /// </summary>
        bool IsHomeVideosPlaylist(string playlistName)
        {
            if (string.IsNullOrEmpty(playlistName))
                return false;

            HomeVideosLocalization[] homeVideosLocs = new HomeVideosLocalization[]{
                        new HomeVideosLocalization("Dansk", "Hjemme videoer"),
                        new HomeVideosLocalization("Deutsch", "Eigene Videos"),
                        new HomeVideosLocalization("English", "Home Videos"),   
                        new HomeVideosLocalization("Español", "Vídeos caseros"),
                        new HomeVideosLocalization("Français", "Vidéos personnelles"),
                        new HomeVideosLocalization("Italiano", "Video di famiglia"),
                        new HomeVideosLocalization("Nederlands", "Thuisvideo's"),
                        new HomeVideosLocalization("Norsk", "Egne videoer"),
                        new HomeVideosLocalization("Norsk", "Egne videoer"),
                        new HomeVideosLocalization("Português", "Videos Caseiros"),
                        new HomeVideosLocalization("Suomi", "Omat videot"),
                        new HomeVideosLocalization("Svenska", "Hemmavideor"),
                        new HomeVideosLocalization("Türkçe", "Ana Videolar"),
                        new HomeVideosLocalization("Türkçe", "Ana Videolar"),
                        new HomeVideosLocalization("Русский", "Домашнее видео"),
                        new HomeVideosLocalization("العربية", "اﻷﻓﻼم المنزلية"),
                        new HomeVideosLocalization("한국어", "홈 비디오"),
                        new HomeVideosLocalization("中文 (简体)", "家庭录像"),
                        new HomeVideosLocalization("Japanese (日本)", "ホーム ビデオ"),
            };

            // The locale is the English name of the parent culture, or of the current culture when
            // its parent is the invariant one; for example en-US gives "English" through its
            // parent en.
            string locale = "";
            if (System.Globalization.CultureInfo.CurrentCulture.Parent != null && System.Globalization.CultureInfo.InvariantCulture != System.Globalization.CultureInfo.CurrentCulture.Parent)
                locale = System.Globalization.CultureInfo.CurrentCulture.Parent.EnglishName;
           else
                locale = System.Globalization.CultureInfo.CurrentCulture.EnglishName;

            // The first pass checks only entries whose culture label appears in that English name,
            // so "English" checks the English entry. The second pass checks every entry, so a name
            // from any listed language is accepted.
            for (int i = 0; i < 2; i++)
            {
                bool checkForCulture = (i == 0);
                foreach (HomeVideosLocalization loc in homeVideosLocs)
                {
                    if ((!checkForCulture) || locale.ToLower().Contains(loc.culture.ToLower()))
                    {
                        if (playlistName.ToLower() == loc.name.ToLower())
                            return true;
                    }
                }
            }
            return false;
        }

        // localization support and wild guesses
        class HomeVideosLocalization
        {
            /// <summary>
            /// The culture label is matched as a substring of a culture's English name, and name is
            /// the localized folder or playlist name; both are compared lowercased.
            /// </summary>
            public string culture = "";
            public string name = "";

            public HomeVideosLocalization(string culture, string name)
            {
                this.culture = culture;
                this.name = name;
            }
        }

        public static bool IsiTunesInstalled()
        {
            return Common.IsComPresent("iTunes.Application");
        }

        /// <summary>
        /// Looks in the user's Music folder for an iTunes library XML, reads its Music Folder
        /// entry, then picks a movies subfolder there. importFolder stays empty unless true is
        /// returned.
        /// </summary>
        public static bool FindImportFolder(out string importFolder)
        {
            importFolder = "";
            DirectoryInfo directoryIter = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
            if (!directoryIter.Exists) return false;

            // default itunes media location settings file
            string fileName = System.IO.Path.Combine(directoryIter.FullName, "iTunes Media Library.xml");

            // check for user using differant location for the media location
            string fileNameLocationSettings = "";
            // Without the media library file, the music library file is read for the folder
            // location instead.
            if (!System.IO.File.Exists(fileName))
            {
                fileName = Path.Combine(directoryIter.FullName, "iTunes Music Library.xml");
            }
            if (System.IO.File.Exists(fileName))
            {
                // is user using differant location for the media location
                try
                {
                    System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    // With no XmlResolver, external resources such as a DTD are not resolved while
                    // loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(fileName);
                    // Finds <key>Music Folder</key> in the root's dict and uses the value only
                    // when the next sibling is a <string> element.
                    System.Xml.XmlNode mediaFolderNode = xmlDoc.DocumentElement.SelectSingleNode("dict/key[text()='Music Folder']");
                    if (mediaFolderNode != null && mediaFolderNode.NextSibling != null && mediaFolderNode.NextSibling.LocalName == "string")
                    {
                        string mediaFolder = mediaFolderNode.NextSibling.InnerText;
                        string file = "file://localhost/";
                        if (mediaFolder.StartsWith(file))
                        {
                            mediaFolder = Uri.UnescapeDataString(mediaFolder);
                            mediaFolder = mediaFolder.Replace(file, "");
                            mediaFolder = mediaFolder.Replace("/", "\\");
                            fileNameLocationSettings = mediaFolder;
                        }
                    }
                }
                catch (Exception) { }
            }

            // With no usable entry, or after a parse error, the path stays empty, Directory.Exists
            // rejects it and the method returns false.
            if (!System.IO.Directory.Exists(fileNameLocationSettings))
                return false;

            HomeVideosLocalization[] homeVideosLocs = new HomeVideosLocalization[]{
                new HomeVideosLocalization("Dansk", "Film"),
                new HomeVideosLocalization("Deutsch", "Filme"),
                new HomeVideosLocalization("English", "Movies"),   
                new HomeVideosLocalization("Español", "Películas"),
                new HomeVideosLocalization("Français", "Films"),
                new HomeVideosLocalization("Italiano", "Film"),
                new HomeVideosLocalization("Nederlands", "Films"),
                new HomeVideosLocalization("Norsk", "Filmer"),
                new HomeVideosLocalization("Norsk", "Filmer"),
                new HomeVideosLocalization("Português", "Filmes"),
                new HomeVideosLocalization("Suomi", "Elokuvat"),
                new HomeVideosLocalization("Svenska", "Filmer"),
                new HomeVideosLocalization("Türkçe", "Filmler"),
                new HomeVideosLocalization("Türkçe", "Filmler"),
                new HomeVideosLocalization("Ελληνικά", "Ταινίες"),
                new HomeVideosLocalization("Русский", "Фильмы"),
                new HomeVideosLocalization("العربية", "افلام"),
                new HomeVideosLocalization("한국어", "영화"),
                new HomeVideosLocalization("中文 (简体)", "电影"),
                new HomeVideosLocalization("中文 (繁體)", "影片"),
                new HomeVideosLocalization("Japanese (日本)", "ビデオ"),
            };

            string locale = "";
            if (System.Globalization.CultureInfo.CurrentCulture.Parent != null && System.Globalization.CultureInfo.InvariantCulture != System.Globalization.CultureInfo.CurrentCulture.Parent)
                locale = System.Globalization.CultureInfo.CurrentCulture.Parent.EnglishName;
            else
                locale = System.Globalization.CultureInfo.CurrentCulture.EnglishName;

            // These are the same two passes as in IsHomeVideosPlaylist, but here order matters. A
            // folder named for the current culture wins, for example Movies for English; otherwise
            // the first listed name that exists under the media folder is taken.
            for (int i = 0; i < 2; i++)
            {
                bool checkForCulture = (i == 0);
                foreach (HomeVideosLocalization loc in homeVideosLocs)
                {
                    if ((!checkForCulture) || locale.ToLower().Contains(loc.culture.ToLower()))
                    {
                        string foldername = Path.Combine(fileNameLocationSettings, loc.name);
                        if (Directory.Exists(foldername))
                        {
                            importFolder = foldername;
                            return true;
                        }
                    }
                }
            }

            // As a last resort, the first direct subfolder whose lowercased name contains "movies"
            // is used, for example "My Movies", in the order GetDirectories returns.
            DirectoryInfo diri = new DirectoryInfo(fileNameLocationSettings);
            DirectoryInfo[] dil = diri.GetDirectories();
            for (int i = 0; i < dil.Length; i++) if (dil[i].Name.ToLower().Contains("movies")) { importFolder = dil[i].FullName; return true; }

            return false;
        }

        public static void NavigateToiTunesDownload()
        {
            // do we have proper iTunes ?
            Localization.LocalizationManager locMgr = new Localization.LocalizationManager(true);
            // Shows a localized question box. Only on OK is the localized download address passed
            // to Process.Start, and any failure there is ignored.
            string questionStatement = locMgr.GetString("Need iTunes");
            if (Obvoto.BaseClasses.UI.AdvancedMessageBox.Show("", "iTunes", questionStatement, locMgr.GetString("GoTo iTunes Website"), locMgr.GetString("Menu_Cancel"), System.Windows.Forms.MessageBoxIcon.Question, false) == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    System.Diagnostics.Process.Start(locMgr.GetString("iTunes Download Website"));
                }
                catch (Exception) { }
            }
        }                
    }
}
