using System.Drawing;
using System.Globalization;

namespace Talvifen.IdentityGuard.Shared.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Reads an HTML colour such as "#dd0000".
        /// </summary>
        public static Color FromHexColor(this string hex) {
            int rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff);
        }

        /// <summary>
        /// The Win32 COLORREF, 0x00BBGGRR.
        /// </summary>
        public static int ToWin32(this Color color) {
            return color.R | (color.G << 8) | (color.B << 16);
        }
    }
}
