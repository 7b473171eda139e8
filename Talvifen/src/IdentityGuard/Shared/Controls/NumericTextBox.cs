/*
 * Lets digits, backspace (char 8) and periods through to normal key handling; every other typed
 * character is marked handled and dropped.
 */
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class NumericTextBox : FocusTextBox
    {
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar) || e.KeyChar == (char)8 || e.KeyChar == '.')
            {
                base.OnKeyPress(e);
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}
