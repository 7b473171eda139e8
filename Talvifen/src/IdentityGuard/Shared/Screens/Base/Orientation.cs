#region Using Directives

using System;
using Microsoft.WindowsCE.Forms;

#endregion

namespace Talvifen.IdentityGuard.Shared.Screens.Base
{
    /// <summary>
    /// The screen that allows the users to change the orientation of the screen.
    /// </summary>
    public class Orientation : TalvifenForm
    {
        #region Designer

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox chkPortrait;
        private System.Windows.Forms.CheckBox chkLandscape;
        private System.Windows.Forms.CheckBox chkLandscapeReversed;
        private System.Windows.Forms.CheckBox chkPortraitReversed;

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
        /// Each box's CheckStateChanged is wired here, so any later code that sets Checked,
        /// SetValues included, also runs that box's handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.chkPortrait = new System.Windows.Forms.CheckBox();
            this.chkLandscape = new System.Windows.Forms.CheckBox();
            this.chkLandscapeReversed = new System.Windows.Forms.CheckBox();
            this.chkPortraitReversed = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // chkPortrait
            // 
            this.chkPortrait.Location = new System.Drawing.Point(4, 3);
            this.chkPortrait.Name = "chkPortrait";
            this.chkPortrait.Size = new System.Drawing.Size(100, 20);
            this.chkPortrait.TabIndex = 0;
            this.chkPortrait.Text = "Portrait";
            this.chkPortrait.CheckStateChanged += new System.EventHandler(this.chkPortrait_CheckStateChanged);
            // 
            // chkPortraitReversed
            // 
            this.chkPortraitReversed.Location = new System.Drawing.Point(4, 29);
            this.chkPortraitReversed.Name = "chkPortraitReversed";
            this.chkPortraitReversed.Size = new System.Drawing.Size(128, 20);
            this.chkPortraitReversed.TabIndex = 1;
            this.chkPortraitReversed.Text = "Reversed Portrait";
            this.chkPortraitReversed.CheckStateChanged += new System.EventHandler(this.chkPortraitReversed_CheckStateChanged);
            // 
            // chkLandscape
            // 
            this.chkLandscape.Location = new System.Drawing.Point(4, 57);
            this.chkLandscape.Name = "chkLandscape";
            this.chkLandscape.Size = new System.Drawing.Size(100, 20);
            this.chkLandscape.TabIndex = 2;
            this.chkLandscape.Text = "Landscape";
            this.chkLandscape.CheckStateChanged += new System.EventHandler(this.chkLandscape_CheckStateChanged);
            // 
            // chkLandscapeReversed
            // 
            this.chkLandscapeReversed.Location = new System.Drawing.Point(4, 83);
            this.chkLandscapeReversed.Name = "chkLandscapeReversed";
            this.chkLandscapeReversed.Size = new System.Drawing.Size(148, 20);
            this.chkLandscapeReversed.TabIndex = 3;
            this.chkLandscapeReversed.Text = "Reversed Landscape";
            this.chkLandscapeReversed.CheckStateChanged += new System.EventHandler(this.chkLandscapeReversed_CheckStateChanged);
            // 
            // Orientation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = false;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.chkPortraitReversed);
            this.Controls.Add(this.chkLandscapeReversed);
            this.Controls.Add(this.chkLandscape);
            this.Controls.Add(this.chkPortrait);
            this.Name = "Orientation";
            this.Text = "Orientation";
            this.ResumeLayout(false);
        }

        #endregion

        #region Logic

        #region Constructor

