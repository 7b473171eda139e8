using System;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.IdentityGuard.Shared.Unmanaged;

namespace Talvifen.IdentityGuard.Shared.Controls {

    public partial class CoreLabel : Control {

        public CoreLabel() {

            InitializeComponent();
        }

        /// <summary>
        /// OnPaint draws the text itself, so any text change has to force a repaint.
        /// </summary>
        protected override void OnTextChanged(EventArgs e) {
            //force re-draw
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e) {
            //grab the raw device context from the native area, and paint directly to allow true alpha blending
            var hdc = e.Graphics.GetHdc();
            CoreDll.Rect rect = new CoreDll.Rect(ClientRectangle);

            CoreDll.SetBkColor(hdc, BackColor.ToWin32());
            
            CoreDll.SetTextColor(hdc, ForeColor.ToWin32());
            var font = this.Font.ToHfont();
            var oldFont = CoreDll.SelectObject(hdc, font);

            CoreDll.DrawText(hdc, this.Text, Text.Length, ref rect, CoreDll.DT_WORDBREAK);
            
            // The previous font is selected back into the device context before it is released,
            // and the font made for this paint is deleted.
            CoreDll.SelectObject(hdc, oldFont);
            CoreDll.DeleteObject(font);
            e.Graphics.ReleaseHdc(hdc);
        }
    }
}
