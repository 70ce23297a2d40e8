/*
 * Output resolutions in size order, from 240p at 0 up to 1080p at 4.
 */
namespace Obvoto.BaseClasses.Streaming
{
    public enum StreamingFormat
    {
        Fmt_240p = 0,
        Fmt_360p = 1,
        Fmt_480p = 2,
        Fmt_720p = 3,
        Fmt_1080p = 4,
    }
}
