/*
 * Connects the streaming framework to Facebook live video: it signs the user in through an
 * embedded browser, validates and identifies the token, creates and ends live broadcasts, and
 * queries destinations, statistics and remaining time. Almost every call builds a fresh
 * FacebookClient, hooks a GetCompleted or PostCompleted handler, and starts an async request, so
 * results arrive later through delegates or events rather than return values. Sign-in runs
 * HandleWebbrowserNavigated, then RequestAccessToken (a synchronous code-for-token exchange), then
 * RetrieveUserInfo, which raises AccessTokenCompleted. StartStreaming stores broadcastId, which
 * StopStreaming, UpdateChannel, OpenLiveStreamUrl, GetStatistics and GetRemainingTime all need.
 * StopStreaming clears broadcastId again, so those methods then do nothing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Net;

using Obvoto.BaseClasses.Localization;

using Facebook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Common;

namespace Obvoto.BaseClasses.Streaming.Facebook
{
	public class FacebookStreamingManager : StreamingManager
	{
		/// <summary>
		/// Client credentials are kept because RequestAccessToken sends them to the OAuth token
		/// endpoint when it trades the authorisation code for a token.
		/// </summary>
		private string client_id = "";
		private string client_secret = "";

		/// <summary>
		/// Holds the redirect URI produced by GetLoginUrl. It is parsed as a Uri to spot the
		/// redirect page and sent as redirect_uri in the token exchange, so it must be an absolute
		/// URL.
		/// </summary>
		private string request_token = "";
		/// <summary>
		/// Both hold values for the current broadcast only. StartStreaming and StopStreaming reset
		/// them to empty, and an empty broadcastId makes the broadcast-specific methods return
		/// early.
		/// </summary>
		private string streamId = "";
		private string broadcastId = "";

		/// <summary>
		/// Raised once on a thread-pool timer thread about 30 seconds before the broadcast's
		/// remaining time runs out. It is only set up when archiving is on and the remaining time
		/// is over 30 seconds.
		/// </summary>
		public event FacebookMaxDurationDelegate ReachedMaximumDuration;

		/// <summary>
		/// The login browser window uses this fixed size.
		/// </summary>
		public override System.Drawing.Size LoginFormSize
		{
			get
			{
				return new Size(592, 668);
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

		public FacebookStreamingManager(string clientId, string clientSecret) :
			base(clientId, clientSecret)
		{
			client_id = clientId;
			client_secret = clientSecret;

			string outUrl = "";
			// GetLoginUrl returns both the URL shown in the login browser and the redirect URI
			// stored in request_token. The navigation check and the token exchange both depend on
			// this redirect URI.
			Obvoto.BaseClasses.Facebook.FacebookManager.GetLoginUrl(clientId, out outUrl, out request_token);
			AuthorisationUrl = outUrl;
		}

		/// <summary>
		/// Reads /me/permissions and reports true only when every comma-separated scope from
		/// GetLoginScopes appears among the permissions whose status is granted. For example,
		/// scopes "a, b" with only "a" granted gives false. A null event, an error, a null result,
		/// missing permissions data or a parse exception also give false. The delegate is called
		/// from the completion handler, or with false if starting the request throws.
		/// </summary>
		public override void ValidateAccessToken(string accessToken, BoolDelegate accessGrantedDelegate)
		{
			BoolDelegate _accessGrantedDelegate = accessGrantedDelegate;
			
			Log.Instance.TraceIn(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken };
				fb.GetCompleted += (sender, e) =>
				{
					bool isValid = false;

					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						var response = e.GetResultData();

						if (response == null)
							break;

						try
						{
							// The result object is turned back into JSON text so Json.NET can map
							// its "data" array onto typed permission records.
							FacebookPermissionList_Json permList = JsonConvert.DeserializeObject(response.ToString(), typeof(FacebookPermissionList_Json)) as FacebookPermissionList_Json;

							if (permList != null && permList.permissions != null)
							{
								List<string> grantedPerms = new List<string>();

								foreach (FacebookPermission p in permList.permissions)
								{
									// The status is lowercased before comparing, so "GRANTED" and
									// "granted" both count.
									if (p.status.ToLower() == "granted")
									{
										grantedPerms.Add(p.permission);
									}
								}

								isValid = true;

								// Each scope is trimmed so that spaces around commas in the scope
								// list still match the granted names.
								foreach (string requiredPerm in Obvoto.BaseClasses.Facebook.FacebookManager.GetLoginScopes().Split(','))
								{
									if (!grantedPerms.Contains(requiredPerm.Trim()))
									{
										Log.Instance.TraceLine(TraceLevel.Warning, "Missing required permission: " + requiredPerm.Trim() );
										isValid = false;
										break;
									}
								}
							}

						}
						catch
						{
						}

					} while (false);

					// Every path through the do/while(false) block falls through to here, so the
					// caller hears back exactly once from the handler.
					if (_accessGrantedDelegate != null)
						_accessGrantedDelegate(isValid);
				};

				fb.GetTaskAsync("/me/permissions");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);

				if (_accessGrantedDelegate != null)
					_accessGrantedDelegate(false);
			}

			Log.Instance.TraceOut(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Set only by RequestAccessToken and read right after that call in
		/// HandleWebbrowserNavigated. This works because RequestAccessToken finishes its token
		/// exchange before it returns.
		/// </summary>
		private bool _isAuthenticated = false;

		/// <summary>
		/// Acts only when the browser has landed on the redirect page. Only scheme-independent
		/// authority plus path is compared, so the query or fragment carrying the code or error is
		/// ignored. Other pages are left alone, so the login flow keeps going.
		/// </summary>
		public override void HandleWebbrowserNavigated(Uri uri, WebBrowser webBrowser, string logoutUrl, VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate)
		{
			// Are we on the right url ?
			Uri redirectUrInfo = new Uri(request_token);
			if (redirectUrInfo.Authority + redirectUrInfo.AbsolutePath == uri.Authority + uri.AbsolutePath)
			{
				_isAuthenticated = false;

				// Success is detected through _isAuthenticated, because RequestAccessToken returns
				// nothing. When it succeeds it has already closed the browser.
				RequestAccessToken(uri.AbsoluteUri, closeBrowserDelegate);

				if (_isAuthenticated)
				{
					return;
				}
				else if (cancelBrowserDelegate != null)
				{
					// didn't get an error, but were unable to retrieve the access token so we need to cancel the submit
					// and automatically present the login screen again
					cancelBrowserDelegate();
				}
			}
		}

		/// <summary>
		/// Turns the redirect URL into an access token. If the URL is not an OAuth callback nothing
		/// happens. If it carries a code, the code is exchanged over a blocking HTTP call, and the
		/// response is parsed again as if it were a callback fragment. With a token found, user
		/// info is requested, the flag is set and the browser is closed.
		/// </summary>
		public override void RequestAccessToken(string url, VoidDelegate closeBrowserDelegate)
		{
			FacebookClient fb = new FacebookClient();

			fb.Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION;

			FacebookOAuthResult oauthResult;
			Uri callbackUri = new Uri(url);

			// A URL that is not an OAuth callback leaves _isAuthenticated false, so the caller
			// cancels and shows the login again.
			if (!fb.TryParseOAuthCallbackUrl(callbackUri, out oauthResult))
				return;

			if (oauthResult != null && !String.IsNullOrEmpty(oauthResult.Code))
			{
				// We need an extra step here - the FacebookOAuthResult's AccessToken property won't be set by default. We need to send a request to fb.com to get an access token
				WebClientTimeOut cl = new WebClientTimeOut();
				cl.TimeOut = 2000;

				try
				{
					// redirect_uri must match the one used for the login request, which is why the
					// stored request_token is sent back here.
					string getTokenUrl = string.Format("https://graph.facebook.com/oauth/access_token?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}", client_id, request_token, client_secret, oauthResult.Code);

					string response = cl.DownloadString(getTokenUrl);

					// The callback's query string is removed and the token response is appended as
					// a fragment, so TryParseOAuthCallbackUrl can pull access_token out of it. For
					// example, ".../cb?code=C" becomes ".../cb#" followed by the response text.
					string resultUrl = callbackUri.AbsoluteUri.Replace(callbackUri.Query, "");
					resultUrl += "#" + response;

					// If the download or this parse fails, the catch below swallows it.
					// oauthResult is then either left as the code-only result or replaced, and in
					// neither case does it hold a token, so the check below fails.
					fb.TryParseOAuthCallbackUrl(new Uri(resultUrl), out oauthResult);
				}
				catch{}
			}

			// Only a non-blank token counts as success. RetrieveUserInfo runs asynchronously, so
			// the flag and browser close happen before the user details arrive.
			if (oauthResult != null && !string.IsNullOrWhiteSpace(oauthResult.AccessToken))
			{
				RetrieveUserInfo(oauthResult.AccessToken);
				
				_isAuthenticated = true;

				if (closeBrowserDelegate != null)
					closeBrowserDelegate();
			}
		}

		/// <summary>
		/// Fetches /me and, when the result has both id and name, wraps the token with the user's
		/// id and name, encrypted with STREAMING_ENCRYPTION_KEY, and raises AccessTokenCompleted.
		/// On any failure no event is raised and the caller gets no signal.
		/// </summary>
		protected override void RetrieveUserInfo(string accessToken)
		{
			string _accessToken = accessToken;

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = _accessToken };
				fb.GetCompleted += (sender, e) =>
				{
					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						IDictionary<string, object> result = e.GetResultData() as IDictionary<string, object>;

						if (result == null || !result.Keys.Contains("id") || !result.Keys.Contains("name"))
							break;

						string uid = (string)result["id"];
						string name = (string)result["name"];

						// The stored token is encrypted with STREAMING_ENCRYPTION_KEY.
						// OpenChannelUrl, OpenLiveStreamUrl and GetStatistics decrypt it with the
						// same key.
						AccessToken token = new Common.AccessToken(_accessToken, null, uid, name, STREAMING_ENCRYPTION_KEY);

						if (AccessTokenCompleted != null)
							AccessTokenCompleted(token);

						return;
					} while (false);
				};

				fb.GetTaskAsync("/me");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);
			}
		}

		/// <summary>
		/// Logs out by loading the logout URL in a hidden WebBrowser on a dedicated STA thread.
		/// logoutDelegate then runs on that worker thread, not on the caller's thread, once
		/// navigation completes. With an empty token it runs straight away on the same worker
		/// thread.
		/// </summary>
		public override void LogoutUser(string accessToken, VoidDelegate logoutDelegate)
		{
			string _accessToken = accessToken;
			VoidDelegate _logoutDelegate = logoutDelegate;

			Thread _logoutThread = new Thread(delegate()
			{
				if (!string.IsNullOrEmpty(_accessToken))
				{
					// next gives the page to go to after logout. Navigation to that page is what
					// fires the Navigated handler below.
					Uri logoutUri = new FacebookClient().GetLogoutUrl(new { access_token = _accessToken, next = "oauth/logoutsuccess.html" });

					if (!string.IsNullOrEmpty(logoutUri.AbsoluteUri))
					{
						WebBrowser _webBrowser = new WebBrowser(); /* needs to run in an STA thread */
						// The first Navigated event reports completion and ends this thread's
						// message loop, which lets Application.Run return and the thread finish.
						_webBrowser.Navigated += new WebBrowserNavigatedEventHandler(delegate(object webSender, WebBrowserNavigatedEventArgs webEvent)
						{
							if (_logoutDelegate != null)
								_logoutDelegate();
							Application.ExitThread();
						});
						_webBrowser.Navigate(logoutUri);		// start the logout process. Perform a GET action on the logout URI
						// WebBrowser events are delivered only while a message loop is pumping, so
						// this blocks the worker thread until ExitThread is called.
						Application.Run();
						return;
					}
				}

				// Reached when there is no token or the logout URL is empty. The caller is still
				// notified, so logout never leaves it waiting in these cases.
				if (_logoutDelegate != null)
					_logoutDelegate();
			});

			//indicate this thread should run as a single threaded apartment thread. Required for WinForms ActiveX
			_logoutThread.SetApartmentState(ApartmentState.STA);
			_logoutThread.Start();
		}

		/// <summary>
		/// Remaining broadcast time in seconds when the warning timer was armed. It is passed to
		/// ReachedMaximumDuration and reset to 0 on start and stop.
		/// </summary>
		private int _remainingSeconds = 0;
		/// <summary>
		/// One-shot timer for the maximum-duration warning. StopStreaming disposes it so a stopped
		/// broadcast does not raise the event.
		/// </summary>
		private System.Threading.Timer timer;
		/// <summary>
		/// Copied from settings at start and reset to true on stop.
		/// </summary>
		private bool _archiveOnline = true;

		/// <summary>
		/// Creates a live video on the destination given by existingStreamId, which may be a group,
		/// page or event id, or "me" when blank. The callback receives OK, the secure stream URL
		/// split at "sign_hash", and the part after it as the qualifier. If the response has no
		/// "sign_hash", the status stays InternalServerError while broadcastId is still stored.
		/// </summary>
		public override void StartStreaming(string accessToken, string existingStreamId, StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback)
		{
			Log.Instance.TraceIn(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);

			// Clearing these first means any remaining-time reply from a previous broadcast fails
			// the broadcast-id comparison below.
			streamId = "";
			broadcastId = "";

			_remainingSeconds = 0;
			_archiveOnline = settings.archiveOnline;

			FacebookClient fb = new FacebookClient();

			fb.Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION;
			fb.AccessToken = accessToken;

			IDictionary<string, object> parameters = new Dictionary<string, object>();

			if (!string.IsNullOrEmpty(tags.Status))
			{
				parameters["title"] = tags.Status;
			}

			if (!string.IsNullOrEmpty(tags.Description))
			{
				parameters["description"] = tags.Description;
			}

			// privacy is sent only for the four Facebook privacy values. GetPrivacy returns null
			// for anything else, so other values are left out.
			if (tags.Privacy == StreamingPrivacy.Facebook_Everyone || tags.Privacy == StreamingPrivacy.Facebook_AllFriends ||
				tags.Privacy == StreamingPrivacy.Facebook_FriendsOfFriends || tags.Privacy == StreamingPrivacy.Facebook_Self)
			{
				parameters["privacy"] = GetPrivacy(tags.Privacy);
			}

			// attempt to archive with the Facebook video
			parameters["save_vod"] = true;

			// On an error the callback gets InternalServerError with the message and returns at
			// once. Every other path reaches the single callback after the loop. Exceptions while
			// reading the response become sError.
			fb.PostCompleted += (sender, e) =>
				{
					System.Net.HttpStatusCode httpStatus = System.Net.HttpStatusCode.InternalServerError;
					string sError = null;
					string secureStreamUrl = null;
					string qualifier = null;

					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							sError = e.Error.Message;
							if (callback != null)
								callback(System.Net.HttpStatusCode.InternalServerError, e.Error.Message, null, null, null, null);
							return;
						}

						// Response available
						try
						{
							var response = e.GetResultData() as IDictionary<string, object>;

							// Both keys are required. Without them the callback reports
							// InternalServerError with null URLs.
							if (response != null && response.ContainsKey("secure_stream_url") && response.ContainsKey("id"))
							{
								string signedPrefix = "sign_hash";
								secureStreamUrl = (string)response["secure_stream_url"];

								// For ".../x?a=1&sign_hash=XYZ", signEnd points just past
								// "sign_hash", so qualifier is "=XYZ" and the URL becomes
								// ".../x?a=1&sign_hash". The two parts rejoin into the original
								// string.
								int signStart = secureStreamUrl.IndexOf(signedPrefix);
								if (signStart >= 0)
								{
									int signEnd = signStart + signedPrefix.Length;
									qualifier = secureStreamUrl.Substring(signEnd, secureStreamUrl.Length - signEnd);
									secureStreamUrl = secureStreamUrl.Remove(secureStreamUrl.Length - qualifier.Length);

									httpStatus = System.Net.HttpStatusCode.OK;
								}
								broadcastId = (string)response["id"];

								// The maximum-duration warning is armed only for successful
								// broadcasts with archiving enabled. That is also the only case
								// where streamId is set, so ReachedMaximumDuration reports the
								// destination id.
								if (httpStatus == System.Net.HttpStatusCode.OK && settings.archiveOnline)
								{
									streamId = existingStreamId;
									// Captured so that a late remaining-time reply for an older
									// broadcast is ignored if a new broadcast has replaced
									// broadcastId.
									string startedBroadcastId = broadcastId;
									GetRemainingTime(
										accessToken,
										new IntDelegate(delegate(int secondsLeft)
										{
											// 30 or fewer seconds leave no room for a 30-second
											// warning, so no timer is created.
											if (secondsLeft <= 30 || startedBroadcastId != broadcastId)
												return;

											_remainingSeconds = secondsLeft;

											// For secondsLeft = 300, the due time is (300 - 30) *
											// 1000 = 270000 ms. The period is Timeout.Infinite, so
											// the timer fires only once.
											timer = new System.Threading.Timer(new TimerCallback(delegate(Object state)
											{
												if (ReachedMaximumDuration != null)
													ReachedMaximumDuration(streamId, _remainingSeconds);
											}
											), this, (secondsLeft - 30) * 1000/*30 seconds before time ends*/, Timeout.Infinite);
										}
										)
									);
								}
							}
						}
						catch (Exception ex)
						{
							sError = ex.Message;
						}

					} while (false);

					// Callback with stream information
					if (callback != null)
						callback(httpStatus, sError, secureStreamUrl, null, qualifier, null);

					return;
				};

			try
			{
				string id = existingStreamId;

				if (string.IsNullOrWhiteSpace(id))
					id = "me";	// The user's live stream

				// fb is passed as the user state. The outcome, including failures, arrives through
				// PostCompleted above. Only exceptions thrown while starting the request reach the
				// catch.
				fb.PostTaskAsync("/" + id + "/live_videos", parameters, fb, System.Threading.CancellationToken.None);
			}
			catch (Exception ex)
			{
				if (callback != null)
					callback(System.Net.HttpStatusCode.InternalServerError, ex.Message, null, null, null, null);
			}

			Log.Instance.TraceOut(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Ends the current broadcast by posting end_live_video to broadcastId. The callback gets
		/// OK or InternalServerError from that post. With no broadcast it gets OK at once.
		/// </summary>
		public override void StopStreaming(string accessToken, bool removeVideo, HttpStatusDelegate callback)
		{
			Log.Instance.TraceIn(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);

			// The warning timer is disposed before anything else so it cannot fire for a broadcast
			// that is being stopped.
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}

			if (!string.IsNullOrWhiteSpace(broadcastId))
			{
				FacebookClient fb = new FacebookClient();

				fb.Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION;
				fb.AccessToken = accessToken;

				IDictionary<string, object> parameters = new Dictionary<string, object>();

				parameters["end_live_video"] = true;
				fb.PostCompleted += (sender, e) =>
				{
					if (callback != null)
						callback((e.Error == null) ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.InternalServerError);
				};

				try
				{
					// broadcastId is read here, before the reset below, so clearing the fields
					// straight after does not affect this in-flight request.
					fb.PostTaskAsync(broadcastId, parameters, fb, System.Threading.CancellationToken.None);
				}
				catch
				{
					if (callback != null)
						callback(System.Net.HttpStatusCode.InternalServerError);
				}
			}
			else
			{
				if (callback != null)
					callback(System.Net.HttpStatusCode.OK);
			}

			// State is cleared without waiting for the end request to complete, so the
			// broadcast-specific methods stop working as soon as this returns.
			streamId = "";
			broadcastId = "";
			_remainingSeconds = 0;
			_archiveOnline = true;

			Log.Instance.TraceOut(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Reports OK at once. Nothing is needed here, because the broadcast is created ready to
		/// receive the stream in StartStreaming.
		/// </summary>
		public override void SetStreamingLive(HttpStatusDelegate callback)
		{
			Log.Instance.TraceIn(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);

			if (callback != null)
				callback(System.Net.HttpStatusCode.OK);

			Log.Instance.TraceOut(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}

		public delegate void FacebookLiveStreamDestinationsDelegate(string userId, List<FacebookGroup> groups, List<FacebookPage> pages, List<FacebookEvent> events);

		/// <summary>
		/// Fetches groups, then pages, then events, one after another, each started from the
		/// previous one's callback, and hands all three to destinationsDelegate. The user id is
		/// always "me". The TraceOut below usually runs before these results arrive.
		/// </summary>
		public void GetAvailableLiveStreamDestinations(string accessToken, FacebookLiveStreamDestinationsDelegate destinationsDelegate)
		{
			Log.Instance.TraceIn(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);

			GetGroups(accessToken, delegate(List<FacebookGroup> groups)
			{
				GetPages(accessToken, delegate(List<FacebookPage> pages)
				{
					GetEvents(accessToken, delegate(List<FacebookEvent> events)
					{
						if (destinationsDelegate != null)
							destinationsDelegate("me", groups, pages, events);
					}
					);
				}
				);
			}
			);

			Log.Instance.TraceOut(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Flattens the destinations into one list: the timeline entry for "me" first, then groups,
		/// pages and events in that order. Each one's id becomes the destination id StartStreaming
		/// can later use. Null lists from failed requests just add nothing.
		/// </summary>
		public void GetUpcomingLiveEvents(string accessToken, LiveEventsDelegate callback)
		{
			LiveEventsDelegate _callback = callback;

			GetAvailableLiveStreamDestinations(accessToken, delegate(string userId, List<FacebookGroup> groups, List<FacebookPage> pages, List<FacebookEvent> events)
			{
				List<StreamingLiveEvent> liveEvents = new List<StreamingLiveEvent>();

				// Set default list item to Facebook.com
				liveEvents.Add(new StreamingLiveEvent(userId, Loc.GetString("id_timeline"), StreamingDestinationType.Timeline, "", DateTime.MinValue, DateTime.MinValue));

				if (groups != null)
				{
					foreach (FacebookGroup group in groups)
					{
						liveEvents.Add(new StreamingLiveEvent(group.id, group.name, StreamingDestinationType.Group, "", DateTime.MinValue, DateTime.MinValue));
					}
				}

				if (pages != null)
				{
					foreach (FacebookPage page in pages)
					{
						// Pages carry their own page access token, which is attached to the entry
						// so streaming to a page can use that token instead of the user's.
						StreamingLiveEvent evt = new StreamingLiveEvent(page.id, page.name, StreamingDestinationType.Page, "", DateTime.MinValue, DateTime.MinValue);
						evt.AccessToken = page.accessToken;
						liveEvents.Add(evt);
					}
				}

				if (events != null)
				{
					foreach (FacebookEvent evt in events)
					{
						liveEvents.Add(new StreamingLiveEvent(evt.id, evt.name, StreamingDestinationType.Event, "", DateTime.MinValue, DateTime.MinValue));
					}
				}

				if (_callback != null)
					_callback(liveEvents);
			}
			);
		}

		public delegate void FacebookGroupsDelegate(List<FacebookGroup> groups);

		/// <summary>
		/// Reads /me/groups. The delegate gets an empty list when the response fails or cannot be
		/// parsed, and null only when starting the request throws.
		/// </summary>
		public void GetGroups(string accessToken, FacebookGroupsDelegate groupsDelegate)
		{
			FacebookGroupsDelegate _groupsDelegate = groupsDelegate;

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken };
				fb.GetCompleted += (sender, e) =>
				{
					List<FacebookGroup> groups = new List<FacebookGroup>();

					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						var response = e.GetResultData();

						if (response == null)
							break;

						try
						{
							FacebookGroupList_Json groupList = JsonConvert.DeserializeObject(response.ToString(), typeof(FacebookGroupList_Json)) as FacebookGroupList_Json;

							// A response without a "data" array leaves groups null, and the
							// foreach then throws into the empty catch, so the delegate still
							// receives the empty list.
							if (groupList != null)
							{
								foreach (FacebookGroup g in groupList.groups)
								{
									groups.Add(g);
								}
							}
						}
						catch
						{
						}
					} while (false);

					if (_groupsDelegate != null)
						_groupsDelegate(groups);
				};

				fb.GetTaskAsync("/me/groups");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);

				if (_groupsDelegate != null)
					_groupsDelegate(null);
			}
		}

		public delegate void FacebookPagesDelegate(List<FacebookPage> pages);

		/// <summary>
		/// Reads /me/accounts and keeps only pages whose tasks include "MANAGE". Pages without a
		/// tasks array are dropped. Each page's name and tasks are logged. Failure gives an empty
		/// list, and a throw while starting gives null.
		/// </summary>
		public void GetPages(string accessToken, FacebookPagesDelegate pagesDelegate)
		{
			FacebookPagesDelegate _pagesDelegate = pagesDelegate;

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken };
				fb.GetCompleted += (sender, e) =>
				{
					// TraceInit and TraceTerminate bracket the log calls in this handler, which
					// runs on the completion callback rather than on the caller's thread.
					Log.Instance.TraceInit();
					
					List<FacebookPage> pages = new List<FacebookPage>();

					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						var response = e.GetResultData();

						if (response == null)
							break;

						try
						{
							FacebookPageList_Json pageList = JsonConvert.DeserializeObject(response.ToString(), typeof(FacebookPageList_Json)) as FacebookPageList_Json;

							if (pageList != null)
							{
								foreach (FacebookPage p in pageList.pages)
								{
									if (p.tasks != null)
									{
										string tasks = "";
										foreach (string t in p.tasks)
										{
											tasks += ", " + t;
										}

										Log.Instance.TraceLine(TraceLevel.Info, " ]" + p.name + " ]" + tasks);

										// The comparison is exact and case-sensitive, so "manage"
										// would not match.
										if (p.tasks.Contains("MANAGE"))
										{
											pages.Add(p);
										}
									}
								}
							}
						}
						catch
						{
						}
					} while (false);

					Log.Instance.TraceTerminate();

					if (_pagesDelegate != null)
						_pagesDelegate(pages);
				};

				fb.GetTaskAsync("/me/accounts");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);

				if (_pagesDelegate != null)
					_pagesDelegate(null);
			}
		}
		
		public delegate void FacebookEventsDelegate(List<FacebookEvent> events);

		/// <summary>
		/// Reads /me/events. Unlike groups and pages, the list starts as null, so any failure gives
		/// the delegate null, not an empty list.
		/// </summary>
		public void GetEvents(string accessToken, FacebookEventsDelegate eventsDelegate)
		{
			FacebookEventsDelegate _eventsDelegate = eventsDelegate;

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken };
				fb.GetCompleted += (sender, e) =>
				{
					List<FacebookEvent> events = null;

					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						var response = e.GetResultData();

						if (response == null)
							break;

						try
						{
							FacebookEventList_Json eventList = JsonConvert.DeserializeObject(response.ToString(), typeof(FacebookEventList_Json)) as FacebookEventList_Json;

							if (eventList != null)
							{
								// A missing "data" array makes ToList throw, which the empty catch
								// swallows, leaving events null.
								events = eventList.events.ToList();
							}
						}
						catch
						{
						}
					} while (false);

					if (_eventsDelegate != null)
						_eventsDelegate(events);
				};

				fb.GetTaskAsync("/me/events");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);

				if (_eventsDelegate != null)
					_eventsDelegate(null);
			}
		}

		/// <summary>
		/// Always reports true, so every Facebook account is treated as having a channel.
		/// </summary>
		public override void HasChannel(string accessToken, BoolDelegate callback)
		{
			if (callback != null)
				callback(true);
		}

		/// <summary>
		/// Decrypts the stored token with STREAMING_ENCRYPTION_KEY, looks up the user's id on /me,
		/// and opens FACEBOOK_LINK plus that id with the system's default handler. Failures are
		/// only logged or ignored, and the caller gets no result.
		/// </summary>
		public override void OpenChannelUrl(Common.AccessToken accessToken)
		{
			Log.Instance.TraceIn(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY) };
				fb.GetCompleted += (sender, e) =>
				{
					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						IDictionary<string, object> response = e.GetResultData() as IDictionary<string, object>;

						if (response == null || !response.Keys.Contains("id"))
							break;

						string id = (string)response["id"];
						if (string.IsNullOrWhiteSpace(id))
							break;

						string fbUrl = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_LINK + id;

						try
						{
							// Process.Start with a URL hands it to the shell's default browser.
							// Errors from that are ignored.
							Process.Start(fbUrl);
						}
						catch
						{
						}
					} while (false);
				};

				fb.GetTaskAsync("/me");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);
			}

			Log.Instance.TraceOut(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Does nothing without a current broadcast. Otherwise it queries the broadcast and opens
		/// FACEBOOK_LINK plus the id from the response, in the same way as OpenChannelUrl.
		/// </summary>
		public override void OpenLiveStreamUrl(Common.AccessToken accessToken)
		{
			Log.Instance.TraceIn(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);

			if (string.IsNullOrWhiteSpace(broadcastId))
				return;

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY) };
				fb.GetCompleted += (sender, e) =>
				{
					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						IDictionary<string, object> response = e.GetResultData() as IDictionary<string, object>;

						if (response == null || !response.Keys.Contains("id"))
							break;

						string id = (string)response["id"];
						if (string.IsNullOrWhiteSpace(id))
							break;

						id = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_LINK + id;

						try
						{
							Process.Start(id);
						}
						catch
						{
						}
					} while (false);
				};

				fb.GetTaskAsync("/" + broadcastId + "?fields=permalink_url");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);
			}

			Log.Instance.TraceOut(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Left empty, while CanOpenChannelUrl and CanOpenLiveStreamUrl both return true.
		/// </summary>
		public override void OpenLiveStreamDashboardUrl(Common.AccessToken accessToken)
		{
		}

		/// <summary>
		/// Changes title, description and privacy on the current broadcast using the same rules as
		/// StartStreaming, and does nothing when no broadcast is running. The outcome is only
		/// logged, with no callback, and userName is not read.
		/// </summary>
		public override void UpdateChannel(string userName, string accessToken, StreamingTags tags)
		{
			Log.Instance.TraceIn(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);

			if (string.IsNullOrWhiteSpace(broadcastId))
				return;

			IDictionary<string, object> parameters = new Dictionary<string, object>();

			if (!string.IsNullOrEmpty(tags.Status))
			{
				parameters["title"] = tags.Status;
			}

			if (!string.IsNullOrEmpty(tags.Description))
			{
				parameters["description"] = tags.Description;
			}

			if (tags.Privacy == StreamingPrivacy.Facebook_Everyone || tags.Privacy == StreamingPrivacy.Facebook_AllFriends ||
				tags.Privacy == StreamingPrivacy.Facebook_FriendsOfFriends || tags.Privacy == StreamingPrivacy.Facebook_Self)
			{
				parameters["privacy"] = GetPrivacy(tags.Privacy);
			}

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken };
				fb.PostCompleted += (sender, e) =>
				{
					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						IDictionary<string, object> response = e.GetResultData() as IDictionary<string, object>;
					} while (false);
				};

				// Posting to the broadcast's own id edits that live video in place instead of
				// creating a new one.
				fb.PostTaskAsync("/" + broadcastId, parameters);
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);
			}

			Log.Instance.TraceOut(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Requests live_views for the current broadcast and passes it as numViews. With no
		/// broadcast, or on any error or missing field, the callback is never called, so callers
		/// must not wait on it.
		/// </summary>
		public override void GetStatistics(Common.AccessToken accessToken, StreamingStatisticsDelegate callback)
		{
			StreamingStatisticsDelegate _callback = callback;

			if (string.IsNullOrWhiteSpace(broadcastId))
				return;

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken.DecryptKey(STREAMING_ENCRYPTION_KEY) };
				fb.GetCompleted += (sender, e) =>
				{
					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						IDictionary<string, object> response = e.GetResultData() as IDictionary<string, object>;

						if (response == null)
							break;

						if (!response.Keys.Contains("live_views"))
							break;

						StreamingStatistics stats = new StreamingStatistics();

						// Convert.ToInt32 accepts the numeric type the JSON result gives, such as
						// a long, and throws if the value is out of int range.
						stats.numViews = Convert.ToInt32(response["live_views"]);

						if (_callback != null)
							_callback(stats);

						return;
					} while (false);
				};
				// DO NOT USE "/me/live_videos"
				fb.GetTaskAsync("/" + broadcastId + "?fields=live_views,status");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);
			}
		}

		/// <summary>
		/// Requests seconds_left for the current broadcast and calls back only on success. It takes
		/// a plain token, not an encrypted one, because StartStreaming passes the same token it
		/// posted with.
		/// </summary>
		public void GetRemainingTime(string accessToken, IntDelegate callback)
		{
			IntDelegate _callback = callback;

			if (string.IsNullOrWhiteSpace(broadcastId))
				return;

			try
			{
				FacebookClient fb = new FacebookClient { Version = Obvoto.BaseClasses.Facebook.FacebookManager.FACEBOOK_API_VERSION, AccessToken = accessToken };
				fb.GetCompleted += (sender, e) =>
				{
					do
					{
						if (e == null)
							break;

						if (e.Error != null)
						{
							Log.Instance.TraceLine(TraceLevel.Error, "Error : " + e.Error.Message);
							break;
						}

						// Response available
						IDictionary<string, object> response = e.GetResultData() as IDictionary<string, object>;

						if (response == null || !response.Keys.Contains("seconds_left"))
							break;

						// Read as int seconds. StartStreaming multiplies this by 1000 for the
						// timer, so values up to about 2.1 million seconds fit.
						int secondsLeft = Convert.ToInt32(response["seconds_left"]);

						if (_callback != null)
							_callback(secondsLeft);

						return;
					} while (false);
				};

				fb.GetTaskAsync("/" + broadcastId + "?fields=seconds_left");
			}
			catch (Exception ex)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Error : " + ex.Message);
			}
		}
		
		/// <summary>
		/// Maps the four Facebook privacy values to the strings the API expects. Callers check for
		/// these four first, so the null default is never sent.
		/// </summary>
		private string GetPrivacy(StreamingPrivacy privacy)
		{
			switch (privacy)
			{
				case StreamingPrivacy.Facebook_Everyone:
					return "EVERYONE";
				case StreamingPrivacy.Facebook_AllFriends:
					return "ALL_FRIENDS";
				case StreamingPrivacy.Facebook_FriendsOfFriends:
					return "FRIENDS_OF_FRIENDS";
				case StreamingPrivacy.Facebook_Self:
					return "SELF";
				default:
					return null;
			}
		}
		
		#region Facebook Classes
		/// <summary>
		/// Wrappers like this one map the "data" array that Graph list responses carry. They exist
		/// only for deserialising and are private.
		/// </summary>
		private class FacebookGroupList_Json
		{
			[JsonProperty(PropertyName = "data")]
			public FacebookGroup[] groups;
		}

		/// <summary>
		/// Public because it is handed to callers through FacebookGroupsDelegate and the
		/// destination callback. The administrator field is mapped but not used for filtering here.
		/// </summary>
		public class FacebookGroup
		{
			[JsonProperty(PropertyName = "id")]
			public string id = "";

			[JsonProperty(PropertyName = "name")]
			public string name = "";
			
			[JsonProperty(PropertyName = "administrator")]
			public bool administrator = false;
		}

		private class FacebookPageList_Json
		{
			[JsonProperty(PropertyName = "data")]
			public FacebookPage[] pages;
		}

		public class FacebookPage
		{
			[JsonProperty(PropertyName = "id")]
			public string id = "";

			[JsonProperty(PropertyName = "name")]
			public string name = "";

			[JsonProperty(PropertyName = "access_token")]
			public string accessToken = "";

			/// <summary>
			/// Stays null when the response has no tasks. GetPages skips such pages.
			/// </summary>
			[JsonProperty(PropertyName = "tasks")]
			public string[] tasks = null;
		}

		private class FacebookEventList_Json
		{
			[JsonProperty(PropertyName = "data")]
			public FacebookEvent[] events;
		}

		public class FacebookEvent
		{
			[JsonProperty(PropertyName = "id")]
			public string id = "";

			[JsonProperty(PropertyName = "name")]
			public string name = "";
		}

		private class FacebookPermissionList_Json
		{
			[JsonProperty(PropertyName = "data")]
			public FacebookPermission[] permissions;
		}

		/// <summary>
		/// Only entries whose status is "granted" in any letter case count toward
		/// ValidateAccessToken's scope check.
		/// </summary>
		public class FacebookPermission
		{
			[JsonProperty(PropertyName = "permission")]
			public string permission = "";

			[JsonProperty(PropertyName = "status")]
			public string status = "";
		}
		#endregion
	}
}
