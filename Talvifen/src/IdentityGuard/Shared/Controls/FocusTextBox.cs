using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class FocusTextBox : WatermarkTextBox
    {

        /// <summary>
        /// Gets or set the textbox color when not focused.
        /// </summary>
        public Color UnfocusedColor { get; set; }

        /// <summary>
        /// Gets or sets the textbox color when focused.
        /// </summary>
        public Color FocusedColor { get; set; }

        /// <summary>
        /// Creates a new instance of this control.
        /// </summary>
        public FocusTextBox()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes this control's default values and items.
        /// </summary>
        private void Initialize()
        {
            // Colours are read at each focus change, so later changes to either property apply
            // from the next focus event.
            base.GotFocus += new EventHandler(FocusTextBox_GotFocus);
            base.LostFocus += new EventHandler(FocusTextBox_LostFocus);
            // BackColor is not set here, so UnfocusedColor shows only after the first loss of
            // focus.
            UnfocusedColor = Color.Gainsboro;
            FocusedColor = App.Context.ForeColor;
            ForeColor = Color.Black;
        }

        /// <summary>
        /// Called when this textbox has lost focus.
        /// </summary>
        public void FocusTextBox_LostFocus(object sender, EventArgs e)
        {
            BackColor = UnfocusedColor;
        }

        /// <summary>
        /// Called when this textbox has gained focus.
        /// </summary>
        public void FocusTextBox_GotFocus(object sender, EventArgs e)
        {
            // Read-only boxes keep their background on focus, but losing focus still applies
            // UnfocusedColor.
            if (base.ReadOnly) { return; }
            BackColor = FocusedColor;
        }
    }
}
