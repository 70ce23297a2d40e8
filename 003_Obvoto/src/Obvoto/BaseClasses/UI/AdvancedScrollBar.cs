/*
 * An abstract WinForms scroll bar that scrolls an IScrollPanel by calling MovePanel with signed
 * pixel amounts; up or left actions pass positive amounts and down or right actions pass negative
 * ones. Subclasses supply the hit-test rectangles, the initial bounds, the parent resize reaction
 * and the panel movement itself. A left press records one mode flag and starts a 100 ms repeat
 * timer, the release applies one last step if the pointer is still over the same area, and then
 * all flags are cleared. Mouse wheel and key input arrive through a MessageHook that is attached
 * in OnCreateControl and released in OnHandleDestroyed. Whenever the panel is resized, the bar is
 * moved back to the parent's edge and its visibility is recomputed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	/// Base for a concrete horizontal or vertical bar; a subclass must set orientation and supply
	/// the four rectangles, CalculateBounds, Parent_SizeChanged and MovePanel.
	/// </summary>
	public abstract class AdvancedScrollBar : Control
	{
		#region Private variables...
		/// <summary>
		/// When true, UpdateVisibleState shows or hides the bar; when false it enables or disables
		/// it instead and resets the panel's scrolled coordinate.
		/// </summary>
		private bool autoHide = true;
		private bool enableMouseWheelHandling = true;
		#endregion
		#region Protected Variables...
		/// <summary>
		/// Never assigned here, so it keeps its default until a subclass sets it; several branches
		/// treat any value other than Horizontal as vertical.
		/// </summary>
		protected Orientation orientation;
		/// <summary>
		/// Pixels moved per line step (arrow button, arrow key, timer tick); it also scales the
		/// mouse wheel amount, and any int is accepted.
		/// </summary>
		protected int scrollSize = 1;
		protected IScrollPanel scrollPanel;
		/// <summary>
		/// Drives auto-repeat while a button or the track is held; its interval and Tick handler
		/// are set in OnCreateControl.
		/// </summary>
		protected Timer timerMouseDown = new Timer();
		protected MessageHook messageHook = new MessageHook();

		/// <summary>
		/// Gap between the bar and the parent's bottom edge (horizontal) or right edge (vertical);
		/// with parent height 300, bar height 17 and offset 20 the bar sits at y = 263.
		/// </summary>
		private int offset;
		/// <summary>
		/// The parent whose SizeChanged is currently subscribed, kept so the handler can be removed
		/// from that same control after the parent changes.
		/// </summary>
		private Control sizeChangedParent;
		#endregion

		#region Protected Properties to override...
		/// <summary>
		/// Client-coordinate areas used for hit testing in the mouse handlers; the thumb area is
		/// read again after MovePanel during a drag, so it has to reflect the panel's current
		/// position.
		/// </summary>
		protected abstract Rectangle Rectangle_ButtonLeftOrUp { get; }
		protected abstract Rectangle Rectangle_Track { get; }
		protected abstract Rectangle Rectangle_ButtonRightOrDown { get; }
		protected abstract Rectangle Rectangle_Thumb { get; }

		#region Abstract Functions to implement...
		/// <summary>
		/// Returning Rectangle.Empty leaves the current Bounds unchanged in OnCreateControl.
		/// </summary>
		protected abstract System.Drawing.Rectangle CalculateBounds();
		protected abstract void Parent_SizeChanged(object sender, EventArgs e);

		/// <summary>
		/// Called with positive values for up/left steps and negative values for down/right steps,
		/// from mouse, timer, wheel and keyboard paths alike.
		/// </summary>
		protected abstract void MovePanel(int numPixels);
		#endregion

		#endregion

		#region .ctor
		/// <summary>
		/// All painting is user-drawn and double-buffered, so a subclass is expected to draw the
		/// whole bar in OnPaint.
		/// </summary>
		public AdvancedScrollBar()
		{
			//Initialize control apperance settings 
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			this.DoubleBuffered = true;
			this.Margin = new Padding(0);
		}
		#endregion

		#region Surpress Hide Properties
		/// <summary>
		/// Text is not needed, so this property is hidden.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text
		{
			// The bar shows no text: the getter always returns an empty string and the setter
			// discards the value.
			get
			{
				return "";
			}
			set
			{

			}
		}
		#endregion

		#region Custom Properties to Control Image Drawing...

		protected System.Drawing.Image imageButtonLeftOrUp_Active;
		/// <summary>
		/// Each image property below follows the same pattern: assigning the same reference does
		/// nothing, and any other value is stored and triggers a repaint.
		/// </summary>
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageButtonLeftOrUp_Active
		{
			get { return imageButtonLeftOrUp_Active; }
			set
			{
				if (imageButtonLeftOrUp_Active == value)
					return;
				imageButtonLeftOrUp_Active = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageButtonLeftOrUp_Disabled;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageButtonLeftOrUp_Disabled
		{
			get { return imageButtonLeftOrUp_Disabled; }
			set
			{
				if (imageButtonLeftOrUp_Disabled == value)
					return;
				imageButtonLeftOrUp_Disabled = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageButtonLeftOrUp_Mousedown;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageButtonLeftOrUp_Mousedown
		{
			get { return imageButtonLeftOrUp_Mousedown; }
			set
			{
				if (imageButtonLeftOrUp_Mousedown == value)
					return;
				imageButtonLeftOrUp_Mousedown = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageButtonRightOrDown_Active;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageButtonRightOrDown_Active
		{
			get { return imageButtonRightOrDown_Active; }
			set
			{
				if (imageButtonRightOrDown_Active == value)
					return;
				imageButtonRightOrDown_Active = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageButtonRightOrDown_Disabled;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageButtonRightOrDown_Disabled
		{
			get { return imageButtonRightOrDown_Disabled; }
			set
			{
				if (imageButtonRightOrDown_Disabled == value)
					return;
				imageButtonRightOrDown_Disabled = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageButtonRightOrDown_Mousedown;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageButtonRightOrDown_Mousedown
		{
			get { return imageButtonRightOrDown_Mousedown; }
			set
			{
				if (imageButtonRightOrDown_Mousedown == value)
					return;
				imageButtonRightOrDown_Mousedown = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageThumbLeftOrTop_Active;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbLeftOrTop_Active
		{
			get { return imageThumbLeftOrTop_Active; }
			set
			{
				if (imageThumbLeftOrTop_Active == value)
					return;
				imageThumbLeftOrTop_Active = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageThumbLeftOrTop_Disabled;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbLeftOrTop_Disabled
		{
			get { return imageThumbLeftOrTop_Disabled; }
			set
			{
				if (imageThumbLeftOrTop_Disabled == value)
					return;
				imageThumbLeftOrTop_Disabled = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageThumbLeftOrTop_Mousedown;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbLeftOrTop_Mousedown
		{
			get { return imageThumbLeftOrTop_Mousedown; }
			set
			{
				if (imageThumbLeftOrTop_Mousedown == value)
					return;
				imageThumbLeftOrTop_Mousedown = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageThumbMiddle_Active;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbMiddle_Active
		{
			get { return imageThumbMiddle_Active; }
			set
			{
				if (imageThumbMiddle_Active == value)
					return;
				imageThumbMiddle_Active = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageThumbMiddle_Disabled;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbMiddle_Disabled
		{
			get { return imageThumbMiddle_Disabled; }
			set
			{
				if (imageThumbMiddle_Disabled == value)
					return;
				imageThumbMiddle_Disabled = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageThumbMiddle_Mousedown;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbMiddle_Mousedown
		{
			get { return imageThumbMiddle_Mousedown; }
			set
			{
				if (imageThumbMiddle_Mousedown == value)
					return;
				imageThumbMiddle_Mousedown = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageThumbRightOrBottom_Active;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbRightOrBottom_Active
		{
			get { return imageThumbRightOrBottom_Active; }
			set
			{
				if (imageThumbRightOrBottom_Active == value)
					return;
				imageThumbRightOrBottom_Active = value;
				Invalidate();
			}
		}

		protected System.Drawing.Image imageThumbRightOrBottom_Disabled;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbRightOrBottom_Disabled
		{
			get { return imageThumbRightOrBottom_Disabled; }
			set
			{
				if (imageThumbRightOrBottom_Disabled == value)
					return;
				imageThumbRightOrBottom_Disabled = value;
				Invalidate();
			}
		}
		protected System.Drawing.Image imageThumbRightOrBottom_Mousedown;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageThumbRightOrBottom_Mousedown
		{
			get { return imageThumbRightOrBottom_Mousedown; }
			set
			{
				if (imageThumbRightOrBottom_Mousedown == value)
					return;
				imageThumbRightOrBottom_Mousedown = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Besides repainting, this image sets the bar's thickness and moves it back to the
		/// parent's edge.
		/// </summary>
		protected System.Drawing.Image imageTrackMiddle_Active;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageTrackMiddle_Active
		{
			get { return imageTrackMiddle_Active; }
			set
			{
				if (imageTrackMiddle_Active == value)
					return;

				imageTrackMiddle_Active = value;

				// A horizontal bar takes the image height; e.g. a 20 px image in a parent 300 px
				// high with offset 0 gives height 20 at y = 280. A null image changes only the
				// stored field.
				if (orientation == System.Windows.Forms.Orientation.Horizontal && imageTrackMiddle_Active != null)
				{
					if (this.Height != imageTrackMiddle_Active.Height)
					{
						this.Size = new Size(this.Width, imageTrackMiddle_Active.Height);
						if (this.Parent != null)
							this.Location = new Point(0, Parent.Height - this.Height - offset);
					}
				}
				else if (orientation != System.Windows.Forms.Orientation.Horizontal && imageTrackMiddle_Active != null)
				{
					if (this.Width != imageTrackMiddle_Active.Width)
					{
						this.Size = new Size(imageTrackMiddle_Active.Width, this.Height);
						if (this.Parent != null)
							this.Location = new Point(Parent.Width - this.Width - offset, 0);
					}
				}
				Invalidate();
			}
		}

		protected System.Drawing.Image imageTrackMiddle_Disabled;
		[Category("Images"), DefaultValue(null)]
		public System.Drawing.Image ImageTrackMiddle_Disabled
		{
			get { return imageTrackMiddle_Disabled; }
			set
			{
				if (imageTrackMiddle_Disabled == value)
					return;
				imageTrackMiddle_Disabled = value;
				Invalidate();
			}
		}
		#endregion
		#region Control Specific Properties...

		[DefaultValue(true)]
		public bool AutoHide
		{
			get { return this.autoHide; }
			set { this.autoHide = value; }
		}

		/// <summary>
		/// Switching panels unsubscribes from the old one before subscribing to the new one, so
		/// events from a previously set panel stop reaching this bar.
		/// </summary>
		public IScrollPanel ScrollPanel
		{
			get { return this.scrollPanel; }
			set
			{
				if (this.scrollPanel == value)
					return;
				if (this.scrollPanel != null)
				{
					this.scrollPanel.SizeChanged -= new EventHandler(scrollPanel_SizeChanged);
					this.scrollPanel.LocationChanged -= new EventHandler(scrollPanel_LocationChanged);
				}
				this.scrollPanel = value;
				if (this.scrollPanel != null)
				{
					// For a panel that is not created yet, visibility is left until a later size
					// change or OnCreateControl calls UpdateVisibleState.
					if (this.scrollPanel.Created)
						UpdateVisibleState();
					scrollPanel.SizeChanged += new EventHandler(scrollPanel_SizeChanged);
					scrollPanel.LocationChanged += new EventHandler(scrollPanel_LocationChanged);
				}
			}
		}

		[DefaultValue(true)]
		public bool EnableMouseWheelHandling
		{
			get { return this.enableMouseWheelHandling; }
			set { this.enableMouseWheelHandling = value; }
		}

		[DefaultValue(1)]
		public int ScrollSize
		{
			get { return scrollSize; }
			set { scrollSize = value; }
		}
		#endregion

		#region Properties needed for external synchronization
		/// <summary>
		/// Read-only view of the drag state, true between a left press on the thumb and the next
		/// left release.
		/// </summary>
		[DefaultValue(false)]
		public bool ThumbDown
		{
			get
			{
				return this.thumbDown;
			}
		}

		[DefaultValue(0)]
		public int Offset
		{
			get
			{
				return this.offset;
			}
			// Changing the offset moves the bar at once if it has a parent, using the same edge
			// placement as scrollPanel_SizeChanged.
			set
			{
				if (this.offset == value)
					return;
				this.offset = value;

				if (Parent != null)
				{
					if (orientation == System.Windows.Forms.Orientation.Horizontal)
						Location = new Point(0, Parent.Height - Height - offset);
					else
						Location = new Point(Parent.Width - Width - offset, 0);
				}

				Invalidate();
			}
		}
		#endregion
		#region OnThumbDown / OnThumbUp events for external sync needs...
		/// <summary>
		/// Raised when a left press lands on the thumb and again on the following left release, so
		/// other code can follow a drag.
		/// </summary>
		public event EventHandler OnThumbDown;
		public event EventHandler OnThumbUp;
		#endregion

		#region Protected Variables...
		/// <summary>
		/// A single left press sets at most one of these flags; OnMouseUp clears all of them.
		/// </summary>
		protected bool lineUp;
		protected bool lineDown;
		protected bool pageUp;
		protected bool pageDown;
		protected bool thumbDown;

		/// <summary>
		/// Anchor for thumb dragging, moved on each mouse move and shifted when the thumb could not
		/// follow the pointer.
		/// </summary>
		protected Point mouseStartPos;
		#endregion

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			this.timerMouseDown.Enabled = false;
			this.timerMouseDown.Interval = 100;
			// Removing before adding keeps the timer to one Tick handler even if the control is
			// created again.
			this.timerMouseDown.Tick -= new EventHandler(timerMouseDown_Tick);
			this.timerMouseDown.Tick += new EventHandler(timerMouseDown_Tick);
			if (Parent != null)
			{
				System.Drawing.Rectangle bounds = CalculateBounds();
				if (Rectangle.Empty != bounds)
					this.Bounds = bounds;

				// Moves the SizeChanged subscription from any earlier parent to the current one so
				// Parent_SizeChanged fires only once per resize.
				if (sizeChangedParent != null)
					sizeChangedParent.SizeChanged -= new EventHandler(Parent_SizeChanged);
				Parent.SizeChanged += new EventHandler(Parent_SizeChanged);
				sizeChangedParent = Parent;
			}
			// The hook handlers are added on every creation and removed in OnHandleDestroyed,
			// which keeps their count balanced.
			messageHook.Init(null);

			messageHook.MouseWheel += new MouseEventHandlerEx(messageHook_MouseWheel);
			messageHook.KeyDown += new KeyEventHandlerEx(messageHook_KeyDown);

			UpdateVisibleState();
		}

		/// <summary>
		/// Before creation only the stale subscription is dropped; the new parent is subscribed
		/// here only once the control exists, otherwise OnCreateControl does it.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (sizeChangedParent != null && sizeChangedParent != Parent)
			{
				sizeChangedParent.SizeChanged -= new EventHandler(Parent_SizeChanged);
				sizeChangedParent = null;
			}
			if (Created && Parent != null && sizeChangedParent == null)
			{
				Parent.SizeChanged += new EventHandler(Parent_SizeChanged);
				sizeChangedParent = Parent;
			}
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			// Handlers are removed before Release so the hook stops calling into this control as
			// its handle goes away.
			messageHook.MouseWheel -= new MouseEventHandlerEx(messageHook_MouseWheel);
			messageHook.KeyDown -= new KeyEventHandlerEx(messageHook_KeyDown);
			messageHook.Release();
			base.OnHandleDestroyed(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return;

			// Focus is taken because the keyboard handler only acts while the bar is focused.
			this.Focus();
			// Buttons are tested before the thumb and the thumb before the track, so the track
			// branch only sees points outside the thumb and uses the thumb edges to pick the page
			// direction.
			if (this.Rectangle_ButtonLeftOrUp.Contains(e.Location))
			{
				this.lineUp = true;
				this.timerMouseDown.Enabled = true;
				this.Invalidate();
			}
			else if (this.Rectangle_ButtonRightOrDown.Contains(e.Location))
			{
				this.lineDown = true;
				this.timerMouseDown.Enabled = true;
				this.Invalidate();
			}
			else if (this.Rectangle_Thumb.Contains(e.Location))
			{
				this.thumbDown = true;
				if (this.OnThumbDown != null)
					OnThumbDown(this, new EventArgs());
				this.mouseStartPos = e.Location;
				this.Invalidate();
			}
			else if (this.Rectangle_Track.Contains(e.Location))
			{
				if (orientation == System.Windows.Forms.Orientation.Horizontal)
				{
					if (e.Location.X < this.Rectangle_Thumb.Left)
					{
						this.pageUp = true;
						this.timerMouseDown.Enabled = true;
					}
					else if (e.Location.X > this.Rectangle_Thumb.Right)
					{
						this.pageDown = true;
						this.timerMouseDown.Enabled = true;
					}
				}
				else
				{
					if (e.Location.Y < this.Rectangle_Thumb.Top)
					{
						this.pageUp = true;
						this.timerMouseDown.Enabled = true;
					}
					else if (e.Location.Y > this.Rectangle_Thumb.Bottom)
					{
						this.pageDown = true;
						this.timerMouseDown.Enabled = true;
					}
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return;

			// The timer stops first so no repeat tick fires after release; the checks below then
			// add one final step only if the pointer was released over the area that was pressed.
			this.timerMouseDown.Enabled = false;

			if (this.lineUp)
			{
				if (this.Rectangle_ButtonLeftOrUp.Contains(e.Location))
					MovePanel(scrollSize);
			}
			else if (this.lineDown)
			{
				if (this.Rectangle_ButtonRightOrDown.Contains(e.Location))
					MovePanel(-scrollSize);
			}
			else if (this.pageUp)
			{
				if (orientation == Orientation.Horizontal)
				{
					if (this.Rectangle_Track.Contains(e.Location))
						if (e.Location.X < this.Rectangle_Thumb.Left)
							MovePanel(this.Parent.Width);
				}
				else
				{
					if (this.Rectangle_Track.Contains(e.Location))
						if (e.Location.Y < this.Rectangle_Thumb.Top)
							MovePanel(this.Parent.Height);
				}
			}
			else if (this.pageDown)
			{
				if (orientation == Orientation.Horizontal)
				{
					if (this.Rectangle_Track.Contains(e.Location))
						if (e.Location.X > this.Rectangle_Thumb.Right)
							MovePanel(-this.Parent.Width);
				}
				else
				{
					if (this.Rectangle_Track.Contains(e.Location))
						if (e.Location.Y > this.Rectangle_Thumb.Bottom)
							MovePanel(-this.Parent.Height);
				}
			}

			if (this.thumbDown)
			{
				this.thumbDown = false;
				if (this.OnThumbUp != null)
					OnThumbUp(this, new EventArgs());
			}

			// Flags are cleared on every left release, including when the pointer left the pressed
			// area, so the next press starts from a clean state.
			this.lineUp = false;
			this.lineDown = false;
			this.pageUp = false;
			this.pageDown = false;

			this.Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (scrollPanel == null)
			{
				return;
			}

			// Pointer movement is scaled by panel size over bar length; e.g. panel width 1000, bar
			// width 200 and a 10 px move give 1000*10/200 = 50, so MovePanel(-50). Integer
			// division truncates, so small moves can give 0.
			if (thumbDown)
			{
				if (orientation == System.Windows.Forms.Orientation.Horizontal)
				{
					int diffLoc = e.Location.X - mouseStartPos.X;
					int panelSize = scrollPanel.Size.Width * diffLoc / Width;
					// The thumb position expected after the move; if the thumb stopped short (e.g.
					// expected 190 but still at 180), the anchor is shifted by -10 so it stays at
					// the thumb, and a drag back the other way only moves the panel once the
					// pointer passes that point.
					int positiontToRestore = this.Rectangle_Thumb.X + diffLoc;
					MovePanel(-panelSize);
					
					mouseStartPos = e.Location;
					if (this.Rectangle_Thumb.X != positiontToRestore)
						mouseStartPos.X += (this.Rectangle_Thumb.X - positiontToRestore);
				}
				else
				{
					int diffLoc = e.Location.Y - mouseStartPos.Y;
					int panelSize = scrollPanel.Size.Height * diffLoc / Height;
					int positiontToRestore = this.Rectangle_Thumb.Y + diffLoc;
					MovePanel(-panelSize);
					mouseStartPos = e.Location;
					if (this.Rectangle_Thumb.Y != positiontToRestore)
						mouseStartPos.Y += (this.Rectangle_Thumb.Y - positiontToRestore);
				}
			}
		}
		#region Event to handle ScrollPanel sizes and handle mouse wheel...
		/// <summary>
		/// Returns true only when it moved the panel. The wheel is used only when enabled, visible,
		/// and the bar, its parent or the panel has focus.
		/// </summary>
		private bool messageHook_MouseWheel(object sender, MouseEventArgs e)
		{
			if (!enableMouseWheelHandling)
				return false;
			if (!this.Visible)
				return false;
			if (!(this.Focused || (this.Parent != null && this.Parent.Focused) || (this.scrollPanel != null && this.scrollPanel.Focused)))
				return false;

			// Lines per notch times scrollSize, scaled by the notch count; e.g. 3 lines,
			// scrollSize 20 and delta 120 with a notch delta of 120 give 60, and delta -240 gives
			// -120; the cast truncates partial notches.
			int toMove = (int)(SystemInformation.MouseWheelScrollLines * scrollSize * ((double)e.Delta / (double)SystemInformation.MouseWheelScrollDelta));
			MovePanel(toMove);
			return true;
		}

		/// <summary>
		/// Acts only while the bar itself is focused. KeyData includes modifiers, so combinations
		/// such as Shift+Up do not match, and false is returned for unhandled keys.
		/// </summary>
		private bool messageHook_KeyDown(object sender, KeyEventArgs e)
		{
			if (!Focused)
				return false;
			if (orientation == Orientation.Vertical)
			{
				switch (e.KeyData)
				{
					case Keys.Up: MovePanel(scrollSize); return true;
					case Keys.Down: MovePanel(-scrollSize); return true;
					case Keys.PageUp: MovePanel(this.Height); return true;
					case Keys.PageDown: MovePanel(-this.Height); return true;
					// Home passes the negated current offset, e.g. Location.Y of -150 gives 150;
					// End passes bar length minus panel length, e.g. 300 - 1000 = -700.
					case Keys.Home: MovePanel(-scrollPanel.Location.Y); return true;
					case Keys.End: MovePanel(this.Height - scrollPanel.Size.Height); return true;
				}
			}
			else
			{
				switch (e.KeyData)
				{
					case Keys.Left: MovePanel(scrollSize); return true;
					case Keys.Right: MovePanel(-scrollSize); return true;
					case Keys.PageUp: MovePanel(this.Width); return true;
					case Keys.PageDown: MovePanel(-this.Width); return true;
					case Keys.Home: MovePanel(-scrollPanel.Location.X); return true;
					case Keys.End: MovePanel(this.Width - scrollPanel.Size.Width); return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Repeats the pressed action every tick while the button is held; page steps use the
		/// parent's size, as in OnMouseUp.
		/// </summary>
		private void timerMouseDown_Tick(object sender, EventArgs e)
		{
			if (lineUp)
				MovePanel(scrollSize);
			else if (lineDown)
				MovePanel(-scrollSize);
			else if (pageUp)
				MovePanel(orientation == Orientation.Horizontal ? Parent.Width : Parent.Height);
			else if (pageDown)
				MovePanel(orientation == Orientation.Horizontal ? -Parent.Width : -Parent.Height);
		}

		/// <summary>
		/// A panel resize can change both where the bar belongs and whether it is needed, so it is
		/// re-placed at the parent edge and its visibility recomputed.
		/// </summary>
		private void scrollPanel_SizeChanged(object sender, EventArgs e)
		{
			if (this.Parent != null)
			{
				if (orientation == System.Windows.Forms.Orientation.Horizontal)
					Location = new Point(0, Parent.Height - Height - offset);
				else
					Location = new Point(Parent.Width - Width - offset, 0);
			}
			UpdateVisibleState();
			Invalidate();
		}

		/// <summary>
		/// Only the thumb position depends on the panel location, so a repaint is enough.
		/// </summary>
		private void scrollPanel_LocationChanged(object sender, EventArgs e)
		{
			Invalidate();
		}
		#endregion

		/// <summary>
		/// The bar is needed when the panel is longer than the bar along its axis; e.g. a 1000 px
		/// panel with a 300 px bar needs it, and a 300 px panel does not.
		/// </summary>
		protected void UpdateVisibleState()
		{
			if (scrollPanel == null)
				return;
			bool needToBeShown = false;
			if (orientation == Orientation.Horizontal)
				needToBeShown = scrollPanel.Size.Width > Width;
			else
				needToBeShown = scrollPanel.Size.Height > Height;
			
			// Visible or Enabled is assigned only when it differs, which avoids redundant layout
			// or paint work.
			if (autoHide)
			{
				if (needToBeShown != this.Visible)
					Visible = needToBeShown;
			}
			else
			{
				if (needToBeShown != this.Enabled)
				{
					this.Enabled = needToBeShown;
					// When scrolling is disabled, the scrolled coordinate is set back to 0 while
					// the other coordinate is kept, so content is not left partly off-screen with
					// no bar to bring it back.
					if (!needToBeShown) //restore panel position
					{
						int x = 0, y = 0;
						if (orientation == Orientation.Horizontal)
						{
							x = 0;
							y = scrollPanel.Location.Y;
						}
						else
						{
							x = scrollPanel.Location.X;
							y = 0;
						}
						scrollPanel.Location = new Point(x, y);
					}
				}
			}
		}
	}
}
