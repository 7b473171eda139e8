using System;
using System.Drawing;
using System.Windows.Forms;
using Talvifen.Locale;
using Talvifen.IdentityGuard.Shared.Graphics;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    /// <summary>
    /// Footer strip with the logo at the right edge and the "powered by" caption ending just left
    /// of it.
    /// </summary>
    public class Footer : Control, IPrePaint
    {
        private AlphaPictureBox _logo;
        private System.Drawing.Graphics _graphics;
        public Footer()
        {
            Initialize();
            // Created after Initialize; OnPaint draws through the paint event's Graphics instead.
            _graphics = CreateGraphics();
        }

        /**
         * This method is responsible for initializing all of this window's
         * child components and establishing their sizes and locations based
         * on simple, fixed, prescribed pixel-based.
         */
        private void Initialize()
        {
            DimensionSet dimensions = DimensionSet.Current;

            BackColor = App.Context.BackColor;
            Font = new Font("Nina", dimensions.FooterFontSize, FontStyle.Bold);
            // The logo starts 2 pixels from the right edge; OnResize moves it again whenever the
            // size changes.
            _logo = new AlphaPictureBox
                        {
                            Location = new Point(dimensions.Width - dimensions.TalvifenLogoWidth - 2, 2),
                            Size = new Size(dimensions.TalvifenLogoWidth,dimensions.TalvifenLogoHeight),
                            Image = App.Context.ImageFactory.GetTalvifenLogo()
                        };

            Size = new Size(dimensions.Width, dimensions.FooterHeight);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The shift binds looser than the subtraction, so this is (height - logo height) / 2.
            // A 30 px footer with a 20 px logo gives 5. A taller logo clamps to 0.
            int verticalPosition = Math.Max(0, Size.Height - _logo.Size.Height >> 1);
            _logo.Location = new Point(Size.Width - _logo.Size.Width - 2, verticalPosition);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Under Mono a Graphics from CreateGraphics keeps the size the control had when it was
            // made, so painting goes through the paint event's.
            _logo.DrawImage(e.Graphics);
            DimensionSet dimensions = DimensionSet.Current;
            DrawPoweredByText(dimensions, e);
        }

        private void DrawPoweredByText(DimensionSet set, PaintEventArgs e)
        {
            string value = Resources.PoweredBy;
            Rectangle area = new Rectangle(0, 0, Width, Height);
            // Subtracting the logo width plus 4 keeps the text clear of the logo and its 2 pixel
            // margin.
            area.Width = area.Width - _logo.Size.Width - 4;
            // Far on both axes puts the caption at the bottom right of the reduced area.
            using (SolidBrush brush = new SolidBrush(App.Context.ForeColor))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far })
            {
                e.Graphics.DrawString(value, Font, brush, area, format);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _graphics.Dispose();
                _graphics = null;
            }
            base.Dispose(disposing);
        }

        public void PrePaint()
        {
        }
    }
}
