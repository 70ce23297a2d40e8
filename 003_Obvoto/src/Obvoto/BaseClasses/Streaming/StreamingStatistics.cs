/*
 * Holds the view count of a stream; numViews stays -1 until a count is set.
 */
using Obvoto.BaseClasses.Localization;

namespace Obvoto.BaseClasses.Streaming
{
    public class StreamingStatistics
    {
        public int numViews = -1;
    }
}
