/*
 * Implements a PictureBox-derived button that paints itself from per-state images (regular,
 * highlight, pushed, disabled, checked), each optionally framed by left and right cap images, with
 * an optional icon and text composed on top. Property setters and mouse overrides change state
 * flags and call UpdateImage, which picks the state image and text color, builds a composed bitmap
 * when text or an icon is present, and then either invalidates or starts the blend timer. OnPaint
 * draws overlapping siblings behind the button, crossfades imagePrev into imageCurrent by opacity,
 * and overlays the checkbox, radio glyph and rotating loading icon. Both timers are released when
 * the handle is destroyed and rebuilt when a new handle is created.
 */
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System;
using Obvoto.BaseClasses.Signature;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	/// Button based on ImagePicture
	/// </summary>
	[DefaultProperty("ImageRegular"),DefaultEvent("MouseClick")]
	public class ImageButton : PictureBox
	{
		#region private members
		/// <summary>
		/// Drives the crossfade, with each tick adding opacityStep to opacity. It is null between
		/// OnHandleDestroyed and the next OnHandleCreated, so every use checks for null.
		/// </summary>
		private Timer timerBlend;
		/// <summary>
		/// Advances angle for the loading icon; it runs only while LoadingIconEnabled is true and a
		/// handle exists.
		/// </summary>
		private Timer timerSpinner;
		/// <summary>
		/// Image painted for the current state: either a caller-supplied state image or a bitmap
		/// that UpdateImage composed.
		/// </summary>
		private Image imageCurrent;
		/// <summary>
		/// Image being faded out. A non-null value means a crossfade is pending or running, and
		/// OnHandleCreated uses that to decide whether to restart the blend timer.
		/// </summary>
		private Image imagePrev;
		/// <summary>
		/// State image chosen at the last recomposition; UpdateImage compares against it to skip
		/// rebuilding when neither the image nor the text color changed.
		/// </summary>
		private Image imageCalculated;
		private Image imageRegularLeft;
		private Image imageRegular;
		private Image imageRegularRight;
		private Image imageHighlightLeft;
		private Image imageHighlight;
		private Image imageHighlightRight;
		private Image imagePushedLeft;
		private Image imagePushed;
		private Image imagePushedRight;
		private Image imageDisabledLeft;
		private Image imageDisabled;
		private Image imageDisabledRight;
		private Image imageCheckedLeft;
		private Image imageChecked;
		private Image imageCheckedRight;
		private Image imageLoadingIcon;
		private Image iconRegular;
		private Image iconHighlight;
		private Image iconPushed;
		private Image iconDisabled;
		private Image iconChecked;
		private bool loadingIconEnabled = false;
		/// <summary>
		/// Rotation of the loading icon in degrees, wrapped back below 360 by timerSpinner_Tick.
		/// </summary>
		private float angle;
		/// <summary>
		/// Weight of imageCurrent during a blend, with imagePrev painted at one minus this value;
		/// leaving the 0..1 range ends the blend.
		/// </summary>
		private float opacity = 1.0f;
		/// <summary>
		/// Recomputed in UpdateImage as 1 divided by the relevant step count whenever a blend
		/// starts.
		/// </summary>
		private float opacityStep = 0.1f;
		/// <summary>
		/// Text color used for the last composition, compared alongside imageCalculated to detect a
		/// needed rebuild.
		/// </summary>
		private Color colorCurrent = Color.White;
		/// <summary>
		/// Single checked flag shared by the checked images, the checkbox glyph and the radio
		/// glyph.
		/// </summary>
		private bool buttonsChecked = false;
		private bool highlight = false;
		private bool pushed = false;
		private bool showCheckBox = false;
		private bool showRadioButton = false;
		private bool isRadioButton = false;
		private string text = "";
		private Font font = SystemFonts.DefaultFont;
		private bool shadow = true;
		private int shadowDistance = 1;
		private TextRenderingHint textRenderingHint = TextRenderingHint.AntiAlias;
        private Padding textMarginChecked = Padding.Empty;
        private Padding textMargin = Padding.Empty;
		private Color textColorRegular = Color.White;
		private Color textColorHighlight = Color.White;
		private Color textColorPushed = Color.White;
		private Color textColorDisabled = Color.White;
		private Color textColorChecked = Color.White;
		private Padding iconMargin = Padding.Empty;
		private Padding iconMarginChecked = Padding.Empty;
		private bool stateBlend = true;
		/// <summary>
		/// Total blend duration in milliseconds; the tick interval is this divided by the step
		/// count in integer arithmetic.
		/// </summary>
		private int stateBlendSpeed = 50;
		private int stateBlendSteps = 10;
		/// <summary>
		/// Duration and step count used only for crossfades between the regular and highlight
		/// images.
		/// </summary>
		private int stateBlendHighlightSpeed = 400;
		private int stateBlendHighlightSteps = 50;
		/// <summary>
		/// Used by timerSpinner_Tick as rotations per second.
		/// </summary>
		private float loadingIconRotationSpeedSeconds = 0.3f;
		private Point checkboxPos = new Point(0,0);
		private Point radiobuttonPos = new Point(0,0);
		private bool ignoreClicks = false;
		/// <summary>
		/// Compared by identity only; it is stored in the Tag of bitmaps built by UpdateImage so
		/// DisposeComposedImage can tell them from caller-supplied images.
		/// </summary>
		private static readonly object composedImageTag = new object();
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public ImageButton() : base()
		{
			new SignatureCheck();
			// UserPaint with double buffering lets OnPaint layer siblings, images and glyphs in an
			// off-screen buffer before showing them.
			SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);
			// Sets the base property directly because this class hides SizeMode with a version
			// that ignores assignments.
			base.SizeMode = PictureBoxSizeMode.AutoSize;
			this.timerBlend = new Timer();
			this.timerBlend.Enabled = false;
			this.timerBlend.Tick += this.timerBlend_Tick;
			// Integer division gives 50/10 = 5 ms with the defaults. Timer.Interval rejects values
			// below 1, so the speed must be at least the step count.
			this.timerBlend.Interval = this.stateBlendSpeed/this.stateBlendSteps;
			this.timerSpinner = new Timer();
			this.timerSpinner.Enabled = false;
			this.timerSpinner.Tick += this.timerSpinner_Tick;
			// Fixed at 50 ms, which is 20 ticks per second; timerSpinner_Tick relies on this value
			// to turn rotations per second into degrees per tick.
			this.timerSpinner.Interval = 50;
		}

		/// <summary>
		/// Set ImageRegularLeft
		/// </summary>
		[Category("Images"),Description("For regular button state"),DefaultValue(null)]
		public Image ImageRegularLeft
		{
			get { return this.imageRegularLeft; }
			// Stored only; it takes effect the next time UpdateImage recomposes the regular state.
			set { this.imageRegularLeft = value; }
		}

		/// <summary>
		/// Set ImageRegularMiddle
		/// </summary>
		[Category("Images"),Description("For regular button state"),DefaultValue(null)]
		public Image ImageRegular
		{
			get { return this.imageRegular; }
			set
			{
				this.imageRegular = value;
				if (this.imageRegular != null)
				{
					// Resizes to the middle image; three-slice composition may later change the
					// width through GetControlWidth.
					this.Size = this.imageRegular.Size;
				}
				// No blend and no force, so a rebuild happens only if the chosen state image or
				// text color differs from the last composition.
				UpdateImage(false,false);
			}
		}

		/// <summary>
		/// Set ImageRegularRight
		/// </summary>
		[Category("Images"),Description("For regular button state"),DefaultValue(null)]
		public Image ImageRegularRight
		{
			get { return this.imageRegularRight; }
			set { this.imageRegularRight = value; }
		}

		/// <summary>
		/// Set ImageHightlightLeft
		/// </summary>
		[Category("Images"),Description("For hover button state"),DefaultValue(null)]
		public Image ImageHighlightLeft
		{
			get { return this.imageHighlightLeft; }
			set { this.imageHighlightLeft = value; }
		}

		/// <summary>
		/// Set ImageHighlightMiddle
		/// </summary>
		[Category("Images"),Description("For hover button state"),DefaultValue(null)]
		public Image ImageHighlight
		{
			get { return this.imageHighlight; }
			// Stored only; it is picked up when the mouse next enters and UpdateImage selects the
			// highlight state.
			set { this.imageHighlight = value; }
		}

		/// <summary>
		/// Set ImageHighlightRight
		/// </summary>
		[Category("Images"),Description("For hover button state"),DefaultValue(null)]
		public Image ImageHighlightRight
		{
			get { return this.imageHighlightRight; }
			set { this.imageHighlightRight = value; }
		}

		/// <summary>
		/// Set ImagePushedLeft
		/// </summary>
		[Category("Images"),Description("For mouse down button state"),DefaultValue(null)]
		public Image ImagePushedLeft
		{
			get { return this.imagePushedLeft; }
			set { this.imagePushedLeft = value; }
		}

		/// <summary>
		/// Set ImagePushedMiddle
		/// </summary>
		[Category("Images"),Description("For mouse down button state"),DefaultValue(null)]
		public Image ImagePushed
		{
			get { return this.imagePushed; }
			set { this.imagePushed = value; }
		}

		/// <summary>
		/// Set ImagePushedRight
		/// </summary>
		[Category("Images"), Description("For mouse down button state"), DefaultValue(null)]
		public Image ImagePushedRight
		{
			get { return this.imagePushedRight; }
			set { this.imagePushedRight = value; }
		}

		/// <summary>
		/// Set ImageDisabledLeft
		/// </summary>
		[Category("Images"),Description("For disabled button state"),DefaultValue(null)]
		public Image ImageDisabledLeft
		{
			get { return this.imageDisabledLeft; }
			set { this.imageDisabledLeft = value; }
		}

		/// <summary>
		/// Set ImageDisabledMiddle
		/// </summary>
		[Category("Images"),Description("For disabled button state"),DefaultValue(null)]
		public Image ImageDisabled
		{
			get { return this.imageDisabled; }
			set
			{
				this.imageDisabled = value;
				// Refreshes at once so a control that is already disabled shows the new image.
				UpdateImage(false,false);
			}
		}

		/// <summary>
		/// Set ImageDisabledRight
		/// </summary>
		[Category("Images"),Description("For disabled button state"),DefaultValue(null)]
		public Image ImageDisabledRight
		{
			get { return this.imageDisabledRight; }
			set { this.imageDisabledRight = value; }
		}

		/// <summary>
		/// Set ImageCheckedLeft
		/// </summary>
		[Category("Images"), Description("For checked button state"), DefaultValue(null)]
		public Image ImageCheckedLeft
		{
			get { return this.imageCheckedLeft;}
			set
			{
				this.imageCheckedLeft = value;
				// Without force this rebuilds only when the chosen state image or color also
				// changed, so a new cap alone may not show until the next state change.
				UpdateImage(false,false);
			}
		}

		/// <summary>
		/// Set ImageCheckedMiddle
		/// </summary>
		[Category("Images"),Description("For checked button state"),DefaultValue(null)]
		public Image ImageChecked
		{
			get { return this.imageChecked;}
			set
			{
				this.imageChecked = value;
				UpdateImage(false,false);
			}
		}

		/// <summary>
		/// Set ImageCheckedRight
		/// </summary>
		[Category("Images"),Description("For checked button state"),DefaultValue(null)]
		public Image ImageCheckedRight
		{
			get { return this.imageCheckedRight;}
			set
			{
				this.imageCheckedRight = value;
				UpdateImage(false,false);
			}
		}

		/// <summary>
		/// Set ImageLoadingIcon
		/// </summary>
		[Category("Images"),Description("For loading icon"),DefaultValue(null)]
		public Image ImageLoadingIcon
		{
			get { return this.imageLoadingIcon; }
			// Drawn centred and rotated by OnPaint while LoadingIconEnabled is set.
			set { this.imageLoadingIcon = value; }
		}

		[Category("Text"),Description("Text"),DefaultValue("")]
		public string ButtonText
		{
			get { return this.text; }
			set
			{
				if (this.text != value)
				{
					this.text = value;
					// Force is needed because the text is not part of the change test in
					// UpdateImage; with the same state image and color, the new text would
					// otherwise not be composed.
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Font")]
		public Font ButtonFont
		{
			get { return this.font; }
			set
			{
				// Font does not overload !=, so this compares references, and an equal but
				// distinct Font instance still triggers a rebuild.
				if (value != this.font)
				{
					this.font = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Shadow"),DefaultValue(true)]
		public bool EnableShadow
		{
			get { return this.shadow; }
			set
			{
				if (value != this.shadow)
				{
					this.shadow = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Shadow distance"),DefaultValue(1)]
		public int ShadowDistance
		{
			get { return this.shadowDistance; }
			set
			{
				if (value != this.shadowDistance)
				{
					// Pixel offset applied to both the x and y position of the shadow layer.
					this.shadowDistance = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Text rendering hint"),DefaultValue(typeof(TextRenderingHint),"AntiAlias")]
		public TextRenderingHint TextRenderingHint
		{
			get { return this.textRenderingHint; }
			set
			{
				if (this.textRenderingHint != value)
				{
					this.textRenderingHint = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Margin"),DefaultValue(typeof(Padding),"0, 0, 0, 0")]
		public Padding TextMargin
		{
			get { return this.textMargin; }
			set
			{
				if (value != this.textMargin)
				{
					this.textMargin = value;
					UpdateImage(false,true);
				}
			}
		}

        /// <summary>
        /// Used in place of TextMargin while Checked is true.
        /// </summary>
        [Category("Text"),Description("Margin for checked state"),DefaultValue(typeof(Padding),"0, 0, 0, 0")]
        public Padding TextMarginChecked
        {
            get { return this.textMarginChecked; }
            set
            {
                if (value != this.textMarginChecked)
                {
                    this.textMarginChecked = value;
                    UpdateImage(false, true);
                }
            }
        }

		[Category("Text"),Description("Color (regular)"),DefaultValue(typeof(Color),"255,255,255")]
		public Color TextColorRegular
		{
			get { return this.textColorRegular; }
			set
			{
				if (value != this.textColorRegular)
				{
					this.textColorRegular = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Color (highlight)"),DefaultValue(typeof(Color),"255,255,255")]
		public Color TextColorHighlight
		{
			get { return this.textColorHighlight; }
			set
			{
				if(value != this.textColorHighlight)
				{
					this.textColorHighlight = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Color (pushed)"),DefaultValue(typeof(Color),"255,255,255")]
		public Color TextColorPushed
		{
			get { return this.textColorPushed; }
			set
			{
				if (value != this.textColorPushed)
				{
					this.textColorPushed = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Color (disabled)"),DefaultValue(typeof(Color),"255,255,255")]
		public Color TextColorDisabled
		{
			get { return this.textColorDisabled; }
			set
			{
				if (value != this.textColorDisabled)
				{
					this.textColorDisabled = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Text"),Description("Color (checked)"),DefaultValue(typeof(Color),"255,255,255")]
		public Color TextColorChecked
		{
			get { return this.textColorChecked; }
			set
			{
				if (value != this.textColorChecked)
				{
					this.textColorChecked = value;
					UpdateImage(false,true);
				}
			}
		}

		[Category("Icon"),Description("Margin of icon"),DefaultValue(typeof(Padding),"0, 0, 0, 0")]
		public Padding IconMargin
		{
			get { return this.iconMargin; }
			set
			{
				// No change test, so every assignment forces a rebuild. Only the Top side of this
				// margin is applied when the icon is drawn.
				this.iconMargin = value;
				UpdateImage(false,true);
			}
		}

		
		[Category("Icon"),Description("Margin of icon for checked state"),DefaultValue(typeof(Padding),"0, 0, 0, 0")]
		public Padding IconMarginChecked
		{
			get { return this.iconMarginChecked; }
			set
			{
				// Replaces IconMargin while Checked is true.
				this.iconMarginChecked = value;
				UpdateImage(false,true);
			}
		}

		[Category("Icon"),Description("For regular button state"),DefaultValue(null)]
		public Image IconRegular
		{
			get { return this.iconRegular; }
			set
			{
				// Forces recomposition even when the same image is assigned again.
				this.iconRegular = value;
				UpdateImage(false,true);
			}
		}

		[Category("Icon"),Description("For highlighted button state"),DefaultValue(null)]
		public Image IconHighlight
		{
			get { return this.iconHighlight; }
			set
			{
				this.iconHighlight = value;
				UpdateImage(false,true);
			}
		}

		[Category("Icon"),Description("For pushed button state"),DefaultValue(null)]
		public Image IconPushed
		{
			get { return this.iconPushed; }
			set
			{
				this.iconPushed = value;
				UpdateImage(false,true);
			}
		}

		[Category("Icon"),Description("For disabled button state"),DefaultValue(null)]
		public Image IconDisabled
		{
			get { return this.iconDisabled; }
			set
			{
				this.iconDisabled = value;
				UpdateImage(false,true);
			}
		}

		[Category("Icon"),Description("For checked button state"),DefaultValue(null)]
		public Image IconChecked
		{
			get { return this.iconChecked; }
			set
			{
				this.iconChecked = value;
				UpdateImage(false,true);
			}
		}

		/// <summary>
		/// Set or unset blending of button states
		/// </summary>
		[Category("Blend"),Description("Enable blending button states"),DefaultValue(true)]
		public bool EnableBlend
		{
			get { return this.stateBlend;}
			// Read when UpdateImage decides whether to blend; when false, state changes swap
			// images at once.
			set { this.stateBlend = value;}
		}

		/// <summary>
		/// Set or unset regular blending speed
		/// </summary>
		[Category("Blend"),Description("Speed of regular blending"),DefaultValue(50)]
		public int BlendSpeedMs
		{
			get
			{
				return this.stateBlendSpeed;
			}
			set
			{
				// The timer interval and step size are recomputed from these values at each blend
				// start, so changes apply from the next state change.
				this.stateBlendSpeed = value;
			}
		}

		/// <summary>
		/// Set or unset regular blend steps number
		/// </summary>
		[Category("Blend"),Description("Number of steps for regular blending"),DefaultValue(10)]
		public int BlendNumSteps
		{
			get
			{
				return this.stateBlendSteps;
			}
			set
			{
				this.stateBlendSteps = value;
			}
		}

		[Category("Blend"),Description("Speed of highlight blending"),DefaultValue(400)]
		public int BlendHighlightSpeedMs
		{
			get
			{
				return this.stateBlendHighlightSpeed;
			}
			set
			{
				// With the defaults, 400/50 gives 8 ms ticks and an opacity step of 0.02.
				this.stateBlendHighlightSpeed = value;
			}
		}

		[Category("Blend"),Description("Number of steps for highlight blending"),DefaultValue(50)]
		public int BlendHighlightNumSteps
		{
			get
			{
				return this.stateBlendHighlightSteps;
			}
			set
			{
				this.stateBlendHighlightSteps = value;
			}
		}

		[Category("Loading Icon"),Description("Enable/Disable loading icon"),DefaultValue(false)]
		public bool LoadingIconEnabled
		{
			get { return this.loadingIconEnabled; }
			set
			{
				if (this.loadingIconEnabled == value)
				{
					// Returning on an unchanged value keeps the current angle instead of resetting
					// it.
					return;
				}
				this.loadingIconEnabled = value;
				this.angle = 0;
				// The timer is null when no handle exists; OnHandleCreated then starts it from
				// loadingIconEnabled.
				if (this.timerSpinner != null)
				{
					this.timerSpinner.Enabled = this.loadingIconEnabled;
				}
				if (!this.loadingIconEnabled)
				{
					// One repaint removes the spinner when it is disabled; while it is enabled,
					// the spinner ticks do the repainting.
					this.Invalidate();
				}
			}
		}

		[Category("Loading Icon"),Description("Loading icon rotation speed"),DefaultValue(0.3f)]
		public float LoadingIconRotationsPerSecond
		{
			get { return this.loadingIconRotationSpeedSeconds; }
			set { this.loadingIconRotationSpeedSeconds = value; }
		}

		/// <summary>
		/// Set checked state like a checkbox
		/// </summary>
		[Category("Checkbox"),Description("Set checked like a checkbox"),DefaultValue(false)]
		public bool Checked
		{
			get { return this.buttonsChecked; }
			set
			{
				this.buttonsChecked = value;
				// Always calls UpdateImage with blending. If the state resolves to the same image
				// and color, nothing is rebuilt.
				UpdateImage(true,false);
			}
		}

		/// <summary>
		/// Show or hide checkbox
		/// </summary>
		[Category("Checkbox"),Description("Show a checkbox"),DefaultValue(false)]
		public bool ShowCheckBox
		{
			get { return this.showCheckBox; }
			set
			{
				this.showCheckBox = value;
				// The checkbox glyph is painted in OnPaint rather than composed, so a repaint is
				// enough.
				this.Invalidate();
			}
		}

		/// <summary>
		/// Posistion of the checkbox
		/// </summary>
		[Category("Checkbox"),Description("Position of the checkbox"),DefaultValue(typeof(Point),"0,0")]
		public Point CheckBoxPos
		{
			get { return this.checkboxPos; }
			set
			{
				// Client coordinates of the glyph's top-left corner passed to CheckBoxRenderer.
				this.checkboxPos = value;
				this.Invalidate();
			}
		}

		[Category("Checkbox"),Description("Show a radio button with the checkbox state"),DefaultValue(false)]
		public bool ShowRadioButton
		{
			get { return this.showRadioButton; }
			set
			{
				this.showRadioButton = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Posistion of the radio button
		/// </summary>
		[Category("Checkbox"),Description("Position of the radio button"),DefaultValue(typeof(Point),"0,0")]
		public Point RadioButtonPos
		{
			get { return this.radiobuttonPos; }
			set
			{
				this.radiobuttonPos = value;
				this.Invalidate();
			}
		}

		[Category("Checkbox"),Description("Used as radio button"),DefaultValue(false)]
		public bool IsRadioButton
		{
			get { return this.isRadioButton; }
			// Read only in OnMouseDown, where a checked radio button ignores left-button presses.
			set { this.isRadioButton = value; }
		}

		/// <summary>
		/// Set enabled
		/// </summary>
		public new bool Enabled
		{
			get { return base.Enabled; }
			set
			{
				// Because this property hides the base member with new, code holding the control
				// as Control or PictureBox sets base.Enabled directly and UpdateImage is not
				// called.
				base.Enabled = value;
				UpdateImage(true,false);
			}
		}

		/// <summary>
		/// Disabled
		/// </summary>
		[DefaultValue(null),Browsable(false)]
		public new Image Image
		{
			// Always returns null and discards assignments, so the PictureBox image cannot be set
			// through this type; painting comes from imageCurrent.
			get { return null; }
			set { }
		}

		/// <summary>
		/// Disabled
		/// </summary>
		[DefaultValue(null),Browsable(false)]
		public new Image ErrorImage
		{
			get { return null; }
			set { }
		}

		/// <summary>
		/// Disabled
		/// </summary>
		[DefaultValue(null),Browsable(false)]
		public new Image InitialImage
		{
			get { return null;}
			set { }
		}

		/// <summary>
		/// Disabled
		/// </summary>
		[DefaultValue(PictureBoxSizeMode.AutoSize),Browsable(false)]
		public new PictureBoxSizeMode SizeMode
		{
			get { return PictureBoxSizeMode.AutoSize; }
			set
			{
				// The assigned value is ignored; the control only resizes to the regular image.
				if (this.imageRegular != null)
				{
					this.Size = this.imageRegular.Size;
				}
			}
		}

		[Category("Behavior"), Description("Ignore mouse-clicks"), DefaultValue(false)]
		public bool IgnoreClicks
		{
			get { return this.ignoreClicks; }
			// When true, mouse down and up leave the pushed state alone but still pass the events
			// to the base class.
			set { this.ignoreClicks = value; }
		}

		#region interface
		#region overrides
		/// <summary>
		/// Recreates the timers when the handle is created again.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The constructor already creates both timers, so these branches run only after
			// OnHandleDestroyed has nulled them.
			if (this.timerBlend == null)
			{
				this.timerBlend = new Timer();
				this.timerBlend.Tick += this.timerBlend_Tick;
				this.timerBlend.Interval = this.stateBlendSpeed/this.stateBlendSteps;
				// Resumes the crossfade only if a fade-out image is still waiting.
				this.timerBlend.Enabled = this.imagePrev != null;
			}
			if (this.timerSpinner == null)
			{
				this.timerSpinner = new Timer();
				this.timerSpinner.Tick += this.timerSpinner_Tick;
				this.timerSpinner.Interval = 50;
				// Restarts spinning if the loading icon was enabled while no handle existed.
				this.timerSpinner.Enabled = this.loadingIconEnabled;
			}
		}

		/// <summary>
		/// Stops and releases the timers when the handle is destroyed.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			// The Tick handler is unhooked and each timer stopped and disposed, so no tick reaches
			// a control without a handle; nulling the fields lets OnHandleCreated rebuild them.
			if (this.timerBlend != null)
			{
				this.timerBlend.Tick -= this.timerBlend_Tick;
				this.timerBlend.Enabled = false;
				this.timerBlend.Dispose();
				this.timerBlend = null;
			}
			if (this.timerSpinner != null)
			{
				this.timerSpinner.Tick -= this.timerSpinner_Tick;
				this.timerSpinner.Enabled = false;
				this.timerSpinner.Dispose();
				this.timerSpinner = null;
			}
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// OnPaint
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
			e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			// Mimics transparency by drawing each overlapping sibling that lies behind this
			// control, so transparent parts of the button images show that sibling.
			if (this.Parent != null && e.Graphics != null)
			{
				foreach (Control control in this.Parent.Controls)
				{
					if (control != this)
					{
						Rectangle controlRect = control.Bounds;
						if (controlRect.IntersectsWith(this.Bounds))
						{
							try
							{
								// In a Controls collection a lower child index is nearer the
								// front, so a higher index marks a sibling behind this one. Zero
								// sizes are excluded because Bitmap rejects them.
								if ((this.Parent.Controls.GetChildIndex(this) < this.Parent.Controls.GetChildIndex(control))
									&& control.Visible
									&& control.Width > 0 && control.Height > 0)
								{
									// The whole sibling is rendered, and only the overlapping part
									// is copied afterwards.
									Bitmap buffer = new Bitmap(control.Width,control.Height);
									control.DrawToBitmap(buffer,new Rectangle(Point.Empty,control.Size));

									// Example: this control at (10,10) sized 100x30 and a sibling
									// at (50,0) sized 100x50 overlap at (50,10) with size 60x30.
									// The source is then (0,10) inside the sibling and the
									// destination is (40,0) inside this control.
									Rectangle unionRect = this.Bounds;
									unionRect.Intersect(control.Bounds);
									Rectangle sourceRect = new Rectangle(new Point(unionRect.X - control.Left,unionRect.Y - control.Top),unionRect.Size);
									Rectangle destinationRect = new Rectangle(new Point((unionRect.X - this.Left),(unionRect.Y - this.Top)),unionRect.Size);

									e.Graphics.DrawImage(buffer,destinationRect,sourceRect,GraphicsUnit.Pixel);
									buffer.Dispose();
								}
							}
							catch (Exception)
							{
								// ... not perfect but ok...
							}
						}
					}
				}
			}

			// Matrix33 scales alpha. With opacity 0.3, imagePrev is drawn at 70 percent and
			// imageCurrent at 30 percent, both stretched to the control size.
			if (this.imagePrev != null && this.imageCurrent != null)
			{
				ColorMatrix colorMatrix = new ColorMatrix();
				ImageAttributes imageAttributes = new ImageAttributes();

				colorMatrix.Matrix33 = 1.0f - this.opacity;
				imageAttributes.SetColorMatrix(colorMatrix);
				Rectangle rect1 = new Rectangle(0,0,this.Width,this.Height);
				e.Graphics.DrawImage(
					this.imagePrev,rect1,
					0,0,this.imagePrev.Width,this.imagePrev.Height,
					GraphicsUnit.Pixel,imageAttributes);

				colorMatrix.Matrix33 = this.opacity;
				imageAttributes.SetColorMatrix(colorMatrix);
				Rectangle rect2 = new Rectangle(0,0,this.Width,this.Height);
				e.Graphics.DrawImage(
					this.imageCurrent,rect2,
					0,0,this.imageCurrent.Width,this.imageCurrent.Height,
					GraphicsUnit.Pixel,imageAttributes);
				imageAttributes.Dispose();
			}
			else if (this.imageCurrent != null)
			{
				Rectangle rect = new Rectangle(0,0,this.Width,this.Height);
				e.Graphics.DrawImage(this.imageCurrent,rect);
			}
			else
			{
				// Fallback when no state image has been resolved yet: the area is filled with
				// BackColor.
				using (SolidBrush backBrush = new SolidBrush(this.BackColor))
				{
					e.Graphics.FillRectangle(backBrush,new Rectangle(0,0,this.Width,this.Height));
				}
			}

			if (this.showCheckBox)
			{
				// Only the normal checked and unchecked glyph states are used, with no hot or
				// pressed look.
				CheckBoxState checkboxState = CheckBoxState.UncheckedNormal;
				if (this.buttonsChecked)
				{
					checkboxState = CheckBoxState.CheckedNormal;
				}
				CheckBoxRenderer.DrawCheckBox(e.Graphics,this.checkboxPos,checkboxState);
			}

			if (this.showRadioButton)
			{
				RadioButtonState checkboxState = RadioButtonState.UncheckedNormal;
				if (this.buttonsChecked)
				{
					checkboxState = RadioButtonState.CheckedNormal;
				}
				RadioButtonRenderer.DrawRadioButton(e.Graphics,this.radiobuttonPos,checkboxState);
			}

			if (this.loadingIconEnabled && this.imageLoadingIcon != null)
			{
				// Moves the origin to the control centre, rotates, and moves back, so the centred
				// icon spins in place. Example: a 100x30 control with a 16x16 icon draws it at
				// (42,7).
				e.Graphics.TranslateTransform(this.Width/2.0f,this.Height/2.0f);
				e.Graphics.RotateTransform(this.angle);
				e.Graphics.TranslateTransform(-this.Width/2.0f,-this.Height/2.0f);
				Rectangle siconRect = new Rectangle((this.Width - this.imageLoadingIcon.Width)/2
													,(this.Height - this.imageLoadingIcon.Height)/2
													,this.imageLoadingIcon.Width
													,this.imageLoadingIcon.Height);
				e.Graphics.DrawImage(this.imageLoadingIcon,siconRect,0,0,this.imageLoadingIcon.Width,this.imageLoadingIcon.Height,GraphicsUnit.Pixel);
				// Restores the identity transform after the rotated drawing.
				e.Graphics.ResetTransform();
			}
		}

		/// <summary>
		/// OnMouseEnter
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			// The flag is set and the image updated before the base call, so MouseEnter handlers
			// already see the highlight state.
			this.highlight = true;
			UpdateImage(true,false);
			base.OnMouseEnter(e);
		}

		/// <summary>
		/// OnMouseLeave
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			this.highlight = false;
			UpdateImage(true,false);
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// OnMouseDown
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!this.ignoreClicks)
			{
				// Only the left button changes the pushed state; other buttons go straight to the
				// base class.
				if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
				{
					if (this.isRadioButton && this.Checked)
					{
						// Returning here also skips base.OnMouseDown, so a checked radio button
						// raises no MouseDown event.
						return;
					}
					this.pushed = true;
					UpdateImage(true,false);
					// Takes keyboard focus on press.
					this.Focus();
				}
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// OnMouseUp
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (!this.ignoreClicks)
			{
				if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
				{
					this.pushed = false;
					if (this.opacity < 1.0f)
					{
						// If the press blend is still running, pinning opacity to 1 makes
						// UpdateImage start the release blend at 0. Otherwise a partial value of
						// 0.4 would start it at 0.6.
						this.opacity = 1.0f;
					}
					UpdateImage(true,false);
					// Repaints even when UpdateImage found nothing to rebuild.
					this.Invalidate();
				}
			}
			base.OnMouseUp(e);
		}
		#endregion
		#endregion

		#region private
		#region events
		/// <summary>
		/// TimerBlend_Tick gets fired and blends the two images
		/// </summary>
		private void timerBlend_Tick(object sender, EventArgs e)
		{
			// The repaint is queued before the range check, so once imagePrev is cleared the
			// pending paint draws imageCurrent alone. With a step of 0.1 from 0, the blend ends
			// after roughly ten ticks.
			this.opacity = this.opacity+this.opacityStep;
			this.Invalidate();
			if ((this.opacity < 0.0f) || (this.opacity > 1.0f))
			{
				DisposeComposedImage(this.imagePrev);
				this.imagePrev = null;
				this.timerBlend.Enabled = false;
			}
		}

		/// <summary>
		/// TimerSpinner_Tick gets fired and rotates the spinner
		/// </summary>
		private void timerSpinner_Tick(object sender, EventArgs e)
		{
			// Degrees per tick are rotations per second times 360, divided by ticks per second.
			// With the defaults, 0.3 × 360 = 108, and 1000/50 = 20, giving 5.4.
			float degreeStep = 360*this.loadingIconRotationSpeedSeconds/(1000.0f/this.timerSpinner.Interval);
			// Truncation makes 5.4 become 5 degrees. A rate below 20/360 rotations per second
			// truncates to 0, and the icon stops turning.
			this.angle += (int)degreeStep;
			// An angle landing exactly on 180 gets one extra step, so with 5-degree steps it moves
			// from 175 straight to 185.
			if (this.angle == 180)
			{
				this.angle += (int)degreeStep;
			}
			// Only values above 360 wrap: with 5-degree steps, 360 is kept and 365 becomes 5.
			if (this.angle > 360)
			{
				this.angle -= 360;
			}

			this.Invalidate();
		}
		#endregion

		/// <summary>
		/// Update image
		/// </summary>
		private void UpdateImage(bool blend,bool force)
		{
			// Priority is disabled, pushed, checked, highlight, regular, and a state without its
			// image falls through to the next. Checked is the exception: it falls back only to the
			// pushed image and otherwise leaves the result null.
			Image imageMiddle = null;
			if (!this.Enabled && this.imageDisabled != null)
			{
				imageMiddle = this.imageDisabled;
			}
			else if (this.pushed && this.imagePushed != null)
			{
				imageMiddle = this.imagePushed;
			}
			else if (this.buttonsChecked)
			{
				if (this.imageChecked != null)
				{
					imageMiddle = this.imageChecked;
				}
				else if (this.imagePushed != null)
				{
					imageMiddle = this.imagePushed;
				}
			}
			else if (this.highlight && this.imageHighlight != null)
			{
				imageMiddle = this.imageHighlight;
			}
			else if (this.imageRegular != null)
			{
				imageMiddle = this.imageRegular;
			}

			// Text color follows the same order but ignores which images exist, so a disabled
			// button without ImageDisabled still uses TextColorDisabled.
			Color buttonColor = this.textColorRegular;
			if (!this.Enabled)
			{
				buttonColor = this.textColorDisabled;
			}
			else if (this.pushed)
			{
				buttonColor = this.textColorPushed;
			}
			else if (this.buttonsChecked)
			{
				buttonColor = this.textColorChecked;
			}
			else if (this.highlight)
			{
				buttonColor = this.textColorHighlight;
			}

            // This local shadows the field of the same name and switches to the checked margin
            // while Checked is true.
            Padding textMargin = TextMargin;
            if (buttonsChecked)
            {
                textMargin = textMarginChecked;
            }

			// With no state image resolved, nothing changes and the current image stays on screen.
			if (imageMiddle != null)
			{
				// Rebuilds only when the state image or text color changed, or when forced, so
				// repeated mouse events in the same state do no work.
				if ((imageMiddle != this.imageCalculated) || (buttonColor != this.colorCurrent) || force)
				{
					// The icon uses the same priority as the state image, chosen independently of
					// which state image was found.
					Image iconImage = null;
					if (!this.Enabled && this.iconDisabled != null)
					{
						iconImage = this.iconDisabled;
					}
					else if (this.pushed && this.iconPushed != null)
					{
						iconImage = this.iconPushed;
					}
					else if (this.buttonsChecked)
					{
						if (this.iconChecked != null)
						{
							iconImage = this.iconChecked;
						}
						else if (this.iconPushed != null)
						{
							iconImage = this.iconPushed;
						}
					}
					else if (this.highlight && this.iconHighlight != null)
					{
						iconImage = this.iconHighlight;
					}
					else if (this.iconRegular != null)
					{
						iconImage = this.iconRegular;
					}

					Padding iconMargin = this.iconMargin;
					if (this.buttonsChecked)
					{
						iconMargin = this.iconMarginChecked;
					}

					// The image on screen becomes the one to fade out. Any composed image still
					// fading from an earlier blend is disposed first.
					DisposeComposedImage(this.imagePrev);
					this.imagePrev = this.imageCurrent;
					this.imageCalculated = imageMiddle;
					this.colorCurrent = buttonColor;

					// Composition happens only with text or an icon; otherwise the bare state
					// image is shown as is, without its caps.
					if ((!string.IsNullOrEmpty(this.text)) || (iconImage != null))
					{
						this.imageCurrent = null;
						Image imageLeft;
						Image imageRight;
						GetLeftAndRightImage(imageMiddle, out imageLeft, out imageRight);
						Bitmap buffer;
						// Three-slice layout requires both caps for the chosen state. The width
						// then comes from GetControlWidth; otherwise the buffer is a copy of the
						// middle image at its own size.
						if (imageLeft != null && imageRight != null)
						{
							Size newSize = new Size(GetControlWidth(), this.Height);
							if (this.Size != newSize)
							{
								this.Size = newSize;
							}
							buffer = new Bitmap(this.Width, this.Height);
						}
						else
						{
							buffer = new Bitmap(imageMiddle);
						}
						// Marks the bitmap as owned by this control so DisposeComposedImage may
						// dispose it later.
						buffer.Tag = composedImageTag;
						this.imageCurrent = buffer;
						Graphics bufferGraphics = Graphics.FromImage(buffer);
						bufferGraphics.TextRenderingHint = this.textRenderingHint;
						bufferGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
						if(imageLeft != null && imageRight != null)
						{
							int xpos = 0;
							// Example: a 120 px wide control with 10 px caps leaves 100 px for the
							// middle. Each call's return value becomes the next x position so the
							// three pieces abut.
							int imageMiddleWidth = this.Width - imageLeft.Width - imageRight.Width;
							xpos = GraphicsHelper.DrawImageHorizontal(bufferGraphics, imageLeft, xpos, 0, imageLeft.Width, 0, false, false, 1.0f);
							xpos = GraphicsHelper.DrawImageHorizontal(bufferGraphics, imageMiddle, xpos, 0, imageMiddleWidth, 0, true, false, 1.0f);
							xpos = GraphicsHelper.DrawImageHorizontal(bufferGraphics, imageRight, xpos, 0, imageRight.Width, 0, false, false, 1.0f);
						}
						StringFormat stringFormat = this.GetStringFormat();
						Bitmap foregroundImage = null;
						if ((iconImage != null) || (!string.IsNullOrEmpty(this.text)))
						{
							// The foreground strip spans the full control height and holds the
							// icon followed by the text. Its width is the icon width plus the
							// measured text plus the left and right text margins, e.g. 16 + 40 + 4
							// + 4 = 64, capped at the buffer width.
							Size foregroundSize = new Size(0,this.Height);
							Size textSize = Size.Empty;
							if (iconImage != null)
							{
								foregroundSize.Width += iconImage.Width;
							}
							if (!string.IsNullOrEmpty(this.text))
							{
								// Measured with the control width as the layout width and the
								// single-line ellipsis format, then rounded up to whole pixels.
								SizeF stringSizeF = bufferGraphics.MeasureString(this.text, this.font, this.Width, stringFormat);
								Size stringSize = new Size((int)Math.Ceiling(stringSizeF.Width), (int)Math.Ceiling(stringSizeF.Height));
								textSize = stringSize;
								foregroundSize.Width += stringSize.Width;
								foregroundSize.Width += textMargin.Left + textMargin.Right;
							}
							foregroundSize.Width = Math.Min(foregroundSize.Width, buffer.Width);
							foregroundImage = new Bitmap(foregroundSize.Width,foregroundSize.Height);
							Graphics foregroundGraphics = Graphics.FromImage(foregroundImage);
							foregroundGraphics.TextRenderingHint = this.textRenderingHint;
							foregroundGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
							int xpos = 0;
							if (iconImage != null)
							{
								// The icon is centred vertically in the strip and then moved down
								// by iconMargin.Top. Example: a strip height of 30 and an icon
								// height of 16 give a top of 7.
								int icomTop = (foregroundSize.Height - iconImage.Height)/2;
								int iconLeft = 0;
								int iconWidth = iconImage.Width;
								int iconHeight = iconImage.Height;
								Rectangle foregroundRect = new Rectangle(iconLeft,icomTop,iconWidth,iconHeight);
								foregroundRect.Y += iconMargin.Top;
								foregroundGraphics.DrawImage(iconImage,foregroundRect);
								xpos = foregroundRect.Right;
							}
							// Keeps the text start within the strip when the icon is wider than
							// the capped strip.
							if (xpos > foregroundSize.Width)
							{
								xpos = foregroundSize.Width;
							}
							if (!string.IsNullOrEmpty(this.text))
							{
								int textTop = (foregroundSize.Height - textSize.Height)/2;
								// Text width is limited to the control width remaining after xpos;
								// longer text is trimmed with an ellipsis by the string format.
								int textWidth = Math.Min(textSize.Width, (this.Width - xpos));
								int textHeight = textSize.Height;
								Rectangle foregroundRect = new Rectangle(xpos,textTop,textWidth,textHeight);
								foregroundRect.X += textMargin.Left;
								foregroundRect.Y += textMargin.Top;
								// The shadow is drawn as half-transparent black text on its own
								// layer, placed ShadowDistance pixels down and right, and painted
								// before the coloured text so the text stays on top.
								if (shadow)
								{
									Bitmap shadowImage = new Bitmap(foregroundSize.Width, foregroundSize.Height);
									Graphics shadowGraphics = Graphics.FromImage(shadowImage);
									shadowGraphics.TextRenderingHint = this.textRenderingHint;
									SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(128,Color.Black));
									shadowGraphics.DrawString(this.text,this.font,shadowBrush,foregroundRect,stringFormat);
									shadowBrush.Dispose();
									foregroundGraphics.DrawImage(shadowImage,shadowDistance,shadowDistance,shadowImage.Width,shadowImage.Height);
									shadowGraphics.Dispose();
									shadowImage.Dispose();
								}
								SolidBrush textBrush = new SolidBrush(buttonColor);
								foregroundGraphics.DrawString(this.text,this.font,textBrush,foregroundRect,stringFormat);
								textBrush.Dispose();
								xpos = foregroundRect.Right;
							}
							foregroundGraphics.Dispose();
						}
						if (foregroundImage != null)
						{
							// Centres the strip in the buffer; a 100 px buffer with a 64 px strip
							// puts it at x = 18.
							int foregoundLeft = (buffer.Width - foregroundImage.Width)/2;
							int foregroundTop = (buffer.Height - foregroundImage.Height)/2;
							int foregroundWidth = foregroundImage.Width;
							int foregroundHeight = foregroundImage.Height;
							Rectangle foregroundRect = new Rectangle(foregoundLeft,foregroundTop,foregroundWidth,foregroundHeight);
							bufferGraphics.DrawImage(foregroundImage,foregroundRect);
							foregroundImage.Dispose();
						}

						stringFormat.Dispose();
						bufferGraphics.Dispose();
					}
					else
					{
						this.imageCurrent = imageMiddle;
					}

					// Blends only when the caller asked for it, blending is enabled, there is an
					// image to fade from, and the timer exists. Otherwise the repaint shows the
					// new image at once.
					if (blend && this.stateBlend && (this.imagePrev != null && this.imageCalculated != null) && this.timerBlend != null)
					{
						// The new blend starts from the complement of the current opacity. After a
						// finished blend (opacity above 1) this gives 0; mid-blend at 0.7 it gives
						// 0.3.
						this.opacity = 1.0f-(this.opacity < 1.0f ? this.opacity : 1.0f);
						// Compared by reference: imagePrev equals a raw state image only when the
						// previous image was not composed. When text or an icon is present, the
						// regular blend settings are used instead.
						if(((this.imagePrev == this.imageHighlight) && (this.imageCalculated == this.imageRegular)) ||
                            ((this.imagePrev == this.imageRegular) && (this.imageCalculated == this.imageHighlight)))
						{
                            // With the defaults, 400/50 = 8 ms ticks and 1/50 = 0.02 per tick.
                            this.timerBlend.Interval = this.stateBlendHighlightSpeed/this.stateBlendHighlightSteps;
							this.opacityStep = 1.0f/this.stateBlendHighlightSteps;
						}
						else
						{
                            this.timerBlend.Interval = this.stateBlendSpeed/this.stateBlendSteps;
                            this.opacityStep = 1.0f / this.stateBlendSteps;
						}
						
						this.timerBlend.Enabled = true;
					}
					else
					{
						this.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Get the left and right image belonging to the middle image
		/// </summary>
		private void GetLeftAndRightImage(Image imageMiddle, out Image imageLeft, out Image imageRight)
		{
			// Matches by reference in the order regular, highlight, pushed, disabled, checked. An
			// image assigned to several states gets the caps of the first match, and an image
			// matching none gets no caps.
			imageLeft = null;
			imageRight = null;
			if(imageMiddle == this.imageRegular)
			{
				imageLeft = this.imageRegularLeft;
				imageRight = this.imageRegularRight;
			}
			else if(imageMiddle == this.imageHighlight)
			{
				imageLeft = this.imageHighlightLeft;
				imageRight = this.imageHighlightRight;
			}
			else if(imageMiddle == this.imagePushed)
			{
				imageLeft = this.imagePushedLeft;
				imageRight = this.imagePushedRight;
			}
			else if(imageMiddle == this.imageDisabled)
			{
				imageLeft = this.imageDisabledLeft;
				imageRight = this.imageDisabledRight;
			}
			else if(imageMiddle == this.imageChecked)
			{
				imageLeft = this.imageCheckedLeft;
				imageRight = this.imageCheckedRight;
			}
		}

		/// <summary>
		/// Calculate width of button from icon and text.
		/// </summary>
		private int GetControlWidth()
		{
			// Always measures regular-state content, whatever the current state. It returns the
			// current width without a regular image, and the regular image width when either
			// regular cap is missing.
			if (this.imageRegular != null)
			{
				if (this.imageRegularLeft != null && this.imageRegularRight != null)
				{
					int middleWidth = 0;
					// A Graphics over the regular image is used only for measuring text; nothing
					// is drawn on it.
					Graphics buffer = Graphics.FromImage(this.imageRegular);
					buffer.TextRenderingHint = this.textRenderingHint;
					buffer.InterpolationMode = InterpolationMode.HighQualityBicubic;
					StringFormat stringFormat = this.GetStringFormat();
					if (this.iconRegular != null || !string.IsNullOrEmpty(this.text))
					{
						Size textSize = Size.Empty;
						if (this.iconRegular != null)
						{
							middleWidth += this.iconRegular.Width;
						}
						if (!string.IsNullOrEmpty(this.text))
						{
							SizeF stringSizeF = buffer.MeasureString(this.text, this.font, 0, stringFormat);
							middleWidth += (int)Math.Ceiling(stringSizeF.Width);
							middleWidth += this.textMargin.Left + this.textMargin.Right;
						}
					}
					stringFormat.Dispose();
					buffer.Dispose();
					// Content width plus a fixed 10 px, with the cap widths not added. Example: a
					// 16 px icon, 40 px of text and 4 + 4 margins give 64 + 10 = 74.
					return middleWidth + 10;
				}
				return this.imageRegular.Width;
			}
			return this.Width;
		}

		/// <summary>
		/// Get string format for the button text
		/// </summary>
		private StringFormat GetStringFormat()
		{
			// Single-line, left-aligned text, centred vertically and trimmed with an ellipsis; the
			// caller must dispose the result.
			StringFormat stringFormat = new StringFormat();
			stringFormat.LineAlignment = StringAlignment.Center;
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			stringFormat.FormatFlags = StringFormatFlags.NoWrap;
			return stringFormat;
		}

		/// <summary>
		/// Dispose an image composed by this control once it is no longer shown
		/// </summary>
		private void DisposeComposedImage(Image image)
		{
			// Disposes only images that are non-null, not on screen, and tagged as composed by
			// UpdateImage, so images supplied through the properties are left alone.
			if (image != null && image != this.imageCurrent && image.Tag == composedImageTag)
			{
				image.Dispose();
			}
		}
		#endregion
	}
}
