/*
 *  Contains all message types needed for communication
 */

using Newtonsoft.Json;
using System;

namespace Obvoto.BaseClasses.HttpServer.MessageTypes
{

    // -- AUTH --

    // The base request from which all others inherit
    public class AuthServerMessage
    {
        // convert this message to json
        public string ToJSON()
        {
            // Serializes the runtime type of this, so a derived message such as ConnectResponse is
            // written with its own fields under their JsonProperty names, indented over several
            // lines.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
    // /connect response
    public class ConnectResponse : AuthServerMessage
    {
        /// <summary>
        /// Fields start as empty strings or zero, so a message built with the parameterless
        /// constructor, or read from JSON that lacks a key, still serializes every key with a
        /// non-null value.
        /// </summary>
        [JsonProperty(PropertyName = "token")]
        public string Token = "";

        /// <summary>
        /// Held as an unsigned lifetime in milliseconds, so a negative duration cannot be stored.
        /// </summary>
        [JsonProperty(PropertyName = "tokenExpirationMs")]
        public uint TokenExpirationMs = 0;

        [JsonProperty(PropertyName = "apiVersion")]
        public uint ApiVersion = 0;

        [JsonProperty(PropertyName = "serverType")]
        public string ServerType = "";

        [JsonProperty(PropertyName = "serverId")]
        public string ServerId = "";

        [JsonProperty(PropertyName = "serverName")]
        public string ServerName = "";

        // Default constructor for serializer
        public ConnectResponse()
        {
        }

        // Constructor
        public ConnectResponse(string token, uint tokenExpirationMs, uint apiVersion, string serverType, string serverId, string serverName)
        {
            // Each argument is copied unchanged; a null string replaces the empty default and is
            // then written as a JSON null.
            this.Token = token;
            this.TokenExpirationMs = tokenExpirationMs;
            this.ApiVersion = apiVersion;
            this.ServerType = serverType;
            this.ServerId = serverId;
            this.ServerName = serverName;
        }
    }

    // /refreshToken response
    public class RefreshTokenResponse : AuthServerMessage
    {
        [JsonProperty(PropertyName = "token")]
        public string Token = "";

        [JsonProperty(PropertyName = "tokenExpirationMs")]
        public uint TokenExpirationMs = 0;

        [JsonProperty(PropertyName = "hasNewToken")]
        public bool HasNewToken = false;

        // Default constructor for serializer
        public RefreshTokenResponse()
        {
        }

        // Constructor
        public RefreshTokenResponse(string token, uint tokenExpirationMs, bool hasNewToken)
        {
            // Same direct copying as in ConnectResponse; HasNewToken is serialized as a JSON true
            // or false under hasNewToken.
            this.Token = token;
            this.TokenExpirationMs = tokenExpirationMs;
            this.HasNewToken = hasNewToken;
        }
    }

    // -- CONNECT --

    // /connect
    public class ConnectRequest : AuthServerMessage
    {
        /// <summary>
        /// UInt32 is the same type as the uint used in the responses, so apiVersion is written as a
        /// plain JSON number here too.
        /// </summary>
        [JsonProperty(PropertyName = "apiVersion")]
        public UInt32 ApiVersion = 0;

        [JsonProperty(PropertyName = "clientType")]
        public string ClientType = "";

        [JsonProperty(PropertyName = "clientId")]
        public string ClientId = "";

        [JsonProperty(PropertyName = "clientName")]
        public string ClientName = "";
    }
}
