/*
 * Base data contract for a JSON-RPC response that carries the version and id. The version defaults
 * to the server constant.
 */
using System.Runtime.Serialization;

namespace Obvoto.BaseClasses.HttpServer
{
    [DataContract]
    public class WebSocketResponse
    {
        private string jsonrpc = WebSocketServer.JSONRPCVersion;
        private object id;

        [DataMember(Name = "jsonrpc", EmitDefaultValue = true)]
        public string JSONRPC
        {
            get => jsonrpc;
            set => jsonrpc = value;
        }

        /// <summary>
        /// Typed object, so any id value can be assigned.
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = true)]
        public object ID
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// Valid when the version matches the server constant and the id is non-null. An
        /// empty-string id passes.
        /// </summary>
        public virtual bool IsValid => JSONRPC != WebSocketServer.JSONRPCVersion ? false : ID != null;
    }
}
