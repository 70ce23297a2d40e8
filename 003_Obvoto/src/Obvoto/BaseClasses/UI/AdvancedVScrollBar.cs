/*
 * Lays out and draws a vertical scrollbar that scrolls scrollPanel by changing its Location. Skin
 * images are used when every image a part needs is set; otherwise the system visual-style renderer
 * is used, and if that is not supported nothing is drawn. The rectangle properties give the
 * geometry of the arrow buttons, track and thumb, and the paint overrides draw from them. The
 * thumb's place and size come from the panel's current Y offset and height, measured against the
 * parent's height. Parent_SizeChanged keeps the bar as tall as its parent and moves the panel
 * through MovePanel, which clamps each move.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Obvoto.BaseClasses.UI
{
    /// <summary>
    /// This is the customizable Vertical scrollbar.
    /// </summary>
    public class AdvancedVScrollBar : AdvancedScrollBar
    {
        // ========== OVERRIDE PROPERTIES ==========
        protected override Rectangle Rectangle_Track
        {
            get
            {
                // The track lies between the two arrow buttons, so all three skin images must be
                // set to size it.
                if (imageButtonLeftOrUp_Active != null &&
                    imageTrackMiddle_Active != null &&
                    imageButtonRightOrDown_Active != null)
                    return new Rectangle(0, imageButtonLeftOrUp_Active.Height, imageTrackMiddle_Active.Width, Height - imageButtonLeftOrUp_Active.Height - imageButtonRightOrDown_Active.Height);
                if (ScrollBarRenderer.IsSupported)
                    return new Rectangle(0, SystemInformation.VerticalScrollBarArrowHeight, SystemInformation.VerticalScrollBarWidth, Height - 2 * SystemInformation.VerticalScrollBarArrowHeight);
                return Rectangle.Empty;
            }
        }

        protected override Rectangle Rectangle_ButtonLeftOrUp
        {
            get
            {
                if (imageButtonLeftOrUp_Active != null)
                    return new Rectangle(0, 0, imageButtonLeftOrUp_Active.Width, imageButtonLeftOrUp_Active.Height);
                if (ScrollBarRenderer.IsSupported)
                    return new Rectangle(0, 0, SystemInformation.VerticalScrollBarWidth, SystemInformation.VerticalScrollBarArrowHeight);
                return Rectangle.Empty;
            }
        }

        protected override Rectangle Rectangle_ButtonRightOrDown
        {
            get
            {
                if (imageButtonRightOrDown_Active != null)
                    return new Rectangle(0, Height - imageButtonRightOrDown_Active.Height, imageButtonRightOrDown_Active.Width, imageButtonRightOrDown_Active.Height);
                if (ScrollBarRenderer.IsSupported)
                    return new Rectangle(0, Height - SystemInformation.VerticalScrollBarArrowHeight, SystemInformation.VerticalScrollBarWidth, SystemInformation.VerticalScrollBarArrowHeight);
                return Rectangle.Empty;
            }
        }

        protected override Rectangle Rectangle_Thumb
        {
            get
            {
                // The thumb size depends on Parent.Height, so there is no thumb without a parent.
                if (Parent == null)
                    return Rectangle.Empty;

                // The thumb rectangle uses the panel's height to determine its height and Y coordinate within the scrollbar's track
                if (scrollPanel == null)
                    return Rectangle.Empty;
                int height = scrollPanel.Size.Height;
                // Falls back to the bar's own height so the divisions below never divide by zero.
                if (height <= 0)
                    height = Height;

                int x;
                int y = 0;
                int width = 0;
                int thumbHeight = 0;
                if (imageButtonLeftOrUp_Active != null && imageTrackMiddle_Active != null && imageButtonRightOrDown_Active != null &&
                    imageThumbLeftOrTop_Active != null && imageThumbMiddle_Active != null && imageThumbRightOrBottom_Active != null)
                {
                    x = (imageTrackMiddle_Active.Width - imageThumbMiddle_Active.Width) / 2;
                    // Maps the panel's scroll offset onto the track in proportion. With a panel
                    // height of 1000, Rectangle_Track.Height 160, a top button height of 20 and
                    // Location.Y -500, y = 20 + 500*160/1000 = 100. Multiplying before dividing
                    // keeps integer truncation small.
                    y = imageButtonLeftOrUp_Active.Height + (-scrollPanel.Location.Y) * Rectangle_Track.Height / height;
                    if (y < imageButtonLeftOrUp_Active.Height)
                        y = imageButtonLeftOrUp_Active.Height;
                    width = imageThumbMiddle_Active.Width;
                    // The thumb height is the visible fraction of the panel scaled to the track.
                    // With a parent height of 200 in the example above, 200*160/1000 = 32.
                    thumbHeight = (Parent.Height) * Rectangle_Track.Height / height;
                    // A panel shorter than the parent would give a thumb taller than the track, so
                    // it is capped at the track height.
                    if (thumbHeight > Height - (imageButtonLeftOrUp_Active.Height + imageButtonRightOrDown_Active.Height))
                        thumbHeight = Height - (imageButtonLeftOrUp_Active.Height + imageButtonRightOrDown_Active.Height);
                    int minHeight = imageThumbLeftOrTop_Active.Height + imageThumbRightOrBottom_Active.Height;
                    // The thumb cannot be shorter than its two end caps. It is grown upward by
                    // moving y up, so its bottom stays in place. For example, a thumbHeight of 10
                    // with a minHeight of 40 moves y up by 30, but y never goes above the top
                    // button.
                    if (thumbHeight < minHeight)
                    {
                        y -= minHeight - thumbHeight;
                        if (y < imageButtonLeftOrUp_Active.Height)
                            y = imageButtonLeftOrUp_Active.Height;
                        thumbHeight = minHeight;
                    }
                }
                else if (ScrollBarRenderer.IsSupported)
                {
                    x = 0;
                    // Same mapping as the skin branch, with the system arrow height as both the
                    // track top and the button size.
                    y = SystemInformation.VerticalScrollBarArrowHeight + (-scrollPanel.Location.Y) * Rectangle_Track.Height / height;
                    if (y < SystemInformation.VerticalScrollBarArrowHeight)
                        y = SystemInformation.VerticalScrollBarArrowHeight;
                    width = SystemInformation.VerticalScrollBarWidth;
                    thumbHeight = (Parent.Height) * Rectangle_Track.Height / height;
                    if (thumbHeight > Height - (2 * SystemInformation.VerticalScrollBarArrowHeight))
                        thumbHeight = Height - (2 * SystemInformation.VerticalScrollBarArrowHeight);
                    // With the renderer, the minimum thumb height is set to twice the arrow
                    // height.
                    int minHeight = (2 * SystemInformation.VerticalScrollBarArrowHeight);
                    if (thumbHeight < minHeight)
                    {
                        y -= minHeight - thumbHeight;
                        if (y < SystemInformation.VerticalScrollBarArrowHeight)
                            y = SystemInformation.VerticalScrollBarArrowHeight;
                        thumbHeight = minHeight;
                    }
                }
                else
                    return Rectangle.Empty;

                return new Rectangle(x, y, width, thumbHeight);
            }
        }

        // ========== CONSTRUCTORS ==========
        public AdvancedVScrollBar()
            : base()
        {
            orientation = Orientation.Vertical;
        }

        // ========== OVERRIDE METHODS ==========
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Draws the background of the scrollbar
            Image imageButtonTop = imageButtonLeftOrUp_Active;
            Image imageTrackMiddle = imageTrackMiddle_Active;
            Image imageButtonBottom = imageButtonRightOrDown_Active;
            if (!Enabled)
            {
                imageButtonTop = imageButtonLeftOrUp_Disabled;
                imageTrackMiddle = imageTrackMiddle_Disabled;
                imageButtonBottom = imageButtonRightOrDown_Disabled;
            }
            else if (lineUp)
                imageButtonTop = imageButtonLeftOrUp_Mousedown;
            else if (lineDown)
                imageButtonBottom = imageButtonRightOrDown_Mousedown;
            if (imageButtonTop != null && imageTrackMiddle != null && imageButtonBottom != null)
            {
                int y = 0;
                // Each DrawImageVertical call returns the y used as the start of the next call, so
                // the top button, the track and the bottom button are stacked down the bar.
                y = GraphicsHelper.DrawImageVertical(e.Graphics, imageButtonTop, 0, y, imageButtonTop.Height, 0, false, false, 1.0f);
                y = GraphicsHelper.DrawImageVertical(e.Graphics, imageTrackMiddle, 0, y, Rectangle_Track.Height, 0, true, false, 1.0f);
                y = GraphicsHelper.DrawImageVertical(e.Graphics, imageButtonBottom, 0, y, imageButtonBottom.Height, 0, false, false, 1.0f);
            }
            else if (ScrollBarRenderer.IsSupported)
            {
                Rectangle rect = new Rectangle(0, 0, SystemInformation.VerticalScrollBarWidth, SystemInformation.VerticalScrollBarArrowHeight);
                ScrollBarArrowButtonState upState = ScrollBarArrowButtonState.UpNormal;
                if (!Enabled)
                    upState = ScrollBarArrowButtonState.UpDisabled;
                // This is checked after the disabled state, so a pressed up arrow is drawn pressed
                // even when the bar is disabled; the down arrow below works the same way.
                if (lineUp)
                    upState = ScrollBarArrowButtonState.UpPressed;
                ScrollBarRenderer.DrawArrowButton(e.Graphics, rect, upState);

                rect = new Rectangle(0, SystemInformation.VerticalScrollBarArrowHeight, SystemInformation.VerticalScrollBarWidth, Height - 2 * SystemInformation.VerticalScrollBarArrowHeight);
                ScrollBarState trackState = ScrollBarState.Normal;
                if (!Enabled)
                    trackState = ScrollBarState.Disabled;
                ScrollBarRenderer.DrawUpperVerticalTrack(e.Graphics, rect, trackState);

                rect = new Rectangle(0, Height - SystemInformation.VerticalScrollBarArrowHeight, SystemInformation.VerticalScrollBarWidth, SystemInformation.VerticalScrollBarArrowHeight);
                ScrollBarArrowButtonState downState = ScrollBarArrowButtonState.DownNormal;
                if (!Enabled)
                    downState = ScrollBarArrowButtonState.DownDisabled;
                if (lineDown)
                    downState = ScrollBarArrowButtonState.DownPressed;
                ScrollBarRenderer.DrawArrowButton(e.Graphics, rect, downState);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws the thumb of the scrollbar
            Image imageTop = imageThumbLeftOrTop_Active;
            Image imageMiddle = imageThumbMiddle_Active;
            Image imageBottomOrRight = imageThumbRightOrBottom_Active;
            if (!Enabled)
            {
                imageTop = imageThumbLeftOrTop_Disabled;
                imageMiddle = imageThumbMiddle_Disabled;
                imageBottomOrRight = imageThumbRightOrBottom_Disabled;
            }
            else if (thumbDown)
            {
                imageTop = imageThumbLeftOrTop_Mousedown;
                imageMiddle = imageThumbMiddle_Mousedown;
                imageBottomOrRight = imageThumbRightOrBottom_Mousedown;
            }

            // If any image in the chosen set is null, the renderer branch is used instead, even
            // when the active images are set.
            if (imageTop != null && imageMiddle != null && imageBottomOrRight != null)
            {
                Rectangle r = Rectangle_Thumb;
                int y = r.Y;
                // The middle piece fills whatever the end caps leave. The minimum height in
                // Rectangle_Thumb makes this at least zero, and at zero the middle is skipped.
                int middleHeight = r.Height - imageTop.Height - imageBottomOrRight.Height;
                y = GraphicsHelper.DrawImageVertical(e.Graphics, imageTop, r.X, y, imageTop.Height, 0, false, false, 1.0f);
                if (middleHeight > 0)
                    y = GraphicsHelper.DrawImageVertical(e.Graphics, imageMiddle, r.X, y, middleHeight, 0, true, false, 1.0f);
                y = GraphicsHelper.DrawImageVertical(e.Graphics, imageBottomOrRight, r.X, y, imageBottomOrRight.Height, 0, false, false, 1.0f);
            }
            else if (ScrollBarRenderer.IsSupported)
            {
                ScrollBarState state = ScrollBarState.Normal;
                if (!Enabled)
                    state = ScrollBarState.Disabled;
                else if (thumbDown)
                    state = ScrollBarState.Pressed;
                ScrollBarRenderer.DrawVerticalThumb(e.Graphics, Rectangle_Thumb, state);
            }
        }

        protected override Rectangle CalculateBounds()
        {
            int width = 0;
            if (imageTrackMiddle_Active != null)
                width = imageTrackMiddle_Active.Width;
            else if (ScrollBarRenderer.IsSupported)
                width = SystemInformation.VerticalScrollBarWidth;

            if (width > 0)
                return new Rectangle(Parent.Width - width - Offset, 0, width, Parent.Height);

            return Rectangle.Empty;
        }

        protected override void Parent_SizeChanged(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                // Keeps the current width and matches the parent's height, then lets
                // UpdateVisibleState decide whether the bar is still shown.
                Size = new Size(Width, Parent.Height);
                UpdateVisibleState();
            }

            // Growing the parent can leave empty space under the panel's bottom edge. The panel is
            // moved down by that gap: with Height 300, Location.Y -500 and a panel height of 700,
            // the bottom is at 200, so MovePanel(100) moves the panel to -400.
            if (Visible && scrollPanel != null && scrollPanel.Location.Y + scrollPanel.Size.Height < Height)
                MovePanel(Height - (scrollPanel.Location.Y + scrollPanel.Size.Height));
        }

        /// <summary>
        /// A positive numPixels moves the content down, scrolling toward the top; a negative one
        /// scrolls toward the bottom. For example, Location.Y -100 plus 40 gives -60.
        /// </summary>
        protected override void MovePanel(int numPixels)
        {
            if (scrollPanel == null)
                return;

            Point pt = scrollPanel.Location;
            int y = pt.Y + numPixels;
            // Stops the panel's top from going below the bar's top.
            y = (y > 0) ? 0 : y;
            // Pins the panel's bottom to the bar's bottom. For a panel shorter than Height this
            // gives a positive y, which the check below rejects, so such a panel is not moved.
            if (y + scrollPanel.Size.Height < Height)
                y = Height - scrollPanel.Size.Height;
            if (y <= 0 && y != pt.Y)
            {
                // X is always reset to 0, and Invalidate repaints the thumb at its new offset.
                scrollPanel.Location = new Point(0, y);
                Invalidate();
            }
        }
    }
}
