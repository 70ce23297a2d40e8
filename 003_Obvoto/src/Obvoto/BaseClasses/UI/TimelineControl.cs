/*
 * Draws three draggable marker images around a child timeline bar and maps positions from 0 to
 * MaxPosition onto pixels across the bar's width: a current-position marker above the bar, and
 * trim-before and trim-after markers below it. Each position is held three ways: a ulong field, a
 * marker X in this control's coordinates, and a percent pushed to the bar. Setters, drags and
 * layout passes rebuild the last two from the first through PositionToPixel and PixelToPercent.
 * Presses on this control or on the bar reach the same handlers: mouse-down hit-tests the markers
 * and sets a drag flag and the lasting selection, mouse-move drags the flagged marker through
 * MoveImage and reads the new position back from its pixel, and mouse-up clears the flags.
 */
using Obvoto.BaseClasses;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
  [DefaultEvent("CurrentPositionChanged"), DefaultProperty("ImageMarkerCurrentPosition")]
  public partial class TimelineControl : UserControl
  {
    /// <summary>
    /// Handlers receive the new position value itself, on the same 0 to MaxPosition scale as the
    /// properties.
    /// </summary>
    public delegate void PositionChangedEventHandler(ulong position);

    /// <summary>
    /// Raised on every press over the trim-before marker, even when it is already the selected
    /// marker.
    /// </summary>
    [Category("Selection"), Description("Trim (before) selected")]
    public event EventHandler TrimBeforeEndSelected;

    [Description("Trim (after) selected"), Category("Selection")]
    public event EventHandler TrimAfterBeginSelected;

    /// <summary>
    /// Raised when a press lands on the current marker, or on the strip over the bar that makes the
    /// marker jump to the cursor.
    /// </summary>
    [Description("Seeking started"), Category("Seeking")]
    public event EventHandler SeekingBegin;

    /// <summary>
    /// Raised on every mouse-up, whether or not a press started a seek, so it can arrive without a
    /// matching SeekingBegin.
    /// </summary>
    [Category("Seeking"), Description("Seeking stopped")]
    public event EventHandler SeekingEnd;

    /// <summary>
    /// Raised by the setter, by a MaxPosition clamp, by dragging, and when selecting a trim marker
    /// moves the current position onto it.
    /// </summary>
    [Category("Position"), Description("Current position changed")]
    public event TimelineControl.PositionChangedEventHandler CurrentPositionChanged;

    [Description("Trim position (before) changed"), Category("Position")]
    public event TimelineControl.PositionChangedEventHandler TrimBeforeEndPositionChanged;

    [Description("Trim position (after) changed"), Category("Position")]
    public event TimelineControl.PositionChangedEventHandler TrimAfterBeginPositionChanged;

    /// <summary>
    /// Stored positions run from 0 to maxPosition. The current position is the point under the
    /// centre of the current marker.
    /// </summary>
    private ulong currentPosition;
    private ulong trimBeforeEndPosition;
    /// <summary>
    /// Starts equal to the default maxPosition, so the initial trim range covers the whole
    /// timeline.
    /// </summary>
    private ulong trimAfterBeginPosition = 100;
    private ulong maxPosition = 100;
    /// <summary>
    /// Only the unselected marker images set layout and hit areas. The selected variants are used
    /// only when painting.
    /// </summary>
    private Image imageMarkerCurrentPosition;
    private Image imageMarkerCurrentPositionSelected;
    private Image imageMarkerTrimBefore;
    private Image imageMarkerTrimBeforeSelected;
    private Image imageMarkerTrimAfter;
    private Image imageMarkerTrimAfterSelected;
    /// <summary>
    /// Drag flags: set when a press hits a marker, cleared on mouse-up, and checked by MouseMove to
    /// decide which marker follows the cursor.
    /// </summary>
    private bool isCurrentPositionSelected;
    private bool isTrimBeforeEndSelected;
    private bool isTrimAfterBeginSelected;
    /// <summary>
    /// The highlighted marker. Unlike the drag flags it lasts past mouse-up, and it picks the image
    /// variant and the bar's trim-selected flags.
    /// </summary>
    private TimelineControl.Selected selected;
    /// <summary>
    /// Top-left corners where the markers are drawn, in this control's client coordinates. X
    /// follows the positions, and Y is set by UpdateControlPositions.
    /// </summary>
    private Point posImageMarkerCurrentPosition = new Point(0, 0);
    private Point posImageMarkerTrimBefore = new Point(0, 0);
    private Point posImageMarkerTrimAfter = new Point(0, 0);
    private IContainer components;
    /// <summary>
    /// The child bar draws the slider and lines. This control keeps the bar's percent values in
    /// step with its own positions.
    /// </summary>
    private TimelineBar trackBarVolume;

    [Description("Current position"), DefaultValue(typeof (ulong), "0"), Category("Position")]
    public ulong CurrentPosition
    {
      get
      {
        return this.currentPosition;
      }
      set
      {
        // An equal value returns at once, with no event and no repaint, so a handler that writes
        // back the position it was given does not cause another event.
        if (this.currentPosition == value)
          return;
        if (value < 0UL)
          return;
        // Values above the maximum are dropped, not clamped: with MaxPosition 100, setting 150
        // leaves the position alone and raises no event.
        if (value > this.maxPosition)
          return;
        this.currentPosition = value;
        if (this.trackBarVolume != null && this.ImageMarkerCurrentPosition != null)
        {
          // Centres the marker on the position's pixel: with bar Left 10, a 16 px marker, a 400 px
          // bar and max 100, position 25 gives X = 10 - 8 + 100 = 102.
          this.posImageMarkerCurrentPosition.X = this.trackBarVolume.Left - this.ImageMarkerCurrentPosition.Width / 2 + this.PositionToPixel(this.currentPosition);
          // The argument reduces to the pixel itself (102 - (10 - 8) = 100), so the bar receives
          // 25.0 percent.
          this.trackBarVolume.CurrentPositionPercent = this.PixelToPercent(this.posImageMarkerCurrentPosition.X - (this.trackBarVolume.Left - this.ImageMarkerCurrentPosition.Width / 2));
        }
        // The event fires even when the marker could not be placed because the bar or the image is
        // missing.
        if (this.CurrentPositionChanged != null)
          this.CurrentPositionChanged(this.currentPosition);
        this.Invalidate();
      }
    }

    public bool TrimBeforeSelected
    {
      get
      {
        // The flag is stored on the bar, so this reads false when there is no bar.
        return this.trackBarVolume != null && this.trackBarVolume.TrimBeforeSelected;
      }
      set
      {
        if (this.trackBarVolume != null)
          this.trackBarVolume.TrimBeforeSelected = value;
        // Clearing the flag while trim-before is highlighted also drops the highlight, so it
        // repaints unselected. Setting it true does not highlight the marker.
        if (this.selected == TimelineControl.Selected.TrimBefore && !value)
        {
          this.selected = TimelineControl.Selected.None;
          this.Invalidate();
        }
      }
    }

    [DefaultValue(typeof (ulong), "0"), Description("Trim before (0 to value)"), Category("Position")]
    public ulong TrimBeforeEndPosition
    {
      get
      {
        return this.trimBeforeEndPosition;
      }
      set
      {
        if (this.trimBeforeEndPosition == value)
          return;
        if (value < 0UL)
          return;
        if (value > this.maxPosition)
          return;
        // Keeps trim-before at or below trim-after, so the order of sets matters. With a range of
        // 20 to 40, moving it to 50 to 80 needs TrimAfterBeginPosition = 80 first, because 50
        // would be rejected while trim-after is still 40.
        if (value > this.trimAfterBeginPosition)
          return;
        this.trimBeforeEndPosition = value;
        if (this.trackBarVolume != null)
        {
          // The trim-before marker's left edge sits on the position's pixel.
          this.posImageMarkerTrimBefore.X = this.trackBarVolume.Left + this.PositionToPixel(this.trimBeforeEndPosition);
          this.trackBarVolume.TrimBeforeEndPercent = this.PixelToPercent(this.posImageMarkerTrimBefore.X - this.trackBarVolume.Left);
        }
        if (this.TrimBeforeEndPositionChanged != null)
          this.TrimBeforeEndPositionChanged(this.trimBeforeEndPosition);
        this.Invalidate();
      }
    }

    public bool TrimAfterSelected
    {
      get
      {
        return this.trackBarVolume != null && this.trackBarVolume.TrimAfterSelected;
      }
      set
      {
        if (this.trackBarVolume != null)
          this.trackBarVolume.TrimAfterSelected = value;
        if (this.selected == TimelineControl.Selected.TrimAfter && !value)
        {
          this.selected = TimelineControl.Selected.None;
          this.Invalidate();
        }
      }
    }

    [Description("Trim after (value to 'MaxPosition')"), Category("Position"), DefaultValue(typeof (ulong), "100")]
    public ulong TrimAfterBeginPosition
    {
      get
      {
        return this.trimAfterBeginPosition;
      }
      set
      {
        if (this.trimAfterBeginPosition == value)
          return;
        if (value < 0UL)
          return;
        if (value > this.maxPosition)
          return;
        // The mirror of the trim-before rule: trim-after may not drop below trim-before.
        if (value < this.trimBeforeEndPosition)
          return;
        this.trimAfterBeginPosition = value;
        if (this.trackBarVolume != null)
        {
          if (this.ImageMarkerTrimAfter != null)
            this.posImageMarkerTrimAfter.X = this.trackBarVolume.Left + this.PositionToPixel(this.trimAfterBeginPosition) - this.ImageMarkerTrimAfter.Width;
          this.trackBarVolume.TrimAfterBeginPercent = this.PixelToPercent(this.PositionToPixel(this.trimAfterBeginPosition));
        }
        if (this.TrimAfterBeginPositionChanged != null)
          this.TrimAfterBeginPositionChanged(this.trimAfterBeginPosition);
        this.Invalidate();
      }
    }

    [Category("Position"), Description("Maximum position"), DefaultValue(typeof (ulong), "100")]
    public ulong MaxPosition
    {
      get
      {
        return this.maxPosition;
      }
      set
      {
        if (this.maxPosition == value)
          return;
        if (value < 0UL)
          return;
        // Stored positions stay as they are. Only those above the new maximum are pulled down to
        // it in the steps below.
        this.maxPosition = value;
        // The clamp writes the field directly, past the CurrentPosition setter, but still raises
        // the event: lowering max from 100 to 50 with the current position at 80 reports 50.
        if (this.currentPosition > this.maxPosition)
        {
          this.currentPosition = this.maxPosition;
          if (this.trackBarVolume != null && this.ImageMarkerCurrentPosition != null)
          {
            this.posImageMarkerCurrentPosition.X = this.trackBarVolume.Left - this.ImageMarkerCurrentPosition.Width / 2 + this.PositionToPixel(this.currentPosition);
            this.trackBarVolume.CurrentPositionPercent = this.PixelToPercent(this.posImageMarkerCurrentPosition.X + this.ImageMarkerCurrentPosition.Width / 2 - this.trackBarVolume.Left);
          }
          if (this.CurrentPositionChanged != null)
            this.CurrentPositionChanged(this.currentPosition);
        }
        // The marker pixel and the bar's trim percent are both moved here.
        if (this.trimBeforeEndPosition > this.maxPosition)
        {
          this.trimBeforeEndPosition = this.maxPosition;
          if (this.trackBarVolume != null)
          {
            this.posImageMarkerTrimBefore.X = this.trackBarVolume.Left + this.PositionToPixel(this.trimBeforeEndPosition);
            this.trackBarVolume.TrimBeforeEndPercent = this.PixelToPercent(this.PositionToPixel(this.trimBeforeEndPosition));
          }
          if (this.TrimBeforeEndPositionChanged != null)
            this.TrimBeforeEndPositionChanged(this.trimBeforeEndPosition);
        }
        // Trim-before is clamped before trim-after. When both exceed the new maximum, both end up
        // equal to it, which keeps their order.
        if (this.trimAfterBeginPosition > this.maxPosition)
        {
          this.trimAfterBeginPosition = this.maxPosition;
          if (this.trackBarVolume != null)
          {
            if (this.ImageMarkerTrimAfter != null)
              this.posImageMarkerTrimAfter.X = this.trackBarVolume.Left + this.PositionToPixel(this.trimAfterBeginPosition) - this.ImageMarkerTrimAfter.Width;
            this.trackBarVolume.TrimAfterBeginPercent = this.PixelToPercent(this.PositionToPixel(this.trimAfterBeginPosition));
          }
          if (this.TrimAfterBeginPositionChanged != null)
            this.TrimAfterBeginPositionChanged(this.trimAfterBeginPosition);
        }
        this.Invalidate();
      }
    }

    [DefaultValue(true), Category("Drawing"), Description("Draw an additional line for the current position")]
    public bool DrawCurrentPositionLine
    {
      get
      {
        // Drawing options are passed straight to the bar, which draws the lines. Nothing is stored
        // here.
        return this.trackBarVolume.DrawCurrentPositionLine;
      }
      set
      {
        this.trackBarVolume.DrawCurrentPositionLine = value;
      }
    }

    [DefaultValue(typeof (Color), "137,137,137"), Category("Drawing"), Description("Color of the line for the current position")]
    public Color CurrentPositionLineColor
    {
      get
      {
        return this.trackBarVolume.CurrentPositionLineColor;
      }
      set
      {
        this.trackBarVolume.CurrentPositionLineColor = value;
      }
    }

    [Category("Drawing"), DefaultValue(true), Description("Draw an additional line for the current selected trimming range")]
    public bool DrawTrimLine
    {
      get
      {
        return this.trackBarVolume.DrawTrimLine;
      }
      set
      {
        this.trackBarVolume.DrawTrimLine = value;
      }
    }

    [Category("Drawing"), Description("Color of the line for the current selected trimming range"), DefaultValue(typeof (Color), "233,28,0")]
    public Color TrimLineColor
    {
      get
      {
        return this.trackBarVolume.TrimLineColor;
      }
      set
      {
        this.trackBarVolume.TrimLineColor = value;
      }
    }

    [Category("Images"), DefaultValue(null), Description("Marker (Current position)")]
    public Image ImageMarkerCurrentPosition
    {
      get
      {
        return this.imageMarkerCurrentPosition;
      }
      set
      {
        this.imageMarkerCurrentPosition = value;
        // A new base marker image changes the sizes that layout uses for bar width, side margins
        // and marker rows, so the layout is redone.
        this.UpdateControlPositions();
      }
    }

    [Description("Marker (Current position) - Selected"), DefaultValue(null), Category("Images")]
    public Image ImageMarkerCurrentPositionSelected
    {
      get
      {
        return this.imageMarkerCurrentPositionSelected;
      }
      set
      {
        // Selected variants are only swapped in by OnPaint. No layout or repaint happens here, so
        // the change shows on the next repaint.
        this.imageMarkerCurrentPositionSelected = value;
      }
    }

    [DefaultValue(null), Category("Images"), Description("Marker (Trim before)")]
    public Image ImageMarkerTrimBefore
    {
      get
      {
        return this.imageMarkerTrimBefore;
      }
      set
      {
        this.imageMarkerTrimBefore = value;
        this.UpdateControlPositions();
      }
    }

    [Description("Marker (Trim before) - Selected"), DefaultValue(null), Category("Images")]
    public Image ImageMarkerTrimBeforeSelected
    {
      get
      {
        return this.imageMarkerTrimBeforeSelected;
      }
      set
      {
        this.imageMarkerTrimBeforeSelected = value;
      }
    }

    [DefaultValue(null), Category("Images"), Description("Marker (Trim after)")]
    public Image ImageMarkerTrimAfter
    {
      get
      {
        return this.imageMarkerTrimAfter;
      }
      set
      {
        this.imageMarkerTrimAfter = value;
        this.UpdateControlPositions();
      }
    }

    [Category("Images"), Description("Marker (Trim after) - Selected"), DefaultValue(null)]
    public Image ImageMarkerTrimAfterSelected
    {
      get
      {
        return this.imageMarkerTrimAfterSelected;
      }
      set
      {
        this.imageMarkerTrimAfterSelected = value;
      }
    }

    [Category("Images"), DefaultValue(null), Description("Slider left")]
    public Image ImageSliderLeft
    {
      get
      {
        return this.trackBarVolume.ImageSliderLeft;
      }
      set
      {
        // Slider images belong to the bar and are not used by this control's own painting.
        this.trackBarVolume.ImageSliderLeft = value;
      }
    }

    [Category("Images"), Description("Slider middle left"), DefaultValue(null)]
    public Image ImageSliderMiddleLeft
    {
      get
      {
        return this.trackBarVolume.ImageSliderMiddleLeft;
      }
      set
      {
        this.trackBarVolume.ImageSliderMiddleLeft = value;
      }
    }

    [Category("Images"), Description("Slider middle"), DefaultValue(null)]
    public Image ImageSliderMiddle
    {
      get
      {
        return this.trackBarVolume.ImageSliderMiddle;
      }
      set
      {
        this.trackBarVolume.ImageSliderMiddle = value;
      }
    }

    [Category("Images"), Description("Slider middle right"), DefaultValue(null)]
    public Image ImageSliderMiddleRight
    {
      get
      {
        return this.trackBarVolume.ImageSliderMiddleRight;
      }
      set
      {
        this.trackBarVolume.ImageSliderMiddleRight = value;
      }
    }

    [Category("Images"), Description("Slider right"), DefaultValue(null)]
    public Image ImageSliderRight
    {
      get
      {
        return this.trackBarVolume.ImageSliderRight;
      }
      set
      {
        this.trackBarVolume.ImageSliderRight = value;
      }
    }

    [DefaultValue(null), Category("Images"), Description("Trim marker")]
    public Image ImageSliderTrim
    {
      get
      {
        return this.trackBarVolume.ImageSliderTrim;
      }
      set
      {
        this.trackBarVolume.ImageSliderTrim = value;
        // The trim image is held by the bar, but this control is repainted as well.
        this.Invalidate();
      }
    }

    [DefaultValue(null), Description("Trim marker (Selected)"), Category("Images")]
    public Image ImageSliderTrimSelected
    {
      get
      {
        return this.trackBarVolume.ImageSliderTrimSelected;
      }
      set
      {
        this.trackBarVolume.ImageSliderTrimSelected = value;
        this.Invalidate();
      }
    }

        public TimelineControl()
        {
            new Signature.SignatureCheck();
            this.InitializeComponent();
            // Double buffering together with AllPaintingInWmPaint paints each frame once into a
            // buffer, which avoids flicker while drags invalidate on every step.
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // The bar is a child control, so presses over it go to the bar and not to this
            // control. These handlers pass them on to this control's own mouse logic.
            this.trackBarVolume.MouseDown += TimelineBar_MouseDown;
            this.trackBarVolume.MouseUp += TimelineBar_MouseUp;
            this.trackBarVolume.MouseMove += TimelineBar_MouseMove;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Bar width, side margins and marker positions all depend on the control size.
            this.UpdateControlPositions();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
          base.OnPaint(e);
          Image currentPositionImage = null;
          // The selected variant is used only if it has been set. Otherwise the normal image is
          // drawn, so highlighting has no visible effect without a selected image.
          if (this.selected == TimelineControl.Selected.CurrentPosition && this.ImageMarkerCurrentPositionSelected != null)
              currentPositionImage = this.ImageMarkerCurrentPositionSelected;
          else
              currentPositionImage = this.ImageMarkerCurrentPosition;
          if (currentPositionImage != null)
          {
              // Each image is drawn unscaled at its stored top-left, using the chosen image's own
              // size.
              Rectangle rect = new Rectangle(this.posImageMarkerCurrentPosition, currentPositionImage.Size);
              e.Graphics.DrawImage(currentPositionImage, rect);
          }
          Image trimBeforeImage = null;
          if (this.selected == TimelineControl.Selected.TrimBefore && this.ImageMarkerTrimBeforeSelected != null)
              trimBeforeImage = this.ImageMarkerTrimBeforeSelected;
          else
              trimBeforeImage = this.ImageMarkerTrimBefore;
          if (trimBeforeImage != null)
          {
              Rectangle rect = new Rectangle(this.posImageMarkerTrimBefore, trimBeforeImage.Size);
              e.Graphics.DrawImage(trimBeforeImage, rect);
          }
          Image trimAfterImage = null;
          if (this.selected == TimelineControl.Selected.TrimAfter && this.ImageMarkerTrimAfterSelected != null)
              trimAfterImage = this.ImageMarkerTrimAfterSelected;
          else
              trimAfterImage = this.ImageMarkerTrimAfter;
          if (trimAfterImage != null)
          {
              Rectangle rect = new Rectangle(this.posImageMarkerTrimAfter, trimAfterImage.Size);
              e.Graphics.DrawImage(trimAfterImage, rect);
          }
          // The control's Text is drawn as a label beside the current marker.
          if (this.Text.Length > 0)
          {
              SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font);
              int textGap = 2;
              // Lifts the text so its bottom sits one pixel above the marker's bottom: a 20 px
              // marker and 13 px text give y = marker Y + 6.
              int y = this.posImageMarkerCurrentPosition.Y + (int) (this.ImageMarkerCurrentPosition.Height - (textSize.Height + 1f));
              Point position = new Point(this.posImageMarkerCurrentPosition.X + this.ImageMarkerCurrentPosition.Width + textGap, y);
              // Past the bar's half width the label moves to the marker's left side: with a 400 px
              // bar and a 16 px marker at X 250, 250 - 8 = 242 > 200, so the text ends 2 px before
              // X.
              if (this.posImageMarkerCurrentPosition.X - this.ImageMarkerCurrentPosition.Width / 2 > this.trackBarVolume.Width / 2)
                  position.X = this.posImageMarkerCurrentPosition.X - (int) (textSize.Width + 0.5f) - textGap;
              e.Graphics.DrawString(this.Text, this.Font, Brushes.Black, position);
          }
    }

    private void TimelineControl_MouseDown(object sender, MouseEventArgs e)
    {
        // Without a trim-before image the whole handler returns, including the current-marker and
        // bar hit tests.
        if (this.ImageMarkerTrimBefore == null)
          return;
      // Starts from the existing selection, so a press that hits nothing keeps the current
      // highlight.
      TimelineControl.Selected selected = this.selected;
      // Hit tests run in a fixed order: trim-before, trim-after, current marker, bar strip. The
      // first match wins where markers overlap.
      if (this.IsMouseOverRectangle(e.Location, this.posImageMarkerTrimBefore, this.ImageMarkerTrimBefore.Size))
      {
        selected = TimelineControl.Selected.TrimBefore;
        this.isTrimBeforeEndSelected = true;
        if (this.TrimBeforeEndSelected != null)
          this.TrimBeforeEndSelected(this, new EventArgs());
      }
      else if (this.ImageMarkerTrimAfter != null && this.IsMouseOverRectangle(e.Location, this.posImageMarkerTrimAfter, this.ImageMarkerTrimAfter.Size))
      {
        selected = TimelineControl.Selected.TrimAfter;
        this.isTrimAfterBeginSelected = true;
        if (this.TrimAfterBeginSelected != null)
          this.TrimAfterBeginSelected(this, new EventArgs());
      }
      else if (this.ImageMarkerCurrentPosition != null && this.ImageSliderLeft != null)
      {
        if (this.IsMouseOverRectangle(e.Location, this.posImageMarkerCurrentPosition, this.ImageMarkerCurrentPosition.Size))
        {
          selected = TimelineControl.Selected.CurrentPosition;
          this.isCurrentPositionSelected = true;
          if (this.SeekingBegin != null)
            this.SeekingBegin(this, new EventArgs());
        }
        else if (this.IsMouseOverRectangle(e.Location, new Point(this.trackBarVolume.Left, 0), new Size(this.trackBarVolume.Width, this.ImageMarkerCurrentPosition.Height + this.ImageSliderLeft.Height)))
        {
          // The strip runs the bar's width, from the top down the current marker's height plus the
          // slider-left height. A press there moves the marker to the cursor and starts a seek
          // drag in one step.
          this.MoveCurrentPosition();
          selected = TimelineControl.Selected.CurrentPosition;
          this.isCurrentPositionSelected = true;
          if (this.SeekingBegin != null)
            this.SeekingBegin(this, new EventArgs());
        }
      }

      // Sync only happens when the selection changes, so pressing the marker that is already
      // highlighted skips it.
      if (selected != this.selected)
      {
        this.selected = selected;
        if (this.trackBarVolume != null)
        {
          // The bar's flags follow the selection, so selecting the current marker clears both trim
          // flags.
          this.trackBarVolume.TrimBeforeSelected = this.selected == TimelineControl.Selected.TrimBefore;
          this.trackBarVolume.TrimAfterSelected = this.selected == TimelineControl.Selected.TrimAfter;
          if (this.trackBarVolume.TrimBeforeSelected || this.trackBarVolume.TrimAfterSelected)
          {
            // Selecting a trim marker moves the current position onto that trim point: selecting
            // trim-after at 75 while the current position is 30 sets it to 75 and raises
            // CurrentPositionChanged.
            ulong trimPosition = this.trackBarVolume.TrimBeforeSelected ? this.trimBeforeEndPosition : this.trimAfterBeginPosition;
            if (trimPosition != this.currentPosition)
            {
              this.currentPosition = trimPosition;
              if (this.ImageMarkerCurrentPosition != null)
                this.posImageMarkerCurrentPosition.X = this.trackBarVolume.Left - this.ImageMarkerCurrentPosition.Width / 2 + this.PositionToPixel(this.currentPosition);
              if (this.CurrentPositionChanged != null)
                this.CurrentPositionChanged(this.currentPosition);
            }
            // The bar's percent is refreshed even when the current position was already on the
            // trim point.
            double percent = this.PixelToPercent(this.PositionToPixel(this.currentPosition));
            if (percent != this.trackBarVolume.CurrentPositionPercent)
              this.trackBarVolume.CurrentPositionPercent = percent;
          }
        }
        this.Invalidate();
      }
    }

    private void TimelineControl_MouseMove(object sender, MouseEventArgs e)
    {
          // Every drag path reads the bar's geometry, so nothing moves without it.
          if (this.trackBarVolume == null)
        return;
      // Drags are checked in the order current, trim-before, trim-after, and only the first
      // flagged one moves on each event.
      if (this.ImageMarkerCurrentPosition != null && this.isCurrentPositionSelected)
      {
        this.MoveCurrentPosition();
        return;
      }
        if (this.ImageMarkerTrimBefore != null && this.isTrimBeforeEndSelected)
        {
            // The trim-before marker's left edge is limited to the span from bar.Left to the
            // trim-after point (its X plus width), so the trim markers cannot cross. If the
            // snapped pixel is unchanged, nothing else runs.
            if (!this.MoveImage(this.ImageMarkerTrimBefore, TimelineControl.ImageAligment.Left, ref this.posImageMarkerTrimBefore, this.trackBarVolume.Left, this.posImageMarkerTrimAfter.X + this.ImageMarkerTrimAfter.Width))
                return;
            // Measured from the marker's left edge, matching how TrimBeforeEndPosition places it.
            ulong position = this.PixelToPosition(this.posImageMarkerTrimBefore.X - this.trackBarVolume.Left);
            if (position != this.trimBeforeEndPosition)
            {
                this.trimBeforeEndPosition = position;
                if (this.TrimBeforeEndPositionChanged != null)
                    this.TrimBeforeEndPositionChanged(this.trimBeforeEndPosition);
                // The current position follows the trim point only while the bar's trim-before
                // flag is set, as mouse-down does when it selects this marker.
                if (this.trackBarVolume.TrimBeforeSelected && this.currentPosition != this.trimBeforeEndPosition)
                {
                    this.currentPosition = this.trimBeforeEndPosition;
                    if (this.CurrentPositionChanged != null)
                        this.CurrentPositionChanged(this.currentPosition);
                }
            }
            // The current marker is redrawn centred on the trim point, so it rides along with the
            // dragged trim marker.
            if (this.ImageMarkerCurrentPosition != null)
                this.posImageMarkerCurrentPosition.X = this.posImageMarkerTrimBefore.X - this.ImageMarkerCurrentPosition.Width / 2;
            double percent = this.PixelToPercent(this.posImageMarkerTrimBefore.X - this.trackBarVolume.Left);
            if (percent != this.trackBarVolume.TrimBeforeEndPercent)
                this.trackBarVolume.TrimBeforeEndPercent = percent;
            if (percent != this.trackBarVolume.CurrentPositionPercent)
                this.trackBarVolume.CurrentPositionPercent = percent;
            return;
        }
        // The trim-after marker's lower limit is the trim-before marker's X minus the trim-after
        // marker's width, not plus it, so the two limits differ from those used for trim-before.
        if (this.ImageMarkerTrimAfter != null && this.isTrimAfterBeginSelected && this.MoveImage(this.ImageMarkerTrimAfter, TimelineControl.ImageAligment.Right, ref this.posImageMarkerTrimAfter, this.posImageMarkerTrimBefore.X - this.ImageMarkerTrimAfter.Width, this.trackBarVolume.Right - this.ImageMarkerTrimAfter.Width))
        {
            // Measured from the marker's right edge, matching how TrimAfterBeginPosition places
            // it.
            ulong position = this.PixelToPosition(this.posImageMarkerTrimAfter.X + this.ImageMarkerTrimAfter.Width - this.trackBarVolume.Left);
            if (position != this.trimAfterBeginPosition)
            {
                this.trimAfterBeginPosition = position;
                if (this.TrimAfterBeginPositionChanged != null)
                    this.TrimAfterBeginPositionChanged(this.trimAfterBeginPosition);
                if (this.trackBarVolume.TrimAfterSelected && this.currentPosition != this.trimAfterBeginPosition)
                {
                    this.currentPosition = this.trimAfterBeginPosition;
                    if (this.CurrentPositionChanged != null)
                        this.CurrentPositionChanged(this.currentPosition);
                }
            }
            if (this.ImageMarkerCurrentPosition != null)
                this.posImageMarkerCurrentPosition.X = this.posImageMarkerTrimAfter.X + this.ImageMarkerTrimAfter.Width - this.ImageMarkerCurrentPosition.Width / 2;
            double percent = this.PixelToPercent(this.posImageMarkerTrimAfter.X + this.ImageMarkerTrimAfter.Width - this.trackBarVolume.Left);
            if (percent != this.trackBarVolume.TrimAfterBeginPercent)
                this.trackBarVolume.TrimAfterBeginPercent = percent;
            if (percent != this.trackBarVolume.CurrentPositionPercent)
                this.trackBarVolume.CurrentPositionPercent = percent;
        }
    }

    private void TimelineControl_MouseUp(object sender, MouseEventArgs e)
    {
        // All drag flags are cleared, but the selection stays, so the marker remains highlighted.
        this.isCurrentPositionSelected = false;
        this.isTrimBeforeEndSelected = false;
        this.isTrimAfterBeginSelected = false;
        if (this.SeekingEnd == null)
          return;
      this.SeekingEnd(this, new EventArgs());
    }

    // The bar covers the middle of the control, so its mouse events are handled as this
    // control's, at the same point in this control's coordinates.
    private void TimelineBar_MouseDown(object sender, MouseEventArgs e) => this.TimelineControl_MouseDown(this, this.BarToControl(e));

    private void TimelineBar_MouseMove(object sender, MouseEventArgs e) => this.TimelineControl_MouseMove(this, this.BarToControl(e));

    private void TimelineBar_MouseUp(object sender, MouseEventArgs e) => this.TimelineControl_MouseUp(this, this.BarToControl(e));

    private MouseEventArgs BarToControl(MouseEventArgs e)
    {
      // Converts bar-client coordinates to this control's coordinates: a press at X 5 on a bar
      // whose Left is 10 becomes X 15. Button, click count and wheel delta are kept.
      return new MouseEventArgs(e.Button, e.Clicks, e.X + this.trackBarVolume.Left, e.Y + this.trackBarVolume.Top, e.Delta);
    }

    private void UpdateControlPositions()
    {
          // Adds up the stack height: current marker row, bar, and one trim row.
          int top = 0;
          if (this.trackBarVolume != null)
              top += this.trackBarVolume.Height;
          if (this.ImageMarkerCurrentPosition != null)
              top += this.ImageMarkerCurrentPosition.Height;
          // Only one trim height is counted, trim-before's if set, because both trim markers share
          // the row under the bar.
          if (this.ImageMarkerTrimBefore != null)
              top += this.ImageMarkerTrimBefore.Height;
          else if (this.ImageMarkerTrimAfter != null)
              top += this.ImageMarkerTrimAfter.Height;

          // Centres the stack vertically: a 60 px control with a 20 px marker, a 17 px bar and 12
          // px trim markers gives (60 - 49) / 2 = 5.
          int triggerY = (this.Height - top) / 2;

          if (this.trackBarVolume != null)
          {
              // Side margins let markers at either end stay inside the control: trim markers 10 px
              // and a current marker 16 px wide reserve max(20, 16) = 20 px.
              int triggerWidth = this.trackBarVolume.Width;
              if (this.ImageMarkerCurrentPosition != null && this.ImageMarkerTrimBefore != null)
                  triggerWidth = Math.Max(this.ImageMarkerTrimBefore.Width * 2, this.ImageMarkerCurrentPosition.Width);
              else if (this.ImageMarkerCurrentPosition != null)
                  triggerWidth = this.ImageMarkerCurrentPosition.Width;
              else if (this.ImageMarkerTrimBefore != null)
                  triggerWidth = this.ImageMarkerTrimBefore.Width * 2;
              // The bar is only resized when a current marker image is set. Otherwise it keeps its
              // width.
              if (this.ImageMarkerCurrentPosition != null)
                  this.trackBarVolume.Width = this.Width - triggerWidth;

              Point trackBarLocation = new Point(0, 0);
              // Centres the bar horizontally: with a 400 px control and a 380 px bar, Left = 10.
              trackBarLocation.X = (this.Width - this.trackBarVolume.Width) / 2;
              trackBarLocation.Y += triggerY;
              if (this.ImageMarkerCurrentPosition != null)
                  trackBarLocation.Y += this.ImageMarkerCurrentPosition.Height;

              this.trackBarVolume.Location = trackBarLocation;
          }

          if (this.ImageMarkerCurrentPosition != null && this.trackBarVolume != null)
          {
              // Markers are placed at the stored positions, measured on the bar's current width.
              this.posImageMarkerCurrentPosition.X = this.trackBarVolume.Left - this.ImageMarkerCurrentPosition.Width / 2 + this.PositionToPixel(this.currentPosition);
              // The current marker sits at the top of the stack, with the bar directly beneath it.
              this.posImageMarkerCurrentPosition.Y = triggerY;
          }

          if (this.ImageMarkerTrimBefore != null && this.trackBarVolume != null)
          {
              // Trim markers sit in the row under the bar, below the current marker's height plus
              // the bar's height.
              this.posImageMarkerTrimBefore.X = this.trackBarVolume.Left + this.PositionToPixel(this.trimBeforeEndPosition);
              if (this.ImageMarkerCurrentPosition != null)
                  this.posImageMarkerTrimBefore.Y = this.ImageMarkerCurrentPosition.Height + this.trackBarVolume.Height;
              this.posImageMarkerTrimBefore.Y += triggerY;
          }

          if (this.ImageMarkerTrimAfter != null && this.trackBarVolume != null)
          {
              this.posImageMarkerTrimAfter.X = this.trackBarVolume.Left + this.PositionToPixel(this.trimAfterBeginPosition) - this.ImageMarkerTrimAfter.Width;
              if (this.ImageMarkerCurrentPosition != null)
                  this.posImageMarkerTrimAfter.Y = this.ImageMarkerCurrentPosition.Height + this.trackBarVolume.Height;
              this.posImageMarkerTrimAfter.Y += triggerY;
          }

          this.Invalidate();
    }

    /// <summary>
    /// Scales a position to a pixel offset from the bar's left edge, rounding to nearest: a 400 px
    /// bar with max 300 maps 100 to (int)(133.33 + 0.5) = 133. A zero maximum gives 0.
    /// </summary>
    private int PositionToPixel(ulong position)
    {
      if (this.trackBarVolume == null)
        return 0;
      if (this.maxPosition == 0UL)
        return 0;
      double pixelsPerPosition = (double) this.trackBarVolume.Width / (double) this.maxPosition;
      return (int) (position * pixelsPerPosition + 0.5);
    }

    /// <summary>
    /// Converts a pixel offset into the percent the bar expects: 148 px on a 400 px bar is 37.0.
    /// </summary>
    private double PixelToPercent(int pixel)
    {
      return pixel * 100.0 / this.trackBarVolume.Width;
    }

    /// <summary>
    /// Inverts PositionToPixel and rounds to nearest: on a 400 px bar with max 100, 150 px gives
    /// 150 / 4 + 0.5 = 38.0, so position 38.
    /// </summary>
    private ulong PixelToPosition(int pixel)
    {
      if (this.trackBarVolume == null)
        return 0UL;
      // A MaxPosition of zero divides by zero here. The double result is then infinite, and
      // converting that to ulong is undefined. A negative pixel, from a cursor left of the bar,
      // gives position 0.
      double pixelsPerPosition = (double) this.trackBarVolume.Width / (double) this.maxPosition;
      return (ulong) Math.Max(0.0, pixel / pixelsPerPosition + 0.5);
    }

    /// <summary>
    /// Rectangle.Contains counts the left and top edges but not the right and bottom, so a 16 px
    /// marker at X 2 is hit for X 2 to 17.
    /// </summary>
    private bool IsMouseOverRectangle(Point mousePos, Point location, Size size)
    {
      Rectangle rectangle = new Rectangle(location, size);
      if (rectangle.Contains(mousePos))
        return true;
      return false;
    }

    /// <summary>
    /// Callers check that the current marker image is set, because its width is read before
    /// MoveImage checks it. The marker's centre is limited to the span from bar.Left to bar.Right.
    /// </summary>
    private void MoveCurrentPosition()
    {
      if (!this.MoveImage(this.ImageMarkerCurrentPosition, TimelineControl.ImageAligment.Middle, ref this.posImageMarkerCurrentPosition, this.trackBarVolume.Left - this.ImageMarkerCurrentPosition.Width / 2, this.trackBarVolume.Right - this.ImageMarkerCurrentPosition.Width / 2))
        return;
      if (this.trackBarVolume != null)
      {
        // The position is read from the marker's centre, the same point CurrentPosition uses to
        // place it.
        ulong position = this.PixelToPosition(this.posImageMarkerCurrentPosition.X + this.ImageMarkerCurrentPosition.Width / 2 - this.trackBarVolume.Left);
        if (position != this.currentPosition)
        {
          this.currentPosition = position;
          if (this.CurrentPositionChanged != null)
            this.CurrentPositionChanged(this.currentPosition);
        }
        double percent = this.PixelToPercent(this.posImageMarkerCurrentPosition.X + this.ImageMarkerCurrentPosition.Width / 2 - this.trackBarVolume.Left);
        if (percent != this.trackBarVolume.CurrentPositionPercent)
          this.trackBarVolume.CurrentPositionPercent = percent;
      }
    }

    /// <summary>
    /// Moves a marker's X to the cursor, snapped to the nearest whole position and aligned by the
    /// edge that marks its point. Returns true only if X changed, and callers skip events and bar
    /// updates otherwise.
    /// </summary>
    private bool MoveImage(Image image, TimelineControl.ImageAligment alignment, ref Point imagePos, int minLeft, int maxLeft)
    {
      if (image == null)
        return false;
      // The live cursor position is read here, so the coordinates of the triggering mouse event
      // are not used.
      Point point = this.PointToClient(Cursor.Position);
      int pixel = point.X - this.trackBarVolume.Left;
      // Converting to a position and back snaps the marker to whole positions: on a 400 px bar
      // with max 100, cursor offset 151 becomes position 38 and pixel 152.
      ulong position = this.PixelToPosition(pixel);
      pixel = this.PositionToPixel(position);
      switch (alignment)
      {
        // Right places the right edge on the pixel (trim-after), Middle centres the marker
        // (current), and Left places the left edge (trim-before).
        case TimelineControl.ImageAligment.Right:
          pixel -= image.Width;
          break;
        case TimelineControl.ImageAligment.Middle:
          pixel -= image.Width / 2;
          break;
      }
      pixel += this.trackBarVolume.Left;
      // The minimum is applied before the maximum, so the maximum wins if the two limits cross.
      if (pixel < minLeft)
        pixel = minLeft;
      if (pixel > maxLeft)
        pixel = maxLeft;
      if (imagePos.X == pixel)
        return false;
      imagePos.X = pixel;
      // Passing false repaints only this control, not the child bar, whose percents are set
      // separately.
      this.Invalidate(false);
      return true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the single child bar, gives it a starting size and location, and wires this
    /// control's own mouse events. UpdateControlPositions later replaces the bar's size and
    /// location.
    /// </summary>
    private void InitializeComponent()
    {
            this.trackBarVolume = new Obvoto.BaseClasses.UI.TimelineBar();
            this.SuspendLayout();
            this.trackBarVolume.BackColor = System.Drawing.Color.White;
            this.trackBarVolume.Location = new System.Drawing.Point(0, 20);
            this.trackBarVolume.Name = "trackBarVolume";
            this.trackBarVolume.Size = new System.Drawing.Size(400, 17);
            this.trackBarVolume.TabIndex = 2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.trackBarVolume);
            this.Name = "TimelineControl";
            this.Size = new System.Drawing.Size(400, 60);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TimelineControl_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TimelineControl_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TimelineControl_MouseUp);
            this.ResumeLayout(false);
    }

    /// <summary>
    /// The highlighted marker. At most one is highlighted at a time, and None means none.
    /// </summary>
    private enum Selected
    {
      None,
      CurrentPosition,
      TrimBefore,
      TrimAfter,
    }

    /// <summary>
    /// Which edge of a marker MoveImage lines up with the snapped pixel.
    /// </summary>
    private enum ImageAligment
    {
      Left,
      Right,
      Middle,
    }
  }
}
