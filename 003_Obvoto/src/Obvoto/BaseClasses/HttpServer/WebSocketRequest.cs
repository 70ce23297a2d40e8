/*
 * Holds an incoming JSON-RPC request whose jsonrpc, method and id members map through data
 * contract attributes; IsValid checks it against the server's protocol version.
 */
using System.Runtime.Serialization;

namespace Obvoto.BaseClasses.HttpServer
{
	[DataContract]
	public class WebSocketRequest
	{
		[DataMember(Name = "jsonrpc", EmitDefaultValue = true)]
		public string JSONRPC
		{
			get
			{
				return jsonrpc;
			}
			set
			{
				jsonrpc = value;
			}
		}

		[DataMember(Name = "method", EmitDefaultValue = true)]
		public string Method
		{
			get
			{
				return method;
			}
			set
			{
				method = value;
			}
		}

		[DataMember(Name = "id", EmitDefaultValue = true)]
		public object ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		/// <summary>
		/// Valid only when the version equals WebSocketServer.JSONRPCVersion exactly, the method
		/// has non-whitespace text and an id is present, so a request without an id fails.
		/// </summary>
		public virtual bool IsValid
		{
			get
			{
				if (JSONRPC != WebSocketServer.JSONRPCVersion)
				{
					return false;
				}
				if (string.IsNullOrWhiteSpace(Method))
				{
					return false;
				}
				if (ID == null)
				{
					return false;
				}
				return true;
			}
		}

		private string jsonrpc = WebSocketServer.JSONRPCVersion;

		private string method = "";

		private object id;
	}
}
