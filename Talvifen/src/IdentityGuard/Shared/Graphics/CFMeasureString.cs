using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Graphics
{
    public static class CFMeasureString
    {
        /// <summary>
        /// Measures the text in the control's font, wrapped at the rectangle's width. Only the
        /// width of the rectangle is used; the height grows with the text.
        /// </summary>
        public static Size MeasureString(Control control, string text, Rectangle rect)
        {
            using (var graphics = control.CreateGraphics())
            {
                SizeF size = graphics.MeasureString(text, control.Font, rect.Width);
                return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            }
        }
    }
}
