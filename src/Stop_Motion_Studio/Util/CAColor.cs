using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using Windows.UI;

namespace Stop_Motion_Studio.Util
{
    /// <summary>
    /// Color util class use to access system color
    /// Exixst becasue unlike languge color only alow to get color by name instead of by string value
    /// </summary>
    class CAColor
    {
        /// <summary>
        /// Get system color from resource
        /// </summary>
        public static Windows.UI.Color StopMotionStudioProColor
        {
            get
            {
                // The key must exist in the application resources and hold a Color; a missing key
                // or a brush of the same name makes this getter throw at the cast.
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["StopMotionStudioProColor"];
            }
        }

        /// <summary>
        /// Get system color from resource
        /// </summary>
        public static Windows.UI.Color SytemCyan
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemCyan"];
            }
        }
        /// <summary>
        /// Get system purple color from resource
        /// </summary>
        public static Windows.UI.Color SytemPurple
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemPurple"];
            }
        }

        /// <summary>
        /// Get system blue from resouce
        /// </summary>
        public static Windows.UI.Color SystemBlue
        {
            get
            {
                // Reads the same "SytemBlue" key as SytemBlue, so both properties always return
                // the same colour.
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemBlue"];
            }
        }/// <summary>
        /// Get system brown from resouce
        /// </summary>
        public static Windows.UI.Color SystemBrown
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemBrown"];
            }
        }

        /// <summary>
        /// Get system orange color from resource
        /// </summary>
        public static Windows.UI.Color SytemOrange
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemOrange"];
            }
        }
        /// <summary>
        /// Get system indigo color from resource
        /// </summary>
        public static Windows.UI.Color SytemIndigo
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemIndigo"];
            }
        }
        /// <summary>
        /// Get system green color from resource
        /// </summary>
        public static Windows.UI.Color SytemGreen
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemGreen"];
            }
        }
        /// <summary>
        /// Get system grey color from resource
        /// </summary>
        public static Windows.UI.Color Grey
        {
            get
            {
                // The property is named Grey but the resource key keeps the "Sytem" spelling used
                // by the other keys.
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemGrey"];
            }
        }
        /// <summary>
        /// Get system teal color from resource
        /// </summary>
        public static Windows.UI.Color SytemTeal
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemTeal"];
            }
        }
        /// <summary>
        /// Get system yellow color from resource
        /// </summary>
        public static Windows.UI.Color SytemYellow
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemYellow"];
            }
        }
        /// <summary>
        /// Get system blue color from resource
        /// </summary>
        public static Windows.UI.Color SytemBlue
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemBlue"];
            }
        }
        /// <summary>
        /// Get system red color from resource
        /// </summary>
        public static Windows.UI.Color SytemRed
        {
            get
            {
                return (Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["SytemRed"];
            }
        }
        /// <summary>
        /// Get a dictionary version of the given color ued for plist import
        /// </summary>
        /// <param name="color">color use to create dictionary entry</param>
        /// <returns></returns>
        public static System.Collections.Generic.Dictionary<string, object> GetDictionaryForColor(Windows.UI.Color color)
        {
            double alpha = color.A;
            double red = color.R;
            double green = color.G;
            double blue = color.B;
            // Each channel is scaled from 0..255 to 0..1, so 255 becomes 1.0 and 128 becomes about
            // 0.502. Keys are lower-case and must match those read back by GetColorFromDictonary.
            return new System.Collections.Generic.Dictionary<string, object>() { { "alpha", alpha / 255.0 }, { "red", red / 255.0 }, { "blue", blue / 255.0 }, { "green", green / 255.0 } };
        }

        /// <summary>
        /// Get a color from a dictionary used for plist import
        /// </summary>
        /// <param name="dict">dictionary containing color</param>
        /// <returns></returns>
        public static Windows.UI.Color GetColorFromDictonary(System.Collections.Generic.Dictionary<string, object> dict)
        {
            float alpha = (float)Convert.ToDouble(dict["alpha"]);
            float red = (float)Convert.ToDouble(dict["red"]);
            float green = (float)Convert.ToDouble(dict["green"]);
            float blue = (float)Convert.ToDouble(dict["blue"]);
            // The cast truncates toward zero, so 0.502 * 255 = 128.01 gives 128, but 0.5 gives
            // 127. A value outside 0..1 does not clamp to the byte range.
            return Color.FromArgb((byte)(alpha * 255), (byte)(red * 255), (byte)(green * 255), (byte)(blue * 255));
        }
        /// <summary>
        /// Get color from a dictonary. Used in plist import
        /// </summary>
        /// <param name="dict">dictionay to get color from </param>
        /// <returns></returns>
        public static Windows.UI.Color GetColorFromDictonary(System.Collections.Generic.Dictionary<string, float> dict)
        {
            float alpha = (float)dict["alpha"];
            float red = dict["red"];
            float green = dict["green"];
            float blue = dict["blue"];
            // Same scaling as the object overload. A missing key throws KeyNotFoundException.
            return Color.FromArgb((byte)(alpha * 255), (byte)(red * 255), (byte)(green * 255), (byte)(blue * 255));
        }
        /// <summary>
        /// Convert color to a hexstring.Only returns the rgb hexstring no alpha value
        /// </summary>
        /// <param name="color">Color to convert to hex</param>
        /// <returns>hex value of color</returns>
        public static string ToHexString(Windows.UI.Color color)
        {
            // Alpha is dropped, so parsing this string back with FromString always gives an opaque
            // colour.
            return String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Get a list of predefined hexstrings of predefined colors
        /// </summary>
        /// <returns>list og hex strings</returns>
        public static System.Collections.Generic.List<string> GetPredefinedColors()
        {
            // Entries are lower-case six-digit hex strings, which FromString accepts through its
            // 7-character case.
            return new System.Collections.Generic.List<string>()
            {
                "#e44913", //Made for stop motion Orange
                "#fdb632", //Made for stop motion Yellow
                "#287f88", //Made for stop motion Mint
                "#6a8013", //Made for stop motion Green
                "#b88faa", //Made for stop motion Pink

                "#000000", "#ffffff", "#00ffff", "#ff00ff", "#5c5cff", "#ffff00", "#ff0000", // https://developer.mozilla.org/en-US/docs/Web/CSS/color_value
                "#1abc9c", "#16a085", "#2ecc71", "#27ae60", "#3498db", "#2980b9", "#9b59b6", // https://htmlcolorcodes.com/flat-color-picker/
                "#8e44ad", "#f1c40f", "#f39c12", "#e67e22", "#d35400", "#e74c3c", "#c0392b",
                "#ecf0f1", "#bdc3c7", "#95a5a6", "#7f8c8d", "#34495e", "#2c3e50"
            };
        }

        /// <summary>
        /// Create a color from a colorstring based on the Classic colorstring definitions
        /// </summary>
        /// <param name="c">colors</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FormatException"></exception>
        public static Windows.UI.Color FromString(string c)
        {
            // Null and empty input are rejected before c[0] is read.
            if (string.IsNullOrEmpty(c))
            {
                throw new ArgumentException("Invalid color string.", "c");
            }

            if (c[0] == '#')
            {
                switch (c.Length)
                {
                    // "#AARRGGBB": alpha sits in the top byte, e.g. "#80FF0000" gives A=128,
                    // R=255, G=0, B=0.
                    case 9:
                        {
                            uint arg = Convert.ToUInt32(c.Substring(1), 16);
                            byte a = (byte)(arg >> 24);
                            byte r = (byte)(arg >> 16 & 255u);
                            byte g = (byte)(arg >> 8 & 255u);
                            byte b = (byte)(arg & 255u);

                            return Windows.UI.Color.FromArgb(a, r, g, b);
                        }
                    // "#RRGGBB" is always opaque. Convert.ToUInt32 throws FormatException on
                    // non-hex digits.
                    case 7:
                        {
                            uint arg2 = Convert.ToUInt32(c.Substring(1), 16);
                            byte r2 = (byte)(arg2 >> 16 & 255u);
                            byte g2 = (byte)(arg2 >> 8 & 255u);
                            byte b2 = (byte)(arg2 & 255u);

                            return Windows.UI.Color.FromArgb(255, r2, g2, b2);
                        }
                    // "#ARGB" shorthand: each 4-bit nibble n is widened to (n << 4 | n), so F
                    // becomes 0xFF and 8 becomes 0x88.
                    case 5:
                        {
                            ushort arg3 = Convert.ToUInt16(c.Substring(1), 16);
                            byte a2 = (byte)(arg3 >> 12);
                            byte r3 = (byte)(arg3 >> 8 & 15);
                            byte g3 = (byte)(arg3 >> 4 & 15);
                            byte b3 = (byte)(arg3 & 15);
                            // Widening nibble 0xA gives 0xAA, which maps 0..15 evenly onto 0..255.
                            a2 = (byte)(a2 << 4 | a2);
                            r3 = (byte)(r3 << 4 | r3);
                            g3 = (byte)(g3 << 4 | g3);
                            b3 = (byte)(b3 << 4 | b3);

                            return Windows.UI.Color.FromArgb(a2, r3, g3, b3);
                        }
                    // "#RGB" shorthand, opaque, with the same nibble widening as the 5-character
                    // case.
                    case 4:
                        {
                            ushort arg4 = Convert.ToUInt16(c.Substring(1), 16);
                            byte r4 = (byte)(arg4 >> 8 & 15);
                            byte g4 = (byte)(arg4 >> 4 & 15);
                            byte b4 = (byte)(arg4 & 15);
                            r4 = (byte)(r4 << 4 | r4);
                            g4 = (byte)(g4 << 4 | g4);
                            b4 = (byte)(b4 << 4 | b4);

                            return Windows.UI.Color.FromArgb(255, r4, g4, b4);
                        }
                    // Other lengths after '#', for example "#12", throw here.
                    default:
                        throw new FormatException(String.Format("The {0} string passed in the c argument is not a recognized Color format.", c));
                }
            }
            else if (c.Length > 3 && c[0] == 's' && c[1] == 'c' && c[2] == '#')
            {
                // Color from ARBG double based string         
                string[] array = c.Split(',');
                if (array.Length == 4)
                {
                    // Substring(3) strips the "sc#" prefix from the first field. double.Parse uses
                    // the current culture, so a decimal comma would split the string badly before
                    // parsing.
                    double a3 = double.Parse(array[0].Substring(3));
                    double r5 = double.Parse(array[1]);
                    double g5 = double.Parse(array[2]);
                    double b5 = double.Parse(array[3]);
                    return Windows.UI.Color.FromArgb((byte)(a3 * 255.0), (byte)(r5 * 255.0), (byte)(g5 * 255.0), (byte)(b5 * 255.0));
                }
                else if (array.Length == 3)
                {
                    double a3 = double.Parse(array[0].Substring(3));
                    double r5 = double.Parse(array[1]);
                    double g5 = double.Parse(array[2]);

                    // With three fields the parsed values are treated as R, G and B and alpha is
                    // fixed at 255, even though the variable names say otherwise.
                    return Windows.UI.Color.FromArgb(255, (byte)(a3 * 255.0), (byte)(r5 * 255.0), (byte)(g5 * 255.0));
                }
                else
                {
                    throw new FormatException(String.Format("The {0} string passed in the c argument is not a recognized Color format (sc#[scA,]scR,scG,scB).", c));
                }
            }
            // Any string that starts with neither '#' nor "sc#" returns red and does not throw.
            return Microsoft.UI.Colors.Red;
        }
    }
}
