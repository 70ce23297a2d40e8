// Stand-in for SharpVectors' FileSvgReader and WpfDrawingSettings (SharpVectors is not served):
// reads an SVG with the served Svg package, draws it into a bitmap at its own size and gives it
// back as a WPF DrawingGroup.
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpVectors.Renderers.Wpf;
using Svg;

namespace SharpVectors.Renderers.Wpf
{
	/// <summary>Settings of the conversion; the stand-in has none to set.</summary>
	public class WpfDrawingSettings
	{
	}
}

namespace SharpVectors.Converters
{
	public class FileSvgReader : IDisposable
	{
		public FileSvgReader(WpfDrawingSettings settings)
		{
		}

		/// <summary>Reads the SVG at a file, http or ftp address.</summary>
		public DrawingGroup Read(Uri svgUri)
		{
			using (WebResponse response = WebRequest.Create(svgUri).GetResponse())
			using (Stream stream = response.GetResponseStream())
			{
				return Read(stream);
			}
		}

		public DrawingGroup Read(Stream svgStream)
		{
			SvgDocument document = SvgDocument.Open<SvgDocument>(svgStream);
			using (System.Drawing.Bitmap bitmap = document.Draw())
			{
				BitmapSource source = ToBitmapSource(bitmap);
				var group = new DrawingGroup();
				group.Children.Add(new ImageDrawing(source, new Rect(0, 0, bitmap.Width, bitmap.Height)));
				group.Freeze();
				return group;
			}
		}

		private static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
		{
			using (var png = new MemoryStream())
			{
				bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
				png.Position = 0;
				var image = new BitmapImage();
				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.StreamSource = png;
				image.EndInit();
				image.Freeze();
				return image;
			}
		}

		public void Dispose()
		{
		}
	}
}
