/*
 * A blank 320 by 320 screen, scaled for DPI, with no child controls. Apart from construction, its
 * only behaviour is calling HideSIP whenever it gets focus, as HelpDetail also does.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Screens.Base;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    public class Info : TalvifenControl
    {
        private IContainer components;

        public Info()
        {
            InitializeComponent();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Called after base.OnGotFocus, so the base focus handling finishes first.
            this.HideSIP(null, EventArgs.Empty);
        }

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
            this.SuspendLayout();
            // 
            // Info
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Name = "Info";
            this.Size = new Size(320, 320);
            this.ResumeLayout(false);
        }
    }
}
