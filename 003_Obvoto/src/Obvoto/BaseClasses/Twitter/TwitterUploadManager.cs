/*
 * Runs Twitter's PIN-based OAuth sign-in and the media upload for one account;
 * TwitterUploadSettings carries an access token that Reset clears. GetAuthenticationUrl obtains
 * and keeps a request token, GetAccessTokenByPin exchanges that token with the user's PIN, and
 * Authenticate applies stored credentials and checks them by loading the user profile. Only after
 * Authenticate succeeds does UploadThread have an access token. It then passes the first output
 * file to a TwitterAsyncUploader and reports progress and the finish through the base callbacks.
 * The shared finishCalled flag keeps each error path here from reporting a finish a second time.
 */
using System;
using System.Text;
using Obvoto.BaseClasses.Upload;
using Obvoto.BaseClasses.Localization;
using TweetSharp;

namespace Obvoto.BaseClasses.Twitter
{
	public class TwitterUploadSettings : UploadSettings
	{
		public Common.AccessToken accessToken;

		public override void Reset()
		{
			base.Reset();
			this.accessToken = null;
		}
	}

	public class TwitterManager : UploadManager
	{
		public static int TWITTER_MAX_CHAR;
		public static string TWITTER_LINK;
		public static string TWITTER_ENCRYPTION_KEY;
		TwitterService twitterService;
		OAuthRequestToken requestToken = null;
		TwitterClientInfo twitterClientInfo;
		TwitterAsyncUploader twitterAsyncUploader;
		private Common.AccessToken accessToken = null;
		/// <summary>
		/// The default is 1 MiB (1,048,576 bytes); the constructor overwrites it with its argument.
		/// </summary>
		private int preferredUploadChunkSizeInByte = 1024 * 1024;

		/// <summary>
		/// The consumer key and secret go into one TwitterClientInfo, which is used by both the
		/// service and each later uploader.
		/// </summary>
		public TwitterManager(int id, string consumerKey, string consumerSecret, int preferredUploadChunkSizeInByte = 1024 * 1024) : base(id)
		{
			this.twitterClientInfo = new TwitterClientInfo();
			this.twitterClientInfo.ConsumerKey = consumerKey;
			this.twitterClientInfo.ConsumerSecret = consumerSecret;
			this.twitterService = new TwitterService(this.twitterClientInfo);
			this.preferredUploadChunkSizeInByte = preferredUploadChunkSizeInByte;
		}

		protected override void UploadThread(object threadUploadSettings)
		{
		    try
		    {
		        if (this.twitterService == null && this.twitterAsyncUploader != null)
		            return;

		        // If there are no settings or Authenticate has not succeeded, an error finish is
		        // reported once and no upload starts.
		        if (threadUploadSettings == null || this.accessToken == null)
		        {
		            if (!this.finishCalled)
		            {
		                OnFinished(UploadStatus.Error, null);
		                this.finishCalled = true;
		            }

		            return;
		        }

		        var twitterUploadSettings = (TwitterUploadSettings) threadUploadSettings;
		        // Only the first output path is uploaded, and an empty path is passed when the
		        // list is empty. The chunk size given is
		        // preferredUploadChunkSizeInByte.
		        this.twitterAsyncUploader = new TwitterAsyncUploader(this.twitterClientInfo,
		            this.accessToken,
		            twitterUploadSettings.outFilePathes.Count > 0 ? twitterUploadSettings.outFilePathes[0] : "",
		            this.preferredUploadChunkSizeInByte, twitterUploadSettings.description);
		        TwitterAsyncUploader.UploadEndedDelegate uploadEnded = (success, mediaId) =>
		        {
		            // Runs just before the uploader's finish, so the catch below does not report a
		            // second one.
		            this.finishCalled = true;
		        };

		        this.statusMessage = loc.GetString(17813);
		        this.twitterAsyncUploader.UploadFileSync(this.OnSetProgress, this.OnFinished, uploadEnded);
		    }
		    catch (Exception ex)
		    {
		        // Exceptions are logged here, and an error finish is reported once if none was
		        // reported yet.
		        Common.WriteExceptionToEventLog(ex);
		        if (!this.finishCalled)
		        {
		            OnFinished(UploadStatus.Error, null);
		            this.finishCalled = true;
		        }
		    }
		}

		/// <summary>
		/// Cancels the base upload first, then the uploader if one was created. Uploader failures
		/// are logged and not rethrown; without an uploader, only an info line is logged.
		/// </summary>
		public override void CancelUpload(string reason)
		{
			Log.Instance.TraceIn(Algorithm.Bootstrap(19894), Algorithm.Bootstrap(18303));
			base.CancelUpload(reason);
			if (this.twitterAsyncUploader != null)
			{
				try
				{
					this.twitterAsyncUploader.CancelUpload();
				}
				catch (Exception ex)
				{
					Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, Algorithm.Bootstrap(18072) + ex.Message);
				}
			}
			else
			{
				Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, Algorithm.Bootstrap(18282));
			}
			Log.Instance.TraceOut(Algorithm.Bootstrap(19894), Algorithm.Bootstrap(18303));
		}

		/// <summary>
		/// Each call replaces requestToken, so the PIN must come from the page of the most recent
		/// URL. A formatted suffix with the current language code is added to the URL.
		/// </summary>
		public string GetAuthenticationUrl()
		{
			this.requestToken = this.twitterService.GetRequestToken();

			return this.twitterService.GetAuthenticationUrl(this.requestToken).ToString() + string.Format(Algorithm.Bootstrap(19879), Loc.GetLanguageCode());
		}

		/// <summary>
		/// Returns null for a null PIN, and for one that does not parse as an int, such as "12a4"
		/// or "9999999999", which is above 2147483647. It also returns null on any service
		/// exception and when the screen name is empty.
		/// </summary>
		public OAuthAccessToken GetAccessTokenByPin(string pin)
		{
			if (pin == null)
			{
				return null;
			}
			int num = 0;
			if (!int.TryParse(pin, out num))
			{
				return null;
			}
			try
			{
				OAuthAccessToken oAuthAccessToken = this.twitterService.GetAccessToken(this.requestToken, pin);
				if (oAuthAccessToken.ScreenName.Length > 0)
				{
					return oAuthAccessToken;
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// The profile request verifies the credentials. On success it sets uploadUrl to
		/// TWITTER_LINK, a separator and the screen name, and keeps the token for UploadThread;
		/// otherwise it returns false and changes nothing.
		/// </summary>
		public bool Authenticate(string accessToken, string accessTokenSecret)
		{
			bool result = false;
			if (this.twitterService != null)
			{
				this.twitterService.AuthenticateWith(accessToken, accessTokenSecret);
				GetUserProfileOptions applicationsOptions = new GetUserProfileOptions();
				TwitterUser user = this.twitterService.GetUserProfile(applicationsOptions);
				if (user != null && user.ScreenName != null)
				{
					uploadUrl = TWITTER_LINK + Algorithm.Bootstrap(19933) + user.ScreenName;
					result = true;
					this.accessToken = new Common.AccessToken(accessToken, accessTokenSecret, user.ScreenName, user.ScreenName, Algorithm.Bootstrap(19921));
				}
			}
			return result;
		}

		/// <summary>
		/// Sets the 140-character limit and the link and key strings once, before first use of the
		/// type.
		/// </summary>
		static TwitterManager()
		{
			TWITTER_MAX_CHAR = 140;
			TWITTER_LINK = Algorithm.Bootstrap(19952);
			TWITTER_ENCRYPTION_KEY = Algorithm.Bootstrap(19736);
		}
	}
}
