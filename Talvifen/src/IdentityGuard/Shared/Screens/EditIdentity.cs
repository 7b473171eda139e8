/*
 * Screen control for viewing and editing one identity: Identity holds the saved entry, and
 * PendingIdentity holds the edits. The first change to the name or address text copies Identity
 * into PendingIdentity, or starts from an empty one, and later keystrokes update its Name and
 * Address. When the address field loses focus with a changed address, FetchIdentityConfig may ask
 * for internet access, downloads the configuration with a 10-second timeout, and rebuilds
 * PendingIdentity from it. It then refreshes the fields through UpdateIdentityInformation.
 * ValidateInfo checks the pending name against names already in use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Controllers;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens.Base;
using Talvifen.IdentityGuard.Shared.Utils;
using Microsoft.WindowsCE.Forms;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    public class EditIdentity : TalvifenControl
    {
        /// <summary>
        /// Set for the length of a fetch so that a second call, while a download or its dialogs are
        /// still running, returns at once.
        /// </summary>
        private bool _fetchingConfig;
        private IdentityController _controller;
        /// <summary>
        /// The address last loaded or fetched; leaving the field with this same address skips the
        /// fetch.
        /// </summary>
        private string _lastAddress;

        /// <summary>
        /// The saved identity being edited; null for a new entry.
        /// </summary>
        internal Identity Identity { get; set; }

        /// <summary>
        /// Working copy of the edits; stays null until the first text change or fetch.
        /// </summary>
        internal Identity PendingIdentity { get; set; }

        public EditIdentity()
        {
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            _controller = new IdentityController();

            BackColor = App.Context.BackColor;
            ForeColor = App.Context.ForeColor;
            lblAddress.ForeColor = ForeColor;
            lblName.ForeColor = ForeColor;
            lblSerialNumber.ForeColor = ForeColor;
            lblEnablePin.ForeColor = ForeColor;
            panel.BackColor = BackColor;

            lblName.Text = Locale.Resources.EditIdentityNameLabel;
            lblAddress.Text = Locale.Resources.EditIdentityAddressLabel;
            lblEnablePin.Text = Locale.Resources.EditIdentityEnablePINLabel;
            lblSerialNumber.Text = Locale.Resources.EditIdentitySerialNumberLabel;

            txtAddress.GotFocus += TxtAddressGotFocus;
            txtAddress.LostFocus += TxtAddressLostFocus;
            txtAddress.TextChanged += TxtAddressTextChanged;
            // Enter moves focus to the name field, which fires the address LostFocus handler and
            // so can start a fetch.
            txtAddress.KeyDown += (s, e) =>
                {
                    if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
                        txtName.Focus();
                };
            txtName.TextChanged += TxtNameTextChanged;
            logoPanel.PrePaint();
            logoPanel.TabStop = false;
            HandleSIP(txtAddress, InputMode.Normal);
            HandleSIP(txtName, InputMode.Normal);
            panel.AutoScroll = false;
        }

        protected override void OnResize(EventArgs e)
        {
            DimensionSet dimensions = DimensionSet.Current;
            // Without a logo the logo panel collapses to height 0, so only the field panel and the
            // margin count toward Height.
            if (logoPanel.LogoImage == null)
            {
                logoPanel.Height = 0;
            }
            else
            {
                logoPanel.Height = dimensions.LogoPanelHeight;
                logoPanel.Width = dimensions.LogoPanelWidth;

                // Centers the logo horizontally: with Width 176 and a logo width of 120, Left is
                // (176 - 120) / 2 = 28.
                logoPanel.Left = (Width - logoPanel.Width) >> 1;
                logoPanel.Top = 5;
            }

            Height = logoPanel.Height + panel.Height + 10;
            base.OnResize(e);
        }

        internal bool ValidateInfo()
        {
            // With no pending edits there is nothing to check.
            if (PendingIdentity == null)
                return true;
            // A name already in use is accepted only when it matches the current identity's name,
            // ignoring case. This lets the user keep the identity's own name; a new entry has none.
            if (App.Context.State.IsIdentityNameTaken(PendingIdentity.Name, null) && (Identity == null || !PendingIdentity.Name.Equals(Identity.Name,  StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(Locale.Resources.IdentityNameTaken);
                return false;
            }
            return true;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // Focus is handed straight to the address field.
            txtAddress.Focus();
        }

        void TxtAddressGotFocus(object sender, EventArgs e)
        {
            // Scrolls an enclosing panel back to the top so the address field is in view.
            Panel parent = Parent as Panel;
            if (parent != null)
                parent.AutoScrollPosition = Point.Empty;
        }

        /// <summary>
        /// Copies Identity; a new entry, with no Identity, starts from an empty one.
        /// </summary>
        private Identity CreatePendingIdentity()
        {
            if (Identity == null)
                return new Identity();
            return new Identity
            {
                Logo = Identity.Logo,
                SerialNumber = Identity.SerialNumber,
                Address = Identity.Address,
                Color = Identity.Color,
                StsUrl = Identity.StsUrl,
                OtpDigits = Identity.OtpDigits,
                OtpSecret = Identity.OtpSecret,
                OtpLastGenerated = Identity.OtpLastGenerated,
                Position = Identity.Position,
                Name = Identity.Name,
                RequirePin = Identity.RequirePin
            };
        }

        private void TxtNameTextChanged(object sender, EventArgs e)
        {
            if (PendingIdentity == null)
                PendingIdentity = CreatePendingIdentity();

            // Only the stored name is trimmed; the text box keeps what was typed.
            PendingIdentity.Name = txtName.Text.Trim();
        }

        private void TxtAddressTextChanged(object sender, EventArgs e)
        {
            if (PendingIdentity == null)
                PendingIdentity = CreatePendingIdentity();

            PendingIdentity.Address = txtAddress.Text.Trim();
        }

        private void TxtAddressLostFocus(object sender, EventArgs e)
        {
            // Dont bother validating - no change detected, since identity was opened.
            if (!String.IsNullOrEmpty(_lastAddress) && (txtAddress.Text.Trim().Equals(_lastAddress)))
                return;

            // Reached when no address has been recorded yet or the trimmed text differs from it.
            FetchIdentityConfig();

            // The address is recorded only when internet access is allowed, so after a refusal,
            // leaving the field again asks again.
            if (App.Context.AllowInternet)
                _lastAddress = txtAddress.Text.Trim();
        }

        private void ClearFields()
        {
            txtAddress.Text = string.Empty;
            txtName.Text = string.Empty;
            txtSerialNumber.Text = string.Empty;
            txtEnablePin.Text = string.Empty;
        }

        internal void UpdateIdentityInformation(bool reset)
        {
            // A reset clears the fields and throws away pending edits; if Identity is null the
            // fields then stay empty.
            if (reset)
            {
                ClearFields();
                PendingIdentity = null;
            }

            if (Identity == null)
                return;

            Identity identity = PendingIdentity != null ? PendingIdentity : Identity;
            // Handlers are detached so that filling the fields does not create or change
            // PendingIdentity.
            txtName.TextChanged -= TxtNameTextChanged;
            txtAddress.TextChanged -= TxtAddressTextChanged;

            txtAddress.Text = identity.Address;
            txtName.Text = identity.Name;
            // Recording the shown address keeps an unchanged field from fetching again when it
            // loses focus.
            _lastAddress = txtAddress.Text;

            txtName.TextChanged += TxtNameTextChanged;
            txtAddress.TextChanged += TxtAddressTextChanged;
            if (identity.SerialNumber != null)
            {
                // Splits the serial after five characters, so "1234567890" shows as "12345-67890".
                txtSerialNumber.Text = identity.SerialNumber.Substring(0, 5) + "-" +  identity.SerialNumber.Substring(5);
            }

            AlphaImage logo = App.Context.ImageFactory.GetIdentityLogoImage(identity);
            logoPanel.LogoImage = logo;
            SuspendLayout();
            logoPanel.Refresh();
            // Recomputes the logo panel's height for the new logo, and 0 if there is none.
            OnResize(EventArgs.Empty);
            ResumeLayout();

            if (identity.RequirePin)
                txtEnablePin.Text = Locale.Resources.YesTxt;
            else
                txtEnablePin.Text = Locale.Resources.NoTxt;
        }

        public void FetchIdentityConfig()
        {
            // A hidden screen never fetches.
            if (_fetchingConfig || !Visible)
                return;
            var oldCursor = Cursor.Current;
            _fetchingConfig = true;

            // A null result means there is no usable address; the flag is cleared here because
            // this return comes before the try block and its finally.
            Uri uri = _controller.CleanAddress(txtAddress);
            if (uri == null)
            {
                _fetchingConfig = false;
                return;
            }

            try
            {
                if (!App.Context.AllowInternet)
                {
                    string message = Locale.Resources.AskInternetMessage;
                    string caption = Locale.Resources.AskInternetCaption;

                    DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    // The answer is kept in App.Context, so after a Yes later fetches do not ask
                    // again; the default button is No.
                    App.Context.AllowInternet = result == DialogResult.Yes;
                    if (!App.Context.AllowInternet)
                    {
                        _fetchingConfig = false;
                        return;
                    }

                    // Repaints synchronously before the blocking download starts.
                    TopLevelControl.Refresh();
                }

                Cursor.Current = Cursors.WaitCursor;

                var web = new WebUtils();
                // A synchronous request that waits at most 10 seconds.
                var configContent = web.Get(uri, TimeSpan.FromSeconds(10));
                var config = new ConfigFile(configContent);

                // A fresh identity replaces any pending edits; only the fields copied below carry
                // over from Identity, and the name, color, STS URL and logo come from the
                // configuration.
                PendingIdentity = new Identity();
                // Keep some information from the original identity
                if (Identity != null)
                {
                    PendingIdentity.SerialNumber = Identity.SerialNumber;
                    PendingIdentity.OtpDigits = Identity.OtpDigits;
                    PendingIdentity.OtpSecret = Identity.OtpSecret;
                    PendingIdentity.OtpLastGenerated = Identity.OtpLastGenerated;
                    PendingIdentity.Position = Identity.Position;
                    PendingIdentity.RequirePin = Identity.RequirePin;
                    PendingIdentity.Identifier = Identity.Identifier;
                }
                string label = config.Label;
                // Labels longer than the name field's MaxLength (20) are cut: a 25-character label
                // keeps its first 20 characters.
                PendingIdentity.Name = label != null && label.Length > txtName.MaxLength ? label.Substring(0, txtName.MaxLength) : label;
                txtName.Text = PendingIdentity.Name;

                PendingIdentity.Color = config.Color;
                PendingIdentity.StsUrl = config.StsUrl;
                PendingIdentity.Address = txtAddress.Text.Trim();

                // Download image.
                if (!String.IsNullOrEmpty(config.LogoUrl))
                {
                    try
                    {
                        // A failed logo download shows a message, but the rest of the fetched
                        // configuration is kept.
                        PendingIdentity.Logo = _controller.DownloadAndCacheImage(PendingIdentity, config.LogoUrl);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(Locale.Resources.ImageDownloadErrorMessage, Locale.Resources.NetworkErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                // HandleHostError turns the failure into a message, or null to show nothing.
                string msg = _controller.HandleHostError(uri, ex);
                if (msg != null)
                    MessageBox.Show(msg, Locale.Resources.NetworkErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                // Runs on success, refusal and failure alike: it restores the cursor, releases the
                // guard and redraws the fields from PendingIdentity, or from Identity if nothing
                // is pending.
                Cursor.Current = oldCursor;
                _fetchingConfig = false;
                UpdateIdentityInformation(false);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on an explicit Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private IContainer components;
        private Label lblSerialNumber;
        private FocusTextBox txtAddress;
        private FocusTextBox txtName;
        private Label lblName;
        private Label lblAddress;
        private CheckBox cbEnablePin;
        private Label txtSerialNumber;
        private Label txtEnablePin;
        private Panel panel;
        private Label lblEnablePin;
        private LogoPanel logoPanel;
        private ScrollStop scrollStop1;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblSerialNumber = new Label();
            lblName = new Label();
            lblAddress = new Label();
            cbEnablePin = new CheckBox();
            txtAddress = new FocusTextBox();
            txtName = new FocusTextBox();
            txtSerialNumber = new Label();
            txtEnablePin = new Label();
            panel = new Panel();
            scrollStop1 = new ScrollStop();
            lblEnablePin = new Label();
            logoPanel = new LogoPanel();
            panel.SuspendLayout();
            SuspendLayout();
            //
            // lblSerialNumber
            //
            lblSerialNumber.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblSerialNumber.Location = new Point(3, 93);
            lblSerialNumber.Name = "lblSerialNumber";
            lblSerialNumber.Size = new Size(96, 22);
            lblSerialNumber.Text = "Serial Number:";
            //
            // lblName
            //
            lblName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblName.Location = new Point(3, 45);
            lblName.Name = "lblName";
            lblName.Size = new Size(170, 22);
            lblName.Text = "Name:";
            //
            // lblAddress
            //
            lblAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblAddress.Location = new Point(3, 0);
            lblAddress.Name = "lblAddress";
            lblAddress.Size = new Size(170, 22);
            lblAddress.Text = "Address:";
            //
            // cbEnablePin
            //
            cbEnablePin.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cbEnablePin.Font = new Font("Segoe Condensed", 10F, FontStyle.Bold);
            cbEnablePin.Location = new Point(148, 116);
            cbEnablePin.Name = "cbEnablePin";
            cbEnablePin.Size = new Size(19, 22);
            cbEnablePin.TabIndex = 4;
            //
            // txtAddress
            //
            txtAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtAddress.BackColor = Color.Gainsboro;
            txtAddress.Location = new Point(3, 16);
            txtAddress.Name = "txtAddress";
            txtAddress.Size = new Size(170, 22);
            txtAddress.TabIndex = 1;
            //
            // txtName
            //
            txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtName.BackColor = Color.Gainsboro;
            txtName.Location = new Point(3, 61);
            txtName.MaxLength = 20;
            txtName.Name = "txtName";
            txtName.Size = new Size(170, 22);
            txtName.TabIndex = 2;
            //
            // txtSerialNumber
            //
            txtSerialNumber.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtSerialNumber.Font = new Font("Nina", 10F, FontStyle.Regular);
            txtSerialNumber.Location = new Point(93, 93);
            txtSerialNumber.Name = "txtSerialNumber";
            txtSerialNumber.Size = new Size(74, 22);
            txtSerialNumber.Text = "00000-00000";
            txtSerialNumber.TextAlign = ContentAlignment.TopRight;
            //
            // txtEnablePin
            //
            txtEnablePin.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtEnablePin.Font = new Font("Nina", 10F, FontStyle.Regular);
            txtEnablePin.Location = new Point(148, 116);
            txtEnablePin.Name = "txtEnablePin";
            txtEnablePin.Size = new Size(20, 22);
            txtEnablePin.Text = "No";
            txtEnablePin.TextAlign = ContentAlignment.TopRight;
            //
            // panel
            //
            panel.BackColor = SystemColors.Control;
            panel.Controls.Add(scrollStop1);
            panel.Controls.Add(lblEnablePin);
            panel.Controls.Add(txtName);
            panel.Controls.Add(txtEnablePin);
            panel.Controls.Add(txtSerialNumber);
            panel.Controls.Add(txtAddress);
            panel.Controls.Add(lblAddress);
            panel.Controls.Add(lblName);
            panel.Controls.Add(lblSerialNumber);
            panel.Dock = DockStyle.Bottom;
            panel.Location = new Point(0, 49);
            panel.Name = "panel";
            panel.Size = new Size(176, 140);
            //
            // scrollStop1
            //
            scrollStop1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            scrollStop1.Location = new Point(0, 140);
            scrollStop1.Name = "scrollStop1";
            scrollStop1.Size = new Size(0, 0);
            scrollStop1.TabIndex = 3;
            scrollStop1.Text = "scrollStop";
            //
            // lblEnablePin
            //
            lblEnablePin.Location = new Point(3, 118);
            lblEnablePin.Name = "lblEnablePin";
            lblEnablePin.Size = new Size(84, 22);
            lblEnablePin.Text = "Enable PIN:";
            //
            // logoPanel
            //
            logoPanel.Anchor = AnchorStyles.None;
            logoPanel.Location = new Point(0, -12);
            logoPanel.Name = "logoPanel";
            logoPanel.Size = new Size(176, 47);
            logoPanel.TabIndex = 12;
            //
            // EditIdentity
            //
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(logoPanel);
            Controls.Add(panel);
            Name = "EditIdentity";
            Size = new Size(176, 189);
            panel.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion
    }
}
