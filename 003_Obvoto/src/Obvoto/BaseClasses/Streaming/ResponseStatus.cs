/*
 * Rating that rises from Unknown at 0 through Bad and Medium to Good at 3, so a larger value means
 * a better rating.
 */
namespace Obvoto.BaseClasses.Streaming
{
    public enum ResponseStatus
    {
        Unknown = 0,
        Bad = 1,
        Medium = 2,
        Good = 3,
    }
}
