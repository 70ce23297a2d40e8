/*
 * Callback signature that passes a whole list of StreamingLiveEvent items at once.
 */
using System.Collections.Generic;
using static Obvoto.BaseClasses.Common;

namespace Obvoto.BaseClasses.Streaming
{
	public delegate void LiveEventsDelegate(List<StreamingLiveEvent> liveEvents);
}
