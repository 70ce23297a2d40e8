using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	/// Drawing of skin images for the image controls: a strip of an image drawn along one axis
	/// (the caps and the middle of a three-part skin), images drawn with an opacity, rounded
	/// rectangles and resized copies.
	/// </summary>
	public static class GraphicsHelper
	{
		public static int DrawImageHorizontal(Graphics g, Image image, int x, int y, int length)
		{
			return DrawImageHorizontal(g, image, x, y, length, 0, false, false, 1f);
		}

		public static int DrawImageHorizontal(Graphics g, Image image, int x, int y, int length, bool tile)
		{
			return DrawImageHorizontal(g, image, x, y, length, 0, tile, false, 1f);
		}

		/// <summary>
		/// Draws <paramref name="length"/> pixels of the image from the left edge x, at the image's
		/// own height, and returns the x after them. Without tile the columns from sourceOffset on
		/// are drawn (stretched when fewer than length are left); with tile the image repeats from
		/// sourceOffset, and mirror flips every second copy so that the seams match. A null image
		/// draws nothing but still advances x.
		/// </summary>
		public static int DrawImageHorizontal(Graphics g, Image image, int x, int y, int length, int sourceOffset,
			bool tile = false, bool mirror = false, float alpha = 1f)
		{
			if (length <= 0)
				return x;
			if (image != null && image.Width > 0)
				DrawStrip(g, image, true, x, y, length, sourceOffset, tile, mirror, alpha);
			return x + length;
		}

		public static int DrawImageVertical(Graphics g, Image image, int x, int y, int length)
		{
			return DrawImageVertical(g, image, x, y, length, 0, false, false, 1f);
		}

		/// <summary>
		/// The vertical form of DrawImageHorizontal: draws length pixels downwards from y, at the
		/// image's own width, and returns the y after them.
		/// </summary>
		public static int DrawImageVertical(Graphics g, Image image, int x, int y, int length, int sourceOffset,
			bool tile = false, bool mirror = false, float alpha = 1f)
		{
			if (length <= 0)
				return y;
			if (image != null && image.Height > 0)
				DrawStrip(g, image, false, x, y, length, sourceOffset, tile, mirror, alpha);
			return y + length;
		}

		public static void DrawImageAlpha(Graphics g, Image image, Rectangle destination, Rectangle source, float alpha)
		{
			if (g == null || image == null || alpha <= 0f)
				return;
			using (ImageAttributes attributes = CreateAttributes(alpha))
			{
				g.DrawImage(image, destination, source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
			}
		}

		/// <summary>
		/// A closed path around the rectangle whose corners are quarter circles of the given
		/// radius (limited to half the shorter side).
		/// </summary>
		public static GraphicsPath CreateRoundedCorners(Rectangle rectangle, int radius)
		{
			GraphicsPath path = new GraphicsPath();
			int diameter = Math.Min(2 * radius, Math.Min(rectangle.Width, rectangle.Height));
			if (diameter <= 0)
			{
				path.AddRectangle(rectangle);
				return path;
			}
			// The arcs end one pixel inside the right and bottom edges, as FillRectangle does.
			int right = rectangle.Right - diameter - 1;
			int bottom = rectangle.Bottom - diameter - 1;
			path.AddArc(rectangle.X, rectangle.Y, diameter, diameter, 180, 90);
			path.AddArc(right, rectangle.Y, diameter, diameter, 270, 90);
			path.AddArc(right, bottom, diameter, diameter, 0, 90);
			path.AddArc(rectangle.X, bottom, diameter, diameter, 90, 90);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// A new bitmap of the image scaled to width x height; with keepAspectRatio it is scaled to
		/// the largest size inside that box with the image's proportions.
		/// </summary>
		public static Image ResizeImage(Image image, int width, int height, bool keepAspectRatio)
		{
			if (keepAspectRatio && image.Width > 0 && image.Height > 0)
			{
				double scale = Math.Min((double)width / image.Width, (double)height / image.Height);
				width = (int)Math.Round(image.Width * scale);
				height = (int)Math.Round(image.Height * scale);
			}
			Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				g.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
			return bitmap;
		}

		private static void DrawStrip(Graphics g, Image image, bool horizontal, int x, int y, int length, int sourceOffset,
			bool tile, bool mirror, float alpha)
		{
			if (g == null || alpha <= 0f)
				return;
			int size = horizontal ? image.Width : image.Height;
			int across = horizontal ? image.Height : image.Width;
			// Offsets outside the image are folded back into it.
			int offset = ((sourceOffset % size) + size) % size;

			using (ImageAttributes attributes = CreateAttributes(alpha))
			{
				if (!tile)
				{
					DrawPiece(g, image, horizontal, x, y, length, offset, Math.Min(length, size - offset), across, false, attributes);
					return;
				}
				int position = 0;
				bool flipped = false;
				while (position < length)
				{
					int piece = Math.Min(size - offset, length - position);
					int origin = horizontal ? x + position : y + position;
					if (horizontal)
						DrawPiece(g, image, true, origin, y, piece, offset, piece, across, flipped, attributes);
					else
						DrawPiece(g, image, false, x, origin, piece, offset, piece, across, flipped, attributes);
					position += piece;
					offset = 0;
					flipped = mirror && !flipped;
				}
			}
		}

		/// <summary>
		/// Draws sourceLength pixels of the image from sourceStart along the axis into a piece
		/// destinationLength long; a flipped piece shows the same pixels of the mirrored image.
		/// </summary>
		private static void DrawPiece(Graphics g, Image image, bool horizontal, int x, int y, int destinationLength,
			int sourceStart, int sourceLength, int across, bool flipped, ImageAttributes attributes)
		{
			if (sourceLength <= 0 || destinationLength <= 0)
				return;
			int size = horizontal ? image.Width : image.Height;
			if (flipped)
				sourceStart = size - sourceStart - sourceLength;
			Rectangle source = horizontal
				? new Rectangle(sourceStart, 0, sourceLength, across)
				: new Rectangle(0, sourceStart, across, sourceLength);
			int width = horizontal ? destinationLength : across;
			int height = horizontal ? across : destinationLength;
			if (!flipped)
			{
				g.DrawImage(image, new Rectangle(x, y, width, height), source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
				return;
			}
			Point[] corners;
			if (horizontal)
				corners = new[] { new Point(x + width, y), new Point(x, y), new Point(x + width, y + height) };
			else
				corners = new[] { new Point(x, y + height), new Point(x + width, y + height), new Point(x, y) };
			g.DrawImage(image, corners, source, GraphicsUnit.Pixel, attributes);
		}

		/// <summary>The attributes that draw with the opacity, or null for an opaque drawing.</summary>
		private static ImageAttributes CreateAttributes(float alpha)
		{
			if (alpha >= 1f)
				return null;
			ImageAttributes attributes = new ImageAttributes();
			attributes.SetColorMatrix(new ColorMatrix { Matrix33 = alpha });
			return attributes;
		}
	}
}
