/*
 * Uploads a video file to Facebook, or posts a text message to the feed, through the Facebook C#
 * SDK, and builds the login URL that returns an access token. UploadThread takes a
 * FacebookUploadSettings, picks the Graph API path and form data, opens the video file and starts
 * an asynchronous post on a FacebookClient. The client's progress and completion events call back
 * into fb_UploadProgressChanged and fb_PostCompleted. fb_PostCompleted builds the result link,
 * closes the file stream that UploadThread opened and reports the final status once, guarded by
 * finishCalled. The static publish-actions flags shape both the login scopes and the video upload
 * path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obvoto.BaseClasses.Streaming;
using Obvoto.BaseClasses.ServiceProviders;
using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.Streaming.Facebook;
using Obvoto.BaseClasses.Upload;
using System.IO;
using Facebook;

namespace Obvoto.BaseClasses.Facebook
{
    public class FacebookManager : UploadManager
    {
        public static string FACEBOOK_MY_VIDEOS_LINK = "https://www.facebook.com/profile.php?sk=videos";
        public static string FACEBOOK_MY_MESSAGES = "https://www.facebook.com/profile.php?sk=messages";

        public static string FACEBOOK_LINK = "https://www.facebook.com";
        public static string FACEBOOK_API_VERSION = "v2.3";

        /// <summary>
        /// When true, video uploads go to the versioned me/videos path with no method field, and
        /// the result link is built straight from the returned id. publish_actions is requested
        /// only if PublishActionsOverride is also set.
        /// </summary>
        public static bool FACEBOOK_VIDEO_UPLOAD_ENABLE_PUBLISH_ACTIONS = true;

        /// <summary>
        /// Static, so the four-argument constructor changes the scopes for every instance and for
        /// GetLoginScopes.
        /// </summary>
        private static bool _publishActionsOverride = false;
        public static bool PublishActionsOverride
        {
            get { return _publishActionsOverride; }
            set { _publishActionsOverride = value; }
        }

        private FacebookPrivacy _fbPrivacyLevel = FacebookPrivacy.None;
        public FacebookPrivacy FacebookPrivacyLevel
        {
            get { return _fbPrivacyLevel; }
            set
            {
                if (value == _fbPrivacyLevel)
                    return;

                _fbPrivacyLevel = value;
            }
        }

        public static int MaxTitleLength
        {
            get { return 8000; }
        }

        public static int MaxDescriptionLength
        {
            get { return 63206; }
        }

        private FacebookClient _fbClient = null;
        /// <summary>
        /// Set by UploadThread and read by fb_PostCompleted to choose how the result link is built.
        /// </summary>
        private bool _isMedia = false;
        /// <summary>
        /// Opened by UploadThread for a media upload and held open while the async post runs;
        /// fb_PostCompleted closes and clears it.
        /// </summary>
        private FileStream _fileStream = null;

        private FacebookStreamingManager _streamingManager = null;
        
        public FacebookStreamingManager StreamingManager
        {
            get { return _streamingManager; }
        }

        public UpdateTokensInSettingsDelegate UpdateTokensInSettings = null;

        public FacebookManager(int id)
            : base(id)
        {
        }

        public FacebookManager(int id, FacebookStreamingManager streamingManager, UpdateTokensInSettingsDelegate updateTokensInSettings, bool publishActionsOverride)
            : base(id)
        {
            PublishActionsOverride = publishActionsOverride;

            _streamingManager = streamingManager;
            UpdateTokensInSettings = updateTokensInSettings;
        }

        /// <summary>
        /// Builds a token-response popup login URL for the given app id, then adds a Facebook
        /// locale chosen from the current language. Both outputs are assigned first, so they are
        /// set on every path; the method always returns true.
        /// </summary>
        public static bool GetLoginUrl(string appId, out string loginUrl, out string redirectUrl)
        {
            loginUrl = "";
            redirectUrl = FacebookStreamingManager.FACEBOOK_LOGIN_REDIRECT_URL;

            FacebookClient fb = new FacebookClient();

            IDictionary<string, object> paramDic = new Dictionary<string, object>
            {
                {"client_id", appId},
                {"redirect_uri", redirectUrl}
            };

            paramDic["response_type"] = "token";
            paramDic["display"] = "popup";

            string scopes = GetLoginScopes();
            if (!string.IsNullOrEmpty(scopes))
            {
                paramDic["scope"] = scopes;
            }

            loginUrl = fb.GetLoginUrl(paramDic).ToString();

            // The name from Loc.GetLanguage is lowercased and matched against native language
            // names. For example "Deutsch" gives de_DE, so loginUrl gains "&locale=de_DE" and
            // redirectUrl gains "?locale=de_DE". Unlisted languages leave both URLs unchanged.
            string localeStr = "";
            string facebookLocale = Loc.GetLanguage();
            switch (facebookLocale.ToLower())
            {
                case "português":
                    localeStr = "pt_BR"; break;
                case "español":
                    localeStr = "es_LA"; break;
                case "français":
                    localeStr = "fr_FR"; break;
                case "russian":
                    localeStr = "ru_RU"; break;
                case "deutsch":
                    localeStr = "de_DE"; break;
                case "italiano":
                    localeStr = "it_IT"; break;
                case "русский":
                    localeStr = "ru_RU"; break;
                case "svenska":
                    localeStr = "sv_SE"; break;
                case "polski":
                    localeStr = "pl_PL"; break;
                case "norsk bokmål":
                    localeStr = "nb_NO"; break;
                case "norsk":
                    localeStr = "nb_NO"; break;
                case "dansk":
                    localeStr = "da_DK"; break;
                case "nederlands":
                    localeStr = "nl_NL"; break;
            }

            if (!string.IsNullOrEmpty(localeStr))
            {
                // The login URL already carries a query string from the parameters above, so it
                // takes '&'; the redirect URL was passed bare and takes '?'.
                loginUrl = loginUrl + "&locale=" + localeStr;
                redirectUrl = redirectUrl + "?locale=" + localeStr;
            }

            return true;
        }

        /// <summary>
        /// With both publish-actions flags true this gives
        /// "user_friends,publish_stream,user_videos,publish_actions"; otherwise the last scope is
        /// left out.
        /// </summary>
        public static string GetLoginScopes()
        {
            string scopes = "user_friends,publish_stream";
            scopes += ",user_videos";
            if (FACEBOOK_VIDEO_UPLOAD_ENABLE_PUBLISH_ACTIONS)
            {
                if (PublishActionsOverride)
                    scopes += ",publish_actions";
            }

            return scopes;
        }

        protected override void UploadThread(object threadUploadSettings)
        {
            // A null argument is reported as an error only if no finish was reported yet, so
            // OnFinished runs at most once per upload.
            if (threadUploadSettings == null)
            {
                if (finishCalled == true)
                    return;

                OnFinished(UploadStatus.Error, null);
                finishCalled = true;
                return;
            }

            FacebookUploadSettings uploadSettings = (FacebookUploadSettings)threadUploadSettings;

            Dictionary<string, object> data = new Dictionary<string, object>();
            _isMedia = uploadSettings.isMedia;
            string method;
            if (uploadSettings.isMedia)
            {
                // The file name comes from the first output path, or is empty when the list is
                // empty; only that first path is uploaded.
                FacebookMediaStream mediaStream = new FacebookMediaStream
                {
                    ContentType = "video/mp4",
                    FileName = Path.GetFileName((uploadSettings.outFilePathes.Count > 0 ? uploadSettings.outFilePathes[0] : ""))
                };

                // If the file cannot be opened, the exception is logged and the post still goes
                // ahead with a media stream that has no value set.
                try
                {
                    if (uploadSettings.outFilePathes.Count > 0)
                    {
                        _fileStream = File.OpenRead(uploadSettings.outFilePathes[0]);
                        mediaStream.SetValue(_fileStream);
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteExceptionToEventLog(ex);
                }

                // For uploading media files use .../<user id>/videos
                data.Add("source", mediaStream);
                data.Add("title", uploadSettings.title);
                data.Add("description", uploadSettings.description);

                // Without publish actions, the request uses the unversioned path plus an explicit
                // method=post field; with them, the path carries the version prefix instead.
                if (!FACEBOOK_VIDEO_UPLOAD_ENABLE_PUBLISH_ACTIONS)
                {
                    data.Add("method", "post");
                }
                if (FACEBOOK_VIDEO_UPLOAD_ENABLE_PUBLISH_ACTIONS)
                    method = "v2.3/me/videos";
                else
                    method = "me/videos";
            }
            else
            {
                method = "me/feed";
                // The parts are joined with blank lines: title "A", description "B" and url "u"
                // give A, blank line, B, blank line, u.
                data.Add("message", uploadSettings.title + "\n\n" + uploadSettings.description + "\n\n" + uploadSettings.url);
            }

            data.Add("privacy", uploadSettings.privacy);

            try
            {
                // A new client is made for each upload, so CancelUpload and fb_PostCompleted act
                // on the current upload's client.
                _fbClient = new FacebookClient(uploadSettings.accessToken);
                _fbClient.Version = FACEBOOK_API_VERSION;
                _fbClient.UploadProgressChanged += new EventHandler<FacebookUploadProgressChangedEventArgs>(fb_UploadProgressChanged);
                _fbClient.PostCompleted += new EventHandler<FacebookApiEventArgs>(fb_PostCompleted);

                // Upload buffer of 102400 bytes, that is 100 KiB.
                _fbClient.BufferSize = 102400;
                // The returned task is not awaited; the outcome is reported from the PostCompleted
                // handler subscribed above.
                _fbClient.PostTaskAsync(method, data);
            }
            catch (Exception ex)
            {
                Common.WriteExceptionToEventLog(ex);
            }
        }

        public override void CancelUpload(string reason)
        {
            // Base cancellation runs first, then the running post is cancelled. Errors from
            // CancelAsync are ignored, and nothing happens if no upload has made a client yet.
            base.CancelUpload(reason);

            try
            {
                if (_fbClient != null)
                {
                    _fbClient.CancelAsync();
                }
            }
            catch (Exception) { }
        }

        // -------------------------------
        // FACEBOOK GRAPH API EVENT HANDLER
        // -------------------------------
        public void fb_UploadProgressChanged(object sender, FacebookUploadProgressChangedEventArgs e)
        {
            if (e == null)
                return;

            // statusMessage is refreshed on every event, but progress is passed on only once some
            // bytes have been sent.
            statusMessage = loc.GetString("Upload_UploadingToX");

            if (e.BytesSent <= 0) return;
            
            OnSetProgress(e.ProgressPercentage, e.BytesSent, e.TotalBytesToSend);
        }
        
        public void fb_PostCompleted(object sender, FacebookApiEventArgs e)
        {
            if (e == null)
                return;

            // Completions that arrive after a finish was already reported are ignored.
            if (finishCalled == true)
                return;

            // Cancelled takes precedence over Error, which takes precedence over Completed; only a
            // successful post sets uploadUrl.
            UploadStatus status = UploadStatus.Completed;
            if (e.Cancelled)
            {
                status = UploadStatus.Cancelled;
            }
            else if (e.Error != null)
            {
                status = UploadStatus.Error;
            }
            else if (_isMedia)
            {
                if (FACEBOOK_VIDEO_UPLOAD_ENABLE_PUBLISH_ACTIONS)
                {

                    if (_isMedia)
                    {
                        // The response is read as a dictionary, and its "id" becomes videoId; for
                        // example id "123" gives FACEBOOK_LINK + "/123".
                        IDictionary<string, object> resultData = (IDictionary<string, object>)e.GetResultData();
                        videoId = resultData["id"].ToString();

                        uploadUrl = FACEBOOK_LINK + "/" + videoId;
                    }
                }
                else
                {
                    // Without publish actions, the returned id is looked up again with a
                    // synchronous GET, and videoId is taken from its feed.id. A failure at any
                    // step is swallowed and leaves videoId as it was.
                    if (_fbClient != null)
                    {
                        string id = "";
                        try
                        {
                            id = ((IDictionary<string, object>)e.GetResultData())["id"].ToString();
                        }
                        catch { }

                        // in this case we need to do another get request to find our assumed id..
                        if (!string.IsNullOrEmpty(id))
                        {
                            Dictionary<string, object> data = new Dictionary<string, object>();
                            data.Add("method", "get");
                            try
                            {
                                JsonObject getResult = _fbClient.Get("/" + id, data) as JsonObject;

                                object feedData = null;
                                if (getResult.TryGetValue("feed", out feedData))
                                {
                                    object idData = null;
                                    if (((JsonObject)feedData).TryGetValue("id", out idData))
                                    {
                                        videoId = idData.ToString();
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    // The videos link is followed directly by videoId, which may be empty.
                    uploadUrl = FACEBOOK_MY_VIDEOS_LINK + videoId;
                }
            }
            else
            {
                uploadUrl = FACEBOOK_MY_MESSAGES;
            }


            string result = null;
            if (e.Error != null)
            {
                // result holds the error message even when the status is Cancelled, because this
                // check does not depend on the precedence above.
                result = e.Error.Message;
            }

            // Close steam opened before closing this thread
            if (_fileStream != null)
            {
                _fileStream.Close();
                _fileStream.Dispose();
                _fileStream = null;
            }

            // The stream is released before OnFinished, and finishCalled is set afterwards, so a
            // later completion event returns early.
            OnFinished(status, result);
            finishCalled = true;
        }
    }
}
