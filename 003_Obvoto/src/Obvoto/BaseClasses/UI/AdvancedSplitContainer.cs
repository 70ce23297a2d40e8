/*
 * Lets a split container redraw its panels live while the splitter is dragged. When
 * RedrawDuringResizing is on, a left-button press sets IsSplitterFixed, which keeps SplitContainer
 * from running its own drag. Mouse moves then set SplitterDistance to the pointer position and
 * refresh the control. Releasing the button, or moving with any other button held, clears
 * IsSplitterFixed again. DragFixed records that this class set the fix, so only that case is
 * undone.
 */
using System;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
    public class AdvancedSplitContainer : SplitContainer
    {
        /// <summary>
        /// Backs RedrawDuringResizing; when false, the mouse handlers leave the base splitter
        /// behaviour untouched.
        /// </summary>
        private bool RedrawDuring = true;
        /// <summary>
        /// True only while this class holds IsSplitterFixed for a drag, so MouseUp never clears a
        /// fix that was set from outside.
        /// </summary>
        private bool DragFixed = false;

        [System.ComponentModel.DefaultValue(true)]
        public bool RedrawDuringResizing
        {
            get { return RedrawDuring; }
            set { RedrawDuring = value; }
        }

        public AdvancedSplitContainer() : base()
        {
            Obvoto.BaseClasses.Signature.SignatureCheck sigcheck = new Signature.SignatureCheck();
            this.DoubleBuffered = true;
            this.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);

            this.MouseDown += new MouseEventHandler(AdvancedSplitContainer_MouseDown);
            this.MouseMove += new MouseEventHandler(AdvancedSplitContainer_MouseMove);
            this.MouseUp += new MouseEventHandler(AdvancedSplitContainer_MouseUp);
        }

        void AdvancedSplitContainer_MouseDown(object sender, MouseEventArgs e)
        {
            // A splitter already fixed from outside is left alone, so such a container cannot be
            // dragged here.
            if (RedrawDuring == true && this.IsSplitterFixed == false)
            {
                this.IsSplitterFixed = true;
                DragFixed = true;
            }
        }
        void AdvancedSplitContainer_MouseUp(object sender, MouseEventArgs e)
        {
            if (DragFixed == true)
            {
                this.IsSplitterFixed = false;
                DragFixed = false;
            }
        }
        void AdvancedSplitContainer_MouseMove(object sender, MouseEventArgs e)
        {
            // Both flags must be set, so moves are ignored unless a drag began in MouseDown and
            // the fix is still in place.
            if(this.IsSplitterFixed == true && DragFixed == true)
            {
                if (RedrawDuring == true)
                {
                    if (e.Button.Equals(MouseButtons.Left))
                    {
                        if (Orientation.Vertical == this.Orientation)
                        {
                            // Positions on the control's edges or outside it are skipped. For
                            // example, with Width 400, e.X 150 becomes a SplitterDistance of 150.
                            if (e.X > 0 && e.X < this.Width)
                            {
                                this.SplitterDistance = e.X;
                                this.Refresh();
                            }
                        }
                        else
                        {
                            if (e.Y > 0 && e.Y < this.Height)
                            {
                                this.SplitterDistance = e.Y;
                                this.Refresh();
                            }
                        }
                    }
                    else
                    {
                        // A move with a button other than the left one ends the drag and gives the
                        // fix back.
                        this.IsSplitterFixed = false;
                        DragFixed = false;
                    }
                }
            }
        }
    }
}
