/*
 * Callback signature that passes a single StreamingLiveEvent to its handler.
 */
using static Obvoto.BaseClasses.Common;

namespace Obvoto.BaseClasses.Streaming
{
    public delegate void LiveEventDelegate(StreamingLiveEvent liveEvent);    
}
