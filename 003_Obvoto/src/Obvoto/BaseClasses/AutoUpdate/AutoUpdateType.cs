/*
 * Update channel choices, with None at -1 just below the numbered range.
 */
namespace Obvoto.BaseClasses.AutoUpdate
{
    public enum AutoUpdateType
    {
        None = -1,
        Release = 0,
        Mandatory = 1,
        Beta = 2,
        Release_ManualUpdate = 3, 
    }
}
