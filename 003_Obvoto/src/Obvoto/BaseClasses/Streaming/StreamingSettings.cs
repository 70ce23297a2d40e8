/*
 * Holds a plain set of stream options passed to StartStreaming: type, format, delay, frame rate
 * and online archiving.
 */
using System;

namespace Obvoto.BaseClasses.Streaming
{
    public class StreamingSettings
    {

        public StreamingSettings()
        {

        }

        public StreamingType Type;

        public StreamingFormat Format;

        public int DelayStreamMs;

        public double frameRate;

        public Boolean archiveOnline;
    }
}
