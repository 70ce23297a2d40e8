/*
 * Renders an SVG as a WPF Drawing, loaded either from a Uri or from SVG markup in TextSource, with
 * optional recolouring of solid fills. The Drawing getter builds the drawing lazily with the
 * SharpVectors FileSvgReader, scales it to the control's current ActualWidth and ActualHeight,
 * keeps a clone taken before any brush is swapped, and then replaces brushes. Changing Source or
 * TextSource discards both cached groups, so the next read rebuilds. Changing ReplaceBrushTo
 * recolours a fresh clone of the kept copy. Both paths raise PropertyChanged for Drawing, which
 * tells a binding to read it again. Load exceptions are caught rather than propagated.
 */
namespace Obvoto.BaseClasses.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Resources;
    using SharpVectors.Converters;
    using SharpVectors.Renderers.Wpf;

    /// <summary>
    /// SvgImage display utility.
    /// </summary>
    public class SvgImage : Control, INotifyPropertyChanged
    {
        // Original DrawingGroup.
        private DrawingGroup baseDrawingGroup;
        // Modified DrawingGroup.
        private DrawingGroup drawingGroup;
        /// <summary>
        /// Dependency property for Source.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(SvgImage), new PropertyMetadata(OnSourceChanged));
        /// <summary>
        /// Dependency property for "Brush from" to replace.
        /// </summary>
        public static readonly DependencyProperty ReplaceBrushFromProperty = DependencyProperty.Register("ReplaceBrushFrom", typeof(Brush), typeof(SvgImage));
        /// <summary>
        /// Dependency property for "Brush to" to replace.
        /// </summary>
        public static readonly DependencyProperty ReplaceBrushToProperty = DependencyProperty.Register("ReplaceBrushTo", typeof(Brush), typeof(SvgImage), new PropertyMetadata(OnReplaceBrushToChanged));
        /// <summary>
        /// Dependency property for TextSource.
        /// </summary>
        public static readonly DependencyProperty TextSourceProperty = DependencyProperty.Register("TextSource", typeof(string), typeof(SvgImage), new PropertyMetadata(OnTextSourceChanged));
        /// <summary>
        /// A function that is called when this property changes.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedEvent;

        /// <summary>
        /// Nothing needs setting up here, because the Drawing getter creates all state lazily.
        /// </summary>
        public SvgImage()
        {
        }

        /// <summary>
        /// Gets the source.
        /// </summary>
        public Drawing Drawing
        {
            // Builds only when no group is cached. Source takes precedence over TextSource when
            // both are set.
            get
            {
                if (this.drawingGroup == null)
                {
                    if (this.Source != null)
                    {
                        // CreateXAMLFromSVG also writes drawingGroup itself, so this assignment
                        // stores the same instance again.
                        this.drawingGroup = CreateXAMLFromSVG(this.Source);
                    }
                    else if (this.TextSource != null)
                    {
                        this.drawingGroup = CreateXAMLFromSVGString(this.TextSource);
                    }
                    if (this.drawingGroup != null)
                    {
                        // The clone already carries the scale transform and the transparent
                        // backing rectangle from ApplyEffects, but no brush replacement. This lets
                        // UpdateBrush return to the loaded colours later.
                        this.baseDrawingGroup = this.drawingGroup.Clone();
                    }
                    // ReplaceBrushFrom on its own does nothing. A target brush must be set before
                    // any recolouring happens.
                    if (this.ReplaceBrushTo != null)
                    {
                        this.ReplaceBrush(this.drawingGroup, this.ReplaceBrushFrom, this.ReplaceBrushTo);
                    }
                }
                return this.drawingGroup;
            }
        }

        /// <summary>
        /// Gets or sets the source to display.
        /// </summary>
        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// A raised when the source Uri has changed.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Uri's equality operator compares by value, so assigning an equal Uri does not clear
            // the cache.
            if (e.NewValue as Uri != e.OldValue as Uri)
            {
                (d as SvgImage).UpdateSource();
            }
        }

        /// <summary>
        /// Gets or sets the "Brush from" to replace.
        /// </summary>
        public Brush ReplaceBrushFrom
        {
            // No change callback is registered for this property. A new value takes effect only at
            // the next ReplaceBrushTo change or rebuild.
            get => (Brush)GetValue(ReplaceBrushFromProperty);
            set => SetValue(ReplaceBrushFromProperty, value);
        }

        /// <summary>
        /// Gets or sets the "Brush to" to replace.
        /// </summary>
        public Brush ReplaceBrushTo
        {
            get => (Brush)GetValue(ReplaceBrushToProperty);
            set => SetValue(ReplaceBrushToProperty, value);
        }

        /// <summary>
        /// A raised when the "Brush to" to replace has changed.
        /// </summary>
        private static void OnReplaceBrushToChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SvgImage).UpdateBrush();
        }

        /// <summary>
        /// Gets or sets source drawing which comes from text file.
        /// </summary>
        public string TextSource
        {
            get => (string)GetValue(TextSourceProperty);
            set => SetValue(TextSourceProperty, value);
        }

        /// <summary>
        /// Uses the same value check as Source. The getter still ignores TextSource while Source is
        /// non-null.
        /// </summary>
        private static void OnTextSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue as string != e.OldValue as string)
            {
                (d as SvgImage).UpdateSource();
            }
        }

        /// <summary>
        /// The custom accessors store handlers in PropertyChangedEvent. UpdateSource and
        /// UpdateBrush invoke it with the Drawing property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => PropertyChangedEvent += value;
            remove => PropertyChangedEvent -= value;
        }

        /// <summary>
        /// Create a DrawingGroup from the Svg source.
        /// </summary>
        private DrawingGroup CreateXAMLFromSVG(Uri svgSource)
        {
            DrawingGroup drawingGroup = LoadSVG(svgSource);
            this.drawingGroup = ApplyEffects(drawingGroup);
            return this.drawingGroup;
        }

        /// <summary>
        /// Create a DrawingGroup from the Svg source.
        /// </summary>
        private DrawingGroup CreateXAMLFromSVGString(string svgSource)
        {
            DrawingGroup drawingGroup = LoadSVGFromString(svgSource);
            this.drawingGroup = ApplyEffects(drawingGroup);
            return this.drawingGroup;
        }

        /// <summary>
        /// Apply the DrawingGroup with effects like stretching. 
        /// </summary>
        private DrawingGroup ApplyEffects(DrawingGroup drawingGroup)
        {
            if (drawingGroup != null)
            {
                // apply scale stretch
                var size = GetSize(drawingGroup);

                // GetSize returns Size.Empty when no nested group has a clip geometry. In that
                // case the drawing is left unscaled and no backing rectangle is added.
                if (size != Size.Empty)
                {
                    double scaleX = 0;
                    // Each axis scales independently, so the aspect ratio follows the control. For
                    // example, a 24x24 clip in a 48x36 control gives scaleX 2 and scaleY 1.5. A
                    // zero ActualWidth or ActualHeight, as before the first layout, gives a zero
                    // scale, and the transform is skipped.
                    if(size.Width > 0)
                    {
                        scaleX = ActualWidth / size.Width;
                    }
                    double scaleY = 0;
                    if (size.Height > 0)
                    {
                        scaleY = ActualHeight / size.Height;
                    }

                    if (scaleX != 0 && scaleY != 0)
                    {

                        // Change Transform
                        if (scaleX != 1 || scaleY != 1)
                        {
                            drawingGroup.Transform = new ScaleTransform(scaleX, scaleY);
                        }
                    }

                    // insert an empty transparent drawing to support events
                    var geometry = new RectangleGeometry(new Rect(new Point(), size));
                    var empty = new GeometryDrawing(Brushes.Transparent, new Pen(), geometry);
                    // Index 0 places the rectangle beneath all other children. Because it is a
                    // GeometryDrawing, ReplaceBrush with a null ReplaceBrushFrom also gives it the
                    // target brush.
                    drawingGroup.Children.Insert(0, empty);
                }
            }
            return drawingGroup;
        }

        /// <summary>
        /// Acts only when a drawing has already been built. Otherwise the next Drawing read loads
        /// from the current sources anyway, so there is nothing to clear or announce.
        /// </summary>
        public void UpdateSource()
        {
            // clear existing
            if (this.drawingGroup != null)
            {
                this.baseDrawingGroup = null;
                this.drawingGroup = null;

                this.PropertyChangedEvent?.Invoke(this, new PropertyChangedEventArgs(nameof(Drawing)));
            }
        }
        /// <summary>
        /// Relative Uris are treated as pack resources. Absolute Uris with the file, http, https or
        /// ftp scheme are read directly by FileSvgReader, and any other scheme returns null. Pack
        /// resources are opened as streams, and a .svgz extension routes the stream through GZip
        /// decompression first.
        /// </summary>
        private DrawingGroup LoadSVG(Uri svgSource)
        {
            if (svgSource == null)
            {
                return null;
            }

            // null is not allowed
            if (string.IsNullOrWhiteSpace(svgSource.OriginalString))
            {
                return null;
            }

            DrawingGroup group = null;
            try
            {
                // check uri scheme           
                string scheme = "pack";
                if (svgSource.IsAbsoluteUri)
                {
                    scheme = svgSource.Scheme;
                }

                WpfDrawingSettings settings = new();

                // load svg from file
                if (scheme == "file" || scheme == "http" || scheme == "https" || scheme == "ftp")
                {
                    using (var reader = new FileSvgReader(settings))
                    {
                        group = reader.Read(svgSource);
                    }
                }
                else if (scheme == "pack")
                {
                    // load svg from resource
                    StreamResourceInfo info = null;
                    // Uris naming an assembly's component are read from that assembly's resources;
                    // others use the application's own resources.
                    if (svgSource.ToString().IndexOf(";component/", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        info = Application.GetResourceStream(svgSource);
                    }
                    else
                    {
                        info = Application.GetResourceStream(svgSource);
                    }
                    // If no resource info or stream comes back, nothing is read and group stays
                    // null.
                    Stream stream = info?.Stream;
                    if (stream != null)
                    {
                        // The extension is taken from the full Uri string and compared
                        // case-insensitively, so "icon.SVGZ" is also decompressed.
                        string extension = Path.GetExtension(svgSource.ToString());
                        if (!string.IsNullOrEmpty(extension)
                          && string.Equals(extension, ".svgz", StringComparison.OrdinalIgnoreCase))
                        {
                            // The using blocks dispose the gzip wrapper and the resource stream
                            // once reading ends.
                            using (stream)
                            using (var gzipStream = new System.IO.Compression.GZipStream(stream,
                              System.IO.Compression.CompressionMode.Decompress))
                            using (var reader = new FileSvgReader(settings))
                            {
                                group = reader.Read(gzipStream);
                            }
                        }
                        else
                        {
                            using (stream)
                            using (var reader = new FileSvgReader(settings))
                            {
                                group = reader.Read(stream);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Every exception is swallowed. Outside design mode, control still falls through
                // to the same return, so the caller gets whatever group held at that point.
                if (IsInDesignMode())
                {
                    return group; // Stop exception from being thrown and showed all the ways in the XAML designer.
                }
            }
            return group;
        }

        /// <summary>
        /// Wraps the current TextSource text in an in-memory stream and reads it like a file. A
        /// null string returns null before any reader is created.
        /// </summary>
        private DrawingGroup LoadSVGFromString(string svgSource)
        {
            if (svgSource == null)
            {
                return null;
            }

            DrawingGroup group = null;
            try
            {
                WpfDrawingSettings settings = new();
                using (Stream reader = this.GenerateStreamFromString(this.TextSource))
                using (var svgReader = new FileSvgReader(settings))
                {
                    group = svgReader.Read(reader);
                }
            }
            catch
            {
                if (IsInDesignMode())
                {
                    return group; // Stop exception from being thrown and showed all the ways in the XAML designer.
                }
            }
            return group;
        }

        /// <summary>
        /// Replace brushFrom with brushTo.
        /// </summary>
        private void ReplaceBrush(DrawingGroup drawingGroup, Brush brushFrom, Brush brushTo)
        {
            if (drawingGroup == null)
            {
                return;
            }
            // Walks the tree recursively: nested groups are descended into, and GeometryDrawings
            // have their fill Brush replaced. Other drawing kinds and pen brushes are left as they
            // are.
            foreach (var drawing in drawingGroup.Children)
            {
                if (drawing is DrawingGroup)
                {
                    this.ReplaceBrush(drawing as DrawingGroup, brushFrom, brushTo);
                }
                else if (drawing is GeometryDrawing)
                {
                    var geometry = (drawing as GeometryDrawing);
                    // With no ReplaceBrushFrom, every GeometryDrawing fill is replaced, whatever
                    // its current brush.
                    if (brushFrom == null)
                    {
                        geometry.Brush = brushTo;
                    }
                    else
                    {
                        // Otherwise only solid fills whose Color equals the solid source colour
                        // are swapped. Gradient fills, or a non-solid ReplaceBrushFrom, match
                        // nothing. For example, From #FF000000 turns black fills into the target
                        // brush and leaves a #FF010101 fill unchanged.
                        if (geometry.Brush is SolidColorBrush && brushFrom is SolidColorBrush)
                        {
                            if ((geometry.Brush as SolidColorBrush).Color == (brushFrom as SolidColorBrush).Color)
                            {
                                geometry.Brush = brushTo;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The writer is left undisposed, so the MemoryStream stays open for the caller. Flush
        /// pushes the text into the stream, and Position is reset to 0 so reading starts at the
        /// first byte. StreamWriter's default encoding here is UTF-8.
        /// </summary>
        private Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Updates brush on the drawing group object.
        /// </summary>
        public void UpdateBrush()
        {
            // clear existing
            if (this.baseDrawingGroup != null)
            {
                // Recolouring starts from a fresh clone of the pre-replacement copy, so
                // replacements never stack. For example, changing the target from red to blue
                // recolours the loaded colours, not the red ones. Without a built drawing nothing
                // happens, and the next Drawing read applies the current brushes.
                this.drawingGroup = this.baseDrawingGroup.Clone();
                this.ReplaceBrush(this.drawingGroup, this.ReplaceBrushFrom, this.ReplaceBrushTo);
                this.PropertyChangedEvent?.Invoke(this, new PropertyChangedEventArgs(nameof(Drawing)));
            }
        }

        /// <summary>
        /// Returns the size of the first nested group that has a clip geometry, searching
        /// depth-first in child order. Only DrawingGroup children are inspected, so a drawing with
        /// no clipped group at any depth gives Size.Empty.
        /// </summary>
        private Size GetSize(DrawingGroup drawingGroup)
        {
            foreach (var drawing in drawingGroup.Children)
            {
                // child group
                if (drawing is DrawingGroup grp)
                {
                    Size size;

                    if (grp.ClipGeometry is not null)
                    {
                        var bounds = grp.ClipGeometry.Bounds;   
                        size = bounds.Size;
                    }
                    else
                    {
                        size = this.GetSize(grp);
                    }

                    if (size != Size.Empty)
                    {
                        return size;
                    }
                }
            }
            return Size.Empty;
        }

        /// <summary>
        /// True when either the WPF designer property or the component-model license mode reports
        /// design time. It is used only inside the catch blocks of the two loaders.
        /// </summary>
        private bool IsInDesignMode()
        {
            return DesignerProperties.GetIsInDesignMode(this) || LicenseManager.UsageMode == LicenseUsageMode.Designtime;
        }
    }
}
