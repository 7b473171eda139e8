using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talvifen.Locale;
using Talvifen.IdentityGuard.Shared.Graphics;
using Microsoft.WindowsCE.Forms;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.IdentityGuard.Shared.Utils;
using Talvifen.IdentityGuard.Shared.Screens.Events;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens.Base;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    partial class PinEntry
    {
        private IContainer components;

        #region Component Designer generated code

        private CoreLabel lblPinEntry;
        private NumericTextBox txtPin;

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
            this.lblPinEntry = new Talvifen.IdentityGuard.Shared.Controls.CoreLabel();
            this.txtPin = new Talvifen.IdentityGuard.Shared.Controls.NumericTextBox();
            this.SuspendLayout();
            // 
            // lblPinEntry
            // 
            this.lblPinEntry.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPinEntry.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Regular);
            this.lblPinEntry.Location = new System.Drawing.Point(3, 0);
            this.lblPinEntry.Name = "lblPinEntry";
            this.lblPinEntry.Size = new System.Drawing.Size(170, 57);
            this.lblPinEntry.Text = "The identity requires you to protect the application with a PIN. Please enter a PI" +
                "N.";
            // 
            // txtPin
            // 
            this.txtPin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPin.Font = new System.Drawing.Font("Segoe Condensed", 14F, System.Drawing.FontStyle.Regular);
            this.txtPin.Location = new System.Drawing.Point(3, 60);
            this.txtPin.MaxLength = 4;
            this.txtPin.Name = "txtPin";
            this.txtPin.PasswordChar = '*';
            this.txtPin.Size = new System.Drawing.Size(170, 0);
            this.txtPin.TabIndex = 0;
            this.txtPin.TabStop = false;
            this.txtPin.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // PinEntry
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblPinEntry);
            this.Controls.Add(this.txtPin);
            this.Name = "PinEntry";
            this.Size = new System.Drawing.Size(176, 176);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
