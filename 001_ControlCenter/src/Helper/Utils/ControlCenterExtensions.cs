using ControlCenter.Configuration;
using ControlCenter.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using NativeWifi.Wlan;

namespace ControlCenter.Helper.Utils
{
    /// <summary>
    /// Class that contains useful extensions for ControlCenter.
    /// </summary>
    public static class ControlCenterExtensions
    {
        #region Misc

        /// <summary>
        /// Frequencies are in kHz: 2412000 to 2472000 is 2412 to 2472 MHz. Values outside both
        /// ranges give false for both checks.
        /// </summary>
        public static bool Is2_4GHz(uint frequency)
        {
            return frequency >= 2412000 && frequency <= 2472000;
        }

        public static bool Is5GHz(uint frequency)
        {
            return frequency >= 5150000 && frequency <= 5850000;
        }
        
        public static string To80211ProtocolString(this Dot11PhyType phyType)
        {
            switch (phyType)
            {
                case Dot11PhyType.OFDM:
                    return "802.11a";

                case Dot11PhyType.HRDSSS:
                    return "802.11b";

                case Dot11PhyType.ERP:
                    return "802.11g";

                case Dot11PhyType.HT:
                    return "802.11n";

                case Dot11PhyType.VHT:
                    return "802.11ac";

                case Dot11PhyType.DMG:
                    return "802.11ad";

                case Dot11PhyType.HE:
                    return "802.11ax";

                case Dot11PhyType.EHT:
                    return "802.11be";

                default:
                    return phyType.ToString();
            }
        }
        
        /// <summary>
        /// Converts a HSV value to a color.
        /// </summary>
        /// <param name="hue">Hue value in degrees, must be within 0 to 360</param>
        /// <param name="saturation">Saturation value in percent, must be within 0 to 100</param>
        /// <param name="value">Value (brightness) as decimal, must be within 0 and 1</param>
        public static Color ColorFromHSV(int hue, int saturation, double value)
        {
            // Example: hue 90, saturation 100 and value 1 give sector 1 and f 0.5. q is then
            // 127.5, which Convert.ToInt32 rounds to the even 128, giving (128, 255, 0). Hue 360
            // lands in sector 0 and gives red.
            var H = Convert.ToDouble(hue);
            var S = Convert.ToDouble(saturation) / 100;
            // Hi is defined in a strange manner, but it's needed like that
            var Hi = Convert.ToInt32(Math.Floor(H / 60)) % 6;
            var f = H / 60 - Math.Floor(H / 60);

            // Keep value within 0 to 1, because the byte casts below wrap larger products instead
            // of clamping them.
            value = value * 255;
            var V = (byte)Convert.ToInt32(value);
            var p = (byte)Convert.ToInt32(value * (1 - S));
            var q = (byte)Convert.ToInt32(value * (1 - f * S));
            var t = (byte)Convert.ToInt32(value * (1 - (1 - f) * S));

            if (Hi == 0) { return Color.FromArgb(255, V, t, p); }

            if (Hi == 1) { return Color.FromArgb(255, q, V, p); }

            if (Hi == 2) { return Color.FromArgb(255, p, V, t); }

            if (Hi == 3) { return Color.FromArgb(255, p, q, V); }

            if (Hi == 4) { return Color.FromArgb(255, t, p, V); }

            return Color.FromArgb(255, V, p, q);
        }

        /// <summary>
        /// Converts a HSV value to a color.
        /// </summary>
        /// <param name="hue">Hue value in degrees, must be within 0 to 360</param>
        /// <param name="saturation">Saturation value as decimal, must be within 0 and 1</param>
        /// <param name="value">Value (brightness) as decimal, must be within 0 and 1</param>
        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // Hi is defined in a strange manner, but it's needed like that
            var Hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            // Same as the integer overload, except that saturation is already a 0 to 1 fraction.
            var f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            var V = (byte)Convert.ToInt32(value);
            var p = (byte)Convert.ToInt32(value * (1 - saturation));
            var q = (byte)Convert.ToInt32(value * (1 - f * saturation));
            var t = (byte)Convert.ToInt32(value * (1 - (1 - f) * saturation));

            if (Hi == 0) { return Color.FromArgb(255, V, t, p); }
            if (Hi == 1) { return Color.FromArgb(255, q, V, p); }
            if (Hi == 2) { return Color.FromArgb(255, p, V, t); }
            if (Hi == 3) { return Color.FromArgb(255, p, q, V); }
            if (Hi == 4) { return Color.FromArgb(255, t, p, V); }

