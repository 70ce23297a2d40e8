/*
 * Wraps the streaming service's REST API: a password-grant token request, channel listing and
 * creation, one-time streaming keys, a viewer-count query, and mapping of error responses to an
 * HTTP status plus UstreamErrorCode. The channel list does double duty: ValidateAccessToken treats
 * a non-empty list as proof that a token works, and GetChannel searches it by id for
 * StartStreaming and OpenChannelUrl. Stored accounts are Common.AccessToken objects whose
 * decrypted key is the access token and whose decrypted secret is the channel id, both encrypted
 * with STREAMING_ENCRYPTION_KEY. StartStreaming needs SelectedAccount set first, then chains
 * channel lookup, key retrieval and a reachability check before reporting the broadcast URLs with
 * the key appended. ValidateAccessToken, StartStreaming, GetStatistics and OpenChannelUrl do their
 * work in BackgroundWorker DoWork handlers off the caller's thread, while the stop, live, logout
 * and channel-check hooks answer through their callbacks at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using Obvoto.BaseClasses.Streaming;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

/*
 * A helper class for interacting wiith the Ustream API
 */
namespace Obvoto.BaseClasses.Streaming.Ustream
{
    /// <summary>
    /// StreamingManager implementation for the service; HTTP calls are synchronous inside their
    /// methods and use WebClientTimeOut with HttpTimeoutMsec.
    /// </summary>
    public class UstreamManager : StreamingManager
    {
        #region UrlsAndSettings

        /// <summary>
        /// Copy of the client id handed to the constructor, which also passes it to the base class.
        /// </summary>
        private string ClientId = "";
   
        /// <summary>
        /// Token endpoint; GetAuthorizationToken POSTs url-encoded form data here and reads
        /// access_token from the JSON reply.
        /// </summary>
        private static readonly string UstreamOAuthUrl = "https://api.ustream.tv/oauth2/token.json";

        /// <summary>
        /// Shared endpoint for two verbs: GetChannels issues a GET on it to list channels,
        /// CreateChannel POSTs a title to it.
        /// </summary>
        private static readonly string UstreamApiUrl = "https://api.ustream.tv/foo/";
        /// <summary>
        /// Composite format string; RetrieveOneTimeKey fills {0} with the channel id, e.g. id 42
        /// gives ".../channel/42/key".
        /// </summary>
        private static readonly string UstreamKeyUrl = "https://api.ustream.tv/foo/channel/{0}/key";

        /// <summary>
        /// Applied to every WebClientTimeOut in this class and to the reachability check in
        /// StartStreaming.
        /// </summary>
        public static readonly int HttpTimeoutMsec = 2500; // 2.5 seconds

        /// <summary>
        /// Error code in case of failure
        /// Source: https://developers.ustream.tv/documentation/first-live-using-rest-api
        /// </summary>
        public enum UstreamErrorCode
        {
            /// <summary>
            /// Nothing wrong
            /// </summary>
            None,

            /// <summary>
            /// Your request had a syntax error. 
            /// Include the appropriate authorization headers and check the syntax of your POST/PUT data.
            /// </summary>
            InvalidRequest,
            
            /// <summary>
            /// Your client was not recognized, or a clientSecret was supplied with a public Client ID.
            /// Check your client credentials, and refer to our OAuth guide for information on appropriate grant types for your case.
            /// </summary>
            InvalidClient,
            
            /// <summary>
            /// The credentials you provided were not valid, including username, password and oauth redirect URI.
            /// </summary>
            InvalidCredentials,
            
            /// <summary>
            /// Your oauth token is invalid or expired.
            /// </summary>
            InvalidToken,
            
            /// <summary>
            /// We're having an internal issue. If the problem persists, send our team an email with your details and what you were trying to accomplish.
            /// </summary>
            ServerError,
            
            /// <summary>
            /// The authenticated user does not own the target resource.
            /// </summary>
            LackOfOwnerShip,
            
            /// <summary>
            /// The target resource can't be found.
            /// </summary>
            NotFound,

            /// <summary>
            /// Channel with given name already exists
            /// </summary>
            ChannelAlreadyExists,

            /// <summary>
            /// Input validation error
            /// </summary>
            InputValidationError,

            /// <summary>
            /// Not defined
            /// </summary>
            Unknown
        }

        #endregion

        #region serializable objects

