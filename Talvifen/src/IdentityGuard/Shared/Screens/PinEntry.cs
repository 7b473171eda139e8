/*
 * Collects a four-digit PIN through a hidden text box and shows progress in four PinField boxes.
 * When the fourth digit arrives, HandlePin acts on the current Mode. The validate modes compare
 * the entry with the stored PIN, count failures and lock out after five. Create and Change take
 * the PIN twice: the first entry must pass IsValidPin, and the second must match it before it is
 * saved and PinValid is raised. _firstPin carries the first entry between the two steps and is
 * cleared on success, on a mismatch and when the control loses focus.
 */
using System;
using System.Collections.Generic;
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
    /// <summary>
    /// User control used for the pin entry user control.  Set the Mode property for the Control 
    /// function (Create, Change, Validate).
    /// </summary>
    public partial class PinEntry : TalvifenControl
    {
        #region Members

        /// <summary>
        /// After each failed check the attempt count is compared with this using &gt;=, so the
        /// fifth wrong PIN in a row triggers the lockout.
        /// </summary>
        internal const int MAXIMUM_PIN_ATTEMPTS = 5;
        /// <summary>
        /// Filled with four boxes in Initialize and positioned by PerformLayout; box i shows as
        /// filled once i digits have been typed before it.
        /// </summary>
        private List<PinField> _pinFields = new List<PinField>();
        private PinEntryMode _mode;
        /// <summary>
        /// Null or empty means the first entry of a create or change is still expected; otherwise
        /// it holds that entry until it is confirmed.
        /// </summary>
        private string _firstPin;

        #endregion

        #region Properties

        /// <summary>
        /// Identity that is being viewed or changed hte pin of
        /// </summary>
        public Identity Identity { get; set; }
        /// <summary>
        /// Pin entry mode (Create, Change, Validate)
        /// </summary>
        public PinEntryMode Mode
        {
            get { return _mode; }
            set
            {
                // The four known modes each replace the message, and any other value keeps the
                // current one. The layout is then redone because the label height depends on the
                // message, and any digits already typed are discarded.
                _mode = value;
                switch (_mode)
                {
                    case PinEntryMode.Validate: Message = Talvifen.Locale.Resources.PinRequiredMessage;
                        break;
                    case PinEntryMode.ValidateBeforeChange: Message = Talvifen.Locale.Resources.PINRequiredBeforeChangeMessage;
                        break;
                    case PinEntryMode.Change: Message = Talvifen.Locale.Resources.ChangePINEntryMessage;
                        break;
                    case PinEntryMode.Create: Message = Talvifen.Locale.Resources.NewIdentityRequiresPIN;
                        break;
                }
                PerformLayout();
                ResetPinBoxes();
            }
        }

        /// <summary>
        /// Event raised when a valid pin is entered.
        /// </summary>
        public event EventHandler<IdentityEventArgs> PinValid;
        /// <summary>
        /// Raise the PinValid event (internal only).
        /// </summary>
        public void OnPinValid()
        {
            if (PinValid != null) PinValid(this, new IdentityEventArgs(Identity));
        }

        /// <summary>
        /// Event raised when an incorrect pin is entered when the user has exceeded the 
        /// maximum PIN attempts.
        /// </summary>
        public event EventHandler<IdentityEventArgs> PinInvalid;
        /// <summary>
        /// Raise the PinInvalid event (internal only).
        /// </summary>
        public void OnPinInvalid()
        {
            // Unlike PinValid, handlers receive null event arguments here, not the Identity.
            if (PinInvalid != null) PinInvalid(this, null);
        }

        /// <summary>
        /// The message that the control should display to the user.
        /// </summary>
        public string Message
        {
            get { return lblPinEntry.Text; }
            // Null becomes an empty string, so the label and the layout measurement always get a
            // string.
            set { lblPinEntry.Text = value ?? ""; }
        }

        #endregion

        #region Constructors

        public PinEntry()
        {
            InitializeComponent();
            Initialize();
        }

        #endregion

        #region Initialization

        private void Initialize() 
        {
            AutoScroll = true;

            BackColor = App.Context.BackColor;
            ForeColor = App.Context.ForeColor;
            lblPinEntry.ForeColor = ForeColor;

            // The four boxes match the text box's MaxLength of 4 and the length check that submits
            // the PIN.
            for (int i = 0; i < 4; i++)
            {
                _pinFields.Add(new PinField());
                Controls.Add(_pinFields[i]);
            }

            lblPinEntry.BackColor = App.Context.BackColor;
            // This replaces the context fore color assigned to the label a few lines above, so the
            // label text ends up white.
            lblPinEntry.ForeColor = Color.White;
            lblPinEntry.TabStop = false;

            // KeyDown filters the keys; TextChanged fills the boxes and submits the PIN.
            txtPin.KeyDown += new KeyEventHandler(TxtPinKeyDown);
            txtPin.TextChanged += new EventHandler(txtPin_TextChanged);

            HandleSIP(txtPin, InputMode.Numeric);

            txtPin.Focus();
        }

        // Governs the number filling of the pin fields
        private void txtPin_TextChanged(object sender, EventArgs e)
        {
            // Non-digits are stripped first, so only digits count toward the filled boxes and the
            // four-character submit check.
            txtPin.Text = txtPin.Text.RemoveNonNumericChars();

            SetPinFieldsFill();

            // Typing "4" after "123" brings the length to 4 and submits; the handlers then clear
            // the text.
            if (txtPin.TextLength == 4) HandlePin();

            Invalidate();
        }

        #endregion

        #region Event Overrides

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Focus is forwarded to the hidden text box so that key presses reach it.
            txtPin.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            PerformLayout();
        }

        #endregion

        #region Layout

        private void PerformLayout()
        {
            DimensionSet ds = DimensionSet.Current;
            // txtPin has zero height and sits above the top edge, out of sight where a text box keeps
            // a minimum height. It only collects key presses, and the PinField boxes show progress.
            txtPin.Height = 0;
            txtPin.Top = -txtPin.Height;

            // With ds.Width 240, the label is 192 wide at x 24: 80 percent width with a 10 percent
            // margin on each side.
            lblPinEntry.Width = (int)(ds.Width * 0.8);
            lblPinEntry.Location = new Point((int)(ds.Width * 0.1), 10);
            lblPinEntry.Height = CFMeasureString.MeasureString(lblPinEntry, Message, lblPinEntry.Bounds).Height;

            // Each box is a square 15 percent of the control width, with gaps of 8 percent. At
            // width 176: boxes are 26 wide with lefts of 14, 54, 94 and 134, and the last ends at
            // 160. All boxes sit 10 pixels below the label.
            int pinBoxWidth = (int)(Width * 0.15);
            int lastPinBoxEnd = lblPinEntry.Bottom + 10;

            for (int i = 0; i < _pinFields.Count; i++)
            {
                int pinBoxLeft = (int)(Width * .08 * (i + 1) + pinBoxWidth * i);
                _pinFields[i].Location = new Point(pinBoxLeft, lastPinBoxEnd);
                _pinFields[i].Size = new Size(pinBoxWidth, pinBoxWidth);
            }

            // Focus is only taken while the control is shown.
            if (Visible) txtPin.Focus();
        }

        #endregion

        #region User Input

        void TxtPinKeyDown(object sender, KeyEventArgs e)
        {
            // HandlePinEntry returns true only for digit keys. Rejected keys are also left marked
            // handled, and only ProcessKey is passed on untouched.
            bool accepted = HandlePinEntry(e);
            if (!accepted) return;

            e.Handled = true;
        }

        #endregion

        #region Processing

        private void HandleValidate(string pin)
        {
            // The text is read as a number, so leading zeros drop out: "0042" becomes 42, the same
            // value HandleCreate stores for that entry.
            var toCheck = Convert.ToInt32(pin);
            if (toCheck.Equals(App.Context.State.PIN))
            {
                OnPinValid();
            }
            else
            {
                // The failed attempt is saved right away, before the lockout check.
                App.Context.State.PINAttempts++;
                App.Context.SaveState();

                // On the fifth failure the lockout is saved and PinInvalid is raised, and the
                // message below is still shown with 5 of 5.
                if (App.Context.State.PINAttempts >= MAXIMUM_PIN_ATTEMPTS)
                {
                    App.Context.State.IsLockedOut = true;
                    App.Context.SaveState();
                    OnPinInvalid();
                }

                // The boxes are cleared before the modal message and again after it closes, which
                // leaves the text box empty and focused for the next try.
                ResetPinBoxes();

                MessageBox.Show(Resources.IncorrectPIN.FormatWith(App.Context.State.PINAttempts, MAXIMUM_PIN_ATTEMPTS));
                ResetPinBoxes();
            }
        }

        private void HandleCreate(string pin)
        {
            // This number is only used when the confirmed PIN is stored.
            var toCheck = Convert.ToInt32(pin);

            // Initial first pin entry
            if (string.IsNullOrEmpty(_firstPin))
            {
                // Ensure first pin meets IG requirements 
                bool validPin = pin.IsValidPin();
                // A first entry that passes is kept, and the prompt changes to ask for
                // confirmation.
                if (validPin)
                {
                    _firstPin = pin;

                    ResetPinBoxes();
                    Message = Resources.ConfirmPIN;

                    ResetPinBoxes();
                    Refresh();
                }
                else
                {
                    // A rejected first entry leaves the control in the first step.
                    _firstPin = null;
                    ResetPinBoxes();
                    MessageBox.Show(Resources.InsecurePIN);
                    ResetPinBoxes();
                }
            }
            // confirm pin
            else
            {
                // Confirm pin matches and save the pin
                if (pin.Equals(_firstPin))
                {
                    // The PIN is stored as a number, the app is marked locked and the state is
                    // saved before PinValid is raised.
                    App.Context.State.PIN = toCheck;
                    App.Context.State.IsLocked = true;
                    App.Context.SaveState();

                    _firstPin = null;
                    OnPinValid();
                }
                else
                {
                    ResetPinBoxes();
                    _firstPin = null;
                    // A mismatch restarts the two-step entry, and the prompt is chosen by Mode
                    // because Change also passes through here.
                    Message = Mode == PinEntryMode.Create ? Resources.PINEntryMessage : Resources.ChangePINEntryMessage;
                    MessageBox.Show(Resources.PINMismatch);
                    ResetPinBoxes();
                }
            }
        }

        private void HandleChange(string pin) 
        {
            // Change uses the same two-step flow as Create; only its prompts differ.
            HandleCreate(pin);
        }

        internal void HandlePin()
        {
            // When hidden, the digits are left in the text box and nothing is checked.
            if (!Visible) return;
            
            string pin = txtPin.Text;

            // Both validate modes are checked the same way; they differ only in the message set by
            // Mode. Any other mode does nothing with the four digits.
            switch (_mode)
            {
                case PinEntryMode.Validate:
                    HandleValidate(pin);
                    break;
                case PinEntryMode.ValidateBeforeChange:
                    HandleValidate(pin);
                    break;
                case PinEntryMode.Create:
                    HandleCreate(pin);
                    break;
                case PinEntryMode.Change:
                    HandleChange(pin);
                    break;
            }

        }
        #endregion

        #region Drawing

        protected override void OnLostFocus(EventArgs e)
        {
            // Losing focus abandons a half-finished create or change: the first entry is forgotten
            // and the boxes are cleared.
            _firstPin = null;
            ResetPinBoxes();
        }

        private void SetPinFieldsFill()
        {
            for (int i = 0; i < _pinFields.Count; i++)
            {
                // For "12", boxes 0 and 1 show as filled and boxes 2 and 3 as empty.
                _pinFields[i].IsFilled = (i < txtPin.TextLength);
            }
        }

        private void ResetPinBoxes()
        {
            Invalidate();
            // Clearing the text raises TextChanged, which refills the boxes. The explicit fill
            // below also covers the case where the text was already empty and no event fires.
            txtPin.Text = "";
            txtPin.Focus();
            SetPinFieldsFill();
        }

        // enforces numeric entry
        private bool HandlePinEntry(KeyEventArgs e)
        {
            Keys key = e.KeyCode;

            // Only the top-row and numeric-pad digit keys fall through with Handled still false.
            switch (key)
            {
                case Keys.D0:
                    break;
                case Keys.D1:
                    break;
                case Keys.D2:
                    break;
                case Keys.D3:
                    break;
                case Keys.D4:
                    break;
                case Keys.D5:
                    break;
                case Keys.D6:
                    break;
                case Keys.D7:
                    break;
                case Keys.D8:
                    break;
                case Keys.D9:
                    break;
                case Keys.NumPad0:
                    break;
                case Keys.NumPad1:
                    break;
                case Keys.NumPad2:
                    break;
                case Keys.NumPad3:
                    break;
                case Keys.NumPad4:
                    break;
                case Keys.NumPad5:
                    break;
                case Keys.NumPad6:
                    break;
                case Keys.NumPad7:
                    break;
                case Keys.NumPad8:
                    break;
                case Keys.NumPad9:
                    break;
                default:
                    // ProcessKey, which an input method sends while it composes, is passed on
                    // unhandled. Any other non-digit key is marked handled and rejected.
                    if (key == Keys.ProcessKey) return false;
                    e.Handled = true;
                    break;
            }
            if (e.Handled) return false;

            // An accepted digit is also marked handled before returning true.
            e.Handled = true;
            return true;
        }

        #endregion
    }
}
