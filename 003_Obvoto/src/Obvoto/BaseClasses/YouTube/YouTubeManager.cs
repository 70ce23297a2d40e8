/*
 * Uploads a video to YouTube with the GData client library, on a worker thread driven by the
 * UploadManager base class. The class also validates logins, resolves the account's display name,
 * opens channel pages, maps languages to codes and downloads category lists. UploadThread checks
 * the credentials, builds a video entry from the settings and starts a ResumableUploader
 * asynchronously. Progress and completion then arrive in the two uploader_ handlers. Every
 * OnFinished call here is guarded by the inherited finishCalled flag, so whichever path ends the
 * upload first reports it, whether an early exit, the setup exception handler or the completion
 * handler. The inherited cancelUpload flag is checked twice before InsertAsync is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Xml;

using Google.GData.Client;
using Google.GData.Client.ResumableUpload;
using Google.GData.YouTube;
using Google.YouTube;

using Obvoto.BaseClasses.Upload;
using Obvoto.BaseClasses.Streaming;
using Obvoto.BaseClasses.Streaming.YouTubeStreaming;
using Obvoto.Streaming;


namespace Obvoto.BaseClasses.YouTube
{
    public class YouTubeManager : UploadManager, IYouTubeManager
    {
        /// <summary>
        /// YOUTUBE_WEBSITE builds channel URLs in OpenChannelUrl. The username feed is read in
        /// GetYouTubeUsername, the categories URL gets a language code appended in GetCategories_s,
        /// and the upload link becomes the entry's create-media link.
        /// </summary>
        public static string YOUTUBE_WEBSITE = "http://www.youtube.com";
        public static string YOUTUBE_USERNAME_FEED = "http://gdata.youtube.com/feeds/api/users/default";
        public static string YOUTUBE_CATEGORIES_DOWNLOAD = "http://gdata.youtube.com/schemas/2007/categories.cat?hl=";
        public static string YOUTUBE_USER_UPLOAD_LINK = "http://uploads.gdata.youtube.com/feeds/api/users/default/uploads";
        public static string YOUTUBE_MY_VIDEOS_LINK = "http://www.youtube.com/my_videos";
        public static string YOUTUBE_TERMS_OF_USE_LINK = "http://www.youtube.com/t/terms";
        public static string YOUTUBE_SIGNUP_LINK = "http://www.youtube.com/signup";

        /// <summary>
        /// A new uploader is created on each UploadThread run that gets past the credential and
        /// cancel checks, and it is kept so CancelUpload can reach it; it stays null until then.
        /// </summary>
        private ResumableUploader uploader;

        /// <summary>
        /// These three values are read when each service, authenticator or request is created, so a
        /// change only affects objects created after it.
        /// </summary>
        private string developerKey = "";
        private string applicationName = "";
        private bool privateVideo = false;


        /// <summary>
        /// Holds the message of the most recent exception caught during a login check, username
        /// lookup, cancel or upload setup.
        /// </summary>
        private string lastError;

        /// <summary>
        /// Passes id 0 to the UploadManager base.
        /// </summary>
        public YouTubeManager()
            : base(0) { }

       public YouTubeManager(int id)
            : base(id) { }

        public string ApplicationName
        {
            get { return applicationName; }
            set
            {
                // Equal values are ignored; setting a value raises no event and triggers no other
                // work.
                if (value == applicationName)
                    return;
                applicationName = value;
            }
        }

        public string DeveloperKey
        {
            get { return developerKey; }
            set
            {
                if (value == developerKey)
                    return;
                developerKey = value;
            }
        }

        public bool IsPrivate
        {
            get { return privateVideo; }
            set
            {
                if (value == privateVideo)
                    return;
                privateVideo = value;
            }
        }

        /// <summary>
        /// Fixed limits reported to callers; UploadThread passes the title and description through
        /// without trimming them.
        /// </summary>
        public int MaxTitleLength { get { return 60; } }
        public int MaxDescriptionLength { get { return 5000; } }


        public bool ValidateLogin(string username, string password)
        {
            Log.Instance.TraceIn();
            // Empty credentials return false before any network call is made.
            if (username.Length <= 0)
            {
                Log.Instance.TraceLine(TraceLevel.Error, "No username specified, but cannot proceed without this.");
                Log.Instance.TraceOut();
                return false;
            }

            if (password.Length <= 0)
            {
                Log.Instance.TraceLine(TraceLevel.Error, "No password specified, but cannot proceed without this.");
                Log.Instance.TraceOut();
                return false;
            }

            String clientLoginToken = "";

            try
            {
                // A login counts as valid only if a ClientLogin token comes back non-empty; any
                // exception leaves the token empty, so the method returns false and the message is
                // kept in lastError.
                YouTubeService service = new YouTubeService(applicationName, developerKey);
                service.setUserCredentials(username, password);
                clientLoginToken = service.QueryClientLoginToken(); // just see if this doesn't throw an error
            }
            catch (Exception e)
            {
                clientLoginToken = "";
                lastError = e.Message;
                Log.Instance.TraceLine(TraceLevel.Error, "ValidateLogin failed for username, " + username + " : " + e.Message);
            }
            Log.Instance.TraceOut();

            if (clientLoginToken.Length <= 0)
                return false;
            return true;
        }

        public string GetYouTubeUsername(string username, string password)
        {
            Log.Instance.TraceIn();
            // A missing login name or password returns an empty string, which UploadThread treats
            // as bad credentials.
            if (string.IsNullOrEmpty(username))
            {
                Log.Instance.TraceLine(TraceLevel.Error, "No username specified, but cannot proceed without this.");
                Log.Instance.TraceOut();
                return "";
            }

            if (string.IsNullOrEmpty(password))
            {
                Log.Instance.TraceLine(TraceLevel.Error, "No password specified, but cannot proceed without this.");
                Log.Instance.TraceOut();
                return "";
            }

            ProfileEntry profile = null;
            try
            {
                YouTubeService service = new YouTubeService(applicationName, developerKey);
                service.setUserCredentials(username, password);
                // Fetches the authenticated user's profile from the username feed; on failure the
                // profile stays null and the login name is returned unchanged.
                profile = (ProfileEntry)service.Get(YOUTUBE_USERNAME_FEED);
            }
            catch (Exception e)
            {
                profile = null;
                lastError = e.Message;
                Log.Instance.TraceLine(TraceLevel.Error, "GetnUserName failed for username \"" + username + "\" : " + e.Message);
            }

            String userName = username;
            if (profile != null)
            {
                // The first author's name takes precedence over UserName; for example, if the
                // profile's first author is "Gamer", the method returns "Gamer" instead of the
                // login name.
                if ((profile.Authors != null) && (profile.Authors.Count > 0))
                    userName = profile.Authors[0].Name;// the real username
                else
                    userName = profile.UserName; // the real username
            }

            Log.Instance.TraceLine(TraceLevel.Info, "Authenticated user \"" + username + "\" is actually: " + userName + ".");
            Log.Instance.TraceOut();
            return userName;
        }

        /// <summary>
        /// Stops the current upload.
        /// </summary>
        public override void CancelUpload(string reason)
        {
            Log.Instance.TraceIn();
            // The base runs first; the uploader is only cancelled if an upload has been started,
            // and it is passed the same token, this instance, that InsertAsync received.
            base.CancelUpload(reason);

            if (uploader == null)
            {
                Log.Instance.TraceLine(TraceLevel.Info, "uploader is null");
                Log.Instance.TraceOut();
                return;
            }

            try
            {
                uploader.CancelAsync(this);
            }
            catch (Exception e)
            {
                // Cancel failures are logged and stored in lastError, not rethrown.
                Log.Instance.TraceLine(TraceLevel.Error, "uploader.CancelAsync Exception: " + e.Message);
                lastError = e.Message;
            }
            Log.Instance.TraceOut();
        }

        protected override void UploadThread(object threadUploadSettings)
        {
            Log.Instance.TraceInit();
            Log.Instance.TraceIn();
            // Clears the URL from any previous upload so a failed run does not report an old link.
            uploadUrl = null;

            if (threadUploadSettings == null)
            {
                if (!finishCalled)
                {
                    OnFinished(UploadStatus.Error, null);
                    finishCalled = true;
                }
                Log.Instance.TraceLine(TraceLevel.Error, "threadUploadSettings is null");
                Log.Instance.TraceOut();
                Log.Instance.TraceTerminate();
                return;
            }

            // The thread argument must be a YouTubeUploadSettings.
            YouTubeUploadSettings settings = (YouTubeUploadSettings)threadUploadSettings;

            // Logs in once to resolve the name, and again below to obtain the ClientLogin token
            // that the authenticator is built from.
            String userName = GetYouTubeUsername(settings.username, settings.password);
            String clientLoginToken = "";

            try
            {
                YouTubeService service = new YouTubeService(applicationName, developerKey);
                service.setUserCredentials(settings.username, settings.password);
                clientLoginToken = service.QueryClientLoginToken(); // just see if this doesn't throw an error
            }
            catch (Exception e)
            {
                Log.Instance.TraceLine(TraceLevel.Error, "ValidateLogin failed for username, " + settings.username + " : " + e.Message);
                clientLoginToken = "";
            }
           
            // Because GetYouTubeUsername falls back to the login name, this check mainly fails on
            // a missing token, and it reports the localized bad-credentials message.
            if (userName.Length <= 0 || clientLoginToken.Length <= 0)
            {
                if (!finishCalled)
                {
                    string error = loc.GetString("locStringYouTubeUploadFailBadCredentials");
                    OnFinished(UploadStatus.Error, error);
                    finishCalled = true;
                }
                Log.Instance.TraceLine(TraceLevel.Error, "No userName or no clientLoginToken");
                Log.Instance.TraceOut();
                Log.Instance.TraceTerminate();
                return;
            }

            // First cancel check, made before any upload objects are built.
            if (cancelUpload)
            {
                if (!finishCalled)
                {
                    OnFinished(UploadStatus.Cancelled, null);
                    finishCalled = true;
                }
                Log.Instance.TraceLine(TraceLevel.Warning, "Cancel pressed before the upload began");
                Log.Instance.TraceOut();
                Log.Instance.TraceTerminate();
                return;
            }

            // Any exception during setup is reported once as Error with its message, and is also
            // written to the event log.
            try
            {
                //--------------------Set up the upload ------------------------
                // Login and claim our resource on youtube:
                Log.Instance.TraceLine(TraceLevel.Info, "Login and claim our resource on youtube");

                // The authenticator is built from the token rather than the password, and it
                // carries the developer key.
                GDataCredentials credentials = new GDataCredentials(clientLoginToken);
                // Create a basic authenticator...
                Authenticator auth = new ClientLoginAuthenticator(applicationName, ServiceNames.YouTube, credentials);
                auth.DeveloperKey = developerKey;

                Log.Instance.TraceLine(TraceLevel.Info, "Create Our ResumableUploader");

                // Create Our ResumableUploader
                uploader = new ResumableUploader();
                // Handlers are attached to the new uploader each run; they deliver progress and
                // the final result after InsertAsync returns.
                uploader.AsyncOperationCompleted += new AsyncOperationCompletedEventHandler(uploader_AsyncOperationCompleted);
                uploader.AsyncOperationProgress += new AsyncOperationProgressEventHandler(uploader_AsyncOperationProgress);

                Log.Instance.TraceLine(TraceLevel.Info, "XSet parameters for our upload and upload the video");
                // Set parameters for our upload and upload the video using ResumableUploader.InsertAsync
                Google.YouTube.Video newUpload = new Google.YouTube.Video();
                // A non-empty category is added as a developer tag rather than as a standard
                // YouTube category.
                if (settings.category.Length > 0)
                    newUpload.Tags.Add(new Google.GData.Extensions.MediaRss.MediaCategory(settings.category, YouTubeNameTable.DeveloperTagSchema));
                newUpload.Title = settings.title;
                newUpload.Description = settings.description;

                string csvTags = "";
                string tag;
                // Builds a comma-separated keyword list. For example, the tags "a", "pc" and
                // "speed run" give pc,"speed run", because "a" is too short and is dropped, and a
                // tag containing a space is quoted.
                foreach (string str in settings.tags)
                {
                    tag = GetTagCleanedUp(str);
                    if (tag == null)
                    {
                        // bad tag for some reason
                        continue;
                    }
                    if (csvTags.Length > 0)
                        csvTags += ",";
                    csvTags += tag;
                }
                // Appends the fixed elgatogaming tag after the user's tags, adding a comma only if
                // the list already has entries.
                if (settings.addToObvotoGaming)
                {
                    Log.Instance.TraceLine(TraceLevel.Info, "Need to add the elgatogaming tag");

                    if (csvTags.Length > 0)
                        csvTags += ",";
                    csvTags += "elgatogaming";
                }
                newUpload.Keywords = csvTags;

                newUpload.YouTubeEntry.Private = IsPrivate;

                // The MIME type is chosen from the output file's name.
                string mimeType = MediaFileSource.GetContentTypeForFileName(settings.outFilePath);

                Log.Instance.TraceLine(TraceLevel.Info, "title = " + settings.title);
                Log.Instance.TraceLine(TraceLevel.Info, "description = " + settings.description);
                Log.Instance.TraceLine(TraceLevel.Info, "category = " + settings.category);
                Log.Instance.TraceLine(TraceLevel.Info, "tags = " + csvTags);
                Log.Instance.TraceLine(TraceLevel.Info, "isPrivate = " + IsPrivate.ToString());
                Log.Instance.TraceLine(TraceLevel.Info, "mimeType = " + mimeType);

                newUpload.MediaSource = new MediaFileSource(settings.outFilePath, mimeType);

                Log.Instance.TraceLine(TraceLevel.Info, "Add this dummy link so the API will know the media file we are going to upload");
                // Add this dummy link so the API will know the media file we are going to upload
                AtomLink link = new AtomLink(YOUTUBE_USER_UPLOAD_LINK);
                // The create-media relation marks this link as the destination the resumable
                // uploader sends the file to.
                link.Rel = ResumableUploader.CreateMediaRelation;
                newUpload.YouTubeEntry.Links.Add(link);

                Log.Instance.TraceLine(TraceLevel.Info, "About to make the InsertAsync call!");
                // Last cancel check. InsertAsync returns at once, so a cancel that comes after it
                // must go through CancelUpload and the completion handler.
                if (cancelUpload)
                {
                    if (!finishCalled)
                    {
                        OnFinished(UploadStatus.Cancelled, null);
                        finishCalled = true;
                    }
                    Log.Instance.TraceLine(TraceLevel.Warning, "Cancel pressed before the upload began");
                }
                else
                    uploader.InsertAsync(auth, newUpload.YouTubeEntry, this);
            }
            catch (Exception e)
            {
                Common.WriteExceptionToEventLog(e);

                lastError = e.Message;
                if (!finishCalled)
                {
                    OnFinished(UploadStatus.Error, lastError);
                    finishCalled = true;
                }
                Log.Instance.TraceLine(TraceLevel.Error, "UploadThread failed for username, " + settings.username + " : " + e.Message);
            }
            Log.Instance.TraceOut();
            Log.Instance.TraceTerminate();
        }

        /// <summary>
        /// Each progress event sets statusMessage to the localized uploading text, so the
        /// completion handler passes that text when there is no error.
        /// </summary>
        protected void uploader_AsyncOperationProgress(object sender, AsyncOperationProgressEventArgs e)
        {
            if (e == null)
                return;

            statusMessage = loc.GetString("locStringYouTubeUploadingVideo");

            // Events with no known total size are skipped. For example, Position 26214400 of
            // CompleteSize 104857600 at 25 percent reports OnSetProgress(25, 26214400, 104857600).
            if (e.CompleteSize <= 0)
                return;

            OnSetProgress((int)e.ProgressPercentage, (long)e.Position, (long)e.CompleteSize);
        }

        protected void uploader_AsyncOperationCompleted(object sender, AsyncOperationCompletedEventArgs e)
        {
            if (e == null)
                return;

            // Skips the event if a finish has already been reported, for example after a cancel
            // made just before InsertAsync.
            if(finishCalled)
                return;

            // A cancel takes precedence over an error when both are reported.
            UploadStatus status = UploadStatus.Completed;
            if (e.Cancelled)
                status = UploadStatus.Cancelled;
            else if (e.Error != null)
                status = UploadStatus.Error;

            // When the service returns a response, it is parsed as the new video to record its
            // watch page URL and id for callers.
            if (e.ResponseStream != null)
            {
                //Get the new uploaded video url
                YouTubeRequestSettings newSettings = new YouTubeRequestSettings(applicationName, developerKey);
                YouTubeRequest request = new YouTubeRequest(newSettings);
                Google.YouTube.Video retrievedVideo = request.ParseVideo(e.ResponseStream);

                uploadUrl = retrievedVideo.WatchPage.ToString();
                videoId = retrievedVideo.VideoId;
            }

            string error = null;
            // The error message is preferred; otherwise the last statusMessage is passed along.
            if (e.Error != null)
            {
                error = e.Error.Message;
            }
            else
            {
                error = statusMessage;
            }

            OnFinished(status, error);
            finishCalled = true;
        }

        public bool OpenChannelUrl(string displayName)
        {
            // An empty name returns false without launching anything.
            if (string.IsNullOrEmpty(displayName))
                return false;

            string url = YOUTUBE_WEBSITE + "/user/" + displayName;

            try
            {
                // Opens the channel URL with the system's default handler; any launch exception
                // returns false.
                Process.Start(url);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static string GetLanguage(YouTubeLanguage language)
        {
            // Portuguese maps to Brazilian Portuguese. Any value not listed, such as an int cast
            // outside the enum, falls through to "en".
            switch(language)
            {
                case YouTubeLanguage.Arabic:
                    return "ar";
                case YouTubeLanguage.ChineseSimplified:
                    return "zh-CN";
                case YouTubeLanguage.ChineseTraditional:
                    return "zh-TW";
                case YouTubeLanguage.Czech:
                    return "cs";
                case YouTubeLanguage.Dutch:
                    return "nl";
                case YouTubeLanguage.EnglishUK:
                    return "en-GB";
                case YouTubeLanguage.EnglishUS:
                    return "en";
                case YouTubeLanguage.French:
                    return "fr";
                case YouTubeLanguage.German:
                    return "de";
                case YouTubeLanguage.Italian:
                    return "it";
                case YouTubeLanguage.Japanese:
                    return "ja";
                case YouTubeLanguage.Korean:
                    return "ko";
                case YouTubeLanguage.Polish:
                    return "pl";
                case YouTubeLanguage.Portuguese:
                    return "pt-BR";
                case YouTubeLanguage.Russian:
                    return "ru";
                case YouTubeLanguage.SpanishSpain:
                    return "es-ES";
                case YouTubeLanguage.SpanishMexico:
                    return "es-MX";
                case YouTubeLanguage.Swedish:
                    return "sv";
            }

            return "en";
        }

        private string GetTagCleanedUp(String tag)
        {
            String outTag = null;

            // Returns null, so the caller drops the tag, for tags of one character or fewer and
            // for tags longer than 30 characters.
            if (tag.Length <= 1)
                return outTag;

            if (tag.Length <= 30)
            {
                // The length is checked before quoting, so a 30-character tag with a space becomes
                // 32 characters.
                if (tag.IndexOf(" ") != -1) // there is a space
                    outTag = "\"" + tag + "\""; // wrap it with quotes
                else
                    outTag = tag;
            }

            return outTag;
        }

        public List<YouTubeCategory> GetCategories(string languageCode, bool deprecatedOnly, Common.AccessToken token)
        {
            // Delegates to the static GetCategories_s with the language code and filter flag.
            return GetCategories_s(languageCode, deprecatedOnly);
        }

        public static List<YouTubeCategory> GetCategories_s(string languageCode, bool deprecatedOnly)
        {

            Log.Instance.TraceIn();

            // Starts empty, so any download or parse failure is logged and returns an empty list.
            List<YouTubeCategory> categoryList = new List<YouTubeCategory>();
            ParseYouTubeCategories categories = null;

            try
            {
                // The language code goes directly into the query string, so it must be one of the
                // codes from GetLanguage.
                string url = YOUTUBE_CATEGORIES_DOWNLOAD + languageCode;

                Log.Instance.TraceLine(TraceLevel.Info, "Downloading categories from: " + url);
                using (XmlTextReader reader = new XmlTextReader(url))
                {
                    // Stops the reader from fetching external DTDs or entities referenced by the
                    // downloaded document.
                    reader.XmlResolver = null;
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(ParseYouTubeCategories));
                    categories = (ParseYouTubeCategories)serializer.Deserialize(reader);
                    reader.Close();
                }
            }
            catch(Exception e)
            {
                Log.Instance.TraceLine(TraceLevel.Error, "Failed to get the categories: " + e.Message);
            }

            if (categories != null)
            {
                if (categories.Categories != null)
                {
                    foreach (ParseYouTubeCategory parseCategory in categories.Categories)
                    {
                        // With deprecatedOnly set, keeps only categories that have a Deprecated
                        // element; otherwise keeps only categories whose Browsable element lists
                        // at least one region.
                        if (deprecatedOnly)
                        {
                            if (parseCategory.Deprecated == null)
                                continue; // skip it if we only want the deprecated ones
                        }
                        else
                        {
                            if (parseCategory.Browsable == null || parseCategory.Browsable.Regions.Length <= 0)
                                continue; // we dont have any regions that are playable, so lets just skip it.
                        }

                        // Only Term and Label are copied into the returned category.
                        YouTubeCategory c = new YouTubeCategory();
                        c.Term = parseCategory.Term;
                        c.Label = parseCategory.Label;
                        categoryList.Add(c);
                    }
                }
            }
            Log.Instance.TraceLine(TraceLevel.Info, "Number of categories " + categoryList.Count + ".");

            Log.Instance.TraceOut();
            return categoryList;
        }
    }
}
