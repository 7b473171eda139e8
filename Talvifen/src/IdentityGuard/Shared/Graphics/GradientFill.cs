using System.Drawing;
using System.Drawing.Drawing2D;

namespace Talvifen.IdentityGuard.Shared.Graphics
{
    public static class GradientFill
    {
        /// <summary>
        /// Fills the rectangle with a vertical gradient through the colours, spaced evenly from
        /// the top edge (the first colour) to the bottom edge (the last).
        /// </summary>
        public static void FillTopToBottom(System.Drawing.Graphics graphics, Rectangle rect, params Color[] colors)
        {
            var positions = new float[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                positions[i] = (float)i / (colors.Length - 1);
            }

            using (var brush = new LinearGradientBrush(rect, colors[0], colors[colors.Length - 1], LinearGradientMode.Vertical))
            {
                brush.InterpolationColors = new ColorBlend { Colors = colors, Positions = positions };
                // Flipping the tiles keeps the first row from taking the last colour.
                brush.WrapMode = WrapMode.TileFlipXY;
                graphics.FillRectangle(brush, rect);
            }
        }
    }
}
