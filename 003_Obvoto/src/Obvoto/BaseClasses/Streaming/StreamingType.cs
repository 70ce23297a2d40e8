/*
 * Transport protocols for a stream, numbered from HTTP at 0 to FTL at 3.
 */
using System.Xml.Serialization;

namespace Obvoto.BaseClasses.Streaming
{
    public enum StreamingType
    {
        HTTP = 0,
        RTMP = 1,
        RTP = 2,
        FTL = 3,
    }
}
