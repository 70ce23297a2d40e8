/*
 * Draws a rotary knob control from supplied images and keeps a numeric value clamped between
 * Minimum and Maximum. OnPaint maps the value to an angle across the arc from StartDegrees
 * clockwise to EndDegrees, rotates the knob image by that angle and reveals a glow image as a pie
 * slice of the same sweep, with an optional centre text label. Input reaches the value through
 * Value's setter from left-button angular dragging, vertical dragging that starts in a central
 * circle, the wheel, arrow and page keys, and double-click reset. Drag state is shared across the
 * mouse handlers: OnMouseDown sets the flags, OnMouseMove reads them and OnMouseUp clears them.
 * The label rectangle stored by OnPaint is what later Ctrl+click hit tests check against.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obvoto.BaseClasses.Signature;

namespace Obvoto.BaseClasses.UI
{
    [DefaultProperty("ImageBackgroundActive")]
    [DefaultEvent("ValueChanged")]
    public class CircularImageTrackBar : Control
    {
        private double m_value;
        private double m_defaultValue;
        private double m_minimum = 0.0;
        private double m_maximum = 100.0;
        private double m_smallChange = 1.0;
        private double m_largeChange = 5.0;
        /// <summary>
        /// Radius of the central vertical-drag circle in percent of the control's width and height,
        /// not pixels; the setter caps it at 50 and 0 disables the area.
        /// </summary>
        private uint m_upDownCircleRadius = 30;
        /// <summary>
        /// Pixel shifts of the vertical-drag circle; the hit test subtracts them from the mouse
        /// coordinates, so a positive X moves the circle right.
        /// </summary>
        private int m_upDownCircleOffsetX = 0;
        private int m_upDownCircleOffsetY = -1;
        private Cursor m_upDownCursor = Cursors.SizeNS;
        private Cursor m_circleCursor = Cursors.Hand;
        /// <summary>
        /// Number of pixels above or below the control's vertical centre that span the full Minimum
        /// to Maximum range in vertical-drag mode.
        /// </summary>
        private uint m_upDownSlidingRange = 250;
        /// <summary>
        /// Value captured when a vertical drag starts; every move during that drag adds its offset
        /// to this, not to the current value.
        /// </summary>
        private double m_valueOnMouseDown;
        /// <summary>
        /// True from a left press inside the central circle until the left button is released; it
        /// switches UpdateKnobPosition to vertical mode and blocks wheel and key input.
        /// </summary>
        private bool m_mouseIsInUpDownArea;
        private bool m_mouseIsDown;
        /// <summary>
        /// Arc ends in degrees counterclockwise from the right-hand side of the control, as
        /// UpdateKnobPosition measures them; the usable arc runs clockwise from start to end, and a
        /// start of 0 counts as 360.
        /// </summary>
        private ushort m_startDegrees;
        private ushort m_endDegrees = 360;
        private ushort m_glowStepDegrees;
        /// <summary>
        /// Degrees subtracted from the knob rotation so a knob image whose pointer is not drawn at
        /// the start angle can be aligned.
        /// </summary>
        private ushort m_knobOffset;
        private bool m_paintInnerAreaInDebug;
        private ushort m_precisionDigits = 0;
        private bool m_enablePareciseDigitsDisplay = false;
        private CenterDisplayMode m_centerLabelDisplayMode = CenterDisplayMode.Absolute;
        private bool m_showCenterDisplay;
        private bool m_allowDisplayToggle = true;
        private Font m_centerDisplayFont = null;
        private Color m_centerDisplayTextColor = Color.Black;
        private Color m_centerDisplayTextColor_Disabled = Color.Gray;
        private int m_centerDisplayOffsetX;
        private int m_centerDisplayOffsetY;
        /// <summary>
        /// Screen area of the last painted centre label in client coordinates; OnPaint writes it
        /// and the Ctrl+click hit tests read it.
        /// </summary>
        private RectangleF m_centerDisplayLabel;
        /// <summary>
        /// Custom numeric format such as ".00" for two digits; it is rebuilt only while
        /// ForcePrecisionDigitsDisplay is on.
        /// </summary>
        private string m_format_digits = String.Empty;
        private bool m_showMinusForMinimum = false;
        private Image m_imageBackgroundActive;
        private Image m_imageBackgroundDisabled;
        private Image m_imageBackgroundGlow;
        private Image m_imageKnobActive;
        private Image m_imageKnobDisabled;

		/// <summary>
		/// Lets the host map the raw Value to the number shown in Absolute mode;
		/// CenterDisplayString also compares translated values to decide when to show the minus
		/// sign.
		/// </summary>
		public event AbsoluteValueTranslationDelegate AbsoluteValueTranslation;

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Background (Active)")]
        public Image ImageBackgroundActive 
        {
            get { return m_imageBackgroundActive; }
            set
            {
                m_imageBackgroundActive = value;
                Invalidate(true);
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Background (Disabled)")]
        public Image ImageBackgroundDisabled 
        {
            get { return m_imageBackgroundDisabled; }
            set
            {
                m_imageBackgroundDisabled = value;
                Invalidate(true);
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Background (Glow)")]
        public Image ImageBackgroundGlow
        {
            get { return m_imageBackgroundGlow; }
            set
            {
                m_imageBackgroundGlow = value;
                Invalidate(true);
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Knob (Active)")]
        public Image ImageKnobActive
        {
            get { return m_imageKnobActive; }
            set
            {
                m_imageKnobActive = value;
                Invalidate(true);
            }
        }

        [DefaultValue(null)]
        [Category("Images")]
        [Description("Knob (Disabled)")]
        public Image ImageKnobDisabled
        {
            get { return m_imageKnobDisabled; }
            set
            {
                m_imageKnobDisabled = value;
                Invalidate(true);
            }
        }

        [Category("Behavior")]
        [DefaultValue(0)]
        [Description("The position of the slider")]
        public double Value
        {
            get { return m_value; }
            // Stores the new value, clamps it into Minimum to Maximum, then raises ValueChanged
            // and repaints. The early return compares the unclamped input with the stored value,
            // so setting 150 with Maximum 100 while already at 100 still passes the check and
            // stores 100 again.
            set
            {
                if (value == m_value)
                    return;

                m_value = value;

                if (m_value < m_minimum)
                    m_value = m_minimum;

                if (m_value > m_maximum)
                    m_value = m_maximum;

                if (ValueChanged != null)
                    ValueChanged(this, new EventArgs());

                Invalidate(true);
            }
        }

        [DefaultValue(0)]
        [Category("Behavior")]
        [Description("The default position of the slider")]
        public double DefaultValue
        {
            get { return m_defaultValue; }
            set
            {
                if (value == m_defaultValue)
                    return;

                m_defaultValue = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue(0)]
        [Description("The minimum value for the position of the slider on the TrackBar.")]
        public double Minimum
        {
            get { return m_minimum; }
            // A minimum above the current maximum is ignored rather than swapping the bounds.
            // Raising the minimum past the value drags Value up through its setter, which raises
            // ValueChanged.
            set
            {
                if (value == m_minimum)
                    return;

                if (value > m_maximum)
                    return;

                m_minimum = value;

                if (Value < m_minimum)
                    Value = m_minimum;

                Invalidate(true);
            }
        }

        [DefaultValue(100)]
        [Category("Behavior")]
        [Description("The maximum value for the position of the slider on the TrackBar.")]
        public double Maximum
        {
            get { return m_maximum; }
            // A maximum below the current minimum is ignored. Lowering it under the value pulls
            // Value down through its setter, so ValueChanged fires.
            set
            {
                if (value == m_maximum)
                    return;

                if (value < m_minimum)
                    return;

                m_maximum = value;

                if (Value > m_maximum)
                    Value = m_maximum;
                
                Invalidate(true);
            }
        }

        [Category("Behavior")]
        [DefaultValue(5)]
        [Description("The number of positions the slider moves in response to PAGE UP and PAGE DOWN keys.")]
        public double LargeChange
        {
            get { return m_largeChange; }
            set
            {
                if (value == m_largeChange)
                    return;

                m_largeChange = value;
            }
        }

        [DefaultValue(1)]
        [Category("Behavior")]
        [Description("The number of positions the slider moves.")]
        public double SmallChange
        {
            get { return m_smallChange; }
            set
            {
                if (value == m_smallChange)
                    return;

                m_smallChange = value;
            }
        }

        [DefaultValue(typeof(uint), "0")]
        [Category("Behavior")]
        [Description("The radius of the up/down cursor area")]
        public uint UpDownCircleRadius
        {
            get { return m_upDownCircleRadius; }
            set
            {
                // The cap of 50 keeps the circle inside the control, because the hit test measures
                // offsets in percent from the centre and 50 reaches the edge.
                value = Math.Min(value, 50);

                if (value == m_upDownCircleRadius)
                    return;

                m_upDownCircleRadius = value;
                Invalidate(true);
            }
        }

        [DefaultValue(0)]
        [Category("Behavior")]
        [Description("The width of the up/down cursor area")]
        public int UpDownCircleOffsetX
        {
            get { return m_upDownCircleOffsetX; }
            set
            {
                if (value == m_upDownCircleOffsetX)
                    return;

                m_upDownCircleOffsetX = value;
                Invalidate(true);
            }
        }

        [DefaultValue(0)]
        [Category("Behavior")]
        [Description("The width of the up/down cursor area")]
        public int UpDownCircleOffsetY
        {
            get { return m_upDownCircleOffsetY; }
            set
            {
                if (value == m_upDownCircleOffsetY)
                    return;

                m_upDownCircleOffsetY = value;
                Invalidate(true);
            }
        }

        [DefaultValue(typeof(uint), "250")]
        [Category("Behavior")]
        [Description("Range in pixels the user can slide in up and down to change value")]
        public uint UpDownSlidingRange
        {
            get { return m_upDownSlidingRange; }
            set
            {
                if (value == m_upDownSlidingRange)
                    return;

                m_upDownSlidingRange = value;
                Invalidate(true);
            }
        }

        [DefaultValue(typeof(Cursor), "SizeNS")]
        [Category("Behavior")]
        [Description("The cursor used in the up down up/down area")]
        public Cursor UpDownCursor
        {
            get { return m_upDownCursor; }
            set
            {
                if (value == m_upDownCursor)
                    return;

                m_upDownCursor = value;
                Invalidate(true);
            }
        }

        [DefaultValue(typeof(Cursor), "Hand")]
        [Category("Behavior")]
        [Description("The cursor used outside the up down up/down area")]
        public Cursor CircleCursor
        {
            get { return m_circleCursor; }
            set
            {
                if (value == m_circleCursor)
                    return;

                m_circleCursor = value;
                Invalidate(true);
            }
        }

        [DefaultValue(typeof(ushort), "360")]
        [Category("Drawing")]
        [Description("StartDegrees")]
        public ushort StartDegrees
        { 
            get 
            { 
                return m_startDegrees;
            }

            // Values above 360 are clamped to 360; ushort already rules out negatives.
            set
            {
                if (m_startDegrees == value)
                    return;

                m_startDegrees = value;

                if (m_startDegrees < 0)
                    m_startDegrees = 0;
                if (m_startDegrees > 360)
                    m_startDegrees = 360;

                Invalidate(true);
            } 
        }

        [DefaultValue(typeof(ushort), "360")]
        [Category("Drawing")]
        [Description("EndDegrees")]
        public ushort EndDegrees 
        {
            get {
                return m_endDegrees;
            }

            set
            {
                if (m_endDegrees == value)
                    return;

                m_endDegrees = value;

                if (m_endDegrees < 0)
                    m_endDegrees = 0;
                if (m_endDegrees > 360)
                    m_endDegrees = 360;

                Invalidate(true);
            }
        }

        [DefaultValue(typeof(ushort), "360")]
        [Category("Drawing")]
        [Description("GlowStepDegress")]
        public ushort GlowStepDegress
        {
            get
            {
                return m_glowStepDegrees;
            }

            set
            {
                if (m_glowStepDegrees == value)
                    return;

                m_glowStepDegrees = value;

                if (m_glowStepDegrees < 0)
                    m_glowStepDegrees = 0;
                if (m_glowStepDegrees > 360)
                    m_glowStepDegrees = 360;

                Invalidate(true);
            }
        }

        [DefaultValue(typeof(ushort), "0")]
        [Category("Drawing")]
        [Description("Angle offset of knob image")]
        public ushort KnobOffset
        {
            get
            {
                return m_knobOffset;
            }

            set
            {
                if (m_knobOffset == value)
                    return;

                m_knobOffset = value;

                if (m_knobOffset < 0)
                    m_knobOffset = 0;
                if (m_knobOffset > 360)
                    m_knobOffset = 360;

                Invalidate(true);
            }
        }

        [DefaultValue(false)]
        [Category("Drawing")]
        [Description("Paint inner area")]
        public bool DrawInnerAreaInDebug
        {
            get
            {
                return m_paintInnerAreaInDebug;
            }

            set
            {
                if (m_paintInnerAreaInDebug == value)
                    return;

                m_paintInnerAreaInDebug = value;
                Invalidate(true);
            }
        }

        [DefaultValue(0)]
        [Category("CenterDisplay")]
        [Description("The number of displayed digits after decimal point")]
        public ushort PrecisionDigits
        {
            get
            {
                return m_precisionDigits;
            }

            // Only the cached format string depends on this while forced display is on;
            // RoundedValue reads the digit count directly. Example: 2 gives the format ".00".
            set
            {
                if (value == m_precisionDigits)
                    return;

                m_precisionDigits = value;

                if( m_enablePareciseDigitsDisplay )
                    m_format_digits = "." + new string('0', m_precisionDigits);
                
                Invalidate(true);
            }
        }

        [DefaultValue(false)]
        [Category("CenterDisplay")]
        [Description("Always show digits")]
        public bool ForcePrecisionDigitsDisplay
        {
            get { return m_enablePareciseDigitsDisplay; }

            // Turning this on rebuilds the format from the current PrecisionDigits, because
            // PrecisionDigits skips the rebuild while it is off.
            set
            {
                if (value == m_enablePareciseDigitsDisplay)
                    return;

                m_enablePareciseDigitsDisplay = value;

                if (m_enablePareciseDigitsDisplay)
                    m_format_digits = "." + new string('0', m_precisionDigits);

                Invalidate(true);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double Percentage
        {
            // Maps the value linearly onto 0 to 100, rounds it to a whole number and clamps it.
            // Example: Minimum 0, Maximum 200, Value 50 gives 50 / 200 * 100 = 25.
            get 
            {
                return Math.Max(Math.Min((long)Math.Round((((m_value - this.Minimum) / (this.Maximum - this.Minimum)) * 100.0)), 100), 0);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double RoundedValue
        {
            // Rounds to PrecisionDigits places, so with 1 digit a value of 3.46 becomes 3.5.
            get
            {
                return Math.Round(m_value, m_precisionDigits);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double AbsoluteValue
        {
            // With a translation handler attached, the raw, unrounded Value goes through it;
            // without one, the rounded value is used.
            get
            {
                if (AbsoluteValueTranslation != null)
                    return AbsoluteValueTranslation( this.Value );

                return RoundedValue;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double CenterDisplayValue
        {
            get
            {
                // Absolute mode shows AbsoluteValue and Percentage mode shows the whole-number
                // percent.
                return this.DisplayModeCenterDisplay == CenterDisplayMode.Absolute ? this.AbsoluteValue : this.Percentage;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CenterDisplayString
        {
            // With forced digits, the cached custom format pads to a fixed count of decimals, so
            // 12.3 with 2 digits shows "12.30"; otherwise the default ToString output is used. In
            // Absolute mode with ShowMinusForMinimum set, the text becomes "-" when the value sits
            // at Minimum, or when the translation maps the value and Minimum to the same number.
            get 
            {
                string displayString = String.Empty;

                if( m_enablePareciseDigitsDisplay )
                {
                    displayString = this.CenterDisplayValue.ToString(m_format_digits);
                }
                else
                {
                    displayString = this.CenterDisplayValue.ToString();
                }

                if (DisplayModeCenterDisplay == CenterDisplayMode.Absolute && ShowMinusForMinimum)
                {
                    if ((AbsoluteValueTranslation == null && this.Value == Minimum) || 
                        (AbsoluteValueTranslation != null && AbsoluteValueTranslation(this.Value) == AbsoluteValueTranslation(Minimum)))
                        displayString = "-";
                }

                return displayString;
            }
        }

        [DefaultValue(typeof(CenterDisplayMode), "Absolute")]
        [Category("CenterDisplay")]
        [Description("The display mode of the center display of the slider")]
        public CenterDisplayMode DisplayModeCenterDisplay
        {
            get
            {
                return m_centerLabelDisplayMode;
            }

            // Raises DisplayModeChanged only when the mode really changes; ToggleCenterDisplayMode
            // writes the field directly and raises the event itself.
            set
            {
                if (value == m_centerLabelDisplayMode)
                    return;

                m_centerLabelDisplayMode = value;

                if (DisplayModeChanged != null)
                    DisplayModeChanged(this, EventArgs.Empty);

                Invalidate(true);
            }
        }

        [Category("CenterDisplay")]
        [DefaultValue(false)]
        [Description("Show Center Display")]
        public bool ShowCenterDisplay
        {
            get
            {
                return m_showCenterDisplay;
            }

            set
            {
                if (value == m_showCenterDisplay)
                    return;

                m_showCenterDisplay = value;
                Invalidate(true);
            }
        }

        [Category("CenterDisplay")]
        [DefaultValue(true)]
        [Description("Show Center Display")]
        public bool AllowDisplayToggle
        {
            get
            {
                return m_allowDisplayToggle;
            }

            // This flag gates both Ctrl+click toggling and the public ToggleCenterDisplayMode, and
            // it has no visual effect, so it does not repaint.
            set
            {
                m_allowDisplayToggle = value;
            }
        }

        [Category("CenterDisplay")]
        [Description("Font for Center Display")]
        public Font CenterDisplayFont
        {
            get
            {
                return m_centerDisplayFont;
            }
            // A null font is allowed; OnPaint then falls back to the control's Font.
            set
            {
                if (value == m_centerDisplayFont)
                    return;

                m_centerDisplayFont = value;
                Invalidate(true);
            }
        }

        [DefaultValue(typeof(Color), "Black")]
        [Category("CenterDisplay")]
        [Description("Text Color for Center Display")]
        public Color CenterDisplayTextColor
        {
            get
            {
                return m_centerDisplayTextColor;
            }
            set
            {
                if (value == m_centerDisplayTextColor)
                    return;

                m_centerDisplayTextColor = value;
                Invalidate(true);
            }
        }

         [DefaultValue(typeof(Color), "Gray")]
        [Category("CenterDisplay")]
        [Description("Text Color for Center Display (disabled)")]
        public Color CenterDisplayTextColor_Disabled
        {
            get
            {
                return m_centerDisplayTextColor_Disabled;
            }
            set
            {
                if (value == m_centerDisplayTextColor_Disabled)
                    return;

                m_centerDisplayTextColor_Disabled = value;
                Invalidate(true);
            }
        }

        [DefaultValue(0)]
        [Category("CenterDisplay")]
        [Description("Offset for the Center Display")]
        public int CenterDisplayOffsetX
        {
            get
            {
                return m_centerDisplayOffsetX;
            }
            set
            {
                if (value == m_centerDisplayOffsetX)
                    return;

                m_centerDisplayOffsetX = value;
                Invalidate(true);
            }
        }

        [DefaultValue(0)]
        [Category("CenterDisplay")]
        [Description("Offset for the Center Display")]
        public int CenterDisplayOffsetY
        {
            get
            {
                return m_centerDisplayOffsetY;
            }
            set
            {
                if (value == m_centerDisplayOffsetY)
                    return;

                m_centerDisplayOffsetY = value;
                Invalidate(true);
            }
        }

        [DefaultValue(false)]
        [Category("CenterDisplay")]
        [Description("Show - for minimum Value (mute).")]
        public bool ShowMinusForMinimum
        {
            get
            {
                return m_showMinusForMinimum;
            }
            set
            {
                if (value == m_showMinusForMinimum)
                    return;

                m_showMinusForMinimum = value;
                Invalidate(true);
            }
        }

        public delegate double AbsoluteValueTranslationDelegate(double inValue);

        public enum CenterDisplayMode
        {
            Absolute = 0,
            Percentage = 1
        };

        [Category("Value")]
        [Description("Current value changed")]
        public event EventHandler ValueChanged;

        [Category("CenterDisplay")]
        [Browsable(true)]
        public event EventHandler DisplayModeChanged;

        /// <summary>
        /// User painting with optimized double buffering removes flicker while the knob is dragged,
        /// and transparent-background support lets the round images sit over the parent.
        /// </summary>
        public CircularImageTrackBar()
        {
            var sigCheck = new SignatureCheck();
            this.DoubleBuffered = true;

            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
 	        BackColor = Color.Transparent;

            // If the Arial font cannot be created, the exception is swallowed and the field stays
            // null, so OnPaint draws the label with the control's Font.
            try
            {
                m_centerDisplayFont = new Font( new FontFamily("Arial"), 19f, FontStyle.Regular );
            }
            catch { }
        }
        
        /// <summary>
        /// Paints in a fixed order: background, glow clipped to the swept pie, rotated knob, then
        /// the label with the transform reset. The knob angle is the value's fraction of the range
        /// times the arc length. Example: start 225, end 315 gives an arc of 270, so value 50 in 0
        /// to 100 turns the knob by 135 degrees.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (!Visible)
                return;

            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            float valueRange = (float)(Maximum - Minimum);

            float knobRotationDegress = 0;

            // A zero range would divide by zero, so the knob then stays at rotation 0.
            if (valueRange > 0)
                knobRotationDegress = (((float)(this.Value - Minimum) / (valueRange)) * (float)CalculateDistanceDegrees(m_startDegrees, m_endDegrees));

            float glowRotationDegress = 0.0f;

            // Core: Required to get glow image for background
            if (ImageBackgroundGlow != null)
                glowRotationDegress = knobRotationDegress;

            GraphicsPath workPath = new GraphicsPath();
            workPath.AddRectangle(ClientRectangle);
    
            GraphicsPath glowPath = new GraphicsPath();
       
            // GDI+ measures pie angles clockwise with y pointing down, so 360 - start converts the
            // counterclockwise start angle into GDI+ terms, and the positive sweep runs clockwise
            // like the knob. Example: start 225 gives a pie starting at 135, the lower-left.
            if (ImageBackgroundGlow != null && glowRotationDegress > 0)
            {
                // Core: Add glow drawing area, clockwise
                glowPath.AddPie(ClientRectangle, 360 - m_startDegrees, glowRotationDegress);
                workPath.AddPath(glowPath, true);
            }

            // Core: Draw background
            Image background = null;

            // The disabled background is used only when the control is disabled and such an image
            // exists; otherwise the active one is stretched over the client area.
            if (!Enabled && ImageBackgroundDisabled != null)
            {
                background = ImageBackgroundDisabled;
            }
            else
            {
                background = ImageBackgroundActive;
            }
    
            if (background != null )
            {
                e.Graphics.DrawImage(background, ClientRectangle, new Rectangle(new Point(0, 0), background.Size), GraphicsUnit.Pixel);
            }

            // The glow is skipped when a dedicated disabled background is shown; without one, a
            // disabled control gets the glow at 20% opacity instead.
            if (Enabled || ImageBackgroundDisabled == null)
            {
                if (ImageBackgroundGlow != null && glowRotationDegress > 0)
                {
                    // Core: Clip glow image and draw it
                    e.Graphics.SetClip(glowPath);

                    float alpha = Enabled ? 1.0f : 0.2f;
                    GraphicsHelper.DrawImageAlpha(e.Graphics, ImageBackgroundGlow, ClientRectangle, new Rectangle(new Point(0, 0), ImageBackgroundGlow.Size), alpha);
            
                    e.Graphics.ResetClip();
                }
            }

            // Core: Draw Knob
            Image knob = null;

            if (!Enabled && ImageKnobDisabled != null)
            {
                knob = ImageKnobDisabled;
            }
            else
            {
                knob = ImageKnobActive;
            }

            if (knob != null)
            {
                Image resizedKnob = null;
                // A knob larger than the control is scaled down into a temporary image that is
                // disposed after drawing. Smaller knobs keep their size and are centred.
                if (knob.Width > Width || knob.Height > Height)
                {
                    // Resize image
                    knob = resizedKnob = GraphicsHelper.ResizeImage(knob, Width, Height, true);
                }

                // Moving the origin to the centre, rotating and moving back turns the knob about
                // the control's centre. A positive GDI+ rotation is clockwise on screen, which
                // matches the clockwise sweep from the start angle.
                e.Graphics.TranslateTransform((float)Width / 2, (float)Height / 2);
                e.Graphics.RotateTransform(knobRotationDegress - this.KnobOffset);
                e.Graphics.TranslateTransform(-(float)Width / 2, -(float)Height / 2);
            
                // center in PictureBox
                Rectangle knobRect = new Rectangle( (Width - knob.Width) / 2, (Height - knob.Height) / 2, knob.Width, knob.Height);

                // A disabled control without a disabled knob image fades the active knob to 20%
                // opacity.
                float alpha = Enabled || ImageKnobDisabled != null ? 1.0f : 0.2f;
                GraphicsHelper.DrawImageAlpha(e.Graphics, knob, knobRect, new Rectangle(new Point(0, 0), knob.Size), alpha);

                if (resizedKnob != null)
                    resizedKnob.Dispose();
            }

            if (this.ShowCenterDisplay)
            {
                // The knob rotation is still applied to the Graphics, so without this reset the
                // label text would be drawn rotated.
                e.Graphics.ResetTransform();

                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;

                Brush brush = new SolidBrush(Enabled ? m_centerDisplayTextColor : m_centerDisplayTextColor_Disabled);

                try
                {
                    Font font = m_centerDisplayFont != null ? m_centerDisplayFont : Font;
                    SizeF measuredStringSize = e.Graphics.MeasureString(this.CenterDisplayString, font);
                    // The label is centred on the control, then shifted by the configured offsets.
                    // This rectangle is kept for the Ctrl+click hit tests, so those only match
                    // where the label was last painted.
                    m_centerDisplayLabel = new RectangleF(Width/2 - measuredStringSize.Width/2 + m_centerDisplayOffsetX, Height/2 - measuredStringSize.Height/2 + m_centerDisplayOffsetY, measuredStringSize.Width, measuredStringSize.Height);

                    e.Graphics.DrawString(this.CenterDisplayString, font, brush, m_centerDisplayLabel);
                }
                catch { }
                finally
                {
                    brush.Dispose();
                }
            }

            // Free resources
            workPath.Dispose();
            glowPath.Dispose();
            glowPath = null;
        }
      
        /// <summary>
        /// Handles only the left button on an enabled control. Ctrl+click on the label or central
        /// circle toggles the display mode and starts no drag. A plain press in the central circle
        /// begins a vertical drag from the current value. Anywhere else, the knob jumps straight to
        /// the clicked angle.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            if (Enabled)
            {
                if (this.ShowCenterDisplay == true)
                {
                    if ((ModifierKeys & Keys.Control) != 0)
                    {
                        if (CheckCoordinatesInCenterDisplayArea(e.X, e.Y) || CheckCoordinatesInUpDownArea(e.X, e.Y))
                        {
                            if (this.AllowDisplayToggle)
                            {
                                Focus();
                                ToggleCenterDisplayMode();
                                return;
                            }
                        }
                    }
                }

                // The drag value moves only on later OnMouseMove calls; pressing alone leaves
                // Value unchanged.
                if (CheckCoordinatesInUpDownArea(e.X, e.Y))
                {
                    m_mouseIsInUpDownArea = true;
                    m_mouseIsDown = true;
                    m_valueOnMouseDown = this.Value;
                    Focus();
                    return;
                }

                m_mouseIsDown = true;
                // Passing false skips the half-range jump guard, so a click can move the knob to
                // any point on the arc in one step.
                UpdateKnobPosition(false);
                Focus();
            }
        }
    
        /// <summary>
        /// The cursor is updated even when the control is disabled. Dragging passes true so the
        /// value cannot leap across the gap between end and start.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            CheckCursor(e);

            if (Enabled)
            {
                if (m_mouseIsDown)
                {
                    UpdateKnobPosition(true);
                }
            }
        }

        /// <summary>
        /// Shows the vertical-drag cursor during a vertical drag, or while hovering over the
        /// central circle with no button held. An angular drag that passes over the centre
        /// therefore keeps the circle cursor.
        /// </summary>
        private void CheckCursor(MouseEventArgs e)
        {
            if (e == null)
                return;

            if (m_mouseIsInUpDownArea || (CheckCoordinatesInUpDownArea(e.X, e.Y) && !m_mouseIsDown))
            {
                Cursor = m_upDownCursor;
            }
            else
            {
                Cursor = m_circleCursor;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            // Drag flags are cleared only while enabled, so releasing after the control was
            // disabled mid-drag leaves them set until a later enabled release.
            if (Enabled)
            {
                m_mouseIsDown = false;
                m_mouseIsInUpDownArea = false;
                Focus();
            }

            CheckCursor(e);
        }

        /// <summary>
        /// Each standard wheel notch moves the value by SmallChange. Example: Delta 120 with a
        /// notch size of 120 and SmallChange 1 adds 1, and Delta -240 subtracts 2; Value's setter
        /// clamps the result.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (!Enabled)
                return;

            // Wheel action is not desired after SlidingArea was used.
            if (m_mouseIsInUpDownArea)
                return;

            // Get distance for one tick
            double clicks = m_smallChange * ((double)e.Delta / SystemInformation.MouseWheelScrollDelta);

            Value += clicks;
        }

        /// <summary>
        /// A left double-click resets Value to DefaultValue. The exception is a Ctrl+double-click
        /// on the label while toggling is allowed, because those clicks are already handled as a
        /// display toggle in OnMouseDown.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            if (this.ShowCenterDisplay)
            {
                if ((ModifierKeys & Keys.Control) != 0)
                {
                    if (CheckCoordinatesInCenterDisplayArea(e.X, e.Y))
                    {
                        if (this.AllowDisplayToggle)
                            return;
                    }
                }
            }

            Value = m_defaultValue;
        }

        /// <summary>
        /// Arrow and page keys are handled here, not in OnKeyDown, so returning true consumes them
        /// before dialog focus navigation gets them. keyData includes modifiers, so Shift+Up and
        /// similar combinations fall through to the base class. All keys pass through untouched
        /// during a vertical drag.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (m_mouseIsInUpDownArea)
                return base.ProcessCmdKey(ref msg, keyData);

            switch (keyData)
            {
                case Keys.Up:
                case Keys.Right:
                    Value += SmallChange;
                    return true;
                case Keys.Down:
                case Keys.Left:
                    Value -= SmallChange;
                    return true;
                case Keys.PageUp:
                    Value += LargeChange;
                    return true;
                case Keys.PageDown:
                    Value -= LargeChange;
                    return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Reads the screen cursor position rather than event coordinates. In vertical mode the
        /// value follows the cursor's height relative to the control's centre. In angular mode it
        /// follows the cursor's angle along the arc.
        /// </summary>
        private void UpdateKnobPosition(bool checkMaxChange)
        {
            if (m_mouseIsInUpDownArea)
            {
                // Update configured value
                Point cursorPos = Cursor.Position;
                // Up area measured in pixels
                double upDownValue = -(cursorPos.Y - ((RectangleToScreen(ClientRectangle)).Y + (double)Height / 2));
                upDownValue = Math.Min(Math.Max(-(double)m_upDownSlidingRange, upDownValue), m_upDownSlidingRange);
                // How much does one pixel count?
                double pixelRatio = (Math.Abs(Maximum - Minimum) / (m_upDownSlidingRange));

                // Example: range 250 px and values 0 to 100 give 0.4 per pixel, so a press at
                // value 20 with the cursor 50 px above centre sets 20 + 50 * 0.4 = 40.
                Value = Math.Min(Math.Max(m_valueOnMouseDown + upDownValue * pixelRatio, Minimum), Maximum);
                return;
            }

            Point position = Cursor.Position;
            Rectangle screenRect = RectangleToScreen(ClientRectangle);

            // Calculate degrees from 0,0
            // We have to switch Y (negative) to form the angle
            double cursorAngle = Math.Atan2(-(position.Y - (screenRect.Y + (double)Height / 2)),
                                             (position.X - (screenRect.X + (double)Width / 2)));

            if (cursorAngle < 0)
                cursorAngle += 2 * Math.PI;

            // 2 * 180 = 360
            cursorAngle = cursorAngle * 180 / Math.PI;

            // Calculate distance from knob
            double distanceToStart = CalculateDistanceDegrees(m_startDegrees, m_endDegrees);
            double distanceToCursor = CalculateDistanceDegrees(m_startDegrees, cursorAngle);
            // The start angle itself is the beginning of the sweep, not a full turn.
            if (distanceToCursor == 360)
                distanceToCursor = 0;

            // Cursor outside
            if (distanceToCursor < 0 || distanceToCursor > distanceToStart)
                return;

            // Update knob angle
            double value = this.Minimum + (distanceToCursor / distanceToStart) * (this.Maximum - this.Minimum);

            // Do nothing if value difference is to big, meaning user surpassed zero
            if ( checkMaxChange && Math.Abs(this.Value - value) > (this.Maximum - this.Minimum) / 2)
                return;

            // Update value
            Value = value;
        }

        /// <summary>
        /// Returns how many degrees lie going clockwise from startDegrees to endDegrees, as 360 +
        /// start - end after unwrapping. A start of 0 is treated as 360 and an end below the
        /// start gains 360, so the result is always in (0, 360]. Example: start 225, end 315 gives
        /// 360 + 225 - 675 = 270 with end unwrapped to 675. Equal angles give a full 360.
        /// </summary>
        private double CalculateDistanceDegrees(double startDegrees, double endDegrees)
        {
            // Allow use of zero
            if (startDegrees == 0)
                startDegrees = 360;

            if (endDegrees < startDegrees)
                endDegrees += 360;

            return 360 + (startDegrees - endDegrees);
        }

        /// <summary>
        /// Converts each coordinate into percent distance from the control's centre, rejects points
        /// outside the bounding square, then applies a circle test. Example: width 200, x 130, no
        /// offset gives |65 - 50| = 15. With radius 30 the point is inside when x% squared plus y%
        /// squared is below 900. Because width and height are scaled separately, the area is an
        /// ellipse on a non-square control.
        /// </summary>
        private bool CheckCoordinatesInUpDownArea(int xCoord, int yCoord)
        {
            if (m_upDownCircleRadius == 0)
                return false;

            // Offset in percentages from the middle of the control
            double xOffset = Math.Abs(((double)(xCoord - this.UpDownCircleOffsetX) / (double)Width) * 100 - 50);
            if (xOffset > m_upDownCircleRadius)
                return false;

            double yOffset = Math.Abs(((double)(yCoord - this.UpDownCircleOffsetY) / (double)Height) * 100 - 50);
            if (yOffset > m_upDownCircleRadius)
                return false;

            // Pythagoras
            return (Math.Pow(m_upDownCircleRadius, 2) > (Math.Pow(xOffset, 2) + Math.Pow(yOffset, 2)));
        }

        /// <summary>
        /// Flips between Absolute and Percentage, falling back to Absolute for any other value. The
        /// field is set directly and DisplayModeChanged is raised here, so the event fires exactly
        /// once per toggle.
        /// </summary>
        public void ToggleCenterDisplayMode()
        {
            if (!this.AllowDisplayToggle)
                return;

            switch (this.DisplayModeCenterDisplay)
            {
                case CenterDisplayMode.Absolute:
                    m_centerLabelDisplayMode = CenterDisplayMode.Percentage;
                    break;

                case CenterDisplayMode.Percentage:
                    m_centerLabelDisplayMode = CenterDisplayMode.Absolute;
                    break;

                default:
                    m_centerLabelDisplayMode = CenterDisplayMode.Absolute;
                    break;
            }

            if (DisplayModeChanged != null)
                DisplayModeChanged(this, EventArgs.Empty);

            Invalidate(true);
        }

        /// <summary>
        /// Tests against the rectangle last stored by OnPaint, widened by epsilon on the left and
        /// top and narrowed by epsilon on the right and bottom. Before the label has been painted,
        /// the stored rectangle is all zeros and no point with non-negative coordinates matches.
        /// </summary>
        private bool CheckCoordinatesInCenterDisplayArea(int xCoord, int yCoord, int epsilon = 2)
        {
            if (xCoord >= m_centerDisplayLabel.X - epsilon && xCoord <= m_centerDisplayLabel.X + m_centerDisplayLabel.Width - epsilon)
                if (yCoord >= m_centerDisplayLabel.Y - epsilon && yCoord <= m_centerDisplayLabel.Y + m_centerDisplayLabel.Height - epsilon)
                    return true;

            return false;
        }
    }
}
