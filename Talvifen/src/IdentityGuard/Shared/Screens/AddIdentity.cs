/*
 * Runs the screen for adding or reactivating an identity: the user types a provider address, a
 * serial number and an activation code, plus a name that can be filled in from the provider's
 * configuration. Leaving the address field starts a configuration fetch, which fills
 * PendingIdentity with the name, color, STS URL and logo. The serial and code fields are
 * hyphenated as the user types. Every text change recomputes IsValid and raises ValidationChanged.
 * ValidateActivationInfo is the final check: it shows errors, decodes the code and matches it
 * against the serial through a generated check code.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Controllers;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens.Base;
using Talvifen.IdentityGuard.Shared.Utils;
using Talvifen.Locale;
using Talvifen.SoftToken;

namespace Talvifen.IdentityGuard.Shared.Screens {
    public partial class AddIdentity : TalvifenControl {

        //private fields
        private IdentityController _controller;
        /// <summary>
        /// Set while FetchIdentityConfig runs so that a second call arriving meanwhile returns at
        /// once; once set, it is cleared on every exit path.
        /// </summary>
        private bool _fetchingConfig;

        /// <summary>
        /// Gets a value indicating whether this screen is in a valid state.
        /// </summary>
        /// <remarks>
        /// Useful for verifying screen state before allowing the user to complete saving.
        /// </remarks>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Event to use to hook into validation logic on this codebehind such as to toggle
        /// the enabled state of the 'Save' toolbar button.
        /// </summary>
        public event EventHandler ValidationChanged;

        /// <summary>
        /// The null check avoids an exception when nothing has subscribed; listeners get
        /// EventArgs.Empty on every recomputation, even when IsValid did not change.
        /// </summary>
        public virtual void OnValidationChanged() {
            if (ValidationChanged != null) {
                ValidationChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rebuilt with a new identifier by each fetch that gets past the guard in
        /// FetchIdentityConfig.
        /// </summary>
        internal Identity PendingIdentity { get; set; }
        /// <summary>
        /// Set by PopulateReactivate and passed to the name-uniqueness check along with the
        /// candidate name.
        /// </summary>
        internal Identity ReactivationIdentity { get; set; }

        /// <summary>
        /// InitializeComponent must run first because Initialize wires events onto the controls it
        /// creates.
        /// </summary>
        public AddIdentity() {
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Only name and address are prefilled; setting their text triggers revalidation, but
        /// IsValid stays false until a serial and activation code are entered. No fetch starts
        /// here, because fetching only follows the address field losing focus.
        /// </summary>
        public void PopulateReactivate(Identity reactivationIdentity) {
            ReactivationIdentity = reactivationIdentity;

            txtName.Text = ReactivationIdentity.Name;
            txtAddress.Text = ReactivationIdentity.Address;
        }

        /// <summary>
        /// Clears all fields that the user can modify.  Used for resetting
        /// this screen.
        /// </summary>
        public void ClearAllFields() {
            // Each cleared field raises TextChanged and revalidates; because the name is cleared
            // last and empty names fail, IsValid always ends false.
            SuspendLayout();
            txtAddress.Text = "";
            txtCode.Text = "";
            txtSerial.Text = "";
            txtName.Text = "";
            ResumeLayout();
        }

        /// <summary>
        /// Wires the keyboard flow address → name → serial, so pressing Enter in the address field
        /// moves focus and so triggers the LostFocus fetch.
        /// </summary>
        private void Initialize() {

            _controller = new IdentityController();

            BackColor = App.Context.BackColor;
            ForeColor = App.Context.ForeColor;

            lblAddress.ForeColor = ForeColor;
            lblName.ForeColor = ForeColor;
            lblActivationCode.ForeColor = ForeColor;
            lblSerialNumber.ForeColor = ForeColor;
            lblIdentityProvider.ForeColor = ForeColor;
            lblActivation.ForeColor = ForeColor;

            lblActivation.Text = Resources.AddIdentityActivationTitle;
            lblActivationCode.Text = Resources.AddIdentityActivationCodeLabel;
            lblSerialNumber.Text = Resources.AddIdentitySerialNumberLabel;
            lblIdentityProvider.Text = Resources.AddIdentityIdentityProviderTitle;
            lblAddress.Text = Resources.AddIdentityAddressLabel;
            lblName.Text = Resources.AddIdentityNameLabel;

            txtAddress.KeyDown += (s, e) => { 
                if(e.KeyCode == Keys.Enter)
                    txtName.Focus();
            };
            txtAddress.TextChanged += (s, e) => EnableOrDisableDone();
            txtAddress.LostFocus += TxtAddressLostFocus;
            txtName.KeyDown += (s, e) => {
                if (e.KeyCode == Keys.Enter)
                    txtSerial.Focus();
            };
            txtName.TextChanged += (s, e) => EnableOrDisableDone();
            txtSerial.TextChanged += SerialChanged;
            // Hyphenation runs on KeyUp; the Text it assigns raises TextChanged again, which
            // revalidates the reformatted value.
            txtSerial.KeyUp += HyphenateSerial;
            txtCode.TextChanged += ActivationChanged;
            txtCode.KeyUp += HyphenateActivation;

            // The prompts match the MaxLength values: 10 digits plus one hyphen makes 11, and 16
            // digits plus three hyphens makes 19.
            txtSerial.TextPrompt = "#####-#####";
            txtCode.TextPrompt = "####-####-####-####";
            HandleSIP(txtName, Microsoft.WindowsCE.Forms.InputMode.AlphaCurrent);
            HandleSIP(txtAddress, Microsoft.WindowsCE.Forms.InputMode.AlphaCurrent);
            HandleSIP(txtSerial, Microsoft.WindowsCE.Forms.InputMode.Numeric);
            HandleSIP(txtCode, Microsoft.WindowsCE.Forms.InputMode.Numeric);

        }

        /// <summary>
        /// The trimmed address from the last focus loss while internet access was allowed; an empty
        /// value means the next focus loss always fetches.
        /// </summary>
        private string _lastAddress;
        
        /// <summary>
        /// Recomputes validity whenever the screen gains focus, then hands focus to the address
        /// field.
        /// </summary>
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            EnableOrDisableDone();
            txtAddress.Focus();
        }
        delegate void FetchConfigDelegate();

        /// <summary>
        /// With showError true, a message appears only for a full 10-digit serial that the decoder
        /// rejects; shorter input fails silently. Focus moves on to the code once all 11
        /// characters, hyphen included, are present.
        /// </summary>
        private void SerialChanged(object sender, EventArgs e) {
            string serialNumber;
            ValidateSerialNumber(out serialNumber, true);

            txtSerial.Text.RemoveNonNumericChars();
            if (txtSerial.TextLength == txtSerial.MaxLength) {
                txtCode.Focus();
            }
            EnableOrDisableDone();
        }

        /// <summary>
        /// A message appears only when a 16-digit code makes the decoder throw; a null decode
        /// result fails without one.
        /// </summary>
        private void ActivationChanged(object sender, EventArgs e) {
            string activationCode;
            ValidateActivationCode(out activationCode, true);

            EnableOrDisableDone();
        }

        /// <summary>
        /// Delete and Backspace are skipped so the user can erase the hyphen. The digits are
        /// re-extracted and a hyphen goes after the fifth, e.g. "123456" becomes "12345-6" and
        /// "12345" becomes "12345-". The caret is then moved to the end.
        /// </summary>
        private void HyphenateSerial(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back) {
                return;
            }

            var numbers = txtSerial.Text.RemoveNonNumericChars();

            if (numbers.Length > 4)
                numbers = numbers.Insert(5, "-");

            txtSerial.Text = numbers;
            txtSerial.SelectionStart = txtSerial.TextLength;
        }

        /// <summary>
        /// Each length test sees the string grown by the earlier inserts. For example, 16 digits
        /// give "1234-567890123456" (17), then "1234-5678-90123456" (18), then
        /// "1234-5678-9012-3456" (19, the MaxLength). Exactly eight digits give "1234-5678-".
        /// </summary>
        private void HyphenateActivation(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back) {
                return;
            }

            var numbers = txtCode.Text.RemoveNonNumericChars();

            if (numbers.Length > 3)
                numbers = numbers.Insert(4, "-");
            if (numbers.Length > 8)
                numbers = numbers.Insert(9, "-");
            if (numbers.Length > 13)
                numbers = numbers.Insert(14, "-");

            txtCode.Text = numbers;
            txtCode.SelectionStart = txtCode.TextLength;
        }

        /// <summary>
        /// Validates silently, so typing never raises message boxes from here.
        /// </summary>
        private void EnableOrDisableDone() {
            IsValid = ValidateAllInputs(false);

            OnValidationChanged();
        }

        /// <summary>
        /// Stops at the first failing check, so with showErrors true at most one message is shown.
        /// Name uniqueness and the address are not checked here.
        /// </summary>
        public bool ValidateAllInputs(bool showErrors) {
            string name;
            if (!ValidateName(out name, showErrors))
                return false;

            string serialNumber;
            if (!ValidateSerialNumber(out serialNumber, showErrors))
                return false;

            string activationCode;
            if (!ValidateActivationCode(out activationCode, showErrors))
                return false;

            return true;
        }

        /// <summary>
        /// The trimmed name is returned even on failure. The length test uses the untrimmed text
        /// against MaxLength (20).
        /// </summary>
        internal bool ValidateName(out string name, bool showError) {
            name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(name) || txtName.TextLength > txtName.MaxLength) {
                if (showError) {
                    MessageBox.Show(Resources.InvalidIdentityProviderName);
                }

                return false;
            }

            return true;
        }

        internal bool ValidateUniqueName(string name, bool showError) {

            if (App.Context.State.IsIdentityNameTaken(name, ReactivationIdentity)) {
                if (showError) {
                    MessageBox.Show(Resources.IdentityNameTaken);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires exactly MaxLength − 1 = 10 digits; a wrong length fails without a message even
        /// when showError is true. The decoder signals an invalid serial by throwing.
        /// </summary>
        internal bool ValidateSerialNumber(out string serial, bool showError) {
            serial = txtSerial.Text.RemoveNonNumericChars();
            if (String.IsNullOrEmpty(serial) ||
                serial.Length != txtSerial.MaxLength - 1) {

                return false;
            }

            try {
                ActivationCodeDecoder.validateSerialNumber(serial);
            } catch {
                if (showError) {
                    MessageBox.Show(Resources.InvalidSerialNumber);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires MaxLength − 3 = 16 digits once the hyphens are stripped.
        /// </summary>
        internal bool ValidateActivationCode(out string activationCode, bool showError) {
            activationCode = txtCode.Text.RemoveNonNumericChars();
            if (String.IsNullOrEmpty(activationCode) ||
                activationCode.Length != txtCode.MaxLength - 3) {

                return false;
            }

            try {
                var value = ActivationCodeDecoder.decodeActivationCode(activationCode);
                return value != null;
            } catch {
                if (showError) {
                    MessageBox.Show(Resources.InvalidActivationCode);
                }

                return false;
            }
        }

        /// <summary>
        /// Every step here shows its error. Outputs are preset so they are defined on early
        /// failure, but callers should rely only on the return value, since checkCode stays
        /// assigned when the match fails. The cached IsValid fails silently if the last
        /// recomputation was negative. After both fields pass, the code is decoded again and a
        /// check code is generated from serial and code; if validation throws, the pair does not
        /// belong together.
        /// </summary>
        internal bool ValidateActivationInfo (out CheckCode checkCode, out Talvifen.SoftToken.ActivationCode activationCode, 
            out string serialNumber, out string address, out string name) {

            checkCode = null;
            activationCode = null;
            serialNumber = string.Empty;
            address = txtAddress.Text.Trim();

            bool ret = ValidateName(out name, true);
            if (!ret) return false;

            ret = ValidateUniqueName(name, true);
            if (!ret) return false;

            if (!IsValid) return false;

            string activationCodeText = string.Empty;
            ret = ValidateSerialNumber(out serialNumber, true) && ValidateActivationCode(out activationCodeText, true);
            if (ret) {
                activationCode = ActivationCodeDecoder.decodeActivationCode(activationCodeText);
                checkCode = ActivationCodeDecoder.generateCheckCode(serialNumber, activationCode);
                try {
                    ActivationCodeDecoder.validateCheckCode(serialNumber, activationCode, checkCode);
                } catch {
                    MessageBox.Show(Resources.InvalidSerialActivationMatch);
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// The cursor is captured before the guard; the guard skips the work while a fetch is
        /// running or the screen is hidden.
        /// </summary>
        private void FetchIdentityConfig() {
            var originalPointer = Cursor.Current;

            if (_fetchingConfig || !Visible)
                return;

            _fetchingConfig = true;

            // A new pending identity with a fresh identifier is created on every call that gets
            // past the guard above, so a fetch in progress keeps its own.
            PendingIdentity = new Identity();
            PendingIdentity.Identifier = Identity.GenerateIdentifier();

            // An address the controller cannot turn into a URI ends the fetch without a message.
            var uri = _controller.CleanAddress(txtAddress);
            if (uri == null) {
                _fetchingConfig = false;
                return;
            }

            try {

                // Internet permission is asked for once and stored in App.Context; declining moves
                // focus to the name field and abandons the fetch. Refresh repaints the area the
                // dialog covered before the wait cursor appears.
                if (!App.Context.AllowInternet) {
                    var message = Talvifen.Locale.Resources.AskInternetMessage;
                    var caption = Talvifen.Locale.Resources.AskInternetCaption;
                    var result = MessageBox.Show(message, caption,
                                                 MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                                 MessageBoxDefaultButton.Button1);
                    App.Context.AllowInternet = (result == DialogResult.Yes);
                    if (!App.Context.AllowInternet) {
                        _fetchingConfig = false;
                        txtName.Focus();
                        return;
                    }

                    TopLevelControl.Refresh();
                }

                Cursor.Current = Cursors.WaitCursor;

                WebUtils utils = new WebUtils();
                // The download has a ten-second timeout; a WebException it raises goes to the
                // outer catch.
                var content = utils.Get(uri, TimeSpan.FromSeconds(10));

                ConfigFile config;
                try {
                    config = new ConfigFile(content);

                    string label = config.Label;
                    // A long label is cut to the name field's limit, e.g. a 25-character label
                    // keeps its first 20 characters. Assigning txtName.Text revalidates the
                    // screen.
                    PendingIdentity.Name = label != null && label.Length > txtName.MaxLength ? label.Substring(0, txtName.MaxLength) : label;
                    txtName.Text = PendingIdentity.Name;

                    PendingIdentity.Color = config.Color;
                    PendingIdentity.StsUrl = config.StsUrl;

                    // A failed logo download only warns; the name, color and STS URL already set
                    // on PendingIdentity are kept.
                    if(!string.IsNullOrEmpty(config.LogoUrl)) {
                        try { 
                            PendingIdentity.Logo = _controller.DownloadAndCacheImage(PendingIdentity, config.LogoUrl);
                        } catch(Exception) { 
                            MessageBox.Show(Resources.ImageDownloadErrorMessage, 
                                Resources.NetworkErrorTitle, 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button1);
                        }
                    }
                } catch (Exception) {
                    // Any failure while parsing or applying the configuration ends up here; the
                    // return still passes through the finally block.
                    string message = Talvifen.Locale.Resources.ErrorFetchingConfigurationFile;
                    MessageBox.Show(message, Talvifen.Locale.Resources.NetworkErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }

            } catch (WebException ex) {
                // The controller turns the web error into a message, and null means nothing is
                // shown. Exceptions of other types from the download are not caught by this
                // method.
                string message = _controller.HandleHostError(uri, ex);

                if (message != null)
                    MessageBox.Show(message, Resources.NetworkErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            } finally {
                // Restores the cursor and clears the flag on every path past the early returns, so
                // later fetches are not blocked.
                Cursor.Current = originalPointer;
                _fetchingConfig = false;
            }
        }

        /// <summary>
        /// The address is remembered only if internet access is allowed at this point. Otherwise it
        /// stays unrecorded, so the next focus loss retries and asks permission again.
        /// </summary>
        private void TxtAddressLostFocus(object sender, EventArgs e) {

            //only fire if the user has modified the URL
            if (!string.IsNullOrEmpty(_lastAddress) && txtAddress.Text.Trim().Equals(_lastAddress))
                return;

            //wrap in a fire and forget action to avoid mysteriously losing focus to description field after going to the event log
            ControlExtensions.FireAndForget(() => BeginFetchIdentityConfig());

            //remember address at this point so we don't retry every time on focus loss if it fails
            if (App.Context.AllowInternet)
                _lastAddress = txtAddress.Text.Trim();
        }

        /// <summary>
        /// When called off the UI thread, the fetch is run synchronously on it through Invoke,
        /// because it touches controls and shows dialogs.
        /// </summary>
        private void BeginFetchIdentityConfig() {
            if (InvokeRequired) {
                var method = new FetchConfigDelegate(FetchIdentityConfig);
                Invoke(method);
                return;
            }

            FetchIdentityConfig();
        }

        delegate void FocusName();
    }
}
