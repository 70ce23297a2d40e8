/*
 * Connects a streaming session to Dailymotion. It drives an OAuth login in an embedded browser,
 * turns the returned code into a combined access/refresh token, and then creates or reuses a live
 * video whose publish URL yields the server and stream key handed back to the caller. Every API
 * call goes through SendAuthorizedRequest and SendRequest, which issue Hammock requests,
 * deserialize JSON into the nested _Json classes and report through a ResponseResultDelegate
 * carrying status, data type and data. A failed authorized call is retried once after a
 * refresh-token exchange, and the newest combined token is kept in _sLastCombinedToken.
 * StartStreaming records the active video id and whether it already existed, and StopStreaming,
 * OpenLiveStreamUrl, UpdateChannel and GetStatistics read that state, so StartStreaming has to run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Web;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Newtonsoft.Json;
using Hammock;
using Hammock.Web;

namespace Obvoto.BaseClasses.Streaming.Dailymotion
{
    /// <summary>
    /// Implements the StreamingManager members for Dailymotion. LogoutUser, SetStreamingLive and
    /// HasChannel answer at once through their callbacks without sending any request.
    /// </summary>
    public class DailymotionManager : StreamingManager
    {
        private static string DAILYMOTION_URL_DEVELOPER = "https://developer.dailymotion.com/";
        private static string DAILYMOTION_URL_LOGOUT = "https://www.dailymotion.com/logout";
        private static string DAILYMOTION_URL_REDIRECT = "https://developer.dailymotion.com/";
        private static string DAILYMOTION_URL_REDIRECT_ALT = "https://developer.dailymotion.com/";
        private static string DAILYMOTION_API_AUTHORITY = "https://api.dailymotion.com/";
        /// <summary>
        /// Login page that the constructor extends with the redirect, client id, response type and
        /// scope to form AuthorisationUrl.
        /// </summary>
        private static string DAILYMOTION_URL_AUTHORIZE = DAILYMOTION_URL_DEVELOPER + "/auth/login/";
        /// <summary>
        /// Field list sent with every video request. It has to match the properties of
        /// DailymotionVideo_Json, because any property not named here keeps its default value after
        /// deserialization.
        /// </summary>
        private static string DAILYMOTION_FIELDS_VIDEOS = "id,title,url,live_publish_url,live_ingests,audience,start_time,end_time,description,status,mode,channel";
        public static readonly int HttpTimeoutMsec = 2500;

        /// <summary>
        /// Result shape for every API call. When the call succeeds, responseData is an instance of
        /// the requested type and responseDataType names that type. On failure it is a
        /// DailymotionError_Json. After a successful DELETE, both are null.
        /// </summary>
        private delegate void ResponseResultDelegate(HttpStatusCode statusCode, Type responseDataType, object responseData);

        private class DailymotionErrorDetails_Json
        {
            [JsonProperty(PropertyName = "code")]
            public int code = 0;

            [JsonProperty(PropertyName = "message")]
            public string message = "";

            [JsonProperty(PropertyName = "type")]
            public string type = "";
        }

        /// <summary>
        /// Body returned by both token grants. The access and refresh tokens are merged by
        /// CombineToken into the single string that the rest of this class passes around.
        /// </summary>
        private class DailymotionToken_Json
        {
            [JsonProperty(PropertyName = "expires_in")]
            public int expiresIn = 0;

            [JsonProperty(PropertyName = "access_token")]
            public string accessToken = "";

            [JsonProperty(PropertyName = "refresh_token")]
            public string refreshToken = "";
        }

        /// <summary>
        /// Wraps the API's "error" object. SendRequest pre-fills one so that a failed call always
        /// delivers a code and a message, even when the body cannot be parsed.
        /// </summary>
        private class DailymotionError_Json
        {
            [JsonProperty(PropertyName = "error")]
            public DailymotionErrorDetails_Json details = new DailymotionErrorDetails_Json();
        }

        private class DailymotionUser_Json
        {
            [JsonProperty(PropertyName = "id")]
            public string id = "";

            [JsonProperty(PropertyName = "url")]
            public string url = "";

            [JsonProperty(PropertyName = "username")]
            public string userName = "";

            [JsonProperty(PropertyName = "screenname")]
            public string screenName = "";
        }

        private class DailymotionChannel_Json
        {
            [JsonProperty(PropertyName = "id")]
            public string id = "";

            [JsonProperty(PropertyName = "name")]
            public string name = "";
        }

        /// <summary>
        /// The "list" array stays null when the response has no list, so callers iterate it only
        /// after an OK status.
        /// </summary>
        private class DailymotionChannellist_Json
        {
            [JsonProperty(PropertyName = "list")]
            public DailymotionChannel_Json[] channels = null;
        }

        private class DailymotionUpload_Json
        {
            [JsonProperty(PropertyName = "upload_url")]
            public string uploadUrl = "";

            [JsonProperty(PropertyName = "progress_url")]
            public string progressUrl = "";
        }

        private class DailymotionUploadResult_Json
        {
            [JsonProperty(PropertyName = "url")]
            public string url = "";
        }

        private class DailymotionVideolist_Json
        {
            [JsonProperty(PropertyName = "list")]
            public DailymotionVideo_Json[] videos = null;
        }

        /// <summary>
        /// audience, startTime and endTime are typed object so that whatever JSON type arrives
        /// deserializes without error. They are converted later with Convert.ToInt32 or by parsing
        /// ToString().
        /// </summary>
        private class DailymotionVideo_Json
        {
            [JsonProperty(PropertyName = "id")]
            public string id = "";

            [JsonProperty(PropertyName = "title")]
            public string title = "";

            [JsonProperty(PropertyName = "url")]
            public string url = "";

            [JsonProperty(PropertyName = "live_publish_url")]
            public string livePublishUrl = "";

            [JsonProperty(PropertyName = "live_ingests")]
            public Dictionary<string, string> liveIngests = new Dictionary<string, string>();

            [JsonProperty(PropertyName = "audience")]
            public object audience = 0;

            [JsonProperty(PropertyName = "start_time")]
            public object startTime = null;

            [JsonProperty(PropertyName = "end_time")]
            public object endTime = null;

            [JsonProperty(PropertyName = "description")]
            public string description = "";

            [JsonProperty(PropertyName = "status")]
            public string status = "";

            [JsonProperty(PropertyName = "mode")]
            public string mode = "";

            [JsonProperty(PropertyName = "channel")]
            public string channel = "";
        }

        public override System.Drawing.Size LoginFormSize { get { return new System.Drawing.Size(600, 733); } }
        public override bool CanOpenChannelUrl { get { return true; } }
        public override bool CanOpenLiveStreamUrl { get { return true; } }
        public override bool SuppressCookiePersist { get { return true; } }
        public override bool EndBrowserSession { get { return true; } }

        /// <summary>
        /// Sent with both token grants as client_id and client_secret.
        /// </summary>
        private string                     _sClientId            = "";
        private string                     _sClientSecret        = "";
        /// <summary>
        /// Updated only when SendAuthorizedRequest has to refresh the token. StartStreaming passes
        /// it to its callback so the caller can store the renewed token. It stays empty if no
        /// refresh happened.
        /// </summary>
        private string                     _sLastCombinedToken   = "";
        /// <summary>
        /// Id of the video used by the current stream. StartStreaming sets it, StopStreaming clears
        /// it, and OpenLiveStreamUrl, UpdateChannel and GetStatistics read it.
        /// </summary>
        private string                     _sVideoId             = "";
        /// <summary>
        /// True when StartStreaming reused a video passed in by id. StopStreaming then leaves that
        /// video in place instead of deleting it.
        /// </summary>
        private bool                       _bExistingVideo;
        /// <summary>
        /// When true, AddLiveVideo asks for the broadcast to be recorded. Nothing in this class
        /// changes it.
        /// </summary>
        private bool                       _bRecordStream        = true;

        /// <summary>
        /// Builds AuthorisationUrl once. HandleWebbrowserNavigated compares navigated URLs against
        /// this exact string, so changing its format changes which navigation triggers a refresh.
        /// </summary>
        public DailymotionManager(string clientId, string clientSecret) : base(clientId, clientSecret)
        {
            _sClientId = clientId;
            _sClientSecret = clientSecret;

            AuthorisationUrl = DAILYMOTION_URL_AUTHORIZE;
            AuthorisationUrl += "?next=" + DAILYMOTION_URL_REDIRECT;
            // %3F and %3D are the URL-encoded '?' and '='. The client id therefore travels inside
            // the value of next instead of becoming a separate parameter of the login URL.
            AuthorisationUrl += "%3Fclient_id%3D" + clientId;
            AuthorisationUrl += "&response=code";
            AuthorisationUrl += "&display=popup";
            AuthorisationUrl += "&scope=manage_videos";
        }

        /// <summary>
        /// Treats the token as valid only when GetUser returns OK. Because GetUser goes through
        /// SendAuthorizedRequest, a stale access token is first refreshed once before the answer is
        /// given. The result is reported through accessGrantedDelegate, not returned.
        /// </summary>
        public override void ValidateAccessToken(string combinedToken, BoolDelegate accessGrantedDelegate)
        {
            Log.Instance.TraceIn(TRACE_CLASS_NAME, TRACE_METHOD_NAME_VALIDATEACCESSTOKEN);

            GetUser(combinedToken, (statusCode, responseDataType, responseData) => 
            {
                bool bValid = (HttpStatusCode.OK == statusCode);
                if (null != accessGrantedDelegate)
                {
                    accessGrantedDelegate(bValid);
                }
            });
            Log.Instance.TraceOut(TRACE_CLASS_NAME, TRACE_METHOD_NAME_VALIDATEACCESSTOKEN);
        }

        /// <summary>
        /// Classifies every page the login browser reaches. Logout, grant, cancel, signup and
        /// password-reset pages are opened in the system browser and end the dialog through
        /// cancelBrowserDelegate. A return to AuthorisationUrl reloads the page, and an error query
        /// cancels. Any navigation whose query holds a code is then handed to RequestAccessToken.
        /// </summary>
        public override void HandleWebbrowserNavigated(Uri uri, WebBrowser webBrowser, string logoutUrl, VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate)
		{
			Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, "Url: " + uri.ToString());

            // Checks are ordered. The first match decides the action, but none of them returns, so
            // a URL carrying a code still reaches RequestAccessToken below.
            if (uri.AbsoluteUri == logoutUrl)
			{
				// cancel, no token
				if (IsWebUrl(uri.AbsoluteUri))
				{
					// Process.Start with an http(s) URL opens it in the user's default browser.
					// The IsWebUrl check keeps any other scheme from being launched.
					System.Diagnostics.Process.Start(uri.AbsoluteUri);
				}
				if( null != cancelBrowserDelegate )
				{
					cancelBrowserDelegate();
				}
			} 
			else if ("/oauth/grant" == uri.AbsolutePath)
            {
                // cancel, no token
                if (IsWebUrl(uri.AbsoluteUri))
                {
                    System.Diagnostics.Process.Start(uri.AbsoluteUri);
                }
                if( null != cancelBrowserDelegate )
                {
                    cancelBrowserDelegate();
                }
            }
            else if (uri.AbsoluteUri.ToLower().Contains("/cancel"))
            {
				// cancel, no token
				if (IsWebUrl(uri.AbsoluteUri))
				{
					System.Diagnostics.Process.Start(uri.AbsoluteUri);
				}
				if( null != cancelBrowserDelegate )
				{
					cancelBrowserDelegate();
				}
			}
			else if (!String.IsNullOrEmpty(uri.AbsolutePath))
			{
                // Inside this branch, the logout page is not opened itself. The developer page is
                // opened instead, and then the dialog is cancelled.
                if (uri.AbsoluteUri == DAILYMOTION_URL_LOGOUT)
                {
                    // cancel, no token
                    System.Diagnostics.Process.Start(DAILYMOTION_URL_DEVELOPER);
                    if( null != cancelBrowserDelegate )
                    {
                        cancelBrowserDelegate();
                    }
                }
                else if ("/signup" == uri.AbsolutePath || uri.AbsoluteUri.Contains(@"~reset&") || uri.AbsoluteUri.ToLower().Contains(@"/forgot~rid"))
					{
                    if (IsWebUrl(uri.AbsoluteUri))
                    {
                        System.Diagnostics.Process.Start(uri.AbsoluteUri);
                    }
                    if( null != cancelBrowserDelegate )
					{
						cancelBrowserDelegate();
					}
				}
                else if (uri.AbsoluteUri == AuthorisationUrl)
                {
                    // the Cancel action leads back to the 'AuthorisationUrl'
                    // that we just refresh properly as user is already logged in
                    if (null != webBrowser)
                    {
                        // A complete refresh reloads the page and bypasses the cache, so the
                        // already logged-in session moves on past the login form.
                        webBrowser.Refresh(WebBrowserRefreshOption.Completely);
                    }
                }
                else if (uri.Query.Contains(QUERY_ERROR))
                {
                    // user has denied access
                    if (null != cancelBrowserDelegate )
					{
						cancelBrowserDelegate();
					}
				}
            }

            // Runs only for navigations whose query carries a code, which RequestAccessToken
            // then exchanges for a token.
            if (!String.IsNullOrEmpty(HttpUtility.ParseQueryString(uri.Query).Get(FRAGMENT_CODE)))
            {
                RequestAccessToken(uri.AbsoluteUri, closeBrowserDelegate);
            }
        }

        /// <summary>
        /// Does nothing for an empty URL, and then no delegate is called. For other URLs it either
        /// completes the login or closes the browser.
        /// </summary>
        public override void RequestAccessToken(string url, VoidDelegate closeBrowserDelegate)
		{
			if (!String.IsNullOrEmpty(url))
			{
                string accessToken = null;
				Uri uriOne = new Uri(DAILYMOTION_URL_REDIRECT);
				Uri uriTwo = new Uri(DAILYMOTION_URL_REDIRECT_ALT);
                // Only URLs on the redirect host are parsed for a code. Any other host leaves
                // accessToken null, which leads straight to closeBrowserDelegate.
                if ((uriOne.Authority == new Uri(url).Authority) || (uriTwo.Authority == new Uri(url).Authority))
                {
                    accessToken = ParseAccessToken(url);
                }

                if (!String.IsNullOrEmpty(accessToken))
				{
                    // accessToken here is the combined token from ParseAccessToken. Fetching the
                    // user both checks that token and supplies the names stored in the
                    // AccessToken.
                    GetUser(accessToken, (statusCode, responseDataType, responseData) =>
                    {
                        // create a combined token
                        if (HttpStatusCode.OK == statusCode)
                        {
                            DailymotionUser_Json user = responseData as DailymotionUser_Json;
                            // Stores the combined token encrypted with STREAMING_ENCRYPTION_KEY.
                            // OpenChannelUrl, OpenLiveStreamUrl and GetStatistics decrypt it again
                            // with the same key.
                            Common.AccessToken token = new Common.AccessToken(accessToken, null, user.userName, user.screenName, StreamingManager.STREAMING_ENCRYPTION_KEY);
                            if( null != AccessTokenCompleted )
						    {
							    AccessTokenCompleted(token);
						    }
                            // On a non-OK user lookup, neither AccessTokenCompleted nor
                            // closeBrowserDelegate is called.
                            if (null != closeBrowserDelegate)
                            {
                                closeBrowserDelegate();
                            }
                        }
                    });
				} 
				else if (null != closeBrowserDelegate)
				{
					closeBrowserDelegate();
				}
			}
        }

        /// <summary>
        /// Parses the access token.
        /// </summary>
        /// <returns>The access token.</returns>
        /// <param name="url">URL.</param>
        private string ParseAccessToken(string url)
        {
            // The value returned is a combined token built by CombineToken, not the bare access
            // token. It is null when the URL has no code, when the exchange fails or times out, or
            // when any exception is thrown.
            string accessToken = null;
            try
            {
                Uri uri = new Uri(url);
                string sCodeTemp = HttpUtility.ParseQueryString(uri.Query).Get(FRAGMENT_CODE);
                string sCode = sCodeTemp;
                if (!String.IsNullOrEmpty(sCode))
                {
                    bool bGotToken = false;
                    // The callback sets bGotToken whether or not the status is OK, so a failed
                    // exchange ends the wait at once instead of running to the timeout.
                    GetTokenFromCode(sCode, (statusCode, responseDataType, responseData) =>
                    {
                        if (HttpStatusCode.OK == statusCode)
                        {
                            DailymotionToken_Json data = responseData as DailymotionToken_Json;

                            // create a combined token
                            accessToken = CombineToken(data.accessToken, data.refreshToken);
                        }
                        bGotToken = true;
                    });
                    // Blocks the calling thread. It polls every millisecond until the callback has
                    // run or STREAMING_TIMEOUT_MS has passed. A response that arrives after the
                    // timeout still writes accessToken, but the method has already returned.
                    Stopwatch timeout = new Stopwatch();
                    timeout.Start();
                    while (true)
                    {
                        Thread.Sleep(1);
                        // Only wait 5 seconds for a response, then just leave
                        if (timeout.ElapsedMilliseconds >= STREAMING_TIMEOUT_MS)
                        {
                            break;
                        }
                        if (bGotToken)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            return accessToken;
        }

        /// <summary>
        /// Accepts only absolute URLs with an http or https scheme. Relative, malformed or
        /// other-scheme strings return false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Does nothing here. The user name and screen name are taken from GetUser in
        /// RequestAccessToken instead.
        /// </summary>
        protected override void RetrieveUserInfo(string combinedToken)
        {
        }

        /// <summary>
        /// Sends no request to revoke the token. It only reports completion.
        /// </summary>
        public override void LogoutUser(string accessToken, VoidDelegate logoutDelegate)
        {
			if( null != logoutDelegate )
			{
				logoutDelegate();
			}
        }

        /// <summary>
        /// Reuses the video named by existingStreamId, or creates a new live video when none is
        /// given. The shared delegate then takes the stream key and server URLs from the video's
        /// live_publish_url and live_ingests. On failure it first runs StopStreaming and then
        /// reports the API error message through the callback.
        /// </summary>
        public override void StartStreaming(string combinedToken, string existingStreamId, StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback)
        {
            Log.Instance.TraceIn(TRACE_CLASS_NAME, TRACE_METHOD_NAME_STARTSTREAMING);

            // Cleared before the request, so a failure leaves no stale id for StopStreaming or
            // GetStatistics.
            _sVideoId = "";

            ResponseResultDelegate getOrCreateChannelDelegate = (statusCode, responseDataType, responseData) =>
            {
                if (HttpStatusCode.OK == statusCode)
                {
                    string ansiStreamKey = "";
                    string ansiStreamUrl = "";
                    string ansiStreamServerUrl = "";
                    string utf8StreamKey = "";

                    DailymotionVideo_Json video = responseData as DailymotionVideo_Json;
                    // Saved before parsing, so StopStreaming can delete a newly created video even
                    // if the start is later abandoned.
                    _sVideoId = video.id;

                    // The key is the third path segment plus the query. For example, the path
                    // "/live/abc" with query "?x=1" has the segments "/", "live/" and "abc", which
                    // gives the key "abc?x=1". A path with fewer than three segments leaves the
                    // key and both URLs empty.
                    Uri streamServerUri = new Uri(video.livePublishUrl);
					if (streamServerUri.Segments.Length >= 3)
                    {
                        ansiStreamKey = streamServerUri.Segments[2] + streamServerUri.Query;
                        ansiStreamServerUrl = streamServerUri.Authority;
						if (null != video.liveIngests)
                        {
	                        int count = 0;
                            // The first ingest value replaces the publish URL's authority as the
                            // server URL, and the second becomes the stream URL. Any further
                            // values are ignored. With no ingests, the server URL stays the bare
                            // authority and the stream URL stays empty.
                            foreach(string ingestUrl in video.liveIngests.Values)
                            {
	                            if (0 == count)
	                            {
								    ansiStreamServerUrl = ingestUrl;
							    }
							    else if (1 == count)
							    {
								    ansiStreamUrl = ingestUrl;
							    }
							    else
							    {
								    break;
							    }
							    count++;
                            }
                        }
  
					}
                    Log.Instance.TraceLine(TraceLevel.Info, "AnsiStreamServerUrl = " + ansiStreamServerUrl);
                    Log.Instance.TraceLine(TraceLevel.Info, "AnsiStreamUrl = " + ansiStreamUrl);
                    if (null != callback)
                    {
                        // utf8StreamKey is always empty here. _sLastCombinedToken lets the caller
                        // pick up a token that was refreshed during these calls.
                        callback(statusCode, utf8StreamKey, ansiStreamServerUrl, ansiStreamUrl, ansiStreamKey, _sLastCombinedToken);
                    }
                }
                else
                {
                    // something went wrong: stop again!?...
                    StopStreaming(combinedToken, true, (statusCodeStop) =>
                    {
                        if (null != callback)
                        {
                            // Passes removeVideo as true, so a newly created video is deleted. A
                            // reused video is kept, because StopStreaming checks _bExistingVideo.
                            // The error message goes into the callback's stream-key argument slot.
                            DailymotionError_Json error = responseData as DailymotionError_Json;
                            callback(statusCode, error.details.message, "", "", "", _sLastCombinedToken);
                        }
                    });
                }
            };

            if (!String.IsNullOrEmpty(existingStreamId))
            {
                // Set before the request, so StopStreaming knows whether the video belongs to the
                // caller even if the request fails.
                _bExistingVideo = true;
                GetVideo(combinedToken, existingStreamId, true, getOrCreateChannelDelegate);
            }
            else
            {
                _bExistingVideo = false;
                AddLiveVideo(combinedToken, tags, getOrCreateChannelDelegate);
            }
            Log.Instance.TraceOut(TRACE_CLASS_NAME, TRACE_METHOD_NAME_STARTSTREAMING);
            return;
        }

        /// <summary>
        /// Takes and clears the video id and the existing-video flag before doing anything else, so
        /// a second call finds nothing to delete. Only a video created by AddLiveVideo is deleted.
        /// In every other case OK is reported at once without a request. removeVideo is not
        /// consulted.
        /// </summary>
        public override void StopStreaming(string combinedToken, bool removeVideo, HttpStatusDelegate callback)
        {
            Log.Instance.TraceIn(TRACE_CLASS_NAME, TRACE_METHOD_NAME_STOPSTREAMING);
            string tempVideoId = _sVideoId;
            _sVideoId = "";
			
            bool existingVideo = _bExistingVideo;
            _bExistingVideo = false;
            if (existingVideo || String.IsNullOrEmpty(tempVideoId))
            {
                if (null != callback)
                {
                    callback(System.Net.HttpStatusCode.OK);
                }
            }
            else
            {
                DeleteVideo(combinedToken, tempVideoId, (statusCode, resonseDataType, responseData) =>
                {
                    if (null != callback)
                    {
                        callback(statusCode);
                    }
                });
            }
            Log.Instance.TraceOut(TRACE_CLASS_NAME, TRACE_METHOD_NAME_STOPSTREAMING);
        }
		
		/// <summary>
		/// Needs no API call, because the video is already live once it is created. It reports OK
		/// right away.
		/// </summary>
		public override void SetStreamingLive(Obvoto.BaseClasses.HttpStatusDelegate callback )
		{
		    Log.Instance.TraceIn(TRACE_CLASS_NAME, TRACE_METHOD_NAME_SETSTREAMINGLIVE);
            if (null != callback )
			{
                callback(System.Net.HttpStatusCode.OK);
            }
            Log.Instance.TraceOut(TRACE_CLASS_NAME, TRACE_METHOD_NAME_SETSTREAMINGLIVE);
        }

        /// <summary>
        /// Returns channel ids mapped to their names. These keys are the values that AddLiveVideo
        /// and UpdateVideo send as the "channel" parameter through tags.CategoryId. On a non-OK
        /// status the result is an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetVideoCategories(string combinedToken)
        {
            Dictionary<string, string> resultsDict= new Dictionary<string, string>  { };

            bool bGotChannels = false;
            GetChannels(combinedToken, (statusCode, responseDataType, responseData) =>
            {
                if (HttpStatusCode.OK == statusCode)
                {
                    Dictionary<string, string> channelsDict = new Dictionary<string, string>();
                    foreach (DailymotionChannel_Json channel in (responseData as DailymotionChannellist_Json).channels)
                    {
                        // Dictionary.Add throws if two channels share an id.
                        channelsDict.Add(channel.id, channel.name);
                    }
                    // The whole dictionary is swapped in only after it is complete, so a caller
                    // that times out never sees a half-filled one.
                    resultsDict = channelsDict;
                }
                bGotChannels = true;
            });
			
			      Stopwatch timeout = new Stopwatch();
			      timeout.Start();
			      while(true)
			      {
                int timerResolution = 1;
                Thread.Sleep(timerResolution);
				        // Blocks the calling thread until the channels arrive or
				        // STREAMING_TIMEOUT_MS passes. On timeout, an empty dictionary is
				        // returned and a late callback fills a separate one.
				        if (timeout.ElapsedMilliseconds >= Obvoto.BaseClasses.Streaming.StreamingManager.STREAMING_TIMEOUT_MS)
				        {
					        break;
				        }
				        if (true == bGotChannels)
				        {
					        break;
				        }
			      }
			      timeout.Stop();

            return resultsDict;
        }

        /// <summary>
        /// Always reports true. Every account can take a live video, so no channel lookup is done.
        /// </summary>
        public override void HasChannel(string combinedToken, BoolDelegate callback)
        {
            if( null != callback )
            {
                callback(true);
            }
        }

        public override void OpenChannelUrl(Common.AccessToken accessToken)
        {
            Log.Instance.TraceIn(TRACE_CLASS_NAME, TRACE_METHOD_NAME_OPENCHANNELURL);
            // Decrypting gives the combined token that GetUser expects. The user's profile URL is
            // then opened if it is an http(s) address, and failures to launch are ignored.
            string sToken = accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY);
            GetUser(sToken, (statusCode, responseDataType, responseData) =>
            {
                if (HttpStatusCode.OK == statusCode)
                {
                    DailymotionUser_Json user = responseData as DailymotionUser_Json;
                    string url = user.url;

                    if (IsWebUrl(url))
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(url);
	                    }
	                    catch
	                    {
	                    }
                    }
                }
            });
            Log.Instance.TraceOut(TRACE_CLASS_NAME, TRACE_METHOD_NAME_OPENCHANNELURL);
        }

        public override void OpenLiveStreamUrl(Common.AccessToken accessToken)
        {
            Log.Instance.TraceIn(TRACE_CLASS_NAME, TRACE_METHOD_NAME_OPENLIVESTREAMURL);
            // Reads the id once. When no stream is active, nothing is requested or opened.
            string tempVideoId = _sVideoId;
            if(!String.IsNullOrEmpty(tempVideoId))
            {
	            string sToken = accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY);
                GetVideo(sToken, tempVideoId, true, (statusCode, responseDataType, responseData) =>
                {
                    if (HttpStatusCode.OK == statusCode)
                    {
                        DailymotionVideo_Json video = responseData as DailymotionVideo_Json;
                        string url = video.url;

                        if (IsWebUrl(url))
                        {
                            try
                            {
                                System.Diagnostics.Process.Start(url);
			                }
			                catch
			                {
			                }
                        }
                    }
                });
            }
            Log.Instance.TraceOut(TRACE_CLASS_NAME, TRACE_METHOD_NAME_OPENLIVESTREAMURL);
        }

        public override void OpenLiveStreamDashboardUrl(Common.AccessToken accessToken)
        {
        }


        /// <summary>
        /// Pushes the current tags to the active video. The null delegate discards the result, and
        /// userName is not sent.
        /// </summary>
        public override void UpdateChannel(string userName, string combinedToken, StreamingTags tags)
        {
            Log.Instance.TraceIn(TRACE_CLASS_NAME, TRACE_METHOD_NAME_UPDATECHANNEL);
            UpdateVideo(combinedToken, _sVideoId, tags, null);
            Log.Instance.TraceOut(TRACE_CLASS_NAME, TRACE_METHOD_NAME_UPDATECHANNEL);
        }

        /// <summary>
        /// Reports the view count only when a stream is active and the audience is above zero. For
        /// example, an audience of 12 calls back with numViews 12, while 0 produces no callback at
        /// all.
        /// </summary>
        public override void GetStatistics(Common.AccessToken accessToken, StreamingStatisticsDelegate callback)
        {
            if (!String.IsNullOrEmpty(_sVideoId))
            {
                string token = accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY);
                // Logging is turned off for this request, unlike most other calls, so repeated
                // statistics requests do not fill the log.
                GetVideo(token, _sVideoId, false, (statusCode, responseDataType, responseData) => 
                {
                    if (HttpStatusCode.OK == statusCode)
                    {
                        DailymotionVideo_Json video = responseData as DailymotionVideo_Json;
                        if( null != video.audience && null != callback )
                        {
                            StreamingStatistics stats = new StreamingStatistics();
                            // Convert.ToInt32 handles whichever numeric or string form the JSON
                            // audience value took. A value that does not fit throws inside the
                            // callback.
                            stats.numViews = System.Convert.ToInt32(video.audience);
                            if(stats.numViews > 0)
                            {
                              callback(stats);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Lists the account's live videos, newest first, as StreamingLiveEvent entries. The
        /// callback always runs, with an empty list when the request fails.
        /// </summary>
        public void GetUpcomingLiveEvents(string combinedToken, LiveEventsDelegate callback)
        {
            GetLiveVideos(combinedToken, (statusCode, responseDataType, responseData) => 
            {
                List<StreamingLiveEvent> results = new List<StreamingLiveEvent>();

                if (HttpStatusCode.OK == statusCode)
                {
                    foreach (DailymotionVideo_Json video in (responseData as DailymotionVideolist_Json).videos)
                    {
                        DateTime startDateTimeUTC = DateTime.MinValue;
                        DateTime endDateTimeUTC   = DateTime.MinValue;
                        if (null != video.startTime)
                        {
                            long startTimeEpoch = 0;
                            // Start and end times arrive as Unix epoch seconds. A missing, zero or
                            // non-numeric value leaves DateTime.MinValue in place as the marker
                            // for no time.
                            Int64.TryParse(video.startTime.ToString(), out startTimeEpoch);
                            if (startTimeEpoch > 0)
                            {
                                startDateTimeUTC = Obvoto.BaseClasses.Common.UnixEpochToDateTime(startTimeEpoch);
                            }
                        }
                        if (null != video.endTime)
                        {
                            long endTimeEpoch = 0;
                            Int64.TryParse(video.endTime.ToString(), out endTimeEpoch);
                            if (endTimeEpoch > 0)
                            {
                                endDateTimeUTC = Obvoto.BaseClasses.Common.UnixEpochToDateTime(endTimeEpoch);
                            }
                        }
						
                        // Every event gets the type NotSet and false for both flags, whatever the
                        // video's status or mode.
                        StreamingLiveEvent liveEvent = new StreamingLiveEvent(video.id, video.title, StreamingDestinationType.NotSet, video.description, startDateTimeUTC, endDateTimeUTC, false, false);
                        results.Add(liveEvent);
                    }
                }
                if (null != callback)
                {
                    callback(results);
                }
            });
        }

        /// <summary>
        /// Standard OAuth 2 authorization-code exchange. redirect_uri must equal the value that was
        /// embedded in AuthorisationUrl, or the server rejects the code.
        /// </summary>
        private void GetTokenFromCode(string code, ResponseResultDelegate responseDelegate)
        {
            RestRequest request = new RestRequest { Path = "oauth/token", Method = WebMethod.Post };
            request.AddParameter("grant_type", "authorization_code");
            // Same constant as the next parameter built in the constructor.
            request.AddParameter("redirect_uri", DAILYMOTION_URL_REDIRECT);
            request.AddParameter("client_id", _sClientId);
            request.AddParameter("client_secret", _sClientSecret);
            request.AddParameter("code", code);
            SendRequest(DAILYMOTION_API_AUTHORITY, request, null, typeof(DailymotionToken_Json), true, responseDelegate);
        }

        private void GetTokenFromRefreshToken(string refreshToken, bool enableLogging, ResponseResultDelegate responseDelegate)
        {
            RestRequest request = new RestRequest { Path = "oauth/token", Method = WebMethod.Post };
            request.AddParameter("grant_type", "refresh_token");
            request.AddParameter("client_id", _sClientId);
            request.AddParameter("client_secret", _sClientSecret);
            request.AddParameter("refresh_token", refreshToken);
            // Posts to the API authority, so the token endpoint path is resolved against it.
            SendRequest(DAILYMOTION_API_AUTHORITY, request, null, typeof(DailymotionToken_Json), enableLogging, responseDelegate);
        }

        /// <summary>
        /// Requests only the four fields that DailymotionUser_Json maps. It is used for token
        /// validation, for login and for opening the channel page.
        /// </summary>
        private void GetUser(string combinedToken, ResponseResultDelegate responseDelegate)
        {
            RestRequest request = new RestRequest { Path = "/me" };
            request.AddParameter("fields", "id,url,username,screenname");
            SendAuthorizedRequest(combinedToken, DAILYMOTION_API_AUTHORITY, request, typeof(DailymotionUser_Json), true, responseDelegate);
        }

        /// <summary>
        /// Sent through SendRequest without an access token, so no refresh retry happens. Results
        /// are sorted by channel name.
        /// </summary>
        private void GetChannels(string combinedToken, ResponseResultDelegate responseDelegate)
        {
            RestRequest request = new RestRequest { Path = "/channels" };
            request.AddParameter("fields", "id,name");
            request.AddParameter("sort", "name");
            SendRequest(DAILYMOTION_API_AUTHORITY, request, null, typeof(DailymotionChannellist_Json), true, responseDelegate);
        }

        /// <summary>
        /// Fetches the user's own videos filtered to live ones, newest first, with the same field
        /// list as a single video.
        /// </summary>
        private void GetLiveVideos(string combinedToken, ResponseResultDelegate responseDelegate)
        {
            RestRequest request = new RestRequest { Path = "/me/videos" };
            request.AddParameter("fields", DAILYMOTION_FIELDS_VIDEOS);
            request.AddParameter("filters", "live");
            request.AddParameter("sort", "recent");
            SendAuthorizedRequest(combinedToken, DAILYMOTION_API_AUTHORITY, request, typeof(DailymotionVideolist_Json), true, responseDelegate);
        }

        /// <summary>
        /// Creates a published live video with a fixed title. Privacy is "private" only for
        /// StreamingPrivacy.Private and "public" for every other value. Optional tags are sent only
        /// when they are non-empty, so the server defaults apply to the rest.
        /// </summary>
        private void AddLiveVideo(string combinedToken, StreamingTags tags, ResponseResultDelegate responseDelegate)
        {
            RestRequest request = new RestRequest { Path = "/videos", Method = WebMethod.Post };
            request.AddParameter("fields", DAILYMOTION_FIELDS_VIDEOS);
            request.AddParameter("title", "Live Broadcast From Obvoto Game Capture HD");
            request.AddParameter("published", "true");
            request.AddParameter("privacy", tags.Privacy == StreamingPrivacy.Private ? "private" : "public");
            if (!String.IsNullOrEmpty(tags.Status))      request.AddParameter("status", tags.Status);
            if (!String.IsNullOrEmpty(tags.Description)) request.AddParameter("description", tags.Description);
            if (!String.IsNullOrEmpty(tags.Tags))        request.AddParameter("tags", tags.Tags);
            if (!String.IsNullOrEmpty(tags.CategoryId))  request.AddParameter("channel", tags.CategoryId);
            if (!String.IsNullOrEmpty(tags.Language))    request.AddParameter("language", tags.Language);
            // Asks for the live broadcast to be recorded. See _bRecordStream.
            if (_bRecordStream)
            {
                request.AddParameter("recorded", "true");
            }
            SendAuthorizedRequest(combinedToken, DAILYMOTION_API_AUTHORITY, request, typeof(DailymotionVideo_Json), true, responseDelegate);
        }

        /// <summary>
        /// Same optional-tag rules as AddLiveVideo, without a title, published flag or recording
        /// flag. Posting to the video's path updates it in place.
        /// </summary>
        private void UpdateVideo(string combinedToken, string videoId, StreamingTags tags, ResponseResultDelegate responseDelegate)
        {
            RestRequest request = new RestRequest { Path = "/videos/" + videoId, Method = WebMethod.Post };
            request.AddParameter("fields", DAILYMOTION_FIELDS_VIDEOS);
            request.AddParameter("privacy", tags.Privacy == StreamingPrivacy.Private ? "private" : "public");
			if (!String.IsNullOrEmpty(tags.Status))      request.AddParameter("status", tags.Status);
            if (!String.IsNullOrEmpty(tags.Description)) request.AddParameter("description", tags.Description);
            if (!String.IsNullOrEmpty(tags.Tags))        request.AddParameter("tags", tags.Tags);
            if (!String.IsNullOrEmpty(tags.CategoryId))  request.AddParameter("channel", tags.CategoryId);
            if (!String.IsNullOrEmpty(tags.Language))    request.AddParameter("language", tags.Language);
            SendAuthorizedRequest(combinedToken, DAILYMOTION_API_AUTHORITY, request, typeof(DailymotionVideo_Json), true, responseDelegate);
        }

        /// <summary>
        /// enableLogging is passed through to both the first attempt and any refresh retry.
        /// </summary>
        private void GetVideo(string combinedToken, string videoId, bool enableLogging, ResponseResultDelegate responseDelegate)
        {
            RestRequest request = new RestRequest { Path = "/videos/" + videoId };
            request.AddParameter("fields", DAILYMOTION_FIELDS_VIDEOS);
            SendAuthorizedRequest(combinedToken, DAILYMOTION_API_AUTHORITY, request, typeof(DailymotionVideo_Json), enableLogging, responseDelegate);
        }

        /// <summary>
        /// responseType is null, so a successful delete delivers null data and a null type.
        /// </summary>
        private void DeleteVideo(string combinedToken, string videoId, ResponseResultDelegate responseDelegate)
		{
            RestRequest request = new RestRequest { Path = "/videos/" + videoId, Method = WebMethod.Delete };
            SendAuthorizedRequest(combinedToken, DAILYMOTION_API_AUTHORITY, request, null, true, responseDelegate);
        }

        /// <summary>
        /// Splits the combined token, sends the request and, on any non-OK status, not only 401,
        /// exchanges the refresh token once and resends. The retry's result goes straight to
        /// responseDelegate without a further refresh. If the refresh itself fails, its error is
        /// delivered.
        /// </summary>
        private void SendAuthorizedRequest(string combinedToken, string baseUrl, RestRequest request, Type responseType, bool enableLogging, ResponseResultDelegate responseDelegate)
        {
            string accessToken = "";
            string refreshToken = "";
            ParseCombinedToken(combinedToken, out accessToken, out refreshToken);

            SendRequest(baseUrl, request, accessToken, responseType, enableLogging, (statusCode1,  responseDataType1, responseData1) =>
            {
                if (HttpStatusCode.OK == statusCode1)
                {
                    if (null != responseDelegate)
                    {
					    responseDelegate(statusCode1, responseDataType1, responseData1);
                    }
                    return;
                }

                // The refresh token comes from the caller's combined token. A refresh token
                // returned earlier is kept only in _sLastCombinedToken and is not reused here.
                GetTokenFromRefreshToken(refreshToken, enableLogging, (statusCode2,  responseDataType2, responseData2) =>
                {
                    if (HttpStatusCode.OK == statusCode2)
                    {
                        // store new access token

                        DailymotionToken_Json json = responseData2 as DailymotionToken_Json;
                        accessToken = json.accessToken;
                        // Keeps the renewed pair so StartStreaming can hand it back to the caller.
                        // Other callers do not see it directly.
                        _sLastCombinedToken = CombineToken(json.accessToken, json.refreshToken);

                        // The same RestRequest is sent again. The access token lives on the
                        // RestClient, and SendRequest builds a new client carrying the new token.
                        SendRequest(baseUrl, request, accessToken, responseType, enableLogging, responseDelegate);
                    }
                    else if (null != responseDelegate)
                    {
                        responseDelegate(statusCode2, responseDataType2, responseData2);
                    }
                });
            });
        }

        /// <summary>
        /// Creates a fresh RestClient for each call and adds the access token as an access_token
        /// parameter when one is given. The request is started with BeginRequest. In the callback
        /// the body is parsed into responseType on OK, or into DailymotionError_Json otherwise.
        /// When the response is null, responseDelegate is not called at all.
        /// </summary>
        private void SendRequest(string baseUrl, RestRequest request, string accessToken, Type responseType, bool enableLogging, ResponseResultDelegate responseDelegate)
        {
            // create rest client
            RestClient client = new RestClient();
            client.Authority = baseUrl;

            if (null != accessToken && accessToken.Length > 0)
            {
                client.AddParameter("access_token", accessToken);
            }

            // send rest request
            client.BeginRequest(request, new RestCallback((request1, response, dummy) =>
            {
                // TraceInit and TraceTerminate bracket the callback so its log lines are set up
                // and closed for this callback.
                Log.Instance.TraceInit();
                
                // extract result data
                HttpStatusCode statusCode = HttpStatusCode.InternalServerError;
                // The defaults are a 500 status and the message "Operation failed". They are what
                // gets delivered when nothing better can be parsed.
                DailymotionError_Json error = new DailymotionError_Json();
                error.details.code = (int)statusCode;
                error.details.message = "Operation failed";

                object data = null;
                Type dataType = typeof(DailymotionError_Json);
                // A null response skips the whole block, including disposal and delivery.
                if (null != response)
                {
                    // get http status code
                    statusCode = response.StatusCode;
                    if (HttpStatusCode.OK == statusCode)
                    {
                       if( enableLogging )
                       {
                            Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, "HTTP Response is OK");
                        }
                        // HTTP OK indicates successfull request, so parse result data into response object
                        try
                        {
                            // With no responseType, as in DeleteVideo, data and dataType both end
                            // up null, which marks a success with no body.
                            if (null != responseType)
                            {
                                data = JsonConvert.DeserializeObject(response.Content, responseType);
                            }
                            // ReSharper disable once RedundantCast
                            dataType = responseType as Type;    // use type of null too
                        }
                        catch (Exception e)
                        {
                            // If deserialization throws, dataType is never reassigned from
                            // DailymotionError_Json. The error object, now holding the exception
                            // message, is delivered with a 500 status.
                            if(enableLogging)
                            {
                                Log.Instance.TraceLine(TraceLevel.Error, "Failed to parse server response with exception: " + e.Message);
                            }
                            error.details.message = e.Message;
                            statusCode = HttpStatusCode.InternalServerError;
                        }
                    }
                    else
                    {
                        // HTTP Error indicates unsuccessfull request, so try to parse error response
                        // otherwise, just use the status code 
                        error.details.code = (int)statusCode;
                        // The error body is parsed only when logging is on. With logging off, the
                        // pre-filled error is delivered with its code set to the actual HTTP
                        // status and the default message.
                        if(enableLogging)
                        {
                            Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, "ERROR HTTP Status Code = " + ((int)statusCode) +": Failed to request to " + baseUrl);

                            if (null != response.Content)
                            {
                                try
                                {
                                    // This may replace the pre-filled error with an object whose
                                    // details are empty. A null result keeps the pre-filled
                                    // error, which is what then gets delivered.
                                    error = JsonConvert.DeserializeObject<DailymotionError_Json>(response.Content) ?? error;
                                }
		                        catch
		                        {
                                }
                                if (null != error)
                                {
                                    Log.Instance.TraceLine(TraceLevel.Error, "    .error.code    = " + error.details.code + "    .error.message = " + error.details.message + "    .error.type    = " + error.details.type);
                                }
                            }
                        }
                    }

                    // Disposed before delivery, so delegates receive only the parsed object and
                    // never the raw response.
                    response.Dispose();

                    // deliver the response
                    if (null != responseDelegate)
                    {
                        // An error object is delivered whenever dataType is still the error type,
                        // whether after an HTTP error or after a parse failure. In every other
                        // case the parsed data is delivered, even when it is null.
                        responseDelegate(statusCode, dataType, dataType == typeof(DailymotionError_Json) ? error : data);
                    }
                }

                Log.Instance.TraceTerminate();
            }));
        }
    }
}
