#region Using Directives

using System;
using Talvifen.IdentityGuard.Shared.Screens.Base;
using System.Drawing;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Controls;
using Microsoft.WindowsCE.Forms;
using Talvifen.IdentityGuard.Shared;

#endregion

namespace Talvifen.IdentityGuard.Shared.Screens
{
    /// <summary>
    /// Locked Out Screen.
    /// </summary>
    public class LockedOut : TalvifenControl
    {
        #region Designer

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlMessage;
        private System.Windows.Forms.Label lblApplicationLocked;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlMessage = new System.Windows.Forms.Panel();
            this.lblApplicationLocked = new System.Windows.Forms.Label();
            this.pnlMessage.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMessage
            // 
            this.pnlMessage.BackColor = System.Drawing.Color.Transparent;
            this.pnlMessage.Controls.Add(this.lblApplicationLocked);
            this.pnlMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlMessage.Location = new System.Drawing.Point(0, 0);
            this.pnlMessage.Name = "pnlMessage";
            this.pnlMessage.Size = new System.Drawing.Size(176, 176);
            // 
            // lblApplicationLocked
            // 
            this.lblApplicationLocked.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblApplicationLocked.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Regular);
            this.lblApplicationLocked.Location = new System.Drawing.Point(5, 5);
            this.lblApplicationLocked.Name = "lblApplicationLocked";
            this.lblApplicationLocked.Size = new System.Drawing.Size(166, 171);
            this.lblApplicationLocked.Text = "Label";
            this.lblApplicationLocked.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // LockedOut
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.pnlMessage);
            this.Name = "LockedOut";
            this.Size = new System.Drawing.Size(176, 176);
            this.pnlMessage.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Logic

        #region Constructors / Destructors

        /// <summary>
        /// Instantiates the Locked Out screen.
        /// </summary>
        public LockedOut()
        {
            // Initialize must run after InitializeComponent because it overwrites the designer's
            // label text, its TopRight alignment and the Transparent panel colour.
            InitializeComponent();

            // Perform the initializations.
            Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Manipulate the controls that exist on the screen.
        /// </summary>
        private void Initialize()
        {
            // Set the label.
            lblApplicationLocked.Text = Locale.Resources.LockedOutMessage;
            lblApplicationLocked.TextAlign = ContentAlignment.TopCenter;

            // background
            this.BackColor = App.Context.BackColor;
            pnlMessage.BackColor = App.Context.BackColor;

            // font color
            lblApplicationLocked.ForeColor = App.Context.ForeColor;
        }

        /// <summary>
        /// Hides the Microsoft SIP, this is done because this form is full screen.
        /// </summary>
        /// <param name="e">
        /// Contains information relevant to an event.
        /// </param>
        protected override void OnGotFocus(EventArgs e)
        {
            // HideSIP has an event-handler signature, so it is called with no sender and empty
            // arguments.
            base.OnGotFocus(e);

            // this is a full-screen form, so hide the SIP
            HideSIP(null, EventArgs.Empty);
        }

        /// <summary>
        /// Overrides <see cref="System.Windows.Forms.Control.OnResize"/>. The correct height of the Label is calculated.
        /// </summary>
        /// <param name="e">
        /// Contains information relevant to an event.
        /// </param>
        protected override void OnResize(EventArgs e)
        {
            Rectangle tmpLblClientRectangle = this.lblApplicationLocked.ClientRectangle;

            // With an unbounded height, only the label's width limits wrapping, so the measured
            // height covers the whole wrapped text.
            tmpLblClientRectangle.Height = Int32.MaxValue;

            Size tmpSize;

            // The panel is docked Top, so only its height is set. The label sits at Top 5 with no
            // bottom gap and is anchored on all sides, so it follows. For example, text 60 high
            // gives a 65 high panel and a 60 high label.
            tmpSize = CFMeasureString.MeasureString(lblApplicationLocked, lblApplicationLocked.Text, tmpLblClientRectangle);

            // fix the height of the panel
            pnlMessage.Height = tmpSize.Height + lblApplicationLocked.Top;
            // This runs after the panel height is set, so Resize subscribers see the final layout.
            base.OnResize(e);
        }

        #endregion

        #endregion
    }
}
