/*
 * Paints a WinForms progress bar from bitmaps: an empty track and a filled indicator, each of
 * which can be split into low, middle and high pieces and laid out left to right or bottom to top,
 * plus an optional peak marker that fades out. Changing Value, Minimum, Maximum, an image or a
 * drawing option invalidates the control. OnPaint then takes one of three paths: it stretches the
 * two middle images when any end cap is missing, tiles the middle between fixed caps when all six
 * images are set, or draws only the track (or BackColor) when a middle image is missing. DrawTrack
 * paints whatever the indicator leaves uncovered in the cap-and-tile layout. A rising Value
 * records a peak and restarts a 50 ms Forms timer whose ticks lower peakOpacity until
 * PeakFadeoutMs has passed, and a partner bar can have its timer restarted at the same moment.
 */
using Obvoto.BaseClasses.Signature;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
    [DefaultProperty("ImageTrack"), DefaultEvent("Click")]
    public class ImageProgressBar : Control
    {
        #region Properties - Orientation

        /// <summary>Defines in which direction we draw the progress bar</summary>
        public enum ImageProgressBarStyle
        {
            /// <summary>The left is filling first</summary>
            horizontal,
            /// <summary>The bottom is filling first</summary>
            vertical
        }

        /// <summary>
        /// Changing orientation does not re-clip peakSize: PeakSize and ImagePeak clip against the
        /// peak image's width or height for whichever orientation is in force at the time they are
        /// set.
        /// </summary>
        private ImageProgressBarStyle orientation = ImageProgressBarStyle.horizontal;
        /// <summary>
        /// Defines in which direction we draw the progress bar horizontally or vertically
        /// </summary>
        [Category("Drawing"), Description("Draw progress horizontally or vertically"), DefaultValue(typeof(ImageProgressBarStyle), "horizontal")]
        public ImageProgressBarStyle Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                // Like every setter here, this one invalidates only on a real change, so assigning
                // the same value again does not cause a repaint.
                if (orientation != value) 
                { 
                    orientation = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Read only by the stretched horizontal bar and the horizontal peak marker; the
        /// cap-and-tile layout and both vertical layouts ignore it.
        /// </summary>
        private bool rightToLeftDrawing = false;
        /// <summary>Is progress displayed from right to left</summary>
        [DefaultValue(false), Category("Drawing"), Description("Draw progress from right to left")]
        public bool RightToLeftDrawing
        {
            get
            {
                return rightToLeftDrawing;
            }
            set
            {
                if (rightToLeftDrawing != value)
                {
                    rightToLeftDrawing = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// When true, the whole track is painted first and the indicator is painted over it; when
        /// false, the indicator is painted first and then only the part of the track past its end.
        /// </summary>
        private bool alwaysDrawTrack = false;
        /// <summary>If always, the track image is scaled over the entire bar (incl. Value not set)</summary>
        [DefaultValue(false), Description("Always draw track underneath indicator"), Category("Drawing")]
        public bool AlwaysDrawTrack
        {
            get
            {
                return alwaysDrawTrack;
            }
            set
            {
                if (alwaysDrawTrack != value)
                {
                    alwaysDrawTrack = value;
                    Invalidate();
                }
            }
        }
        #endregion

        #region Properties - Images
        /// <summary>
        /// The three track pieces: low is the left (horizontal) or bottom (vertical) cap, high is
        /// the right or top cap, and middle is the piece stretched or tiled between them. Any of
        /// them may be null; the track-only fallback uses whichever caps are present, while the
        /// cap-and-tile indicator layout needs all four caps of track and indicator.
        /// </summary>
        private System.Drawing.Image imageTrackLow = null;
        /// <summary>The image used for the low end of the track</summary>
        [DefaultValue(null), Description("Image for the empty track"), Category("Images")]
        public System.Drawing.Image ImageTrackLow
        {
            get
            {
                return imageTrackLow;
            }
            set
            {
                // Images are compared by reference, so a different Image object with identical
                // pixels still triggers a repaint; the control never disposes the images it is
                // given, so their owner stays responsible for them.
                if (imageTrackLow != value)
                {
                    imageTrackLow = value;
                    Invalidate();
                }
            }
        }
        private System.Drawing.Image imageTrackMiddle = null;
        /// <summary>The image used for the middle of the track</summary>
        [DefaultValue(null), Description("Image for the empty track"), Category("Images")]
        public System.Drawing.Image ImageTrackMiddle
        {
            get
            {
                return imageTrackMiddle;
            }
            set
            {
                if (imageTrackMiddle != value)
                {
                    imageTrackMiddle = value;
                    Invalidate();
                }
            }
        }
        private System.Drawing.Image imageTrackHigh = null;
        /// <summary>The image used for the high end of the track</summary>
        [DefaultValue(null), Description("Image for the empty track"), Category("Images")]
        public System.Drawing.Image ImageTrackHigh
        {
            get
            {
                return imageTrackHigh;
            }
            set
            {
                if (imageTrackHigh != value)
                {
                    imageTrackHigh = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Same roles as the track pieces, but for the filled part; the stretched layout draws only
        /// ImageIndicatorMiddle, cut to the fill length.
        /// </summary>
        private System.Drawing.Image imageIndicatorLow = null;
        /// <summary>The image used for the low end of the indicator</summary>
        [DefaultValue(null), Description("Image for the filled track"), Category("Images")]
        public System.Drawing.Image ImageIndicatorLow
        {
            get
            {
                return imageIndicatorLow;
            }
            set
            {
                if (imageIndicatorLow != value)
                {
                    imageIndicatorLow = value;
                    Invalidate();
                }
            }
        }
        private System.Drawing.Image imageIndicatorMiddle = null;
        /// <summary>The image used for the middle of the indicator</summary>
        [DefaultValue(null), Description("Image for the filled track"), Category("Images")]
        public System.Drawing.Image ImageIndicatorMiddle
        {
            get
            {
                return imageIndicatorMiddle;
            }
            set
            {
                if (imageIndicatorMiddle != value)
                {
                    imageIndicatorMiddle = value;
                    Invalidate();
                }
            }
        }
        private System.Drawing.Image imageIndicatorHigh = null;
        /// <summary>The image used for the high end of the indicator</summary>
        [DefaultValue(null), Description("Image for the filled track"), Category("Images")]
        public System.Drawing.Image ImageIndicatorHigh
        {
            get
            {
                return imageIndicatorHigh;
            }
            set
            {
                if (imageIndicatorHigh != value)
                {
                    imageIndicatorHigh = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The setters keep minimum &lt;= currentValue &lt;= maximum. Value drops out-of-range
        /// input, and Minimum and Maximum drag the other bound and the value along. The drawing
        /// code computes the fill from value / maximum alone, so minimum does not move the zero
        /// point of the bar.
        /// </summary>
        private int maximum = 100;
        private int minimum = 0;
        private int currentValue = 0;
        
        /// <summary>The image used for the peak indicator</summary>
        [DefaultValue(null), Description("Image for the peak"), Category("Images")]
        public System.Drawing.Image ImagePeak
        {
            get
            {
                return imagePeak;
            }
            set
            {
                if (imagePeak != value)
                {
                    imagePeak = value;

                    // A new peak image shrinks peakSize to fit its width (horizontal) or height
                    // (vertical); the loop runs at most once and only acts as a null guard that
                    // ends at break.
                    while (imagePeak != null)
                    {
                        if (orientation == ImageProgressBarStyle.horizontal)
                        {
                            if (peakSize > imagePeak.Width) peakSize = imagePeak.Width;
                        }
                        else
                        {
                            if (peakSize > imagePeak.Height) peakSize = imagePeak.Height;
                        }
                        break;
                    }

                    Invalidate();
                }
            }
        }
        private System.Drawing.Image imagePeak = null;
        #endregion

        #region Peak
        
        private int peakSize = 1;
        /// <summary>The size of the peak</summary>
        [DefaultValue(1), Description("Width of the peak indicator"), Category("Peak")]
        public int PeakSize
        {
            get
            {
                return peakSize;
            }
            set
            {
                // Zero, negative and unchanged values are ignored. A larger value is cut to the
                // peak image's width or height, for example 12 with an 8 px wide horizontal peak
                // image stores 8. Without a peak image any positive value is kept.
                if (peakSize != value && value > 0)
                {
                    while (value > 0)
                    {
                        if (orientation == ImageProgressBarStyle.horizontal)
                        {
                            if (imagePeak != null && value > imagePeak.Width)
                            {
                                value = imagePeak.Width;
                            }
                        }
                        else
                        {
                            if (imagePeak != null && value > imagePeak.Height)
                            {
                                value = imagePeak.Height;
                            }
                        }
                        break;
                    }
                    peakSize = value;
                }
            }
        }

        private int peakFadeoutMs = 1000;
        /// <summary>The speed at which the peak value fades out</summary>
        [DefaultValue(1000), Description("Time to fade-out peak indicator in milli-seconds"), Category("Peak")]
        public int PeakFadeoutMs
        {
            get
            {
                return peakFadeoutMs;
            }
            set
            {
                if (peakFadeoutMs != value)
                {
                    // Only durations longer than the 50 ms timer interval are accepted; anything
                    // equal or shorter is ignored, so a fade always spans at least two ticks (51
                    // ms gives opacities 1.0 and about 0.02).
                    if (value > peakTimer.Interval)
                    {
                        peakFadeoutMs = value;
                    }
                }
            }
        }

        /// <summary>If non-null - peaks will be reset on control and peak control simultaneous - used for left and right channel of audio meter</summary>
        [DefaultValue(null), Description("Used if there are two controls (e.g. channel left/right) to sync peak indicator"), Category("Peak")]
        public ImageProgressBar PeakPartnerControl { get { return peakPartner; } set { peakPartner = value; } }
        #endregion
        
        #region Private / Constants

        /// <summary>The value of the peak we're showing</summary>
        private int peakValue = -1;
        
        /// <summary>Peak was reset this many ms ago</summary>
        private int peakElapsedMs = 0;
        
        /// <summary>The current opacity for the timer to do drawing</summary>
        private float peakOpacity = 0;
        
        /// <summary>Peak we're partner to</summary>
        private ImageProgressBar peakPartner = null;
        
        /// <summary>Timer used to check the hold time</summary>
        private Timer peakTimer = new Timer();

        #endregion
        #region Properties - Behaviour
        [Category("Behavior"), DefaultValue(0), Description("The current value for the ProgressBar, in the range specified by the minimum and maximum properties.")]
        public int Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                // Values below minimum or above maximum are dropped rather than clamped, so the
                // bar keeps showing its previous value.
                if (currentValue != value)
                {
                    if (value >= minimum)
                    {
                        if (value <= maximum)
                        {
                            currentValue = value;

                            // A peak is tracked only while a peak image is set. A lower value
                            // never lowers peakValue; the peak is cleared only when the fade
                            // completes, and reaching the held peak again restarts the fade.
                            if (imagePeak != null && currentValue >= peakValue)
                            {
                                peakValue = currentValue;
                                ResetPeakTimeout();

                                // Only the partner's timer restarts, and its own peakValue stays
                                // as it is, so both markers begin fading from this moment.
                                if (peakPartner != null) peakPartner.ResetPeakTimeout();
                            }

                            Invalidate();
                        }
                    }
                }
            }
        }

        [Category("Behavior"), DefaultValue(100), Description("The upper bound of the range this ProgressBar is working with.")]
        public int Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                // Lowering maximum below minimum pulls minimum down to it, and the value is
                // clamped into the new range: maximum 100 -> 40 with value 70 leaves value 40.
                // peakValue is not clipped here and can stay above the new maximum.
                if (maximum != value)
                {
                    maximum = value;

                    if (minimum > maximum)
                    {
                        minimum = maximum;
                    }

                    if (currentValue > maximum)
                    {
                        currentValue = maximum;
                    }

                    Invalidate();
                }
            }
        }

        [Category("Behavior"), DefaultValue(0), Description("The lower bound of the range this ProgressBar is working with.")]
        public int Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                // Raising minimum above maximum pushes maximum up to it, and a value below the new
                // minimum is raised to it. Both bounds setters write the field directly, so these
                // moves never record a peak.
                if (minimum != value)
                {
                    minimum = value;

                    if (maximum < minimum)
                    {
                        maximum = minimum;
                    }

                    if (currentValue < minimum)
                    {
                        currentValue = minimum;
                    }

                    Invalidate();
                }
            }
        }

        #endregion
        public ImageProgressBar()
        {
            // The instance is not stored, so any effect comes from its constructor alone.
            new SignatureCheck();

            // Double buffering together with user painting inside WM_PAINT lets OnPaint compose
            // every layer off-screen, without a separate background-erase pass.
            DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // This style has to be set before the transparent BackColor below; WinForms rejects a
            // transparent BackColor on a control that lacks it.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            
            BackColor = Color.Transparent;

            // The timer stays off until the first peak is recorded. Its 50 ms interval is also the
            // step added to peakElapsedMs on each tick and the lower bound for PeakFadeoutMs.
            peakTimer.Enabled = false;
            peakTimer.Interval = 50; // SET PEAK - FADE OUT - Interval
            peakTimer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// The timer belongs to this control, so it is stopped, detached from timer_Tick and
        /// disposed only on an explicit Dispose, not on the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                peakTimer.Enabled = false;
                peakTimer.Tick -= new EventHandler(timer_Tick);
                peakTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Events

        /// <summary>
        /// Paints in layers: the base painting, then the bar for the current orientation, then the
        /// peak marker on top of everything.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
	    {
            base.OnPaint(e);

            switch (Orientation)
            {
                #region Horizontal
                case ImageProgressBarStyle.horizontal:
                    // Both middle images are needed to show any indicator; if either is missing,
                    // only the track is drawn (fallback below).
                    if (imageTrackMiddle != null && imageIndicatorMiddle != null)
                    {
                        #region Simple bar
                        // Stretched layout: if any of the four caps is missing, all caps are
                        // ignored and the middle images are scaled to the whole control.
                        if (imageTrackLow == null || imageTrackHigh == null || imageIndicatorLow == null || imageIndicatorHigh == null)  // If the low or high images are null -> use simple bar
                        {
                            if (this.alwaysDrawTrack) 
                            {
                                // Draw background image completely
                                RectangleF sourceTrackAlways = new RectangleF(0, 0, imageTrackMiddle.Width, imageTrackMiddle.Height);

                                RectangleF destinationTrackAlways = new RectangleF(0, 0, Width, Height);

                                e.Graphics.DrawImage(imageTrackMiddle, destinationTrackAlways, sourceTrackAlways, GraphicsUnit.Pixel);
                            }

                            RectangleF rectImageSource = RectangleF.Empty;
                            RectangleF rectImageDestination = RectangleF.Empty;

                            // These defaults describe an empty bar. With a negative Value the
                            // indicator is skipped and endX stays at the full track width, so the
                            // remaining-track rectangles below get zero width in both directions.
                            float endX = imageTrackMiddle.Width;
                            float endDestinationX = Width;

                            if (Value >= 0)
                            {
                                // The product is computed in integers before it becomes a float:
                                // an indicator 200 px wide with Value 30 and Maximum 100 gives
                                // endX 60, and on a 400 px control endDestinationX is 60 * 400 /
                                // 200 = 120. endX counts indicator-image pixels but is also used
                                // as an offset into the track image, so both middle images are
                                // expected to have the same width.
                                endX = (imageIndicatorMiddle.Width * Value / Maximum);
                                endDestinationX = endX * ((float)Width / (float)imageIndicatorMiddle.Width);

                                // Scale progress bar
                                if (rightToLeftDrawing == false)
                                {
                                    rectImageSource = new RectangleF(0, 0, endX, imageTrackMiddle.Height);
                                    rectImageDestination = new RectangleF(0, 0, endDestinationX, Height);
                                }
                                else
                                {
                                    // Right to left takes the rightmost endX pixels of the image
                                    // and places them against the right edge of the control.
                                    rectImageSource = new RectangleF(imageTrackMiddle.Width - endX, 0, endX, imageTrackMiddle.Height);
                                    rectImageDestination = new RectangleF(Width - endDestinationX, 0, endDestinationX, Height);
                                }

                                e.Graphics.DrawImage(imageIndicatorMiddle, rectImageDestination, rectImageSource, GraphicsUnit.Pixel);
                            }

                            // Draw track image for the remaining part of the bar
                            if (alwaysDrawTrack == false)
                            {
                                RectangleF sourceTrack;
                                RectangleF destinationTrack;
                                
                                if (rightToLeftDrawing == false)
                                {
                                    // The track covers the span from the end of the indicator to
                                    // the right edge, or from the left edge to the start of the
                                    // indicator when drawing right to left.
                                    sourceTrack = new RectangleF(endX, 0, imageTrackMiddle.Width - endX, imageTrackMiddle.Height);
                                    destinationTrack = new RectangleF(endDestinationX, 0, Width - endDestinationX, Height);
                                }
                                else
                                {
                                    sourceTrack = new RectangleF(0, 0, imageTrackMiddle.Width - endX, imageTrackMiddle.Height);
                                    destinationTrack = new RectangleF(0, 0, Width - endDestinationX, Height);
                                }

                                e.Graphics.DrawImage(imageTrackMiddle, destinationTrack, sourceTrack, GraphicsUnit.Pixel);
                            }
                        }
                        #endregion

                        #region Complex bar
                        else // All low and high images are set
                        {
                            // Cap-and-tile layout, used only when all six images are set. The fill
                            // length is Width * currentValue / maximum in whole pixels.
                            // middlepixel is the length left for the tiled middle once the track
                            // caps are subtracted, while the indicator caps are drawn at their own
                            // widths.
                            int startingpixel = 0;
                            int endx = 0;
                            int pixel;

                            // 1) Determine the size for 'midle' / the main indicator bar
                            endx = this.Width * this.currentValue / this.maximum; //Range = 0..Width
                            int middlepixel = this.Width;
                            if (imageTrackLow != null) middlepixel -= imageTrackLow.Width;
                            if (imageTrackHigh != null) middlepixel -= imageTrackHigh.Width;

                            // With alwaysDrawTrack, DrawTrack(0, 0, ...) paints the full track
                            // before the indicator.
                            if (this.alwaysDrawTrack == true)
                            {
                                DrawTrack(0, 0, middlepixel, e.Graphics);
                            }

                            // Example with 20 px caps on both images and Width 300: middlepixel is
                            // 260; value 50 of 100 gives pixel 150, so the left cap takes 20, the
                            // tiled middle min(130, 260) = 130 and the right cap min(0, 20) = 0.
                            // The return of each helper call becomes the x where the next piece
                            // starts.
                            if (endx >= 0)
                            {
                                pixel = this.Width * this.currentValue / this.maximum; //Range = 0..Width
                                if (pixel >= 0)
                                {
                                    #region Start: Indicator-left - Complete draw
                                    // Pieces are drawn left to right, each cut to what is left of
                                    // pixel, so a short fill can end inside the left cap.
                                    if ((imageIndicatorLow != null) && (pixel >= 0))
                                    {
                                        int thispixel = System.Math.Min(pixel, imageIndicatorLow.Width);
                                        startingpixel = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageIndicatorLow, startingpixel, 0, thispixel, 0, false, false, 1);
                                        pixel -= thispixel;
                                    }
                                    #endregion
                                    #region Middle: Indicator-middle - Repeat
                                    if (pixel >= 0)
                                    {
                                        int tilepixel = System.Math.Min(pixel, middlepixel);
                                        startingpixel = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageIndicatorMiddle, startingpixel, 0, tilepixel, 0, true, false, 1);
                                        pixel -= tilepixel;
                                    }
                                    #endregion
                                    #region End: Indicator-right - Complete draw
                                    if ((imageIndicatorHigh != null) && (pixel >= 0))
                                    {
                                        int thispixel = System.Math.Min(pixel, imageIndicatorHigh.Width);
                                        startingpixel = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageIndicatorHigh, startingpixel, 0, thispixel, 0, false, false, 1);
                                        pixel -= thispixel;
                                    }
                                    #endregion
                                }
                            }

                            // Otherwise the track is painted after the indicator, starting where
                            // the indicator stopped; RightToLeftDrawing plays no part on this
                            // path.
                            if (alwaysDrawTrack == false)
                            {
                                DrawTrack(startingpixel, endx, middlepixel, e.Graphics);
                            }
                        }
                        #endregion
                    } 
                    #region Fall back: Draw track only
                    else
                    {
                        // Track only: the caps are drawn at their natural width and the middle is
                        // tiled over the space between them. With no middle track image the
                        // control is simply filled with BackColor, which the constructor sets to
                        // transparent.
                        if (imageTrackMiddle != null)
                        {
                            int middlepixel = this.Width;
                            if (imageTrackLow != null) middlepixel -= imageTrackLow.Width;
                            if (imageTrackHigh != null) middlepixel -= imageTrackHigh.Width;

                            int startingpixel = 0;

                            // Left image
                            if (imageTrackLow != null) startingpixel = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageTrackLow, startingpixel, 0, imageTrackLow.Width, 0, false, false, 1);
                            
                            // Middle image for stretching: Repeat
                            startingpixel = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageTrackMiddle, startingpixel, 0, middlepixel, 0, true, false, 1);

                            // Right image
                            if (imageTrackHigh != null) startingpixel = GraphicsHelper.DrawImageHorizontal(e.Graphics, imageTrackHigh, startingpixel, 0, imageTrackHigh.Width, 0, false, false, 1);
                        }
                        else
                        {
                            using (SolidBrush backBrush = new SolidBrush(this.BackColor))
                            {
                                e.Graphics.FillRectangle(backBrush, new Rectangle(0, 0, Width, Height));
                            }
                        }
                    }
                    #endregion

                    break;
                #endregion

                #region Vertical
                case ImageProgressBarStyle.vertical:
                    // Same choice of layouts as the horizontal case, with the fill growing upward
                    // from the bottom edge.
                    if (imageTrackMiddle != null && imageIndicatorMiddle != null)
                    {
                        #region Simple bar
                        if (imageTrackLow == null || imageTrackHigh == null || imageIndicatorLow == null || imageIndicatorHigh == null)  // If the low or high images are null -> use simple bar
                        {
                            if (this.alwaysDrawTrack) 
                            {
                                // Draw background image completely
                                RectangleF sourceTrackAlways = new RectangleF(0, 0, imageTrackMiddle.Width, imageTrackMiddle.Height);

                                RectangleF destinationTrackAlways = new RectangleF(0, 0, Width, Height);

                                e.Graphics.DrawImage(imageTrackMiddle, destinationTrackAlways, sourceTrackAlways, GraphicsUnit.Pixel);
                            }

                            RectangleF rectImageSource = RectangleF.Empty;
                            RectangleF rectImageDestination = RectangleF.Empty;

                            // The fill is measured upward from the bottom: an indicator 100 px
                            // tall with Value 25 and Maximum 100 gives endY 25, and on a 200 px
                            // control endDestinationY is 25 * 200 / 100 = 50, so the fill starts
                            // at y 150.
                            float endY = imageTrackMiddle.Height;
                            float endDestinationY = Height;

                            if (Value >= 0)
                            {
                                endY = (imageIndicatorMiddle.Height * Value / Maximum);
                                endDestinationY = endY * ((float)Height / (float)imageIndicatorMiddle.Height);

                                // Scale progress bar
                                rectImageSource = new RectangleF(0, imageIndicatorMiddle.Height - endY, imageTrackMiddle.Width, imageIndicatorMiddle.Height);
                                // Source and destination heights are the full image and control
                                // heights, which gives the same scale factor as endDestinationY;
                                // only the part from the fill line down falls inside the control.
                                rectImageDestination = new RectangleF(0, Height - endDestinationY, Width, Height);

                                e.Graphics.DrawImage(imageIndicatorMiddle, rectImageDestination, rectImageSource, GraphicsUnit.Pixel);
                            }

                            // Draw track image for the remaining part of the bar
                            if (alwaysDrawTrack == false)
                            {
                                // The track covers the rest, from the top edge down to the fill
                                // line; RightToLeftDrawing has no effect vertically.
                                RectangleF sourceTrack = new RectangleF(0, 0, imageTrackMiddle.Width, imageTrackMiddle.Height - endY);
                                RectangleF destinationTrack = new RectangleF(0, 0, Width, Height - endDestinationY);

                                e.Graphics.DrawImage(imageTrackMiddle, destinationTrack, sourceTrack, GraphicsUnit.Pixel);
                            }
                        }
                        #endregion

                        #region Complex bar
                        else // All low and high images are set
                        {
                            // 1) Determine the size for 'midle' / the main indicator bar
                            int endy = this.Height * this.currentValue / this.maximum; //Range = 0..Height
                            // Same layout as the horizontal one turned upward: endy and
                            // middlepixel use Height and the heights of the track caps.
                            int middlepixel = this.Height;
                            if (imageTrackLow != null) middlepixel -= imageTrackLow.Height;
                            if (imageTrackHigh != null) middlepixel -= imageTrackHigh.Height;

                            // Draw track
                            if (this.alwaysDrawTrack == true)
                            {
                                DrawTrack(0, 0, middlepixel, e.Graphics);
                            }

                            // Here startingpixel counts the filled height from the bottom instead
                            // of taking the helper's return, because each piece is placed at
                            // Height minus that running total.
                            int startingpixel = 0;
                            if (endy >= 0)
                            {
                                int pixel = this.Height * this.currentValue / this.maximum; //Range = 0..Height
                                if (pixel >= 0)
                                {
                                    #region Start: Indicator-bottom - Complete draw
                                    if ((imageIndicatorLow != null) && (pixel >= 0))
                                    {
                                        // Example with Height 300, 20 px caps and value 50 of 100:
                                        // pixel is 150; the bottom cap covers y 280..300, the 130
                                        // px tiled middle covers y 150..280, and the top cap gets
                                        // 0.
                                        int thispixel = System.Math.Min(pixel, imageIndicatorLow.Height);
                                        startingpixel = thispixel;
                                        GraphicsHelper.DrawImageVertical(e.Graphics, imageIndicatorLow, 0, this.Height - thispixel, thispixel, 0, false, false, 1);
                                        pixel -= thispixel;
                                    }
                                    #endregion
                                    #region Middle: Indicator-middle - Repeat
                                    if (pixel >= 0)
                                    {
                                        int tilepixel = System.Math.Min(pixel, middlepixel);
                                        startingpixel += tilepixel;
                                        GraphicsHelper.DrawImageVertical(e.Graphics, imageIndicatorMiddle, 0, this.Height - startingpixel, tilepixel, 0, true, false, 1);
                                        pixel -= tilepixel;
                                    }
                                    #endregion
                                    #region End: Indicator-top - Complete draw
                                    if ((imageIndicatorHigh != null) && (pixel >= 0))
                                    {
                                        int thispixel = System.Math.Min(pixel, imageIndicatorHigh.Height);
                                        startingpixel += thispixel;
                                        GraphicsHelper.DrawImageVertical(e.Graphics, imageIndicatorHigh, 0, this.Height - startingpixel, thispixel, 0, false, false, 1);
                                        pixel -= thispixel;
                                    }
                                    #endregion
                                }
                            }
                            // startingpixel and endy are both heights from the bottom here, which
                            // is how DrawTrack's vertical branch reads them.
                            if (alwaysDrawTrack == false)
                            {
                                // The track starts at the top edge of the filled area, measured
                                // from the bottom of the control.
                                DrawTrack(startingpixel, endy, middlepixel, e.Graphics);
                            }
                        }
                        #endregion
                    } 
                    #region Fall back: Draw track only
                    else
                    {
                        // Drawn from the top down, so the high cap comes first and each helper
                        // return is the y used for the next piece, leaving the low cap at the
                        // bottom.
                        if (imageTrackMiddle != null)
                        {
                            int middlepixel = this.Height;
                            if (imageTrackLow != null) middlepixel -= imageTrackLow.Height;
                            if (imageTrackHigh != null) middlepixel -= imageTrackHigh.Height;

                            int startingpixel = 0;
                            // Top image
                            if (imageTrackHigh != null) startingpixel = GraphicsHelper.DrawImageVertical(e.Graphics, imageTrackHigh, 0, startingpixel, imageTrackHigh.Height, 0, false, false, 1);
                            // Middle image for stretching: Repeat
                            startingpixel = GraphicsHelper.DrawImageVertical(e.Graphics, imageTrackMiddle, 0, startingpixel, middlepixel, 0, true, false, 1);
                            // Bottom image
                            if (imageTrackLow != null) startingpixel = GraphicsHelper.DrawImageVertical(e.Graphics, imageTrackLow, 0, startingpixel, imageTrackLow.Height, 0, false, false, 1);
                        }
                        else
                        {
                            using (SolidBrush backBrush = new SolidBrush(this.BackColor))
                            {
                                e.Graphics.FillRectangle(backBrush, new Rectangle(0, 0, this.Width, this.Height));
                            }
                        }
                    }
                    #endregion

                    break;
                #endregion
            }

            #region Peak (drawn on top of everything else)
            // The marker needs a peak image, a held peak above zero (-1 means none, so a peak at 0
            // is never shown) and an opacity set by at least one timer tick.
            if (imagePeak != null && peakValue > 0 && peakOpacity > 0)
            {
                #region HORIZONTAL BAR

                if (orientation == ImageProgressBarStyle.horizontal)
                {
                    // Horizontal: a peak image 200 px wide, peakValue 75, Maximum 100 and peakSize
                    // 4 give endpixel 150 - 2 = 148. Right to left mirrors the value first (100 -
                    // 75 = 25, so 50 - 2 = 48). The same x is used for rectDest and rectSrc, so
                    // the peak image maps one to one onto the control.
                    int endx = peakValue;
                    if (rightToLeftDrawing) endx = Maximum - peakValue;

                    int endpixel = imagePeak.Width * endx / Maximum;
                    endpixel -= peakSize / 2;
                    Rectangle rectDest = new Rectangle(endpixel, 0, peakSize, imagePeak.Height);
                    Rectangle rectSrc = new Rectangle(endpixel, 0, peakSize, Height);

                    GraphicsHelper.DrawImageAlpha(e.Graphics, imagePeak, rectDest, rectSrc, peakOpacity);
                }

                #endregion
                #region VERTICAL BAR

                else
                {
                    // Vertical: a peak image 100 px tall, peakValue 75, Maximum 100 and peakSize 4
                    // give endpixel 73, so rectDest starts at y 100 - 73 = 27; on a 100 px control
                    // rectSrc starts at y 100 * (1 - 0.75) = 25.
                    int endy = peakValue;

                    int endpixel = imagePeak.Height * endy / Maximum;
                    endpixel -= peakSize / 2;

                    Rectangle rectDest = new Rectangle(0, imagePeak.Height - endpixel, imagePeak.Width, this.peakSize);
                    Rectangle rectSrc = new Rectangle(0, (int)(Height * (1.0d - ((double)endy / (double)Maximum))), Width, this.peakSize);

                    GraphicsHelper.DrawImageAlpha(e.Graphics, imagePeak, rectDest, rectSrc, peakOpacity);
                }
                #endregion
            }
            #endregion
	    }

        /// <summary>
        /// Paints the cap-and-tile track from startingPosition onward. startingPosition is where
        /// the indicator stopped (an x, or a height from the bottom), progressSize is the filled
        /// length used only to test whether anything is left, and sizeMiddle is OnPaint's middle
        /// length. Each piece draws only the part of its slot that lies beyond the current
        /// position, so passing (0, 0) draws the whole track.
        /// </summary>
        private void DrawTrack(int startingPosition, int progressSize, int sizeMiddle, Graphics graphics)
        {
            switch (Orientation)
            {
                #region Horizontal

                case ImageProgressBarStyle.horizontal:
                    
                    // A full bar, where progressSize reaches Width, leaves nothing to paint.
                    int remainingSpace = Width - progressSize;
                    int remainingSpaceTrack = 0;
                    if (remainingSpace <= remainingSpaceTrack)
                    {
                        break;
                    }

                    #region Track-left

                    // Track: Left - part of track drawn during bar (e.g. green) that is not overlapping with bar
                    if (imageTrackLow != null)
                    {
                        // Only the uncovered tail of the left cap is drawn, taken from the same
                        // offset in the image: with a 20 px cap and startingPosition 8, 12 px are
                        // drawn from source x 20 - 12 = 8.
                        remainingSpaceTrack = imageTrackLow.Width - startingPosition;
                        if (remainingSpaceTrack > 0)
                        {
                            remainingSpaceTrack = System.Math.Min(remainingSpaceTrack, imageTrackLow.Width);
                            startingPosition = GraphicsHelper.DrawImageHorizontal(graphics, imageTrackLow, startingPosition, 0, remainingSpaceTrack, imageTrackLow.Width - remainingSpaceTrack, false, false, 1);
                            remainingSpace -= remainingSpaceTrack;
                        }
                    }
                    #endregion

                    #region Track-middle

                    // Track: Middle - Repeat of the indicator - but this time the width/pixels is already known
                    if (ImageTrackMiddle != null)
                    {
                        // The middle slot ends at the low cap width plus sizeMiddle. For example,
                        // 20 + 260 = 280 with startingPosition 150 leaves 130 px tiled from x 150,
                        // and never more than sizeMiddle.
                        remainingSpaceTrack = sizeMiddle;
                        if (imageTrackLow != null) remainingSpaceTrack += imageTrackLow.Width;

                        remainingSpaceTrack -= startingPosition;
                        if (remainingSpaceTrack > 0)
                        {
                            remainingSpaceTrack = System.Math.Min(remainingSpaceTrack, sizeMiddle);
                            startingPosition = GraphicsHelper.DrawImageHorizontal(graphics, ImageTrackMiddle, startingPosition, 0, remainingSpaceTrack, 0, true, false, 1);
                            remainingSpace -= remainingSpaceTrack;
                        }
                    }

                    #endregion

                    #region Track-right

                    // Track: Right - Complete copy without repeats
                    if (imageTrackHigh != null)
                    {
                        // The right cap's slot ends at the full track length. Once the position
                        // has reached 280 in the example, 20 + 260 - 280 + 20 = 20 draws the whole
                        // cap, while a position inside the cap, such as 290, draws only its right
                        // 10 px from source x 10.
                        remainingSpaceTrack = imageTrackHigh.Width + sizeMiddle - startingPosition;
                        if (imageTrackLow != null) remainingSpaceTrack += imageTrackLow.Width;
                        if (remainingSpaceTrack > 0)
                        {
                            remainingSpaceTrack = System.Math.Min(remainingSpaceTrack, imageTrackHigh.Width);
                            startingPosition = GraphicsHelper.DrawImageHorizontal(graphics, imageTrackHigh, startingPosition, 0, remainingSpaceTrack, imageTrackHigh.Width - remainingSpaceTrack, false, false, 1);
                            remainingSpace -= remainingSpaceTrack;
                        }
                    }
                    #endregion
                        break;
                #endregion

                #region Vertical

                case ImageProgressBarStyle.vertical:

                    // Vertical positions are heights measured from the bottom: drawn tracks how
                    // far up painting has reached, and each piece is placed at y = Height - drawn
                    // - its length.
                    int height = Height - progressSize;
                    int drawn = startingPosition;
                    if (height <= 0)
                    {
                        break;
                    }
                    #region Track-bottom

                    if (imageTrackLow != null)
                    {
                        // Bottom cap: with a 20 px cap and 5 px already filled, the remaining 15
                        // px go to y Height - 20 and come from the top 15 rows of the cap image
                        // (source 20 - 5 - 15 = 0).
                        int remainingImageSpaceBottom = imageTrackLow.Height - startingPosition;
                        if (remainingImageSpaceBottom > 0)
                        {
                            remainingImageSpaceBottom = System.Math.Min(remainingImageSpaceBottom, imageTrackLow.Height);
                            int destination = Height - drawn - remainingImageSpaceBottom;
                            int source = imageTrackLow.Height - drawn - remainingImageSpaceBottom;
                            GraphicsHelper.DrawImageVertical(graphics, imageTrackLow, 0, destination,
                                remainingImageSpaceBottom, source, false, false, 1);
                            height -= remainingImageSpaceBottom;
                            drawn += remainingImageSpaceBottom;
                        }
                    }
                    #endregion

                    #region Track-middle

                    if (imageTrackMiddle != null)
                    {
                        // The middle slot ends at the low cap height plus sizeMiddle, measured
                        // from the bottom, and the drawn length never exceeds sizeMiddle.
                        int remainingImageSpaceMiddle = sizeMiddle - drawn;

                        if (imageTrackLow != null)
                        {
                            remainingImageSpaceMiddle += imageTrackLow.Height;
                        }
                        if (remainingImageSpaceMiddle > 0)
                        {
                            remainingImageSpaceMiddle = System.Math.Min(remainingImageSpaceMiddle, sizeMiddle);
                            startingPosition = GraphicsHelper.DrawImageVertical(graphics, imageTrackMiddle, 0, Height - drawn - remainingImageSpaceMiddle, remainingImageSpaceMiddle, 0, true, false, 1);
                            height -= remainingImageSpaceMiddle;
                            drawn += remainingImageSpaceMiddle;
                        }
                    }
                    #endregion

                    #region Track-top

                    if (imageTrackHigh != null)
                    {
                        // The top cap's slot ends at the full track height; the remainder is
                        // limited to the cap's height and placed directly above what has been
                        // drawn.
                        int remainingImageSpaceTop = imageTrackHigh.Height + sizeMiddle - drawn;
                        if (imageTrackLow != null) remainingImageSpaceTop += imageTrackLow.Height;
                        if (remainingImageSpaceTop > 0)
                        {
                            remainingImageSpaceTop = System.Math.Min(remainingImageSpaceTop, imageTrackHigh.Height);
                            GraphicsHelper.DrawImageVertical(graphics, imageTrackHigh, 0, Height - drawn - remainingImageSpaceTop,
                                remainingImageSpaceTop, imageTrackHigh.Height - drawn - remainingImageSpaceTop, false, false, 1);
                            height -= remainingImageSpaceTop;
                        }
                    }
                    #endregion

                        break;
                #endregion
            }

        }

        #region Peak helper functions
        /// <summary>
        /// Resets the peak timer - used if the control + the secondary peak control should be maintained in sync
        /// </summary>
        public void ResetPeakTimeout()
        {
            // Toggling Enabled restarts the tick countdown, and elapsed time is cleared; the first
            // tick afterwards sets opacity back to 1. peakValue is left alone, so a partner bar
            // keeps showing its own peak.
            if (this.peakTimer != null)
            {
                this.peakTimer.Enabled = false;
                this.peakElapsedMs = 0;
                this.peakTimer.Enabled = true;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Forms timer ticks run on the UI thread. Opacity is computed before the elapsed time
            // advances, so with the default 1000 ms the ticks give 1.0, 0.95, ... 0.05. When the
            // elapsed time reaches 1000 the timer stops and peakValue becomes -1, which hides the
            // marker even though peakOpacity keeps its last value.
            this.peakOpacity = 1.0f - (float)this.peakElapsedMs / peakFadeoutMs;

            Invalidate();

            this.peakElapsedMs += this.peakTimer.Interval;

            if (this.peakElapsedMs >= this.peakFadeoutMs)
            {
                this.peakTimer.Enabled = false;
                this.peakValue = -1;
            }
        }
        #endregion
        #endregion
    }

}
