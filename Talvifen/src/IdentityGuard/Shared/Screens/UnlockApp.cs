/*
 * Shows a nine-digit challenge that unlocks the app and checks the typed answer against an OCRA
 * response computed for each stored identity. The constructor builds the controls, and Initialize
 * then creates the challenge once, applies colors from App.Context and fills in the prompt. That
 * challenge stays fixed for the life of the control and is shown again whenever the control gets
 * focus. ValidateOcra raises exactly one of ChallengeValid or ChallengeInvalid per call and leaves
 * the reaction to the caller. App.Context.State must already be loaded.
 */
namespace Talvifen.IdentityGuard.Shared.Screens
{
    using System;
    using System.ComponentModel;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;
    using Controls;

    using System.Drawing;
    using Locale;
    using Configuration;
    using Extensions;
    using Graphics;
    using Model;
    using Serialization;
    using Utils;
    using Talvifen.SoftToken;

    using Talvifen.IdentityGuard.Shared;
    using Talvifen.IdentityGuard.Shared.Screens.Base;

    public class UnlockApp : TalvifenControl
    {
        private const int OCRA_CHALLENGE_DIGITS = 9;

        private static RandomNumberGenerator _random;
        private string _unlockChallenge;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblPinChallenge;
        private Talvifen.IdentityGuard.Shared.Controls.NumericTextBox txtPinResponse;
        private System.Windows.Forms.Panel pnlPinChallenge;
        private System.Windows.Forms.Panel pnlPinResponse;

        /// <summary>
        /// EventHandler that is fired when the user enters the valid OCRA response and the app is unlocked.
        /// </summary>
        public event EventHandler ChallengeValid;

        /// <summary>
        /// Raises the ChallengeValid event
        /// </summary>
        public void OnChallengeValid()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // invocation list, even if a handler unsubscribes in between.
            EventHandler handler = ChallengeValid;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// EventHandler that is fired when the user has entered the wrong OCRA response
        /// </summary>
        public event EventHandler ChallengeInvalid;

