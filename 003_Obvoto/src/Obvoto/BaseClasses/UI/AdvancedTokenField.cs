/*
 * Wraps a token text field in a user control that paints its own background from up to three
 * images and keeps the inner field inset from its edges. Most token and text properties pass
 * straight through to the inner field, while the image, orientation and offset properties are
 * stored here. Image and orientation changes rebuild the background through UpdateBackgroundImage,
 * offset and Multiline changes recompute the field's bounds through UpdateTextBoxRect, and a size
 * change does both. The inner field's TokenTextChanged is re-raised as this control's own event.
 */
namespace Obvoto.BaseClasses.UI
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	[DefaultProperty("TokenText")]
	[DefaultEvent("TokenTextChanged")]
	public class AdvancedTokenField : UserControl
	{
		/// <summary>
		/// The wrapped field, created in InitializeComponent, which the constructor calls before
		/// any property can be set through it.
		/// </summary>
		private TokenField tokenField;

		private IContainer m_ComponentContainer;
		
		/// <summary>
		/// Inset in pixels on both the left and right of the inner field; the default 5 matches the
		/// field's initial Location.
		/// </summary>
		private uint textOffsetX = 5;
		public event EventHandler TokenTextChanged;
		
		/// <summary>
		/// Top inset of the inner field, and also its bottom inset when single-line (see
		/// UpdateTextBoxRect).
		/// </summary>
		private uint textOffsetY = 5;
		
		/// <summary>
		/// Chooses whether UpdateBackgroundImage lays the three images out top to bottom or left to
		/// right.
		/// </summary>
		private Orientation orientation = Orientation.Vertical;

		private Image imageTopLeft;

		private Image imageMiddle;

		private Image imageBottomRight;

		/// <summary>
		/// The bitmap this control built last, kept so UpdateBackgroundImage can tell it apart from
		/// an image assigned from outside, dispose it once replaced, and so Dispose can release it.
		/// </summary>
		private Bitmap generatedBackground;

		public override Font Font {
			get {
				return base.Font;
			}
			set {
				// The inner field is set first so it carries the same font as the container.
				this.tokenField.Font = value;
				base.Font = value;
			}
		}

		public override Color ForeColor {
			get {
				return base.ForeColor;
			}
			set {
				this.tokenField.ForeColor = value;
				base.ForeColor = value;
			}
		}

		/// <summary>
		/// Hides Control.Enabled: only the inner field is switched, the container keeps its own
		/// state, and the getter reports the field alone.
		/// </summary>
		public new bool Enabled {
			get {
				return this.tokenField.Enabled;
			}
			set {
				this.tokenField.Enabled = value;
			}
		}

		/// <summary>
		/// Hidden from the designer and the property grid because UpdateBackgroundImage replaces it
		/// with a generated bitmap.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public new Image BackgroundImage {
			get {
				return base.BackgroundImage;
			}
			set {
				base.BackgroundImage = value;
			}
		}
		
		[Category("Behavior"), DefaultValue(true), Description("Controls whether the text of the edit control can span more than one line.")]
		public bool Multiline {
			get {
				return this.tokenField.Multiline;
			}
			set {
				this.tokenField.Multiline = value;
				// Single-line and multiline fields use different bottom insets, so the bounds are
				// recomputed.
				this.UpdateTextBoxRect();
			}
		}
		
		[Description("Orientation (Vertical/Horizontal) of TextBox"), Category("Behavior"), DefaultValue(Orientation.Vertical)]
		public Orientation Orientation {
			get {
				return this.orientation;
			}
			set {
				// An unchanged value returns early so the bitmap is not rebuilt needlessly.
				if (this.orientation == value) {
					return;
				}
				
				this.orientation = value;
				
				this.UpdateBackgroundImage();
			}
		}
		
		[Category("Token"), DefaultValue(null), Description("Text")]
		public string TokenText {
			get {
				return tokenField.TokenText;
			}
			set {
				tokenField.TokenText = value;
			}
		}
		
		[Description("Backcolor"), Category("Token")]
		public Color TokenBackColor {
			get {
				return tokenField.BackColor;
			}
			set {
				tokenField.BackColor = value;
			}
		}
		
		[Category("Token"), Description("Forecolor")]
		public Color TokenForeColor {
			get {
				return tokenField.TokenForeColor;
			}
			set {
				tokenField.TokenForeColor = value;
			}
		}
		
		[Category("Token"), DefaultValue(null), Description("Forecolor (selected)")]
		public Color TokenSelectedForeColor {
			get {
				return tokenField.TokenSelectedForeColor;
			}
			set {
				tokenField.TokenSelectedForeColor = value;
			}
		}
		
		[Description("Left image for token (default)"), Category("Token Images"), DefaultValue(null)]
		public Image ImageDefaultLeft {
			get {
				return tokenField.ImageDefaultLeft;
			}
			set {
				tokenField.ImageDefaultLeft = value;
			}
		}
		
		[Description("Middle image for token (default)"), DefaultValue(null), Category("Token Images")]
		public Image ImageDefaultMiddle {
			get {
				return tokenField.ImageDefaultMiddle;
			}
			set {
				tokenField.ImageDefaultMiddle = value;
			}
		}
		
		[Category("Token Images"), Description("Right image for token (default)"), DefaultValue(null)]
		public Image ImageDefaultRight {
			get {
				return tokenField.ImageDefaultRight;
			}
			set {
				tokenField.ImageDefaultRight = value;
			}
		}
		
		[Category("Token Images"), DefaultValue(null), Description("Left image for token (selected)")]
		public Image ImageSelectedLeft {
			get {
				return tokenField.ImageSelectedLeft;
			}
			set {
				tokenField.ImageSelectedLeft = value;
			}
		}
		
		[Description("Left image for token (middle)"), Category("Token Images"), DefaultValue(null)]
		public Image ImageSelectedMiddle {
			get {
				return tokenField.ImageSelectedMiddle;
			}
			set {
				tokenField.ImageSelectedMiddle = value;
			}
		}
		
		[Category("Token Images"), Description("Right image for token (selected)"), DefaultValue(null)]
		public Image ImageSelectedRight {
			get {
				return tokenField.ImageSelectedRight;
			}
			set {
				tokenField.ImageSelectedRight = value;
			}
		}
		
		[DefaultValue(null), Description("Top/Left image"), Category("Images")]
		public Image ImageTopLeft {
			get {
				return this.imageTopLeft;
			}
			set {
				// Reference comparison: assigning the same Image instance again skips the rebuild.
				if (this.imageTopLeft == value) {
					return;
				}
				
				this.imageTopLeft = value;
				
				this.UpdateBackgroundImage();
			}
		}
		
		[DefaultValue(null), Description("Middle image"), Category("Images")]
		public Image ImageMiddle {
			get {
				return this.imageMiddle;
			}
			set {
				if (this.imageMiddle == value) {
					return;
				}
				
				this.imageMiddle = value;
				
				this.UpdateBackgroundImage();
			}
		}
		
		[DefaultValue(null), Description("Bottom/Right image"), Category("Images")]
		public Image ImageBottomRight {
			get {
				return this.imageBottomRight;
			}
			set {
				if (this.imageBottomRight == value) {
					return;
				}
				
				this.imageBottomRight = value;
				
				this.UpdateBackgroundImage();
			}
		}
		
		[Category("Images"), DefaultValue(null), Description("TokenField offset")]
		public uint TextOffsetX {
			get {
				return this.textOffsetX;
			}
			set {
				if (this.textOffsetX == value) {
					return;
				}
				this.textOffsetX = value;
				this.UpdateTextBoxRect();
			}
		}
		
		[DefaultValue(null), Description("TokenField offset"), Category("Images")]
		public uint TextOffsetY {
			get {
				return this.textOffsetY;
			}
			set {
				if (this.textOffsetY == value) {
					return;
				}
				this.textOffsetY = value;
				this.UpdateTextBoxRect();
			}
		}
		
		public AdvancedTokenField()
		{
			new Obvoto.BaseClasses.Signature.SignatureCheck();
			
			// Buffered painting with all drawing done in WM_PAINT keeps the generated background
			// from flickering; transparent back colors are also allowed.
			this.DoubleBuffered = true;
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		
			this.InitializeComponent();
			
			// None draws the bitmap at the top-left at its own size, which fits because
			// UpdateBackgroundImage sizes it to the control.
			this.BackgroundImageLayout = ImageLayout.None;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Bounds are set first, then the background is rebuilt at the new Width and Height.
			this.UpdateTextBoxRect();
			this.UpdateBackgroundImage();
		}
		
		private void tokenField_TokenTextChanged(object sender, EventArgs e)
		{
			// Skipped when nobody subscribes; the sender becomes this control rather than the
			// inner field.
			if (this.TokenTextChanged != null) {
				this.TokenTextChanged(this, new System.EventArgs());
			}
		}
		
		private void UpdateTextBoxRect()
		{
			Rectangle rectangle = this.ClientRectangle;
			// A negative inflate shrinks both sides: with the default offset, X=0 and width 200
			// become X=5 and width 190.
			rectangle.Inflate(-(int)textOffsetX, 0);
			rectangle.Y += (int)textOffsetY;
			// Multiline leaves only one pixel below the field: for a 30-pixel height and Y offset
			// 5 the height is 24, against 20 when single-line, which matches InitializeComponent's
			// (5,5,190,20).
			if (Multiline) {
				rectangle.Height -= (int)textOffsetY + 1;
			} else {
				rectangle.Height -= 2 * (int)textOffsetY;
			}
			tokenField.Bounds = rectangle;
		}
		
		private void UpdateBackgroundImage()
		{
			// Skips the redraw only when an assigned, not generated, image already matches the
			// control size.
			if (this.BackgroundImage != null && this.BackgroundImage != this.generatedBackground && this.Size == this.BackgroundImage.Size) {
				return;
			}

			// A new bitmap is made on every redraw, and the previously generated bitmap is
			// disposed once replaced.
			Bitmap bitmap = new Bitmap(this.Width, this.Height);
			Graphics g = Graphics.FromImage(bitmap);

			// Without a middle image nothing is drawn and the current background stays; the unused
			// bitmap is disposed at the end.
			if (this.imageMiddle != null) {
				// Both end images must be present; otherwise the middle image alone covers the
				// full length.
				if (this.imageTopLeft != null && this.imageBottomRight != null) {
					if (this.orientation == Orientation.Vertical) {
						// Each call's result is the start of the next piece, so the ends keep
						// their own heights and the middle fills the rest: a 30-pixel control with
						// 4-pixel ends draws the middle from y=4 over 22 pixels and the bottom
						// image at y=26.
						int y = 0;
						y = GraphicsHelper.DrawImageVertical(g, this.imageTopLeft, 0, y, this.imageTopLeft.Height, 0, false, false, 1f);
						y = GraphicsHelper.DrawImageVertical(g, this.imageMiddle, 0, y, this.Height - this.imageTopLeft.Height - this.imageBottomRight.Height, 0, true, false, 1f);
						y = GraphicsHelper.DrawImageVertical(g, this.imageBottomRight, 0, y, this.imageBottomRight.Height, 0, false, false, 1f);
					} else {
						// Same layout along the width, using the end images' widths.
						int x = 0;
						x = GraphicsHelper.DrawImageHorizontal(g, this.imageTopLeft, x, 0, this.imageTopLeft.Width, 0, false, false, 1f);
						x = GraphicsHelper.DrawImageHorizontal(g, this.imageMiddle, x, 0, this.Width - this.imageTopLeft.Width - this.imageBottomRight.Width, 0, true, false, 1f);
						x = GraphicsHelper.DrawImageHorizontal(g, this.imageBottomRight, x, 0, this.imageBottomRight.Width, 0, false, false, 1f);
					}
				} else if (this.orientation == Orientation.Vertical) {
					GraphicsHelper.DrawImageVertical(g, this.imageMiddle, 0, 0, this.Height, 0, true, false, 1f);
				} else {
					GraphicsHelper.DrawImageHorizontal(g, this.imageMiddle, 0, 0, this.Width, 0, true, false, 1f);
				}

				// The new bitmap is installed before the old one is disposed, so BackgroundImage
				// never refers to a disposed image.
				Bitmap previous = this.generatedBackground;
				this.generatedBackground = bitmap;
				this.BackgroundImage = bitmap;
				if (previous != null) {
					previous.Dispose();
				}
			}

			g.Dispose();
			// A bitmap that did not become the background is released here.
			if (this.generatedBackground != bitmap) {
				bitmap.Dispose();
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.m_ComponentContainer != null) this.m_ComponentContainer.Dispose();
			// Only the generated bitmap is disposed; an image assigned from outside is left to
			// whoever supplied it.
			if (disposing && this.generatedBackground != null) this.generatedBackground.Dispose();
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Builds the inner field with initial bounds (5,5,190,20), wires its TokenTextChanged to
		/// the relay handler and sizes the control to 200x30; ResumeLayout(false) skips an
		/// immediate layout pass.
		/// </summary>
		private void InitializeComponent()
		{
			this.tokenField = new TokenField();
			this.SuspendLayout();
			this.tokenField.AcceptsTab = true;
			this.tokenField.BorderStyle = BorderStyle.None;
			this.tokenField.DetectUrls = false;
			this.tokenField.Location = new Point(5, 5);
			this.tokenField.Margin = new Padding(0);
			this.tokenField.Name = fi.bra(9194);
			this.tokenField.ScrollBars = RichTextBoxScrollBars.None;
			this.tokenField.ShortcutsEnabled = false;
			this.tokenField.Size = new Size(190, 20);
			this.tokenField.TabIndex = 0;
			this.tokenField.Text = "";
			this.tokenField.TokenForeColor = Color.Black;
			this.tokenField.TokenSelectedForeColor = Color.Black;
			this.tokenField.TokenText = "";
			this.tokenField.TokenTextChanged += new System.EventHandler(this.tokenField_TokenTextChanged);
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Control;
			this.Controls.Add(this.tokenField);
			this.Name = fi.bra(9191);
			this.Size = new Size(200, 30);
			this.ResumeLayout(false);
		}
	}
}