        /// <summary>
        /// Token reply shape; only AccessToken is read, by GetAuthorizationToken.
        /// </summary>
        private class UstreamTokenJson
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }

            [JsonProperty("token_type")]
            public string TokenType { get; set; }
        }

        /// <summary>
        /// One channel as deserialized by GetChannels from each entry of the "channels" object.
        /// </summary>
        public class UstreamChannelJson
        {
            [JsonProperty("@default")]
            public bool Default;

            /// <summary>
            /// Compared with exact, case-sensitive string equality in GetChannel against the
            /// channel id stored as an account's secret.
            /// </summary>
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            /// <summary>
            /// Opened by OpenChannelUrl and probed for reachability by StartStreaming before URLs
            /// are handed out.
            /// </summary>
            [JsonProperty("url")]
            public string ChannelUrl { get; set; }

            [JsonProperty("tiny_url")]
            public string TinyUrl { get; set; }

            /// <summary>
            /// StartStreaming treats index 0 as the primary ingest URL and index 1, when present,
            /// as the backup; further entries are ignored.
            /// </summary>
            [JsonProperty("broadcast_urls")]
            public List<string> BroadcastUrls { get; set; }

            [JsonProperty("status")]
            public string Status { get; set; }
        }

        /// <summary>
        /// Reply to channel creation; CreateChannel only checks that the "channel" object is
        /// present, not its contents.
        /// </summary>
        public class UstreamChannelResponseJson
        {
            [JsonProperty("channel")]
            public UstreamChannelJson Channel { get; set; }
        }

        /// <summary>
        /// Reply of the key endpoint, holding the one-time key appended to broadcast URLs.
        /// </summary>
        private class UstreamStreamingKeyJson
        {
            [JsonProperty("streaming_key")]
            public string StreamingKey { get; set; }

            /// <summary>
            /// Returns the bare key so the object can be passed straight to BuildStreamingUrl.
            /// </summary>
            public override string ToString()
            {
                return StreamingKey;
            }
        }

        /// <summary>
        /// Error body carried by failed responses; ParseWebException maps its "error" string onto
        /// UstreamErrorCode.
        /// </summary>
        private class UstreamError
        {
            [JsonProperty("error")]
            public string Error { get; set; }
        }

        #endregion

        public override Size LoginFormSize
        {
            get { return new System.Drawing.Size(10, 10); }
        }

        /// <summary>
        /// Both open flags are true, and OpenLiveStreamUrl forwards to OpenChannelUrl, so both open
        /// the same channel page.
        /// </summary>
        public override bool CanOpenChannelUrl
        {
            get { return true; }
        }

        public override bool CanOpenLiveStreamUrl
        {
            get { return true; }
        }

        /// <summary>
        /// Account used by StartStreaming and GetStatistics, both of which stop early while it is
        /// null; StartStreaming reads its secret as the channel id and its key as the key reported
        /// to the callback.
        /// </summary>
        Common.AccessToken selectedAccount;
        public Common.AccessToken SelectedAccount { get { return selectedAccount; } set { selectedAccount = value; } }

        public override bool SuppressCookiePersist
        {
            get { return false; }
        }

        public override bool EndBrowserSession
        {
            get { return true; }
        }

        /// <summary>
        /// Keeps its own copy of the client id besides handing both credentials to the base
        /// constructor.
        /// </summary>
        public UstreamManager(string clientId, string clientSecret)
            : base(clientId, clientSecret)
        {
            this.ClientId = clientId;
        }

        /// <summary>
        /// Validation means "GetChannels returned OK", which needs at least one parsed channel, so
        /// a working token for an account with no channels reports false. With a null delegate no
        /// request is made at all.
        /// </summary>
        public override void ValidateAccessToken(string accessToken, BoolDelegate accessGrantedDelegate)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                Log.Instance.TraceInit();
                Log.Instance.TraceIn();

                // If any channels were returned, validation was successfull
                if (accessGrantedDelegate != null)
                {
                    UstreamErrorCode errorCode;
                    HttpStatusCode statusCode;
                    // The returned list is discarded; only the status code decides the outcome.
                    GetChannels(accessToken, out statusCode, out errorCode);
                    if (statusCode == HttpStatusCode.OK)
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "Validation of authorization token successfull");
                        accessGrantedDelegate(true);
                    }
                    else
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, "Validation of authorization token not successfull");
                        accessGrantedDelegate(false);
                    }
                }
                
                Log.Instance.TraceOut();
                Log.Instance.TraceTerminate();
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Browser-based login hooks are no-ops here; the token request this class makes is
        /// GetAuthorizationToken's password grant.
        /// </summary>
        public override void HandleWebbrowserNavigated(Uri uri, WebBrowser webBrowser, string logoutUrl, VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate)
        {
            // Do Nothing
        }

        public override void RequestAccessToken(string url, VoidDelegate closeBrowserDelegate)
        {
            // Do Nothing
        }

        protected override void RetrieveUserInfo(string accessToken)
        {
            // Do Nothing
        }

        /// <summary>
        /// Stores key and secret encrypted with STREAMING_ENCRYPTION_KEY; OpenChannelUrl later
        /// decrypts the key as the access token and the secret as the channel id, so the secret
        /// passed here must be the channel id.
        /// </summary>
        public void UpdateToken(Common.AccessToken token, string key, string secret, string name, string displayName)
        {
            token.UpdateAccessToken(key, secret, name, displayName, STREAMING_ENCRYPTION_KEY);
        }

        /// <summary>
        /// Nothing is revoked on the server; the delegate is called synchronously so the caller can
        /// continue.
        /// </summary>
        public override void LogoutUser(string accessToken, VoidDelegate logoutDelegate)
        {
            // no direct way for "log out"
            // "log out" will happen when access token is removed from settings
            
            if (logoutDelegate != null)
                logoutDelegate();
        }

        #region StreamingKey

        /// <summary>
        /// Each failure reports its own status and message with empty URLs: Unauthorized without
        /// SelectedAccount, Gone when the stored channel is not found, NotFound when it has no
        /// broadcast URLs or no key is returned, and the probe's status when the channel URL is
        /// unreachable. On success the callback gets OK, primary URL, backup URL (empty if none),
        /// the decrypted account key, and the accessToken argument.
        /// </summary>
        public override void StartStreaming(string accessToken, string existingStreamId, StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                Log.Instance.TraceInit();
                Log.Instance.TraceIn();

                // Without SelectedAccount there is no channel id to look up, so the flow stops
                // before any request.
                if (this.SelectedAccount == null) {
                    if (callback != null) callback(HttpStatusCode.Unauthorized, "not ready", "", "", "", "");

                    Log.Instance.TraceLine(TraceLevel.Error, "Not ready - no login data");
                    Log.Instance.TraceOut();
                    Log.Instance.TraceTerminate();

                    return;
                }

                // Retrieve channel to get the value for "broadcast_urls"
                UstreamChannelJson ustreamChannelJson = GetChannel(accessToken, this.SelectedAccount.DecryptSecrect(STREAMING_ENCRYPTION_KEY));
                if (ustreamChannelJson == null)
                {
                    if (callback != null) callback(HttpStatusCode.Gone, "login data not found", "", "", "", "");
                    Log.Instance.TraceLine(TraceLevel.Error, "login data not found");
                    Log.Instance.TraceOut();
                    Log.Instance.TraceTerminate();

                    return;
                }

                // A channel without broadcast URLs cannot be streamed to, so the key request is
                // skipped.
                if (ustreamChannelJson.BroadcastUrls == null || ustreamChannelJson.BroadcastUrls.Count <= 0)
                {
                    if (callback != null) callback(HttpStatusCode.NotFound, "broadcast URLs not found", "", "", "", "");
                    Log.Instance.TraceLine(TraceLevel.Error, "broadcast URLs not found");
                    Log.Instance.TraceOut();
                    Log.Instance.TraceTerminate();

                    return;
                }

                // Request a valid one-time streaming key for RTMP Url
                UstreamStreamingKeyJson ustreamStreamingKeyJson = RetrieveOneTimeKey(accessToken, ustreamChannelJson.Id);
                if (ustreamStreamingKeyJson == null)
                {
                    if (callback != null) callback(HttpStatusCode.NotFound, "RTMP Url not found", "", "", "", "");

                    Log.Instance.TraceLine(TraceLevel.Error, "RTMP Url not found");
                    Log.Instance.TraceOut();
                    Log.Instance.TraceTerminate();

                    return;
                }

                // Check, whether RTMP server is available or not
                Common.ConnectionAvailableAsync(ustreamChannelJson.ChannelUrl, HttpTimeoutMsec, delegate(System.Net.HttpStatusCode statusAvailable)
                {
                    // Any status other than OK, including timeouts reported by the probe, is
                    // passed on to the caller unchanged.
                    if (HttpStatusCode.OK != statusAvailable)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, "RTMP Url not available");

                        if (callback != null)
                        {
                            callback(statusAvailable, "RTMP Url not available", "", "", "", "");
                        }
                    }
                    else
                    {
                        string composedUrl = BuildStreamingUrl(ustreamChannelJson.BroadcastUrls[0], ustreamStreamingKeyJson.ToString());
                        string composedUrlBackUp = "";
                        // With a single broadcast URL the backup stays an empty string rather than
                        // null.
                        if (ustreamChannelJson.BroadcastUrls.Count >= 2)
                        {
                            composedUrlBackUp = BuildStreamingUrl(ustreamChannelJson.BroadcastUrls[1], ustreamStreamingKeyJson.ToString());
                        }
                        // The key given to the callback is the account's stored key, decrypted
                        // here, not the one-time streaming key already embedded in the URLs.
                        string unencryptedKey = this.SelectedAccount.DecryptKey(STREAMING_ENCRYPTION_KEY);

                        Log.Instance.TraceLine(TraceLevel.Info, "RTMP URL: {0}", ustreamChannelJson.BroadcastUrls[0]);
                        Log.Instance.TraceLine(TraceLevel.Info, "RTMP Target Type Backup URL: {0}", ustreamChannelJson.BroadcastUrls.Count >= 2 ? ustreamChannelJson.BroadcastUrls[1] : "");
                        if (null != callback) {
                            callback(HttpStatusCode.OK, "", composedUrl, composedUrlBackUp, unencryptedKey, accessToken);
                        }
                    }

                    // The trace bracket opened at the start of DoWork is closed here on both
                    // branches of the availability result.
                    Log.Instance.TraceOut();
                    Log.Instance.TraceTerminate();
                });
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The API offers no stop call, so success is reported synchronously and removeVideo has no
        /// effect.
        /// </summary>
        public override void StopStreaming(string accessToken, bool removeVideo, HttpStatusDelegate callback)
        {
            Log.Instance.TraceIn();

            // There is no way to stop streaming explicitly

            // Return success
            if (null != callback) {
                callback(HttpStatusCode.OK);
            }

            Log.Instance.TraceOut();
        }

        /// <summary>
        /// Nothing needs to be switched on server side; success is reported synchronously.
        /// </summary>
        public override void SetStreamingLive(HttpStatusDelegate callback)
        {
            Log.Instance.TraceIn();

            // Return success
            if (null != callback) {
                callback(HttpStatusCode.OK);
            }

            Log.Instance.TraceOut();
        }

        /// <summary>
        /// Always answers true, so callers never treat a missing channel as fatal at this point.
        /// </summary>
        public override void HasChannel(string combinedToken, BoolDelegate callback)
        {
            // Even, if it's not visible, "no channel" is an error one can recover from
            if (callback != null)
                callback(true);
        }

        #endregion

        /// <summary>
        /// Looks up the token's channel by its decrypted id and opens the channel page with the
        /// system's default handler. Any lookup failure, empty URL or launch error ends silently,
        /// with no feedback to the caller.
        /// </summary>
        public override void OpenChannelUrl(Common.AccessToken accessToken)
        {
            Common.AccessToken token = accessToken;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                Log.Instance.TraceInit();

                // Used as a single-pass block: each exit is a break, so at most one channel is
                // looked up and opened.
                while (token != null)
                {
                    string accessTokenString = token.DecryptKey(STREAMING_ENCRYPTION_KEY);
                    string channelId = token.DecryptSecrect(STREAMING_ENCRYPTION_KEY);
                    UstreamChannelJson channel = GetChannel(accessTokenString, channelId);
                    if (channel == null)
                        break;
                    if (String.IsNullOrEmpty(channel.ChannelUrl))
                        break;

                    try
                    {
                        // Process.Start with a URL hands it to the shell's registered handler;
                        // launch exceptions are swallowed.
                        Process.Start(channel.ChannelUrl);
                    }
                    catch
                    {
                        // Do nothing
                    }

                    break;
                }

                Log.Instance.TraceTerminate();
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// No separate live page is used; the channel page serves both purposes.
        /// </summary>
        public override void OpenLiveStreamUrl(Common.AccessToken accessToken)
        {
            OpenChannelUrl(accessToken);
        }

        public override void OpenLiveStreamDashboardUrl(Common.AccessToken accessToken)
        {
            //there is no dashboard URL available for now
        }

        /// <summary>
        /// No-op: tags are not sent anywhere for this service.
        /// </summary>
        public override void UpdateChannel(string userName, string accessToken, StreamingTags tags)
        {
            // UStream does not have the concept of tags or metadata associated with a stream.
            // With UStream, the description is stored in the channel this.
            // There is no possibility to update a channel
        }

        /// <summary>
        /// Queries the viewer count for the channel id stored as the token's secret and reports it
        /// as numViews. Every failure path returns without calling the callback, so callers get no
        /// notification when statistics are unavailable.
        /// </summary>
        public override void GetStatistics(Common.AccessToken accessToken, StreamingStatisticsDelegate callback)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // Requires SelectedAccount even though the channel id below comes from the
                // accessToken argument.
                if (this.SelectedAccount == null)
                {
                    return;
                }

                if (callback == null)
                {
                    return;
                }


                // Example: secret "42" yields ".../json/channel/42/getValueOf/viewerCount".
                String apiUrl = "http://api.ustream.tv/json/channel/" + accessToken.DecryptSecrect(STREAMING_ENCRYPTION_KEY);
                apiUrl = apiUrl + "/getValueOf/viewerCount";

                // No Authorization header is added for this query, unlike the other API calls.
                WebClientTimeOut client = new WebClientTimeOut();
                client.TimeOut = HttpTimeoutMsec;

                String statisticsJsonString = null;
                try
                {
                    statisticsJsonString = client.DownloadString(apiUrl);
                }
                catch
                {
                    // Do Nothing
                }

                // Both a failed download and an empty body end here without a callback.
                if (String.IsNullOrEmpty(statisticsJsonString))
                {
                    return;
                }

                // -1 marks "no value"; it survives a missing path or a failed cast, and the check
                // below then exits, while 0 is a valid count.
                int viewerCount = -1;

                try
                {
                    // Expects {"results":[{"channel":{"viewerCount":12}}]}, which yields 12; a
                    // missing key along the path throws and is caught below.
                    JToken jToken = JObject.Parse(statisticsJsonString)["results"][0]["channel"]["viewerCount"];
                    if (jToken != null)
                    {
                        // The explicit cast throws on values that cannot convert to int; that is
                        // caught and leaves the sentinel in place.
                        viewerCount = (int)jToken;
                    }
                }
                catch
                {
                    // Do Nothing
                }

                // Only a non-negative count reaches the callback.
                if (viewerCount < 0) {
                    return;
                }

                StreamingStatistics streamStatistics = new StreamingStatistics();
                streamStatistics.numViews = viewerCount;

                if (callback != null)
                {
                    callback(streamStatistics);
                }

            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns a list that is never null, empty on failure. statusCode is OK with errorCode
        /// None only when at least one channel was parsed; otherwise NotFound/Unknown or whatever
        /// ParseWebException extracted from an HTTP error.
        /// </summary>
        public List<UstreamChannelJson> GetChannels(string accessToken, out HttpStatusCode statusCode, out UstreamErrorCode errorCode)
        {
            Log.Instance.TraceIn();

            // Defaults cover exceptions caught by the bare catch, which leave no other status
            // behind.
            statusCode = HttpStatusCode.NotFound;
            
            errorCode = UstreamErrorCode.Unknown;
            List<UstreamChannelJson> list = new List<UstreamChannelJson>();

            WebClientTimeOut client = new WebClientTimeOut();
            client.TimeOut = HttpTimeoutMsec;
            // The single "Name: value" string form is accepted by WebHeaderCollection.Add and sets
            // the bearer Authorization header.
            client.Headers.Add("Authorization: Bearer " + accessToken);
            try
            {
                string result = client.DownloadString(UstreamApiUrl);
                // An empty body is treated as "no channel" rather than as a parse error.
                if (result.Length <= 0)
                {
                    // Channel does not exist
                    statusCode = HttpStatusCode.NotFound;
                    errorCode = UstreamErrorCode.Unknown;
                }
                else
                {
                    JObject json = JObject.Parse(result);

                    // Found at least one user channel
                    JToken channels = json["channels"];
                    // "channels" is walked as a JSON object whose properties each hold one
                    // channel, e.g. {"channels":{"42":{"id":"42",...}}}; First yields the
                    // property's value. If the key is missing, enumerating null throws and the
                    // bare catch leaves NotFound/Unknown.
                    foreach (var channel in channels)
                    {
                        // A parse failure partway through leaves earlier channels in the returned
                        // list while the status stays NotFound.
                        var ustreamChannel = JsonConvert.DeserializeObject<UstreamChannelJson>(channel.First.ToString());
                        list.Add(ustreamChannel);
                    }

                    // At least one channel found
                    if (list.Count > 0)
                    {
                        // The count check, not the HTTP response, decides success: a 200 with an
                        // empty "channels" object still reports NotFound.
                        statusCode = HttpStatusCode.OK;
                        errorCode = UstreamErrorCode.None;
                    }
                    else
                    {
                        // Channel does not exist
                        statusCode = HttpStatusCode.NotFound;
                        errorCode = UstreamErrorCode.Unknown;
                    }
                }
            }
            catch (WebException webException)
            {
                // HTTP errors carry a real status code and possibly a mapped error code; other
                // failures fall to the bare catch below.
                ParseWebException(webException, out statusCode, out errorCode);
                Log.Instance.TraceLine(TraceLevel.Error, @"WebException: {0} (Http {1})", errorCode.ToString(), statusCode.ToString());
            }
            catch
            {
                // Do Nothing
            }

            if(statusCode == HttpStatusCode.OK)
                Log.Instance.TraceLine(TraceLevel.Info, "GetChannels successful");
            else
                Log.Instance.TraceLine(TraceLevel.Info, string.Format("GetChannels failed - {0}: {1}", statusCode, errorCode));
            Log.Instance.TraceOut();

            return list;
        }

        /// <summary>
        /// Linear search of the full channel list for an exact Id match; a failed request yields an
        /// empty list and therefore null, the same as an unknown id.
        /// </summary>
        private UstreamChannelJson GetChannel(string accessToken, string channelId)
        {
            Log.Instance.TraceIn();

            HttpStatusCode statusCode;
            UstreamErrorCode errorCode;
            
            var channels = GetChannels(accessToken, out statusCode, out errorCode);
            if (channels != null)
            {
                foreach (UstreamChannelJson channel in channels)
                {
                    // The first match wins if an id ever appears twice.
                    if (channel.Id == channelId)
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "GetChannel: {0} found", channelId);
                        Log.Instance.TraceOut();
                        return channel;
                    }
                }
            }

            Log.Instance.TraceLine(TraceLevel.Error, "GetChannel: {0} not found", channelId);
            Log.Instance.TraceOut();

            return null;
        }

        /// <summary>
        /// POSTs the url-encoded title and returns true only when the reply contains a "channel"
        /// object; errorCode tells callers why it failed, e.g. ChannelAlreadyExists.
        /// </summary>
        public bool CreateChannel(string accessToken, string channelName, out HttpStatusCode statusCode, out UstreamErrorCode errorCode)
        {
            Log.Instance.TraceIn();

            statusCode = HttpStatusCode.NotFound;
            errorCode = UstreamErrorCode.Unknown;

            WebClientTimeOut client = new WebClientTimeOut();
            client.TimeOut = HttpTimeoutMsec;
            client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
            client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
            // As per UStream API documentation, only parameter is channel title/name
            string postData = "";
            // HttpUtility.UrlEncode turns spaces into "+", so "My Show" is posted as
            // "title=My+Show".
            postData = postData + "title=" + HttpUtility.UrlEncode(channelName);
            try
            {
                // Create new channel
                byte[] postByteArray = Encoding.ASCII.GetBytes(postData);
                byte[] bytes = client.UploadData(UstreamApiUrl, postByteArray);
                if (bytes != null)
                {
                    // A body that is not valid JSON throws here and is swallowed by the bare
                    // catch, leaving NotFound/Unknown.
                    UstreamChannelResponseJson response = JsonConvert.DeserializeObject<UstreamChannelResponseJson>(Encoding.ASCII.GetString(bytes));
                    // An empty or channel-less reply leaves the NotFound/Unknown defaults in place
                    // and the method returns false.
                    if (response != null && response.Channel != null)
                    {
                        statusCode = HttpStatusCode.OK;
                        errorCode = UstreamErrorCode.None;
                    }
                }
            }
            catch (WebException webException)
            {
                ParseWebException(webException, out statusCode, out errorCode);
                Log.Instance.TraceLine(TraceLevel.Error, @"WebException: {0} (Http {1})", errorCode.ToString(), statusCode.ToString());
            }
            catch
            {
                // Do Nothing
            }

            if (statusCode == HttpStatusCode.OK)
                Log.Instance.TraceLine(TraceLevel.Info, "New Ustream channel created successfully");
            else
                Log.Instance.TraceLine(TraceLevel.Error, string.Format("Create of new Ustream channel failed - {0}: {1}", statusCode, errorCode));

            Log.Instance.TraceOut();

            // Only when successfully finished, return true
            return statusCode == HttpStatusCode.OK ? true : false;
        }

        /// <summary>
        /// GETs the one-time key for a channel and returns the deserialized reply, or null after
        /// logging on any failure.
        /// </summary>
        private UstreamStreamingKeyJson RetrieveOneTimeKey(string accessToken, string channelId)
        {
            Log.Instance.TraceIn();

            // Starts at OK/None, so a failure from a non-web exception is logged with these
            // values, while a WebException replaces them with parsed ones.
            HttpStatusCode statusCode = HttpStatusCode.OK;
            UstreamErrorCode errorCode = UstreamErrorCode.None;

            try
            {
                WebClientTimeOut client = new WebClientTimeOut();
                client.TimeOut = HttpTimeoutMsec;
                client.Headers.Add("Authorization: Bearer " + accessToken);

                // The channel id is inserted unescaped into the URL path.
                string formattedString = string.Format(UstreamKeyUrl, channelId);
                string result = client.DownloadString(formattedString);
                // A successful return skips the failure log and the TraceOut below.
                if (result != null)
                {
                    return JsonConvert.DeserializeObject<UstreamStreamingKeyJson>(result);
                }
            }
            catch (WebException webException)
            {
                ParseWebException(webException, out statusCode, out errorCode);
                Log.Instance.TraceLine(TraceLevel.Error, @"WebException: {0} (Http {1})", errorCode.ToString(), statusCode.ToString());
            }
            catch
            {
                // Do Nothing
            }

            Log.Instance.TraceLine(TraceLevel.Error, string.Format("RetrieveOneTimeKey failed - {0}: {1}", statusCode, errorCode));
            Log.Instance.TraceOut();
            return null;
        }

        /// <summary>
        /// Password-grant token request; returns the access token, or null with statusCode and
        /// errorCode explaining the failure.
        /// </summary>
        public string GetAuthorizationToken(string applicationName, string clientKey, string clientSecret, string username, string password, out HttpStatusCode statusCode, out UstreamErrorCode errorCode)
        {
            Log.Instance.TraceIn();

            statusCode = HttpStatusCode.NotFound;
            errorCode = UstreamErrorCode.Unknown;

            WebClientTimeOut client = new WebClientTimeOut();
            client.TimeOut = HttpTimeoutMsec;
            // clientSecret is sent verbatim after "Basic ", so it must already be in the encoded
            // form the Basic scheme expects.
            client.Headers.Add(HttpRequestHeader.Authorization, "Basic " + clientSecret);
            client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
            string postData = "";
            // clientKey and applicationName go into the body unescaped, unlike username and
            // password, so they must not contain characters that break form encoding such as "&",
            // "=" or spaces.
            postData = postData + "client_id=" + clientKey;
            postData = postData + "&username=" + HttpUtility.UrlEncode(username);
            postData = postData + "&password=" + HttpUtility.UrlEncode(password);
            // Fixed grant and scope: the token is requested with the password grant and the manage
            // scope, which the channel and key calls rely on.
            postData += "&grant_type=password";
            postData = postData + "&application_name=" + applicationName;
            postData += "&scope=manage";
            string authorizationToken = null;
            try
            {
                byte[] postByteArray = Encoding.ASCII.GetBytes(postData);
                byte[] bytes = client.UploadData(UstreamOAuthUrl, postByteArray);
                if (bytes != null)
                {
                    UstreamTokenJson tokenJson = JsonConvert.DeserializeObject<UstreamTokenJson>(Encoding.ASCII.GetString(bytes));
                    // Success only needs the body to deserialize to an object; AccessToken is
                    // taken as-is from the reply.
                    if (tokenJson != null)
                    {
                        authorizationToken = tokenJson.AccessToken;
                        statusCode = HttpStatusCode.OK;
                        errorCode = UstreamErrorCode.None;
                    }
                }
            }
            catch (WebException webException)
            {
                ParseWebException(webException, out statusCode, out errorCode);
                Log.Instance.TraceLine(TraceLevel.Error, @"WebException: {0} (Http {1})", errorCode.ToString(), statusCode.ToString());
            }
            catch
            {
                // Do Nothing
            }

            if (statusCode == HttpStatusCode.OK)
                Log.Instance.TraceLine(TraceLevel.Info, "GetAuthorizationToken: successfully retrieved authorization token");
            else
                Log.Instance.TraceLine(TraceLevel.Error, string.Format("GetAuthorizationToken: failed - {0}: {1}", statusCode, errorCode));

            Log.Instance.TraceOut();

            return authorizationToken;
        }

        #region Ustreaam API Utils

        private string BuildStreamingUrl(string baseUrl, string oneTimeKey)
        {
            string url = baseUrl;
            // Any "?" anywhere in the URL counts as an existing query.
            if (!url.Contains("?"))
            {
                url += "?";
            }
            else
            {
                url += "&";
            }
            // Only the "key" parameter is added; an existing parameter of the same name would be
            // duplicated, not replaced.
            url = url + "key=" + oneTimeKey;

            return url;
        }

        /// <summary>
        /// Turns a WebException into a status and error code; failures without an HTTP response,
        /// such as timeouts or name resolution errors, keep the NotFound/Unknown defaults.
        /// </summary>
        private void ParseWebException(WebException webException, out HttpStatusCode statusCode, out UstreamErrorCode errorCode)
        {
            statusCode = HttpStatusCode.NotFound;
            errorCode = UstreamErrorCode.Unknown;

            if (webException != null)
            {
                // The type test guards against non-HTTP responses, which leave the defaults
                // unchanged.
                if (webException.Response is HttpWebResponse)
                {
                    HttpWebResponse response = webException.Response as HttpWebResponse;
                    if (response != null)
                    {
                        // The real HTTP status is kept even when the body cannot be mapped.
                        statusCode = response.StatusCode;
                        string result = Common.ReadResponse(response);
                        if (!String.IsNullOrEmpty(result))
                        {
                            // The body is expected to be JSON with an "error" string, read through
                            // Common.ReadResponse.
                            UstreamError ustreamError = JsonConvert.DeserializeObject<UstreamError>(result);
                            if (ustreamError != null)
                            {
                                // Matching is exact and case-sensitive, and the service uses mixed
                                // naming, snake_case for most codes but camelCase for
                                // "lackOfOwnership" and "notFound", so new cases must be copied
                                // character for character.
                                switch (ustreamError.Error)
                                {
                                    case "invalid_request":
                                        errorCode = UstreamErrorCode.InvalidRequest;
                                        break;

                                    case "invalid_client":
                                        errorCode = UstreamErrorCode.InvalidClient;
                                        break;

                                    case "invalid_credentials":
                                        errorCode = UstreamErrorCode.InvalidCredentials;
                                        break;

                                    case "invalid_token":
                                        errorCode = UstreamErrorCode.InvalidToken;
                                        break;

                                    case "server_error":
                                        errorCode = UstreamErrorCode.ServerError;
                                        break;

                                    // The enum member is spelled LackOfOwnerShip, so references
                                    // must use that exact spelling.
                                    case "lackOfOwnership":
                                        errorCode = UstreamErrorCode.LackOfOwnerShip;
                                        break;

                                    case "notFound":
                                        errorCode = UstreamErrorCode.NotFound;
                                        break;

                                    case "channel_already_exist":
                                        errorCode = UstreamErrorCode.ChannelAlreadyExists;
                                        break;

                                    case "input_validation_error":
                                        errorCode = UstreamErrorCode.InputValidationError;
                                        break;

                                    // Unrecognised codes only log a warning and leave errorCode at
                                    // Unknown.
                                    default:
                                        Log.Instance.TraceLine(TraceLevel.Warning, "Unknown error code: " + ustreamError.Error);
                                        break;
                                }
                                // Returns after any deserialized error object, mapped or not,
                                // keeping the status code set above.
                                return;
                            }
                            errorCode = UstreamErrorCode.Unknown;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
