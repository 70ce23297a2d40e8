using ControlCenter.Helper.Utils;
using System;
using System.Windows.Media;

namespace ControlCenter.Models
{
    /// <summary>
    /// Defines a simple, serializable color with hsv components.
    /// </summary>
    public class FavoriteColor : IEquatable<FavoriteColor>, ICloneable
    {
        #region Brightness

        /// <summary>
        ///     The minimum feasible brightness
        /// </summary>
        public const int MinimumBrightness = 0;

        /// <summary>
        ///     The maximum feasible brightness
        /// </summary>
        public const int MaximumBrightness = 100;

        /// <summary>
        /// The backing value of the <see cref="Brightness"/> property.
        /// </summary>
        private int brightness;

        #endregion

        #region Hue

        /// <summary>
        ///     The minimum feasible hue
        /// </summary>
        public const int MinimumHue = 0;

        /// <summary>
        ///     The maximum feasible hue
        /// </summary>
        public const int MaximumHue = 360;

        /// <summary>
        /// The backing value of the <see cref="Hue"/> property.
        /// </summary>
        private int hue;

        #endregion

        #region Saturation

        /// <summary>
        ///     The minimum feasible saturation
        /// </summary>
        public const int MinimumSaturation = 0;

        /// <summary>
        ///     The maximum feasible saturation
        /// </summary>
        public const int MaximumSaturation = 100;

        /// <summary>
        /// The backing value of the <see cref="Saturation"/> property.
        /// </summary>
        private int saturation;

        #endregion

        /// <summary>
        /// Returns a default instance of this class.
        /// </summary>
        public static FavoriteColor Default()
        {
            return new FavoriteColor
            {
                Brightness = 0x63, // 99%
                Hue = 228,
                Saturation = 87 // %
            };
        }
        /// <summary>
        /// The brightness of this color from 0 to 100 percent.
        /// </summary>
        public int Brightness
        {
            get => brightness;
            // Out-of-range values are clamped, not rejected. For example, 150 becomes 100 and -5
            // becomes 0.
            set => brightness = Clamp(value,
                MinimumBrightness, MaximumBrightness);
        }

        /// <summary>
        /// The color hue from 0 to 360 degrees.
        /// </summary>
        public int Hue
        {
            get => hue;
            // Both 0 and 360 are allowed, so red can be stored two ways, and Equals treats the two
            // as different colors.
            set => hue = Clamp(value,
                MinimumHue, MaximumHue);
        }

        /// <summary>
        /// The color saturation from 0 to 100 percent.
        /// </summary>
        public int Saturation
        {
            get => saturation;
            set => saturation = Clamp(value,
                MinimumSaturation, MaximumSaturation);
        }

        /// <summary>
        /// Converts this instance to a hex color string (e.g. #112233).
        /// </summary>
        public string ToHex()
        {
            // HSV components are passed as 0–1 fractions. For example, Saturation 87 is passed as
            // 0.87.
            var color = ControlCenterExtensions.ColorFromHSV(Hue, Saturation / 100d, Brightness / 100d);
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        /// <summary>
        /// Parses an instance of this class from converts from a hex color string (e.g. #FF112233).
        /// </summary>
        public static FavoriteColor FromHex(string hexColor)
        {
            // Any string ColorConverter accepts, such as "#FF112233" or a named color, is valid.
            // An unparsable string throws instead of returning null.
            ControlCenterExtensions.ColorToHSV((Color)ColorConverter.ConvertFromString(hexColor), out double hue, out double saturation, out double brightness);
            return new FavoriteColor
            {
                Brightness = (int)Math.Round(brightness * 100),
                Hue = (int)Math.Round(hue),
                Saturation = (int)Math.Round(saturation * 100)
            };
        }

        /// <summary>
        /// Determines whether the specified object is a <see cref="FavoriteColor"/> and is value equal to this instance.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as FavoriteColor);

        /// <summary>
        /// Value comparison operator.
        /// </summary>
        public static bool operator ==(FavoriteColor obj1, FavoriteColor obj2)
        {
            if (ReferenceEquals(obj1, obj2))
                return true;
            if (obj1 is null)
                return false;
            if (obj2 is null)
                return false;

            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Value differs operator.
        /// </summary>
        public static bool operator !=(FavoriteColor obj1, FavoriteColor obj2) => !(obj1 == obj2);

        /// <summary>
        /// Determines whether the one <see cref="FavoriteColor"/> is value equal to this instance.
        /// </summary>
        public bool Equals(FavoriteColor otherColor)
        {
            if (otherColor is null)
                return false;

            if (ReferenceEquals(this, otherColor))
                return true;

            if (Brightness != otherColor.Brightness)
                return false;

            if (Hue != otherColor.Hue)
                return false;

            if (Saturation != otherColor.Saturation)
                return false;

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses the same three fields as Equals, so equal colors hash equally.
            return ((Saturation.GetHashCode() * 397) ^ Brightness.GetHashCode()) * 397 ^ Hue.GetHashCode();
        }

        /// <summary>
        /// Creates a shallow copy of this instance of type <see cref="System.Object"/>.
        /// </summary>
        public object Clone()
        {
            return Clone<FavoriteColor>();
        }

        /// <summary>
        /// Creates a shallow copy of this instance of type <see cref="FavoriteColor"/>.
        /// </summary>
        public T Clone<T>() where T : FavoriteColor
        {
            // MemberwiseClone keeps the runtime type, so the cast succeeds only when T matches
            // that type or a base of it.
            return (T)MemberwiseClone();
        }

        /// <summary>
        /// Limits a value to the range from <paramref name="min"/> to <paramref name="max"/>.
        /// </summary>
        private int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;

            if (value > max)
                return max;

            return value;
        }
    }
}