            return Color.FromArgb(255, V, p, q);
        }

        /// <summary>
        /// Returns the color's HSV saturation as a decimal value ranging from 0 to 1. Black returns 0.
        /// </summary>
        public static double GetHSVSaturation(this Color color)
        {
            var max = Math.Max(color.R, Math.Max(color.G, color.B));
            var min = Math.Min(color.R, Math.Min(color.G, color.B));

            // Example: (200, 100, 100) gives 1 - 100/200 = 0.5, and any grey gives 0.
            return max == 0 ? 0 : 1.0d - (1.0d * min / max);
        }

        /// <summary>
        /// Returns the color's HSV hue as a decimal value ranging from 0 to 360.
        /// </summary>
        public static double GetHSVHue(this Color color)
        {
            // System.Drawing's GetHue returns 0 for greys, so white and black read as hue 0.
            var colorConverter = System.Drawing.Color.FromArgb(255, color.R, color.G, color.B);
            return colorConverter.GetHue();
        }

        /// <summary>
        /// Converts a color to HSV. The value returned are hue in degrees, saturation in decimal (0 to 1) and value in decimal (0 to 1).
        /// </summary>
        public static void ColorToHSV(this Color color, out double hue, out double saturation, out double value)
        {
            var colorConverter = System.Drawing.Color.FromArgb(color.R, color.G, color.B);

            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            hue = colorConverter.GetHue();
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }

        /// <summary>
        /// Converts a <see cref="SolidColorBrush"/> to a <see cref="FavoriteColor"/>.
        /// </summary>
        public static FavoriteColor ToFavoriteColor(this SolidColorBrush brush, int brightness)
        {
            // Hue is rounded to whole degrees and can round up to 360. Saturation is stored as a 0
            // to 100 percentage, and brightness passes through untouched.
            var roundedHue = Math.Round(brush.Color.GetHSVHue());
            var roundedSaturation = Math.Round(brush.Color.GetHSVSaturation() * 100);

            return new FavoriteColor
            {
                Hue = Convert.ToInt32(roundedHue),
                Saturation = Convert.ToInt32(roundedSaturation),
                Brightness = brightness
            };
        }

        /// <summary>
        /// Converts a <see cref="FavoriteColor"/> to a <see cref="SolidColorBrush"/>.
        /// </summary>
        public static SolidColorBrush ToBrush(this FavoriteColor color)
        {
            // Brightness is not applied, so the brush always shows the colour at full value.
            return new SolidColorBrush(ColorFromHSV(color.Hue, color.Saturation / 100.0d, 1));
        }

        /// <summary>
        /// Converts a Kelvin value into a temperature <see cref="Color"/>. Used for creating color gradients.
        /// </summary>
        /// <param name="kelvin">Kelvin value, must be between 2900 and 7000</param>
        public static Color ColorFromKelvin(double kelvin)
        {
            // Piecewise fit in units of 100 K with the break at 6600 K. Example: 2900 K gives
            // tempMod 29, red 255, green round(177.09) = 177 and blue round(101.56) = 102.
            var red = 255d;
            var green = 255d;
            var blue = 255d;

            var tempMod = kelvin / 100;
            if (tempMod >= 66)
            {
                red = tempMod - 55;
                // MinMax clamps before rounding, so the byte casts at the end cannot wrap.
                red = Math.Round(MinMax(351.97690566805693 + (0.114206453784165 * red) - (40.25366309332127 * Math.Log(red))));
            }
                
            if (tempMod < 66)
            {
                green = tempMod - 2;
                green = Math.Round(MinMax(-155.25485562709179 - (0.44596950469579133 * green) + (104.49216199393888 * Math.Log(green))));
            }
            else
            {
                green = tempMod - 50;
                green = Math.Round(MinMax(325.4494125711974 + (0.07943456536662342 * green) - (28.0852963507957 * Math.Log(green))));
            }
                
            if (tempMod < 66)
            {
                // Blue stays 0 at or below 2000 K and stays 255 from 6600 K up.
                if (tempMod <= 20)
                {
                    blue = 0;
                }
                else
                {
                    blue = tempMod - 10;
                    blue = Math.Round(MinMax(-254.76935184120902 + (0.8274096064007395 * blue) + (115.67994401066147 * Math.Log(blue))));
                }
            }
                
            return Color.FromArgb(255, (byte)Convert.ToInt32(red), (byte)Convert.ToInt32(green), (byte)Convert.ToInt32(blue));
        }

