/*
 * Draws a panel whose background is one fill colour: a rounded rectangle when the radius is above
 * zero, a plain rectangle otherwise. The inherited background colour is fixed to transparent and
 * its setter discards values, so only the fill shape shows over the parent. A single brush holds
 * the fill colour; it is replaced when the colour changes and disposed with the panel.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace Obvoto.BaseClasses.UI
{
	public class RoundedRectanglePanel : System.Windows.Forms.Panel
	{
		#region Private Fields 

		private int _cornerRadius = 5;

		private Color _rectColor = Color.Black;
		private System.Drawing.Brush _rectBrush = new SolidBrush(Color.Black);
		#endregion 
		
		#region Constructors 

		public RoundedRectanglePanel()
		{
		new Obvoto.BaseClasses.Signature.SignatureCheck();
			DoubleBuffered = true;
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true );
			SetStyle( ControlStyles.AllPaintingInWmPaint, true );
			
			// This is set through base because the hidden BackColor setter below ignores every
			// value.
			base.BackColor = Color.Transparent;
		}
		
		#endregion 
		
		#region Public Properties

		[DefaultValue(5)]
		[Category("Rounded rectangle")]
		[Description("Corner radius")]
		public int CornerRadius
		{
			get
			{
				return _cornerRadius;
			}
			set
			{
				if(_cornerRadius != value)
				{
					_cornerRadius = value;
					// Invalidate makes the next paint redraw the shape with the new radius.
					Invalidate();
				}
			}
		}
		
		[DefaultValue(typeof(Color), "Black")]
		[Category("Rounded rectangle")]
		[Description("Rectangle fill color")]
		public Color RectangleColor
		{
			get
			{
				return _rectColor;
			}
			set
			{
				if(_rectColor != value)
				{
					_rectColor = value;
					
					if(_rectBrush != null)
					{
						_rectBrush.Dispose();
						_rectBrush = null;
					}
					
					_rectBrush = new SolidBrush(_rectColor);
					Invalidate();
				}
			}
		}

		[Browsable(false)]
		public new Color BackColor
		{
			get{return base.BackColor;}
			set{}
		}



		#endregion 
		
		#region Override Methods 

		protected override void Dispose(bool disposing)
		{
			if(disposing && _rectBrush != null)
			{
				_rectBrush.Dispose();
				_rectBrush = null;
			}
			base.Dispose(disposing);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The base paint runs first, so the transparent background is drawn before the fill
			// covers it.
			base.OnPaintBackground(e);

			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			
			GraphicsPath path;
			
			if(_cornerRadius > 0)
			{
				path = (GraphicsHelper.CreateRoundedCorners(ClientRectangle, _cornerRadius));
				e.Graphics.FillPath(_rectBrush, path);
				// The path is built again on every paint and disposed right after the fill.
				path.Dispose();
			}else
				e.Graphics.FillRectangle(_rectBrush, ClientRectangle);			
		}

		#endregion 
	}
}
