/*
 * Bit flags for corners that combine with bitwise OR; All, 15, sets all four bits.
 */
namespace Obvoto.BaseClasses.UI
{
    public enum RectangleCorners
    {
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        All = 15
    }
}
