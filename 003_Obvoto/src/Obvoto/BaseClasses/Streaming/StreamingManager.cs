/*
 * Defines the abstract base class for one streaming service. Subclasses supply the authorisation
 * URL, token checks, start and stop of streams, channel actions and statistics, each reporting
 * back through the delegate passed in. The base class provides three things. ShowLoginForm runs
 * the sign-in dialog, which calls back into the subclass's HandleWebbrowserNavigated for each
 * page. CombineToken and ParseCombinedToken store an access and refresh token pair as one string.
 * GetCurrentTimeUtc fetches the current time from a remote timestamp service and falls back to the
 * local clock. Two small JSON classes map that service's reply.
 */
using static Obvoto.BaseClasses.Common;
using Obvoto.BaseClasses.Localization;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.Streaming
{
    public abstract class StreamingManager
    {
        public static String STREAMING_ENCRYPTION_KEY = "STREAMING_ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Neither argument is stored by this base constructor.
        /// </summary>
        public StreamingManager(String clientId, String clientSecret)
        {

        }

        /// <summary>
        /// Subclasses set this URL. The login form navigates to it whenever no logout URL is given.
        /// </summary>
        public String AuthorisationUrl { get; protected set; }

        public AccessTokenDelegate AccessTokenCompleted;
        public StringDelegate TokenRefreshedDelegate;

        public abstract void ValidateAccessToken(string accessToken, BoolDelegate accessGrantedDelegate);

        public abstract void HandleWebbrowserNavigated(System.Uri uri, WebBrowser webBrowser, string logoutUrl, VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate);

        public abstract Size LoginFormSize { get; }

        /// <summary>
        /// Reading Handle creates the window before ShowDialog, so hwndFormDelegate receives a
        /// valid handle. The using block disposes the form once the modal loop returns its
        /// DialogResult.
        /// </summary>
        public virtual DialogResult ShowLoginForm(string productNameString, string logoutUrl, VoidDelegate cancelledDelegate, IntPtrDelegate hwndFormDelegate)
        {
            using (StreamingLoginForm loginForm = new StreamingLoginForm(this))
            {
                loginForm.ProductNameString = productNameString;
                loginForm.LogoutUrl = logoutUrl;
                loginForm.Cancelled = cancelledDelegate;

                if (hwndFormDelegate != null)
                {
                    hwndFormDelegate(loginForm.Handle);
                }

                return loginForm.ShowDialog();
            }
        }

        public abstract void RequestAccessToken(string url, VoidDelegate closeBrowserDelegate);
        protected abstract void RetrieveUserInfo(string accessToken);
        public abstract void LogoutUser(string accessToken, VoidDelegate logoutDelegate);
        public abstract void StartStreaming(string accessToken, string existingStreamId, StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback);
        public abstract void StopStreaming(string accessToken, bool removeVideo, HttpStatusDelegate callback);
        public abstract void SetStreamingLive(HttpStatusDelegate callback);

        public abstract bool CanOpenChannelUrl { get; }

        public abstract bool CanOpenLiveStreamUrl { get; }

        public abstract bool SuppressCookiePersist { get; }

        public abstract bool EndBrowserSession { get; }

        public abstract void HasChannel(String combinedToken, BoolDelegate callback);

        public abstract void OpenChannelUrl(Common.AccessToken accessToken);

        public abstract void OpenLiveStreamUrl(Common.AccessToken accessToken);

        public abstract void OpenLiveStreamDashboardUrl(Common.AccessToken accessToken);

        public abstract void UpdateChannel(string userName, string accessToken, StreamingTags tags);

        public abstract void GetStatistics(AccessToken accessToken, StreamingStatisticsDelegate callback);

        /// <summary>
        /// Joins the two tokens with a single comma. For example, "abc" and "def" give "abc,def".
        /// ParseCombinedToken reverses this.
        /// </summary>
        protected String CombineToken(String accessToken, String refreshToken)
        {
            return accessToken + "," + refreshToken;
        }

        /// <summary>
        /// Succeeds only when the string splits into exactly two non-empty parts. For example,
        /// "abc," sets accessToken to "abc" and refreshToken to "" and returns false, so the out
        /// values can be partly filled on failure. A token that contains a comma does not
        /// round-trip: "a,b" and "c" combine to "a,b,c", which has three parts and fails.
        /// </summary>
        protected bool ParseCombinedToken(String combinedToken, out String accessToken, out String refreshToken)
        {
            accessToken = "";
            refreshToken = "";

            if (string.IsNullOrEmpty(combinedToken))
            {
                return false;
            }

            string[] comps = combinedToken.Split(',');
            if (comps == null || comps.Length != 2)
            {
                return false;
            }

            accessToken = comps[0];
            refreshToken = comps[1];

            if (string.IsNullOrEmpty(accessToken))
            {
                return false;
            }

            if (string.IsNullOrEmpty(refreshToken))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns UTC time taken from the network when possible. Any exception, an empty reply, a
        /// missing result or a timestamp of 0 or less falls back to DateTime.UtcNow.
        /// </summary>
        protected DateTime GetCurrentTimeUtc()
        {
            Random AvoidCachingRandom = new Random();

            var URLString = "https://query2.finance.yahoo.com/v1/finance/timestamp/info?symbol=YHOO";
            // A random number up to 999999 is appended, so the URL differs from one call to the
            // next.
            URLString += "&date=" + AvoidCachingRandom.Next(1000000).ToString();

            URLString += "&app=";


            URLString += "&ynet=1";

            try
            {
                string source;
                using (WebClientTimeOut wc = new WebClientTimeOut())
                {
                    // 2500 is passed as the TimeOut of WebClientTimeOut for this one download.
                    wc.TimeOut = 2500;
                    source = wc.DownloadString(URLString);
                }

                if (!string.IsNullOrEmpty(source))
                {
                    YahooTime_Response timeResponse = JsonConvert.DeserializeObject<YahooTime_Response>(source);
                    if (timeResponse != null && timeResponse.result != null && timeResponse.result.timestampMs > 0)
                    {
                        // The reply is counted in milliseconds from the Unix epoch in UTC. For
                        // example, a timestamp of 1500 gives 1.5 seconds after the epoch.
                        DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        dateTime = dateTime.AddMilliseconds(timeResponse.result.timestampMs);
                        return dateTime;
                    }
                }
            }
            catch 
            {

            }

            return DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Maps the reply's "Result" object. A JSON null there overwrites the default instance, which
    /// is why the caller checks result for null.
    /// </summary>
    public class YahooTime_Response
    {
        [JsonProperty(PropertyName = "Result")]
        public YahooTime_Result result = new YahooTime_Result();
    }

    public class YahooTime_Result
    {
        /// <summary>
        /// The default of -1 stays when "Timestamp" is absent, so the caller's "greater than 0"
        /// check rejects it.
        /// </summary>
        [JsonProperty(PropertyName = "Timestamp")]
        public long timestampMs = -1;
    }
}
