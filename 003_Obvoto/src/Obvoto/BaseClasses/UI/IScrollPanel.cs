/*
 * Describes a scrolling panel that hosts child controls. Callers add, remove or clear the controls
 * through it, and it exposes layout, visibility, colour and scroll settings plus events for size
 * and location changes. Control returns a WinForms Control.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
    public interface IScrollPanel
    {
        bool WrapContents { set; get; }
        bool Created { get; }
        bool AutoScroll { get; set; }
        bool Visible { set; get; }
        bool Focused { get; }
        Point Location { get; set; }
        Size Size { get; set; }
        Color BackColor { get; set; }
        Control Control { get; }
        int OffsetLeft { get; set; }                        // Left and right offsets for positions of controls added via AddControl.
        int OffsetRight { get; set; }
        event System.EventHandler SizeChanged;
        event System.EventHandler LocationChanged;
        void AddControl(Control control);
        void RemoveControl(Control control);
        void RemoveAllControls();
    }

}
