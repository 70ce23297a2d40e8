using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;


namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	/// A Control that shows path names like Explorer, with jump links.
	/// </summary>
	[DefaultProperty("Path")]							// show most important property as default
	public class PathBreadCrumbControl : Control
	{
		#region ** fields

		/// <summary>
		/// Kept without a trailing backslash by the Path setter, except a lone leading one at index
		/// 0, which stays.
		/// </summary>
		string _path = "" ;
		/// <summary>
		/// Rebuilt by updatePathInfos. The first and last entries are kept when cropping, and a
		/// replacement entry goes in at index 1.
		/// </summary>
		List<Breadcrumb> _breadcrumbs = new List<Breadcrumb>() ;
		string _replacementString = "..." ;
		Color _arrowColor = Color.FromArgb(90, 90, 90) ;

		#endregion

		#region ** properties

		/// <summary>
		/// Path to show.
		/// </summary>
		[Category("Path"), Description("Folder or file path")]
		[DefaultValue("")]
		public string Path
		{
			// get the path
			get { return _path ; }

			// set the path
			set
			{
				// exit if nothing changed
				if (_path == value)
					return ;

				// get the last index of the seperator
				int last = value.LastIndexOf('\\') ;

				// trailing seperator? strip it
				if ((last > 0) && (last == value.Length - 1))
					_path = value.Remove(last) ;
				else
					_path = value ;

				// update path infos
				updatePathInfos() ;

				// redraw ourself
				Invalidate() ;
			}
		}

		/// <summary>
		/// Color of the arrows between the path elements.
		/// </summary>
		[Category("Path"), Description("Color of the arrows")]
		[DefaultValue("90;90;90")]
		public Color ArrowColor
		{
			// get the color of the arrows
			get { return _arrowColor ; }

			// set the arrow color
			set
			{
				// exit if the color did not change
				if (_arrowColor == value)
					return ;

				// store new color and invalidate ourself
				_arrowColor = value ;
				this.Invalidate() ;
			}
		}


		/// <summary>
		/// The signal sting when space is too tight.
		/// </summary>
		[Category("Path"), Description("String to show if the control is to small")]
		[DefaultValue("...")]
		public string ReplacementString
		{
			// get the replacement string
			get { return _replacementString ; }

			// set the new string
			set
			{
				// exit if nothing changed
				if (value == this._replacementString)
					return ;

				// update internal string, update path and invalidate ourself
				this._replacementString = value ;
				// The replacement text's measured width takes part in cropping, so the layout must
				// be rebuilt, not only repainted.
				updatePathInfos() ;
				Invalidate() ;
			}
		}

		#endregion

		#region ** construct / destruct

		/// <summary>
		/// ctor.
		/// </summary>
		public PathBreadCrumbControl() : base()
		{

			// Constructed only for its side effects; the instance is discarded.
			new Obvoto.BaseClasses.Signature.SignatureCheck();

			// set styles
			SetStyle(ControlStyles.UserPaint |
						ControlStyles.SupportsTransparentBackColor |
						ControlStyles.AllPaintingInWmPaint |
						ControlStyles.OptimizedDoubleBuffer, true) ;
		}

		#endregion

		#region ** overrides

		/// <summary>
		/// Called when the control has been created.
		/// </summary>
		protected override void OnCreateControl()
		{
			// do basic stuff
			base.OnCreateControl();

			// update path infos
			updatePathInfos() ;
		}


		/// <summary>
		/// Paint the complete control.
		/// </summary>
		/// <param name="e">Event parameters containing all neccessary objects for painting.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// get the graphics object
			Graphics g = e.Graphics ;

			// enable antialiasing
			g.SmoothingMode = SmoothingMode.AntiAlias ;

			// enable interpolation
			e.Graphics.InterpolationMode = InterpolationMode.HighQualityBilinear ;

			// create brushes
			Brush arrowBrush = new SolidBrush(_arrowColor) ;
			// The arrow brush stays in use across the whole loop, so both brushes are disposed
			// only after every crumb is drawn.
			Brush textBrush = new SolidBrush(this.ForeColor) ;

			// loop all breadcrumb parts
			foreach (Breadcrumb breadcrumb in _breadcrumbs)
			{
				// draw icon (if any)
				if (breadcrumb.Icon != null)
					e.Graphics.DrawIcon(breadcrumb.Icon, breadcrumb.IconBounds) ;

				// draw string
				e.Graphics.DrawString(breadcrumb.Description, this.Font, textBrush, breadcrumb.DescriptionBounds) ;

				// create path points
				Point[] points = new Point[3] ;

				// add arrow points
				points[0] = new Point(breadcrumb.ArrowBounds.Left, breadcrumb.ArrowBounds.Top) ;
				// The triangle points right: two corners on the left edge, with the tip at the
				// right edge's vertical middle.
				points[1] = new Point(breadcrumb.ArrowBounds.Left, breadcrumb.ArrowBounds.Bottom) ;
				points[2] = new Point(breadcrumb.ArrowBounds.Right, breadcrumb.ArrowBounds.Top + (breadcrumb.ArrowBounds.Height / 2)) ;

				// draw the arrow
				e.Graphics.FillPolygon(arrowBrush, points) ;
			}

			// destroy brushes
			textBrush.Dispose() ;
			arrowBrush.Dispose() ;
		}


		/// <summary>
		/// The size of the control changes.
		/// </summary>
		/// <param name="e">Event parameters.</param>
		protected override void OnSizeChanged(System.EventArgs e)
		{
			// do default stuff
			base.OnSizeChanged(e);

			// update the path infos
			updatePathInfos() ;

			// redraw ourself
			this.Invalidate() ;
		}


		/// <summary>
		/// The mouse is moved.
		/// </summary>
		/// <param name="e">Event parameters containing the mouse position.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// call base
			base.OnMouseMove(e);

			// check ever breadcrumb
			foreach (Breadcrumb breadcrumb in _breadcrumbs)
			{
				// do we match the Icon or Desc. Bounds?
				if (	(breadcrumb.IconBounds.Contains(e.Location)) ||
						(breadcrumb.DescriptionBounds.Contains(e.Location)))
				{
					// use hand-cursor
					this.Cursor = Cursors.Hand ;

					// and exit
					return ;
				}
			}

			// no element was hovered, use default cursor
			if (this.Cursor != Cursors.Default)
				this.Cursor = Cursors.Default ;
		}

		/// <summary>
		/// Clicking an icon or label opens the crumb's DestinationPath through the shell. A failed
		/// start is swallowed, so a bad path does nothing.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);

			foreach (Breadcrumb breadcrumb in _breadcrumbs)
			{
				if (	(breadcrumb.IconBounds.Contains(e.Location)) ||
					(breadcrumb.DescriptionBounds.Contains(e.Location)))
				{
					try
					{
						// A crumb only has a destination if it came from a real path. The inserted
						// replacement crumb keeps an empty DestinationPath.
						Process.Start(breadcrumb.DestinationPath);
						return;
					}
					catch (Exception)
					{
						return ;
					}
				}
			}

		}

		#endregion

		#region ** path info stuff

		/// <summary>
		/// Update internal path infos.
		/// </summary>
		void updatePathInfos()
		{
			// control not created yet?
			if (!this.Created)
				return ;

			// clear all path infos
			if (_breadcrumbs != null)
				_breadcrumbs.Clear() ;

			// is the path a directory?
			bool isDirectory = Directory.Exists(_path) ;

			// a directory
			if (isDirectory)
			{
				// split the path at the directory seperator
				string[] substrings = _path.Split('\\') ;

				// search position inside the path
				int offset = 0 ;

				// build a breadcrumb for every part of the path
				for (int i = 0 ; i < substrings.Length ; i++)
				{
					// get path element
					string substring = substrings[i] ;

					// create breadcrumb
					Breadcrumb breadcrumb = new Breadcrumb() ;
					// Split on '\' keeps empty parts, so a leading backslash or a doubled
					// separator yields a crumb with an empty description.
					breadcrumb.Description = substring ;

					// get index of partentry
					int index = _path.IndexOf(substring, offset) + substring.Length + 1 ;
					// The search moves past the matched part plus its separator, so a name that
					// repeats later (C:\a\a) maps to the right occurrence. It is clamped so
					// IndexOf never starts past the end. Example: for "C:\Data\x" and part "C:",
					// index is 0+2+1=3, and the destination is "C:\".
					offset = Math.Min(index, _path.Length) ;

					// get destination path
					if (index < _path.Length)
						breadcrumb.DestinationPath = _path.Remove(index) ;
					else
						breadcrumb.DestinationPath = _path ;

					// add it
					_breadcrumbs.Add(breadcrumb) ;
				}
			}
			else
				// it is a file
				if (File.Exists(_path))
				{
					// split the path at the directory seperator
					string[] substrings = _path.Split('\\') ;

					// search position inside the path
					int offset = 0 ;

					// build a breadcrumb for every part of the path
					for (int i = 0 ; i < substrings.Length ; i++)
					{
						// get path element
						string substring = substrings[i] ;

						// create breadcrumb
						Breadcrumb breadcrumb = new Breadcrumb() ;
						// The file branch builds the crumbs exactly like the directory branch. The
						// last crumb's destination is the file itself.
						breadcrumb.Description = substring ;

						// get index of partentry
						int index = _path.IndexOf(substring, offset) + substring.Length + 1 ;
						// Same clamping as the directory branch keeps the next IndexOf start
						// within range.
						offset = Math.Min(index, _path.Length) ;

						// get destination path
						if (index < _path.Length)
							breadcrumb.DestinationPath = _path.Remove(index) ;
						else
							breadcrumb.DestinationPath = _path ;

						// add it
						_breadcrumbs.Add(breadcrumb) ;
					}
				}


			// update the icons of the breadcrumbs
			updatePathInfoIcons() ;

			// update the coordinates
			this.updatePathInfoPositions() ;


			// crop the breadcrumbs

			// width of all path parts
			int width = 0 ;

			// measure their size
			foreach (Breadcrumb breadcrumb in _breadcrumbs)
				width += breadcrumb.RequiredWidth ;

			// control is to small?
			if ((width > this.Width) && (_breadcrumbs.Count > 2))
			{
				// get half of control height
				int halfHeight = (int)(this.Height / 2 / 1.5) ;

				// get substitue text size
				int widthSub = 0 ;
				// The replacement's own width plus 2 px, an arrow of about Height/3/1.5, and a 4
				// px gap. This matches the spacing used in updatePathInfoPositions.
				int heightSub = 0 ;
				// MeasureString uses the window handle, which is why updatePathInfos returns early
				// until the control is created.
				MeasureString(_replacementString, ref widthSub, ref heightSub) ;

				// get required width
				int reqWidth = width + widthSub + 2 + halfHeight + 4 ;

				// decrease width until it is small enough
				while (reqWidth > this.Width)
				{
					// Middle crumbs are dropped from the left, keeping the first (root) and the
					// last part visible. The loop stops at two crumbs even if the strip is still
					// too wide.
					reqWidth -= (_breadcrumbs[1].RequiredWidth) ;
					_breadcrumbs.RemoveAt(1) ;

					// still one path part left?
					if (_breadcrumbs.Count <= 2)
						break ;
				}

				// insert the signal string
				Breadcrumb breadcrumbSignal = new Breadcrumb() ;
				breadcrumbSignal.Description = _replacementString ;
				// Positions were computed before this crumb was inserted, so they must be
				// recalculated after it.
				_breadcrumbs.Insert(1, breadcrumbSignal) ;

				// update the positions
				updatePathInfoPositions() ;
			}
		}


		/// <summary>
		/// Update the icons of the different path segments.
		/// </summary>
		void updatePathInfoIcons()
		{
			// no path info available?
			if (_breadcrumbs == null)
				return ;

			// update every icon
			foreach (Breadcrumb breadcrumb in _breadcrumbs)
				breadcrumb.Icon = Common.GetPathIcon(breadcrumb.DestinationPath) ;
		}


		/// <summary>
		/// Update the UI coordinates.
		/// </summary>
		void updatePathInfoPositions()
		{
			// initial position
			int position = 0 ;

			// loop all path parts
			for (int i = 0 ; i < _breadcrumbs.Count ; i++)
			{
				// get path info
				Breadcrumb breadcrumb = _breadcrumbs[i] ;

				// icon specified?
				if (breadcrumb.Icon != null)
				{
					// store icon rect
					breadcrumb.IconBounds = new Rectangle(position, 0, this.Height, this.Height) ;

					// increase position
					position += this.Height ;
				}

				// get text size
				int width = 0 ;
				// With Height 30 the arrow is 10 px high and 6 px wide, and each non-last crumb
				// adds 2+6+4 px after its text.
				int height = 0 ;
				MeasureString(breadcrumb.Description, ref width, ref height) ;

				// store text rect
				breadcrumb.DescriptionBounds = new Rectangle(position, ((this.Height - height) / 2), width, this.Height) ;

				// add to width
				position += width ;

				// check for last element
				if (i < _breadcrumbs.Count - 1)
				{
					// increase position
					position += 2 ;

					// update flag for arrow
					breadcrumb.ShowArrow = true ;

					// store arrow rect
					int arrowHeight = this.Height / 3 ;
					int triangleWidth = (int)(arrowHeight / 1.5) ;
					breadcrumb.ArrowBounds = new Rectangle(position, (this.Height - arrowHeight) / 2, triangleWidth, arrowHeight) ;

					// increase position
					position += triangleWidth ;

					// add a gap
					position += 4 ;
				}
			}
		}

		/// <summary>
		/// Measure a string.
		/// </summary>
		/// <param name="text">Text to measure.</param>
		/// <param name="width">Width of the string.</param>
		/// <param name="height">Height of the string.</param>
		/// <returns>true, if successfull, else false.</returns>
		bool MeasureString(string text, ref int width, ref int height)
		{
			// create dummy rect for measurement
			SizeF size ;
			using (Graphics graphics = Graphics.FromHwnd(this.Handle))
				size = graphics.MeasureString(text, this.Font) ;

			// get size
			width = (int)(size.Width + 1) ;
			// The +1 truncates upward so the text rectangle is never narrower than the measured
			// float width.
			height = (int)(size.Height + 1) ;

			return true ;
		}


		/// <summary>
		/// internal description of a path part
		/// </summary>
		class Breadcrumb
		{
			#region ** properties

			/// <summary>
			/// Stays empty for the replacement crumb, so it gets whatever icon Common.GetPathIcon
			/// returns for an empty path.
			/// </summary>
			public string DestinationPath = "" ;

			public Icon Icon ;
			public Rectangle IconBounds ;

			/// <summary>
			/// Part description.
			/// </summary>
			public string Description = "" ;
			public Rectangle DescriptionBounds ;

			public bool ShowArrow ;
			public Rectangle ArrowBounds ;

			/// <summary>
			/// Calculate the width of this path part.
			/// </summary>
			/// <returns>Width needed.</returns>
			public int RequiredWidth
			{
				get
				{
					// init as if empt
					int left = DescriptionBounds.Left ;
					// RequiredWidth covers the icon with 2 px of slack on its left and the arrow
					// on the right, but not the 4 px gap after the arrow.
					int right = DescriptionBounds.Right ;

					// icon specified?
					if (Icon != null)
						left = IconBounds.Left - 2 ;


					// arrow specified?
					if (ShowArrow)
						right = ArrowBounds.Right ;

					// calculate and return width needed
					return right - left ;
				}
			}

			#endregion
		}

		#endregion

	}
}