        /// <summary>
        /// Instantiates the <see cref="Orientation"/> screen.
        /// </summary>
        public Orientation()
        {
            InitializeComponent();
            // The boxes are filled on Load rather than here. Checking one then runs its handler,
            // which applies the orientation the device already has.
            this.Load += new EventHandler(Orientation_Load);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the controls based on the current SystemSettings.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Orientation_Load(object sender, EventArgs e)
        {
            #region Required by Microsoft

            // The device setting is the only source of the orientation; the boxes just mirror it.
            ScreenOrientation orientation = SystemSettings.ScreenOrientation;

            #endregion

            SetValues(orientation);
        }

        /// <summary>
        /// Sets the orientation of the screen.
        /// </summary>
        /// <param name="orientation">Orientation to set the screen to.</param>
        /// <remarks>
        /// <para>All screens within the application will be set to this orientation.</para>
        /// <para>Updates the <see cref="Orientation"/> screen to show the new orientation.</para>
        /// </remarks>
        private void SetOrientation(ScreenOrientation orientation)
        {
            #region Required by Microsoft

            // This rotates the whole device display, not just this form, so every screen of the
            // app follows it.
            SystemSettings.ScreenOrientation = orientation;

            #endregion

            // The setting is read back instead of using the argument, so the boxes show what the
            // device holds.
            SetValues(SystemSettings.ScreenOrientation);
        }

        /// <summary>
        /// Sets the  screen orientation.
        /// </summary>
        /// <param name="orientation">Orientation to select on the screen.</param>
        private void SetValues(ScreenOrientation orientation)
        {
            // This only ever sets one box to true and never clears any. Clearing the other boxes
            // is left to the checked box's handler.
            if (orientation == ScreenOrientation.Angle0)
                chkPortrait.Checked = true;
            if (orientation == ScreenOrientation.Angle180)
                chkPortraitReversed.Checked = true;
            if (orientation == ScreenOrientation.Angle90)
                chkLandscape.Checked = true;
            if (orientation == ScreenOrientation.Angle270)
                chkLandscapeReversed.Checked = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Event that gets fired when the user chooses the portrait orientation.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void chkPortrait_CheckStateChanged(object sender, EventArgs e)
        {
            // Checking this box clears the other three before applying Angle0. Each of those
            // changes runs that box's handler, whose unchecked branch calls SetValues with the
            // device orientation. Unchecking this box while it is the active one checks it again,
            // so the device orientation stays selected.
            if (chkPortrait.Checked)
            {
                chkLandscape.Checked = false;
                chkLandscapeReversed.Checked = false;
                chkPortraitReversed.Checked = false;
                SetOrientation(ScreenOrientation.Angle0);
            }
            else
                SetValues(SystemSettings.ScreenOrientation);
        }

        /// <summary>
        /// Event that gets fired when the user chooses the landscape orientation.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void chkLandscape_CheckStateChanged(object sender, EventArgs e)
        {
            // Same pattern as chkPortrait_CheckStateChanged, applying Angle90.
            if (chkLandscape.Checked)
            {
                chkPortrait.Checked = false;
                chkLandscapeReversed.Checked = false;
                chkPortraitReversed.Checked = false;
                SetOrientation(ScreenOrientation.Angle90);
            }
            else
                SetValues(SystemSettings.ScreenOrientation);
        }

        /// <summary>
        /// Event that gets fired when the user chooses the reversed landscape orientation.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void chkLandscapeReversed_CheckStateChanged(object sender, EventArgs e)
        {
            // Same pattern as chkPortrait_CheckStateChanged, applying Angle270.
            if (chkLandscapeReversed.Checked)
            {
                chkPortrait.Checked = false;
                chkLandscape.Checked = false;
                chkPortraitReversed.Checked = false;
                SetOrientation(ScreenOrientation.Angle270);
            }
            else
                SetValues(SystemSettings.ScreenOrientation);
        }

        /// <summary>
        /// Event that gets fired when the user chooses the reversed portrait orientation.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void chkPortraitReversed_CheckStateChanged(object sender, EventArgs e)
        {
            // Same pattern as chkPortrait_CheckStateChanged, applying Angle180.
            if (chkPortraitReversed.Checked)
            {
                chkPortrait.Checked = false;
                chkLandscape.Checked = false;
                chkLandscapeReversed.Checked = false;
                SetOrientation(ScreenOrientation.Angle180);
            }
            else
                SetValues(SystemSettings.ScreenOrientation);
        } 

        #endregion

        #endregion
    }
}
