
/*
 * Callback signature that hands one StreamingStatistics object to its handler.
 */
namespace Obvoto.BaseClasses.Streaming
{
    public delegate void StreamingStatisticsDelegate(StreamingStatistics statistics);
}
