/*
 * Connects the application to the Restream service. It builds an OAuth authorisation URL, turns
 * the code that reaches the embedded browser into a combined access/refresh token plus a user
 * profile, and fetches the stream key used when streaming starts. Every API call goes through
 * SendRequest, which starts an asynchronous Hammock request and passes the status, the
 * deserialised JSON object and a refresh flag to a CallBackDelegate. Host names and the redirect
 * URI are static and set once in the static constructor. The client credentials and a per-instance
 * state GUID are set in the constructor and reused by the token calls. Ingest servers come from a
 * JSON feed, with a local backup file and a built-in fallback.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

using System.Web;

using Hammock;
using Hammock.Web;

using Newtonsoft.Json;


namespace Obvoto.BaseClasses.Streaming.RestreamIo
{
    /// <summary>
    /// Streaming manager for Restream, built on the shared StreamingManager base. Stop, go-live,
    /// channel check and logout calls are answered at once without contacting the service.
    /// </summary>
    public class RestreamIoManager : StreamingManager
	{
        // Variables
        private static string apiHost;
        /// <summary>
        /// Static hosts are assigned in the static constructor, which runs before the first
        /// instance constructor, so they are already set when AuthorisationUrl is built.
        /// </summary>
        private static string appHost;
        private static string authHost;
        /// <summary>
        /// Sent both in the authorisation URL and in the code-for-token exchange, and also used to
        /// recognise which browser navigations carry the login result.
        /// </summary>
        private static string redirectUri;
        /// <summary>
        /// Kept so GetTokenFromCode and RefreshAccessToken can build their HTTP Basic authorisation
        /// header.
        /// </summary>
        private string restreamClientId = "";
        private string restreamClientSecret = "";
        /// <summary>
        /// A new GUID per manager instance, sent as the state parameter and checked in
        /// RequestAccessToken against the state returned in the redirect.
        /// </summary>
        private System.Guid stateGuid = System.Guid.NewGuid();
        /// <summary>
        /// Optional override for the ingest server feed; when null or empty, GetServers uses its
        /// built-in feed address.
        /// </summary>
        private string ingestServersUrl;

		// Properties

		public override Size			LoginFormSize			=> new Size( 490, 650 );
		/// <summary>
		/// No channel page is opened for this service (OpenChannelUrl is empty), but
		/// OpenLiveStreamUrl opens the user's channel URLs.
		/// </summary>
		public override bool			CanOpenChannelUrl		=> false;
		public override bool			CanOpenLiveStreamUrl	=> true;
		public override bool			SuppressCookiePersist	=> false;
		/// <summary>
		/// Asks the host to end the browser session after login, so each login starts without
		/// earlier session state.
		/// </summary>
		public override bool			EndBrowserSession		=> true;

		public string					IngestServersUrl		{ get => ingestServersUrl; set => ingestServersUrl = value; }

		/// <summary>
		/// The credentials are passed to the base class and also kept locally for the token
		/// endpoints' Basic authentication.
		/// </summary>
		public RestreamIoManager( string clientId, string clientSecret ) : base( clientId, clientSecret )
		{
            restreamClientId = clientId;
            restreamClientSecret = clientSecret;
			AuthorisationUrl = "https://api.restream.io/oauth/token";
			AuthorisationUrl += "?response_type=code";
			AuthorisationUrl = AuthorisationUrl + "&client_id=" + clientId;
			// The redirect URI is URL-encoded because it is embedded as a query parameter value.
			AuthorisationUrl = AuthorisationUrl + "&redirect_uri=" + System.Web.HttpUtility.UrlEncode( redirectUri );
			// force_verify makes the service show its login again, and the instance's state GUID
			// lets the redirect be matched to this request.
			AuthorisationUrl = AuthorisationUrl + "&force_verify=true&state=" + stateGuid.ToString();
		}

		/// <summary>
		/// Returns the ingest servers as a list that is never empty and is sorted by name. The
		/// sources are tried in order: the download, then the backup file, then a single built-in
		/// default.
		/// </summary>
		public StreamingServerList GetServers( string backupFilePath )
		{
			Log.Instance.TraceIn( "RestreamIoManager", "GetServers" );

			StreamingServerList		serverList	= new StreamingServerList();

			string					serversUrl			= IngestServersUrl;
			// Null and empty are treated the same: either falls back to the built-in feed.
			if( string.IsNullOrEmpty( serversUrl ) ) serversUrl = @"http://feed.combinedinformation.plus/rio_feed.json";

			Log.Instance.TraceLine( TraceLevel.Info, "GetServers() from Internet: " + serversUrl );
			string				jsonData			= "";
			try
			{
				// A 2.5 second timeout keeps a slow or unreachable feed from holding up the caller
				// for long; any failure is logged and leaves jsonData empty.
				using( WebClientTimeOut	webClient			= new WebClientTimeOut {TimeOut = 2500} )
				{
					jsonData = webClient.DownloadString( serversUrl );
				}
			}
			catch( Exception ex )
			{
				Log.Instance.TraceLine( TraceLevel.Error, ex.Message );
			}

			// The backup file is only read when the download produced nothing.
			if( string.IsNullOrEmpty( jsonData ) && File.Exists( backupFilePath ) )
			{
				Log.Instance.TraceLine( TraceLevel.Info, "GetServers() from cached local file: " + backupFilePath );
				try
				{
					StreamReader		reader				= new StreamReader( backupFilePath );
					jsonData = reader.ReadToEnd();
					reader.Close();
					reader.Dispose();
				}
				catch( Exception ex )
				{
					Log.Instance.TraceLine( TraceLevel.Error, ex.Message );
				}
			}

			if( !string.IsNullOrEmpty( jsonData ) )
			{
				Log.Instance.TraceLine( TraceLevel.Info, "GetServers() Backing up to local file: " + backupFilePath );
				try
				{
					// The data must deserialise to a non-null list before it is written, so text
					// that parses as JSON null is never saved as the backup. Data read from the
					// backup is also written back unchanged.
					if( JsonConvert.DeserializeObject<List<RestreamIoServer_Json>>( jsonData ) == null ) throw new InvalidDataException( "No server list in downloaded data" );
					if( !Directory.Exists( Path.GetDirectoryName( backupFilePath ) ) )
					{
						Common.SafeCreateDirectory( Path.GetDirectoryName( backupFilePath ) );
					}
					// Overwrites any existing backup. A failure here is logged and does not stop
					// the parsing below.
					StreamWriter		backupWriter		= new StreamWriter( backupFilePath );
					backupWriter.Write( jsonData );
					backupWriter.Close();
					backupWriter.Dispose();
				}
				catch( Exception ex )
				{
					Log.Instance.TraceLine( TraceLevel.Error, ex.Message );
				}

				Log.Instance.TraceLine( TraceLevel.Info, "GetServers() Parsing JSON data" );
				try
				{
					// A parse failure part-way through is caught and logged, and the servers
					// already added stay in the list.
					List<RestreamIoServer_Json>		servers				= JsonConvert.DeserializeObject<List<RestreamIoServer_Json>>( jsonData );
					foreach( RestreamIoServer_Json	server in servers )
					{
						StreamingServer		streamingServer		= new StreamingServer();
						streamingServer.name = server.name;
						streamingServer.url_template = "rtmp://" + server.url + "/live";
						serverList.Add( streamingServer );
					}
				}
				catch( Exception ex )
				{
					Log.Instance.TraceLine( TraceLevel.Error, ex.Message );
				}
			}

			// Covers a failed download with no usable backup, unparseable JSON and an empty array
			// alike.
			if( serverList.Count <= 0 )
			{
				StreamingServer		streamingServer		= new StreamingServer();
				streamingServer.name			= "Primary";
				streamingServer.url_template	= "rtmp://live.restream.io";
				serverList.Add( streamingServer );
			}

			Log.Instance.TraceLine( TraceLevel.Info, "GetServers() returning " + serverList.Count + " servers" );

			Log.Instance.TraceLine( TraceLevel.Info, "GetServers() Sorting server list" );
			// Sort Servers list
			serverList.Sort( delegate( StreamingServer server1, StreamingServer server2 )
			{
				// Ordinal-culture string comparison of names. A null name on the left would throw
				// here, because names come straight from the feed.
				return server1.name.CompareTo( server2.name );
			});

			Log.Instance.TraceOut( "RestreamIoManager", "GetServers" );

			return serverList;
		}

        /// <summary>
        /// Reports through accessGrantedDelegate whether the combined token still works, using the
        /// stream key request as the probe. A token refreshed along the way is passed to
        /// TokenRefreshedDelegate before access is granted.
        /// </summary>
        public override void ValidateAccessToken(string combinedAccessToken, BoolDelegate accessGrantedDelegate)
        {
            Log.Instance.TraceIn("RestreamIoManager", "ValidateAccessToken");

            // The probe is asynchronous, so TraceOut below is logged before any result arrives.
            GetStreamKey(combinedAccessToken, (statusCode, responseDataType, responseData, refreshOnFail) =>
            {
                // If error and we can refresh, then refresh the access token
                if (statusCode == HttpStatusCode.Unauthorized && refreshOnFail == true)
                {
                    // A refresh is only tried when SendRequest flagged the 401 as refreshable. Any
                    // other failure is reported as false by the line after this block.
                    RefreshAccessToken(combinedAccessToken, (gestatusCode2, responseDataType2, responseData22,
                        refreshOnFail22) =>
                    {
                        if (gestatusCode2 == HttpStatusCode.OK)
                        {
                            RestreamIoTokenV2_Json tokenData = responseData22 as RestreamIoTokenV2_Json;
                            if ((null != tokenData) && (null != tokenData.accessToken))
                            {
                                // The new refresh token from the response is combined with the new
                                // access token, replacing the old pair as a whole.
                                string newCombinedToken = CombineToken(tokenData.accessToken, tokenData.refreshToken);

                                TokenRefreshedDelegate?.Invoke(newCombinedToken);
                                accessGrantedDelegate?.Invoke(true);
                            }
                            else
                            {
                                accessGrantedDelegate?.Invoke(false);
                            }
                        }
                        else
                        {
                            accessGrantedDelegate?.Invoke(false);
                        }
                    });
                    // Returning here stops the outer result from also being reported, so the
                    // delegate is called once per validation.
                    return;
                }

                // Any status other than 200 that did not lead to a refresh counts as access
                // denied.
                accessGrantedDelegate?.Invoke(statusCode == HttpStatusCode.OK);
            });

            Log.Instance.TraceOut("RestreamIoManager", "ValidateAccessToken");;
        }

        /// <summary>
        /// Each navigation in the login browser is passed on to RequestAccessToken, which decides
        /// whether the URL is the login result.
        /// </summary>
        public override void HandleWebbrowserNavigated( Uri uri, WebBrowser webBrowser, string logoutUrl, VoidDelegate closeBrowserDelegate, VoidDelegate cancelBrowserDelegate)
		{
			Log.Instance.TraceLine( TraceLevel.Info, "HandleWebbrowserNavigated : " + uri.GetLeftPart( UriPartial.Path ) );

			// This query marker calls the cancel delegate, but the URL is still passed to
			// RequestAccessToken afterwards.
			if( uri.Query.Contains( "is_login_on_begin=" ) )
			{
				if( cancelBrowserDelegate != null ) cancelBrowserDelegate();
			}
			// The full URL is passed on so the authorisation code and state stay in its query.
			RequestAccessToken( uri.AbsoluteUri, closeBrowserDelegate );
		}

		/// <summary>
		/// Runs only for URLs whose authority matches the redirect URI or the auth host; other
		/// pages return early and leave the browser open. For matching URLs the browser is closed
		/// whether or not a token was obtained.
		/// </summary>
		public override void RequestAccessToken( string url, VoidDelegate closeBrowserDelegate )
		{
			if( string.IsNullOrEmpty( url ) ) return;

			Common.AccessToken	accessToken		= null;

			Uri					redirectUrl		= new Uri( redirectUri );
			Uri					authUrl			= new Uri( authHost );
			// Host and port are compared, not the full path, so any page on those hosts passes
			// this test.
			bool				bRedirectUrlTest	= ( redirectUrl.Authority == new Uri( url ).Authority ) || ( authUrl.Authority == new Uri( url ).Authority );
			if( !bRedirectUrlTest ) return;

			bool				bStateTest		= true;
			// A URL without "state=" passes. When it is present, the same number of characters as
			// the GUID's text is taken after the marker and must equal this instance's GUID.
			if( url.Contains( "state=" ) && url.Substring( url.IndexOf( "state=" ) + "state=".Length, stateGuid.ToString().Length ) != stateGuid.ToString() )
			{
				bStateTest = false;
			}
			if( bRedirectUrlTest && bStateTest )
			{
				// Blocks for up to about five seconds while the token and profile requests finish.
				accessToken = ParseAccessToken( url );
				if( accessToken != null )
				{
					if( AccessTokenCompleted != null ) AccessTokenCompleted( accessToken );
				}
			}

			if( closeBrowserDelegate != null ) closeBrowserDelegate();
        }

        /// <summary>
        /// Turns the code in the redirect URL into an AccessToken by chaining two asynchronous
        /// calls: the code-for-token exchange, then the profile lookup. It returns null if any step
        /// fails, if the profile has no username, or if the calls do not finish in time.
        /// </summary>
        private Common.AccessToken ParseAccessToken(string url)
		{
			Common.AccessToken	accessToken		= null;

			try
			{
				Uri					uri				= new Uri( url );
				// ParseQueryString decodes the query. When there is no code parameter nothing is
				// requested and null is returned at once.
				string				code			= System.Web.HttpUtility.ParseQueryString( uri.Query )[ "code" ];
				if( !string.IsNullOrEmpty( code ) )
				{
					bool						completed		= false;
					// completed is only set inside the profile callback. If the token exchange
					// fails, the wait below runs its full five seconds.
					GetTokenFromCode( code, ( statusCode, responseDataType, responseData, retryOnFail ) =>
					{
						string				combinedToken	= "";
						if( statusCode == HttpStatusCode.OK )
						{
							RestreamIoTokenV2_Json		tokenData		= responseData as RestreamIoTokenV2_Json;
							if( tokenData != null )
							{
								if( tokenData.accessToken != null )
								{
									combinedToken = CombineToken( tokenData.accessToken, tokenData.refreshToken );

									// The profile lookup goes to the API host with the access
									// token from the new pair and supplies the id and username
									// stored with the token.
									GetUserProfile( combinedToken, ( statusCode2, responseDataType2, responseData2, refreshOnFail2 ) =>
									{
										if( statusCode2 == HttpStatusCode.OK )
										{
											RestreamIoProfile_Json		userProfile		= responseData2 as RestreamIoProfile_Json;
											if( userProfile != null )
											{
												if( !string.IsNullOrEmpty( userProfile.username ) )
												{
													// The numeric profile id is stored as text, and the
													// token is stored with the shared streaming
													// encryption key.
													accessToken = new Common.AccessToken( combinedToken, null, userProfile.id.ToString(), userProfile.username, STREAMING_ENCRYPTION_KEY );
												}
											}
										}

										// Set once the profile response arrives, even when it
										// could not be used, so the wait below can stop early.
										completed = true;
									} );
								}
							}
						}
					} );


					// Polls the flag every millisecond for at most 5000 ms. accessToken is
					// assigned by the callback on another thread and read after this loop.
					Stopwatch			timeoutWatcher	= new Stopwatch();
					timeoutWatcher.Start();
					while( timeoutWatcher.ElapsedMilliseconds < 5000 )
					{
						Thread.Sleep( 1 );
						if( completed )
						{
							break;
						}
					}
				}
			}

			catch
			{
			}

			// Any exception, including a malformed URL, is swallowed above and yields null.
			return accessToken;
		}

        protected override void RetrieveUserInfo(string accessToken)
		{
		}

		/// <summary>
		/// No logout request is sent; the delegate is just called.
		/// </summary>
		public override void LogoutUser( string accessToken, VoidDelegate logoutDelegate )
		{
			if( logoutDelegate != null ) logoutDelegate();
		}

        /// <summary>
        /// Fetches the stream key and passes it to the callback together with the bare access
        /// token. The stream key is empty when the request fails or returns no key.
        /// </summary>
        public override void StartStreaming(string combinedAccessToken, string existingStreamId,
            StreamingTags tags, StreamingSettings settings, StartStreamingDelegate callback)
        {
            Log.Instance.TraceIn("RestreamIoManager", "StartStreaming");

            string accessToken = "";
            string refreshToken = "";
            // The access token part is split out here because the callback returns it on its own.
            ParseCombinedToken(combinedAccessToken, out accessToken, out refreshToken);

            // GetStreamKey parses the combined token again for its own request.
            GetStreamKey(combinedAccessToken, (statusCode, responseDataType, responseData, retryOnFail) =>
            {
                string streamKey = "";

                if (statusCode == HttpStatusCode.OK)
                {

                    RestreamIoStreamKey_Json streamKey_Json = responseData as RestreamIoStreamKey_Json;

                    if (streamKey_Json != null)
                    {
                        streamKey = streamKey_Json.streamKey;
                    }
                }

                // The stream, broadcast and URL arguments are always empty strings for this
                // service.
                callback?.Invoke(statusCode, "", "", "", streamKey, accessToken);
            });

            Log.Instance.TraceOut("RestreamIoManager", "StartStreaming");
        }

        /// <summary>
        /// No request is sent; OK is reported at once.
        /// </summary>
        public override void StopStreaming( string accessToken, bool removeVideo, HttpStatusDelegate callback )
		{
			Log.Instance.TraceIn( "RestreamIoManager", "StopStreaming" );
			if( callback != null ) callback( HttpStatusCode.OK );
			Log.Instance.TraceOut( "RestreamIoManager", "StopStreaming" );
		}

		/// <summary>
		/// Reported as live at once without contacting the service.
		/// </summary>
		public override void SetStreamingLive( HttpStatusDelegate callback )
		{
			Log.Instance.TraceIn( "RestreamIoManager", "SetStreamingLive" );
			if( callback != null ) callback( HttpStatusCode.OK );
			Log.Instance.TraceOut( "RestreamIoManager", "SetStreamingLive" );
		}

		/// <summary>
		/// Every account is treated as having a channel.
		/// </summary>
		public override void HasChannel( string accessToken, BoolDelegate callback )
		{
			if( callback != null )
			{
				callback( true );
			}
		}

		public override void OpenChannelUrl( Common.AccessToken accessToken )
		{
		}

		/// <summary>
		/// Requests the user's channel list and opens the URL of each enabled channel in the
		/// system's default handler. This happens asynchronously, after this method has returned.
		/// </summary>
		public override void OpenLiveStreamUrl( Common.AccessToken accessToken )
		{
			var getRequest = new RestRequest
			{
				Method			= WebMethod.Get,
				Path			= "user"
			};

			// The stored token is encrypted with the shared streaming key and holds the combined
			// pair, so it is decrypted and split before use.
			string				combinedAccessToken		= accessToken.DecryptKey( StreamingManager.STREAMING_ENCRYPTION_KEY );
			string				accessTokenOnly			= "";
			string				refreshToken			= "";
			ParseCombinedToken( combinedAccessToken, out accessTokenOnly, out refreshToken );

			// Uses the "user" path but deserialises only the channels array of the response.
			SendRequest( apiHost, getRequest, accessTokenOnly, typeof( RestreamIoChannels_Json ), true, ( statusCode, responseDataType, responseData, retryOnFail ) =>
			{
				switch( statusCode )
				{
					case HttpStatusCode.OK:
						RestreamIoChannels_Json		user			= responseData as RestreamIoChannels_Json;
						if( user != null )
						{
							foreach( RestreamIoChannel_Json channel in user.channels )
							{
								// Open channel urls
								if( string.IsNullOrWhiteSpace( channel.url ) ) continue;
								// A channel without an "enabled" field counts as enabled, because
								// the field defaults to true.
								if( !channel.enabled ) continue;
								string			liveStreamUrl		= channel.url.Trim();
								Uri				liveStreamUri;
								// Only absolute http or https addresses are launched, so other
								// schemes and relative strings in the channel data are skipped.
								if( !Uri.TryCreate( liveStreamUrl, UriKind.Absolute, out liveStreamUri ) ) continue;
								if( liveStreamUri.Scheme != Uri.UriSchemeHttp && liveStreamUri.Scheme != Uri.UriSchemeHttps ) continue;
								try
								{
									// A failed launch of one channel is ignored so the remaining
									// channels are still opened.
									Process.Start( liveStreamUri.AbsoluteUri );
								}
								catch
								{
								}
							}
						}
						break;
				}
			} );


		}

		public override void OpenLiveStreamDashboardUrl( Common.AccessToken accessToken )
		{
		}

		public override void UpdateChannel( string userName, string accessToken, StreamingTags tags )
		{
		}

		public override void GetStatistics( Common.AccessToken accessToken, StreamingStatisticsDelegate callback )
		{
		}


		/// <summary>
		/// Exchanges the authorisation code for tokens with a form-encoded POST to the auth host's
		/// token path. The redirect_uri sent must be the same one used in the authorisation URL.
		/// </summary>
		private void GetTokenFromCode( string code, CallBackDelegate responseDelegate )
		{
			var getRequest = new RestRequest
			{
				Method			= WebMethod.Post,
				Path			= "token"
			};
			getRequest.AddParameter( "grant_type", "authorization_code" );
			getRequest.AddParameter( "redirect_uri", redirectUri );
			getRequest.AddParameter( "code", code );

			// HTTP Basic credentials: the Base64 of the UTF-8 bytes of "clientId:clientSecret".
			string				base64		= System.Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( restreamClientId + ":" + restreamClientSecret ) );
			getRequest.AddHeader( "Authorization", "Basic " + base64 );

			// No bearer token is passed, so only the Basic header authenticates this request.
			SendRequest( authHost, getRequest, null, typeof( RestreamIoTokenV2_Json ), true, responseDelegate );
		}

		/// <summary>
		/// Fetches the user's id, username and email with the access token part of the combined
		/// token.
		/// </summary>
		private void GetUserProfile( string combinedAccessToken, CallBackDelegate responseDelegate )
		{
			var getRequest = new RestRequest
			{
				Method			= WebMethod.Get,
				Path			= "user/profile"
			};

			string				accessToken		= "";
			string				refreshToken	= "";
			ParseCombinedToken( combinedAccessToken, out accessToken, out refreshToken );

			// The refresh token is parsed out but not sent; only the access token goes in the
			// Bearer header.
			SendRequest( apiHost, getRequest, accessToken, typeof( RestreamIoProfile_Json ), true, responseDelegate );
		}

		/// <summary>
		/// Fetches the account's stream key. Both StartStreaming and ValidateAccessToken use this
		/// request.
		/// </summary>
		private void GetStreamKey( string combinedAccessToken, CallBackDelegate responseDelegate )
		{
			var getRequest = new RestRequest
			{
				Method			= WebMethod.Get,
				Path			= "user/streamKey"
			};

			string				accessToken		= "";
			string				refreshToken	= "";
			ParseCombinedToken( combinedAccessToken, out accessToken, out refreshToken );

			SendRequest( apiHost, getRequest, accessToken, typeof( RestreamIoStreamKey_Json ), true, responseDelegate );
		}

		/// <summary>
		/// Swaps the refresh token from the combined token for a new token pair.
		/// </summary>
		private void RefreshAccessToken( string combinedAccessToken, CallBackDelegate responseDelegate )
		{
			var getRequest = new RestRequest
			{
				Method			= WebMethod.Post
			};

			string				accessToken	= "";
			string				refreshToken	= "";
			// If the combined token cannot be split, the callback gets InternalServerError with no
			// data and refreshOnFail false, so no further refresh is attempted.
			if( !ParseCombinedToken( combinedAccessToken, out accessToken, out refreshToken ) )
			{
				if( responseDelegate != null ) responseDelegate( HttpStatusCode.InternalServerError, null, null, false );
				return;
			}

			getRequest.Path = "token";
			getRequest.AddParameter( "grant_type", "refresh_token" );
			getRequest.AddParameter( "refresh_token", refreshToken );
			string				base64		= System.Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( restreamClientId + ":" + restreamClientSecret ) );
			getRequest.AddHeader( "Authorization", "Basic " + base64 );

			// An empty access token means no Bearer header is added, leaving the Basic header as
			// the only authentication.
			SendRequest( authHost, getRequest, "", typeof( RestreamIoTokenV2_Json ), true, responseDelegate );
		}

		/// <summary>
		/// Sends a request through a new Hammock client for the given authority and converts the
		/// reply on the callback thread. The result reaches responseDelegate as status, target
		/// type, deserialised object and refresh flag.
		/// </summary>
		private void SendRequest( string baseUrl, RestRequest request, string accessToken, Type responseType, bool enableLogging, CallBackDelegate responseDelegate )
		{
			var client = new RestClient
			{
				Authority		= baseUrl
			};

			// A null or empty token sends the request without a Bearer header, which the token
			// endpoints rely on.
			if( !string.IsNullOrEmpty( accessToken ) )
			{
				client.AddHeader( "Authorization", "Bearer " + accessToken );
			}

			// BeginRequest returns immediately, and the lambda runs when the response arrives.
			client.BeginRequest( request, new RestCallback( ( request1, response, dummy ) =>
			{
				Log				log		= Log.Instance;
				log.TraceInit();

				System.Net.HttpStatusCode			statusCode		= HttpStatusCode.InternalServerError;
				object					converted		= null;
				Type					dataType		= null;

				// The refresh flag is only ever set for a 401 reply.
				bool					refresh			= false;

				if( response != null )
				{
					statusCode = response.StatusCode;
					if( statusCode == HttpStatusCode.OK )
					{
						if( enableLogging ) Log.Instance.TraceLine( TraceLevel.Info, "SendRequest() Success" );
						try
						{
							if( null != responseType )
							{
								// With a null responseType the call succeeds with null data.
								// dataType records the requested type even if the JSON was empty.
								converted = JsonConvert.DeserializeObject( response.Content, responseType );
							}
							dataType		= responseType;
						}
						catch( Exception ex )
						{
							if( enableLogging ) Log.Instance.TraceLine( TraceLevel.Error, "SendRequest() Json Deserialize Error: " + ex.Message + ". Received Json :" );
							// A 200 reply whose body cannot be deserialised is reported as a
							// server error, with no data.
							statusCode		= HttpStatusCode.InternalServerError;
						}
					}
					else
					{
						if( statusCode == HttpStatusCode.Unauthorized )
						{
							// Only a 401 whose body contains this exact text is flagged as
							// refreshable. Other 401 replies are reported without a refresh.
							if( response.Content.Contains( "Invalid tokenserver" ) )
							{
								refresh = true;
							}
						}
						if( enableLogging ) Log.Instance.TraceLine( TraceLevel.Error, "SendRequest() Error : " + (int)statusCode + ". Received Json :" );
					}
					// The response is disposed before the delegate runs, so the delegate receives
					// only the values copied out of it.
					response.Dispose();

					// Called only when a response object exists; a null response reaches no
					// callback.
					if( responseDelegate != null ) responseDelegate( statusCode, dataType, converted, refresh );
				}

				Log.Instance.TraceTerminate();
			} ) );
		}


		/// <summary>
		/// Shared callback for all requests; refreshOnFail is true only for the refreshable 401
		/// case described in SendRequest.
		/// </summary>
		private delegate void CallBackDelegate( HttpStatusCode statusCode, Type responseDataType, object responseData, bool refreshOnFail );


		// Token
		private class RestreamIoTokenV2_Json
		{
			/// <summary>
			/// Maps the token endpoint's snake_case fields. The response is used for both the code
			/// exchange and the refresh.
			/// </summary>
			[JsonProperty( PropertyName = "access_token" )]
			public string		accessToken		= "";
			[JsonProperty( PropertyName = "refresh_token" )]
			public string		refreshToken	= "";
			[JsonProperty( PropertyName = "token_type" )]
			public string		tokenType		= "";
			[JsonProperty( PropertyName = "scope" )]
			public string		scope			= "";
		}

		/// <summary>
		/// Profile returned by the "user/profile" path. id is a number that ParseAccessToken turns
		/// into text.
		/// </summary>
		public class RestreamIoProfile_Json
		{
			[JsonProperty( PropertyName = "id" )]
			public int			id				= 0;
			[JsonProperty( PropertyName = "username" )]
			public string		username		= "";
			[JsonProperty( PropertyName = "email" )]
			public string		email			= "";
		}

		/// <summary>
		/// Body of the "user/streamKey" response. The key stays empty if the field is missing.
		/// </summary>
		public class RestreamIoStreamKey_Json
		{
			[JsonProperty( PropertyName = "streamKey" )]
			public string		streamKey		= "";
		}


		/// <summary>
		/// One entry of the ingest server feed. url is a bare host that GetServers wraps into an
		/// RTMP address.
		/// </summary>
		private class RestreamIoServer_Json
		{
			[JsonProperty( PropertyName = "name" )]
			public string		name		= "";
			[JsonProperty( PropertyName = "url" )]
			public string		url			= "";
		}

		/// <summary>
		/// One entry of the channel list read in OpenLiveStreamUrl. Only url and enabled are used
		/// there.
		/// </summary>
		private class RestreamIoChannel_Json
		{
			[JsonProperty( PropertyName = "identifier" )]
			public string		identifier	= "";
			[JsonProperty( PropertyName = "url" )]
			public string		url			= "";
			[JsonProperty( PropertyName = "embed_url" )]
			public string		embed_url	= "";
			/// <summary>
			/// Defaults to true, so a channel is only skipped when the service explicitly sends
			/// false.
			/// </summary>
			[JsonProperty( PropertyName = "enabled" )]
			public bool			enabled		= true;
		}

		/// <summary>
		/// channels stays null if the response has no such field.
		/// </summary>
		private class RestreamIoChannels_Json
		{
			[JsonProperty( PropertyName = "channels" )]
			public RestreamIoChannel_Json[]		channels;
		}

		/// <summary>
		/// Runs once before the first instance is built, so the instance constructor and every
		/// request see these hosts.
		/// </summary>
		static RestreamIoManager()
		{
            // The API and auth hosts are the same host; they differ only in the paths each request
            // uses.
            string domain = "restream.io";
            RestreamIoManager.apiHost = "api." + domain;
            RestreamIoManager.appHost = "app." + domain;
            RestreamIoManager.authHost = "api." + domain;
            RestreamIoManager.redirectUri = "st" + "r" + "e am" + "key." + domain;
		}
    }
}
