/*
 * Mirrors the OLE OLERENDER constants 0 to 3 for interop and is hidden from COM.
 */
using System.Runtime.InteropServices;

namespace Obvoto.BaseClasses.UI
{
    [ComVisible(false)]
    public enum OLERENDER
    {
        OLERENDER_NONE = 0,
        OLERENDER_DRAW = 1,
        OLERENDER_FORMAT = 2,
        OLERENDER_ASIS = 3
    }
}
