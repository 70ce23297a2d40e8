/*
 * Data contract for a JSON-RPC notification that serializes the "jsonrpc" and "method" fields. The
 * version defaults to WebSocketServer.JSONRPCVersion.
 */
using System.Runtime.Serialization;

namespace Obvoto.BaseClasses.HttpServer
{
    [DataContract]
    public class WebSocketNotification
    {
        private string jsonrpc = WebSocketServer.JSONRPCVersion;
        private string method = "";

        /// <summary>
        /// The property is private, yet as a DataMember it is still read and written by the
        /// serializer.
        /// </summary>
        [DataMember(Name = "jsonrpc", EmitDefaultValue = true)]
        private string JSONRPC
        {
            get => jsonrpc;
            set => jsonrpc = value;
        }

        [DataMember(Name = "method", EmitDefaultValue = true)]
        public string Method
        {
            get => method;
            set => method = value;
        }

        /// <summary>
        /// Valid only when the version equals the server constant and the method is not blank.
        /// </summary>
        public virtual bool IsValid => JSONRPC != WebSocketServer.JSONRPCVersion ? false : !string .IsNullOrWhiteSpace(Method);
    }
}
