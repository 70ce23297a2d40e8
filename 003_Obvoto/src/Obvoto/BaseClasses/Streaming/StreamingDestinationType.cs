/*
 * Kinds of streaming target; NotSet is 0, so an unassigned field of this type reads as NotSet.
 */
namespace Obvoto.BaseClasses.Streaming
{
    public enum StreamingDestinationType
    {
        NotSet = 0,
        Timeline = 1,
        Group = 2,
        Page = 3,
        Event = 4,
    }
}
