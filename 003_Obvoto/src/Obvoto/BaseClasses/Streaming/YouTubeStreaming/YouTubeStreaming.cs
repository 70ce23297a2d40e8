/*
 * Declares a delegate type for methods that take a list of YouTubeLiveEvent objects and return
 * nothing.
 */
using System.Collections.Generic;

using Obvoto.BaseClasses;
using Obvoto.BaseClasses.Streaming;
using Obvoto.BaseClasses.YouTube;

namespace Obvoto.BaseClasses.Streaming.YouTubeStreaming
{
    public delegate void LiveEventsDelegate(List<YouTubeLiveEvent> liveEvents);
}
