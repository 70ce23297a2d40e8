using Obvoto.BaseClasses.HttpServer.MessageTypes;

namespace Obvoto.BaseClasses.HttpServer
{
    /// <summary>
    /// RemoteUserAccount keeps track of all the state for any connection that is made. These include
    /// SecurityTokens (for remote authentication) and Metadata that the user has sent to the server.  
    /// </summary>
    public class RemoteUserAccount
    {
        /// <summary>
        /// The minimum life time of a SecurityToken is 1 minute. If any RefreshTokenMessage 
        /// comes with in 1 minute of the last SecurityToken being generated, a new SecurityToken
        /// will not be generated.
        /// </summary>
        public static long MinLifeTime = 60000;

        /// <summary>
        /// Keep track of the Metadata during the lifetime of the connection.
        /// </summary>
        public ConnectRequest connectionRequest;

        /// <summary>
        /// current SecurityToken, which needs to be refreshed before MaxLifeTimeMS. The next token
        /// is sent down with the RefreshTokenResponse. Whenever one is sent down, calling CurrentToken
        /// will return that new token. 
        /// </summary>
        private SecurityToken currentToken;
                
        /// <summary>
        /// Time in MS at which the CurrentToken was created.
        /// </summary>
        private long msAtTokenCreation;

        /// <summary>
        /// Maximum number of MS we can wait before refreshing the current token.
        /// </summary>
        private long maxLifeTimeMS;

        public SecurityToken CurrentToken
        {
            get { return currentToken; }
            set { currentToken = value; }
        }

        public long MSAtTokenCreation
        {
            get { return msAtTokenCreation; }
            set { msAtTokenCreation = value; }
        }

        public long MaxLifeTimeMS
        {
            get { return maxLifeTimeMS; }
            set { maxLifeTimeMS = value; }
        }

        /// <summary>
        /// When a RemoteUserAccount is created, it automatically creates its first token.
        /// </summary>
        /// <param name="request">
        /// When a connection is made, the same thread that receives the ConnectionMessage creates the 
        /// RemoteUserAccount that tracks this websocket connection for its entire lifetime. This is 
        /// the metadata that needs to be kept track for this connection. 
        /// </param>
        /// <param name="tokenExpirationTimeMs">
        /// The initial time until this first token needs to be refreshed. We will cache this value 
        /// in maxlifetimems, and let the user set it.
        /// </param>
        public RemoteUserAccount(ConnectRequest request, uint tokenExpirationTimeMs)
        {
            connectionRequest = request;
            // The uint expiration fits in the long field, and the later casts back to uint
            // preserve it as long as it is not set larger.
            MaxLifeTimeMS = tokenExpirationTimeMs;
            // The first token is issued at construction, so CurrentToken is never null for a new
            // account.
            CurrentToken = RemoteUsersManager.createToken();
            MSAtTokenCreation = RemoteUsersManager.TimeKeeper.ElapsedMilliseconds;
        }


        /// <summary>
        /// Refreshes the current token if it is still alive and older than MinLifeTime.
        /// </summary>
        /// <returns>
        /// null if the current token has already expired. Otherwise a RefreshTokenResponse with the
        /// current token, flagged true when a fresh token was just generated and false when the
        /// existing token was younger than MinLifeTime and has been kept.
        /// </returns>
        public RefreshTokenResponse RefreshToken()
        {
            // Read the clock before the freshness check so the young-token test uses the same
            // moment the refresh began.
            long msNow = RemoteUsersManager.TimeKeeper.ElapsedMilliseconds;
            // An expired token cannot be refreshed; the client must reconnect to obtain a new one.
            if (!IsTokenFresh())
            {
                return null;
            }

            // Within MinLifeTime of creation the token is kept, e.g. created at 10000 ms and
            // refreshed at 65000 ms gives 65000 <= 70000, so no new token is issued.
            if (msNow <= MSAtTokenCreation + MinLifeTime)
            {
                // current token is still young, keep it
                return new RefreshTokenResponse(CurrentToken.ToString(), (uint)MaxLifeTimeMS, false);
            }

            // we need to refresh the token, and also log the time that we should measure on this BE.
            CurrentToken = RemoteUsersManager.createToken(); // no need to lock here, since currentToken is private
            // Restart the lifetime window from the new token's creation so IsTokenFresh measures
            // against it.
            MSAtTokenCreation = RemoteUsersManager.TimeKeeper.ElapsedMilliseconds;

            return new RefreshTokenResponse(CurrentToken.ToString(), (uint)MaxLifeTimeMS, true);
        }

        /// <summary>
        /// Returns whether the current token is still within its MaxLifeTimeMS.
        /// </summary>
        public bool IsTokenFresh()
        {
            // The boundary counts as fresh: with creation at 1000 ms and MaxLifeTimeMS 30000, the
            // token is fresh through 31000 ms and stale from 31001 ms.
            if (RemoteUsersManager.TimeKeeper.ElapsedMilliseconds > (MSAtTokenCreation + MaxLifeTimeMS))
            {
                return false;
            }
            return true;
        }
    }
}
