/*
 * Connects the application to a live-streaming service through its REST API and a browser OAuth
 * flow, as one StreamingManager implementation. The constructor builds the authorization address.
 * The login browser reports each navigation to HandleWebbrowserNavigated, which passes the URL to
 * RequestAccessToken. ParseAccessToken then exchanges the returned code for a token, and
 * RetrieveUserInfo fetches the user and raises AccessTokenCompleted. Validation, stream start,
 * channel opening, channel updates and statistics each begin with GetCurrentUser and continue
 * inside its callback, so their results arrive through delegates rather than return values. Every
 * HTTP call goes through SendRequest, which deserializes JSON into the nested _Json classes, while
 * GetServers downloads the ingest server list and keeps a backup copy on disk.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Threading;
using Hammock;
using Hammock.Web;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Obvoto.BaseClasses.Streaming.Beam
{
    /// <summary>
    /// Keeps no per-user state: each call is given the access token it needs, and only the client
    /// credentials and the optional ingest URL are stored per instance.
    /// </summary>
    public class BeamManager : StreamingManager
    {
        #region Private Member Variables

        /// <summary>
        /// Authority for every REST request sent through SendRequest, including the token exchange;
        /// request paths such as "user" or "channels/{id}" are relative to it.
        /// </summary>
        private static readonly string fApiBaseUrl = @"https://beam.pro/api/v1/";
        /// <summary>
        /// Used in three places that must agree: the redirect_uri of the authorization URL, the
        /// redirect_uri of the token exchange, and the authority match in RequestAccessToken that
        /// decides whether a navigated URL carries the OAuth response.
        /// </summary>
        private static readonly string fRedirectUrl = @"https://beam.pro";
        /// <summary>
        /// Prefix that OpenChannelUrl joins to the channel token to form the public channel page
        /// address.
        /// </summary>
        private static readonly string fChannelBaseUrl = @"https://mixer.com/";
        /// <summary>
        /// Used only by the constructor to build AuthorisationUrl; API calls use fApiBaseUrl
        /// instead.
        /// </summary>
        private static readonly string fAuthorizeBaseUrl = @"https://mixer.com/api/v1/";
        /// <summary>
        /// When the login browser lands exactly on this address, HandleWebbrowserNavigated opens it
        /// in the system browser and cancels the login browser.
        /// </summary>
        private static readonly string fChannelDashboardUrl = @"https://mixer.com/developers/channel-dashboard";
        /// <summary>
        /// Static, so it is generated once per process and shared by every instance;
        /// ParseAccessToken accepts a code only when the returned state matches it exactly.
        /// </summary>
        private static readonly string fOAuthState = CreateOAuthState();

        #endregion

        #region Private Member Variables (clientId & clientSecret)

        /// <summary>
        /// Kept for GetTokenFromCode, which sends both credentials in the token exchange body.
        /// </summary>
        private String fClientId = "";
        private String fClientSecret = "";

        #endregion

        #region Structors

        /// <summary>
        /// Builds AuthorisationUrl by concatenation, giving
        /// authorize?response_type=code&amp;scope=...&amp;client_id=...&amp;redirect_uri=...&amp;state=...
        /// under the authorize base; the '+' in scope is a query-string space separating the two
        /// scopes.
        /// </summary>
        public BeamManager(String clientId, String clientSecret)
            : base(clientId, clientSecret)
        {
            fClientId = clientId;
            fClientSecret = clientSecret;

            AuthorisationUrl = fAuthorizeBaseUrl + "oauth/authorize?";
            AuthorisationUrl += "response_type=code&scope=user:details:self+interactive:robot:self";
            AuthorisationUrl = AuthorisationUrl + "&client_id=" + clientId;
            AuthorisationUrl = AuthorisationUrl + "&redirect_uri=" + HttpUtility.HtmlEncode(fRedirectUrl);
            AuthorisationUrl = AuthorisationUrl + "&state=" + fOAuthState;
        }

        #endregion

        #region Public Overrides (StreamingManager)

        /// <summary>
        /// Fixed client size, 650 by 650, for the login window hosting the authorization page.
        /// </summary>
        public override Size LoginFormSize
        {
            get
            {
                return new Size(650, 650);
            }
        }

        public override bool CanOpenChannelUrl
        {
            get
            {
                return true;
            }
        }

        public override bool CanOpenLiveStreamUrl
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// These flags are read by the shared login code; this manager asks it not to persist
        /// cookies and to end the browser session.
        /// </summary>
        public override bool SuppressCookiePersist
        {
            get
            {
                return true;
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
        /// Backing field for IngestServersUrl; null until set, in which case GetServers falls back
        /// to its built-in endpoint.
        /// </summary>
        private String fIngestServersUrl;

        public String IngestServersUrl
        {
            get { return fIngestServersUrl; }
            set { fIngestServersUrl = value; }
        }

        /// <summary>
        /// Produces a list that is never empty and sorted by name. The server list is downloaded
        /// with a 2.5 second timeout, or read from backupFilePath when the download yields nothing.
        /// Whatever text was obtained is written back to backupFilePath, then parsed. isFTL selects
        /// which protocol a server must offer and how its address is built. Failures at every stage
        /// are logged and swallowed, so the caller never sees an exception.
        /// </summary>
        public StreamingServerList GetServers(String backupFilePath, Boolean isFTL)
        {
            Log.Instance.TraceIn("BeamManager", "GetServers");

            var servers = new StreamingServerList();

            // An empty or unset IngestServersUrl means the built-in ingest endpoint on the line
            // below is used.
            String getUrl = IngestServersUrl;
            if (String.IsNullOrEmpty(getUrl))
            {
                getUrl = "https://beam.pro/api/v1/ingests";
            }

            Log.Instance.TraceLine(TraceLevel.Info, "  getUrl=" + getUrl);

            String serversData = "";
            try
            {
                // TimeOut is in milliseconds; a slow or failed download leaves serversData empty,
                // which triggers the backup read below.
                using (var wc = new WebClientTimeOut { TimeOut = 2500 })
                {
                    serversData = wc.DownloadString(getUrl);
                }
            }
            catch (Exception exception)
            {
                Log.Instance.TraceLine(TraceLevel.Error, exception.Message);
            }
            // The backup is consulted only when the download produced nothing; a successful
            // download always takes precedence over the file.
            if (String.IsNullOrEmpty(serversData) && File.Exists(backupFilePath))
            {
                Log.Instance.TraceLine(TraceLevel.Info, "  Reading backup live servers: backupFilePath=" + backupFilePath);

                try
                {
                    var sr = new StreamReader(backupFilePath);
                    serversData = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                }
                catch (Exception exception)
                {
                    Log.Instance.TraceLine(TraceLevel.Error, exception.Message);
                }
            }

            // Runs for both downloaded and backup text; rewriting the file keeps the backup
            // current with the last good download.
            if (!String.IsNullOrEmpty(serversData))
            {
                Log.Instance.TraceLine(TraceLevel.Info, "  Writing backup live servers: backupFilePath=" + backupFilePath);

                try
                {
                    // The backup's folder may not exist on first run, so it is created before the
                    // StreamWriter opens the file.
                    if (!Directory.Exists(Path.GetDirectoryName(backupFilePath)))
                    {
                        Common.SafeCreateDirectory(Path.GetDirectoryName(backupFilePath));
                    }

                    using (var sw = new StreamWriter(backupFilePath))
                    {
                        sw.Write(serversData);
                        sw.Close();
                    }
                }
                catch (Exception exception)
                {
                    Log.Instance.TraceLine(TraceLevel.Error, exception.Message);
                }

                Log.Instance.TraceLine(TraceLevel.Info, "  Parsing live servers...");

                try
                {
                    // A parse failure is caught below and leaves the list empty, which then
                    // triggers the fallback server.
                    foreach (var beamServerJson in JsonConvert.DeserializeObject<List<BeamServer_Json>>(serversData))
                    {
                        // Servers without a protocols array cannot be classified and are skipped.
                        if (beamServerJson.protocols != null)
                        {
                            foreach (var beamServerProtocolJson in beamServerJson.protocols)
                            {
                                // The break after each Add means a server is added at most once,
                                // even when it lists the wanted protocol several times.
                                if (isFTL)
                                {
                                    if (beamServerProtocolJson.type.ToLower() == "ftl")
                                    {
                                        var server = new StreamingServer();
                                        server.name = beamServerJson.name;
                                        // FTL entries keep the bare host as their template, with
                                        // no scheme or stream key placeholder.
                                        server.url_template = beamServerJson.host;
                                        servers.Add(server);
                                        break;
                                    }
                                }
                                else if (beamServerProtocolJson.type.ToLower() == "rtmp")
                                {
                                    var server = new StreamingServer();
                                    server.name = beamServerJson.name;
                                    server.url_template = "rtmp://" + beamServerJson.host + "/{stream_key}";
                                    servers.Add(server);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Instance.TraceLine(TraceLevel.Error, exception.Message);
                }
            }

            // Guarantees at least one entry: with no data, unparsable data or no matching
            // protocol, a single hardcoded RTMP server is returned.
            if (servers.Count <= 0)
            {
                var server = new StreamingServer();
                server.name = "US West";
                server.url_template = "rtmp://172.19.253.4:1935/beam/{stream_key}";
                servers.Add(server);
            }
            Log.Instance.TraceLine(TraceLevel.Info, "  Found " + servers.Count + " live servers.");

            Log.Instance.TraceLine(TraceLevel.Info, "  Setting \"Next\" URL...");

            // Sorts in place with culture-aware string comparison on name, so the order shown to
            // the user does not depend on the order the server sent.
            servers.Sort(delegate(StreamingServer server1, StreamingServer server2)
            {
                return server1.name.CompareTo(server2.name);
            });

            Log.Instance.TraceOut("BeamManager", "GetServers");

            return servers;
        }

        /// <summary>
        /// Asynchronous: the method returns, and logs TraceOut, before the result is known. The
        /// delegate receives true only when the user request succeeds and deserializes as a user;
        /// it receives false on any other status, including a failed deserialization that
        /// SendRequest reports as InternalServerError.
        /// </summary>
        public override void ValidateAccessToken(String accessToken, BoolDelegate accessGrantedDelegate)
        {
            Log.Instance.TraceIn("BeamManager", "ValidateAccessToken");

            // Without a delegate there is nobody to report to, so no request is made.
            if (accessGrantedDelegate == null) return;

            GetCurrentUser(accessToken, true, delegate(HttpStatusCode userStatusCode, Type userResponseDataType, object userResponseData)
            {
                if (userStatusCode == HttpStatusCode.OK)
                {
                    if (null != userResponseData)
                    {
                        var userResponse = userResponseData as BeamPrivatePopulatedUser_Json;
                        if (userResponse != null)
                        {
                            accessGrantedDelegate(true);
                            return;
                        }
                    }
                }
                accessGrantedDelegate(false);
            });

            Log.Instance.TraceOut("BeamManager", "ValidateAccessToken");
        }

        /// <summary>
        /// Called for each page the login browser reaches. A denial or the dashboard address
        /// cancels the browser. Every URL, including those, is still passed to RequestAccessToken,
        /// which ignores any URL outside the redirect authority.
        /// </summary>
        public override void HandleWebbrowserNavigated(Uri uri, WebBrowser webBrowser, String logoutUrl, VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate)
        {
            Log.Instance.TraceLine(TraceLevel.Info, "  uri.ToString()=" + uri.ToString());

            if (uri.Query.Contains("error=access_denied"))
            {
                if (cancelBrowserDelegate != null)
                {
                    cancelBrowserDelegate();
                }
            }
            else if (uri.AbsoluteUri == fChannelDashboardUrl)
            {
                // Opens the dashboard in the system's default browser rather than inside the login
                // window.
                Process.Start(fChannelDashboardUrl);
                if (cancelBrowserDelegate != null)
                {
                    cancelBrowserDelegate();
                }
            }
            RequestAccessToken(uri.AbsoluteUri, closeBrowserDelegate);
        }

        /// <summary>
        /// Acts only on URLs whose authority (host and port) equals that of fRedirectUrl. For those
        /// it tries to turn the code into a token and closes the browser whether or not a token was
        /// obtained; any other URL leaves the browser open.
        /// </summary>
        public override void RequestAccessToken(String url, VoidDelegate closeBrowserDelegate)
        {
            if (String.IsNullOrEmpty(url)) return;

            var beamAccessToken = (Common.AccessToken)null;

            var iru = new Uri(fRedirectUrl);
            var isBeamAuth = iru.Authority == new Uri(url).Authority;
            if (isBeamAuth)
            {
                var at = ParseAccessToken(url);
                if (at != null)
                {
                    beamAccessToken = at;
                    // AccessToken is built with STREAMING_ENCRYPTION_KEY, so the raw token is
                    // recovered with DecryptKey and the same key before it is used in requests.
                    RetrieveUserInfo(at.DecryptKey(STREAMING_ENCRYPTION_KEY));
                }
                if (closeBrowserDelegate != null)
                {
                    closeBrowserDelegate();
                }
            }
        }

        /// <summary>
        /// Turns the code in the redirect query into a token by calling GetTokenFromCode and then
        /// polling until the callback sets isReady or 5000 ms pass. It returns null when the code
        /// is missing, the state does not match, the exchange fails, or no answer arrives in time.
        /// A callback that arrives after the timeout writes only to a local that is no longer read.
        /// </summary>
        private Common.AccessToken ParseAccessToken(String url)
        {
            var beamAccessToken = (Common.AccessToken)null;

            try
            {
                var uri = new Uri(url);
                var query = HttpUtility.ParseQueryString(uri.Query);
                var code = query["code"];
                // Ordinal comparison against fOAuthState: a missing or different state, or an
                // empty code, skips the exchange entirely and null is returned.
                if (!String.IsNullOrEmpty(code) && String.Equals(query["state"], fOAuthState, StringComparison.Ordinal))
                {
                    var isReady = false;
                    GetTokenFromCode(code, delegate(HttpStatusCode statusCode, Type responseDataType, object responseData)
                    {
                        if (statusCode == HttpStatusCode.OK)
                        {
                            var beamAccessTokenJson = responseData as BeamToken_Json;
                            if (beamAccessTokenJson != null)
                            {
                                if (beamAccessTokenJson.accessToken != null)
                                {
                                    // Only the access token is kept here; user id and name are
                                    // left empty and filled in later by RetrieveUserInfo.
                                    beamAccessToken = new Common.AccessToken(beamAccessTokenJson.accessToken, null, "", "", STREAMING_ENCRYPTION_KEY);
                                }
                            }
                        }
                        // Set on every completed response, success or not, so the wait loop ends
                        // as soon as any answer arrives. SendRequest skips the callback when there
                        // is no response object, and then the loop runs the full 5 seconds.
                        isReady = true;
                    });
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    // Busy-waits on the calling thread with 1 ms sleeps, making the asynchronous
                    // exchange look synchronous to RequestAccessToken.
                    while ((stopWatch.ElapsedMilliseconds < 5000) && !isReady)
                    {
                        // Sleeping yields the processor between checks; the loop still blocks this
                        // thread for up to 5 seconds.
                        Thread.Sleep(1);
                    }
                }
            }
            catch
            {
                // Nothing to do
            }
            return beamAccessToken;
        }

        /// <summary>
        /// Takes the raw token, looks up the user and, on success, raises AccessTokenCompleted with
        /// a new AccessToken carrying the user's id and username. On failure nothing is raised, so
        /// listeners receive no result at all.
        /// </summary>
        protected override void RetrieveUserInfo(String accessToken)
        {
            GetCurrentUser(accessToken, true, delegate(HttpStatusCode statusCode, Type responseDataType, object responseData)
            {
                if (statusCode == HttpStatusCode.OK)
                {
                    if (null != responseData)
                    {
                        var userPrivatePopulatedUser = responseData as BeamPrivatePopulatedUser_Json;
                        var at = new Common.AccessToken(accessToken, null, userPrivatePopulatedUser.id.ToString(), userPrivatePopulatedUser.username, STREAMING_ENCRYPTION_KEY);
                        if (AccessTokenCompleted != null)
                        {
                            AccessTokenCompleted(at);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Makes no request to the service and only confirms completion to the caller.
        /// </summary>
        public override void LogoutUser(String accessToken, VoidDelegate logoutDelegate)
        {
            if (logoutDelegate != null)
            {
                logoutDelegate();
            }
        }

        /// <summary>
        /// Looks up the user, then the channel details, and reports the stream path to callback as
        /// "&lt;channel id&gt;-&lt;stream key&gt;"; channel id 123 with key "abc" gives "123-abc".
        /// When the details request fails, callback receives that status and an empty path. When
        /// the user request fails, callback is not called at all.
        /// </summary>
        public override void StartStreaming(String accessToken, String existingStreamId, StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback)
        {
            Log.Instance.TraceIn("BeamManager", "StartStreaming");

            GetCurrentUser(accessToken, true, delegate(HttpStatusCode userStatusCode, Type userResponseDataType, object userResponseData)
            {
                if (userStatusCode == HttpStatusCode.OK)
                {
                    var userPrivatePopulatedUser = userResponseData as BeamPrivatePopulatedUser_Json;

                    // The channel id comes from the user record, so the details request depends on
                    // the user lookup finishing first.
                    GetStreamKey(userPrivatePopulatedUser.channel.id.ToString(), accessToken, delegate(HttpStatusCode statusCode, Type responseDataType, object responseData)
                    {
                        var streamPath = "";

                        if (statusCode == HttpStatusCode.OK)
                        {
                            var channelDetailsJson = responseData as BeamChannelDetails_Json;
                            streamPath = userPrivatePopulatedUser.channel.id + "-" + channelDetailsJson.streamKey;
                        }

                        if (callback != null)
                        {
                            // The three empty strings fill result slots this service does not use;
                            // the access token is passed back unchanged.
                            callback(statusCode, "", "", "", streamPath, accessToken);
                        }
                    });
                }
            });

            Log.Instance.TraceOut("BeamManager", "StartStreaming");
        }

        /// <summary>
        /// Needs no call to the service, so the callback is told OK right away.
        /// </summary>
        public override void StopStreaming(String accessToken, Boolean removeVideo, HttpStatusDelegate callback)
        {
            Log.Instance.TraceIn("BeamManager", "StopStreaming");
            if (callback != null)
            {
                callback(HttpStatusCode.OK);
            }
            Log.Instance.TraceOut("BeamManager", "StopStreaming");
        }

        /// <summary>
        /// Reports OK at once; no request is sent to the service.
        /// </summary>
        public override void SetStreamingLive(HttpStatusDelegate callback)
        {
            Log.Instance.TraceIn("BeamManager", "SetStreamingLive");
            if (callback != null)
            {
                callback(HttpStatusCode.OK);
            }
            Log.Instance.TraceOut("BeamManager", "SetStreamingLive");
        }

        /// <summary>
        /// Every user is reported as having a channel, without asking the service.
        /// </summary>
        public override void HasChannel(String accessToken, BoolDelegate callback)
        {
            if (callback != null)
            {
                callback(true);
            }
        }

        /// <summary>
        /// Asynchronous: resolves the user, then opens the channel page built from fChannelBaseUrl
        /// and the channel token in the default browser. Nothing happens when the lookup fails, the
        /// channel or its token is missing, or the browser cannot be started.
        /// </summary>
        public override void OpenChannelUrl(Common.AccessToken accessToken)
        {
            var at = accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY);
            GetCurrentUser(at, false, delegate(HttpStatusCode userStatusCode, Type userResponseDataType, object userResponseData)
            {
                if (userStatusCode == HttpStatusCode.OK)
                {
                    if (null != userResponseData)
                    {
                        var userPrivatePopulatedUser = userResponseData as BeamPrivatePopulatedUser_Json;
                        if (userPrivatePopulatedUser != null)
                        {
                            if (userPrivatePopulatedUser.channel != null)
                            {
                                if (!String.IsNullOrEmpty(userPrivatePopulatedUser.channel.token))
                                {
                                    var url = fChannelBaseUrl + userPrivatePopulatedUser.channel.token;
                                    try
                                    {
                                        Process.Start(url);
                                    }
                                    catch
                                    {
                                        // Nothing to do
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The channel page doubles as the live stream page, so this reuses OpenChannelUrl.
        /// </summary>
        public override void OpenLiveStreamUrl(Common.AccessToken accessToken)
        {
            OpenChannelUrl(accessToken);
        }

        public override void OpenLiveStreamDashboardUrl(Common.AccessToken accessToken)
        {
        }

        /// <summary>
        /// Resolves the user's channel, collects the non-empty tag values and sends them in one PUT
        /// to channels/{id} as a JSON body. The response is ignored. When tags is null nothing is
        /// sent. When a game is named, the update waits for the game lookup and goes out whether or
        /// not a type id was found.
        /// </summary>
        public override void UpdateChannel(String userName, String accessToken, StreamingTags tags)
        {
            GetCurrentUser(accessToken, false, delegate(HttpStatusCode userStatusCode, Type userResponseDataType, object userResponseData)
            {
                if (userStatusCode == HttpStatusCode.OK)
                {
                    if (null != userResponseData)
                    {
                        var userPrivatePopulatedUser = userResponseData as BeamPrivatePopulatedUser_Json;
                        if ((userPrivatePopulatedUser != null) && (userPrivatePopulatedUser.channel != null))
                        {
                            // Defined before the parameters are filled so the same sending step
                            // serves both paths below: at once, or after the asynchronous game
                            // lookup.
                            BeamGetServerParametersDelegate updateDelegate = delegate(Dictionary<String, Object> updateParameters)
                            {
                                var updateParametersString = JsonConvert.SerializeObject(updateParameters);
                                var request = new RestRequest
                                {
                                    Method = WebMethod.Put,
                                    Path = "channels/" + userPrivatePopulatedUser.channel.id
                                };
                                request.AddPostContent(System.Text.Encoding.UTF8.GetBytes(updateParametersString));
                                request.AddHeader("Content-Type", "application/json; charset=utf-8");

                                SendRequest(fApiBaseUrl, request, accessToken, typeof(BeamChannel_Json), true, delegate(HttpStatusCode channelStatusCode, Type channelResponseDataType, object channelResponseData)
                                {
                                });
                            };

                            // Only non-empty fields are added, so unchanged values are not
                            // overwritten; Status "Live now" with empty Description and Game sends
                            // {"name":"Live now"}.
                            var parameters = new Dictionary<String, Object>();
                            if (tags != null)
                            {
                                if (!String.IsNullOrEmpty(tags.Status))
                                {
                                    parameters["name"] = tags.Status;
                                }
                                if (!String.IsNullOrEmpty(tags.Description))
                                {
                                    parameters["description"] = tags.Description;
                                }
                                if (!String.IsNullOrEmpty(tags.Game))
                                {
                                    GetGameId(accessToken, tags.Game, delegate(HttpStatusCode gameIdStatusCode, Type gameIdResponseType, object gameIdResponseData)
                                    {
                                        if (gameIdStatusCode == HttpStatusCode.OK)
                                        {
                                            if (null != gameIdResponseData)
                                            {
                                                var gameTypes = gameIdResponseData as BeamGameTypeSimple_Json[];
                                                // Only the first search result is used, and only
                                                // when its id is positive; otherwise typeId is left
                                                // out and the rest of the update still goes through.
                                                if ((gameTypes != null) && (gameTypes.Length != 0) && (gameTypes[0].id > 0))
                                                {
                                                    parameters["typeId"] = gameTypes[0].id;
                                                }
                                            }
                                        }
                                        updateDelegate(parameters);
                                    });
                                }
                                else
                                {
                                    updateDelegate(parameters);
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Resolves the user and passes the channel's current viewer count to callback as numViews.
        /// The callback runs only when the lookup succeeds and the user has a channel.
        /// </summary>
        public override void GetStatistics(Common.AccessToken accessToken, StreamingStatisticsDelegate callback)
        {
            var at = accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY);
            GetCurrentUser(at, false, delegate(HttpStatusCode userStatusCode, Type userResponseDataType, object userResponseData)
            {
                if (userStatusCode == HttpStatusCode.OK)
                {
                    if (null != userResponseData)
                    {
                        var userPrivatePopulatedUser = userResponseData as BeamPrivatePopulatedUser_Json;
                        if (userPrivatePopulatedUser != null)
                        {
                            if (userPrivatePopulatedUser.channel != null)
                            {
                                var statistics = new StreamingStatistics();
                                // viewersCurrent is unsigned in the JSON model, while the
                                // statistics field takes an int.
                                statistics.numViews = (int)userPrivatePopulatedUser.channel.viewersCurrent;

                                callback(statistics);
                            }
                        }
                    }
                }
            });
        }

        #endregion

        #region BeamToken_Json

        /// <summary>
        /// Response of the token exchange; only access_token is read.
        /// </summary>
        class BeamToken_Json
        {
            [JsonProperty(PropertyName = "access_token")]
            public String accessToken;
        }

        #endregion

        #region BeamServer_Json

        /// <summary>
        /// One entry of a server's protocols array; GetServers compares type case-insensitively
        /// with "ftl" and "rtmp".
        /// </summary>
        class BeamServerProtocol_Json
        {
            [JsonProperty(PropertyName = "type")]
            public String type = "";
        }

        /// <summary>
        /// One ingest server from the server list. GetServers reads name, host and protocols; host
        /// becomes the address or part of the RTMP template.
        /// </summary>
        class BeamServer_Json
        {
            [JsonProperty(PropertyName = "protocols")]
            public BeamServerProtocol_Json[] protocols;

            [JsonProperty(PropertyName = "name")]
            public String name = "";

            [JsonProperty(PropertyName = "host")]
            public String host = "";

            [JsonProperty(PropertyName = "pingTest")]
            public String pingTest = "";
        }

        #endregion

        #region BeamChannelDetails_Json

        /// <summary>
        /// Channel details response; streamKey is the secret half of the stream path built in
        /// StartStreaming.
        /// </summary>
        class BeamChannelDetails_Json
        {
            [JsonProperty(PropertyName = "streamKey")]
            public String streamKey = "";
        }

        #endregion

        #region BeamUser_Json

        /// <summary>
        /// Base user fields; id and username end up in the AccessToken built by RetrieveUserInfo.
        /// </summary>
        class BeamUser_Json
        {
            [JsonProperty(PropertyName = "id")]
            public uint id;

            [JsonProperty(PropertyName = "username")]
            public String username = "";
        }

        #endregion

        #region BeamChannel_Json

        /// <summary>
        /// Channel as embedded in the user response and as the declared response type of the
        /// channel update. id is used in request paths, token in the public channel URL, and
        /// viewersCurrent for statistics.
        /// </summary>
        class BeamChannel_Json
        {
            [JsonProperty(PropertyName = "id")]
            public uint id;

            [JsonProperty(PropertyName = "viewersCurrent")]
            public uint viewersCurrent;

            [JsonProperty(PropertyName = "token")]
            public String token = "";

            [JsonProperty(PropertyName = "name")]
            public String name = "";

            [JsonProperty(PropertyName = "description")]
            public String description = "";

            [JsonProperty(PropertyName = "typeId")]
            public String typeId = "";
        }

        #endregion

        #region BeamPrivateUser_Json

        /// <summary>
        /// Shape of the user request's response: the user fields plus the embedded channel, which
        /// most callers need.
        /// </summary>
        class BeamPrivatePopulatedUser_Json : BeamUser_Json
        {
            [JsonProperty(PropertyName = "channel")]
            public BeamChannel_Json channel;
        }

        #endregion

        #region BeamGameType_Json

        /// <summary>
        /// Element of the array returned by the type search in GetGameId; UpdateChannel takes id
        /// from the first element.
        /// </summary>
        class BeamGameTypeSimple_Json
        {
            [JsonProperty(PropertyName = "id")]
            public uint id;

            [JsonProperty(PropertyName = "name")]
            public String name = "";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Callback shape for SendRequest: the final status, the type the content was deserialized
        /// to (null unless it succeeded), and the resulting object.
        /// </summary>
        private delegate void SendRequestDelegate(HttpStatusCode statusCode, Type responseDataType, object responseData);

        /// <summary>
        /// Builds the OAuth state from 32 bytes of cryptographic randomness. BitConverter yields
        /// dash-separated hex pairs, and removing the dashes leaves 64 uppercase hex characters.
        /// </summary>
        private static String CreateOAuthState()
        {
            var bytes = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Searches types with a "where" filter built as "q=&lt;name&gt;" and asks only for id and
        /// name, so each element fits BeamGameTypeSimple_Json.
        /// </summary>
        private void GetGameId(String accessToken, String gameName, SendRequestDelegate responseDelegate)
        {
            var request = new RestRequest
            {
                Method = WebMethod.Get,
                Path = "types"
            };
            request.AddParameter("where", "q=" + gameName);
            request.AddParameter("fields", "id,name");
            SendRequest(fApiBaseUrl, request, accessToken, typeof(BeamGameTypeSimple_Json[]), false, responseDelegate);
        }

        /// <summary>
        /// Exchanges an authorization code for a token. redirect_uri must be the same value sent in
        /// the authorization URL, and no bearer token is passed because the user has none yet.
        /// </summary>
        private void GetTokenFromCode(String code, SendRequestDelegate responseDelegate)
        {
            var request = new RestRequest
            {
                Method = WebMethod.Post,
                Path = "oauth/token"
            };
            request.AddParameter("grant_type", "authorization_code");
            request.AddParameter("redirect_uri", fRedirectUrl);
            request.AddParameter("code", code);
            request.AddParameter("client_id", fClientId);
            request.AddParameter("client_secret", fClientSecret);
            SendRequest(fApiBaseUrl, request, null, typeof(BeamToken_Json), true, responseDelegate);
        }

        /// <summary>
        /// Reads channels/{id}/details with the user's token, which is needed to get the stream
        /// key.
        /// </summary>
        private void GetStreamKey(String channelId, String accessToken, SendRequestDelegate responseDelegate)
        {
            var request = new RestRequest
            {
                Method = WebMethod.Get,
                Path = "channels/" + channelId + "/details"
            };
            SendRequest(fApiBaseUrl, request, accessToken, typeof(BeamChannelDetails_Json), true, responseDelegate);
        }

        /// <summary>
        /// Fetches the user linked to accessToken. enableLogging is passed through so frequent
        /// lookups, such as statistics or opening the channel, can stay out of the log.
        /// </summary>
        private void GetCurrentUser(String accessToken, Boolean enableLogging, SendRequestDelegate responseDelegate)
        {
            var request = new RestRequest
            {
                Method = WebMethod.Get,
                Path = "user"
            };
            SendRequest(fApiBaseUrl, request, accessToken, typeof(BeamPrivatePopulatedUser_Json), enableLogging, responseDelegate);
        }

        /// <summary>
        /// Sends request asynchronously with Hammock against baseUrl and reports through
        /// responseDelegate. The status starts as InternalServerError. On OK the content is
        /// deserialized into responseType, and a deserialization error turns the status back into
        /// InternalServerError with no data. Non-OK statuses are passed on unchanged with no data.
        /// </summary>
        private void SendRequest(String baseUrl, RestRequest request, String accessToken, Type responseType, Boolean enableLogging, SendRequestDelegate responseDelegate)
        {
            var client = new RestClient();
            client.Authority = baseUrl;
            // A null or empty token sends the request without an Authorization header, as the
            // token exchange needs.
            if (!String.IsNullOrEmpty(accessToken))
            {
                client.AddHeader("Authorization", "Bearer " + accessToken);
            }
            client.BeginRequest(request, new RestCallback(delegate(RestRequest request1, RestResponse response, object dummy)
            {
                // The callback runs when the request completes, and this pairs with TraceTerminate
                // at the end of it.
                Log.Instance.TraceInit();

                var statusCode = HttpStatusCode.InternalServerError;
                object responseData = null;
                Type responseDataType = null;

                if (response != null)
                {
                    statusCode = response.StatusCode;
                    if (statusCode == HttpStatusCode.OK)
                    {
                        if (enableLogging)
                        {
                            Log.Instance.TraceLine(TraceLevel.Info, "SendRequest: OK");
                        }
                        try
                        {
                            // A null responseType leaves responseData null while still reporting
                            // success.
                            if (null != responseType)
                            {
                                responseData = JsonConvert.DeserializeObject(response.Content, responseType);
                            }
                            responseDataType = responseType;
                        }
                        catch (Exception exception)
                        {
                            if (enableLogging)
                            {
                                Log.Instance.TraceLine(TraceLevel.Error, "SendRequest: Exception: " + exception.Message + ".");
                            }
                            statusCode = HttpStatusCode.InternalServerError;
                        }
                    }
                    else
                    {
                        if (enableLogging)
                        {
                            Log.Instance.TraceLine(TraceLevel.Error, "SendRequest: Error: HTTP Error=" + (int)statusCode + ".");
                        }
                    }
                    // The response is disposed before the delegate runs; callers get only the
                    // deserialized object, never the raw response.
                    response.Dispose();
                    // Sits inside the null check, so with no response object the delegate is never
                    // called and callers waiting on it get nothing.
                    if (responseDelegate != null)
                    {
                        responseDelegate(statusCode, responseDataType, responseData);
                    }
                }
                Log.Instance.TraceTerminate();
            }));
        }

        /// <summary>
        /// Signature of the sending step in UpdateChannel, which receives the collected channel
        /// fields to serialize.
        /// </summary>
        private delegate void BeamGetServerParametersDelegate(Dictionary<String, Object> parameters);

        #endregion
    }
}
