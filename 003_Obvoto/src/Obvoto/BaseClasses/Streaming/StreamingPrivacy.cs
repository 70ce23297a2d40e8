/*
 * Privacy choices for a stream, each mapped to a fixed name used by XML serialization.
 */
using System.Xml.Serialization;

namespace Obvoto.BaseClasses.Streaming
{
    public enum StreamingPrivacy
    {
        [XmlEnum("NotSet")]
        NotSet = 0,
        [XmlEnum("Public")]
        Public = 1,
        [XmlEnum("Private")]
        Private = 2,
        [XmlEnum("Unlisted")]
        Unlisted = 3,
        /// <summary>
        /// XmlSerializer writes and reads this member as Facebook_EveryoneUnlisted rather than its
        /// own name, so stored XML must use that text to map back to it.
        /// </summary>
        [XmlEnum("Facebook_EveryoneUnlisted")]
        Facebook_Everyone = 4,
        [XmlEnum("Facebook_AllFriends")]
        Facebook_AllFriends = 5,
        [XmlEnum("Facebook_FriendsOfFriends")]
        Facebook_FriendsOfFriends = 6,
        [XmlEnum("Facebook_Self")]
        Facebook_Self = 7,
    }
}
