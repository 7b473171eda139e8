using System.Drawing;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Graphics;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    /// <summary>
    /// Holds an image and the bounds to draw it in. It never paints itself: the owner draws it on
    /// its own surface through DrawImage. It starts hidden, so as a child it does not cover what
    /// the owner draws.
    /// </summary>
    public class AlphaPictureBox : Control
    {
        public AlphaImage Image { get; set; }

        public AlphaPictureBox()
        {
            Visible = false;
        }

        /// <summary>
        /// Draws the image stretched to Bounds on the given surface, which must be the parent's
        /// or the owner's, since Bounds is in its coordinates.
        /// </summary>
        public void DrawImage(System.Drawing.Graphics graphics)
        {
            Image.Draw(graphics, new Rectangle(Left, Top, Right, Bottom));
        }
    }
}
