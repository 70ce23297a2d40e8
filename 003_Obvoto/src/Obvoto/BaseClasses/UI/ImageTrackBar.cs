/*
 * Draws a slider control entirely from images: a three-part channel (two end pieces and a middle
 * piece), an optional three-part progress fill, a knob with optional disabled variants, and a text
 * caption. Value lives in its own Minimum..Maximum range and drives the cached knob position
 * through UpdateKnobPosition and GetKnobPositionByValue, which value and range setters, image and
 * geometry setters, resizing and control creation all call. A separate progress range only changes
 * how much of the channel OnPaint draws as filled. Mouse, wheel and keyboard input all end by
 * assigning Value, whose setter clamps, moves the knob and raises ValueChanged. Nothing is drawn
 * and the knob is not placed until both ImageActiveMiddle and ImageKnob are set.
 */
#region

using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.ComponentModel;

using Obvoto.BaseClasses.Signature;

#endregion

namespace Obvoto.BaseClasses.UI
{
  [DefaultEvent("ValueChanged")]
  [DefaultProperty("ImageKnob")]
  public class ImageTrackBar : Control
  {
    #region Variables

    /// <summary>
    /// Current position; the Value setter keeps it within minimum..maximum.
    /// </summary>
    private ulong value = 0;
    /// <summary>
    /// Value restored by a left double click; while strictly inside the range it is also a snap
    /// target during drags.
    /// </summary>
    private ulong defaultValue = 0;
    private ulong minimum = 0;
    private ulong maximum = 100;
    /// <summary>
    /// Steps for arrow keys and wheel notches, and for page keys; signed so that subtracting below
    /// zero stays negative and gets clamped instead of wrapping round as ulong arithmetic would.
    /// </summary>
    private long smallChange = 1;
    private long largeChange = 5;
    private TextRenderingHint textRenderingHint = TextRenderingHint.AntiAlias;
    private Point textOffset = Point.Empty;

    /// <summary>
    /// Independent of the value range; it only affects how wide the filled channel is drawn.
    /// </summary>
    private ulong progressValue = 0;
    private ulong progressMinimum = 0;
    private ulong progressMaximum = 100;

    /// <summary>
    /// Channel background pieces: the two end pieces and the middle piece that spans the length
    /// between them.
    /// </summary>
    private Image imageActiveLeftOrTop;
    private Image imageActiveMiddle;
    private Image imageActiveRightOrBottom;

    /// <summary>
    /// Progress fill pieces, drawn from the channel start over the filled length; the fill is
    /// skipped unless all three are set.
    /// </summary>
    private Image imageFilledLeftOrTop;
    private Image imageFilledMiddle;
    private Image imageFilledRightOrBottom;

    /// <summary>
    /// Replacements for the fill pieces while the control is disabled; each is used only if set,
    /// and the vertical layout only uses the left or top one.
    /// </summary>
    private Image imageFilledDisabledLeftOrTop;
    private Image imageFilledDisabledMiddle;
    private Image imageFilledDisabledRightOrBottom;

    /// <summary>
    /// Knob and its disabled replacement; the replacement is drawn only in horizontal layout and
    /// only when its size equals the knob's.
    /// </summary>
    private Image imageKnob;
    private Image imageKnobDisabled;

    private Orientation orientation = Orientation.Horizontal;
    /// <summary>
    /// Cached top-left corner of the knob in client coordinates, recomputed from Value by
    /// UpdateKnobPosition; OnPaint draws from this cache instead of recomputing it.
    /// </summary>
    private Point knobPosition = new Point(0, 0);
    private KnobAlignment knobAlignment = KnobAlignment.Center;
    private int channelOffset = 0;
    private Size knobOffset = Size.Empty;

    /// <summary>
    /// True from an enabled mouse press until the release; OnMouseMove only updates the value while
    /// it is set.
    /// </summary>
    private bool changingValue = false;
    /// <summary>
    /// Distance in pixels within which a dragged knob jumps to DefaultValue.
    /// </summary>
    private int knobSnapPixels = 3;

    private Color foreColorDisabled = Color.DimGray;

    private bool drawBackgroundForProgress = false;

    #endregion

    public ImageTrackBar()
    {
      // WARNING: Don't delete this line!
      new SignatureCheck();

      DoubleBuffered = true;

      // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer routes all drawing through
      // OnPaint into an off-screen buffer, which avoids flicker while dragging;
      // SupportsTransparentBackColor must be enabled before BackColor is set to Transparent, since
      // Windows Forms rejects a transparent back color otherwise.
      SetStyle(ControlStyles.UserPaint 
        | ControlStyles.SupportsTransparentBackColor 
        | ControlStyles.AllPaintingInWmPaint 
        | ControlStyles.OptimizedDoubleBuffer, true);

      BackColor = Color.Transparent;
    }

    #region Events

    /// <summary>
    /// Raised by the Value setter only when the clamped value actually differs, so assigning the
    /// current value, or one that clamps to it, raises nothing.
    /// </summary>
    [Description("Current value changed")]
    [Category("Value")]
    public event EventHandler ValueChanged;

    #endregion

    #region Properties

