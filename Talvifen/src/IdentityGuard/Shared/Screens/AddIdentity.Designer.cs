using Talvifen.IdentityGuard.Shared.Controls;

namespace Talvifen.IdentityGuard.Shared.Screens {
    partial class AddIdentity {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.lblActivation = new System.Windows.Forms.Label();
            this.lblSerialNumber = new System.Windows.Forms.Label();
            this.lblActivationCode = new System.Windows.Forms.Label();
            this.lblIdentityProvider = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.lblAddress = new System.Windows.Forms.Label();
            this.txtCode = new Talvifen.IdentityGuard.Shared.Controls.NumericTextBox();
            this.txtSerial = new Talvifen.IdentityGuard.Shared.Controls.NumericTextBox();
            this.txtAddress = new Talvifen.IdentityGuard.Shared.Controls.FocusTextBox();
            this.txtName = new Talvifen.IdentityGuard.Shared.Controls.FocusTextBox();
            this.SuspendLayout();
            // 
            // lblActivation
            // 
            this.lblActivation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblActivation.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.lblActivation.Location = new System.Drawing.Point(4, 124);
            this.lblActivation.Name = "lblActivation";
            this.lblActivation.Size = new System.Drawing.Size(168, 22);
            this.lblActivation.Text = "Activation";
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSerialNumber.Location = new System.Drawing.Point(4, 143);
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.Size = new System.Drawing.Size(168, 22);
            this.lblSerialNumber.Text = "Serial Number:";
            // 
            // lblActivationCode
            // 
            this.lblActivationCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblActivationCode.Location = new System.Drawing.Point(3, 183);
            this.lblActivationCode.Name = "lblActivationCode";
            this.lblActivationCode.Size = new System.Drawing.Size(169, 22);
            this.lblActivationCode.Text = "Activation Code:";
            // 
            // lblIdentityProvider
            // 
            this.lblIdentityProvider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblIdentityProvider.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.lblIdentityProvider.Location = new System.Drawing.Point(4, 8);
            this.lblIdentityProvider.Name = "lblIdentityProvider";
            this.lblIdentityProvider.Size = new System.Drawing.Size(168, 22);
            this.lblIdentityProvider.Text = "Identity Provider";
            // 
            // lblName
            // 
            this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblName.Location = new System.Drawing.Point(4, 73);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(168, 22);
            this.lblName.Text = "Name:";
            // 
            // lblAddress
            // 
            this.lblAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAddress.Location = new System.Drawing.Point(3, 30);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(169, 22);
            this.lblAddress.Text = "Address:";
            // 
            // txtCode
            // 
            this.txtCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCode.BackColor = System.Drawing.Color.Gainsboro;
            this.txtCode.Location = new System.Drawing.Point(4, 199);
            this.txtCode.MaxLength = 19;
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(168, 22);
            this.txtCode.TabIndex = 22;
            // 
            // txtSerial
            // 
            this.txtSerial.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSerial.BackColor = System.Drawing.Color.Gainsboro;
            this.txtSerial.Location = new System.Drawing.Point(4, 158);
            this.txtSerial.MaxLength = 11;
            this.txtSerial.Name = "txtSerial";
            this.txtSerial.Size = new System.Drawing.Size(168, 22);
            this.txtSerial.TabIndex = 20;
            // 
            // txtAddress
            // 
            this.txtAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAddress.BackColor = System.Drawing.Color.Gainsboro;
            this.txtAddress.Location = new System.Drawing.Point(4, 45);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(168, 22);
            this.txtAddress.TabIndex = 17;
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.BackColor = System.Drawing.Color.Gainsboro;
            this.txtName.Location = new System.Drawing.Point(4, 87);
            this.txtName.MaxLength = 20;
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(168, 22);
            this.txtName.TabIndex = 19;
            // 
            // AddIdentity
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblActivation);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.txtSerial);
            this.Controls.Add(this.lblSerialNumber);
            this.Controls.Add(this.lblActivationCode);
            this.Controls.Add(this.lblIdentityProvider);
            this.Controls.Add(this.txtAddress);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblAddress);
            this.Name = "AddIdentity";
            this.Size = new System.Drawing.Size(176, 228);
            this.ResumeLayout(false);
        }
        #endregion
        private System.Windows.Forms.Label lblActivation;
        private NumericTextBox txtCode;
        private NumericTextBox txtSerial;
        private System.Windows.Forms.Label lblSerialNumber;
        private System.Windows.Forms.Label lblActivationCode;
        private System.Windows.Forms.Label lblIdentityProvider;
        private FocusTextBox txtAddress;
        private FocusTextBox txtName;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblAddress;
    }
}
