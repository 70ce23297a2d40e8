/*
 * Contract for a control that can be selected and clicked. It reports its edges and bounds, raises
 * selection, click and double-click events, and exposes two methods with mouse-event signatures
 * that can be wired to input handlers.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
    public interface ISelectableUserControl
    {
        bool Selected { get; set; }
        int Right { get; }
        int Left { get; }
        int Top { get; }
        int Bottom { get; }
        Rectangle Bounds { set; get; }
        event ControlSelectionChanged SelectionChanged;
        event ControlClicked Clicked;
        event ControlClicked DoubleClicked;
        void ControlClicked(object sender, MouseEventArgs e);
        void ControlDoubleClicked(object sender, MouseEventArgs e);
    }

}
