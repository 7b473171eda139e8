using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace Talvifen.IdentityGuard.Shared.Screens.Base
{
    /// <summary>
    /// Base of the program's forms. Like a device form it has no frame and fills the screen's
    /// working area, and it owns the soft keyboard.
    /// </summary>
    public class TalvifenForm : Form
    {
        public InputPanel SoftKeyboard { get; private set; }

        public TalvifenForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            SoftKeyboard = new InputPanel();
        }

        protected override void OnLoad(EventArgs e)
        {
            Bounds = Screen.PrimaryScreen.WorkingArea;
            base.OnLoad(e);
        }

        /// <summary>
        /// Runs the action with layout suspended, so a screen change is laid out once at the end.
        /// </summary>
        public void WithSuspendLayout(Action action)
        {
            SuspendLayout();
            action();
            ResumeLayout(true);
        }
    }
}
