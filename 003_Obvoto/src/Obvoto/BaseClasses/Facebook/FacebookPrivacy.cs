/*
 * Facebook audience levels, numbered from Everyone at 0 up to None at 4.
 */
namespace Obvoto.BaseClasses.Facebook
{
    public enum FacebookPrivacy
    {
        Everyone = 0,
        AllFriends = 1,
        FriendsOfFriends = 2,
        Self = 3,
        None = 4,
    }
}
