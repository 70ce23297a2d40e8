/*
 * Callback that reports, for one destination id, a maximum duration in whole seconds.
 */
namespace Obvoto.BaseClasses.Streaming.Facebook
{
    public delegate void FacebookMaxDurationDelegate(string destinationId, int maximumDurationSeconds);
}
