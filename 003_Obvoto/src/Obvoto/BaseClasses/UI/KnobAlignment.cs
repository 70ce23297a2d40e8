/*
 * Three alignment positions, with the values 0, 1 and 2.
 */
using System.Windows.Forms;
using System.Resources;
using System.Drawing.Drawing2D;

namespace Obvoto.BaseClasses.UI
{
    public enum KnobAlignment
    {
        LeftOrTop = 0,
        Center,
        RightOrBottom
    }
}
