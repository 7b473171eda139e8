using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    /// <summary>
    /// A text box that shows TextPrompt in gray while it holds no text. The prompt is only drawn:
    /// Text stays empty.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        private const int WM_PAINT = 0x000F;

        private string _textPrompt;

        public string TextPrompt
        {
            get { return _textPrompt; }
            set
            {
                _textPrompt = value;
                Invalidate();
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // Drawn after the box has painted itself, over its empty text area.
            if (m.Msg == WM_PAINT && TextLength == 0 && !string.IsNullOrEmpty(_textPrompt))
            {
                using (var graphics = CreateGraphics())
                using (var brush = new SolidBrush(SystemColors.GrayText))
                {
                    graphics.DrawString(_textPrompt, Font, brush, 1, 1);
                }
            }
        }

        /// <summary>
        /// Repaints the whole box, so the prompt goes with the first character and comes back
        /// when the last is deleted.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            Invalidate();
            base.OnTextChanged(e);
        }
    }
}
