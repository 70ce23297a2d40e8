/*
 * Handles the Twitch side of the streaming-manager contract: OAuth implicit-grant login in an
 * embedded WebBrowser, token validation, user and game lookups against the Helix API, channel
 * updates, live checks, viewer statistics and ingest-server discovery. Login runs from
 * HandleWebbrowserNavigated to RequestAccessToken. That method pulls the token out of the redirect
 * fragment with ParseUrlFragmentString and hands it to RetrieveUserInfo, whose result is raised
 * through AccessTokenCompleted. StartStreaming and UpdateChannel first resolve the user id through
 * GetUserId, and UpdateChannel may also resolve a game id through GetGameId, so each is a chain of
 * asynchronous Hammock callbacks. Every request sends the client id from the constructor as the
 * Client-ID header.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Hammock;
using Hammock.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using Obvoto.BaseClasses.Utilities;

namespace Obvoto.BaseClasses.Streaming.Twitch
{
    /// <summary>
    /// Keeps no per-user state: the access token is passed into each call. Only the client id, its
    /// header collection, the ingest URL and the AuthorisationUrl built in the constructor live on
    /// the instance.
    /// </summary>
    public class TwitchManager : StreamingManager
    {
        /// <summary>
        /// Ends in '/', so the constructor can append "authorize" directly, and ValidateAccessToken
        /// uses it as Authority with the relative Path "validate".
        /// </summary>
        public static string TWITCH_OAUTH = "https://id.twitch.tv/oauth2/";
        public static string TWITCH_REDIR = "http://127.0.0.1/auth/twitch/callback";
        public static string TWITCH_REDIR2 = "http://localhost/auth/twitch/callback";
        public static string TWITCH_WEBSITE = "https://www.twitch.tv";
        /// <summary>
        /// Ends in '/', which the URL format in UpdateChannel relies on. The RestClient calls pass
        /// it as Authority and add only a relative Path such as "users" or "games".
        /// </summary>
        public static string TWITCH_API = "https://api.twitch.tv/helix/";
        /// <summary>
        /// Timeout value for the connectivity probe in StartStreaming and for the synchronous
        /// statistics download. GetServers and UpdateChannel set their own 2500 instead.
        /// </summary>
        public static int TWITCH_RESOURCE_URL_TIMEOUT = 5000;
        /// <summary>
        /// Scopes joined by '+', which reads as a space once the query string is decoded.
        /// ValidateAccessToken splits this on '+' into its 11 entries and reports the token as out
        /// of date if any one is missing from the granted list.
        /// </summary>
        public static string TWITCH_SCOPE = "user:edit+channel_editor+chat:read+chat:edit+openid+clips:edit+channel:read:broadcast+channel:manage:broadcast+channel:edit+user:read:broadcast+user:read:email";
        public static string TWITCH_HEADER_CLIENT_ID = "Client-ID";
        public static string TWITCH_HEADER_AUTHORIZATION = "Authorization";
        public static string TWITCH_HEADER_AUTHORIZATION_PREFIX = "Bearer ";
        public static string TWITCH_HEADER_CONTENT_TYPE = "Content-Type";
        public static string TWITCH_HEADER_CONTENT_TYPE_JSON = "application/json";

        /// <summary>
        /// When empty or equal to the marker "BackupUSWestCoastUrl", GetServers falls back to the
        /// built-in ingests endpoint.
        /// </summary>
        private string ingestServersUrl;

        /// <summary>
        /// Starting size of the login window. HandleWebbrowserNavigated raises the parent's height
        /// to 510 for two-step verification and to 765 for captcha pages, keeping the width.
        /// </summary>
        public override Size LoginFormSize { get { return new Size(460, 475); } }
        public override bool CanOpenChannelUrl { get { return true; } }
        public override bool CanOpenLiveStreamUrl { get { return true; } }
        public override bool SuppressCookiePersist { get { return false; } }
        public override bool EndBrowserSession { get { return true; } }

        /// <summary>
        /// Read by GetServers on each call, so a change takes effect on the next server-list
        /// download.
        /// </summary>
        public string IngestServersUrl { get { return ingestServersUrl; } set { ingestServersUrl = value; } }

        private string twitchClientId = "";
        /// <summary>
        /// Filled once in the constructor with the Client-ID header; StartStreaming passes it to
        /// ConnectionAvailableAsync for the connectivity probe.
        /// </summary>
        private NameValueCollection twitchHeader = new NameValueCollection();

        /// <summary>
        /// Builds AuthorisationUrl once from the fixed redirect, the client id and the scope list.
        /// clientSecret is only handed to the base class; no request in this class sends it.
        /// </summary>
        public TwitchManager(string clientId, string clientSecret)
            : base(clientId, clientSecret)
        {
            // Context/Authorization URL
            AuthorisationUrl = TWITCH_OAUTH;
            AuthorisationUrl += "authorize";
            AuthorisationUrl += "?redirect_uri=" + HttpUtility.UrlEncode(TWITCH_REDIR);
            AuthorisationUrl += "&client_id=" + clientId;
            // response_type=token asks for the OAuth implicit grant. The token therefore comes
            // back in the redirect URL's fragment rather than its query, which is why
            // ParseAccessToken reads the part after '#'.
            AuthorisationUrl += "&response_type=token";
            AuthorisationUrl += "&scope=" + TWITCH_SCOPE; // see https://dev.twitch.tv/docs/authentication
            // OpenID Connect claims parameter asking for preferred_username, email and
            // email_verified, both in the userinfo response and in the id token.
            AuthorisationUrl += "&claims={\"userinfo\":{\"preferred_username\":null,\"email\":null,\"email_verified\":null},\"id_token\":{\"preferred_username\":null,\"email\":null,\"email_verified\":null}}";

            twitchClientId = clientId;

            twitchHeader.Add(TWITCH_HEADER_CLIENT_ID, twitchClientId);
        }

        /// <summary>
        /// Returns a sorted list of ingest servers that always holds at least one entry. It tries
        /// the download first, then the backup file. Whatever text it obtains is written back to
        /// backupFilePath before parsing, so a good download refreshes the backup and a backup read
        /// rewrites it unchanged.
        /// </summary>
        public StreamingServerList GetServers(string backupFilePath, string clientId)
        {
            Log log = Log.Instance;
            log.TraceIn();

            StreamingServerList servers = null;

            string url = IngestServersUrl;
            // An unset URL and the "BackupUSWestCoastUrl" marker both mean the built-in Twitch
            // ingests endpoint, so url is never empty past this point.
            if (string.IsNullOrEmpty(url) || url.Equals("BackupUSWestCoastUrl")) url = "https://ingest.twitch.tv/ingests";

            if (!string.IsNullOrEmpty(url))
            {
                var webClient = new WebClientTimeOut();
                webClient.Encoding = Encoding.UTF8;
                webClient.TimeOut = 2500;

                Log.Instance.TraceLine(TraceLevel.Info, "Downloading Server List from: " + url);

                string ingestFile = "";
                try
                {
                    // A download error is only logged. ingestFile then stays empty, and the backup
                    // branch below takes over.
                    ingestFile = webClient.DownloadString(url);
                }
                catch (Exception ex)
                {
                    Log.Instance.TraceLine(TraceLevel.Error, ex.Message);
                }

                // Reached on a failed or empty download. If the backup file is also missing or
                // unreadable, ingestFile stays empty and the list ends up holding only the
                // fallback server.
                if (string.IsNullOrEmpty(ingestFile))
                {
                    // Errors occured while downloading or no Internet Connection detected, reading from backup then
                    if (File.Exists(backupFilePath))
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "Reading Server List from: " + backupFilePath);
                        try
                        {
                            StreamReader sr = new StreamReader(backupFilePath);
                            ingestFile = sr.ReadToEnd();
                            sr.Close();
                            sr.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.TraceLine(TraceLevel.Error, ex.Message);
                        }
                    }
                }
                // Runs for text from either source. The directory is created first because
                // StreamWriter does not create missing folders. A write failure is only logged,
                // and parsing still goes ahead.
                if (!string.IsNullOrEmpty(ingestFile))
                {
                    // Writing Server List to Backup File
                    Log.Instance.TraceLine(TraceLevel.Info, "Writing Server List to: " + backupFilePath);
                    try
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(backupFilePath)))
                        {
                            Common.SafeCreateDirectory(Path.GetDirectoryName(backupFilePath));
                        }

                        StreamWriter sw = new StreamWriter(backupFilePath);
                        sw.Write(ingestFile);
                        sw.Close();
                        sw.Dispose();

                    }
                    catch (Exception ex)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, ex.Message);
                    }

                    // Parsing Server List
                    Log.Instance.TraceLine(TraceLevel.Info, "Parsing Server List");
                    try
                    {
                        // Expects a top-level object with an "ingests" array, e.g.
                        // {"ingests":[{"name":"...","url_template":"..."}]}, whose elements are
                        // deserialized into StreamingServer objects. Without that key, or on
                        // malformed JSON, servers stays null and the fallback below applies.
                        var ingestData = JsonConvert.DeserializeObject<Dictionary<string, object>>(ingestFile);
                        if (ingestData.ContainsKey("ingests"))
                            servers = new StreamingServerList(JsonConvert.DeserializeObject<List<StreamingServer>>(ingestData["ingests"].ToString()));
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, ex.Message);
                    }
                }

                if (webClient != null)
                {
                    webClient.Dispose();
                    webClient = null;
                }
            }

            // Ensuring the Ingest USWestCoast List is available as Backup
            if (servers == null) servers = new StreamingServerList();

            // Callers always get at least one server: when nothing could be downloaded, read or
            // parsed, a single RTMP entry named "Backup Ingest USWestCoast" is added.
            if (servers.Count <= 0)
            {
                var server = new StreamingServer();
                server.name = "Backup Ingest USWestCoast";
                server.url_template = "rtmp://live-sjc.twitch.tv/app";
                servers.Add(server);
            }

            Log.Instance.TraceLine(TraceLevel.Info, "Ingests available: " + servers.Count);

            Log.Instance.TraceLine(TraceLevel.Info, "Sorting Ingest Server List");
            // Orders servers alphabetically by name, using culture-sensitive string comparison.
            servers.Sort(new Comparison<StreamingServer>((server1, server2) => { return server1.name.CompareTo(server2.name); }));

            Log.Instance.TraceOut();
            return servers;
        }

        /// <summary>
        /// Asks the OAuth validate endpoint about the token and reports the result through
        /// accessGrantedDelegate from the asynchronous Hammock callback. Only a 200 response can
        /// yield true; any other status, or no response at all, yields false.
        /// </summary>
        public override void ValidateAccessToken(string accessToken, BoolDelegate accessGrantedDelegate)
        {
            Log.Instance.TraceInit();
            Log.Instance.TraceLine(TraceLevel.Info, "Validating Access Token with: https://" + TWITCH_OAUTH);

            var client = new RestClient { Authority = TWITCH_OAUTH };
            var request = new RestRequest { Path = "validate" };
            client.AddHeader(TWITCH_HEADER_CLIENT_ID, twitchClientId);
            client.AddHeader(TWITCH_HEADER_AUTHORIZATION, TWITCH_HEADER_AUTHORIZATION_PREFIX + accessToken);
            // Carries the result out of the callback. It starts false, so every path that does not
            // reach the OK branch reports a rejected token.
            bool skipped = false;

            client.BeginRequest(request, new RestCallback((request1, response, dummy) =>
            {
                Log.Instance.TraceInit();
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            {
                                // Set before the body is parsed. If parsing throws, "scopes" is
                                // absent, or the data deserializes to null, the delegate still
                                // receives true. Only a requested scope missing from the granted
                                // list turns it back to false.
                                skipped = true;
                                Log.Instance.TraceLine(TraceLevel.Info, "Validating Access Token Response: Success");

                                try
                                {
                                    var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);
                                    if (data != null)
                                    {
                                        skipped = true;

                                        List<string> scopes = JsonConvert.DeserializeObject<List<string>>(data["scopes"].ToString());
                                        if (scopes != null) {
                                            skipped = true;
                                            // Example: if the token was granted every scope except
                                            // clips:edit, the loop stops at that entry, skipped
                                            // becomes false and the "Out of date" warning is
                                            // logged.
                                            string[] requestedScopes = TWITCH_SCOPE.Split('+');
                                            
                                            foreach (string requestedScope in requestedScopes)
                                            {
                                                if (!scopes.Contains(requestedScope))
                                                {
                                                    skipped = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (skipped)
                                    {
                                        Log.Instance.TraceLine(TraceLevel.Info, "Validating Access Token Scopes: OK");
                                    }
                                    else
                                    {
                                        Log.Instance.TraceLine(TraceLevel.Warning, "Validating Access Token Scopes: Out of date");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Instance.TraceLine(TraceLevel.Error, "Validating Access Token Response Error: " + ex.Message);
                                }

                                break;
                            }
                        // A non-200 answer leaves skipped false. The body is parsed leniently: a
                        // JSON object with "message" is logged by that field, and anything else is
                        // logged raw.
                        default:
                            {
                                Log.Instance.TraceLine(TraceLevel.Error, "Validating Access Token Response: Error " + (int)response.StatusCode);

                                if (response.Content != null)
                                {
                                    Dictionary<string, object> error = null;
                                    try { error = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content); } catch (Exception) { }
                                    if (error != null && error.ContainsKey("message"))
                                    {
                                        string errorMessage = error["message"].ToString();

                                        Log.Instance.TraceLine(TraceLevel.Error, "Message: " + errorMessage);
                                    }
                                    else
                                    {
                                        Log.Instance.TraceLine(TraceLevel.Error, "Content: " + response.Content);
                                    }
                                }

                                break;
                            }
                    }

                    response.Dispose();
                }

                // Called once per response, after the response has been disposed. A null delegate
                // simply means the result is only logged.
                if (accessGrantedDelegate != null)
                {
                    accessGrantedDelegate(skipped);
                }

                Log.Instance.TraceTerminate();
            })
            );
        }

        /// <summary>
        /// Runs for each page the login browser reaches. It sends a completed logout back to the
        /// authorize page and opens signup and login pages outside the control. It cancels on a
        /// denied consent, resizes for verification pages and finally hands the URL to
        /// RequestAccessToken.
        /// </summary>
        public override void HandleWebbrowserNavigated(Uri uri, WebBrowser webBrowser, string logoutUrl,
            VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate)
        {
            Log log = Log.Instance;
            log.TraceLine(TraceLevel.Info, "Web Url: " + uri.ToString());

            // Applies only when a logoutUrl was supplied: once a page ending in "/logout" loads,
            // the browser goes straight to AuthorisationUrl so the user can sign in again.
            if (!string.IsNullOrEmpty(logoutUrl) && uri.AbsoluteUri.EndsWith("/logout"))
            {
                Log.Instance.TraceLine(TraceLevel.Info, "Redirecting to Twitch Auth URL: " + AuthorisationUrl);
                webBrowser.Navigate(AuthorisationUrl);
            }
            else if (!string.IsNullOrEmpty(uri.AbsolutePath))
            {
                if ("/signup".Equals(uri.AbsolutePath))
                {
                    // Opened with Process.Start rather than in the embedded control. Nothing here
                    // stops or redirects the embedded navigation itself.
                    Process.Start(uri.AbsoluteUri);
                }
                else if (uri.AbsoluteUri.Contains("/login"))
                {
                    Process.Start(uri.AbsoluteUri);
                }
                else if (uri.Query.Contains("denied"))
                {
                    // A query containing "denied", as in an OAuth access_denied error on the
                    // redirect, ends the flow through cancelBrowserDelegate.
                    if (cancelBrowserDelegate != null)
                    {
                        cancelBrowserDelegate();
                    }
                }
            }

            // Window size change
            if (uri.ToString().Contains("two_step_verification"))
            {
                // Taller window so the verification form fits. This relies on the WebBrowser
                // having a parent control.
                webBrowser.Parent.Size = new Size(webBrowser.Parent.Width, 510);
            }
            else if (uri.ToString().Contains("captcha"))
            {
                webBrowser.Parent.Size = new Size(webBrowser.Parent.Width, 765);
            }

            // Runs on every navigation, including the final redirect. RequestAccessToken has no
            // effect unless the host matches TWITCH_REDIR or TWITCH_REDIR2.
            RequestAccessToken(uri.AbsoluteUri, closeBrowserDelegate);
        }

        /// <summary>
        /// Completes login when url is on a redirect host. It extracts the token from the fragment,
        /// starts RetrieveUserInfo when a token was found, then closes the browser whether or not
        /// it found one. A null or empty url returns at once.
        /// </summary>
        public override void RequestAccessToken(string url, VoidDelegate closeBrowserDelegate)
        {
            if (string.IsNullOrEmpty(url)) return;

            string accessToken = null;

            if (new System.Uri(TWITCH_REDIR).Authority == new System.Uri(url).Authority
                || new System.Uri(TWITCH_REDIR2).Authority == new System.Uri(url).Authority)
            {
                accessToken = ParseAccessToken(url);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    RetrieveUserInfo(accessToken);
                }

                // RetrieveUserInfo only starts an asynchronous request, so the browser is closed
                // before AccessTokenCompleted can fire.
                if (closeBrowserDelegate != null)
                    closeBrowserDelegate();
            }
        }

        /// <summary>
        /// Returns the access_token fragment parameter. It returns null when the URL has no single
        /// '#' fragment or lacks that key, because the indexer's KeyNotFoundException is swallowed.
        /// </summary>
        private string ParseAccessToken(string url)
        {
            string accessToken = null;

            var parameters = new Dictionary<string, string>();
            if (ParseUrlFragmentString(url, parameters))
            {
                try
                {
                    accessToken = parameters["access_token"];
                }
                catch { }
            }

            return accessToken;
        }

        /// <summary>
        /// Calls GET users with the token. On a 200 with at least one user, it raises
        /// AccessTokenCompleted with an AccessToken carrying the user id and display name. An empty
        /// user list, a parse failure or a non-200 status raises nothing.
        /// </summary>
        protected override void RetrieveUserInfo(string accessToken)
        {
            string token = accessToken;

            var client = new RestClient { Authority = TWITCH_API };
            var request = new RestRequest { Path = "users" };
            client.AddHeader(TWITCH_HEADER_CLIENT_ID, twitchClientId);
            client.AddHeader(TWITCH_HEADER_AUTHORIZATION, TWITCH_HEADER_AUTHORIZATION_PREFIX + token);


            client.BeginRequest(request, new RestCallback((request1, response, dummy) =>
            {
                Log.Instance.TraceInit();
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            {
                                Log.Instance.TraceLine(TraceLevel.Info, "Retrieving Access Code: Success");


                                try
                                {
                                    TwitchProfile_JSON profile = JsonConvert.DeserializeObject<TwitchProfile_JSON>(response.Content);
                                    TwitchProfileDatum_JSON data = profile.data.Count > 0 ? profile.data[0] : null;
                                    // Built with the same STREAMING_ENCRYPTION_KEY that
                                    // GetStatistics later passes to DecryptKey to get the raw
                                    // token back.
                                    Common.AccessToken t = new Common.AccessToken(token, null, null, null, STREAMING_ENCRYPTION_KEY);
                                    if (data != null) {
                                        // name holds the user id, not the login. GetStatistics
                                        // compares it with user_id in the streams response, and
                                        // OpenChannelUrl builds the channel page from displayName.
                                        t.name = data.id;
                                        t.displayName = data.display_name;
                                        if (AccessTokenCompleted != null)
                                        {
                                            AccessTokenCompleted(t);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Instance.TraceLine(TraceLevel.Error, "Retrieving Access Code Response Error: " + ex.Message);
                                }

                                response.Dispose();
                                break;
                            }
                        default:
                            {
                                // Only logged; AccessTokenCompleted is not raised, so the login
                                // ends without a token.
                                Log.Instance.TraceLine(TraceLevel.Error, "Retrieving Access Code Response: Error " + (int)response.StatusCode);
                                if (response.Content != null)
                                {
                                    var error = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);
                                    if (error.ContainsKey("message"))
                                    {
                                        string errorMessage = error["message"].ToString();

                                        Log.Instance.TraceLine(TraceLevel.Error, "Message: " + errorMessage);
                                    }
                                }
                                break;
                            }
                    }
                }

                Log.Instance.TraceTerminate();
            })
            );
        }

        /// <summary>
        /// Signing out needs no call to the service here. The delegate is invoked synchronously so
        /// the caller's flow continues at once.
        /// </summary>
        public override void LogoutUser(string accessToken, VoidDelegate logoutDelegate)
        {
            // Nothing to do

            //Call delegate
            if (logoutDelegate != null)
            {
                logoutDelegate();
            }
        }

        /// <summary>
        /// Resolves the user id, waits for a connectivity probe of TWITCH_API, then requests the
        /// streams for that user and passes the outcome to callback. If GetUserId finds no user,
        /// none of this runs and callback is never called.
        /// </summary>
        public override void StartStreaming(string accessToken, string existingStreamId, StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback)
        {
            // In order to start a broadcast we need to retrieve the users id that is needed to do so
            GetUserId(accessToken, (userId) =>
            {
                Common c = new Common();
                // The streams request is sent once the probe completes, whatever status the probe
                // reports.
                c.ConnectionAvailableAsync(TWITCH_API, TWITCH_RESOURCE_URL_TIMEOUT, delegate (HttpStatusCode statusAvailable)
                {
                    Log.Instance.TraceInit();
                    Log.Instance.TraceLine(TraceLevel.Info, "Validating Access Token with: https://" + TWITCH_API);

                    var client = new RestClient { Authority = TWITCH_API };
                    var request = new RestRequest { Path = "streams/" };
                    client.AddHeader(TWITCH_HEADER_CLIENT_ID, twitchClientId);
                    client.AddHeader(TWITCH_HEADER_AUTHORIZATION, TWITCH_HEADER_AUTHORIZATION_PREFIX + accessToken);

                    // The user id is sent as the user_id parameter of the streams request, so the
                    // answer lists only that user's streams.
                    request.AddParameter("user_id", userId);

                    client.BeginRequest(request, new Hammock.RestCallback((request1, response, dummy) =>
                    {
                        Log.Instance.TraceInit();
                        if (response != null)
                        {
                            string resultUrl = "";
                            string resultKey = "";
                            string postPath = "";

                            HttpStatusCode resultStatus = response.StatusCode;

                            // Only a 200 counts as success, and the "type" field of the first
                            // stream entry is returned in resultUrl. An empty data array makes
                            // streams[0] throw, and the catch turns that into Unauthorized.
                            if (resultStatus == HttpStatusCode.OK)
                            {
                                Log.Instance.TraceLine(TraceLevel.Info, "Checking if broadcast is live: OK");

                                try
                                {
                                    var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);
                                    if (data.ContainsKey("data"))
                                    {
                                        var streams = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(data["data"].ToString());
                                        resultUrl = streams[0]["type"] as string;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Instance.TraceLine(TraceLevel.Error, "Checking if broadcast is live Response Error: " + ex.Message);
                                    Log.Instance.TraceLine(TraceLevel.Error, "Content: " + response.Content);
                                    // Broken response: Fallback to create a broadcast
                                    resultStatus = HttpStatusCode.Unauthorized;
                                }
                            }
                            else
                            {
                                // Non-200: the status is passed through unchanged, and the
                                // service's "message" text, if any, goes back in resultKey.
                                Log.Instance.TraceLine(TraceLevel.Error, "Unable to check if broadcast is live: Error " + (int)resultStatus);

                                if (response.Content != null)
                                {
                                    Dictionary<string, object> error = null;
                                    try { error = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content); } catch (Exception) { }
                                    if (error != null && error.ContainsKey("message"))
                                    {
                                        resultKey = error["message"].ToString();

                                        Log.Instance.TraceLine(TraceLevel.Error, "Message: " + resultKey);
                                    }
                                }
                            }

                            response.Dispose();

                            if (callback != null)
                            {
                                // Passes, in order: the status, the message text, postPath and an
                                // empty string (both empty here), the stream type, then the same
                                // access token.
                                callback(resultStatus, resultKey, postPath, "", resultUrl, accessToken);
                            }
                        }

                        Log.Instance.TraceTerminate();
                    }));

                    Log.Instance.TraceTerminate();
                }, twitchHeader);
            });
        }
        
        /// <summary>
        /// Makes no call to the service and reports OK at once.
        /// </summary>
        public override void StopStreaming(string accessToken, bool removeVideo, HttpStatusDelegate callback)
        {
            if (callback != null)
            {
                callback(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Makes no call to the service; the callback receives OK immediately.
        /// </summary>
        public override void SetStreamingLive(HttpStatusDelegate callback)
        {
            if (callback != null)
            {
                callback(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Every token is treated as having a channel; the callback receives true without a
        /// request.
        /// </summary>
        public override void HasChannel(string combinedToken, BoolDelegate callback)
        {
            if (callback != null)
                callback(true);
        }

        public override void OpenChannelUrl(Common.AccessToken accessToken)
        {
            if (accessToken == null) return;
            if (string.IsNullOrEmpty(accessToken.displayName)) return;
            string url = TWITCH_WEBSITE + "/" + accessToken.displayName;
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {

            }
        }

        public override void OpenLiveStreamUrl(Common.AccessToken accessToken)
        { 
            // The live stream and the channel share one page, so this defers to OpenChannelUrl.
            OpenChannelUrl(accessToken);
        }

        public override void OpenLiveStreamDashboardUrl(Common.AccessToken accessToken)
        {
            // No Dashboard for this service
        }

        /// <summary>
        /// Resolves the user id, then the game id if a game is set, then sends one PATCH with title
        /// and game_id. Fields that are empty are left out, so they are not changed.
        /// </summary>
        public override void UpdateChannel(string userName, string accessToken, StreamingTags tags)
        {
            // In order to update the broadcast we need to retrieve the users id that is needed to do so
            GetUserId(accessToken, (userId) =>
            {
                // Sends the PATCH synchronously on whatever thread the callback runs on. Example:
                // tags.Status "My run" with gameID "42" gives the body {"game_id":"42","title":"My
                // run"}; with both empty the body is {}.
                StringDelegate updateChannel = (gameID) =>
                {
                    WebClientTimeOut request = new WebClientTimeOut();
                    request.Encoding = Encoding.UTF8;
                    request.TimeOut = 2500;

                    request.Headers.Add(TWITCH_HEADER_CLIENT_ID, twitchClientId);
                    request.Headers.Add(TWITCH_HEADER_AUTHORIZATION, TWITCH_HEADER_AUTHORIZATION_PREFIX + accessToken);

                    request.Headers.Add(TWITCH_HEADER_CONTENT_TYPE, TWITCH_HEADER_CONTENT_TYPE_JSON);
                    try
                    {
                        Dictionary<string, string> data = new Dictionary<string, string>();
                        if (tags != null)
                        {
                            if (!string.IsNullOrEmpty(gameID))
                            {
                                data["game_id"] = gameID;
                            }

                            if (!string.IsNullOrEmpty(tags.Status))
                            {
                                data["title"] = tags.Status;
                            }
                        }

                        string json = JsonConvert.SerializeObject(data);

                        // TWITCH_API already ends in '/', so no slash is added before
                        // "channels".
                        string url = string.Format("{0}channels?broadcaster_id={1}", TWITCH_API, userId);
                        byte[] dataBuffer = Encoding.UTF8.GetBytes(json);
                        // UploadData sends the JSON with the PATCH method. Errors, including
                        // non-success answers that WebClient raises as WebException, are only
                        // logged.
                        request.UploadData(url, "PATCH", dataBuffer);
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, ex.Message);
                    }
                };

                // If the game name finds no match, GetGameId never calls back, so no PATCH is sent
                // and the title is not updated either.
                if (!string.IsNullOrEmpty(tags.Game))
                {
                    GetGameId(accessToken, tags.Game, (gameID) =>
                    {
                        updateChannel(gameID);
                    });
                }
                else
                {
                    updateChannel("");
                }
            });
        }

        /// <summary>
        /// Synchronous, unlike the other API calls. accessToken.name must hold the user id set by
        /// RetrieveUserInfo. The callback runs only when that user's stream shows at least one
        /// viewer; zero viewers, no matching stream or any error produce no call.
        /// </summary>
        public override void GetStatistics(Common.AccessToken accessToken, StreamingStatisticsDelegate callback)
        {
            if (callback == null) return;

            string statisticsUrl = string.Format("{0}/streams?user_id={1}", TWITCH_API, accessToken.name);

            WebClientTimeOut request = new WebClientTimeOut();
            request.TimeOut = TWITCH_RESOURCE_URL_TIMEOUT;
            request.Headers.Add(TWITCH_HEADER_CLIENT_ID, twitchClientId);
            // The stored token is decrypted with the same key RetrieveUserInfo used when it built
            // the AccessToken.
            request.Headers.Add(TWITCH_HEADER_AUTHORIZATION, TWITCH_HEADER_AUTHORIZATION_PREFIX + accessToken.DecryptKey(StreamingManager.STREAMING_ENCRYPTION_KEY));
            string response = null;
            try
            {
                response = request.DownloadString(statisticsUrl);
            }
            catch (Exception) { }
            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    TwitchChannels_Json channels = JsonConvert.DeserializeObject<TwitchChannels_Json>(response);
                    if (channels.data.Count > 0)
                    {
                        foreach (TwitchChannelsDatum_JSON data in channels.data)
                        {
                            // Takes only the entry for this user. break stops the scan after it,
                            // whether or not its viewer count was positive.
                            if (data.user_id == accessToken.name)
                            {
                                if (data.viewer_count > 0)
                                {
                                    StreamingStatistics statistics = new StreamingStatistics();
                                    statistics.numViews = data.viewer_count;
                                    if (callback != null) callback(statistics);
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Resolves the token owner's user id through GET users and passes it to callback. The
        /// callback fires only on a 200 with at least one user; every other outcome ends silently,
        /// so dependent work never starts.
        /// </summary>
        private void GetUserId(string accessToken, StringDelegate callback)
        {
            var client = new RestClient { Authority = TWITCH_API };
            var request = new RestRequest { Path = "users" };
            client.AddHeader(TWITCH_HEADER_CLIENT_ID, twitchClientId);
            client.AddHeader(TWITCH_HEADER_AUTHORIZATION, TWITCH_HEADER_AUTHORIZATION_PREFIX + accessToken);


            client.BeginRequest(request, new RestCallback((request1, response, dummy) =>
            {
                Log.Instance.TraceInit();
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "Retrieving Access Code: Success");

                        try
                        {
                            TwitchProfile_JSON profile = JsonConvert.DeserializeObject<TwitchProfile_JSON>(response.Content);
                            TwitchProfileDatum_JSON data = profile.data.Count > 0 ? profile.data[0] : null;
                            if (data != null)
                            {
                                callback(data.id);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            })
            );
        }

        /// <summary>
        /// Looks up a game by name through the games endpoint and passes the first match's id to
        /// callback. No match, a parse error or a non-200 status means callback is never called.
        /// </summary>
        private void GetGameId(string accessToken, string name, StringDelegate callback)
        {
            var client = new RestClient { Authority = TWITCH_API };
            var request = new RestRequest { Path = "games" };
            client.AddHeader(TWITCH_HEADER_CLIENT_ID, twitchClientId);
            client.AddHeader(TWITCH_HEADER_AUTHORIZATION, TWITCH_HEADER_AUTHORIZATION_PREFIX + accessToken);
            client.AddParameter("name", name);

            client.BeginRequest(request, new RestCallback((request1, response, dummy) =>
            {
                Log.Instance.TraceInit();
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Log.Instance.TraceLine(TraceLevel.Info, "Retrieving Game ID: Success");

                        try
                        {
                            TwitchGames_JSON twitchGames = JsonConvert.DeserializeObject<TwitchGames_JSON>(response.Content);
                            TwitchGame_JSON data = twitchGames.data.Count > 0 ? twitchGames.data[0] : null;
                            if (data != null)
                            {
                                callback(data.id);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            })
            );
        }
        
        /// <summary>
        /// Fills parameters from the fragment of a URL or path and returns true only when exactly
        /// one '#' is present. Existing keys are kept, so the first occurrence of a repeated name
        /// wins. Null parameters or an empty path return false.
        /// </summary>
        public static bool ParseUrlFragmentString(string path, IDictionary<string, string> parameters)
        {
            if (parameters == null)
            {
                return false;
            }

            Uri uri;
            if (Uri.TryCreate(path, UriKind.Absolute, out uri))
            {
                // Only the path and fragment matter; the scheme, host and query string are dropped
                // here.
                path = uri.AbsolutePath + uri.Fragment;
            }

            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (path.Length > 0 && path[0] == '/')
            {
                path = path.Substring(1);
            }

            // Everything before # in entire path is there to be ignored, we only care about the fragment
            string[] pathComponents = path.Split('#');
            // Anything before '#' is discarded. With no '#' at all, the split yields one part,
            // Length is not 2, and the method returns false without adding anything.
            path = pathComponents[0] ;

            if (pathComponents.Length == 2) // If there is more than one '#' will be ignored, e.g. from url fragment query started with another '#'
            {               
                string fragment = pathComponents[1] ;

                // Separates a pair of parameters, e.g.: path = "value1=key1&value2=key2";
                string[] pairs = fragment.Split('&');
                for (int i = 0; i < pairs.Length; i++)
                {
                    // Example: fragment "access_token=abc&scope=x&=y&k=a=b" adds access_token→abc
                    // and scope→x. "=y" has an empty name and "k=a=b" splits into three parts, so
                    // both are skipped. "a=" is kept with an empty value, and values are not
                    // URL-decoded.
                    string[] parts = pairs[i].Split('=');
                    if (parts.Length == 2 && !string.IsNullOrEmpty(parts[0]))
                    {
                        string parameter = parts[0];
                        if (!parameters.ContainsKey(parameter))
                        {
                            parameters[parameter] = parts[1];
                        }
                    }
                }

                // True even when no pair was valid, as long as the single fragment existed.
                return true;
            }

            return false;
        }

        /// <summary>
        /// One element of the users response's data array. Fields default to empty strings or 0, so
        /// keys missing from the JSON keep those defaults instead of nulls.
        /// </summary>
        public class TwitchProfileDatum_JSON
        {
            [JsonProperty(PropertyName = "id")]
            public string id = "";

            [JsonProperty(PropertyName = "login")]
            public string login = "";

            [JsonProperty(PropertyName = "display_name")]
            public string display_name = "";

            [JsonProperty(PropertyName = "type")]
            public string type = "";

            [JsonProperty(PropertyName = "broadcaster_type")]
            public string broadcaster_type = "";

            [JsonProperty(PropertyName = "description")]
            public string description = "";

            [JsonProperty(PropertyName = "profile_image_url")]
            public string profile_image_url = "";

            [JsonProperty(PropertyName = "offline_image_url")]
            public string offline_image_url = "";

            [JsonProperty(PropertyName = "view_count")]
            public int view_count = 0;

            [JsonProperty(PropertyName = "email")]
            public string email = "";
        }

        /// <summary>
        /// Top-level users response. data defaults to an empty list, so the Count checks in
        /// RetrieveUserInfo and GetUserId do not meet a null list when the key is absent.
        /// </summary>
        public class TwitchProfile_JSON
        {
            [JsonProperty(PropertyName = "data")]
            public List<TwitchProfileDatum_JSON> data = new List<TwitchProfileDatum_JSON>();
        }

        /// <summary>
        /// One element of the games response; GetGameId reads only id.
        /// </summary>
        public class TwitchGame_JSON
        {
            [JsonProperty(PropertyName = "id")]
            public string id = "";

            [JsonProperty(PropertyName = "name")]
            public string name = "";
        }

        /// <summary>
        /// Top-level games response. data defaults to an empty list, so GetGameId's Count check
        /// sees zero when the key is absent.
        /// </summary>
        public class TwitchGames_JSON
        {
            [JsonProperty(PropertyName = "data")]
            public List<TwitchGame_JSON> data = new List<TwitchGame_JSON>();
        }

        /// <summary>
        /// One entry of the streams response, mapped to JSON keys by property name. GetStatistics
        /// reads only user_id and viewer_count.
        /// </summary>
        public class TwitchChannelsDatum_JSON
        {
            private string _id;
            private string _user_id;
            private string _user_name;
            private string _game_id;
            private string _type;
            private string _title;
            private int _viewer_count;
            private DateTime _started_at;
            private string _language;
            private string _thumbnail_url;
            private List<string> _tag_ids;

            public string id { get => _id; set => _id = value; }
            public string user_id { get => _user_id; set => _user_id = value; }
            public string user_name { get => _user_name; set => _user_name = value; }
            public string game_id { get => _game_id; set => _game_id = value; }
            public string type { get => _type; set => _type = value; }
            public string title { get => _title; set => _title = value; }
            public int viewer_count { get => _viewer_count; set => _viewer_count = value; }
            public DateTime started_at { get => _started_at; set => _started_at = value; }
            public string language { get => _language; set => _language = value; }
            public string thumbnail_url { get => _thumbnail_url; set => _thumbnail_url = value; }
            public List<string> tag_ids { get => _tag_ids; set => _tag_ids = value; }
        }

        /// <summary>
        /// Paging cursor of the streams response. GetStatistics reads only the first page and never
        /// uses it.
        /// </summary>
        public class TwitchChannelsPagination_JSON
        {
            private string _cursor;

            public string cursor { get => _cursor; set => _cursor = value; }
        }

        /// <summary>
        /// Top-level streams response. Unlike the profile and games classes, data has no default,
        /// so it stays null when the key is absent; in GetStatistics the resulting exception is
        /// caught and no callback follows.
        /// </summary>
        public class TwitchChannels_Json
        {
            private List<TwitchChannelsDatum_JSON> _data;
            private TwitchChannelsPagination_JSON _pagination;

            public List<TwitchChannelsDatum_JSON> data { get => _data; set => _data = value; }
            public TwitchChannelsPagination_JSON pagination { get => _pagination; set => _pagination = value; }
        }
    }
}
