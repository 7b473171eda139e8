using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    partial class Advanced
    {
        private IContainer components;

        #region Component Designer generated code

        private Panel pnlMessage;
        private Label lblReactivateMessage;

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMessage = new System.Windows.Forms.Panel();
            this.lblReactivateMessage = new System.Windows.Forms.Label();
            this.pnlMessage.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMessage
            // 
            this.pnlMessage.BackColor = System.Drawing.Color.Transparent;
            this.pnlMessage.Controls.Add(this.lblReactivateMessage);
            this.pnlMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlMessage.Location = new System.Drawing.Point(0, 0);
            this.pnlMessage.Name = "pnlMessage";
            this.pnlMessage.Size = new System.Drawing.Size(176, 176);
            // 
            // lblReactivateMessage
            // 
            this.lblReactivateMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblReactivateMessage.Font = new System.Drawing.Font("Segoe Condensed", 11F, System.Drawing.FontStyle.Regular);
            this.lblReactivateMessage.Location = new System.Drawing.Point(5, 5);
            this.lblReactivateMessage.Name = "lblReactivateMessage";
            this.lblReactivateMessage.Size = new System.Drawing.Size(166, 171);
            // 
            // Advanced
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.pnlMessage);
            this.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Regular);
            this.Name = "Advanced";
            this.Size = new System.Drawing.Size(176, 176);
            this.pnlMessage.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