        /// <summary>
        /// Raises the ChallengeInvalid event
        /// </summary>
        public void OnChallengeInvalid()
        {
            EventHandler handler = ChallengeInvalid;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public UnlockApp()
        {
          
            InitializeComponent();
            // Must run after InitializeComponent, because it configures the controls that method
            // creates.
            Initialize();
        }


        private void Initialize()
        {
           _random = new System.Security.Cryptography.RNGCryptoServiceProvider();
           // Generated only once here; GotFocus just redisplays it, so the user sees the same
           // challenge until a new UnlockApp is built.
           _unlockChallenge = this.GetChallenge();
            
            // hook up event handlers
            BackColor = App.Context.BackColor;
            ForeColor = App.Context.ForeColor;

            pnlPinChallenge.BackColor = BackColor;
            pnlPinResponse.BackColor = BackColor;
            lblPinChallenge.ForeColor = ForeColor;
            lblPinChallenge.BackColor = BackColor;

            GotFocus += UnlockAppGotFocus;
            HandleSIP(txtPinResponse, Microsoft.WindowsCE.Forms.InputMode.Numeric);

            this.AutoScroll = true;

            // Uses the singular text only for exactly one identity; zero or several identities use
            // the plural text. This throws if State has not been loaded.
            string message = App.Context.State.Identities.Count == 1 ? Resources.UnlockAppMessage : Resources.UnlockAppMessagePlural;
            lblPinChallenge.Text = message.FormatWith(_unlockChallenge);

            // Resizes right away so the challenge panel grows to fit the text just set.
            OnResize(EventArgs.Empty);
        }

        private void UnlockAppGotFocus(object sender, EventArgs e)
        {
            string message = App.Context.State.Identities.Count == 1 ? Resources.UnlockAppMessage : Resources.UnlockAppMessagePlural;
            lblPinChallenge.Text = message.FormatWith(_unlockChallenge);
            txtPinResponse.Focus();
            OnResize(EventArgs.Empty);
        }

        public void ValidateOcra()
        {
            // Whitespace around the answer is ignored, and an empty answer fails without computing
            // any OCRA value.
            string userResponse = txtPinResponse.Text.Trim();
            if (String.IsNullOrEmpty(userResponse))
            {
                OnChallengeInvalid();
                return;
            }

            // The challenge digits themselves, as UTF-8 text bytes, form the OCRA question input.
            byte[] ocraChallendge = Encoding.UTF8.GetBytes(_unlockChallenge);

            // OATH challenge-response algorithm
            OcraSuite ocraSuite = OcraSuite.ocraSuiteFromSpec(OcraSuite.SUITE_SHA256_8_Q8);

            bool result = false;
            // Each identity's secret is tried in turn and the first match unlocks; with no
            // identities the result stays false. Matching uses exact string equality, so leading
            // zeros in the answer must match too.
            foreach (Identity i in App.Context.State.Identities)
            {
                string response = OneTimePasswordAlgorithm.generateOCRA(ocraSuite, i.OtpSecret, null, ocraChallendge, null, null, null);
                if (response.Equals(userResponse))
                {
                    result = true;
                    break;
                }
            }

            if (result)
            {
                OnChallengeValid();
                return;
            }
            OnChallengeInvalid();
        }

        // generates the challenge
        public string GetChallenge()
        {
            RandomGenerator rand = new RandomGenerator();
            int random = rand.nextInt(100000000);

            // The check digit covers the eight random digits (OCRA_CHALLENGE_DIGITS - 1) and is
            // appended as the last digit. For example, random 1234 with a check digit of 7 gives
            // 12347. Below 100000000, random * 10 plus a single digit stays under int.MaxValue.
            int chkDgt = ActivationCodeDecoder.calcChecksum((ulong)random, OCRA_CHALLENGE_DIGITS - 1);
            string challenge = (random * 10 + chkDgt).ToString();

            // Left-pads with zeros to nine characters, so 12347 becomes 000012347.
            while (challenge.Length < OCRA_CHALLENGE_DIGITS)
                challenge = "0" + challenge;

            return challenge;
        }

        public void ClearField()
        {
            txtPinResponse.Text = "";
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
          
            // fixed width, grows in height
            Rectangle rect = pnlPinChallenge.ClientRectangle;
            // Keeps the panel's width but lifts the height limit, so the measurement returns the
            // full height of the wrapped text.
            rect.Height = int.MaxValue;

            Size size = CFMeasureString.MeasureString(lblPinChallenge, lblPinChallenge.Text, rect);
            // Adds the label's top offset (5 in the designer) as a margin; for example, text 60
            // pixels high gives a 65-pixel panel.
            pnlPinChallenge.Height = size.Height + lblPinChallenge.Top;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both panels dock to the top. The challenge panel is added last, so it docks first and
        /// sits above the response panel, as the designer locations (0,0 and 0,103) also show.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPinChallenge = new System.Windows.Forms.Label();
            this.txtPinResponse = new Talvifen.IdentityGuard.Shared.Controls.NumericTextBox();
            this.pnlPinChallenge = new System.Windows.Forms.Panel();
            this.pnlPinResponse = new System.Windows.Forms.Panel();
            this.pnlPinChallenge.SuspendLayout();
            this.pnlPinResponse.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPinChallenge
            // 
            this.lblPinChallenge.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPinChallenge.Font = new System.Drawing.Font("Nina", 12F, System.Drawing.FontStyle.Regular);
            this.lblPinChallenge.Location = new System.Drawing.Point(5, 5);
            this.lblPinChallenge.Name = "lblPinChallenge";
            this.lblPinChallenge.Size = new System.Drawing.Size(166, 98);
            this.lblPinChallenge.Text = "Label";
            // 
            // txtPinResponse
            // 
            this.txtPinResponse.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPinResponse.Location = new System.Drawing.Point(5, 5);
            this.txtPinResponse.Name = "txtPinResponse";
            this.txtPinResponse.Size = new System.Drawing.Size(166, 22);
            this.txtPinResponse.TabIndex = 2;
            // 
            // pnlPinChallenge
            // 
            this.pnlPinChallenge.BackColor = System.Drawing.SystemColors.Control;
            this.pnlPinChallenge.Controls.Add(this.lblPinChallenge);
            this.pnlPinChallenge.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlPinChallenge.Location = new System.Drawing.Point(0, 0);
            this.pnlPinChallenge.Name = "pnlPinChallenge";
            this.pnlPinChallenge.Size = new System.Drawing.Size(176, 103);
            // 
            // pnlPinResponse
            // 
            this.pnlPinResponse.BackColor = System.Drawing.SystemColors.Control;
            this.pnlPinResponse.Controls.Add(this.txtPinResponse);
            this.pnlPinResponse.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlPinResponse.Location = new System.Drawing.Point(0, 103);
            this.pnlPinResponse.Name = "pnlPinResponse";
            this.pnlPinResponse.Size = new System.Drawing.Size(176, 32);
            // 
            // UnlockApp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.pnlPinResponse);
            this.Controls.Add(this.pnlPinChallenge);
            this.Name = "UnlockApp";
            this.Size = new System.Drawing.Size(176, 176);
            this.pnlPinChallenge.ResumeLayout(false);
            this.pnlPinResponse.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
