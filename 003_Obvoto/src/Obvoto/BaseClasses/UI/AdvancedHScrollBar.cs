/*
 * Horizontal scrollbar that scrolls a separate scroll panel sideways by setting its Location.X to
 * zero or a negative offset, rather than keeping a scroll value of its own. Each geometry property
 * and paint method uses the skin images when the needed ones are set. Otherwise it falls back to
 * the visual-style ScrollBarRenderer with system metrics, and yields an empty rectangle or draws
 * nothing when neither is available. The paint methods read the geometry properties, so the thumb
 * follows the panel's current offset and width. CalculateBounds places the bar along the parent's
 * bottom, and Parent_SizeChanged keeps it parent-wide and pulls the panel back when a gap opens at
 * the right.
 */
namespace Obvoto.BaseClasses.UI
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Windows.Forms.VisualStyles;

	public class AdvancedHScrollBar : AdvancedScrollBar
	{
		/// <summary>
		/// Area between the two arrow buttons: the bar's width minus both button widths, with the
		/// height of the track image or of the system scrollbar.
		/// </summary>
		protected override Rectangle Rectangle_Track
		{
			get
			{
				if (null != imageButtonLeftOrUp_Active && null != imageTrackMiddle_Active && null != imageButtonRightOrDown_Active)
					return new Rectangle(imageButtonLeftOrUp_Active.Width, 0, this.Width - imageButtonLeftOrUp_Active.Width - imageButtonRightOrDown_Active.Width, imageTrackMiddle_Active.Height);
				else
					if (ScrollBarRenderer.IsSupported)
						return new Rectangle(SystemInformation.HorizontalScrollBarArrowWidth, 0, this.Width - 2 * SystemInformation.HorizontalScrollBarArrowWidth, SystemInformation.HorizontalScrollBarHeight);
					else
						return Rectangle.Empty;
			}
		}

		/// <summary>
		/// Left button at the origin, sized by the active left image or by the system arrow width
		/// and scrollbar height.
		/// </summary>
		protected override Rectangle Rectangle_ButtonLeftOrUp
		{
			get
			{
				if (null != imageButtonLeftOrUp_Active)
					return new Rectangle(0, 0, imageButtonLeftOrUp_Active.Width, imageButtonLeftOrUp_Active.Height);
				else
					if (ScrollBarRenderer.IsSupported)
						return new Rectangle(0, 0, SystemInformation.HorizontalScrollBarArrowWidth, SystemInformation.HorizontalScrollBarHeight);
					else
						return Rectangle.Empty;
			}
		}

		/// <summary>
		/// Right button flush with the bar's right edge.
		/// </summary>
		protected override Rectangle Rectangle_ButtonRightOrDown
		{
			get
			{
				if (null != imageButtonRightOrDown_Active)
					return new Rectangle(this.Width - imageButtonRightOrDown_Active.Width, 0, imageButtonRightOrDown_Active.Width, imageButtonRightOrDown_Active.Height);
				else
					if (ScrollBarRenderer.IsSupported)
						return new Rectangle(this.Width - SystemInformation.HorizontalScrollBarArrowWidth, 0, SystemInformation.HorizontalScrollBarArrowWidth, SystemInformation.HorizontalScrollBarHeight);
					else
						return Rectangle.Empty;
			}
		}

		/// <summary>
		/// Thumb in bar coordinates. Its position mirrors how far the panel is scrolled, and its
		/// width mirrors how much of the panel fits in the parent. It is empty without a parent or
		/// a scroll panel.
		/// </summary>
		protected override Rectangle Rectangle_Thumb
		{
			get
			{
				Control parent = this.Parent;
				if (null == parent)
					return Rectangle.Empty;

				IScrollPanel scrollPanel = this.scrollPanel;
				if (null == scrollPanel)
					return Rectangle.Empty;

				int x = 0, y = 0, w = 0, h = 0, min = 0;

				int panelWidth = scrollPanel.Size.Width;
				// A zero or negative panel width is replaced by the bar's own width, so the
				// divisions below never divide by zero.
				if (panelWidth <= 0)
					//This happens if Google Talk chatwindow is opened. The panel shrinks temporarily
					panelWidth = this.Width;
					
				if (null != imageButtonLeftOrUp_Active && null != imageTrackMiddle_Active && null != imageButtonRightOrDown_Active &&
					null != imageThumbLeftOrTop_Active && null != imageThumbMiddle_Active && null != imageThumbRightOrBottom_Active)
				{
					y = (imageTrackMiddle_Active.Height - imageThumbMiddle_Active.Height) / 2;
					// The panel's negative X is the scrolled distance, scaled to track pixels with
					// integer division. Example: buttons 16 wide and bar 216 give a track of 184;
					// a panel 920 wide at X -460 gives x = 16 + 460*184/920 = 108.
					x = imageButtonLeftOrUp_Active.Width + (-scrollPanel.Location.X) * this.Rectangle_Track.Width / panelWidth;
					if (x < imageButtonLeftOrUp_Active.Width)
						x = imageButtonLeftOrUp_Active.Width;
					h = imageThumbMiddle_Active.Height;
					// can't directly set to width becauss frames sizes differ
					// this is no one time calculation.
					w = (Parent.Width * Rectangle_Track.Width) / panelWidth;
					// With a parent 230 wide in the example above, w = 230*184/920 = 46. The width
					// is capped at the space between the buttons.
					if (w > this.Width - (imageButtonLeftOrUp_Active.Width + imageButtonRightOrDown_Active.Width))
						w = this.Width - (imageButtonLeftOrUp_Active.Width + imageButtonRightOrDown_Active.Width);
					// The thumb never shrinks below the combined width of its two end caps.
					min = imageThumbLeftOrTop_Active.Width + imageThumbRightOrBottom_Active.Width;
					if (w < min)
					{
						// When widened to the minimum, the thumb grows leftward so its right edge
						// stays put, but it never starts before the left button.
						x -= min - w;
						if (x < imageButtonLeftOrUp_Active.Width)
							x = imageButtonLeftOrUp_Active.Width;
						w = min;
					}
				}
				else
					if (ScrollBarRenderer.IsSupported)
					{
						// Same scaling as the image path, with the system arrow width as the
						// button width.
						x = SystemInformation.HorizontalScrollBarArrowWidth + (-scrollPanel.Location.X) * this.Rectangle_Track.Width / panelWidth;
						if (x < SystemInformation.HorizontalScrollBarArrowWidth)
							x = SystemInformation.HorizontalScrollBarArrowWidth;
						h = SystemInformation.HorizontalScrollBarHeight;
						w = (Parent.Width * Rectangle_Track.Width) / panelWidth;
						if (w > this.Width - 2 * SystemInformation.HorizontalScrollBarArrowWidth)
							w = this.Width - 2 * SystemInformation.HorizontalScrollBarArrowWidth;
						// In this path the minimum thumb width is two system arrow widths.
						min = 2 * SystemInformation.HorizontalScrollBarArrowWidth;
						if (w < min)
						{
							x -= min - w;
							if (x < SystemInformation.HorizontalScrollBarArrowWidth)
								x = SystemInformation.HorizontalScrollBarArrowWidth;
							w = min;
						}
					}
				// When neither images nor the renderer are available, every value stays zero and a
				// zero-sized rectangle at the origin is returned.
				return new Rectangle(x, y, w, h);
			}
		}

		public AdvancedHScrollBar()
		{
			// Marks this bar as horizontal for the base class.
			this.orientation = Orientation.Horizontal;
		}

		/// <summary>
		/// Draws the left button, the track and the right button; the value each draw call returns
		/// is the x for the next piece.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Image imageButtonLeftOrUp = null;
			Image imageTrackMiddle = null;
			Image imageButtonRightOrDown = null;
			
			if (null != imageButtonLeftOrUp_Active)
				imageButtonLeftOrUp = imageButtonLeftOrUp_Active;
			if (null != imageTrackMiddle_Active)
				imageTrackMiddle = imageTrackMiddle_Active;
			if (null != imageButtonRightOrDown_Active)
				imageButtonRightOrDown = imageButtonRightOrDown_Active;

			// A disabled bar swaps in all three disabled images, and if any of them is null the
			// renderer branch below runs instead. Otherwise a pressed line button takes its
			// mouse-down image, with lineUp checked before lineDown.
			if (!this.Enabled)
			{
				imageButtonLeftOrUp = imageButtonLeftOrUp_Disabled;
				imageTrackMiddle = imageTrackMiddle_Disabled;
				imageButtonRightOrDown = imageButtonRightOrDown_Disabled;
			}
			else if (this.lineUp)
				imageButtonLeftOrUp = imageButtonLeftOrUp_Mousedown;
			else if (this.lineDown)
				imageButtonRightOrDown = imageButtonRightOrDown_Mousedown;

			// The image path needs all three pieces. The track is drawn with Rectangle_Track's
			// width, so it fills exactly the space between the buttons.
			if (null != imageButtonLeftOrUp && null != imageTrackMiddle && null != imageButtonRightOrDown)
			{
				int l = 0;
				// arrow left
				l = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageButtonLeftOrUp, l, 0, imageButtonLeftOrUp.Width);
				// track
				l = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageTrackMiddle, l, 0, this.Rectangle_Track.Width, true);
				// arrow right
				l = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageButtonRightOrDown, l, 0, imageButtonRightOrDown.Width);
			}
			else if (ScrollBarRenderer.IsSupported)
			{
				// Renderer path: the buttons and the track are laid out from system metrics,
				// matching the fallback rectangles of the geometry properties.
				Rectangle arrowLeft = new Rectangle(0, 0, SystemInformation.HorizontalScrollBarArrowWidth, SystemInformation.HorizontalScrollBarHeight);
				ScrollBarArrowButtonState stateLeft = ScrollBarArrowButtonState.LeftNormal;
				if (!this.Enabled)
					stateLeft = ScrollBarArrowButtonState.LeftDisabled;
				if (this.lineUp)
					stateLeft = ScrollBarArrowButtonState.LeftPressed;
				ScrollBarRenderer.DrawArrowButton(e.Graphics, arrowLeft, stateLeft);

				Rectangle track = new Rectangle(SystemInformation.HorizontalScrollBarArrowWidth, 0, this.Width - 2 * SystemInformation.HorizontalScrollBarArrowWidth, SystemInformation.HorizontalScrollBarHeight);
				ScrollBarState stateTrack = ScrollBarState.Normal;
				if (!this.Enabled)
					stateTrack = ScrollBarState.Disabled;
				ScrollBarRenderer.DrawLeftHorizontalTrack(e.Graphics, track, stateTrack);

				Rectangle arrowRight = new Rectangle(this.Width - SystemInformation.HorizontalScrollBarArrowWidth, 0, SystemInformation.HorizontalScrollBarArrowWidth, SystemInformation.HorizontalScrollBarHeight);
				ScrollBarArrowButtonState stateRight = ScrollBarArrowButtonState.RightNormal;
				if (!this.Enabled)
					stateRight = ScrollBarArrowButtonState.RightDisabled;
				if (this.lineDown)
					stateRight = ScrollBarArrowButtonState.RightPressed;
				ScrollBarRenderer.DrawArrowButton(e.Graphics, arrowRight, stateRight);
			}
		}

		/// <summary>
		/// Draws the thumb from three images: a left cap, a middle stretch filling the remaining
		/// width, and a right cap.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Image imageThumbLeftOrTop = null;
			Image imageThumbMiddle = null;
			Image imageThumbRightOrBottom = null;

			if (null != imageThumbLeftOrTop_Active)
				imageThumbLeftOrTop = imageThumbLeftOrTop_Active;
			if (null != imageThumbMiddle_Active)
				imageThumbMiddle = imageThumbMiddle_Active;
			if (null != imageThumbRightOrBottom_Active)
				imageThumbRightOrBottom = imageThumbRightOrBottom_Active;

			// Disabled takes precedence over thumbDown when the images are picked.
			if (!this.Enabled)
			{
				imageThumbLeftOrTop = imageThumbLeftOrTop_Disabled;
				imageThumbMiddle = imageThumbMiddle_Disabled;
				imageThumbRightOrBottom = imageThumbRightOrBottom_Disabled;
			}
			else if (this.thumbDown)
			{
				imageThumbLeftOrTop = imageThumbLeftOrTop_Mousedown;
				imageThumbMiddle = imageThumbMiddle_Mousedown;
				imageThumbRightOrBottom = imageThumbRightOrBottom_Mousedown;
			}
			if (null != imageThumbLeftOrTop && null != imageThumbMiddle && null != imageThumbRightOrBottom)
			{
				Rectangle r = this.Rectangle_Thumb;
				int x = r.X;
				// Middle width is the thumb width minus both caps; at the minimum thumb width it
				// is zero, so only the caps are drawn.
				int middleWidth = r.Width - imageThumbLeftOrTop.Width - imageThumbRightOrBottom.Width;

				// thumb left
				x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageThumbLeftOrTop, x, r.Y, imageThumbLeftOrTop.Width);
				if (middleWidth > 0)
					// thumb middle
					x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageThumbMiddle, x, r.Y, middleWidth, true);
				// thumb right
				x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageThumbRightOrBottom, x, r.Y, imageThumbRightOrBottom.Width);
			}
			else
				if (ScrollBarRenderer.IsSupported)
				{
					// Thumb state is checked in order: disabled first, then pressed while
					// thumbDown, else normal.
					ScrollBarState state = ScrollBarState.Normal;
					if (!this.Enabled)
						state = ScrollBarState.Disabled;
					else
						if (this.thumbDown)
							state = ScrollBarState.Pressed;
					ScrollBarRenderer.DrawHorizontalThumb(e.Graphics, this.Rectangle_Thumb, state);
				}
		}

		/// <summary>
		/// Places the bar against the parent's bottom edge, raised by Offset, across the parent's
		/// full width. Height comes from the track image or system metrics; an empty rectangle is
		/// returned when neither gives a height.
		/// </summary>
		protected override Rectangle CalculateBounds()
		{
			int height = 0;
			if(null != imageTrackMiddle_Active)
				height = imageTrackMiddle_Active.Height;
			else
				if (ScrollBarRenderer.IsSupported)
					height = SystemInformation.HorizontalScrollBarHeight;
			if(height > 0)
				return new Rectangle(0, this.Parent.Height - height - Offset, this.Parent.Width, height);
			else
				return Rectangle.Empty;
		}

		/// <summary>
		/// Keeps the bar as wide as its parent and calls UpdateVisibleState. When the bar is
		/// visible and the panel's right edge now ends left of the bar's right edge, the panel is
		/// moved right by that gap.
		/// </summary>
		protected override void Parent_SizeChanged(object sender, System.EventArgs e)
		{
			if(null != this.Parent)
			{
				this.Size = new Size(this.Parent.Width, this.Height);
				this.UpdateVisibleState();
			}
			if (this.Visible)
			{
				if (this.scrollPanel != null)
				{
					Point pt = this.scrollPanel.Location;
					if (pt.X + this.scrollPanel.Size.Width < this.Width)
						this.MovePanel(this.Width - (pt.X + this.scrollPanel.Size.Width));
				}
			}
		}

		/// <summary>
		/// Shifts the panel by numPixels (positive moves it right), clamped so X never exceeds 0
		/// and the panel's right edge never ends inside the bar. Example: bar 200 wide, panel 500
		/// wide at X -250, numPixels -400: i = -650, which is clamped to 200 - 500 = -300.
		/// </summary>
		protected override void MovePanel(int numPixels)
		{
			if (null == this.scrollPanel)
				return;

			int i = this.scrollPanel.Location.X + numPixels;

			if (i > 0)
				i = 0;

			if (i + this.scrollPanel.Size.Width < this.Width)
				i = this.Width - this.scrollPanel.Size.Width;

			// A panel narrower than the bar would need a positive X, so it is left where it is.
			// Example: a panel 150 wide in a bar 200 wide gives i = 50, and nothing moves.
			if (i > 0)
				return;

			// Skips relocation and repaint when the offset is unchanged.
			if (i == this.scrollPanel.Location.X)
				return;

			// Y is always reset to 0, and Invalidate repaints so the thumb follows the new offset.
			this.scrollPanel.Location = new Point(i, 0);
			this.Invalidate();
		}
	}
}
