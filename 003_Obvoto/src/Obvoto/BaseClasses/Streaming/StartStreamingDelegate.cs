/*
 * Callback carrying an HTTP status, a message, primary and backup URLs, a stream key and a token.
 */
using System.Net;

namespace Obvoto.BaseClasses.Streaming
{
    public delegate void StartStreamingDelegate(HttpStatusCode statusCode, string message, string url, string backupUrl, string streamKey, string updatedToken);
}
