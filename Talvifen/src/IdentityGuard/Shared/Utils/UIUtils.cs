/*
 * Lightens or darkens a colour by converting it to hue, saturation and value, adjusting saturation
 * and value, and converting back to RGB. Both public methods use the same private pair, RgbToHsv
 * and HsvToRgb. These follow the common six-sector model, with hue in degrees and saturation and
 * value from 0 to 1. Alpha from the input is not carried over, so results are opaque.
 */
namespace Talvifen.IdentityGuard.Shared.Utils
{
    using System;
    using System.Drawing;

    /// <summary>
    /// UI Helper methods for gradienting colours
    /// </summary>
    // ReSharper disable InconsistentNaming
    class UIUtils
    {
        /// <summary>
        /// Brightens up a color by adding Value
        /// </summary>
        /// <param name="color">Color to manipulate</param>
        /// <param name="factor">Value to add</param>
        /// <returns>Lighter colour</returns>
        public static Color GetLighterColor(Color color, float factor)
        {
            var r = color.R;
            var g = color.G;
            var b = color.B;

            float h, s, v;
            RgbToHsv(r, g, b, out h, out s, out v);

            // Lightening also lowers saturation by half the factor, clamped to 0..1, while value
            // is only capped at 1. Pure red with factor 0.2 goes from s 1, v 1 to s 0.9, v 1,
            // which converts back to about (255, 25, 25).
            s = Math.Max(Math.Min(s - factor * 0.5f, 1f), 0f);
            v = Math.Min(v + factor, 1f);

            return HsvToRgb(h, s, v);

        }


        /// <summary>
        /// Darken a color [by some percent]
        /// </summary>
        /// <param name="color">Color to manipulate</param>
        /// <param name="factor">Factor to subtract value by</param>
        /// <returns>Darker colour</returns>
        public static Color GetDarkerColor(Color color, float factor)
        {
            var r = color.R;
            var g = color.G;
            var b = color.B;

            float h, s, v;
            RgbToHsv(r, g, b, out h, out s, out v);

            // Value is clamped to 0..1, and hue and saturation are kept. White darkened by 0.5 has
            // v 0.5 and comes back as (127, 127, 127), because the conversion truncates 127.5.
            v = Math.Max(Math.Min(v - factor, 1f), 0f);

            return HsvToRgb(h, s, v);
        }


        /// <summary>
        /// h is in degrees, 0 up to 360, computed from whichever channel is largest; s and v are in
        /// 0..1.
        /// </summary>
        private static void RgbToHsv(int r, int g, int b, out float h, out float s, out float v)
        {
            var cmin = Min(r, g, b);
            var cmax = Max(r, g, b);
            // Spread of the channels scaled to 0..1; zero means a grey, which gets hue 0 and
            // saturation 0.
            var delta = (cmax - cmin) / 255f;

            var rPrime = r / 255f;
            var gPrime = g / 255f;
            var bPrime = b / 255f;

            var hPrime = 0f;

            var V = cmax / 255f;

            float S;

            if (delta == 0)
            {
                hPrime = 0f;
                S = 0f;
            }
            else
            {
                // V is never zero here, because a non-zero delta needs cmax above zero.
                S = delta / V;

                // The largest channel picks the 120-degree sector, checking red first, so ties go
                // to red and then green. Pure blue (0, 0, 255) gives 4 + 0 = 4, which becomes 240
                // degrees.
                if (r == cmax)
                {
                    hPrime = (gPrime - bPrime) / delta;
                }
                else if (g == cmax)
                {
                    hPrime = 2 + (bPrime - rPrime) / delta;
                }
                else if (b == cmax)
                {
                    hPrime = 4 + (rPrime - gPrime) / delta;
                }

                hPrime *= 60;
                // Red largest with blue above green gives a negative angle, which wraps into
                // 0..360.
                if (hPrime < 0)
                {
                    hPrime += 360;
                }
            }

            h = hPrime;
            s = S;
            v = V;
        }

        private static Color HsvToRgb(float h, float s, float v)
        {
            float r = 0f, g = 0f, b = 0f;

            // Zero saturation is a grey, so every channel equals v.
            if (s == 0)
            {
                r = v;
                g = v;
                b = v;

            }
            else
            {
                // Maps hue to a sector from 0 up to 6; the modulo folds 360 back to 0, so i is
                // 0..5 for hues from RgbToHsv.
                h = h / 60 % 6;

                var i = (int)Math.Floor(h);

                // f is the position inside the sector; p, q and t are the lowest, falling and
                // rising channel levels for that sector.
                var f = h - i;
                var p = v * (1 - s);
                var q = v * (1 - s * f);
                var t = v * (1 - s * (1 - f));

                switch (i)
                {
                    case 0: //red_ish
                        r = v;
                        g = t;
                        b = p;
                        break;

                    case 1:// Yellow ish
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2: // Green ish
                        r = p;
                        g = v;
                        b = t;
                        break;

                    case 3: // Blue Green ISH
                        r = p;
                        g = q;
                        b = v;
                        break;

                    case 4: // Blue ish
                        r = t;
                        g = p;
                        b = v;
                        break;

                    case 5: // Red / Maroon ish
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }

            // Channels are scaled to 0..255 by truncation, not rounding, packed into one 24-bit
            // value, and unpacked again before building an opaque Color.
            var hexValue = (((int)(r * 255)) << 16 | ((int)(g * 255)) << 8 | ((int)(b * 255)));

            r = (hexValue & (255 << 16)) >> 16;
            g = (hexValue & (255 << 8)) >> 8;
            b = hexValue & 255;

            return Color.FromArgb((int)r, (int)g, (int)b);
        }

        /// <summary>
        /// Smallest of three ints; RgbToHsv uses it with Max to get the channel range.
        /// </summary>
        private static int Min(int a, int b, int c)
        {
            if (a < b)
            {
                return (a < c) ? a : c;
            }

            return (b < c) ? b : c;
        }

        private static int Max(int a, int b, int c)
        {
            if (a > b)
            {
                return (a > c) ? a : c;
            }

            return (b > c) ? b : c;
        }

    }

}
