/*
 * Shows a localized title and message in a scrollable view colored from the application context.
 * On each resize the message panel is set to the measured height of its label, which gives
 * AutoScroll the real content height to scroll through. The Up and Down keys scroll the view in
 * steps of five pixels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.Locale;
using Talvifen.IdentityGuard.Shared.Screens.Base;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    public partial class Advanced : TalvifenControl
    {
        #region Constructors

        public Advanced()
        {
            InitializeComponent();
            Initialize();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the UI
        /// </summary>
        private void Initialize()
        {
            this.Text = Resources.AdvancedTitle;
            lblReactivateMessage.Text = Resources.AdvancedMessage;

            BackColor = App.Context.BackColor;
            pnlMessage.BackColor = App.Context.BackColor;

            lblReactivateMessage.ForeColor = App.Context.ForeColor;

            AutoScroll = true;
        }

        #endregion

        /// <summary>
        /// Override to catch the scroll arrows
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Up ||
                e.KeyCode == System.Windows.Forms.Keys.Down)
            {
                int dir = e.KeyCode == System.Windows.Forms.Keys.Down ? 5 : -5;
                // AutoScrollPosition reads back negative offsets but is set with positive ones,
                // hence the negation: when scrolled 20 pixels down it reads -20, and Down sets it
                // to 25.
                this.AutoScrollPosition = new Point(0, -AutoScrollPosition.Y + dir);
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        ///<summary>
        /// Override to hide the SIP
        ///</summary>
        ///<param name="e"></param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            HideSIP(null, EventArgs.Empty);
        }

        ///<summary>
        /// Override to reset the panel height 
        ///</summary>
        ///<param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            Rectangle toMeasure = lblReactivateMessage.ClientRectangle;
            // The height is left unbounded so the measurement returns the full wrapped height of
            // the text at the label's current width.
            toMeasure.Height = Int32.MaxValue;

            Size measured = Graphics.CFMeasureString.MeasureString(lblReactivateMessage,
                lblReactivateMessage.Text, toMeasure);

            // Adds the label's top offset (5 in the designer) so the panel encloses the whole
            // label; the label is anchored on all four sides and grows with the panel.
            pnlMessage.Height = measured.Height + lblReactivateMessage.Top;

            base.OnResize(e);
        }
    }
}
