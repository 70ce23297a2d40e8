/*
 * Drives a YouTube channel through the YouTube Data API v3. It authorizes with OAuth credentials
 * cached per account on disk, then creates or reuses a live broadcast and an ingest stream, binds
 * them and returns the ingestion address. Later it steps the broadcast to live and tears both down
 * again. Most public calls start a BackgroundWorker and answer through a delegate on that worker
 * thread. StartStreaming fills the shared broadcast and stream ids in m_liveStreamId and
 * m_liveStreamName, the transition, update, statistics and link calls read them, and StopStreaming
 * clears them. It also lists categories and events, checks channel standing, and uploads recorded
 * videos by two routes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Google.Apis.Oauth2.v2;
using Hammock;
using Hammock.Web;
using Newtonsoft.Json.Linq;
using HttpStatusCode = System.Net.HttpStatusCode;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;
using Obvoto.BaseClasses.YouTube;
using Newtonsoft.Json;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Upload;
using Google.Apis.Oauth2.v2.Data;
using System.Runtime.CompilerServices;

using Google.Apis.YouTube.v3.Data;
using Google.Apis.YouTube.v3;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Util.Store;
using Google.Apis.Services;
using Google.Apis.Http;

namespace Obvoto.BaseClasses.Streaming.YouTubeStreaming
{
    public  class YouTubeStreamingManager : StreamingManager
    {
        /// <summary>
        /// Snippet of the JSON body the custom upload posts to open its session. Newtonsoft
        /// serializes these public fields by their exact names, so the lowercase spelling must
        /// match the API's field names. categoryId is an int that int.TryParse fills from the
        /// settings string, so a category that is not a number is sent as 0.
        /// </summary>
        public class YouTubeV3_Snippet
        {
            public string[] tags;
            public int categoryId;
            public string title = "";
            public string description = "";
        }

        /// <summary>
        /// Status part of the custom upload body; UploadVideo_Custom sets privacyStatus to
        /// PRIVACY_PRIVATE or PRIVACY_PUBLIC from uploadSettings.isPrivate.
        /// </summary>
        public class YouTubeV3_Status
        {
            public string privacyStatus = "";
        }

        /// <summary>
        /// Root object serialized in UploadVideo_Custom. Both parts are created by their field
        /// initializers, so the upload code can assign into snippet and status without null checks.
        /// </summary>
        public class YouTubeV3_UploadVideo
        {
            public YouTubeV3_Snippet snippet = new YouTubeV3_Snippet();
            public YouTubeV3_Status status = new YouTubeV3_Status();
        }

        /// <summary>
        /// One entry of the error list in an API error body. Only location and message of the first
        /// entry are read, joined as "location - message" for the custom upload's error text.
        /// </summary>
        public class YouTubeV3_Error
        {
            public string domain = "";
            public string reason = "";
            public string message = "";
            public string locationType = "";
            public string location = "";
        }

        /// <summary>
        /// Error body as Newtonsoft fills it from a failed session request; code keeps -1 when the
        /// body carries no code.
        /// </summary>
        public class YouTubeV3_ErrorMain
        {
            public YouTubeV3_Error[] errors;
            public int code = -1;
            public string message = "";
        }

        /// <summary>
        /// Deserialization target for the content of a non-200 reply to the custom upload's session
        /// request.
        /// </summary>
        public class YouTubeV3_ErrorResponse
        {
            public YouTubeV3_ErrorMain error = new YouTubeV3_ErrorMain();
        }

        /// <summary>
        /// Hand-built IUploadProgress so the custom upload can report through the same
        /// Action&lt;IUploadProgress&gt; the SDK route uses. The custom route fills only Status and
        /// BytesSent, and BytesSent counts all bytes of the file sent so far, not just the current
        /// chunk.
        /// </summary>
        public class YouTubeV3_UploadProgress : IUploadProgress
        {
            private long m_bytesSent;
            private Exception m_exception;
            private UploadStatus m_status;

            public long BytesSent
            {
                get { return m_bytesSent; }
                set { m_bytesSent = value; }
            }

            public Exception Exception
            {
                get { return m_exception; }
                set { m_exception = value; }
            }

            public UploadStatus Status
            {
                get { return m_status; }
                set { m_status = value; }
            }
        }
        public static int LIVE_TRANSITION_DURATION_MS = 70000;
        /// <summary>
        /// Scheduled end the API reports when no end is set. GetUpcomingLiveEvents parses it and
        /// treats an end equal to it, or DateTime.MinValue, as "no end" for upcoming broadcasts.
        /// </summary>
        public static string GOOGLE_NO_ENDTIME_SET_TIME="1970-01-01T00:00:00.000Z";
        /// <summary>
        /// Placeholder inside LiveControlRoomUrl that OpenLiveStreamDashboardUrl replaces with the
        /// tracked broadcast id.
        /// </summary>
        public static string YOUTUBE_LIVE_CONTROL_ROOM_TOKEN = "LIVEEVENTID";
        /// <summary>
        /// Placeholder inside RevokeTokenUrl that LogoutUser replaces once with the access token
        /// and once with the refresh token, sending one request for each.
        /// </summary>
        public static string YOUTUBE_REVOKE_TOKEN_TOKEN = "ACCESSTOKEN";
        /// <summary>
        /// Key used inside each account's token store when no user name is given to
        /// CreateCredentials, and the account name GetYouTubeService falls back to when none is
        /// set.
        /// </summary>
        public static string YOUTUBE_DEFAULT_STORE = "_safeWebMode";

        public string AuthCodeRegEx
        {
            get
            {
                return m_AuthCodeRegEx;
            }
            set
            {
                m_AuthCodeRegEx = value;
            }
        }

        /// <summary>
        /// Copied into each newly created broadcast's monitor stream setting. The go-live sequence
        /// passes through Testing only when the broadcast itself reports its monitor stream
        /// enabled.
        /// </summary>
        public bool UseMonitorStream
        {
            get
            {
                return m_UseMonitorStream;
            }
            set
            {
                m_UseMonitorStream = value;
            }
        }

        /// <summary>
        /// Template for LogoutUser. When it is empty, logout sends no revoke request and only calls
        /// the logout delegate.
        /// </summary>
        public string RevokeTokenUrl
        {
            get
            {
                return m_RevokeTokenUrl;
            }
            set
            {
                m_RevokeTokenUrl = value;
            }
        }

        /// <summary>
        /// Template for OpenLiveStreamDashboardUrl. It must contain YOUTUBE_LIVE_CONTROL_ROOM_TOKEN
        /// for the broadcast id to be filled in.
        /// </summary>
        public string LiveControlRoomUrl
        {
            get
            {
                return m_LiveControlRommUrl;
            }
            set
            {
                m_LiveControlRommUrl = value;
            }
        }

        /// <summary>
        /// Root folder of the token stores. Tokens for an account live under base + "/Google/" +
        /// accountId, a path that CreateCredentials and ClearCredentials build the same way, so
        /// both must change together.
        /// </summary>
        public string CredentialBasePath
        {
            get
            {
                return m_JsonBasePath;
            }
            set
            {
                m_JsonBasePath = value;
            }
        }

        public override Size LoginFormSize => new Size(700, 800);

        public override bool CanOpenChannelUrl => true;

        public override bool CanOpenLiveStreamUrl => true;

        /// <summary>
        /// Empty until a broadcast id is tracked. Otherwise it is FIXED_YOUTUBE_LIVE_STREAM_URL
        /// followed directly by the id, with no separator added.
        /// </summary>
        public string LiveStreamUrl
        {
            get
            {
                string liveStreamUrl = "";
                if (!string.IsNullOrEmpty(m_liveStreamId))
                {
                    liveStreamUrl = FIXED_YOUTUBE_LIVE_STREAM_URL + m_liveStreamId;
                }
                return liveStreamUrl;
            }
        }

        public string LiveStreamId
        {
            get
            {
                return m_liveStreamId;
            }
        }

        /// <summary>
        /// Stays -1 until a go-live sequence ends OK after really transitioning. A broadcast that
        /// is already live, a failure or a cancel leaves the previous value.
        /// </summary>
        public int LastTransitionDurationMs
        {
            get
            {
                return m_lastTransitionDurationMs;
            }
        }

        public override bool SuppressCookiePersist
        {
            get
            {
                return false;
            }
        }

        public override bool EndBrowserSession
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// StartStreaming resets this to false on each run. It is copied from
        /// m_isDefaultLiveBroadcast only when an existing broadcast is reused.
        /// </summary>
        public bool WasDefaultLiveBroadcast
        {
            get
            {
                return m_WasDefaultLiveBroadcast;
            }
            private set
            {
                m_WasDefaultLiveBroadcast = value;
            }
        }

        /// <summary>
        /// Token pair for two uses: StartStreaming builds the combined token it hands back from it,
        /// and the custom upload sends its access token as the bearer. When it is null, that
        /// combined token is empty and the custom upload stops with "No access token available".
        /// </summary>
        private DotNetOpenAuth.OAuth2.IAuthorizationState m_professionalCreds;
        /// <summary>
        /// When true, StopStreaming reports OK without ending or deleting anything and the
        /// transition worker skips all waiting. Creating a new broadcast and every StopStreaming
        /// run set it back to false.
        /// </summary>
        private bool m_isDefaultLiveBroadcast;
        /// <summary>
        /// Credential of the current account. CreateYoutubeServiceAsync reuses it only while the
        /// requested account equals m_accountName, and GetChannel drops it when the account
        /// changes.
        /// </summary>
        private UserCredential m_credential;
        /// <summary>
        /// Current account id, which also names the token store folder. GetYouTubeService takes the
        /// caller's id only while this is still empty.
        /// </summary>
        private string m_accountName;
        private ClientSecrets m_clientSecret = new ClientSecrets();
        private string m_AuthCodeRegEx;
        private bool m_UseMonitorStream;
        private string m_RevokeTokenUrl;
        private string m_LiveControlRommUrl;
        private string m_JsonBasePath;
        /// <summary>
        /// Id of the tracked live broadcast; m_liveStreamName holds the id of the bound ingest
        /// stream. An empty value means nothing is tracked, and StartStreaming stops first if
        /// either one is set.
        /// </summary>
        private string m_liveStreamId = "";
        private string m_liveStreamName = "";
        private string m_liveStreamEmbedHtml = "";
        /// <summary>
        /// A single worker shared by every go-live request and hooked to
        /// TransitionToLiveWorkerHandler in the constructor. SetStreamingLive must not run again
        /// before the previous sequence ends, because BackgroundWorker.RunWorkerAsync throws while
        /// the worker is busy.
        /// </summary>
        private BackgroundWorker m_transitionWorker = new BackgroundWorker();
        private int m_lastTransitionDurationMs = -1;
        private bool m_WasDefaultLiveBroadcast;

        /// <summary>
        /// Stores the application's OAuth client id and secret for every later authorization, then
        /// wires the transition worker. Cancellation support has to be on because StopStreaming and
        /// the finalizer call CancelAsync on this worker.
        /// </summary>
        public YouTubeStreamingManager(string clientId, string clientSecret) : base(clientId, clientSecret)
        {
            try
            {
                Log.Instance.TraceLine(TraceLevel.Info, "YouTubeManager: YouTube using V3 API.");
                m_clientSecret.ClientId = clientId;
                m_clientSecret.ClientSecret = clientSecret;

            }
            catch (Exception internalEx)
            {
                Log.Instance.TraceLine(TraceLevel.Error, internalEx.Message);
            }

            m_transitionWorker.WorkerSupportsCancellation = true;
            m_transitionWorker.DoWork += new DoWorkEventHandler(TransitionToLiveWorkerHandler);
        }

        /// <summary>
        /// Cancels a running transition and disposes the shared worker. CancelAsync only sets
        /// CancellationPending, which the handler checks between its one-second polls, so the
        /// handler may still be running when this returns.
        /// </summary>
        ~YouTubeStreamingManager()
        {
            if (m_transitionWorker != null)
            {
                m_transitionWorker.CancelAsync();
                m_transitionWorker.DoWork -= new DoWorkEventHandler(TransitionToLiveWorkerHandler);
                m_transitionWorker.Dispose();
                m_transitionWorker = null;
            }
        }

        /// <summary>
        /// Authorizes accountId, makes it the current account and caches its credential. It then
        /// reads the account's profile; GetUserInfo authorizes again for that read. With
        /// useCallback it also raises AccessTokenCompleted. Returns the profile name, or an empty
        /// string when authorization or the profile read fails. If the profile name is empty, the
        /// display name falls back to the e-mail.
        /// </summary>
        public async Task<string> ChangeCredentials(string accountId,bool useCallback)
        {
            string uniqueName = "";
            UserCredential credential = await CreateCredentials("", accountId);
            if (credential != null)
            {
                m_accountName = accountId;
                m_credential = credential;
                Userinfoplus userInfo = await GetUserInfo(accountId);
                if (userInfo != null)
                {
                    if (useCallback)
                    {
                        // The account id fills all three token slots, so later DecryptKey calls on
                        // this token give back the account id that GetYouTubeService and
                        // GetChannel expect.
                        var token = new Common.AccessToken(accountId, accountId, accountId, userInfo.Name, STREAMING_ENCRYPTION_KEY);
                        token.name = userInfo.Email;
                        if (!String.IsNullOrEmpty(userInfo.Name))
                            token.displayName = userInfo.Name;
                        else
                            token.displayName = userInfo.Email;
                        if (AccessTokenCompleted != null)
                            AccessTokenCompleted(token);
                    }
                    uniqueName = userInfo.Name;
                }
            }
            return uniqueName;
        }

        /// <summary>
        /// Clears every token stored for accountId, under the same folder CreateCredentials uses,
        /// so the next authorization of that account starts over. The cached m_credential and
        /// m_accountName are left as they are.
        /// </summary>
        public async Task ClearCredentials(string accountId)
        {
            var dataStore = new FileDataStore(CredentialBasePath+@"/Google/"+accountId, false);
            if (dataStore != null)
            {
                await dataStore.ClearAsync();
            }
        }

        /// <summary>
        /// Reports access as granted at once, with no network call and no look at combinedToken.
        /// </summary>
        public override void ValidateAccessToken(string combinedToken, BoolDelegate accessGrantedDelegate)
        {
            if (accessGrantedDelegate != null)
                accessGrantedDelegate(true);

        }

        /// <summary>
        /// Does nothing; authorization in this class runs through CreateCredentials, not through
        /// browser navigation events.
        /// </summary>
        public override void HandleWebbrowserNavigated(Uri uri, WebBrowser webBrowser, string logoutUrl, VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate)
        {
        }

        /// <summary>
        /// Does nothing; tokens come from the authorization broker in CreateCredentials.
        /// </summary>
        public override void RequestAccessToken(string websiteTitle, VoidDelegate closeBrowserDelegate)
        {
        }

        /// <summary>
        /// On a worker thread, takes the cached credential or authorizes combinedToken as an
        /// account id, reads the profile and raises AccessTokenCompleted. A failing profile request
        /// is swallowed, and in that case no event is raised and nothing else reports it.
        /// </summary>
        protected override void RetrieveUserInfo(string combinedToken)
        {
            BackgroundWorker UserInfoUpdate = new System.ComponentModel.BackgroundWorker();
            string token = combinedToken;
            UserInfoUpdate.DoWork += (sender, e) =>
            {
                UserCredential credential = m_credential;
                if (credential == null)
                {
                    // Blocking with Wait is done on the worker thread, so the UI thread is not
                    // held while authorization runs.
                    Task<UserCredential> credentialTask = CreateCredentials("", token);
                    credentialTask.Wait();
                    credential = credentialTask.Result;
                }

                // Create the service.
                var service = new Oauth2Service(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential
                });
                var userRequest = service.Userinfo.V2.Me.Get();
                if (userRequest != null)
                {
                    Userinfoplus userInfo = null;
                    try
                    {
                        userInfo = userRequest.Execute();
                    }
                    catch { }
                    if (userInfo != null)
                    {
                        var accessToken = new Common.AccessToken(token, token, token, userInfo.Name, STREAMING_ENCRYPTION_KEY);
                        accessToken.name = userInfo.Email;
                        if(!String.IsNullOrEmpty(userInfo.Name))
                            accessToken.displayName = userInfo.Name;
                        else
                           accessToken.displayName = userInfo.Email;
                        if (AccessTokenCompleted != null)
                            AccessTokenCompleted(accessToken);
                    }
                }
            };
            UserInfoUpdate.RunWorkerAsync();


        }

        /// <summary>
        /// Authorizes accountId again, without touching the cached credential, and calls the OAuth2
        /// userinfo endpoint. Returns null on any failure. An API error logs domain, code, reason
        /// and message of its first entry.
        /// </summary>
        public async Task<Userinfoplus> GetUserInfo(string accountId)
        {
            Userinfoplus userInfo = null;
            UserCredential credential = await CreateCredentials("",accountId);
            if (credential != null)
            {
                // Create the service.
                var service = new Oauth2Service(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential
                });
                var userRequest = service.Userinfo.V2.Me.Get();
                if (userRequest != null)
                {
                    try
                    {
                        userInfo = userRequest.Execute();
                    }
                    catch (GoogleApiException eAPI)
                    {
                        if (eAPI.Error != null)
                        {
                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);
                        }
                    }
                    catch { }         
                }              
            }
            return userInfo;
        }

        /// <summary>
        /// On a worker thread, splits the combined token and sends a revoke request for the access
        /// token and then for the refresh token, each with a 2.5 s timeout and each ignoring
        /// errors. logoutDelegate is called in every case, even when the token is empty, cannot be
        /// parsed, or no revoke URL is set.
        /// </summary>
        public override void LogoutUser(string combinedToken, VoidDelegate logoutDelegate)
        {
            BackgroundWorker logoutWorker = new System.ComponentModel.BackgroundWorker();
            logoutWorker.DoWork += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(combinedToken))
                {
                    string accessToken = "";
                    string refreshToken = "";

                    if (ParseCombinedToken(combinedToken, out accessToken, out refreshToken))
                    {
                        string sLogoutURL = RevokeTokenUrl;

                        if (!string.IsNullOrEmpty(sLogoutURL))
                        {

                            WebClientTimeOut wc = new WebClientTimeOut();
                            wc.TimeOut = 2500;
                            // Replace swaps every occurrence of the placeholder, so the template
                            // only needs it once.
                            string sURLSendToHTTP = sLogoutURL.Replace(YOUTUBE_REVOKE_TOKEN_TOKEN, accessToken);
                            try
                            {
                                wc.DownloadString(sURLSendToHTTP);
                            }
                            catch { }

                            string sURLSendToHTTP2 = sLogoutURL.Replace(YOUTUBE_REVOKE_TOKEN_TOKEN, refreshToken);
                            try
                            {
                                wc.DownloadString(sURLSendToHTTP2);
                            }
                            catch { }
                            if (wc != null)
                            {
                                wc.Dispose();
                                wc = null;
                            }
                        }
                    }
                }
                if (logoutDelegate != null)
                    logoutDelegate();
            };
            logoutWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Returns without calling back when tags or settings are null. If a broadcast or stream is
        /// still tracked, it stops that one first and starts again from the stop callback.
        /// Otherwise a worker gets a service, reuses existingStreamId with its bound stream or
        /// creates a broadcast, then creates and binds a stream when needed. It reads the ingestion
        /// address, pushes the metadata, and calls back. On any failure it cleans up through
        /// StopStreaming before calling back.
        /// </summary>
        public override void StartStreaming(string combinedToken, string existingStreamId, StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback)
        {
            if (tags == null)
                return;
            if (settings == null)
                return;

            if (!String.IsNullOrEmpty(m_liveStreamId) || !String.IsNullOrEmpty(m_liveStreamName))
            {
                // This retry ends because StopStreaming clears both ids before calling back.
                // removeVideo is false, so the previous broadcast is ended but not deleted.
                StopStreaming(combinedToken,false, (httpStatus) =>  StartStreaming(combinedToken, existingStreamId, tags, settings, callback ));
                return;
            }



            WasDefaultLiveBroadcast = false;

            BackgroundWorker startStreamWorker = new System.ComponentModel.BackgroundWorker();
            startStreamWorker.DoWork += (sender, e) =>
            {
                Log.Instance.TraceInit();
                
                System.Net.HttpStatusCode httpStatus = System.Net.HttpStatusCode.BadRequest;
                string errorMessage = "Undefined Error";

                string ingestionAddress = "";
                string backupIngestionAddress = "";
                string streamName = "";
                // The token handed back to the caller, and used for the metadata update, comes
                // from m_professionalCreds, not from combinedToken. It is empty when those creds
                // are null.
                string resultCombinedToken = (m_professionalCreds!=null)?CombineToken(m_professionalCreds.AccessToken, m_professionalCreds.RefreshToken):"";

                // combinedToken serves as an account id here. GetYouTubeService uses it only when
                // no account is current yet, and returns null when neither is set, which skips
                // straight to the failure path.
                Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);

                if (youTubeService != null)
                {
                    errorMessage = "";
                    Log.Instance.TraceLine(TraceLevel.Info, "Start: youtubeService " + (youTubeService!=null));

                    Google.Apis.YouTube.v3.Data.LiveBroadcast liveBroadcast = null;
                    Google.Apis.YouTube.v3.Data.LiveStream liveStream = null;
                    Google.Apis.YouTube.v3.Data.LiveBroadcast boundBroadcast = null;


                    // Stays true for a new broadcast so that the title, description and privacy
                    // are pushed. A reused broadcast skips that update unless it is a default
                    // broadcast.
                    bool needsUpdate = true;
                    if (!String.IsNullOrEmpty(existingStreamId))
                    {
                        liveBroadcast = GetLiveBroadcast(combinedToken, existingStreamId);
                        // OK only when the broadcast was found. When it is not found, the code
                        // below creates a new broadcast and the insert sets the status afresh.
                        httpStatus = liveBroadcast != null ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.BadRequest;
                        if (liveBroadcast != null)
                        {
                            m_liveStreamId = liveBroadcast.Id;
                            if (liveBroadcast.ContentDetails != null && liveBroadcast.ContentDetails.MonitorStream != null)
                            {
                                m_liveStreamEmbedHtml = liveBroadcast.ContentDetails.MonitorStream.EmbedHtml;
                            }

                            if (!m_isDefaultLiveBroadcast)
                                needsUpdate = false;

                            WasDefaultLiveBroadcast = m_isDefaultLiveBroadcast;


                            // A reused broadcast keeps its bound stream. When that stream is
                            // found, stream creation and binding below are skipped; when it is
                            // not, a new stream is created and bound.
                            if (liveBroadcast.ContentDetails != null && !String.IsNullOrEmpty(liveBroadcast.ContentDetails.BoundStreamId))
                            {
                                liveStream = GetLiveStream(combinedToken, liveBroadcast.ContentDetails.BoundStreamId);
                                if (liveStream != null)
                                {
                                    m_liveStreamName = liveStream.Id;
                                }
                            }
                        }
                    }

                    if (liveBroadcast == null)
                    {
                        Google.Apis.YouTube.v3.Data.LiveBroadcast liveBroadcastNew = new Google.Apis.YouTube.v3.Data.LiveBroadcast();

                        // Limits the insert response to these parts. ContentDetails must be in it,
                        // because the monitor stream embed html is read from it right after the
                        // insert.
                        string fields = "Id,ContentDetails,Snippet,Status";

                        // Create the snippet for the broadcast.
                        bool changed = false;
                        liveBroadcastNew.Snippet = new Google.Apis.YouTube.v3.Data.LiveBroadcastSnippet();
                        liveBroadcastNew.Snippet = AddLiveBroadcastSnippetTags(liveBroadcastNew.Snippet, tags, out changed);

                        // Both scheduled start and end are set one minute ahead. If
                        // GetCurrentTimeUtc returns T, both become T + 60 s.
                        TimeSpan timeSpan = new TimeSpan(0, 1, 0);  //1 Minute
                        System.DateTime dateTimeStart = this.GetCurrentTimeUtc() + timeSpan;
                        
                        liveBroadcastNew.Snippet.ScheduledStartTime = dateTimeStart;
                        liveBroadcastNew.Snippet.ScheduledEndTime = liveBroadcastNew.Snippet.ScheduledStartTime;

                        liveBroadcastNew.Status = new Google.Apis.YouTube.v3.Data.LiveBroadcastStatus();
                        liveBroadcastNew.Status.PrivacyStatus = GetPrivacyString(tags.Privacy);

                        //YouTube Control Room
                        liveBroadcastNew.ContentDetails = new LiveBroadcastContentDetails();
                        // Turns on DVR and recording from the start for the new broadcast.
                        liveBroadcastNew.ContentDetails.EnableDvr = true;
                        liveBroadcastNew.ContentDetails.RecordFromStart = true;

                        liveBroadcastNew.ContentDetails.MonitorStream = new MonitorStreamInfo();
                        // The monitor stream switch comes from UseMonitorStream and the broadcast
                        // delay from settings.DelayStreamMs.
                        liveBroadcastNew.ContentDetails.MonitorStream.EnableMonitorStream = this.UseMonitorStream;
                        liveBroadcastNew.ContentDetails.MonitorStream.BroadcastStreamDelayMs = settings.DelayStreamMs;

                        // Create the insert request
                        Google.Apis.YouTube.v3.LiveBroadcastsResource.InsertRequest liveBroadcastInsertRequest = youTubeService.LiveBroadcasts.Insert(liveBroadcastNew, fields);
                        // If the first insert throws, the catch below rebuilds the request once
                        // with a start time taken from DateTime.UtcNow plus one minute. Only that
                        // second attempt's failure sets the status code and error message.
                        if (liveBroadcastInsertRequest != null)
                        {
                            // Execute the request, and return the result.
                            try
                            {
                                liveBroadcast = liveBroadcastInsertRequest.Execute();
                                httpStatus = liveBroadcast != null ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.BadRequest;
                            }
                            catch //Start Date to close, try again with later UTC Date
                            {
                                try
                                {
                                    dateTimeStart = System.DateTime.UtcNow + timeSpan;
                                    liveBroadcastNew.Snippet.ScheduledStartTime = dateTimeStart;
                                    liveBroadcastNew.Snippet.ScheduledEndTime = liveBroadcastNew.Snippet.ScheduledStartTime;

                                    liveBroadcastInsertRequest = youTubeService.LiveBroadcasts.Insert(liveBroadcastNew, fields);
                                    liveBroadcast = liveBroadcastInsertRequest.Execute();
                                    httpStatus = liveBroadcast != null ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.BadRequest;
                                }
                                catch (GoogleApiException eAPI)
                                {
                                    if (eAPI.Error != null)
                                    {
                                        // Enum.IsDefined guards the cast. An API code with no
                                        // matching HttpStatusCode member leaves the status at its
                                        // previous value, here BadRequest.
                                        if (Enum.IsDefined(typeof(HttpStatusCode), eAPI.Error.Code))
                                        {
                                            httpStatus = (HttpStatusCode)eAPI.Error.Code;

                                        }
                                        if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                                        {
                                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);
                                            errorMessage = eAPI.Error.Errors[0].Message;
                                        }
                                    }
                                    else
                                    {
                                        // When the exception carries no parsed error body, its
                                        // transport status code is used instead.
                                        httpStatus = eAPI.HttpStatusCode;
                                    }
                                }
                                catch { }
                            }

                            // The new broadcast becomes the tracked one. Because
                            // m_isDefaultLiveBroadcast is cleared, StopStreaming will end the
                            // broadcast and may delete it.
                            if (liveBroadcast != null)
                            {
                                m_liveStreamId = liveBroadcast.Id;
                                m_liveStreamEmbedHtml = liveBroadcast.ContentDetails.MonitorStream.EmbedHtml;
                                m_isDefaultLiveBroadcast = false;
                            }
                        }
                        Log.Instance.TraceLine(TraceLevel.Info, "Create LiveBroadcast: " + httpStatus.ToString());
                    }

                    // Runs only when no stream came from a reused broadcast.
                    if (liveStream == null)
                    {
                        // Reached only if the broadcast step succeeded. Otherwise stream creation
                        // and binding are skipped and the failure path at the end stops and
                        // reports.
                        if (System.Net.HttpStatusCode.OK == httpStatus)
                        {
                            Google.Apis.YouTube.v3.Data.LiveStream liveStreamToInsert = new Google.Apis.YouTube.v3.Data.LiveStream();

                            string fields = "Id,Snippet,Cdn,Status";

                            liveStreamToInsert.Snippet = new Google.Apis.YouTube.v3.Data.LiveStreamSnippet();
                            liveStreamToInsert.Snippet.Title = YOUTUBE_API_STREAM_TITLE;

                            liveStreamToInsert.Cdn = new Google.Apis.YouTube.v3.Data.CdnSettings();
                            // A settings.Type other than HTTP or RTMP leaves IngestionType unset
                            // in the request.
                            switch (settings.Type)
                            {
                                case StreamingType.HTTP:
                                    liveStreamToInsert.Cdn.IngestionType = YOUTUBE_API_INGESTION_TYPE_HTTP;
                                    break;
                                case StreamingType.RTMP:
                                    liveStreamToInsert.Cdn.IngestionType = YOUTUBE_API_INGESTION_TYPE_RTPM;
                                    break;
                            }
                            switch (settings.Format)
                            {
                                case StreamingFormat.Fmt_240p:
                                    liveStreamToInsert.Cdn.Format = YouTubeApiFormat.YOUTUBE_API_FMT_240P;
                                    liveStreamToInsert.Cdn.Resolution = YouTubeApiResolution.YOUTUBE_API_RES_240P;
                                    break;
                                case StreamingFormat.Fmt_360p:
                                    liveStreamToInsert.Cdn.Format = YouTubeApiFormat.YOUTUBE_API_FMT_360P;
                                    liveStreamToInsert.Cdn.Resolution = YouTubeApiResolution.YOUTUBE_API_RES_360P;
                                    break;
                                case StreamingFormat.Fmt_480p:
                                    liveStreamToInsert.Cdn.Format = YouTubeApiFormat.YOUTUBE_API_FMT_480P;
                                    liveStreamToInsert.Cdn.Resolution = YouTubeApiResolution.YOUTUBE_API_RES_480P;
                                    break;
                                case StreamingFormat.Fmt_720p:
                                    // A frame rate above 30 picks the 60 fps format. For example,
                                    // 720p at 60 gives FMT_720P_60 and 720p at 30 gives FMT_720P.
                                    // Formats outside these five cases leave Format and Resolution
                                    // unset.
                                    if (settings.frameRate > 30)
                                    {
                                        liveStreamToInsert.Cdn.Format = YouTubeApiFormat.YOUTUBE_API_FMT_720P_60;
                                    }
                                    else
                                    {
                                        liveStreamToInsert.Cdn.Format = YouTubeApiFormat.YOUTUBE_API_FMT_720P;
                                    }
                                    liveStreamToInsert.Cdn.Resolution = YouTubeApiResolution.YOUTUBE_API_RES_720P;
                                    break;
                                case StreamingFormat.Fmt_1080p:
                                    if (settings.frameRate > 30)
                                    {
                                        liveStreamToInsert.Cdn.Format = YouTubeApiFormat.YOUTUBE_API_FMT_1080P_60;
                                    }
                                    else
                                    {
                                        liveStreamToInsert.Cdn.Format = YouTubeApiFormat.YOUTUBE_API_FMT_1080P;
                                    }
                                    liveStreamToInsert.Cdn.Resolution = YouTubeApiResolution.YOUTUBE_API_RES_1080P;
                                    break;
                            }
                            // The frame rate field uses a cut-off of 50, not 30. For example, 720p
                            // at 40 fps gets FMT_720P_60 as its format and YOUTUBE_API_FR_30FPS as
                            // its frame rate.
                            liveStreamToInsert.Cdn.FrameRate = settings.frameRate<50?YouTubeApiFrameRate.YOUTUBE_API_FR_30FPS:YouTubeApiFrameRate.YOUTUBE_API_FR_60FPS;

                            Google.Apis.YouTube.v3.LiveStreamsResource.InsertRequest liveStreamInsertRequest = new Google.Apis.YouTube.v3.LiveStreamsResource.InsertRequest(youTubeService, liveStreamToInsert,fields);
                            if (liveStreamInsertRequest != null)
                            {
                                // Execute the request -> Create Event
                                try
                                {
                                    liveStream = liveStreamInsertRequest.Execute();
                                    if (liveStream != null)
                                    {
                                        // The stream id is tracked as soon as the stream exists,
                                        // so StopStreaming can delete it even if the bind below
                                        // fails.
                                        m_liveStreamName = liveStream.Id;
                                    }
                                    httpStatus = liveStream != null ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.BadRequest;
                                }
                                catch (GoogleApiException eAPI)
                                {
                                    if (eAPI.Error != null)
                                    {

                                        if (Enum.IsDefined(typeof(HttpStatusCode), eAPI.Error.Code))
                                        {
                                            httpStatus = (HttpStatusCode)eAPI.Error.Code;

                                        }
                                        if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                                        {
                                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);
                                            errorMessage = eAPI.Error.Errors[0].Message;
                                        }
                                    }
                                    else
                                    {
                                        httpStatus = eAPI.HttpStatusCode;
                                    }
                                }
                                catch { }
                            }
                            Log.Instance.TraceLine(TraceLevel.Info, "Create LiveStream: " + httpStatus.ToString());

                        }

                        //Bind Event with Stream
                        if (System.Net.HttpStatusCode.OK == httpStatus)
                        {
                            // Reached with both objects non-null, since OK here means the
                            // broadcast and the stream were both returned. A failed bind keeps its
                            // API status and message for the failure path.
                            httpStatus = BindLiveStream(youTubeService, liveBroadcast.Id, liveStream.Id,ref boundBroadcast, ref errorMessage);
                            Log.Instance.TraceLine(TraceLevel.Info, "Bind LiveStream to LiveBroadcast: " + httpStatus.ToString());
                        }
                    }

                    // The ingestion address, backup address and stream name go back to the caller.
                    // Missing Cdn or IngestionInfo data turns the status to BadRequest, so cleanup
                    // runs.
                    if (System.Net.HttpStatusCode.OK == httpStatus)
                    {
                        if (liveStream.Cdn != null && liveStream.Cdn.IngestionInfo != null)
                        {
                            ingestionAddress = liveStream.Cdn.IngestionInfo.IngestionAddress;
                            backupIngestionAddress = liveStream.Cdn.IngestionInfo.BackupIngestionAddress;
                            streamName = liveStream.Cdn.IngestionInfo.StreamName;                        
                        }
                        else
                        {
                            httpStatus = System.Net.HttpStatusCode.BadRequest;
                            errorMessage = "liveStream.Cdn.IngestionInfo == null";
                        }
                    }

                    // UpdateChannel starts its own worker and returns at once. The callback below
                    // can therefore fire before the title, privacy and tags are written.
                    if ((System.Net.HttpStatusCode.OK == httpStatus) && needsUpdate)
                    {

                        UpdateChannel("", resultCombinedToken, tags);
                    }



                }
                // On failure, the broadcast and stream created so far are stopped first. The
                // callback then carries the original status and message, and ignores stopStatus.
                if (System.Net.HttpStatusCode.OK != httpStatus)
                {
                    StopStreaming(resultCombinedToken, false, (stopStatus) => { if (callback != null) callback(httpStatus, errorMessage, ingestionAddress, backupIngestionAddress, streamName, resultCombinedToken); });
                }
                else
                {
                    Log.Instance.TraceLine(TraceLevel.Info, "Started Stream Creation: " + httpStatus.ToString());
                    if (callback != null)
                        callback(httpStatus, "", ingestionAddress, backupIngestionAddress, streamName, resultCombinedToken);
                }
                // Pairs with TraceInit at the start of this worker body.
                Log.Instance.TraceTerminate();
            };
            startStreamWorker.RunWorkerAsync();
        }

        /// <summary>
        /// If nothing is tracked, it calls back OK at once on the caller's thread. Otherwise a
        /// worker cancels any transition, then ends the broadcast, deletes it only when removeVideo
        /// is set, and deletes the ingest stream. Each step overwrites the status, so the callback
        /// reports the last step tried. The tracked ids are cleared whatever the outcome.
        /// </summary>
        public override void StopStreaming(string combinedToken, bool removeVideo, HttpStatusDelegate callback)
        {
            if (!String.IsNullOrEmpty(m_liveStreamId) || !String.IsNullOrEmpty(m_liveStreamName))
            {
                BackgroundWorker stopStreamWorker = new System.ComponentModel.BackgroundWorker();
                stopStreamWorker.DoWork += (sender, e) =>
                {
                    //Stop if transitioning, before deleting event
                    var worker = m_transitionWorker;
                    // The field is read once into a local, because the finalizer may set it to
                    // null.
                    if (worker != null)
                        worker.CancelAsync();

                    System.Net.HttpStatusCode httpStatus = System.Net.HttpStatusCode.BadRequest;

                    // A default broadcast is neither ended nor deleted, so with no request to make
                    // the result is OK.
                    if(m_isDefaultLiveBroadcast)
                        httpStatus = System.Net.HttpStatusCode.OK;

                    bool bLiveStreamId = removeVideo;

                    Google.Apis.YouTube.v3.Data.LiveBroadcast liveBroadcast = null;

                    Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);

                    if (youTubeService != null)
                    {

                        //Check if Event is live, if so, end broadcast

                        if (!String.IsNullOrEmpty(m_liveStreamId) && !m_isDefaultLiveBroadcast)
                        {
                            // Moves the broadcast to the complete state. The response is limited
                            // to its id, since only its presence is checked.
                            string fields = "id";
                            Google.Apis.YouTube.v3.LiveBroadcastsResource.TransitionRequest liveBroadcastInsertRequest = youTubeService.LiveBroadcasts.Transition(Google.Apis.YouTube.v3.LiveBroadcastsResource.TransitionRequest.BroadcastStatusEnum.Complete, m_liveStreamId, fields);
                            if (liveBroadcastInsertRequest != null)
                            {
                                try
                                {
                                    liveBroadcast = liveBroadcastInsertRequest.Execute();
                                    httpStatus = liveBroadcast != null ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.BadRequest;
                                }
                                catch (GoogleApiException eAPI)
                                {
                                    if (eAPI.Error != null)
                                    {
                                        if (Enum.IsDefined(typeof(HttpStatusCode), eAPI.Error.Code))
                                        {
                                            httpStatus = (HttpStatusCode)eAPI.Error.Code;

                                        }
                                        if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                                        {
                                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);

                                        }
                                    }
                                    else
                                    {
                                        httpStatus = eAPI.HttpStatusCode;
                                    }

                                }
                                catch { }
                            }
                        }

                        // The broadcast is deleted only when removeVideo is set. Otherwise the
                        // ended broadcast is left in place.
                        if (!String.IsNullOrEmpty(m_liveStreamId) && bLiveStreamId && !m_isDefaultLiveBroadcast)
                        {
                            Google.Apis.YouTube.v3.LiveBroadcastsResource.DeleteRequest liveBroadcastInsertRequest = youTubeService.LiveBroadcasts.Delete(m_liveStreamId);
                            if (liveBroadcastInsertRequest != null)
                            {
                                try
                                {
                                    string response = liveBroadcastInsertRequest.Execute();
                                    httpStatus = response != null ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.BadRequest;
                                }
                                catch (GoogleApiException eAPI)
                                {
                                    if (eAPI.Error != null)
                                    {

                                        if (Enum.IsDefined(typeof(HttpStatusCode), eAPI.Error.Code))
                                        {
                                            httpStatus = (HttpStatusCode)eAPI.Error.Code;

                                        }
                                        if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                                        {
                                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);

                                        }
                                    }
                                    else
                                    {
                                        httpStatus = eAPI.HttpStatusCode;
                                    }

                                }
                                catch { }
                            }
                        }

                        // The ingest stream is deleted whenever one is tracked for a broadcast
                        // that is not a default one, whatever removeVideo says.
                        if (!String.IsNullOrEmpty(m_liveStreamName) && !m_isDefaultLiveBroadcast)
                        {
                            Google.Apis.YouTube.v3.LiveStreamsResource.DeleteRequest liveStreamInsertRequest = youTubeService.LiveStreams.Delete(m_liveStreamName);
                            if (liveStreamInsertRequest != null)
                            {
                                try
                                {
                                    string response = liveStreamInsertRequest.Execute();
                                    httpStatus = response != null ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.BadRequest;
                                }
                                catch (GoogleApiException eAPI)
                                {
                                    if (eAPI.Error != null)
                                    {

                                        if (Enum.IsDefined(typeof(HttpStatusCode), eAPI.Error.Code))
                                        {
                                            httpStatus = (HttpStatusCode)eAPI.Error.Code;

                                        }
                                        if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                                        {
                                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);

                                        }
                                    }
                                    else
                                    {
                                        httpStatus = eAPI.HttpStatusCode;
                                    }
                                }
                                catch { }
                            }
                        }
                    }


                    // Cleared even when the calls above failed. This ends StartStreaming's
                    // stop-then-start retry, and a resource whose delete failed stays on the
                    // server without being tracked here.
                    m_liveStreamId = "";
                    m_liveStreamName = "";
                    m_liveStreamEmbedHtml = "";

                    m_isDefaultLiveBroadcast = false;

                    if (callback != null)
                        callback(httpStatus);

                };
                stopStreamWorker.RunWorkerAsync();
            }
            else
            {
                if (callback != null)
                    callback(System.Net.HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Starts the go-live sequence on the shared worker and passes the callback as the worker
        /// argument; the handler reads it back from e.Argument. If the worker was disposed, nothing
        /// runs and the callback is never called.
        /// </summary>
        public override void SetStreamingLive(HttpStatusDelegate callback)
        {
            if (m_transitionWorker != null)
                m_transitionWorker.RunWorkerAsync(callback);
        }

        /// <summary>
        /// Steps the tracked broadcast to live. First it waits for the broadcast to be ready, or
        /// finds it already live, then waits for the ingest stream to be active. If the monitor
        /// stream is on it moves to Testing and waits, then it moves to Live and waits. Polls are
        /// one second apart with no time limit. Each loop ends on the target state, on an
        /// unexpected state, or on cancellation.
        /// </summary>
        private void TransitionToLiveWorkerHandler(object sender, DoWorkEventArgs e)
        {
            Log.Instance.TraceInit();

            Log.Instance.TraceIn("YouTubeManager", "TransitionToLiveWorkerHandler");

            Stopwatch sDurationTimer = new Stopwatch();
            sDurationTimer.Restart();

            System.Net.HttpStatusCode httpStatus = System.Net.HttpStatusCode.OK;

            // Passing null means a current account must already exist from an earlier call. With
            // none, the sequence fails at once with BadRequest.
            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(null);
            if (youTubeService == null)
            {
                httpStatus = System.Net.HttpStatusCode.BadRequest;
            }

            Stopwatch sWaitTimer = new Stopwatch();

            bool bTransitionDone = false;
            // A default broadcast counts as already live. All waits and transitions are skipped,
            // the callback gets OK, and no duration is recorded.
            if (m_isDefaultLiveBroadcast)
                bTransitionDone = true;

            if (!bTransitionDone)
            {
                // Wait for broadcast to turn 'ready'
                if (System.Net.HttpStatusCode.OK == httpStatus && !m_transitionWorker.CancellationPending)
                {
                    // live means the broadcast is already live and nothing more is needed. ready
                    // moves on to the stream wait, and created keeps polling. Any other value,
                    // including null from a failed request, fails the sequence. For example,
                    // created, created, ready exits after about two seconds.
                    sWaitTimer.Reset();
                    sWaitTimer.Start();
                    while (!m_transitionWorker.CancellationPending)
                    {
                        string lifeCycleStatus = GetLifeCycleStatus(youTubeService);

                        if (lifeCycleStatus == CONTENT_LIFECYCLE_STATUS_LIVE)
                        {
                            // Done waiting!
                            bTransitionDone = true;
                            break;
                        }
                        if (lifeCycleStatus == CONTENT_LIFECYCLE_STATUS_READY)
                        {
                            break;
                        }
                        if (lifeCycleStatus != CONTENT_LIFECYCLE_STATUS_CREATED)
                        {
                            //So created stream was never found
                            httpStatus = System.Net.HttpStatusCode.BadRequest;
                            break;
                        }

                        Thread.Sleep(1000);
                    }

                    if (bTransitionDone)
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "Waiting for Ready : Done");
                    }
                    else
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "Waiting for Ready : Done (Taking " + (sWaitTimer.ElapsedMilliseconds / 1000) + " sec)");
                    }
                }
                // Wait for stream to turn 'active'
                if (System.Net.HttpStatusCode.OK == httpStatus && !m_transitionWorker.CancellationPending)
                {
                    // active moves on, and error or inactive fail the sequence. Any other value,
                    // null included, keeps polling until the stream is active or the worker is
                    // cancelled.
                    sWaitTimer.Reset();
                    sWaitTimer.Start();
                    while (!m_transitionWorker.CancellationPending)
                    {
                        string lifeCycleStatus = GetStreamStatus(youTubeService);

                        if (lifeCycleStatus == STREAM_LIFECYCLE_STATUS_ACTIVE)
                        {
                            // Done waiting!
                            break;
                        }

                        if (lifeCycleStatus == STREAM_LIFECYCLE_STATUS_ERROR || lifeCycleStatus == STREAM_LIFECYCLE_STATUS_INACTIVE)
                        {
                            //So created stream was never found
                            httpStatus = System.Net.HttpStatusCode.BadRequest;
                            break;
                        }

                        Thread.Sleep(1000);
                    }
                    Log.Instance.TraceLine(TraceLevel.Info, "Waiting for Active : Done (Taking " + (sWaitTimer.ElapsedMilliseconds / 1000) + " sec)");
                }
            }

            if (!bTransitionDone)
            {
                bool bUsesMonitorStream = false;
                if (System.Net.HttpStatusCode.OK == httpStatus && !m_transitionWorker.CancellationPending)
                {
                    // The broadcast's own monitor stream setting decides this, not
                    // UseMonitorStream, because a reused broadcast may have been created with a
                    // different setting.
                    LiveBroadcast liveBroadcast = GetLiveBroadcast(youTubeService, m_liveStreamId);
                    if (liveBroadcast != null && liveBroadcast.ContentDetails != null && liveBroadcast.ContentDetails.MonitorStream != null)
                    {
                        bool? enabled = liveBroadcast.ContentDetails.MonitorStream.EnableMonitorStream;
                        if (enabled.HasValue)
                        {
                            bUsesMonitorStream = liveBroadcast.ContentDetails.MonitorStream.EnableMonitorStream.Value;
                        }
                    }
                }

                if (bUsesMonitorStream)
                {
                    // 'Testing'
                    if (System.Net.HttpStatusCode.OK == httpStatus && !m_transitionWorker.CancellationPending)
                    {
                        // The Testing transition is needed when the monitor stream is enabled,
                        // before the Live transition below.
                        sWaitTimer.Reset();
                        sWaitTimer.Start();
                        httpStatus = TransitionLiveBroadcast(youTubeService, Google.Apis.YouTube.v3.LiveBroadcastsResource.TransitionRequest.BroadcastStatusEnum.Testing);
                        Log.Instance.TraceLine(TraceLevel.Info, "Transition to Test: Done (Taking " + (sWaitTimer.ElapsedMilliseconds / 1000) + " sec)");
                    }
                    if (System.Net.HttpStatusCode.OK == httpStatus && !m_transitionWorker.CancellationPending)
                    {
                        sWaitTimer.Reset();
                        sWaitTimer.Start();
                        while (!m_transitionWorker.CancellationPending)
                        {
                            string lifeCycleStatus = GetLifeCycleStatus(youTubeService);
                            // testStarting keeps polling and testing ends the wait. Any other
                            // state fails the sequence.
                            if (lifeCycleStatus == CONTENT_LIFECYCLE_STATUS_TESTING)
                            {
                                break;
                            }
                            else
                                if (lifeCycleStatus != CONTENT_LIFECYCLE_STATUS_TESTSTARTING)
                                {
                                    httpStatus = System.Net.HttpStatusCode.BadRequest;
                                    break;
                                }

                            Thread.Sleep(1000); //Give me some air
                        }
                        Log.Instance.TraceLine(TraceLevel.Info, "Waiting for Testing : Done (Taking " + (sWaitTimer.ElapsedMilliseconds / 1000) + " sec)");
                    }
                }

                // 'Live'
                if (System.Net.HttpStatusCode.OK == httpStatus && !m_transitionWorker.CancellationPending)
                {
                    // Asks for the Live transition, from Testing or straight from Ready when no
                    // monitor stream is used.
                    sWaitTimer.Reset();
                    sWaitTimer.Start();
                    httpStatus = TransitionLiveBroadcast(youTubeService, Google.Apis.YouTube.v3.LiveBroadcastsResource.TransitionRequest.BroadcastStatusEnum.Live);
                    Log.Instance.TraceLine(TraceLevel.Info, "Transition to Live: Done (Taking " + (sWaitTimer.ElapsedMilliseconds / 1000) + " sec)");
                }
                if (System.Net.HttpStatusCode.OK == httpStatus && !m_transitionWorker.CancellationPending)
                {
                    sWaitTimer.Reset();
                    sWaitTimer.Start();

                    while (!m_transitionWorker.CancellationPending)
                    {
                        string lifeCycleStatus = GetLifeCycleStatus(youTubeService);
                        // starting keeps polling and live ends the wait. Any other state, null
                        // included, fails the sequence.
                        if (lifeCycleStatus == CONTENT_LIFECYCLE_STATUS_LIVE)
                        {
                            // Broadcast is now LIVE!
                            break;
                        }
                        else
                            if (lifeCycleStatus != CONTENT_LIFECYCLE_STATUS_STARTING)
                        {
                            httpStatus = System.Net.HttpStatusCode.BadRequest;
                            break;
                        }

                        Thread.Sleep(1000);     //Give me some air
                    }
                    Log.Instance.TraceLine(TraceLevel.Info, "Waiting for Live : Done (Taking " + (sWaitTimer.ElapsedMilliseconds / 1000) + " sec)");
                }
            }

            sDurationTimer.Stop();

            // Stored only for an OK sequence that really transitioned. A run taking 45.2 s from
            // start to end stores 45200.
            if (httpStatus == System.Net.HttpStatusCode.OK && !bTransitionDone)
                m_lastTransitionDurationMs = (int)(sDurationTimer.Elapsed.TotalMilliseconds);

            String sMsg = System.Net.HttpStatusCode.OK == httpStatus ? "OK" : "FAIL";

            if (m_transitionWorker.CancellationPending)
            {
                sMsg = "(CANCELED)";
            }
            Log.Instance.TraceLine(System.Net.HttpStatusCode.OK == httpStatus ? TraceLevel.Info : TraceLevel.Error, String.Format("Transition to Live: {0} after {1} sec", sMsg, sDurationTimer.Elapsed.TotalSeconds));
            // When the sequence was cancelled, which StopStreaming does, the callback is not
            // called at all. The caller then hears only from StopStreaming's own callback.
            if (!m_transitionWorker.CancellationPending)
            {
                var httpStatusDelegate = e.Argument as HttpStatusDelegate;
                if (httpStatusDelegate != null)
                {
                    httpStatusDelegate(httpStatus);
                }
            }

            Log.Instance.TraceOut("YouTubeManager", "TransitionToLiveWorkerHandler");

            Log.Instance.TraceTerminate();
        }

        /// <summary>
        /// An empty credentialID falls back to the current account. The account counts as having a
        /// channel only when a channel with a non-empty title comes back, and any failure gives
        /// false.
        /// </summary>
        public override void HasChannel(string credentialID, BoolDelegate callback)
        {
            BackgroundWorker hasChannelWorker = new System.ComponentModel.BackgroundWorker();
            hasChannelWorker.DoWork += (sender, e) =>
            {
                Log.Instance.TraceInit();
                if (string.IsNullOrEmpty(credentialID))
                {
                    credentialID = m_accountName;
                }
                Google.Apis.YouTube.v3.Data.Channel channel = GetChannel(credentialID);
                bool returnValue = true;
                if (channel == null || channel.Snippet == null || string.IsNullOrEmpty(channel.Snippet.Title))
                {
                    returnValue = false;
                }
                if (callback != null)
                    callback(returnValue);
                Log.Instance.TraceTerminate();
            };
            hasChannelWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the blocking channel status check on a worker and hands the result to callback.
        /// </summary>
        public void AreLongUploadsAllowed(string combinedToken, BoolDelegate callback)
        {
            BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                Log.Instance.TraceInit();
                bool returnValue = AreLongUploadsAllowed(combinedToken);
                if (callback != null)
                    callback(returnValue);
                Log.Instance.TraceTerminate();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The decrypted token is used as an account id. GetChannel may switch the current account
        /// to it, then the channel page opens through the shell. A missing channel or a failing
        /// Process.Start does nothing.
        /// </summary>
        public override void OpenChannelUrl(Common.AccessToken accessToken)
        {

            if (accessToken == null) { return; }
            BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                Google.Apis.YouTube.v3.Data.Channel channel = GetChannel(accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY));  
                if(channel != null)
                {
                    string channelUrl = FIXED_YOUTUBE_CHANNEL_URL + channel.Id;
                    try
                    {
                        Process.Start(channelUrl);
                    }
                    catch { }
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The token only gates the call. The URL comes from the tracked broadcast id, and with
        /// none tracked nothing opens.
        /// </summary>
        public override void OpenLiveStreamUrl(Common.AccessToken accessToken)
        {
            if (accessToken == null) { return; }
            BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                string url = this.LiveStreamUrl;
                if (!string.IsNullOrEmpty(url))
                {
                    try
                    {
                        Process.Start(url);
                    }
                    catch { }
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Opens only when both the template and a tracked broadcast id are present. The
        /// placeholder is replaced with that id.
        /// </summary>
        public override void OpenLiveStreamDashboardUrl(Common.AccessToken accessToken)
        {
            if (accessToken == null) { return; }
            BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                string url = this.LiveControlRoomUrl;
                if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(m_liveStreamId))
                {
                    url = url.Replace(YOUTUBE_LIVE_CONTROL_ROOM_TOKEN, m_liveStreamId);
                }
                else
                {
                    url = null;
                }

                if (!string.IsNullOrEmpty(url))
                {
                    try
                    {
                        Process.Start(url);
                    }
                    catch { }
                }
            };
            worker.RunWorkerAsync();
        }

        public override void UpdateChannel(string userName, string combinedToken, StreamingTags tags)
        {
            //Update Title, Description
            if (String.IsNullOrEmpty(this.m_liveStreamId))
            {
                // Without a tracked broadcast there is nothing to update, and no worker is
                // started.
                return;
            }

            BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                Google.Apis.YouTube.v3.Data.LiveBroadcast liveBroadcast = GetLiveBroadcast(combinedToken,m_liveStreamId);
                if (liveBroadcast != null)
                {
                    //Multiple Updates can at the same time cause Error
                    //GoogleAPI Error: liveBroadcastDetailsInconsistent - liveBroadcastDetailsInconsistent
                    liveBroadcast.ContentDetails = null;       

                    // Title and description come from tags, cut to the API's lengths by
                    // AddLiveBroadcastSnippetTags.
                    bool changed = false;
                    liveBroadcast.Snippet = AddLiveBroadcastSnippetTags(liveBroadcast.Snippet, tags, out changed);
                    if (liveBroadcast.Status == null)
                    {
                        liveBroadcast.Status = new Google.Apis.YouTube.v3.Data.LiveBroadcastStatus();
                    }
                    // An unmapped privacy value gives null and keeps the broadcast's current
                    // setting, so only a real change counts. For example, Public on a broadcast
                    // that is currently private triggers an update.
                    string privacy = GetPrivacyString(tags.Privacy);
                    if(String.IsNullOrEmpty(privacy))
                        privacy = liveBroadcast.Status.PrivacyStatus;

                    // changed is true whenever tags carries a title or description, even one equal
                    // to the current value, because AddLiveBroadcastSnippetTags does not compare
                    // them.
                    if (changed || privacy!=liveBroadcast.Status.PrivacyStatus)
                    {
                        liveBroadcast.Status.PrivacyStatus = privacy;
                        string fields = "Id,Status,Snippet";
                        SetLiveBroadcast(combinedToken, liveBroadcast, fields);
                    }
                }
                // The broadcast id is used as the video id to reach the tags and category, which
                // live on the video, not on the broadcast.
                Google.Apis.YouTube.v3.Data.Video video = GetVideo(combinedToken, m_liveStreamId, false);
                if (video != null)
                {
                    bool changed = false;
                    video.Snippet = AddVideoSnippetTags(video.Snippet, tags, out changed);
                    if (changed)
                    {
                        SetVideo(combinedToken, video);
                    }
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// On a worker, decrypts and splits the token, then calls the videos endpoint directly with
        /// the bearer access token and a 2 s timeout. It reads concurrentViewers for the item whose
        /// id is the tracked broadcast. On any failure, missing data or negative count the callback
        /// is not called at all, so callers must not wait for it.
        /// </summary>
        public override void GetStatistics(Common.AccessToken accessTokenIn, StreamingStatisticsDelegate callback)
        {
            BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {

                //Get write token and also used it
                string resultToken = accessTokenIn!=null? accessTokenIn.DecryptKey(STREAMING_ENCRYPTION_KEY) :"";
                string accesToken = "";
                string refreshToken = "";

                // A token that cannot be split skips everything, and no callback is made.
                if (ParseCombinedToken(resultToken, out accesToken, out refreshToken))
                {
                string url = YOUTUBE_API_GET_STATISTICS_URL;
                // The query keeps its fixed id and then adds the tracked broadcast id, asking for
                // live details and statistics; the count is read from the tracked broadcast's item.
                url += "id=1fDzFBYaFiY";
                url = String.Concat(url, MY_YOUTUBE_VIDEO_ID, m_liveStreamId);
                url += "&part=liveStreamingDetails%2Cstatistics";

                WebClientTimeOut wc = new WebClientTimeOut();
                wc.TimeOut = 2000;
                wc.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accesToken);
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                string jsonResult = null;
                try
                {
                    jsonResult = wc.DownloadString(url);
                }
                catch
                {

                }
                if (String.IsNullOrEmpty(jsonResult))
                {
                    return;
                }
                int numConcurrentViewers = -1;
                try
                {
                    // First throws when no item has the tracked id. The catch turns that into "no
                    // statistics", and the count keeps its -1 sentinel.
                    JToken jT = JObject.Parse(jsonResult)["items"].First(item => (string)item["id"] == m_liveStreamId)["liveStreamingDetails"];
                    if (jT != null)
                        numConcurrentViewers = jT.Value<int>("concurrentViewers");
                }
                catch
                {
                }
                // -1 means the count could not be read. Zero viewers is still reported.
                if (numConcurrentViewers < 0)
                {
                    return;
                }
                StreamingStatistics stats = new StreamingStatistics();
                stats.numViews = numConcurrentViewers;
                


                if (callback != null)
                    callback(stats);
            }
            };
            worker.RunWorkerAsync();
        }

        #region Videos & Channel
        /// <summary>
        /// Gives the same decryption the entry points apply before they use a stored token as a
        /// combined token or an account id.
        /// </summary>
        public string decryptToken(Common.AccessToken token)
        {
            return token.DecryptKey(StreamingManager.STREAMING_ENCRYPTION_KEY);
        }

        /// <summary>
        /// Returns a list of video categories.
        /// </summary>
        /// <returns> A list of video categories. </returns>
        public List<YouTubeVideoCategory> GetCategories(string languageCode, Common.AccessToken token)
        {
            // A null token returns null, not an empty list. Otherwise the machine's current region
            // and the given language select the categories.
            if (token == null)
            {
                return null;
            }
            string resultToken = token.DecryptKey(STREAMING_ENCRYPTION_KEY);
            return GetVideoCategories(resultToken, RegionInfo.CurrentRegion.TwoLetterISORegionName, languageCode);
        }


        /// <summary>
        /// Fetches the categories for regionCode and, when that is not the default region, also for
        /// the default region. The default list is appended only when it is longer. Ids seen before
        /// are skipped, the first copy wins, categories that cannot be assigned are dropped, and
        /// the result is sorted by title. Any failure returns what was collected so far, possibly
        /// an empty list.
        /// </summary>
        public List<YouTubeVideoCategory> GetVideoCategories(string combinedToken, string regionCode, string languageCode)
        {
            var categories = new List<YouTubeVideoCategory>();
         
            Google.Apis.YouTube.v3.YouTubeService service = GetYouTubeService(combinedToken);
      
            if (service != null)
            {
                Google.Apis.YouTube.v3.VideoCategoriesResource.ListRequest request = service.VideoCategories.List(MY_VIDEO_CATEGORY_SNIPPET_INFO);

                if(request!=null)
                {
                    try
                    {
                        request.RegionCode = regionCode;
                        request.Hl = languageCode;
                        VideoCategoriesListJSON clist = JsonConvert.DeserializeObject<VideoCategoriesListJSON>((new StreamReader(request.ExecuteAsStream())).ReadToEnd());
                        if(regionCode != YOUTUBE_DEFAULT_REGION_CODE)
                        {
                            request.RegionCode = YOUTUBE_DEFAULT_REGION_CODE;
                            request.Hl = languageCode;
                            VideoCategoriesListJSON clistDefault = JsonConvert.DeserializeObject<VideoCategoriesListJSON>((new StreamReader(request.ExecuteAsStream())).ReadToEnd());
                            // For example, with 10 regional categories and 15 default ones, all 25
                            // are appended and the id check below then drops the repeats.
                            if(clistDefault.items.Count > clist.items.Count)
                            {
                                clist.items.AddRange(clistDefault.items);
                            }
                        }
                        
                        var listedCategoryIds = new List<string>();
                        if (clist != null && clist.items != null)
                        {
                            foreach (VideoCategoryJSON item in clist.items)
                            {
                                if (!listedCategoryIds.Contains(item.id))
                                {
                                    listedCategoryIds.Add(item.id);
                                    if (item.snippet.assignable)
                                    {
                                        categories.Add(new YouTubeVideoCategory(item.id, item.snippet.title));
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            // string.CompareTo sorts using the current culture's rules.
            if (categories.Count > 0)
            {
                // sort in alphabetical order
                categories.Sort((cat1, cat2) => cat1.title.CompareTo(cat2.title));
            }
            return categories;
        }
        #endregion

        #region Private Methods

        #region Service Methods
        /// <summary>
        /// Every authorization requests these scopes: full and read-only YouTube access, partner
        /// channel audit, and the profile and e-mail scopes that the userinfo calls need.
        /// </summary>
        private static List<string> CreateScopesList()
        {
            List<string> scopes = new List<string>();
            scopes.Add(YouTubeService.Scope.Youtube);
            scopes.Add(YouTubeService.Scope.YoutubeReadonly);
            scopes.Add(YouTubeService.Scope.YoutubepartnerChannelAudit);
            scopes.Add(Oauth2Service.Scope.UserinfoProfile);
            scopes.Add(Oauth2Service.Scope.UserinfoEmail);

            return scopes;
        }

        /// <summary>
        /// The argument is taken as an account id and is used only while no account is current;
        /// after that, m_accountName wins. For example, if the current account is "a", a call with
        /// "b" still returns a service for "a". With neither one set, it returns null. It blocks
        /// until the service is built.
        /// </summary>
        private YouTubeService GetYouTubeService(string inCredentialID)
        {
            if (String.IsNullOrEmpty(m_accountName) && String.IsNullOrEmpty(inCredentialID))
                return null;
            else
                if(String.IsNullOrEmpty(m_accountName))
                    m_accountName = inCredentialID;

            return CreateYoutubeService("", String.IsNullOrEmpty(m_accountName) ? YOUTUBE_DEFAULT_STORE : m_accountName);
        }
        private YouTubeService CreateYoutubeService(string user, string accountName)
        {

            // Blocks the calling thread until authorization finishes; the callers in this class
            // run it on worker threads.
            Task<YouTubeService> serviceResultTask = CreateYoutubeServiceAsync(user, accountName);
            serviceResultTask.Wait();
            return serviceResultTask.Result;
        }

        /// <summary>
        /// Reuses the cached credential while the account matches. Otherwise it authorizes the new
        /// account and caches both the credential and the account id, so later calls skip
        /// authorization.
        /// </summary>
        private async Task<YouTubeService> CreateYoutubeServiceAsync(string user, string accountID)
        {
            UserCredential credential = m_credential;
            if (credential == null || accountID != m_accountName)
            {
                credential = await CreateCredentials(user, accountID);
                m_credential = credential;
                m_accountName = accountID;
            }

            return new YouTubeService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential
            });
        }

        private async Task<UserCredential> CreateCredentials(string user, string accountName)
        {
            // When no valid token is stored for the account, the broker runs the interactive
            // consent flow and waits for it without any cancellation. A new access token is saved
            // back to the per-account file store.
            return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                m_clientSecret,
                CreateScopesList(),                            
                String.IsNullOrEmpty(user)? YOUTUBE_DEFAULT_STORE: user,
                CancellationToken.None,
                new FileDataStore(CredentialBasePath+@"/Google/"+accountName, false),
                null);
        }
        #endregion

        #region YouTube Broadcast/Stream
        /// <summary>
        /// Gets a service for the account, then looks up the broadcast; returns null when either
        /// step fails.
        /// </summary>
        private Google.Apis.YouTube.v3.Data.LiveBroadcast GetLiveBroadcast(string combinedToken, string liveBroadcastId)
        {
            Google.Apis.YouTube.v3.Data.LiveBroadcast liveBroadcast = null;

            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);
            if (youTubeService != null)
            {
                liveBroadcast = GetLiveBroadcast(youTubeService, liveBroadcastId);
            }
            return liveBroadcast;
        }
        /// <summary>
        /// Lists at most one broadcast with the given id. An empty list, a null entry or any
        /// exception gives null.
        /// </summary>
        private Google.Apis.YouTube.v3.Data.LiveBroadcast GetLiveBroadcast(Google.Apis.YouTube.v3.YouTubeService youTubeService, string liveBroadcastId)
        {
            Google.Apis.YouTube.v3.Data.LiveBroadcast liveBroadcast = null;

            if (youTubeService != null)
            {
                Google.Apis.YouTube.v3.LiveBroadcastsResource.ListRequest request = youTubeService.LiveBroadcasts.List(MY_YOUTUBE_SNIPPET_ID);
                if (request != null)
                {
                    try
                    {
                        request.Id = liveBroadcastId;
                        request.MaxResults = 1;
                        var liveBroadcastList = request.Execute().Items as List<Google.Apis.YouTube.v3.Data.LiveBroadcast>;
                        if (liveBroadcastList != null && liveBroadcastList.Count > 0 && liveBroadcastList[0] != null)
                        {
                            liveBroadcast = liveBroadcastList[0];
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return liveBroadcast;

        }

        /// <summary>
        /// Gets a service for the account, then looks up the stream; returns null when either step
        /// fails.
        /// </summary>
        private Google.Apis.YouTube.v3.Data.LiveStream GetLiveStream(string combinedToken, string liveStreamId)
        {
            Google.Apis.YouTube.v3.Data.LiveStream liveStream = null;

            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);
            if (youTubeService != null)
            {
                liveStream = GetLiveStream(youTubeService, liveStreamId);
            }
            return liveStream;
        }
        /// <summary>
        /// Lists at most one stream with the given id. An empty list or any exception gives null.
        /// </summary>
        private Google.Apis.YouTube.v3.Data.LiveStream GetLiveStream(Google.Apis.YouTube.v3.YouTubeService youTubeService, string liveStreamId)
        {
            Google.Apis.YouTube.v3.Data.LiveStream liveStream = null;

            if (youTubeService != null)
            {
                Google.Apis.YouTube.v3.LiveStreamsResource.ListRequest request = youTubeService.LiveStreams.List(MY_YOUTUBE_SNIPPET_ID);
                if (request != null)
                {
                    try
                    {
                        request.Id = liveStreamId;
                        request.MaxResults = 1;
                        var liveStreamList = request.Execute().Items as List<Google.Apis.YouTube.v3.Data.LiveStream>;
                        if (liveStreamList != null)
                        {
                            if (liveStreamList.Count > 0)
                            {
                                liveStream = liveStreamList[0];
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return liveStream;
        }

        /// <summary>
        /// Starts at InternalServerError, so a non-API exception returns that status. An empty
        /// liveStreamId sends the bind with no stream id. errorMessage changes only when the API
        /// error carries entries.
        /// </summary>
        private System.Net.HttpStatusCode BindLiveStream(Google.Apis.YouTube.v3.YouTubeService youTubeService, string liveBroadcastId, string liveStreamId, ref Google.Apis.YouTube.v3.Data.LiveBroadcast boundLiveBroadcast, ref string errorMessage)
        {
            System.Net.HttpStatusCode httpStatus = System.Net.HttpStatusCode.InternalServerError;

            string fields = "id";
            Google.Apis.YouTube.v3.LiveBroadcastsResource.BindRequest request = youTubeService.LiveBroadcasts.Bind(liveBroadcastId, fields);
            if (request != null)
            {
                if(!string.IsNullOrEmpty(liveStreamId))
                    request.StreamId = liveStreamId;

                try
                {
                    boundLiveBroadcast = request.Execute();
                    httpStatus = (boundLiveBroadcast != null) ? HttpStatusCode.OK : HttpStatusCode.BadRequest;
                }
                catch(GoogleApiException eAPI)
                {
                    if (eAPI.Error != null)
                    {

                        if (Enum.IsDefined(typeof(HttpStatusCode), eAPI.Error.Code))
                        {
                            httpStatus = (HttpStatusCode)eAPI.Error.Code;

                        }
                        if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                        {
                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);
                            errorMessage = eAPI.Error.Errors[0].Message;
                        }
                    }
                    else
                    {
                        httpStatus = eAPI.HttpStatusCode;
                    }

                }
                catch { }
            }
           
            return httpStatus;
        }

        #endregion
        #region YouTube LiveBroaccast Control
        /// <summary>
        /// Calls back on a worker, always, with a list that may be empty. From active broadcasts it
        /// keeps those in the live state that started within the last 24 hours, flagged as live.
        /// From upcoming broadcasts it keeps those in created or ready state that have not expired.
        /// A broadcast without a scheduled start is skipped. An exception stops the scan but keeps
        /// what was gathered.
        /// </summary>
        public void GetUpcomingLiveEvents(string combinedToken, LiveEventsDelegate callback)
        {
            BackgroundWorker liveStreamWorker = new System.ComponentModel.BackgroundWorker();
            liveStreamWorker.DoWork += (sender, e) =>
            {
                List<StreamingLiveEvent> streamingLiveEventList = new List<StreamingLiveEvent>();

                Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);
                if (youTubeService != null)
                {
                    try
                    {
                        List<LiveBroadcast> liveBroacastList = GetLiveBroadcasts(youTubeService, Google.Apis.YouTube.v3.LiveBroadcastsResource.ListRequest.BroadcastStatusEnum.Active);
                        if (liveBroacastList != null && liveBroacastList.Count > 0)
                        {
                            foreach (LiveBroadcast liveBroacast in liveBroacastList)
                            {
                                if (liveBroacast.Status.LifeCycleStatus != CONTENT_LIFECYCLE_STATUS_LIVE)
                                {
                                    continue;
                                }
                                DateTime scheduleStart = liveBroacast.Snippet.ScheduledStartTime.HasValue ? liveBroacast.Snippet.ScheduledStartTime.Value : DateTime.MinValue;
                                DateTime scheduleEnd = liveBroacast.Snippet.ScheduledEndTime.HasValue ? liveBroacast.Snippet.ScheduledEndTime.Value : DateTime.MinValue;

                                if (scheduleStart == DateTime.MinValue)
                                    continue;

                                // For example, a live broadcast scheduled 30 hours ago is dropped
                                // and one scheduled 10 hours ago is kept.
                                if (scheduleStart.AddHours(24.0) < DateTime.Now)
                                    continue;

                                streamingLiveEventList.Add(new StreamingLiveEvent(liveBroacast.Id, liveBroacast.Snippet.Title, StreamingDestinationType.NotSet, liveBroacast.Snippet.Description, scheduleStart, scheduleEnd, true, false));
                            }
                        }
                        liveBroacastList = GetLiveBroadcasts(youTubeService, Google.Apis.YouTube.v3.LiveBroadcastsResource.ListRequest.BroadcastStatusEnum.Upcoming);
                        if (liveBroacastList != null && liveBroacastList.Count > 0)
                        {
                            foreach (LiveBroadcast liveBroacast in liveBroacastList)
                            {
                                if (liveBroacast.Status.LifeCycleStatus != CONTENT_LIFECYCLE_STATUS_CREATED &&
                                    liveBroacast.Status.LifeCycleStatus != CONTENT_LIFECYCLE_STATUS_READY)
                                {
                                    continue;
                                }
                                DateTime scheduleStart = liveBroacast.Snippet.ScheduledStartTime.HasValue ? liveBroacast.Snippet.ScheduledStartTime.Value : DateTime.MinValue;
                                DateTime scheduleEnd = liveBroacast.Snippet.ScheduledEndTime.HasValue ? liveBroacast.Snippet.ScheduledEndTime.Value : DateTime.MinValue;
                               
                                if (scheduleStart == DateTime.MinValue)
                                    continue;

                                // An upcoming broadcast whose end has passed is dropped, unless
                                // its end is unset and it started less than 6 hours ago. For
                                // example, with no end and a start 2 hours ago it is kept; with a
                                // start 8 hours ago it is dropped.
                                if (DateTime.Now >= scheduleEnd)
                                {
                                    DateTime googleNoTimeSet = DateTime.MaxValue;
                                    // When parsing fails, TryParse leaves DateTime.MinValue, which
                                    // the next check accepts as "no end" too.
                                    DateTime.TryParse(GOOGLE_NO_ENDTIME_SET_TIME, out googleNoTimeSet);
                                    if ((!scheduleEnd.Equals(googleNoTimeSet) && !scheduleEnd.Equals(DateTime.MinValue)) || scheduleStart.AddHours(6.0) < DateTime.Now)
                                    {
                                        continue;
                                    }
                                }
                                streamingLiveEventList.Add(new StreamingLiveEvent(liveBroacast.Id, liveBroacast.Snippet.Title, StreamingDestinationType.NotSet, liveBroacast.Snippet.Description, scheduleStart, scheduleEnd, false, false));

                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                if (callback != null)
                    callback(streamingLiveEventList);

            };
            liveStreamWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns only the first page, at most 50 broadcasts with the given status. An exception
        /// returns the empty starting list; `as` gives null if Items is not a List, and callers
        /// check for that.
        /// </summary>
        private List<LiveBroadcast> GetLiveBroadcasts(Google.Apis.YouTube.v3.YouTubeService youTubeService, Google.Apis.YouTube.v3.LiveBroadcastsResource.ListRequest.BroadcastStatusEnum broadcastStatus)
        {
            var liveBroadcastList = new List<Google.Apis.YouTube.v3.Data.LiveBroadcast>();
            Google.Apis.YouTube.v3.LiveBroadcastsResource.ListRequest request = youTubeService.LiveBroadcasts.List(MY_YOUTUBE_SNIPPET_ID);
            if (request != null)
            {
                try
                {
                    request.BroadcastStatus = broadcastStatus;
                    request.MaxResults = 50;
                    liveBroadcastList = request.Execute().Items as List<Google.Apis.YouTube.v3.Data.LiveBroadcast>;                  
                }
                catch (Exception)
                {
                }
            }
            return liveBroadcastList;
        }

        /// <summary>
        /// Sends the broadcast with MY_YOUTUBE_SNIPPET_ID as its parts. fields, when given, only
        /// trims the response. Returns true only when an updated broadcast comes back.
        /// </summary>
        private bool SetLiveBroadcast(string combinedToken, Google.Apis.YouTube.v3.Data.LiveBroadcast liveBroadcast, string fields = null)
        {
            bool ret = false;


            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);
            if (youTubeService != null)
            {
                Google.Apis.YouTube.v3.LiveBroadcastsResource.UpdateRequest request = youTubeService.LiveBroadcasts.Update(liveBroadcast, MY_YOUTUBE_SNIPPET_ID);
                if (request != null)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(fields))
                        {
                            request.Fields = fields;
                        }
                        var liveBroadcastUpdate = request.Execute();
                        if (liveBroadcastUpdate != null)
                        {
                            ret = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A new non-empty credentialID becomes the current account and drops the cached
        /// credential, so the service below authorizes that account. Returns the first of the
        /// user's channels, or null.
        /// </summary>
        private Google.Apis.YouTube.v3.Data.Channel GetChannel(string credentialID)
        {
            Google.Apis.YouTube.v3.Data.Channel myChannel = null;

            if (credentialID != m_accountName && !String.IsNullOrEmpty(credentialID))
            {
                //Clean cached info
                m_credential = null;
                m_accountName = credentialID;
            }

            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(credentialID);

            string channel_part = MY_YOUTUBE_SNIPPET_ID;

            Google.Apis.YouTube.v3.ChannelsResource.ListRequest request = null;
            if (youTubeService != null)
            {
                request = youTubeService.Channels.List(channel_part);
            }

            if (request != null)
            {
                try
                {
                    request.Mine = true;
                    request.MaxResults = 1;
                    Google.Apis.YouTube.v3.Data.ChannelListResponse response = request.Execute();
                    if (response != null)
                    {
                        if (response.Items != null && response.Items.Count > 0)
                        {
                            //just one, for now
                            if (response.PageInfo.TotalResults > 0)
                            {
                                myChannel = response.Items[0];
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return myChannel;
        }

        /// <summary>
        /// Starts at true, so a failure, a missing channel or missing audit details all count as
        /// good standing. Only an explicit false in one of the four audit flags returns false. The
        /// raw JSON is read into ChannelListJSON rather than the SDK model.
        /// </summary>
        public  bool IsChannelInGoodStanding(string combinedToken)
        {
            bool liveStreamingEnabled = true;

            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);


            Google.Apis.YouTube.v3.ChannelsResource.ListRequest request = null;
            if (youTubeService != null)
            {
                request = youTubeService.Channels.List(MY_YOUTUBE_AUDIT_DETAILS_ID);
            }

            if (request != null)
            {
                try
                {
                    request.Mine = true;
                    request.MaxResults = 1;
                    Stream res = request.ExecuteAsStream();
                    if(res!=null)
                    {
                        ChannelListJSON response = JsonConvert.DeserializeObject<ChannelListJSON>(new StreamReader(res).ReadToEnd());
                        if (response != null)
                        {
                            if (response.items != null && response.items.Count > 0)
                            {
                                //just one, for now
                                var myChannel = response.items[0];
                                if (myChannel != null && myChannel.auditDetails != null)
                                {
                                    if (!myChannel.auditDetails.communityGuidelinesGoodStanding)
                                        liveStreamingEnabled = false;

                                    if (!myChannel.auditDetails.contentIdClaimsGoodStanding)
                                        liveStreamingEnabled = false;

                                    if (!myChannel.auditDetails.copyrightStrikesGoodStanding)
                                        liveStreamingEnabled = false;

                                    if (!myChannel.auditDetails.overallGoodStanding)
                                        liveStreamingEnabled = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return liveStreamingEnabled;
        }

        /// <summary>
        /// Starts at false. Only the allowed status returns true; eligible, disallowed, any other
        /// value or any failure return false.
        /// </summary>
        private bool AreLongUploadsAllowed(string combinedToken)
        {
            bool longUploadsAllowed = false;

            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);


            Google.Apis.YouTube.v3.ChannelsResource.ListRequest request = null;
            if (youTubeService != null)
            {
                request = youTubeService.Channels.List(YOUTUBE_LONG_UPLOAD_STATUS);
            }

            if (request != null)
            {
                try
                {
                    request.Mine = true;
                    request.MaxResults = 1;
                    Stream res = request.ExecuteAsStream();
                    if (res != null)
                    {
                        ChannelListJSON response = JsonConvert.DeserializeObject<ChannelListJSON>(new StreamReader(res).ReadToEnd());
                        if (response != null)
                        {
                            if (response.items != null && response.items.Count > 0)
                            {
                                //just one, for now
                                var myChannel = response.items[0];
                                if (myChannel != null && myChannel.status != null)
                                {
                                    switch (myChannel.status.longUploadsStatus)
                                    {
                                        case YOUTUBE_CHANNEL_LONG_UPLOAD_ALLOWED:
                                            longUploadsAllowed = true;
                                            break;
                                        case YOUTUBE_CHANNEL_LONG_UPLOAD_ELIGIBLE:
                                        case YOUTUBE_CHANNEL_LONG_UPLOAD_DISALLOWED:
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return longUploadsAllowed;
        }

        /// <summary>
        /// statistics appends the statistics part after a comma. The lookup uses the given id as a
        /// video id and returns the first match, or null.
        /// </summary>
        private Google.Apis.YouTube.v3.Data.Video GetVideo(string combinedToken, string liveBroadcastId, bool statistics)
        {
            Google.Apis.YouTube.v3.Data.Video video = null;

            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);

            string part = MY_YOUTUBE_SNIPPET_ID;
            if(statistics)
                part += ","+MY_YOUTUBE_STATISTICS_ID;

            Google.Apis.YouTube.v3.VideosResource.ListRequest request = null;
            if (youTubeService != null)
            {
                request = youTubeService.Videos.List(part);
            }

            if (request != null)
            {
                request.Id = liveBroadcastId;


                try
                {
                    Google.Apis.YouTube.v3.Data.VideoListResponse response = request.Execute();
                    if (response != null)
                    {
                        if (response.Items != null && response.Items.Count > 0)
                        {
                            //just one, for now
                            video = response.Items[0];
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return video;
        }
        /// <summary>
        /// Sends only the MY_YOUTUBE_SNIPPET_ID parts of the video. Returns true when an updated
        /// video comes back and false on any failure.
        /// </summary>
        private bool SetVideo(string combinedToken, Google.Apis.YouTube.v3.Data.Video video)
        {
            bool ret = false;


            Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);
            if (youTubeService != null)
            {
                Google.Apis.YouTube.v3.VideosResource.UpdateRequest request = youTubeService.Videos.Update(video, MY_YOUTUBE_SNIPPET_ID);
                if (request != null)
                {
                    try
                    {
                        var videoUpdate = request.Execute();
                        if (videoUpdate != null)
                        {
                            ret = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// With null tags the snippet comes back unchanged, possibly null, and changed is false.
        /// The title is cut to 100 characters and the description to 5000; a 120-character status
        /// keeps its first 100. changed is set whenever either field is present in tags.
        /// </summary>
        private Google.Apis.YouTube.v3.Data.LiveBroadcastSnippet AddLiveBroadcastSnippetTags(Google.Apis.YouTube.v3.Data.LiveBroadcastSnippet snippet, StreamingTags tags, out bool changed)
        {
            changed = false;
            if (tags != null)
            {
                if(snippet == null)
                    snippet = new Google.Apis.YouTube.v3.Data.LiveBroadcastSnippet();

                if (tags.Status != null)
                {
                    snippet.Title = tags.Status;
                    if(snippet.Title.Length>100)
                        snippet.Title = snippet.Title.Substring(0, 100);
                    changed = true;
                }
                if (tags.Description != null)
                {
                    snippet.Description = tags.Description;
                    if(snippet.Description.Length>5000)
                        snippet.Description = snippet.Description.Substring(0,5000);
                    changed = true;
                }
            }
            return snippet;
        }
        /// <summary>
        /// Joins the current tags with commas and compares the result with tags.Tags. On any
        /// difference they are replaced by the comma-split parts, without trimming. For example,
        /// current "a","b" gives "a,b", so an input of "a, b" differs and becomes "a" and " b". The
        /// category is replaced only when it is given and differs.
        /// </summary>
        private Google.Apis.YouTube.v3.Data.VideoSnippet AddVideoSnippetTags(Google.Apis.YouTube.v3.Data.VideoSnippet snippet, StreamingTags tags, out bool changed)
        {
            changed = false;
            if (tags != null)
            {
                if(snippet == null)
                    snippet = new Google.Apis.YouTube.v3.Data.VideoSnippet();

                if (tags.Tags != null)
                {
                    if (snippet.Tags == null)
                        snippet.Tags = new List<string>();

                    string currentTagsString = "";
                    foreach(string s in snippet.Tags)
                    {
                        if (currentTagsString.Length > 0)
                            currentTagsString += ",";
                        currentTagsString += s;
                    }

                    if (currentTagsString != tags.Tags)
                    {
                        snippet.Tags.Clear();
                        string[] tagsStrings = tags.Tags.Split(',');
                        if (tagsStrings != null && tagsStrings.Length > 0)
                        {
                            for (int i = 0; i < tagsStrings.Length; i++)
                            {
                                snippet.Tags.Add(tagsStrings[i]);
                            }
                        }
                        changed = true;
                    }
                }
                if (tags.CategoryId != null)
                {
                    if (snippet.CategoryId != tags.CategoryId)
                    {
                        snippet.CategoryId = tags.CategoryId;
                        changed = true;
                    }
                }
            }
            return snippet;
        }


        //Helpers
        private string GetLifeCycleStatus(YouTubeService youTubeService)
        {
            // Returns the tracked broadcast's lifeCycleStatus, or null when nothing is tracked or
            // the call fails. The transition loops treat null as an unexpected state.
            string status = null;
            if (youTubeService != null && !string.IsNullOrEmpty(m_liveStreamId))
            {
                Google.Apis.YouTube.v3.LiveBroadcastsResource.ListRequest request = youTubeService.LiveBroadcasts.List("status");
                if (request != null)
                {
                    try
                    {
                        request.Id = m_liveStreamId;
                        var liveBroadcastList = request.Execute().Items as List<Google.Apis.YouTube.v3.Data.LiveBroadcast>;
                        if (liveBroadcastList != null && liveBroadcastList.Count > 0 && liveBroadcastList[0] != null && liveBroadcastList[0].Status!=null)
                        {
                            status = liveBroadcastList[0].Status.LifeCycleStatus;
                        }
                    }
                    catch (GoogleApiException eAPI)
                    {
                        if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                        {
                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);
                        }
                    }
                    catch { }
                }
            }

            return status;
        }
        private string GetStreamStatus(YouTubeService youTubeService)
        {
            // Runs only while a broadcast id is tracked, and asks for the tracked stream's
            // streamStatus. Returns null on any failure.
            string status = null;
            if (youTubeService != null && !string.IsNullOrEmpty(m_liveStreamId))
            {
                Google.Apis.YouTube.v3.LiveStreamsResource.ListRequest request = youTubeService.LiveStreams.List("status");
                if (request != null)
                {
                    try
                    {
                        request.Id = m_liveStreamName;
                        var liveStreamList = request.Execute().Items as List<Google.Apis.YouTube.v3.Data.LiveStream>;
                        if (liveStreamList != null && liveStreamList.Count > 0 && liveStreamList[0].Status != null)
                        {
                            status = liveStreamList[0].Status.StreamStatus;
                        }
                    }
                    catch (GoogleApiException eAPI)
                    {
                        if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                        {
                            Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);
                        }
                    }
                    catch { }
                }
            }

            return status;
        }

        /// <summary>
        /// Returns BadRequest when no broadcast is tracked, and OK when the transition returns a
        /// broadcast. API codes are mapped the same way as in the other calls.
        /// </summary>
        private System.Net.HttpStatusCode TransitionLiveBroadcast(Google.Apis.YouTube.v3.YouTubeService youTubeService, Google.Apis.YouTube.v3.LiveBroadcastsResource.TransitionRequest.BroadcastStatusEnum broadcastStatus)
        {
            System.Net.HttpStatusCode httpStatus = System.Net.HttpStatusCode.BadRequest;

            if (youTubeService != null && !string.IsNullOrEmpty(m_liveStreamId))
            {
                Google.Apis.YouTube.v3.LiveBroadcastsResource.TransitionRequest request = youTubeService.LiveBroadcasts.Transition(broadcastStatus, m_liveStreamId, "id");
                if (request != null)
                {
                    try
                    {
                        var liveBroadcast = request.Execute();
                        httpStatus = (liveBroadcast != null) ? HttpStatusCode.OK : HttpStatusCode.BadRequest;
                    }
                    catch (GoogleApiException eAPI)
                    {

                        if (eAPI.Error != null)
                        {

                            if (Enum.IsDefined(typeof(System.Net.HttpStatusCode), eAPI.Error.Code))
                            {
                                httpStatus = (System.Net.HttpStatusCode)eAPI.Error.Code;

                            }
                            if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                            {
                                Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);
                            }
                        }
                        else
                        {
                            httpStatus = eAPI.HttpStatusCode;
                        }

                    }
                    catch { }
                }
            }
            return httpStatus;
        }

        /// <summary>
        /// Values other than Public, Private and Unlisted give null. UpdateChannel then keeps the
        /// current privacy, while StartStreaming sends the new broadcast with no privacy set.
        /// </summary>
        private String GetPrivacyString(StreamingPrivacy privacy)
        {
            string privacyText = null;
            switch(privacy)
            {
                case StreamingPrivacy.Public:
                    privacyText = PRIVACY_PUBLIC;
                    break;
                case StreamingPrivacy.Private:
                    privacyText = PRIVACY_PRIVATE;
                    break;
                case StreamingPrivacy.Unlisted:
                    privacyText = PRIVACY_UNLISTED;
                    break;
            }
            return privacyText;
        }
        #endregion

        #region YouTube Video Upload
        /// <summary>
        /// Missing settings or a missing token report Error at once on the caller's thread, with -1
        /// as the elapsed time. Otherwise the decrypted token picks the account, and
        /// useCustomUploadCode chooses the hand-built upload or the SDK upload. Both report on a
        /// worker thread.
        /// </summary>
        public void UploadVideo(YouTubeUploadSettings uploadSettings, Action<IUploadProgress> uploadProgressChanged, YouTubeManagerV3.UploadVideoFinishedDelegate UploadVideoFinished)
        {
            if (uploadSettings == null || uploadSettings.accessToken == null)
            {
                Log.Instance.TraceLine(TraceLevel.Error, "UploadVideo: No settings passed");
                if (UploadVideoFinished != null)
                    UploadVideoFinished(Upload.UploadStatus.Error, null, "UploadVideo: No settings passed",-1);
                return;
            }
            string combinedToken = uploadSettings.accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY);
            bool useCustomUploadCode = uploadSettings.useCustomUploadCode;
            if (useCustomUploadCode)
            {
                UploadVideo_Custom(combinedToken, uploadSettings, uploadProgressChanged,UploadVideoFinished);
            }
            else
            {
                UploadVideo_YouTubeSDK(combinedToken, uploadSettings, uploadProgressChanged, UploadVideoFinished);
            }

        }
        #endregion
        /// <summary>
        /// File open during an SDK-route upload. CancelUpload closes it to make the upload fail.
        /// </summary>
        FileStream m_uploadFileStream;
        /// <summary>
        /// Set by CancelUpload so that the failure it causes is reported as Cancelled, not as
        /// Error.
        /// </summary>
        bool m_bCancel;
        /// <summary>
        /// Client of the chunk being sent in the custom route. It is replaced for every chunk.
        /// </summary>
        WebClientTimeOut m_webClient;
        object m_WebClientLock = new object();      //CancelAsync happens on a different thread

        #region YouTube V3
        /// <summary>
        /// On a worker, uploads the first output file through the SDK resumable upload.
        /// YOUTUBE_V3_GUID plus a new GUID is appended to the description, so the video can be
        /// found without its id. On success it reports Succeeded with the id and elapsed time, then
        /// writes the plain description back. On failure it reports Cancelled or Error, then
        /// searches the uploads for the marker and deletes that video.
        /// </summary>
        private void UploadVideo_YouTubeSDK(string combinedToken, YouTubeUploadSettings uploadSettings, Action<IUploadProgress> uploadProgressChanged, YouTubeManagerV3.UploadVideoFinishedDelegate UploadVideoFinished)
        {
            BackgroundWorker liveStreamWorker = new System.ComponentModel.BackgroundWorker();
            liveStreamWorker.DoWork += (sender, e) =>
            {
                Log.Instance.TraceInit();
                Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);

                Log.Instance.TraceLine(TraceLevel.Info, "UploadVideo_YouTubeSDK");
                Google.Apis.YouTube.v3.Data.Video video = new Google.Apis.YouTube.v3.Data.Video();
                string fields = "Id";

                video.Snippet = new Google.Apis.YouTube.v3.Data.VideoSnippet();
                video.Snippet.Title = uploadSettings.title;
                Guid guidID = System.Guid.NewGuid();
                video.Snippet.Description = uploadSettings.description + YOUTUBE_V3_GUID + guidID.ToString();
                video.Snippet.Tags = uploadSettings.tags;
                video.Snippet.CategoryId = uploadSettings.category;
                video.Status = new Google.Apis.YouTube.v3.Data.VideoStatus();
                if (uploadSettings.isPrivate)
                {
                    video.Status.PrivacyStatus = PRIVACY_PRIVATE;
                }
                else
                {
                    video.Status.PrivacyStatus = PRIVACY_PUBLIC;
                }
                Google.Apis.YouTube.v3.VideosResource.InsertMediaUpload VideoInsert = null;
                try
                {
                    Log.Instance.TraceLine(TraceLevel.Info, "LOADING File");
                    string filepath = "";
                    // With no output path the file name stays empty, the FileStream constructor
                    // throws, and the upload is reported as an error.
                    if (uploadSettings.outFilePathes.Count > 0)
                    {
                        filepath = uploadSettings.outFilePathes[0];
                    }

                    m_uploadFileStream = new FileStream(filepath, FileMode.Open);
                    Log.Instance.TraceLine(TraceLevel.Info, "Loaded File");
                    VideoInsert = new Google.Apis.YouTube.v3.VideosResource.InsertMediaUpload(youTubeService, video, fields, m_uploadFileStream, "video/*");
                    VideoInsert.ChunkSize = uploadSettings.chunkSizeBytes;
                    if (uploadProgressChanged != null)
                        VideoInsert.ProgressChanged += uploadProgressChanged;

                    Stopwatch timer;
                    timer = new Stopwatch();
                    timer.Start();

                    // Upload blocks until the upload finishes or fails. A Failed result rethrows
                    // its exception, so the outer catch handles it like any other failure,
                    // including the failure caused by CancelUpload closing the stream.
                    IUploadProgress uploadProgress = VideoInsert.Upload();
                    timer.Stop();
                    if (uploadProgress.Status == Google.Apis.Upload.UploadStatus.Failed)
                        throw uploadProgress.Exception;

                    if (uploadProgressChanged != null)
                        VideoInsert.ProgressChanged -= uploadProgressChanged;

                    Log.Instance.TraceLine(TraceLevel.Info, "Loading Completed");

                    if (UploadVideoFinished!=null)
                    {
                        string videoID = "";
                        if (VideoInsert != null && VideoInsert.ResponseBody != null)
                        {
                            videoID = VideoInsert.ResponseBody.Id;
                        }
                        else
                        {
                            Log.Instance.TraceLine(TraceLevel.Error, "Video Upload Finished, still something missing");
                        }
                        // The reported time covers only the Upload call, not the file opening or
                        // the description fix below.
                        UploadVideoFinished(Upload.UploadStatus.Succeeded,videoID,"", timer.ElapsedMilliseconds);
                    }
                    m_uploadFileStream.Close();

                    // The upload is done and reported: a failure from here on leaves the video
                    // in place, with its marker still in the description.
                    try
                    {
                        // Need to wait till here, if not Live Page will show generic Video instead of header .... this will wait, too
                        var videoId = VideoInsert.ResponseBody.Id;
                        Google.Apis.YouTube.v3.VideosResource.ListRequest verifyVideoRequest = youTubeService.Videos.List(MY_YOUTUBE_SNIPPET_ID);
                        verifyVideoRequest.Id = videoId;
                        var videoResponse = verifyVideoRequest.Execute();
                        if (videoResponse.Items.Count > 0)
                        {
                            // The description is written back without the marker, so only failed
                            // uploads are left carrying it.
                            videoResponse.Items[0].Snippet.Description = uploadSettings.description;
                            Google.Apis.YouTube.v3.VideosResource.UpdateRequest request = new Google.Apis.YouTube.v3.VideosResource.UpdateRequest(youTubeService, videoResponse.Items[0], MY_YOUTUBE_SNIPPET_ID);
                            request.Execute();
                        }
                    }
                    catch (Exception error)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, error.Message);
                    }
                }
                catch (Exception error)
                {

                    // The stream may already be closed by CancelUpload or the success path;
                    // closing it again is harmless for a FileStream.
                    Log.Instance.TraceLine(TraceLevel.Error, error.Message);
                    m_uploadFileStream?.Close();

                    if (UploadVideoFinished != null)
                    {
                        // m_bCancel tells a user cancel apart from a real error. It is reset
                        // below, so the next upload starts clear.
                        if (m_bCancel)
                        {
                            UploadVideoFinished(Upload.UploadStatus.Cancelled,"", "",-1);
                        }
                        else
                        {
                            string errorMessage = "";
                            if (error is GoogleApiException && ((GoogleApiException)error).Error != null)
                            {
                                errorMessage = ((GoogleApiException)error).Error.Message;
                            }
                            else if(error is GoogleApiException)
                            {
                                errorMessage = ((GoogleApiException)error).Message;

                            }
                            else
                            {
                                errorMessage = error.Message;
                            }
                            UploadVideoFinished(Upload.UploadStatus.Error, "", errorMessage,-1);
                        }
                    }
                    m_bCancel = false;

                    // Cleanup search: for each of the user's channels it pages through the uploads
                    // playlist, 50 items at a time. The first video whose description ends with
                    // this upload's marker is deleted and the search stops. With no match, every
                    // page is read.
                    Google.Apis.YouTube.v3.ChannelsResource.ListRequest youtubeChannelsRequest = youTubeService.Channels.List("contentDetails");
                    youtubeChannelsRequest.Mine = true;
                    var response = youtubeChannelsRequest.Execute();

                    bool bAlreadyCreated = false;
                    foreach (var channel in response.Items)
                    {
                        string uploadsListId = channel.ContentDetails.RelatedPlaylists.Uploads;
                        string nextPage = "";
                        while (nextPage != null)
                        {
                            Google.Apis.YouTube.v3.PlaylistItemsResource.ListRequest requestVideos = youTubeService.PlaylistItems.List("snippet");
                            requestVideos.PlaylistId = uploadsListId;
                            requestVideos.MaxResults = 50;
                            requestVideos.PageToken = nextPage;

                            var resultVideos = requestVideos.Execute();

                            foreach (var item in resultVideos.Items)
                            {
                                // Only the marker for this upload's GUID matches, so no other
                                // video is deleted.
                                if (item.Snippet.Description.EndsWith(YOUTUBE_V3_GUID + guidID.ToString()))
                                {
                                    try
                                    {
                                        var videoId = item.Snippet.ResourceId.VideoId;
                                        Google.Apis.YouTube.v3.VideosResource.DeleteRequest videoDeleteRequest = new Google.Apis.YouTube.v3.VideosResource.DeleteRequest(GetYouTubeService(combinedToken), videoId);
                                        videoDeleteRequest.Execute();
                                        bAlreadyCreated = true;
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                            }
                            if (bAlreadyCreated)
                                break;
                            nextPage = resultVideos.NextPageToken;
                        }
                        if (bAlreadyCreated)
                            break;

                    }
                }
                // Detaches the caller's handler, because the same delegate is passed in again for
                // later uploads.
                if (VideoInsert != null)
                    VideoInsert.ProgressChanged -= uploadProgressChanged;  // Progress is being used again in MainWindow ....
                Log.Instance.TraceTerminate();
            };
            liveStreamWorker.RunWorkerAsync();
        }

        /// <summary>
        /// In the SDK route it closes the file so the running upload fails; in the custom route it
        /// cancels the current chunk's web client under the lock. Either way m_bCancel makes the
        /// failure count as a cancel. With neither one active, nothing happens.
        /// </summary>
        public void CancelUpload()
        {
            if (m_uploadFileStream != null)
            {
                m_bCancel = true;    //Ignore upload error
                m_uploadFileStream.Close();
                return;
            }
            lock (m_WebClientLock)
            {
                if (m_webClient != null)
                {
                    m_bCancel = true;    //Ignore Web Client upload error
                    m_webClient.CancelAsync();
                }
            }
        }
        #endregion
        #region Custom
        /// <summary>
        /// On a worker, performs a resumable upload by hand. A POST with the metadata JSON and the
        /// size and type headers opens a session, whose URL comes back in a response header. The
        /// file is then sent in chunks with Content-Range headers, one chunk at a time, and the
        /// last response carries the video id. The result is reported as Cancelled, Error or
        /// Succeeded. When no id came back, the marker search deletes any partly created video.
        /// </summary>
        private void UploadVideo_Custom(string combinedToken, YouTubeUploadSettings uploadSettings, Action<IUploadProgress> uploadProgressChanged, YouTubeManagerV3.UploadVideoFinishedDelegate UploadVideoFinished)
        {
            BackgroundWorker liveStreamWorker = new System.ComponentModel.BackgroundWorker();
            liveStreamWorker.DoWork += (sender, e) =>
            {
                Log.Instance.TraceInit();
                String str = "";

                m_bCancel = false;
                FileStream fileStream = null;


                Log.Instance.TraceLine(TraceLevel.Info, "LOADING File");
                string filepath;
                if (uploadSettings.outFilePathes.Count > 0)
                {
                    filepath = uploadSettings.outFilePathes[0];
                    Log.Instance.TraceLine(TraceLevel.Info, "Loading File:" + filepath);
                    try
                    {
                        fileStream = new FileStream(filepath, FileMode.Open);
                    }
                    catch (Exception error)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, error.Message);
                    }


                }
                // A missing path or a file that cannot be opened ends here with Error, before any
                // request is sent.
                if (fileStream == null)
                {
                    Log.Instance.TraceLine(TraceLevel.Error, "Cannot access File");
                    if (UploadVideoFinished != null)
                    {
                        UploadVideoFinished(Obvoto.BaseClasses.Upload.UploadStatus.Error, "", "Cannot access File", -1);
                    }
                    return;
                }
                long totalFileSize = fileStream.Length;

                string accessToken = "";

                Log.Instance.TraceLine(TraceLevel.Info, "Remove Space");
                // This route uses only m_professionalCreds, not the combinedToken credential, for
                // its requests.
                if (m_professionalCreds != null && !String.IsNullOrEmpty(m_professionalCreds.AccessToken))
                {
                    accessToken = m_professionalCreds.AccessToken;
                }
                if (String.IsNullOrEmpty(accessToken))
                {
                    Log.Instance.TraceLine(TraceLevel.Error, "No access token available");
                    if (UploadVideoFinished != null)
                    {
                        UploadVideoFinished(Obvoto.BaseClasses.Upload.UploadStatus.Error, "", "No access token available", -1);
                    }
                    fileStream.Close();
                    fileStream.Dispose();
                    return;
                }

                string uploadURL = "";
                System.Guid guidID = System.Guid.NewGuid();
                Log.Instance.TraceLine(TraceLevel.Info, "Create GUID");

                Log.Instance.TraceLine(TraceLevel.Info, "Setup Web Request");


                Hammock.RestClient client = new RestClient();
                client.Authority = GOOGLE_API_AUTHORITY;

                Log.Instance.TraceLine(TraceLevel.Info, "Setup Rest Request");
                Hammock.RestRequest request = new Hammock.RestRequest();
                request.Path = YOUTUBE_UPLOAD_PATH;
                request.Method = Hammock.Web.WebMethod.Post;
                request.AddHeader(HttpRequestHeader.Authorization.ToString(), "Bearer " + m_professionalCreds.AccessToken);
                request.AddHeader("Content-Type", HTTPHEADER_ATOMPERMISSIONS);
                // The total file size in bytes, announced up front so the session knows where the
                // upload ends.
                request.AddHeader(YOUTUBE_UPLOAD_INFO_SIZEHEADER, totalFileSize.ToString());
                request.AddHeader(YOUTUBE_UPLOAD_INFO_TYPEHEADER, YOUTUBE_UPLOAD_INFO_TYPE);

                Log.Instance.TraceLine(TraceLevel.Info, "Setup Data");
                YouTubeV3_UploadVideo youTubeV3_Upload = new YouTubeV3_UploadVideo();
                youTubeV3_Upload.snippet.title = uploadSettings.title;
                youTubeV3_Upload.snippet.description = uploadSettings.description + YOUTUBE_V3_GUID + guidID.ToString();
                youTubeV3_Upload.snippet.tags = uploadSettings.tags.ToArray();
                // TryParse writes straight into the field. A category that is not a number leaves
                // 0.
                int.TryParse(uploadSettings.category, out youTubeV3_Upload.snippet.categoryId);
                if (uploadSettings.isPrivate)
                {
                    youTubeV3_Upload.status.privacyStatus = PRIVACY_PRIVATE;
                }
                else
                {
                    youTubeV3_Upload.status.privacyStatus = PRIVACY_PUBLIC;
                }

                string output = JsonConvert.SerializeObject(youTubeV3_Upload);
                request.AddPostContent(Encoding.UTF8.GetBytes(output));

                RestResponse response;
                try
                {
                    response = client.Request(request);
                    // Only a 200 reply counts; the session URL comes from its location header. Any
                    // other reply with a body gives its first error as "location - message". A
                    // missing header leaves the URL empty, which the check below treats as
                    // failure.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        uploadURL = response.Headers[YOUTUBE_UPLOAD_LOCATION_HEADER];
                        Log.Instance.TraceLine(TraceLevel.Info, "Upload URL:" + uploadURL);
                    }
                    else if(!String.IsNullOrEmpty(response.Content))
                    {
                        
                        YouTubeV3_ErrorResponse errResponse = Newtonsoft.Json.JsonConvert.DeserializeObject< YouTubeV3_ErrorResponse>(response.Content);
                        if(errResponse!=null && errResponse.error!=null && errResponse.error.errors!=null && errResponse.error.errors.Length>0)
                        {
                            str = errResponse.error.errors[0].location + " - " + errResponse.error.errors[0].message;
                        }

                    }
                }
                catch (Exception error)
                {
                    Log.Instance.TraceLine(TraceLevel.Error, error.Message);
                }
                if (String.IsNullOrEmpty(uploadURL))
                {
                    Log.Instance.TraceLine(TraceLevel.Error, str);
                    if (UploadVideoFinished != null)
                    {
                        UploadVideoFinished(Obvoto.BaseClasses.Upload.UploadStatus.Error, "", str, -1);

                    }
                    fileStream.Close();
                    fileStream.Dispose();
                    return;
                }

                //START SECOND PART => Upload Chunk
                byte[] bytesRead;
                int totUploaded = 0;
                string videoID = "";

                Log.Instance.TraceLine(TraceLevel.Info, "Setup Upload");
                // The buffer holds one chunk, or the whole file when that is smaller. For example,
                // a 2,500,000-byte file with 1,048,576-byte chunks is sent as bytes 0–1048575,
                // 1048576–2097151 and 2097152–2499999.
                bytesRead = new byte[Math.Min(uploadSettings.chunkSizeBytes, fileStream.Length)];
                if (uploadProgressChanged != null)
                {
                    YouTubeV3_UploadProgress startProgress = new YouTubeV3_UploadProgress();
                    startProgress.Status = UploadStatus.Uploading;
                    startProgress.BytesSent = 0;
                    uploadProgressChanged(startProgress);
                }
                totUploaded = 0;
                bool bUploadCompleted = false;

                // Progress inside a chunk is reported as the bytes done before it plus the bytes
                // sent of this chunk, so the figure keeps rising across chunks.
                UploadProgressChangedEventHandler UploadProgressChanged = (obj, upload) =>
                {
                    if (uploadProgressChanged != null)
                    {
                        YouTubeV3_UploadProgress progress = new YouTubeV3_UploadProgress();
                        progress.Status = totUploaded < totalFileSize && !m_bCancel ? UploadStatus.Uploading : UploadStatus.Completed;
                        progress.BytesSent = totUploaded + upload.BytesSent;
                        uploadProgressChanged(progress);
                    }
                };
                // A 308 reply means the server took the chunk and wants more, so it is not
                // recorded as an error. Other HTTP errors put the response body in str, which
                // stops the loop. A success parses the video id from the JSON body. The flag is
                // set in every case to release the waiting loop.
                UploadDataCompletedEventHandler UploadComplted = (obj, completed) =>
                {
                    if (completed.Error != null)
                    {
                        var exErr = completed.Error as System.Net.WebException;
                        if (exErr != null && exErr.Response is System.Net.HttpWebResponse)
                        {
                            var httpError = exErr.Response as System.Net.HttpWebResponse;
                            if (httpError != null)
                            {
                                if (httpError.StatusCode != (System.Net.HttpStatusCode)308)
                                {         //Resumable Statuscode
                                    str = Common.ReadResponse( httpError);
                                }

                            }
                        }
                    }
                    else
                    {
                        Dictionary<string, object> JsonResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(Encoding.UTF8.GetString(completed.Result));
                        videoID = (string)JsonResult["id"];
                    }
                    bUploadCompleted = true;

                };
                Stopwatch uploadTimer = new Stopwatch();
                // The first read fills the buffer. The loop runs while the last read returned
                // bytes.
                int bytesRead2 = fileStream.Read(bytesRead, 0, bytesRead.Length);
                while (bytesRead2 > 0)
                {
                    if (m_professionalCreds == null || String.IsNullOrEmpty(m_professionalCreds.AccessToken))
                    {
                        str = "No access token available";
                        break;
                    }

                    // The lock keeps CancelUpload from cancelling a client that is only half set
                    // up.
                    lock (m_WebClientLock)
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "Setup Rest Request");

                        m_webClient = new WebClientTimeOut();
                        // Each chunk may take up to ten minutes before the client times out.
                        m_webClient.TimeOut = 10 * 60 * 1000;
                        m_webClient.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + m_professionalCreds.AccessToken);
                        m_webClient.Headers.Add(HttpRequestHeader.ContentType, YOUTUBE_UPLOAD_INFO_TYPE);
                        m_webClient.Headers.Add(HttpRequestHeader.ContentRange, string.Format(YOUTUBE_UPLOAD_INFO_RANGE_FORMAT, totUploaded, totUploaded + bytesRead2 - 1, totalFileSize));
                    }
                    Log.Instance.TraceLine(TraceLevel.Info, "Uploading Chunk:" + bytesRead.Length + " bytes");
                    bUploadCompleted = false;
                    m_webClient.UploadProgressChanged += UploadProgressChanged;
                    m_webClient.UploadDataCompleted += UploadComplted;
                    uploadTimer.Start();
                    m_webClient.UploadDataAsync(new System.Uri(uploadURL), YOUTUBE_POST_METHOD, bytesRead);


                    // Polls in 1 ms steps until the completion handler sets the flag. That flag is
                    // the only handoff between the two threads.
                    while (!bUploadCompleted) { Thread.Sleep(1); }
                    uploadTimer.Stop();
                    m_webClient.UploadProgressChanged -= UploadProgressChanged;
                    m_webClient.UploadDataCompleted -= UploadComplted;

                    if (!String.IsNullOrEmpty(str))
                    {
                        break;
                    }
                    // The total moves on only after the chunk was accepted, so the next
                    // Content-Range starts where this one ended.
                    totUploaded = totUploaded + bytesRead2;

                    //RESPONSE
                    if (uploadProgressChanged != null && !m_bCancel)
                    {
                        YouTubeV3_UploadProgress progress = new YouTubeV3_UploadProgress();
                        progress.Status = totUploaded >= totalFileSize || m_bCancel ? UploadStatus.Completed : UploadStatus.Uploading;
                        progress.BytesSent = totUploaded;
                        uploadProgressChanged(progress);
                    }

                    // Stops once every byte is sent, or after a cancel.
                    if (totUploaded >= totalFileSize || m_bCancel)
                        break;

                    try
                    {
                        // For the last chunk, the buffer shrinks to the bytes left, so no stale
                        // data from the previous chunk is sent.
                        if (fileStream.Length - fileStream.Position < uploadSettings.chunkSizeBytes)
                        {
                            bytesRead = new byte[fileStream.Length - fileStream.Position];
                        }
                        bytesRead2 = fileStream.Read(bytesRead, 0, bytesRead.Length);
                    }
                    catch (System.Exception error)
                    {
                        str = error.Message;
                        break;
                    }
                }



                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }

                if (UploadVideoFinished != null)
                {
                    // A cancel wins over an error, and an error wins over success. The success
                    // time is the summed upload time of the chunks.
                    if (m_bCancel)
                    {
                        Log.Instance.TraceLine(TraceLevel.Warning, "Upload canceled after: " + uploadTimer.Elapsed.TotalSeconds + " Seconds");
                        UploadVideoFinished(Obvoto.BaseClasses.Upload.UploadStatus.Cancelled, "", "", uploadTimer.ElapsedMilliseconds);
                    }
                    else if (!String.IsNullOrEmpty(str))
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, "Upload Error: " + str);
                        UploadVideoFinished(Obvoto.BaseClasses.Upload.UploadStatus.Error, "", str, -1);
                    }
                    else
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "Upload finished after: " + uploadTimer.Elapsed.TotalSeconds + " Seconds");
                        UploadVideoFinished(Obvoto.BaseClasses.Upload.UploadStatus.Succeeded, videoID, "", uploadTimer.ElapsedMilliseconds);
                    }
                }

                // Runs after a cancel, an error, or a finish without an id. It searches the
                // uploads for this upload's marker and deletes the first match.
                if (string.IsNullOrEmpty(videoID))
                {
                    YouTubeService youTubeService = GetYouTubeService(combinedToken);
                    
                    Google.Apis.YouTube.v3.ChannelsResource.ListRequest youtubeChannelsRequest = youTubeService.Channels.List("contentDetails");
                    youtubeChannelsRequest.Mine = true;
                    var response2 = youtubeChannelsRequest.Execute();

                    bool bAlreadyCreated = false;
                    foreach (var channel in response2.Items)
                    {
                        string uploadsListId = channel.ContentDetails.RelatedPlaylists.Uploads;
                        string nextPage = "";
                        while (nextPage != null)
                        {
                            Google.Apis.YouTube.v3.PlaylistItemsResource.ListRequest requestVideos = youTubeService.PlaylistItems.List("snippet");
                            requestVideos.PlaylistId = uploadsListId;
                            requestVideos.MaxResults = 50;
                            requestVideos.PageToken = nextPage;

                            var resultVideos = requestVideos.Execute();

                            foreach (var item in resultVideos.Items)
                            {
                                if (item.Snippet.Description.EndsWith(YOUTUBE_V3_GUID + guidID.ToString()))
                                {
                                    try
                                    {
                                        var videoId = item.Snippet.ResourceId.VideoId;
                                        Google.Apis.YouTube.v3.VideosResource.DeleteRequest videoDeleteRequest = new Google.Apis.YouTube.v3.VideosResource.DeleteRequest(GetYouTubeService(combinedToken), videoId);
                                        videoDeleteRequest.Execute();
                                        bAlreadyCreated = true;
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }

                            if (bAlreadyCreated)
                                break;
                            nextPage = resultVideos.NextPageToken;
                        }
                        if (bAlreadyCreated)
                            break;
                    }
                }
                Log.Instance.TraceTerminate();
            };
            liveStreamWorker.RunWorkerAsync();
        }
        #endregion
        /// <summary>
        /// A null token reports BadRequest at once on the caller's thread. Otherwise the decrypted
        /// token selects the account.
        /// </summary>
        public void DeleteVideo(Common.AccessToken accessToken, string videoId, HttpStatusDelegate callback)
        {
            if (accessToken == null)
            {
                Log.Instance.TraceLine(TraceLevel.Error, "DeleteVideo: No accesstoken passed");
                if (callback != null)
                    callback(HttpStatusCode.BadRequest);
                return;
            }

            DeleteVideo(accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY),videoId, callback);
           
        }
        /// <summary>
        /// An empty id reports OK at once, since there is nothing to delete. Otherwise a worker
        /// deletes the video and reports the status, mapped from any API error code the same way as
        /// in the other calls.
        /// </summary>
        private void DeleteVideo(string combinedToken, string videoId, HttpStatusDelegate callback)
        {
            if (String.IsNullOrEmpty(videoId))
            {
                if (callback != null)
                    callback(System.Net.HttpStatusCode.OK);
                return;
            }

            BackgroundWorker deleteVideoWorker = new System.ComponentModel.BackgroundWorker();
            deleteVideoWorker.DoWork += (sender, e) =>
            {
                Log.Instance.TraceInit();
                Log.Instance.TraceLine(TraceLevel.Info, "DeleteVideo");
                System.Net.HttpStatusCode httpStatus = HttpStatusCode.BadRequest; 

                Google.Apis.YouTube.v3.YouTubeService youTubeService = GetYouTubeService(combinedToken);


                Google.Apis.YouTube.v3.VideosResource.DeleteRequest videosDeleteRequest = youTubeService.Videos.Delete(videoId);
                if (videosDeleteRequest != null)
                {
                    try
                    {
                        string response = videosDeleteRequest.Execute();
                        httpStatus = response != null ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.BadRequest;
                    }
                    catch (GoogleApiException eAPI)
                    {
                        if (eAPI.Error != null)
                        {

                            if (Enum.IsDefined(typeof(HttpStatusCode), eAPI.Error.Code))
                            {
                                httpStatus = (HttpStatusCode)eAPI.Error.Code;

                            }
                            if (eAPI.Error != null && eAPI.Error.Errors != null && eAPI.Error.Errors.Count > 0)
                            {
                                Log.Instance.TraceLine(TraceLevel.Error, eAPI.Error.Errors[0].Domain + ":" + eAPI.Error.Code + ":" + eAPI.Error.Errors[0].Reason + ":" + eAPI.Error.Errors[0].Message);

                            }
                        }
                        else
                        {
                            httpStatus = eAPI.HttpStatusCode;
                        }

                    }
                    catch { }
                }
                Log.Instance.TraceTerminate();
                if (callback != null)
                    callback(httpStatus);

            };
            deleteVideoWorker.RunWorkerAsync();
        }
        #endregion //Private Methods
    }
}