    #region Defining Pictures

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Left or Top (Active)")]
    public Image ImageActiveLeftOrTop
    {
      get { return imageActiveLeftOrTop; }
      set
      {
        imageActiveLeftOrTop = value;
        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Middle (Active)")]
    public Image ImageActiveMiddle
    {
      get { return imageActiveMiddle; }
      // The knob is only positioned once this image and ImageKnob are both set, so setting it
      // recomputes the knob position as well as repainting.
      set
      {
        imageActiveMiddle = value;

        UpdateKnobPosition();

        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Right or Bottom (Active)")]
    public Image ImageActiveRightOrBottom
    {
      get { return imageActiveRightOrBottom; }
      set
      {
        imageActiveRightOrBottom = value;
        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Left or Top (Filled)")]
    public Image ImageFilledLeftOrTop
    {
      get { return imageFilledLeftOrTop; }
      set
      {
        imageFilledLeftOrTop = value;
        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Middle (Filled)")]
    public Image ImageFilledMiddle
    {
      get { return imageFilledMiddle; }
      set
      {
        imageFilledMiddle = value;
        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Right or Bottom (Filled)")]
    public Image ImageFilledRightOrBottom
    {
      get { return imageFilledRightOrBottom; }
      set
      {
        imageFilledRightOrBottom = value;
        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Left or Top (Filled disabled)")]
    public Image ImageFilledDisabledLeftOrTop
    {
      get { return imageFilledDisabledLeftOrTop; }
      set
      {
        imageFilledDisabledLeftOrTop = value;
        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Middle (Filled disabled)")]
    public Image ImageFilledDisabledMiddle
    {
      get { return imageFilledDisabledMiddle; }
      set
      {
        imageFilledDisabledMiddle = value;
        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Right or Bottom (Filled disabled)")]
    public Image ImageFilledDisabledRightOrBottom
    {
      get { return imageFilledDisabledRightOrBottom; }
      set
      {
        imageFilledDisabledRightOrBottom = value;
        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Knob")]
    public Image ImageKnob
    {
      get { return imageKnob; }
      // Knob size feeds every position calculation, so a new knob image repositions the knob
      // before repainting.
      set
      {
        imageKnob = value;

        UpdateKnobPosition();

        this.Invalidate(true);
      }
    }

    [DefaultValue(null)]
    [Category("Images")]
    [Description("Knob (disabled)")]
    public Image ImageKnobDisabled
    {
      get { return imageKnobDisabled; }
      set
      {
        imageKnobDisabled = value;
        this.Invalidate(true);
      }
    }

    #endregion

    #region Value

    /// <summary>
    /// Out-of-range input is clamped rather than rejected: with a range of 10..100, assigning 5
    /// stores 10 and assigning 500 stores 100. Only a real change moves the knob and raises
    /// ValueChanged, which fires synchronously inside the setter, so handlers already read the new
    /// Value.
    /// </summary>
    [DefaultValue(typeof(ulong), "0")]
    [Category("Value")]
    [Description("Current value")]
    public ulong Value
    {
      get { return value; }
      set
      {
        while (value < minimum)
        {
          value = minimum;
        }

        while (value > maximum)
        {
          value = maximum;
        }

        if (value != this.value)
        {
          this.value = value;

          UpdateKnobPosition();

          if (ValueChanged != null)
          {
            ValueChanged(this, new EventArgs());
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the default value of the track bar.
    /// </summary>
    [DefaultValue(typeof(ulong), "0")]
    [Category("Value")]
    [Description("Default value")]
    public ulong DefaultValue
    {
      get { return defaultValue; }
      set
      {
        // Not clamped here; it is clamped when applied through Value on a double click, and
        // snapping only considers it when it lies strictly between Minimum and Maximum.
        if (value == defaultValue) return;

        defaultValue = value;
      }
    }

    /// <summary>
    /// Gets or sets the snap to default value of the track bar.
    /// </summary>
    [DefaultValue(3)]
    [Category("Value")]
    [Description("Snap to default value")]
    public int SnapToDefaultPixels
    {
      get { return knobSnapPixels; }
      set
      {
        if (value == knobSnapPixels) return;

        knobSnapPixels = value;
      }
    }

    /// <summary>
    /// A new minimum above Maximum is ignored without notice, so to move the range upward set
    /// Maximum first; an accepted minimum pulls Value up through the Value setter, which can raise
    /// ValueChanged.
    /// </summary>
    [DefaultValue(typeof(ulong), "0")]
    [Category("Value")]
    [Description("Minimum value")]
    public ulong Minimum
    {
      get { return minimum; }
      set
      {
        if (value == minimum) return; // nothing to do

        if (value > maximum) return;

        minimum = value;
        if (Value < minimum)
        {
          Value = minimum;
        }

        // Repositioning is needed even when Value is unchanged, because the same value maps to a
        // different pixel once the range changes.
        UpdateKnobPosition();
      }
    }

    /// <summary>
    /// A new maximum below Minimum is ignored without notice, so to move the range downward set
    /// Minimum first; an accepted maximum pulls Value down through the Value setter.
    /// </summary>
    [DefaultValue(typeof(ulong), "100")]
    [Category("Value")]
    [Description("Maximum value")]
    public ulong Maximum
    {
      get { return maximum; }
      set
      {
        if (value == maximum) return; // nothing to do

        if (value < minimum) return;

        maximum = value;
        if (Value > maximum)
        {
          Value = maximum;
        }

        UpdateKnobPosition();
      }
    }

    #endregion

    #region Progress

    /// <summary>
    /// Unlike Value, out-of-range input is discarded rather than clamped, so the previous progress
    /// stays in place.
    /// </summary>
    [DefaultValue(typeof(ulong), "0")]
    [Category("Progress")]
    [Description("Current value")]
    public ulong ProgressValue
    {
      get { return progressValue; }
      set
      {
        if (value == progressValue) return; // nothing to do

        if (value < progressMinimum) return;
        if (value > progressMaximum) return;

        progressValue = value;

        this.Invalidate();
      }
    }

    /// <summary>
    /// Rejects a minimum above ProgressMaximum and lifts ProgressValue to an accepted minimum
    /// through its own setter.
    /// </summary>
    [DefaultValue(typeof(ulong), "0")]
    [Category("Progress")]
    [Description("Minimum value")]
    public ulong ProgressMinimum
    {
      get { return progressMinimum; }
      set
      {
        if (value == progressMinimum) return; // nothing to do

        if (value > progressMaximum) return;

        progressMinimum = value;
        if (ProgressValue < progressMinimum)
        {
          ProgressValue = progressMinimum;
        }

        this.Invalidate();
      }
    }

    /// <summary>
    /// Rejects a maximum below ProgressMinimum and lowers ProgressValue to an accepted maximum
    /// through its own setter.
    /// </summary>
    [DefaultValue(typeof(ulong), "100")]
    [Category("Progress")]
    [Description("Maximum value")]
    public ulong ProgressMaximum
    {
      get { return progressMaximum; }
      set
      {
        if (value == progressMaximum) return; // nothing to do

        if (value < progressMinimum) return;

        progressMaximum = value;
        if (ProgressValue > progressMaximum)
        {
          ProgressValue = progressMaximum;
        }

        this.Invalidate();
      }
    }

    #endregion

    #region Appearance

    /// <summary>
    /// Hides the base property so that a changed caption triggers a repaint; the caption is drawn
    /// only in horizontal orientation.
    /// </summary>
    [Category("Appearance")]
    [Description("The text associated with the control.")]
    public new string Text
    {
      get { return base.Text; }
      set
      {
        if (base.Text == value) return; // nothing to do

        base.Text = value;

        this.Invalidate();
      }
    }

    [Category("Appearance")]
    [DefaultValue(typeof(Color), "DimGray")]
    [Description("The text associated with the control.")]
    public Color ForeColorDisabled
    {
      get { return foreColorDisabled; }
      set
      {
        if (foreColorDisabled == value) return; // nothing to do

        foreColorDisabled = value;

        this.Invalidate();
      }
    }

    [Category("Appearance")]
    [DefaultValue(typeof(TextRenderingHint), "AntiAlias")]
    [Description("Rendering mode for text.")]
    public TextRenderingHint TextRenderingHint
    {
      get { return textRenderingHint; }
      set
      {
        if (textRenderingHint == value) return; // nothing to do

        textRenderingHint = value;

        this.Invalidate();
      }
    }

    /// <summary>
    /// Shifts the origin of the rectangle the caption is drawn into; it changes neither that
    /// rectangle's size nor the knob.
    /// </summary>
    [Category("Appearance")]
    [DefaultValue(typeof(Point), "0,0")]
    [Description("Rendering mode for text.")]
    public Point TextOffset
    {
      get { return textOffset; }
      set
      {
        if (textOffset == value) return; // nothing to do

        textOffset = value;

        this.Invalidate();
      }
    }

    #endregion

    #region Drawing

    /// <summary>
    /// Switching orientation changes which axis the value maps onto, so the knob must be
    /// repositioned.
    /// </summary>
    [Category("Drawing")]
    [DefaultValue(typeof(Orientation), "Horizontal")]
    [Description("Orientation")]
    public Orientation Orientation
    {
      get { return orientation; }
      set
      {
        if (orientation == value) return; // nothing to do

        orientation = value;

        this.UpdateKnobPosition();

        this.Invalidate(true);
      }
    }

    /// <summary>
    /// Moves the knob across the channel axis; a repaint happens only through UpdateKnobPosition,
    /// when the knob's cached corner actually changes.
    /// </summary>
    [Category("Drawing")]
    [DefaultValue(typeof(KnobAlignment), "Center")]
    [Description("KnobAlignment")]
    public KnobAlignment KnobAlignment
    {
      get { return knobAlignment; }
      set
      {
        if (knobAlignment == value) return; // nothing to do

        knobAlignment = value;
        this.UpdateKnobPosition();
      }
    }

    /// <summary>
    /// Added to the cross-axis coordinate of both the channel and the knob, and to the caption
    /// height in horizontal layout, so they move together.
    /// </summary>
    [Category("Drawing")]
    [DefaultValue(0)]
    [Description("ChannelOffset")]
    public int ChannelOffset
    {
      get { return channelOffset; }
      set
      {
        if (channelOffset == value) return; // nothing to do

        channelOffset = value;

        this.UpdateKnobPosition();

        this.Invalidate(true);
      }
    }

    /// <summary>
    /// When true the channel background is drawn over its full length beneath the fill; when false
    /// it is drawn only after the filled part.
    /// </summary>
    [Category("Drawing")]
    [DefaultValue(false)]
    [Description("DrawBackgroundForProgress")]
    public bool DrawBackgroundForProgress
    {
      get { return drawBackgroundForProgress; }
      set
      {
        if (drawBackgroundForProgress == value) return; // nothing to do

        drawBackgroundForProgress = value;
        this.Invalidate(true);
      }
    }

    /// <summary>
    /// Applied only when drawing the horizontal knob; value mapping and dragging ignore it, so the
    /// pointer still maps as if the knob were not shifted.
    /// </summary>
    [Category("Drawing")]
    [DefaultValue(typeof(Size), "0,0")]
    [Description("KnobOffset")]
    public Size KnobOffset
    {
      get { return knobOffset; }
      set
      {
        if (knobOffset == value) return; // nothing to do

        knobOffset = value;
        this.Invalidate(true);
      }
    }

    #endregion

    #endregion

    #region Overrides

    /// <summary>
    /// The control's size is known once it is created, so the knob is placed before the first
    /// paint.
    /// </summary>
    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      UpdateKnobPosition();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // Without these two images nothing is drawn, not even the caption.
      if (imageActiveMiddle == null) return;
      if (imageKnob == null) return;

      switch (orientation)
      {
        case Orientation.Horizontal:
          {
            int left = 0;
            int right = knobPosition.X - 1;

            // The caption goes on the side of the knob with more room: in left-to-right layout
            // with Value in the lower half of the range (or right-to-left with it in the upper
            // half) the rectangle starts one pixel past the knob and is Width minus that start
            // wide; otherwise it runs from 0 to one pixel before the knob. Example: range 0..100,
            // Value 30, knob at X 60 and 20 wide gives a rectangle starting at 81.
            if (((this.Value - this.Minimum <= (this.Maximum - this.Minimum) / 2) && (RightToLeft == RightToLeft.No))
                || ((this.Value - this.Minimum >= (this.Maximum - this.Minimum) / 2) && (RightToLeft == RightToLeft.Yes)))
            {
              left = knobPosition.X + imageKnob.Width + 1;
              right = Width - left;
            }

            int top = 0;
            // Caption height is twice the knob height less half the channel height, plus
            // channelOffset; a knob 20 tall and a channel 8 tall give (20 - 4) * 2 = 32.
            int height = (imageKnob.Height - imageActiveMiddle.Height / 2) * 2;
            height += channelOffset;

            // With the knob aligned right or bottom, the caption is moved down by the channel
            // height.
            if (knobAlignment == KnobAlignment.RightOrBottom)
            {
              top = imageActiveMiddle.Height;
            }

            left += textOffset.X;
            top += textOffset.Y;

            Rectangle smallRect = new Rectangle(left, top, right, height);

            // The channel starts half a knob in from the left edge, so that with the knob at
            // either end its centre lies on the channel end; the channel length is Width minus one
            // knob width.
            int x = imageKnob.Width / 2;

            int y = 0;

            // Channel top: just below the caption rectangle for LeftOrTop, vertically centred for
            // Center, and left at 0 for RightOrBottom.
            switch (knobAlignment)
            {
              case KnobAlignment.LeftOrTop:
                y = smallRect.Height;
                break;
              case KnobAlignment.Center:
                y = (Height - ImageActiveMiddle.Height) / 2;
                break;
            }

            y += channelOffset;

            // activeWidth is the span left for the middle piece; Width 220, a knob 20 wide and end
            // pieces 10 wide give width 200 and activeWidth 180.
            int width = Width - imageKnob.Width;
            int activeWidth = width;

            if (imageActiveLeftOrTop != null)
            {
              activeWidth -= imageActiveLeftOrTop.Width;
            }

            if (imageActiveRightOrBottom != null)
            {
              activeWidth -= imageActiveRightOrBottom.Width;
            }

            int filledWidth = 0;

            // Progress maps linearly onto the channel length only when all three fill images
            // exist; width 200 with progress 50 in 0..100 gives 200 * 50 / 100 = 100 pixels,
            // computed in ulong before the cast back to int.
            if ((progressValue > 0) && (imageFilledLeftOrTop != null) && (imageFilledMiddle != null) && (imageFilledRightOrBottom != null))
            {
              filledWidth = (int)(((ulong)width * progressValue) / (progressMaximum - progressMinimum));
            }

            // The background is skipped only when nothing of it would show: the channel has no
            // length, or (background after the fill only) the fill covers it all.
            bool drawBackgroundLeft = true;
            if (drawBackgroundForProgress)
            {
              drawBackgroundLeft = width > 0;
            }
            else
            {
              drawBackgroundLeft = ((width - filledWidth) > 0);
            }

            if (drawBackgroundLeft == true)
            {
              if (RightToLeft == RightToLeft.No)
              {
                // With the background beneath the fill it starts at the channel start and covers
                // the full length; otherwise it starts where the fill ends.
                int remaining = width - filledWidth;
                if (drawBackgroundForProgress)
                {
                  remaining = width;
                }
                else
                {
                  x += filledWidth;
                }

                // left picture
                if (imageActiveLeftOrTop != null)
                {
                  // diff is the part of the left end piece not yet covered by fill; an end piece
                  // 10 wide with 4 pixels filled gives diff 6, and the last argument 4 is the part
                  // already covered. Each helper call's return value is taken as the x where the
                  // next piece starts.
                  int diff = (imageActiveLeftOrTop.Width - (x - imageKnob.Width / 2));
                  if (diff > 0)
                  {
                    diff = Math.Min(diff, imageActiveLeftOrTop.Width);

                    x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageActiveLeftOrTop, x, y, diff, imageActiveLeftOrTop.Width - diff);

                    remaining -= diff;
                  }
                }

                // middle picture
                if (imageActiveMiddle != null)
                {
                  // The middle piece covers what lies between x and the end of the middle span
                  // (activeWidth past the left end piece), and never more than activeWidth.
                  int diff = ((activeWidth - (x - imageKnob.Width / 2)) + ((imageActiveLeftOrTop != null) ? imageActiveLeftOrTop.Width : 0));

                  if (diff > 0)
                  {
                    diff = Math.Min(diff, activeWidth);

                    x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageActiveMiddle, x, y, diff, 0, true);

                    remaining -= diff;
                  }
                }

                // right picture
                if (imageActiveRightOrBottom != null)
                {
                  // diff is the total channel length minus the offset already reached, capped at
                  // the right piece's width, so a fill reaching into the right piece leaves only
                  // its uncovered part to draw.
                  int diff = (imageActiveRightOrBottom.Width + (activeWidth - (x - imageKnob.Width / 2))
                              + ((imageActiveLeftOrTop != null) ? imageActiveLeftOrTop.Width : 0));

                  if (diff > 0)
                  {
                    diff = Math.Min(diff, imageActiveRightOrBottom.Width);

                    x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageActiveRightOrBottom, x, y, diff, imageActiveRightOrBottom.Width - diff);

                    remaining -= diff;
                  }
                }
              }
              else
              {
                int previousX = x;

                // For right-to-left layout the drawing surface is mirrored around the current x
                // (scaled by -1, then shifted by -2x), and the pieces are drawn right piece first,
                // each translation compensating for the mirrored piece's width; ResetTransform
                // afterwards restores plain coordinates for the fill, knob and caption.
                e.Graphics.ScaleTransform(-1, 1);
                e.Graphics.TranslateTransform(-2.0f * x, 0);

                int remaining = width - filledWidth;

                // right picture
                if (imageActiveRightOrBottom != null)
                {
                  int diff = (imageActiveRightOrBottom.Width - (x - imageKnob.Width / 2));

                  if (diff > 0)
                  {
                    diff = Math.Min(diff, imageActiveRightOrBottom.Width);

                    e.Graphics.TranslateTransform(-1.0f * diff, 0);

                    x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageActiveRightOrBottom, x, y, diff, imageActiveRightOrBottom.Width - diff);

                    remaining -= diff;
                  }
                }

                // middle picture
                if (imageActiveMiddle != null)
                {
                  int diff = ((activeWidth - (x - imageKnob.Width / 2)) + ((imageActiveLeftOrTop != null) ? imageActiveLeftOrTop.Width : 0));

                  if (diff > 0)
                  {
                    diff = Math.Min(diff, activeWidth);

                    e.Graphics.TranslateTransform(-1.0f * (diff + x - previousX), 0);
                    previousX = x;

                    x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageActiveMiddle, x, y, diff, 0, true);

                    remaining -= diff;
                  }
                }

                // left picture
                if (imageActiveLeftOrTop != null)
                {
                  int diff = (imageActiveLeftOrTop.Width + (activeWidth - (x - imageKnob.Width / 2)) + ((imageActiveRightOrBottom != null) ? imageActiveRightOrBottom.Width : 0));

                  if (diff > 0)
                  {
                    diff = Math.Min(diff, imageActiveLeftOrTop.Width);

                    e.Graphics.TranslateTransform(-1.0f * (imageActiveLeftOrTop.Width + x - previousX), 0);

                    x = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageActiveLeftOrTop, x, y, diff, imageActiveLeftOrTop.Width - diff);

                    remaining -= diff;
                  }
                }

                e.Graphics.ResetTransform();
              }
            }

            // draw filled
            if (filledWidth > 0)
            {
              int remaining = filledWidth;

              // The fill always starts at the channel start, whatever RightToLeft is, and each
              // piece is cut to the fill length still left; when disabled, each piece is swapped
              // for its disabled variant if one is set.
              x = imageKnob.Width / 2;

              // draw left picture
              if (remaining >= 0)
              {
                Image leftImage = imageFilledLeftOrTop;
                if ((Enabled == false) && (imageFilledDisabledLeftOrTop != null))
                {
                  leftImage = imageFilledDisabledLeftOrTop;
                }

                int diffLocal = Math.Min(remaining, leftImage.Width);

                x = GraphicsHelper.DrawImageHorizontal(e.Graphics, leftImage, x, y, diffLocal, 0);

                remaining -= diffLocal;
              }

              // draw middle picture
              if (remaining >= 0)
              {
                Image middle = imageFilledMiddle;
                if ((Enabled == false) && (imageFilledDisabledMiddle != null))
                {
                  middle = imageFilledDisabledMiddle;
                }

                int diffLocal = Math.Min(remaining, activeWidth);

                x = GraphicsHelper.DrawImageHorizontal(e.Graphics, middle, x, y, diffLocal, 0, true);

                remaining -= diffLocal;
              }

              // draw right picture
              if (remaining >= 0)
              {
                Image rightImage = imageFilledRightOrBottom;
                if ((Enabled == false) && (imageFilledDisabledRightOrBottom != null))
                {
                  rightImage = imageFilledDisabledRightOrBottom;
                }

                int diffLocal = Math.Min(remaining, rightImage.Width);

                x = GraphicsHelper.DrawImageHorizontal(e.Graphics, rightImage, x, y, diffLocal, 0);

                remaining -= diffLocal;
              }
            }

            // draw knob
            if ((Enabled == false) && (imageKnobDisabled != null) && (imageKnobDisabled.Size == imageKnob.Size))
            {
              // A disabled knob image whose size differs from ImageKnob is ignored, because every
              // knob position is computed from ImageKnob's size.
              GraphicsHelper.DrawImageHorizontal(e.Graphics, imageKnobDisabled, knobPosition.X + knobOffset.Width, knobPosition.Y + knobOffset.Height, imageKnob.Width);
            }
            else
            {
              GraphicsHelper.DrawImageHorizontal(e.Graphics, imageKnob, knobPosition.X + knobOffset.Width, knobPosition.Y + knobOffset.Height, imageKnob.Width);
            }

            // In left-to-right layout the caption hugs the knob: near alignment when its rectangle
            // lies right of the knob, far alignment when it lies left of it.
            var format = new StringFormat();
            format.LineAlignment = StringAlignment.Near;

            if (((this.Value - this.Minimum <= (this.Maximum - this.Minimum) / 2) && (RightToLeft == RightToLeft.No))
                || ((this.Value - this.Minimum >= (this.Maximum - this.Minimum) / 2) && (RightToLeft == RightToLeft.Yes)))
            {
              format.Alignment = StringAlignment.Near;
            }
            else
            {
              format.Alignment = StringAlignment.Far;
            }

            // ForeColorDisabled replaces ForeColor while disabled; the brush is created for each
            // paint and disposed right after drawing.
            var brush = new SolidBrush(Enabled ? ForeColor : ForeColorDisabled);

            e.Graphics.TextRenderingHint = textRenderingHint;
            e.Graphics.DrawString(Text, Font, brush, smallRect, format);
            brush.Dispose();
          }
          break;

        case Orientation.Vertical:
          {
            // draw channel
            int x = imageKnob.Height / 2;

            // In vertical layout x is the position along the channel, starting half a knob in, and
            // y the position across it; the helper receives them as (y, x). The caption, the knob
            // offset and the disabled images other than the left or top fill piece are not used
            // here.
            int y = (Width - imageActiveMiddle.Width) / 2;

            // Across the control the channel is centred by default; LeftOrTop puts it one knob
            // width from the left edge and RightOrBottom one knob width from the right edge, each
            // less half the channel width.
            switch (knobAlignment)
            {
              case KnobAlignment.LeftOrTop:
                y = imageKnob.Width - imageActiveMiddle.Width / 2;
                break;
              case KnobAlignment.RightOrBottom:
                y = Width - imageKnob.Width - imageActiveMiddle.Width / 2;
                break;
            }

            y += channelOffset;

            // Same length arithmetic as the horizontal case, using heights instead of widths.
            int width = Height - imageKnob.Height;
            int activeWidth = width;

            if (imageActiveLeftOrTop != null)
            {
              activeWidth -= imageActiveLeftOrTop.Height;
            }

            if (imageActiveRightOrBottom != null)
            {
              activeWidth -= imageActiveRightOrBottom.Height;
            }

            int filledWidth = 0;

            if ((progressValue > 0) && (imageFilledLeftOrTop != null) && (imageFilledMiddle != null) && (imageFilledRightOrBottom != null))
            {
              filledWidth = (int)(((ulong)width * progressValue) / (progressMaximum - progressMinimum));
            }

            // draw background
            bool drawBackground = true;
            if (drawBackgroundForProgress)
            {
              drawBackground = width > 0;
            }
            else
            {
              drawBackground = ((width - filledWidth) > 0);
            }

            // Same clipping of the three background pieces as the horizontal left-to-right case;
            // there is no mirrored variant for RightToLeft here.
            if (drawBackground)
            {
              int remaining = width - filledWidth;

              if (drawBackgroundForProgress)
              {
                remaining = width;
              }
              else
              {
                x += filledWidth;
              }

              // left picture
              if (imageActiveLeftOrTop != null)
              {
                int diff = (imageActiveLeftOrTop.Height - (x - imageKnob.Height / 2));

                if (diff > 0)
                {
                  diff = Math.Min(diff, imageActiveLeftOrTop.Height);

                  x = GraphicsHelper.DrawImageVertical(e.Graphics, imageActiveLeftOrTop, y, x, diff, imageActiveLeftOrTop.Height - diff);

                  remaining -= diff;
                }
              }

              // middle picture
              if (imageActiveMiddle != null)
              {
                int diff = ((activeWidth - (x - imageKnob.Height / 2)) + ((imageActiveLeftOrTop != null) ? imageActiveLeftOrTop.Height : 0));

                if (diff > 0)
                {
                  diff = Math.Min(diff, activeWidth);

                  x = GraphicsHelper.DrawImageVertical(e.Graphics, imageActiveMiddle, y, x, diff, 0, true);

                  remaining -= diff;
                }
              }

              // right picture
              if (imageActiveRightOrBottom != null)
              {
                int diff = (imageActiveRightOrBottom.Height + (activeWidth - (x - imageKnob.Height / 2))
                            + ((imageActiveLeftOrTop != null) ? imageActiveLeftOrTop.Height : 0));

                if (diff > 0)
                {
                  diff = Math.Min(diff, imageActiveRightOrBottom.Height);

                  x = GraphicsHelper.DrawImageVertical(e.Graphics, imageActiveRightOrBottom, y, x, diff, imageActiveRightOrBottom.Height - diff);

                  remaining -= diff;
                }
              }
            }

            // draw filled
            if (filledWidth > 0)
            {
              int remaining = filledWidth;

              x = imageKnob.Height / 2;

              // draw left picture
              if (remaining >= 0)
              {
                Image left = imageFilledLeftOrTop;
                if ((Enabled == false) && (imageFilledDisabledLeftOrTop != null))
                {
                  left = imageFilledDisabledLeftOrTop;
                }

                int diffLocal = Math.Min(remaining, left.Height);

                x = GraphicsHelper.DrawImageVertical(e.Graphics, left, y, x, diffLocal, 0);

                remaining -= diffLocal;
              }

              // draw middle picture
              if (remaining >= 0)
              {
                int diffLocal = Math.Min(remaining, activeWidth);

                x = GraphicsHelper.DrawImageVertical(e.Graphics, imageFilledMiddle, y, x, diffLocal, 0, true);

                remaining -= diffLocal;
              }

              // draw right picture
              if (remaining >= 0)
              {
                int diffLocal = Math.Min(remaining, imageFilledRightOrBottom.Height);

                x = GraphicsHelper.DrawImageVertical(e.Graphics, imageFilledRightOrBottom, y, x, diffLocal, 0);

                remaining -= diffLocal;
              }
            }

            // draw knob
            GraphicsHelper.DrawImageVertical(e.Graphics, imageKnob, knobPosition.X, knobPosition.Y, imageKnob.Height);
          }
          break;
      }
    }

    /// <summary>
    /// A press starts a drag and takes focus so arrow and page keys reach ProcessCmdKey; the value
    /// jumps straight to the point under the cursor.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      if (Enabled)
      {
        changingValue = true;

        this.Focus();
        UpdateValue();
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      if (Enabled)
      {
        changingValue = false;
      }
    }

    /// <summary>
    /// Updates happen only between press and release; UpdateValue reads the current cursor position
    /// instead of e.Location.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (Enabled)
      {
        if (imageActiveMiddle == null) return;
        if (imageKnob == null) return;

        if (!changingValue) return;
        UpdateValue();
      }
    }

    /// <summary>
    /// Only a left double click resets to DefaultValue, which the Value setter clamps into range.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
      base.OnMouseDoubleClick(e);

      if (Enabled)
      {
        if (e.Button != MouseButtons.Left) return;
        Value = defaultValue;
      }
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      base.OnMouseWheel(e);

      if (!Enabled) return;

      // Each wheel notch moves by smallChange, scaled by the delta over the system notch size; a
      // delta of -240 with a notch size of 120 and smallChange 1 gives -2. The sum is formed in
      // long, so dropping below zero is clamped rather than wrapped.
      long value = (long)(smallChange * ((double)e.Delta / (double)SystemInformation.MouseWheelScrollDelta));
      value = (long)this.Value + value;

      if (value < (long)Minimum)
      {
        value = (long)Minimum;
      }

      if (value > (long)Maximum)
      {
        value = (long)Maximum;
      }

      Value = (ulong)value;

      return;
    }

    /// <summary>
    /// keyData includes modifier flags, so Shift+Up matches no case and goes to the base class. A
    /// handled key is consumed even when clamping leaves Value unchanged: Left at Minimum 0 gives
    /// -1, which is clamped to 0 and still returns true.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      long value = (long)this.Value;

      switch (keyData)
      {
        case Keys.Up:
        case Keys.Right:
          value += smallChange;
          break;

        case Keys.Down:
        case Keys.Left:
          value -= smallChange;
          break;

        case Keys.PageUp:
          value += largeChange;
          break;

        case Keys.PageDown:
          value -= largeChange;
          break;
      }

      if (value != (long)Value)
      {
        if (value < (long)Minimum)
        {
          value = (long)Minimum;
        }

        if (value > (long)Maximum)
        {
          value = (long)Maximum;
        }

        Value = (ulong)value;

        return true;
      }

      return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Width and Height feed the pixels-per-unit ratio, so the knob is recomputed on every resize.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      this.UpdateKnobPosition();
    }

    #endregion

    #region Utils

    /// <summary>
    /// Converts the cursor to client coordinates and clamps it so the knob centre stays on the
    /// channel, horizontally between half a knob width from either edge.
    /// </summary>
    private void UpdateValue()
    {
      if (imageKnob == null) return;

      Point pos = PointToClient(Cursor.Position);

      switch (orientation)
      {
        case Orientation.Horizontal:
          {
            if (pos.X < imageKnob.Width / 2)
            {
              pos.X = imageKnob.Width / 2;
            }
            else if (pos.X > Width - (imageKnob.Width) / 2)
            {
              pos.X = Width - imageKnob.Width / 2;
            }
          }
          break;

        case Orientation.Vertical:
          {
            // Flipped so the distance is measured from the bottom, matching GetKnobPositionByValue
            // where the bottom is Minimum.
            pos.Y = Height - pos.Y;

            if (pos.Y < imageKnob.Height / 2)
            {
              pos.Y = imageKnob.Height / 2;
            }
            else if (pos.Y > Height - imageKnob.Height / 2)
            {
              pos.Y = Height - imageKnob.Height / 2;
            }
          }
          break;
      }

      ulong newValue = 0;

      switch (orientation)
      {
        case Orientation.Horizontal:
          {
            // Inverse of the knob mapping: remove half a knob, divide by pixels per unit and add
            // 0.5 so truncation rounds to nearest. Width 220, a knob 20 wide and range 0..100 give
            // ratio 2; cursor X 75 gives 75 / 2 - 10 / 2 + 0.5 = 33, so the value is 33.
            // Right-to-left counts down from Maximum instead.
            double ratio = (double)(Width - imageKnob.Width) / (double)(Maximum - Minimum);
            if (RightToLeft == RightToLeft.No)
            {
              newValue = (Minimum + (ulong)((pos.X / ratio) - (imageKnob.Width / 2) / ratio + 0.5));
            }
            else
            {
              newValue = (Maximum - (ulong)((pos.X / ratio) - (imageKnob.Width / 2) / ratio + 0.5));
            }
          }
          break;

        case Orientation.Vertical:
          {
            double ratio = (double)(Height - imageKnob.Height) / (double)(Maximum - Minimum);
            newValue = (Minimum + (ulong)((pos.Y / ratio) - (imageKnob.Height / 2) / ratio + 0.5));
          }
          break;
      }

      // Keeps the computed value inside the range before it is compared with the current one.
      if (newValue < Minimum)
      {
        newValue = Minimum;
      }
      else if (newValue > Maximum)
      {
        newValue = Maximum;
      }

      if (newValue != this.Value)
      {
        // test snap to default value
        if ((DefaultValue < Maximum) && (DefaultValue > Minimum))
        {
          // Snapping compares pixel positions rather than values, so the snap zone is
          // knobSnapPixels on screen whatever the range. With ratio 2, DefaultValue 50 sits at X
          // 100; with a snap distance of 3, 51 (X 102) snaps to 50 but 52 (X 104) does not. A
          // default equal to Minimum or Maximum is never a snap target.
          Point defaultPos = GetKnobPositionByValue(DefaultValue);
          Point newPos = GetKnobPositionByValue(newValue);

          bool performSnap = false;
          switch (Orientation)
          {
            case Orientation.Horizontal:
              {
                if ((newPos.X >= defaultPos.X - knobSnapPixels) && (newPos.X <= defaultPos.X + knobSnapPixels))
                {
                    performSnap = true;
                }
              }
              break;
            case Orientation.Vertical:
              {
                if ((newPos.Y >= defaultPos.Y - knobSnapPixels) && (newPos.Y <= defaultPos.Y + knobSnapPixels))
                {
                  performSnap = true;
                }
              }
              break;
          }

          if (performSnap)
          {
            newValue = DefaultValue;
          }
        }

        Value = newValue;
      }
    }

    /// <summary>
    /// Does nothing until the channel middle and knob images are set, and repaints only when the
    /// computed corner differs from the cached one.
    /// </summary>
    private void UpdateKnobPosition()
    {
      if (imageActiveMiddle == null) return;
      if (imageKnob == null) return;

      Point pos = GetKnobPositionByValue(Value);
      if (pos != knobPosition)
      {
        knobPosition = pos;
        this.Invalidate(true);
      }
    }

    /// <summary>
    /// Maps a value to the knob's top-left corner. Horizontally X is (value - minimum) * ratio with
    /// ratio = (Width - knob width) / range, measured from Maximum for right-to-left; Width 220, a
    /// knob 20 wide and range 0..100 give X 60 for value 30, or 140 right-to-left. An empty range
    /// gives ratio 0, putting the knob at the start. Callers pass values already within range.
    /// </summary>
    private Point GetKnobPositionByValue(ulong value)
    {
      Point result = Point.Empty;

      if (imageActiveMiddle == null) return result;
      if (imageKnob == null) return result;

      switch (orientation)
      {
        case Orientation.Horizontal:
          {
            double ratio = 0;
            if (Maximum > Minimum) ratio = (double)(Width - imageKnob.Width) / (double)(Maximum - Minimum);
            if (RightToLeft == RightToLeft.No)
            {
              result.X = (int)((value - minimum) * ratio);
            }
            else
            {
              result.X = (int)(((Maximum) - value) * ratio);
            }

            // Across the channel, LeftOrTop puts the knob top at knob height less half the channel
            // height, Center centres the knob in the control, and RightOrBottom keeps the same
            // distance from the bottom; channelOffset then shifts all three.
            int height = (imageKnob.Height - imageActiveMiddle.Height / 2) * 2;
            switch (knobAlignment)
            {
              case KnobAlignment.LeftOrTop:
                result.Y = height / 2;
                break;
              case KnobAlignment.Center:
                result.Y = (Height - imageKnob.Height) / 2;
                break;
              case KnobAlignment.RightOrBottom:
                result.Y = Height - imageKnob.Height - height / 2;
                break;
              default:
                result.Y = 0;
                break;
            }

            result.Y += channelOffset;
            break;
          }

        // Any non-horizontal orientation counts Y up from the bottom: Height 120, a knob 20 tall
        // and range 0..100 give ratio 1, so value 25 puts the knob top at 120 - 20 - 25 = 75. X is
        // flush left, centred or flush right by alignment, then shifted by channelOffset.
        default:
          {
            double ratio = 0;
            if (Maximum > Minimum) ratio = (double)(Height - imageKnob.Height) / (double)(Maximum - Minimum);
            result.Y = Height - imageKnob.Height - (int)(((value - minimum) * ratio));

            switch (knobAlignment)
            {
              case KnobAlignment.LeftOrTop:
                result.X = 0;
                break;
              case KnobAlignment.Center:
                result.X = (Width - imageKnob.Width) / 2;
                break;
              case KnobAlignment.RightOrBottom:
                result.X = Width - imageKnob.Width;
                break;
              default:
                result.X = 0;
                break;
            }

            result.X += channelOffset;
            break;
          }
      }

      return result;
    }

    #endregion
  }
}
