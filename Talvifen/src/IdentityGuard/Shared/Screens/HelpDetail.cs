/*
 * Shows one help topic as a bold name above its regular-weight text, on a white panel that can
 * scroll. UpdateTopic puts the topic's strings into the two labels, scrolls back to the top and
 * calls PerformLayout. PerformLayout sets each label's height to its measured text and places the
 * value 5 pixels under the name. OnResize runs the same layout again. The Up and Down keys scroll
 * the panel by 10 pixels.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Screens.Base;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Help;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    public class HelpDetail : TalvifenControl
    {
        private IContainer components;
        private CoreLabel lblName;
        private CoreLabel lblValue;

        public HelpDetail()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it sets properties on the labels created
            // there.
            this.Initialize();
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
            this.lblName = new CoreLabel();
            this.lblValue = new CoreLabel();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblName.Font = new Font("Segoe Condensed", 11F, FontStyle.Bold);
            this.lblName.ForeColor = Color.Black;
            this.lblName.Location = new Point(3, 0);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(170, 22);
            this.lblName.Text = "Help Topic Name";
            // 
            // lblValue
            // 
            this.lblValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblValue.Font = new Font("Segoe Condensed", 11F, FontStyle.Regular);
            this.lblValue.ForeColor = Color.Black;
            this.lblValue.Location = new Point(3, 22);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new Size(170, 22);
            this.lblValue.Text = "Help Topic Value";
            // 
            // HelpDetail
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblValue);
            this.Name = "HelpDetail";
            this.Size = new Size(176, 176);
            this.ResumeLayout(false);
        }

        private void Initialize()
        {
            this.AutoScroll = true;
            this.BackColor = Color.White;

            this.lblName.BackColor = Color.White;
            this.lblName.ForeColor = Color.Black;

            this.lblValue.BackColor = Color.White;
            this.lblValue.ForeColor = Color.Black;

            this.lblName.TabStop = false;
            this.lblValue.TabStop = false;
        }

        public void UpdateTopic(HelpTopic topic)
        {
            // topic must be non-null; a null Name or Value is shown as empty text.
            this.lblName.Text = topic.Name ?? string.Empty;
            this.lblValue.Text = topic.Value ?? string.Empty;
            // Scrolls back to the top so a new topic does not open at the previous topic's scroll
            // offset.
            this.AutoScrollPosition = Point.Empty;
            this.PerformLayout();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.PerformLayout();
        }

        private void PerformLayout()
        {
            Rectangle bounds = this.ClientRectangle;
            // Leaves 25 pixels free on the right, so a 176-pixel-wide client gives labels 151
            // wide. Each height is measured within this narrower rectangle, so long text wraps
            // taller.
            bounds.Width = bounds.Width - 25;

            this.lblName.Height = CFMeasureString.MeasureString(this.lblName, this.lblName.Text, bounds).Height;
            this.lblName.Width = bounds.Width;
            this.lblValue.Top = this.lblName.Height+5;
            this.lblValue.Height = CFMeasureString.MeasureString(this.lblValue, this.lblValue.Text, bounds).Height;
            this.lblValue.Width = bounds.Width;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                int scrollValue = (e.KeyCode == Keys.Down) ? 10 : -10;
                // The getter returns the offset as a negative Y, but the setter takes a positive
                // one, so the sign is flipped: with getter Y at -30, Down sets 40.
                this.AutoScrollPosition = new Point(0, -this.AutoScrollPosition.Y + scrollValue);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            this.HideSIP(null, EventArgs.Empty);
        }
    }
}
