/*
 * Reasons a rich edit control asks for clipboard data: paste, drop, copy, cut and drag.
 */
namespace Obvoto.BaseClasses.UI
{
    public enum GETCLIPBOARDDATAFLAGS
    {
        RECO_PASTE = 0,
        RECO_DROP = 1,
        RECO_COPY = 2,
        RECO_CUT = 3,
        RECO_DRAG = 4
    }
}
