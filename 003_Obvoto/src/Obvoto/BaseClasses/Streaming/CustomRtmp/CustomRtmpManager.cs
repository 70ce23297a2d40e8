using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Obvoto.BaseClasses.Streaming.Facebook;


namespace Obvoto.BaseClasses.Streaming.CustomRtmp
{
    /// <summary>
    /// Streaming manager for a user-chosen RTMP server; it never talks to a platform API and only
    /// hands back the stored server address and stream key.
    /// </summary>
    public class CustomRtmpManager : StreamingManager
    {
        public override Size LoginFormSize
        {
            get {
                return new Size(10, 10); 
            }
        }

        public override bool CanOpenChannelUrl {
            get {
                return false; 
            }
        }

        public override bool CanOpenLiveStreamUrl {
            get {
                return false;
            }
        }

        Common.AccessToken selectedAccount;

        public Common.AccessToken SelectedAccount {
            get {
                return selectedAccount;
            }
            set {
                selectedAccount = value;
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
        /// Empty base arguments, since this manager never performs an OAuth or browser login.
        /// </summary>
        public CustomRtmpManager() : base("", "") { }
        
        public override void ValidateAccessToken(string accessToken, BoolDelegate accessGrantedDelegate) {
            // No server-side check exists, so every token is accepted as granted.
            accessGrantedDelegate?.Invoke(true);
        }
        
        public override void HandleWebbrowserNavigated(Uri uri, WebBrowser webBrowser, string logoutUrl, VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate) {
            // Not needed, since we are not doing a server side check for an access token
        }

        public void RequestAccessToken(String url, VoidDelegate closeBrowserDelegate, String accountName, String key) {
            // Not needed, since we are not doing a server side check for an access token
        }

        public override void RequestAccessToken(String url, VoidDelegate closeBrowserDelegate) {
            // Not needed, since we are not doing a server side check for an access token
        }

        protected override void RetrieveUserInfo(string accessToken) {
            // Not needed, since we are not doing a server side check for an access token or request for user account info
        }

        public override void LogoutUser(string accessToken, VoidDelegate logoutDelegate) {
            logoutDelegate?.Invoke(); 
        }

        public override void StartStreaming(string accessToken, string existingStreamId, StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback)
        {
            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (sender, e) =>
            {
                // SelectedAccount must be set before StartStreaming runs, since it is dereferenced
                // here on the worker thread with no null check.
                string server, key;
                try
                {
                    server = SelectedAccount.DecryptSecrect(StreamingManager.STREAMING_ENCRYPTION_KEY);
                    key = SelectedAccount.DecryptKey(StreamingManager.STREAMING_ENCRYPTION_KEY);
                }
                catch (Exception)
                {
                    callback?.Invoke(HttpStatusCode.InternalServerError, "", "", "", "", accessToken);
                    return;
                }
                // The callback runs on the BackgroundWorker thread, so any UI work it does must be
                // marshalled back to the form thread.
                callback?.Invoke(HttpStatusCode.OK, "", server, "", key, accessToken);

                // we are not starting any stream because its the responsibility of the user and his software. In this
                // case we are just passing the key and the server for them to use.
            };

            // Returns at once; the callback fires later from the worker, not before StartStreaming
            // returns.
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Nothing runs server-side, so stopping and going live always report OK.
        /// </summary>
        public override void StopStreaming(string accessToken, bool removeVideo, HttpStatusDelegate callback) {
            callback?.Invoke(HttpStatusCode.OK);
        }

        public override void SetStreamingLive(HttpStatusDelegate callback) {
            callback?.Invoke(HttpStatusCode.OK);
        }

        /// <summary>
        /// A custom server is always treated as having a channel so streaming can proceed.
        /// </summary>
        public override void HasChannel(string combinedToken, BoolDelegate callback) {
            callback?.Invoke(true);
        }

        public override void OpenChannelUrl(Common.AccessToken accessToken) { }

        public override void OpenLiveStreamUrl(Common.AccessToken accessToken) { }

        public override void OpenLiveStreamDashboardUrl(Common.AccessToken accessToken) { }

        public override void UpdateChannel(string userName, string accessToken, StreamingTags tags) { }

        public override void GetStatistics(Common.AccessToken accessToken, StreamingStatisticsDelegate callback) { }
    }
}
