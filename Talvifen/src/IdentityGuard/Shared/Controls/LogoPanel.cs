/*
 * A control that paints a background panel image and, over it, either a centered logo image or,
 * when no logo is set, its Text centered in gray. PrePaint sizes the control and the background
 * panel from the current DimensionSet. The logo is centered against the panel size current when
 * LogoImage is assigned, so that centering reflects PrePaint only if PrePaint ran first. Up and
 * Down keys move focus between sibling controls.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Graphics;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class LogoPanel : Control, IPrePaint
    {
        private System.Drawing.Graphics _graphics;

        private AlphaPictureBox _panel;
        private AlphaPictureBox _logo;

        public AlphaImage LogoImage
        {
            get { return _logo.Image; }
            set
            {
                _logo.Image = value;

                if (value != null)
                {
                    _logo.Size = value.Size;
                    // Halving by shift centers the logo, e.g. panel 200 wide and logo 120 gives
                    // (200-120)>>1 = 40; a logo larger than the panel gets a negative offset.
                    _logo.Location = new Point((_panel.Width - _logo.Width) >> 1, (_panel.Height - _logo.Height) >> 1);
                }

            }
        }

        public LogoPanel()
        {
            Initialize();

            _graphics = CreateGraphics();
        }

        private void Initialize()
        {
            BackColor = App.Context.BackColor;

            _panel = new AlphaPictureBox();
            _logo = new AlphaPictureBox();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Under Mono a Graphics from CreateGraphics keeps the size the control had when it was
            // made, so painting goes through the paint event's.
            _graphics = e.Graphics;

            // The background image is fetched again on every paint.
            _panel.Image = App.Context.ImageFactory.GetLogoPanel();
            _panel.DrawImage(_graphics);

            if (_logo.Image != null)
            {
                _logo.DrawImage(_graphics);
                // A logo takes precedence, so Text is drawn only when no logo image is set.
                return;
            }

            if (!string.IsNullOrEmpty(Text))
            {
                var dimensions = DimensionSet.Current;

                int size = dimensions.HeaderFontSize;

                using (Font headerFont = new Font("Nina", size, FontStyle.Regular))
                {
                    using (Brush fontBrush = new SolidBrush(Color.Gray))
                    {
                        Rectangle rect = ClientRectangle;
                        StringFormat format = new StringFormat
                            {
                                Alignment = StringAlignment.Center,
                                LineAlignment = StringAlignment.Center
                            };

                        _graphics.DrawString(Text, headerFont, fontBrush, rect, format);
                    }
                }

            }

        }

        public void PrePaint()
        {
            var dimensions = DimensionSet.Current;

            Size = new Size(dimensions.LogoPanelWidth, dimensions.LogoPanelHeight);

            _panel.Location = Point.Empty;
            _panel.Size = Size;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                // Down moves forward and Up backward, wrapping past the last or first control.
                bool forward = e.KeyCode == Keys.Down;
                Parent.SelectNextControl(this, forward, true, true, true);
            }

            // Every key is marked handled, not only Up and Down.
            e.Handled = true;

            base.OnKeyDown(e);
        }
    }


}
