/*
 * A settings panel for the PIN lock, the auto-lock timeout and the default identity, all read from
 * and written back to App.Context.State. UpdateSettingsInfo fills the controls from state while
 * _updating is set, so the change handlers ignore those programmatic changes. It then rebuilds the
 * identity rows and re-attaches the handlers. Later user edits set IsDirty, and SaveChanges copies
 * the control values back into state, saves it and clears IsDirty. PIN entry itself is not handled
 * here: the panel raises ChangePinRequested, ChangePinLockRequested or EditIdentityClicked for its
 * host to act on.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens.Base;
using Talvifen.IdentityGuard.Shared.Screens.Events;
using Convert = System.Convert;
using Resources = Talvifen.Locale.Resources;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    public class Settings : TalvifenControl
    {
        #region FIELDS

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblPinProtection;
        private System.Windows.Forms.Label lblIdentities;
        private System.Windows.Forms.CheckBox cbPinLock;
        private System.Windows.Forms.ComboBox cboDefaultIdentity;
        private System.Windows.Forms.Label lblDefaultIdentity;
        private System.Windows.Forms.ComboBox cboAutoLock;
        private System.Windows.Forms.Label lblAutoLock;
        private Talvifen.IdentityGuard.Shared.Controls.Button llChangePin;
        private System.Windows.Forms.Panel pnlIdentities;

        /// <summary>
        /// One delegate instance, subscribed to the Activated event of every identity row that
        /// RefreshIdentityList creates.
        /// </summary>
        private readonly EventHandler _itemActivated;
        /// <summary>
        /// True only while UpdateSettingsInfo writes to the controls; every change handler returns
        /// early while it is set.
        /// </summary>
        private bool _updating;

        /// <summary>
        /// Occurs when an identity in the list is activated for editing
        /// </summary>
        public event EventHandler<IdentityEventArgs> EditIdentityClicked;


        /// <summary>
        /// Set by user edits; cleared by SaveChanges or by UpdateSettingsInfo(true).
        /// </summary>
        internal bool IsDirty { get; set; }

        /// <summary>
        /// The panel size before any identity rows are added; RefreshIdentityList sets the height
        /// to this value's height plus the rows' total height.
        /// </summary>
        internal Size DefaultSize { get; set; }

        #endregion FIELDS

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
            lblPinProtection = new System.Windows.Forms.Label();
            lblIdentities = new System.Windows.Forms.Label();
            cbPinLock = new System.Windows.Forms.CheckBox();
            cboDefaultIdentity = new System.Windows.Forms.ComboBox();
            lblDefaultIdentity = new System.Windows.Forms.Label();
            cboAutoLock = new System.Windows.Forms.ComboBox();
            lblAutoLock = new System.Windows.Forms.Label();
            llChangePin = new Talvifen.IdentityGuard.Shared.Controls.Button();
            pnlIdentities = new System.Windows.Forms.Panel();
            SuspendLayout();
            // 
            // lblPinProtection
            // 
            lblPinProtection.ForeColor = Color.FloralWhite;
            lblPinProtection.Location = new Point(6, 0);
            lblPinProtection.Name = "lblPinProtection";
            lblPinProtection.Size = new Size(164, 22);
            lblPinProtection.Text = "PIN Protection";
            // 
            // lblIdentities
            // 
            lblIdentities.ForeColor = Color.FloralWhite;
            lblIdentities.Location = new Point(3, 140);
            lblIdentities.Name = "lblIdentities";
            lblIdentities.Size = new Size(170, 22);
            lblIdentities.Text = "Identities";
            lblIdentities.Visible = false;
            // 
            // cbPinLock
            // 
            cbPinLock.ForeColor = Color.FloralWhite;
            cbPinLock.Location = new Point(6, 21);
            cbPinLock.Name = "cbPinLock";
            cbPinLock.Size = new Size(67, 22);
            cbPinLock.TabIndex = 1;
            cbPinLock.Text = "PIN Lock";
            // 
            // cboDefaultIdentity
            // 
            cboDefaultIdentity.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cboDefaultIdentity.Location = new Point(6, 108);
            cboDefaultIdentity.Name = "cboDefaultIdentity";
            cboDefaultIdentity.Size = new Size(164, 22);
            cboDefaultIdentity.TabIndex = 4;
            cboDefaultIdentity.Visible = false;
            // 
            // lblDefaultIdentity
            // 
            lblDefaultIdentity.ForeColor = Color.FloralWhite;
            lblDefaultIdentity.Location = new Point(3, 89);
            lblDefaultIdentity.Name = "lblDefaultIdentity";
            lblDefaultIdentity.Size = new Size(167, 22);
            lblDefaultIdentity.Text = "Default Identity";
            lblDefaultIdentity.Visible = false;
            // 
            // cboAutoLock
            // 
            cboAutoLock.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cboAutoLock.Location = new Point(79, 52);
            cboAutoLock.Name = "cboAutoLock";
            cboAutoLock.Size = new Size(91, 22);
            cboAutoLock.TabIndex = 3;
            // 
            // lblAutoLock
            // 
            lblAutoLock.Font = new Font("Segoe Condensed", 10F, FontStyle.Regular);
            lblAutoLock.ForeColor = Color.FloralWhite;
            lblAutoLock.Location = new Point(3, 54);
            lblAutoLock.Name = "lblAutoLock";
            lblAutoLock.Size = new Size(70, 19);
            lblAutoLock.Text = "Auto Lock:";
            // 
            // llChangePin
            // 
            llChangePin.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            llChangePin.Font = new Font("Segoe Condensed", 10F, FontStyle.Regular);
            llChangePin.ForeColor = Color.Black;
            llChangePin.Location = new Point(79, 21);
            llChangePin.Name = "llChangePin";
            llChangePin.Size = new Size(91, 22);
            llChangePin.TabIndex = 2;
            llChangePin.Text = "Change PIN";
            // 
            // pnlIdentities
            // 
            pnlIdentities.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlIdentities.Location = new Point(6, 157);
            pnlIdentities.Name = "pnlIdentities";
            pnlIdentities.Size = new Size(164, 1);
            // 
            // Settings
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.FromArgb(115, 110, 124);
            Controls.Add(pnlIdentities);
            Controls.Add(cboDefaultIdentity);
            Controls.Add(llChangePin);
            Controls.Add(cboAutoLock);
            Controls.Add(lblDefaultIdentity);
            Controls.Add(cbPinLock);
            Controls.Add(lblIdentities);
            Controls.Add(lblPinProtection);
            Controls.Add(lblAutoLock);
            Name = "Settings";
            Size = new Size(176, 164);
            ResumeLayout(false);
        }

        #region EVENTS

        public event EventHandler ChangePinRequested;

        public virtual void OnChangePinRequested()
        {
            // Copying the delegate to a local means the null check and the call see the same
            // subscriber list, even if the last handler is removed in between.
            var handler = ChangePinRequested;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler ChangePinLockRequested;

        public virtual void OnChangePinLockRequested()
        {
            var handler = ChangePinLockRequested;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public virtual void OnEditIdentityClicked(Identity identity)
        {
            var handler = EditIdentityClicked;
            if (handler != null) handler(this, new IdentityEventArgs(identity));
        }

        #endregion EVENTS

        public Settings()
        {
            InitializeComponent();
            Initialize();
            // This must be set before UpdateSettingsInfo runs, because RefreshIdentityList
            // subscribes it to each row.
            _itemActivated = ItemActivated;

        }

        private void Initialize()
        {
            BackColor = App.Context.BackColor;
            ForeColor = App.Context.ForeColor;

            lblAutoLock.ForeColor = ForeColor;
            lblDefaultIdentity.ForeColor = ForeColor;
            lblIdentities.ForeColor = ForeColor;
            lblPinProtection.ForeColor = ForeColor;
            llChangePin.ForeColor = Color.Black;

            cbPinLock.BackColor = App.Context.BackColor;
            cbPinLock.ForeColor = App.Context.InputForeColor;

            cboAutoLock.BackColor = App.Context.InputBackColor;
            cboAutoLock.ForeColor = App.Context.InputForeColor;

            cboDefaultIdentity.BackColor = App.Context.InputBackColor;
            cboDefaultIdentity.ForeColor = App.Context.InputForeColor;

            pnlIdentities.BackColor = App.Context.BackColor;
            pnlIdentities.ForeColor = App.Context.RowForeColor;

            lblAutoLock.Text = Resources.SettingsAutoLockLabel;
            lblDefaultIdentity.Text = Resources.SettingsDefaultIdentityLabel;
            lblIdentities.Text = Resources.SettingsIdentitiesLabel;
            lblPinProtection.Text = Resources.SettingsPINProtectionLabel;
            cbPinLock.Text = Resources.SettingsPINLockLabel;
            llChangePin.Text = Talvifen.Locale.Resources.SettingsChangePINLabel;

            // The items are in minute order, so index = minutes - 1. UpdateSettingsInfo relies on
            // this when it selects an item, and SaveChanges reads the minute count from each
            // item's first character.
            cboAutoLock.Items.Add(Resources.SettingsPinTimeout1Min);
            cboAutoLock.Items.Add(Resources.SettingsPinTimeout2Min);
            cboAutoLock.Items.Add(Resources.SettingsPinTimeout3Min);
            cboAutoLock.Items.Add(Resources.SettingsPinTimeout4Min);
            cboAutoLock.Items.Add(Resources.SettingsPinTimeout5Min);

            // This is captured after the designer has sized the panel and before any rows exist.
            DefaultSize = Size;
        }

        /// <summary>
        /// When reset is true, pending edits are forgotten by clearing IsDirty; when it is false,
        /// IsDirty keeps its value.
        /// </summary>
        internal void UpdateSettingsInfo(bool reset)
        {
            _updating = true;

            if (reset)
            {
                IsDirty = false;
            }

            // Default identity
            int selectedIndex, i;
            Identity identity;


            if (App.Context.State.Identities.Count > 0)
            {
                lblDefaultIdentity.Visible = true;
                lblIdentities.Visible = true;
                cboDefaultIdentity.Visible = true;
                pnlIdentities.Visible = true;
                // Combo index 0 is the placeholder entry, so the identity at list index i sits at
                // combo index i+1. For example, if the third identity (i = 2) is the default,
                // selectedIndex becomes 3. If no identity matches the default identifier,
                // selectedIndex stays 0.
                cboDefaultIdentity.Items.Clear();
                cboDefaultIdentity.DisplayMember = "TitleLabel";
                cboDefaultIdentity.ValueMember = "Identifier";
                selectedIndex = 0;
                cboDefaultIdentity.Items.Add(Resources.DefaultIdentityListValue);
                for (i = 0; i < App.Context.State.Identities.Count; i++)
                {
                    identity = App.Context.State.Identities[i];
                    cboDefaultIdentity.Items.Add(identity);
                    if (identity.Identifier == App.Context.State.DefaultIdentityIdentifier)
                    {
                        selectedIndex = i + 1;
                    }
                }
                cboDefaultIdentity.SelectedIndex = selectedIndex;
                RefreshIdentityList(DimensionSet.Current);
            }
            else
            {
                lblDefaultIdentity.Visible = false;
                lblIdentities.Visible = false;
                cboDefaultIdentity.Visible = false;
                pnlIdentities.Visible = false;
            }

            // Zero or negative stored values fall back to 180. Integer division gives 180 →
            // 180/60-1 = 2, the 3-minute item, and 150 → 150/60-1 = 1, the 2-minute item.
            int timeOutSeconds = App.Context.State.TimeoutSeconds > 0
                                     ? App.Context.State.TimeoutSeconds
                                     : 180; //default to 3 min

            int pinTimeout = timeOutSeconds / 60 - 1;

            // Since the dropdown min is 1 we have to subtract one to calculate the offset
            cboAutoLock.SelectedIndex = pinTimeout;

            // Pin Lock requirement
            var requirePin = App.Context.State.Identities.Aggregate(false, (current, identity1) => current | identity1.RequirePin);
                // requirePin is the OR of every identity's RequirePin flag and is false when there
                // are no identities. When it is true, the box is forced on and disabled so the
                // lock cannot be turned off here.
                if (requirePin)
                {
                    // We are overriding the database value to be true, however the user may well have it enabled, load what they have (which is true)
                    cbPinLock.Checked = true;
                    cbPinLock.Enabled = false;
                }
                else
                {
                    cbPinLock.Checked = App.Context.State.IsLocked;
                    cbPinLock.Enabled = true;
                }

            // Removing each handler before adding it keeps exactly one subscription, however many
            // times UpdateSettingsInfo is called.
            cbPinLock.CheckStateChanged -= CbPinLockCheckStateChanged;
            cbPinLock.CheckStateChanged += CbPinLockCheckStateChanged;

            cboAutoLock.SelectedIndexChanged -= CboAutoLockSelectedIndexChanged;
            cboAutoLock.SelectedIndexChanged += CboAutoLockSelectedIndexChanged;

            cboDefaultIdentity.SelectedIndexChanged -= CboDefaultIdentitySelectedIndexChanged;
            cboDefaultIdentity.SelectedIndexChanged += CboDefaultIdentitySelectedIndexChanged;

            llChangePin.Click -= ChangePinClick;
            llChangePin.Click += ChangePinClick;

            _updating = false;
        }

        private void ChangePinClick(object sender, EventArgs e)
        {
            OnChangePinRequested();
        }

        private void CboDefaultIdentitySelectedIndexChanged(object sender, EventArgs e)
        {
            if (_updating)
            {
                return;
            }

            IsDirty = true;
        }

        private void CboAutoLockSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_updating)
            {
                return;
            }

            IsDirty = true;
        }

        private void CbPinLockCheckStateChanged(object sender, EventArgs e)
        {
            if (_updating)
            {
                return;
            }
            // Unchecking raises ChangePinLockRequested and checking raises ChangePinRequested; in
            // both cases the panel is marked dirty after the event returns.
            if (!cbPinLock.Checked)
            {
                OnChangePinLockRequested();
            }
            else
            {
                OnChangePinRequested();
            }

            IsDirty = true;
        }

        private void ItemActivated(object sender, EventArgs e)
        {
            // This relies on RefreshIdentityList having stored the Identity in each row's Tag; any
            // other sender or Tag type throws InvalidCastException.
            var identityListItem = (IdentityListItem) sender;
            OnEditIdentityClicked((Identity) identityListItem.Tag);
        }

        private void RefreshIdentityList(DimensionSet set)
        {
            // Rows are 1.5 times the identity image height. For example, an image height of 40
            // gives 60-pixel rows.
            int height = set.IdentityImageHeight;

            // The old rows are disposed before they are cleared away, as nothing shows them again.
            foreach (Control row in pnlIdentities.Controls.Cast<Control>().ToList())
            {
                row.Dispose();
            }
            pnlIdentities.Controls.Clear();
            // The panel height is reset here and set again only after all rows are laid out.
            pnlIdentities.Height = 0;

            int y = 0;

            // Rows are stacked downward, and y is advanced by each row's height. With three
            // 60-pixel rows, y ends at 180, so the panel is 180 high and the whole control is
            // DefaultSize.Height + 180.
            foreach (Identity identity in App.Context.State.Identities)
            {
                AlphaImage logo = identity.Logo != null ? App.Context.ImageFactory.GetIdentityLogoImage(identity) : null;
                var listItem = new IdentityListItem
                             {
                                 Tag = identity,
                                 IdentityLogo = logo,
                                 Name = identity.TitleLabel,
                                 Size = new Size(pnlIdentities.Width, (int) (height * 1.5)),
                                 Location = new Point(0, y),
                                 Dock = DockStyle.None,
                                 Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                                 RowColor = App.Context.RowBackColor,
                                 DefaultColor = App.Context.RowBackColor,
                                 SelectedColor = App.Context.RowSelectedBackColor,
                             };

                // Each row is told explicitly whether it is the default identity, in both cases.
                if (identity.Equals(App.Context.State.DefaultIdentity))
                {
                    listItem.DefaultChangedTo(true);
                }
                else
                {
                    listItem.DefaultChangedTo(false);
                }

                listItem.Activated += _itemActivated;

                pnlIdentities.Controls.Add(listItem);

                y += listItem.Height;
            }

            pnlIdentities.Invalidate();

            pnlIdentities.Height = y;

            Height = DefaultSize.Height + pnlIdentities.Height;
        }

        /// <summary>
        /// This handler expects a Panel sender whose Tag holds an Identity.
        /// </summary>
        private void ItemClick(object sender, EventArgs e)
        {
            var panel = (System.Windows.Forms.Panel) sender;
            var identity = (Identity) panel.Tag;
            OnEditIdentityClicked(identity);
        }

        /// <summary>
        /// The timeout is 60 times the first character of the selected item's text. For example, an
        /// item starting with "3" stores 180 seconds. This works only while every item text begins
        /// with its single-digit minute count.
        /// </summary>
        public void SaveChanges()
        {
            // Pin lock
            App.Context.State.IsLocked = cbPinLock.Checked;
            // Turning the lock off also resets the stored PIN to 0.
            if (!App.Context.State.IsLocked)
            {
                App.Context.State.PIN = 0;
            }

            // Auto lock
            // ex 1min*60=60
            App.Context.State.TimeoutSeconds = 60*Convert.ToInt32(cboAutoLock.SelectedItem.ToString().Substring(0, 1));

            // Remember default identity for next power cycle
            int selectedIdentityIndex = cboDefaultIdentity.Visible ? cboDefaultIdentity.SelectedIndex : 0;
            // When the combo is hidden because there are no identities, it counts as index 0.
            // Index 0 (the placeholder) or -1 (nothing selected) stores -1. Any other index k maps
            // back to Identities[k-1], undoing the +1 offset used when the combo was filled.
            App.Context.State.DefaultIdentityIdentifier = selectedIdentityIndex <= 0
                                                              ? -1
                                                              : App.Context.State.Identities[selectedIdentityIndex - 1].
                                                                    Identifier;

            // State is written to storage before IsDirty is cleared, so a failing save leaves the
            // panel marked dirty.
            App.Context.SaveState();

            IsDirty = false;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // The base class's HideSIP is called with a null sender every time the panel receives
            // focus.
            HideSIP(null, EventArgs.Empty);
        }
    }
}
