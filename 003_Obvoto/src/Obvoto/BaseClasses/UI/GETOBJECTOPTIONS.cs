/*
 * Flags that choose which interfaces an object query returns.
 */
namespace Obvoto.BaseClasses.UI
{
    public enum GETOBJECTOPTIONS
    {
        REO_GETOBJ_NO_INTERFACES = 0,
        REO_GETOBJ_POLEOBJ = 1,
        REO_GETOBJ_PSTG = 2,
        REO_GETOBJ_POLESITE = 4,
        /// <summary>
        /// Equals 1 | 2 | 4, so it requests all three single flags at once.
        /// </summary>
        REO_GETOBJ_ALL_INTERFACES = 7
    }
}
