/*
 * Draws a horizontal timeline strip from a row of caller-supplied images, with a trimmed region at
 * each end and one vertical marker line. The position and trim properties hold percentages of the
 * control's width, and each setter stores its value and repaints. OnPaint turns those percentages
 * into pixel widths and lays the images out from left to right. Setting any image, or resizing the
 * control, runs UpdateHeight, which sets the control's height to that of its tallest image.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Obvoto.BaseClasses.UI
{
	public class TimelineBar : Control
	{
		#region ** properties

		/// <summary>
		/// The current position, in percent, from 0 to 100.
		/// </summary>
		[Category("Position"), DefaultValue(0d), Description("Current position as percentage value")]
		public double CurrentPositionPercent
		{
			get { return _currentPositionPercent ; }
			set
			{
				// ignore if same value
				if (_currentPositionPercent == value)
					return;

				// update state
				_currentPositionPercent = value;
				// Invalidate(true) also repaints child controls, while the colour and line-flag
				// setters below only invalidate this control.
				Invalidate(true);
			}
		}

		/// <summary>
		/// The position of the begin trim.
		/// </summary>
		[Category("Trim"), DefaultValue(0d), Description("Trim before")]
		public double TrimBeforeEndPercent
		{
			// Percentage of the width, measured from the left edge, where the leading trimmed
			// region ends; 0 means no leading region.
			get { return _trimBeforeEndPercent ; }
			set
			{
				// ignore if same value
				if (_trimBeforeEndPercent == value)
					return;

				// update state
				_trimBeforeEndPercent = value;
				Invalidate(true);
			}
		}

		/// <summary>
		/// Determines if the begin trim is selected or not.
		/// </summary>
		[Category("Trim"), DefaultValue(false), Description("Trim before selected")]
		public bool TrimBeforeSelected
		{
			get { return _trimBeforeSelected ; }
			set
			{
				// ignore if same value
				if (_trimBeforeSelected == value)
					return;

				// update state
				_trimBeforeSelected = value;
				Invalidate(true);
			}
		}

		/// <summary>
		/// The position of the end trim.
		/// </summary>
		[Category("Trim"), DefaultValue(0d), Description("Trim after")]
		public double TrimAfterBeginPercent
		{
			// Percentage of the width where the trailing trimmed region begins; 100 means no
			// trailing region.
			get { return _trimAfterBeginPercent ; }
			set
			{
				// ignore if same value
				if (_trimAfterBeginPercent == value)
					return;

				// update state
				_trimAfterBeginPercent = value;
				Invalidate(true);
			}
		}

		/// <summary>
		/// Determines if the end trim is selected or not.
		/// </summary>
		[Category("Trim"), DefaultValue(false), Description("Trim after selected")]
		public bool TrimAfterSelected
		{
			get { return _trimAfterSelected ; }
			set
			{
				// ignore if same value
				if (_trimAfterSelected == value)
					return;

				// update state
				_trimAfterSelected = value;
				Invalidate(true);
			}
		}


		/// <summary>
		/// Draw an additional line at the current position.
		/// </summary>
		[Category("Drawing"), DefaultValue(true), Description("Draw an additional line for the current position")]
		public bool DrawCurrentPositionLine
		{
			get { return _drawCurrentPositionLine ; }
			set
			{
				// ignore if same value
				if (_drawCurrentPositionLine == value)
					return;

				// update state
				_drawCurrentPositionLine = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The color of the line for the current position.
		/// </summary>
		[Category("Drawing"), DefaultValue(typeof(System.Drawing.Color), "137,137,137"), Description("Color of the line for the current position")]
		public System.Drawing.Color CurrentPositionLineColor
		{
			get { return _currentPositionLineColor ; }
			set
			{
				// ignore if same value
				if (_currentPositionLineColor == value)
					return;

				// update state
				_currentPositionLineColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Draw an additional line for the selected trimming range.
		/// </summary>
		[Category("Drawing"), DefaultValue(true), Description("Draw an additional line for the current selected trimming range")]
		public bool DrawTrimLine
		{
			get { return _drawTrimLine ; }
			set
			{
				// ignore if same value
				if (_drawTrimLine == value)
					return;

				// update state
				_drawTrimLine = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The color of the line for the selected trimming range.
		/// </summary>
		[Category("Drawing"), DefaultValue(typeof(System.Drawing.Color), "233,28,0"), Description("Color of the line for the current selected trimming range")]
		public System.Drawing.Color TrimLineColor
		{
			get { return _trimLineColor ; }
			set
			{
				// ignore if same value
				if (_trimLineColor == value)
					return;

				// update state
				_trimLineColor = value;
				Invalidate();
			}
		}


		[Category("Images"), DefaultValue(null), Description("Slider left")]
		public System.Drawing.Image ImageSliderLeft
		{
			get { return _imageSliderLeft; }
			set
			{
				// The image setters have no equality check, so every assignment re-runs
				// UpdateHeight and repaints, even with the same image.
				_imageSliderLeft = value;
				UpdateHeight();
				base.Invalidate(true);
			}
		}

		[Category("Images"), DefaultValue(null), Description("Slider middle left")]
		public System.Drawing.Image ImageSliderMiddleLeft
		{
			get { return _imageSliderMiddleLeft; }
			set
			{
				_imageSliderMiddleLeft = value;
				UpdateHeight();
				base.Invalidate(true);
			}
		}

		[Category("Images"), DefaultValue(null), Description("Slider middle")]
		public System.Drawing.Image ImageSliderMiddle
		{
			get { return _imageSliderMiddle; }
			set
			{
				_imageSliderMiddle = value;
				UpdateHeight();
				base.Invalidate(true);
			}
		}

		[Category("Images"), DefaultValue(null), Description("Slider middle right")]
		public System.Drawing.Image ImageSliderMiddleRight
		{
			get { return _imageSliderMiddleRight; }
			set
			{
				_imageSliderMiddleRight = value;
				UpdateHeight();
				base.Invalidate(true);
			}
		}

		[Category("Images"), DefaultValue(null), Description("Slider right")]
		public System.Drawing.Image ImageSliderRight
		{
			get { return _imageSliderRight; }
			set
			{
				_imageSliderRight = value;
				UpdateHeight();
				base.Invalidate(true);
			}
		}

		[Category("Images"), DefaultValue(null), Description("Trim marker")]
		public System.Drawing.Image ImageSliderTrim
		{
			get { return _imageSliderTrim; }
			set
			{
				_imageSliderTrim = value;
				UpdateHeight();
				base.Invalidate(true);
			}
		}

		[Category("Images"), DefaultValue(null), Description("Trim marker (Selected)")]
		public System.Drawing.Image ImageSliderTrimSelected
		{
			get { return _imageSliderTrimSelected; }
			set
			{
				_imageSliderTrimSelected = value;
				UpdateHeight();
				base.Invalidate(true);
			}
		}

		#endregion

		private double _currentPositionPercent = 0;
		private double _trimBeforeEndPercent = 0;
		/// <summary>
		/// With these defaults both trimmed regions are empty: begin is 0, and end is (int)(0 +
		/// 0.5), which is 0.
		/// </summary>
		private double _trimAfterBeginPercent = 100;
		private bool _drawCurrentPositionLine = true;
		private Color _currentPositionLineColor = Color.FromArgb(137, 137, 137);
		private bool _drawTrimLine = true;
		private Color _trimLineColor = Color.FromArgb(233, 28, 0);
		private Image _imageSliderLeft = null;
		private Image _imageSliderMiddleLeft = null;
		private Image _imageSliderMiddle = null;
		private Image _imageSliderMiddleRight = null;
		private Image _imageSliderRight = null;
		private Image _imageSliderTrim = null;
		private Image _imageSliderTrimSelected = null;
		/// <summary>
		/// The selection flags choose which trim image is drawn for each end and which trim
		/// boundary gets the trim line.
		/// </summary>
		private bool _trimBeforeSelected = false;
		private bool _trimAfterSelected = false;

		public TimelineBar()
		{
			new Obvoto.BaseClasses.Signature.SignatureCheck();

			//	Set up the control
			SetStyle(ControlStyles.UserPaint
					| ControlStyles.AllPaintingInWmPaint
					| ControlStyles.OptimizedDoubleBuffer,
				true);
		}

		protected override void OnHandleDestroyed(System.EventArgs e)
		{
			base.OnHandleDestroyed(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// savedX stays -1 unless a selected trim image is drawn, and any value that is not
			// above 0 suppresses the trim line.
			int savedX = -1;
			int x = 0;
			// Draw images
			int y = 0;
			int width;
			int fixedWidth = 0;

			int begin = (int)(Width * _trimBeforeEndPercent / 100.0);
			// end is measured back from the right edge, and the added 0.5 rounds to the nearest
			// pixel, so with Width 400 and TrimAfterBeginPercent 90, end is (int)(40 + 0.5) = 40.
			int end = (int)(Width * (100.0 - _trimAfterBeginPercent) / 100.0 + 0.5);

			//	Sum up the width of the parts that always draw
			if (ImageSliderLeft != null)
			{
				// The end caps sit inside the trimmed widths, so a nonzero region shrinks by the
				// cap's width and can go negative if the cap is wider, while a zero region stays 0
				// and draws nothing.
				if (begin > 0)
					begin -= ImageSliderLeft.Width;

				fixedWidth += ImageSliderLeft.Width;
			}
			if (ImageSliderRight != null)
			{
				if (end > 0)
					end -= ImageSliderRight.Width;

				fixedWidth += ImageSliderRight.Width;
			}
			// The middle-left joint is counted under the same conditions as its drawing below, so
			// the middle strip's width leaves exactly enough room for it.
			if (ImageSliderMiddleLeft != null && begin > 0 && _trimBeforeEndPercent <= 100.0)
				fixedWidth += ImageSliderMiddleLeft.Width;
			if (ImageSliderMiddleRight != null && end > 0 && 100.0 - _trimAfterBeginPercent <= 100)
				fixedWidth += ImageSliderMiddleRight.Width;

			// The middle strip takes the remaining width: with Width 400, begin and end 40, caps 8
			// wide and joints 4 wide, begin and end become 32, fixedWidth is 24, and width is 400
			// - 32 - 32 - 24 = 312, so all the pieces add up to 400.
			width = Width - begin - end - fixedWidth;
			// x takes the value returned by each draw call and is passed to the next call, so the
			// pieces are drawn in order from left to right.
			if (ImageSliderLeft != null)
				x = GraphicsHelper.DrawImageHorizontal(e.Graphics, ImageSliderLeft,
													x, y, ImageSliderLeft.Width,
													0, false, false, 1.0f);

			if (begin > 0)
			{
				// If the chosen trim image is null, the leading region is skipped and x does not
				// move past it.
				Image ImageToBeUsed = TrimBeforeSelected ? ImageSliderTrimSelected : ImageSliderTrim;

				if (ImageToBeUsed != null)
				{
					x = GraphicsHelper.DrawImageHorizontal(e.Graphics, ImageToBeUsed,
														x, y, begin, 0, true, true, 1.0f);

					// After the leading trim is drawn, x is its right edge, which is the boundary
					// the trim line marks.
					if (TrimBeforeSelected)
						savedX = x;
				}
				if (ImageSliderMiddleLeft != null && _trimBeforeEndPercent <= 100.0)
					x = GraphicsHelper.DrawImageHorizontal(e.Graphics, ImageSliderMiddleLeft,
														x, y, ImageSliderMiddleLeft.Width,
														0, false, false, 1.0f);
			}

			// The middle strip is drawn on every paint, even when both trimmed regions are empty.
			x = GraphicsHelper.DrawImageHorizontal(e.Graphics, ImageSliderMiddle,
													x, y, width,
													0, true, true, 1.0f);

			if (end > 0)
			{
				if (ImageSliderMiddleRight != null && 100.0 - _trimAfterBeginPercent <= 100.0)
					x = GraphicsHelper.DrawImageHorizontal(e.Graphics, ImageSliderMiddleRight,
														x, y, ImageSliderMiddleRight.Width,
														0, false, false, 1.0f);

				Image ImageToBeUsed = TrimAfterSelected ? ImageSliderTrimSelected : ImageSliderTrim;

				if (ImageToBeUsed != null)
				{
					// The trailing boundary is saved one pixel left of where the trailing trim
					// image starts.
					if (TrimAfterSelected)
						savedX = x - 1;

					x = GraphicsHelper.DrawImageHorizontal(e.Graphics, ImageToBeUsed,
														x, y, end, 0, true, true, 1.0f);
				}
			}

			if (ImageSliderRight != null)
				x = GraphicsHelper.DrawImageHorizontal(e.Graphics, ImageSliderRight,
														x, y, ImageSliderRight.Width,
														0, false, false, 1.0f);

			Pen pen = null;

			// A drawn trim line takes the place of the position line, and the position line only
			// appears when no selected trim boundary was saved.
			if (DrawTrimLine && savedX > 0)
			{
				pen = new Pen(TrimLineColor);

				e.Graphics.DrawLine(pen, new Point(savedX, 0),
										new Point(savedX, this.Bottom));
			}
			else if (DrawCurrentPositionLine)
			{
				pen = new Pen(CurrentPositionLineColor);

				// The position line is placed at a fraction of the full width, for example 25
				// percent of a 200-pixel control puts it at x 50, without taking the cap widths
				// into account.
				int pos = (int)(Width * _currentPositionPercent / 100.0);

				e.Graphics.DrawLine(pen, new Point(pos, 0),
										new Point(pos, this.Bottom));
			}

			// At most one pen is created per paint, and it is disposed here whichever branch
			// created it.
			if (pen != null)
			{
				pen.Dispose();
				pen = null;
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Resizing puts the height back to that of the tallest image, so while any image is
			// set, a height set from outside does not last.
			UpdateHeight();
		}

		private void UpdateHeight()
		{
			Image[] a_img = new Image[] {
					this.ImageSliderLeft,
					this.ImageSliderMiddleLeft,
					this.ImageSliderMiddle,
					this.ImageSliderMiddleRight,
					this.ImageSliderRight,
					this.ImageSliderTrim,
					this.ImageSliderTrimSelected
				};

			int height = -1;

			foreach (Image img in a_img)
			{
				if (img != null) {
					if (img.Height > height)
						height = img.Height;
				}
			}

			// When no image is set, height stays -1 and the control keeps its current height.
			if (height <= 0)
				return;

			// The comparison stops a loop: setting Height raises OnSizeChanged again, which calls
			// this method, but on that call the heights already match and nothing changes.
			if (height != this.Height)
				this.Height = height;
		}
	}
}