        /// <summary>
        /// Indicates whether a color with the given HSV hue and saturation can be displayed as a temperature.
        /// </summary>
        /// <param name="hue">Hue in degrees.</param>
        /// <param name="saturation">Saturation as decimal.</param>
        public static bool IsColorDisplayableAsTemperature(double hue, double saturation)
        {
            var isVisibleInWhiteMode = false;

            // Hues 38 to 42 and 198 to 202 qualify at any saturation. Below 0.1 saturation the
            // windows widen to 28 to 42 and 198 to 212, and red within one degree of 0 or 360 also
            // qualifies.
            if  (hue >= 38 && hue <= 42)
            {
                isVisibleInWhiteMode = true;
            }
            else if (hue >= 198 && hue <= 202)
            {
                isVisibleInWhiteMode = true;
            }
            else if (saturation < 0.1)
            {
                if (hue >= 28 && hue <= 42)
                {
                    isVisibleInWhiteMode = true;
                }
                else if (hue >= 198 && hue <= 212)
                {
                    isVisibleInWhiteMode = true;
                }
                else if (hue <= 1 || hue >= 359)
                {
                    isVisibleInWhiteMode = true;
                }
            }

            return isVisibleInWhiteMode;
        }

        public static bool IsRgbaEqual(this Color ownColor, Color otherColor)
        {
            return ownColor.R == otherColor.R && ownColor.G == otherColor.G &&
                   ownColor.B == otherColor.B && ownColor.A == otherColor.A;
        }

        #endregion Misc

        #region Utilities

        public static double MinMax(double value)
        {
            return Math.Min(255, Math.Max(0, value));
        }

        public static WiFiAccessoryType AccessoryModelToType(this string model)
        {
            if (string.IsNullOrWhiteSpace(model))
            {
                return WiFiAccessoryType.Unknown;
            }
            
            // Models are tried in descending MatchPriority and the first case-sensitive substring
            // match wins, so a name contained in another needs the higher priority.
            foreach (var (type, modelName) in ControlCenterExtensions.GetSupportedModels())
            {
                if (model.Contains(modelName.ModelName))
                {
                    return type;
                }
            }

            return WiFiAccessoryType.Unknown;
        }

        public static bool IsValidIpAdress(this String ipString)
        {
            const string pattern = @"^(?:[0-9]{1,3}\.){3}[0-9]{1,3}$";
            var regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);

            if (!String.IsNullOrEmpty(ipString) && regex.IsMatch(ipString))
            {
                return true;
            }

