/*
 * Draws a 26×26 swatch for a scene's collection of favorite colors as a DrawingGroup. Two or more
 * colors become equal ring sectors around the center, each filled with its hue and saturation at
 * full brightness and outlined with a dark pen. One color becomes a filled circle with a dark disc
 * inside, leaving a colored ring. A null value, a collection of another type or an empty
 * collection gives an empty DrawingGroup.
 */
using ControlCenter.Helper.Utils;
using ControlCenter.Models;
using ControlCenter.Views;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ControlCenter.WPF.Converters
{
    public class SceneToSegmentColorsCanvasConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var canvasRect = new Rect(new Size(26, 26));
            var colors = value as ObservableCollection<FavoriteColor>;
            DrawingGroup drawingGroup = new DrawingGroup();
            if (colors != null)
            {
                // ToList gives the drawing its own fixed snapshot of the collection to iterate.
                var list = colors.ToList();
                // With a 26-wide rect the outer radius is 13; the inner radius below is 13 − 4.5 =
                // 8.5, so each sector is a band 4.5 wide.
                double outerRadius = canvasRect.Width / 2;
                if (list.Count > 1)
                {
                    // Each color gets an equal angle; with 3 colors tileSector is 120, giving
                    // sectors that start at 0, 120 and 240.
                    var tileSector = 360.0 / list.Count;
                    double spacing = 4.5;
                    // Sector points are computed around the origin and then shifted by the rect's
                    // center (13, 13); center stays (0, 0), so it adds no further shift.
                    Point startPoint = canvasRect.Center();

                    double sectorOffset = 0;
                    double innerRadius = canvasRect.Width / 2 - spacing;
                    Size outerArcSize = new Size(outerRadius, outerRadius);
                    Size innerArcSize = new Size(innerRadius, innerRadius);
                    Point center = new Point(0, 0);

                    foreach (var color in list)
                    {
                        var pathFigureCollection = new PathFigureCollection();
                        var pathFigure = new PathFigure();

                        //Compute Arc
                        Point innerArcStart = sectorOffset.ComputeCartesianCoordinate(innerRadius);
                        innerArcStart.Offset(startPoint.X + center.X, startPoint.Y + center.Y);
                        Point outerArcStart = sectorOffset.ComputeCartesianCoordinate(outerRadius);
                        outerArcStart.Offset(startPoint.X + center.X, startPoint.Y + center.Y);

                        // End points use the next sector boundary, so neighboring sectors share an
                        // edge and together close the full ring.
                        Point innerArcEnd = (sectorOffset + tileSector).ComputeCartesianCoordinate(innerRadius);
                        innerArcEnd.Offset(startPoint.X + center.X, startPoint.Y + center.Y);
                        Point outerArcEnd = (sectorOffset + tileSector).ComputeCartesianCoordinate(outerRadius);
                        outerArcEnd.Offset(startPoint.X + center.X, startPoint.Y + center.Y);

                        ArcSegment innerArcSeg = new ArcSegment()
                        {
                            SweepDirection = SweepDirection.Counterclockwise,
                            IsLargeArc = false,
                            RotationAngle = 0,
                            Point = innerArcStart,
                            Size = innerArcSize
                        };

                        ArcSegment outerArcSeg = new ArcSegment()
                        {
                            SweepDirection = SweepDirection.Clockwise,
                            IsLargeArc = false,
                            RotationAngle = 0d,
                            Point = outerArcEnd,
                            Size = outerArcSize
                        };

                        LineSegment inwardLine = new LineSegment() { Point = innerArcEnd };
                        LineSegment outwardLine = new LineSegment() { Point = outerArcStart };

                        // The figure runs from the inner start, out to the outer start, clockwise
                        // along the outer arc to the outer end, in to the inner end, then
                        // counterclockwise along the inner arc back to the start. This outlines
                        // one annular sector, and the two arcs need opposite sweep directions for
                        // the band to close.
                        pathFigure.StartPoint = innerArcStart;
                        pathFigure.Segments.Add(outwardLine);
                        pathFigure.Segments.Add(outerArcSeg);
                        pathFigure.Segments.Add(inwardLine);
                        pathFigure.Segments.Add(innerArcSeg);

                        var drawingBrush = new SolidColorBrush(ControlCenterExtensions.ColorFromHSV(color.Hue, color.Saturation, 1));
                        pathFigureCollection.Add(pathFigure);
                        // This dark 1-unit outline draws the separating lines between neighboring
                        // sectors.
                        var borderColor = new SolidColorBrush(Color.FromRgb(28, 28, 33));
                        var drawing = new GeometryDrawing(drawingBrush, new Pen(borderColor, 1), new PathGeometry(pathFigureCollection));
                        drawingGroup.Children.Add(drawing);

                        sectorOffset += tileSector;
                    }
                }
                else if (list.Count == 1)
                {
                    PathFigureCollection pathFigureCollection = new PathFigureCollection();
                    PathFigure pathFigure = new PathFigure();
                    // Both ellipses share this center. The second one has a radius 4 smaller and
                    // is filled with the dark border color, so it covers the middle and only a
                    // 4-wide colored ring remains visible.
                    Point center = new Point(outerRadius, 0);
                    var drawingBrush = new SolidColorBrush(ControlCenterExtensions.ColorFromHSV(list.First().Hue, list.First().Saturation, 1));
                    var borderColor = new SolidColorBrush(Color.FromRgb(28, 28, 33));
                    var drawing = new GeometryDrawing(drawingBrush, new Pen(borderColor, 1), new EllipseGeometry(center, outerRadius, outerRadius));
                    var border = new GeometryDrawing(borderColor, new Pen(borderColor, 0), new EllipseGeometry(center, outerRadius - 4, outerRadius - 4));
                    drawingGroup.Children.Add(drawing);
                    drawingGroup.Children.Add(border);
                }
            }
            return drawingGroup;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
