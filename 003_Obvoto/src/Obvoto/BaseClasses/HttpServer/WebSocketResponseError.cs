/*
 * Extends the response contract with an "error" member that holds a numeric code and a message.
 * The id and version checks are inherited, and IsValid does not look at the error.
 */
using System.Runtime.Serialization;

namespace Obvoto.BaseClasses.HttpServer
{
    [DataContract]
    public class WebSocketResponseError : WebSocketResponse
    {
        /// <summary>
        /// Starts non-null, so callers can set Error.Code and Error.Message without creating the
        /// object first.
        /// </summary>
        private WebSocketResponseError._Error error = new WebSocketResponseError._Error();

        [DataMember(Name = "error", EmitDefaultValue = true)]
        public WebSocketResponseError._Error Error
        {
            get => error;
            set => error = value;
        }

        [DataContract]
        public class _Error
        {
            private string message = "";

            [DataMember(Name = "code", EmitDefaultValue = true)]
            public int Code { get; set; }

            [DataMember(Name = "message", EmitDefaultValue = true)]
            public string Message
            {
                get => message;
                set => message = value;
            }
        }
    }
}