            return false;
        }

        public static Point Center(this Rect rect)
        {
            return new Point(rect.Left + (rect.Width / 2), rect.Top + (rect.Height / 2));
        }

        public static Point ComputeCartesianCoordinate(this double angle, double radius)
        {
            // The constant is pi/180. Subtracting 90 puts angle 0 at the top in screen
            // coordinates, where y grows downward. Angle 0 with radius 10 gives (0, -10) and angle
            // 90 gives (10, 0), so angles run clockwise.
            var angleRad = (0.017453292519943295) * (angle - 90);

            var x = (radius * Math.Cos(angleRad));
            var y = (radius * Math.Sin(angleRad));
            return new Point(x, y);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> rangeToAdd)
        {
            foreach (var item in rangeToAdd)
            {
                collection.Add(item);
            }
        }

        public static TSource FirstOrDefaultBy<TSource>(this IEnumerable<TSource> source, IEqualityComparer<TSource> equalityComparer, TSource element)
        {
            return source.FirstOrDefault(e => equalityComparer.Equals(e, element));
        }

        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumeration,
            Action<T> action)
        {
            // Runs eagerly and returns the same sequence, so a lazy source runs again when the
            // result is iterated.
            foreach (T item in enumeration)
            {
                action(item);
            }

            return enumeration;
        }

        public static string? CalculateSerialNumberHash(string serialNumber)
        {
            // serialNumber must not be null. Each UTF-16 char is XORed in whole, and the multiply
            // wraps in the default unchecked context.
            var hashLength = serialNumber.Length;

            // FNV-1a Hash
            uint hash = 2166136261;

            for (int i = 0; i < hashLength; i++)
            {
                hash = (hash ^ serialNumber[i]) * 16777619;
            }

            // Folds the 32-bit hash to 16 bits by XORing its halves, giving four uppercase hex
            // digits.
            var foldedHash = (hash >> 16) ^ (hash & 0xffff);
            return foldedHash.ToString("X4");
        }

        public static string? GenerateDeviceName(string? model, string? serialNumber)
        {
            // If the model or serial is missing, the model is returned as is (possibly null) with
            // no suffix.
            if (string.IsNullOrWhiteSpace(model) || string.IsNullOrWhiteSpace(serialNumber))
            {
                return model;
            }

            return $"{model} {CalculateSerialNumberHash(serialNumber)}";
        }

        public static string? NormalizeKeyLightMk2Name(this string? deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return deviceName;
            }

            // Rewrites " MK 2 " as " MK.2 ", keeping the text after "Key Light" and the four
            // characters that follow. The pattern is unanchored, so text around the match stays.
            if (_keyLightMk2Regex.IsMatch(deviceName))
            {
                return _keyLightMk2Regex.Replace(deviceName, "Obvoto Key Light$1 MK.2 $2");
            }

            return deviceName;
        }

        public static bool IsValidMacAddress(this string? macAddress)
        {
            if (string.IsNullOrWhiteSpace(macAddress))
            {
                return false;
            }

            // True when any hex digit other than 0 appears. Length and separators are not checked,
            // so all-zero addresses and strings without hex digits are rejected.
            return macAddress.Any(c => Uri.IsHexDigit(c) && c != '0');
        }
        
        public static string? GenerateDeviceUniqueId(string? deviceName, string? macAddress, string? serialNumber)
        {
            // An empty MAC returns the serial, which may be null. An invalid MAC falls back to the
            // serial only when one exists; otherwise the given MAC goes into "name (mac)".
            if (string.IsNullOrEmpty(macAddress))
            {
                return serialNumber;
            }

            if (!IsValidMacAddress(macAddress) && !string.IsNullOrWhiteSpace(serialNumber))
            {
                return serialNumber;
            }

            return $"{deviceName} ({macAddress})";
        }

        public static string? ParseManufacturer(string model)
        {
            if (model.Contains("Obvoto"))
            {
                return "Obvoto";
            }

            if (model.Contains("Eve Systems"))
            {
                return "Eve Systems";
            }

            return null;
        }

        /// <summary>
        /// For a non-negative numerator and positive denominator: 7 and 3 give 3, and 6 and 3 give
        /// 2.
        /// </summary>
        public static int DivideByCeil(this int numerator, int denominator)
        {
            return (numerator + denominator - 1) / denominator;
        }

        public static T? GetAttribute<T>(this Enum value) where T : Attribute
        {
            // Lookup uses the name from ToString, so combined flags or undefined values find no
            // member and return null.
            var member = value.GetType().GetMember(value.ToString());
            if (member.Length < 1)
            {
                return null;
            }

            var attributes = member[0].GetCustomAttributes(typeof(T), false);
            if (attributes.Length == 0)
            {
                return null;
            }

            return (T)attributes[0];
        }

        public static bool HasAttribute<T>(this Enum value) where T : Attribute
        {
            return GetAttribute<T>(value) != null;
        }
        
        public static IEnumerable<(TEnum, TAttribute)> GetEnumValuesWithAttribute<TEnum, TAttribute>() where TEnum : Enum where TAttribute : Attribute
        {
            // GetFields also returns the enum's instance value__ field. It carries no attribute,
            // so it is skipped before GetValue(null) is reached.
            var fields = typeof(TEnum).GetFields();
            foreach (var field in fields)
            {
                var attributes = field.GetCustomAttributes(typeof(TAttribute), false);
                if (attributes.Length == 0)
                {
                    continue;
                }

                var enumValue = (TEnum)field.GetValue(null)!;
                var attribute = (TAttribute)attributes[0];

                yield return (enumValue, attribute);
            }
        }

        public static IEnumerable<(WiFiAccessoryType, ModelNameAttribute)> GetSupportedModels()
        {
            return ControlCenterExtensions.GetEnumValuesWithAttribute<WiFiAccessoryType, ModelNameAttribute>()
                                          .OrderByDescending(t => t.Item2.MatchPriority);
        }

        private static readonly Regex _keyLightMk2Regex = new Regex("Obvoto Key Light(.*) MK 2 (.{4})");

        #endregion Utilities
    }
}
