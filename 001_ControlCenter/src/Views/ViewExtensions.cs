using System.Linq;
using System.Windows.Media;

namespace ControlCenter.Views
{
    public static class ViewExtensions
    {
        /// <summary>
        /// The colour of a gradient at the offset (0 to 1): the stops on either side are blended
        /// linearly, and an offset beyond the first or last stop takes that stop's colour. No stops
        /// give a transparent colour.
        /// </summary>
        public static Color GetRelativeColor(this GradientStopCollection stops, double offset)
        {
            var sorted = stops.OrderBy(s => s.Offset).ToList();
            if (sorted.Count == 0)
            {
                return Colors.Transparent;
            }

            var before = sorted.LastOrDefault(s => s.Offset <= offset) ?? sorted[0];
            var after = sorted.FirstOrDefault(s => s.Offset >= offset) ?? sorted[sorted.Count - 1];
            if (after.Offset <= before.Offset)
            {
                return before.Color;
            }

            var t = (offset - before.Offset) / (after.Offset - before.Offset);
            byte Blend(byte a, byte b) => (byte)System.Math.Round(a + (b - a) * t);
            return Color.FromArgb(
                Blend(before.Color.A, after.Color.A),
                Blend(before.Color.R, after.Color.R),
                Blend(before.Color.G, after.Color.G),
                Blend(before.Color.B, after.Color.B));
        }
    }
}
