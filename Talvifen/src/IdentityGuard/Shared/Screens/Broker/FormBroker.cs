/*
 * Hosts every screen of the app in one form and switches among them by hiding all screens, showing
 * one, and rebuilding the two soft-key menus for it. Startup shows a splash, runs the bootstrapper
 * and creates the controls; then StartWorkflow picks the first screen from lockout, PIN and
 * identity state. Screens that can be returned to are pushed on modalStack by PushCurrentScreen
 * and shown again by PopScreen. A one-shot idle timer raises a PIN prompt. It restarts whenever a
 * named event read from the registry is signalled while this window is active. A second timer
 * refreshes the shown one-time password each second, and identity and PIN changes go through
 * App.Context.State and SaveState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Configuration;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Controls.Events;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Help;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens.Base;
using Talvifen.IdentityGuard.Shared.Screens.Events;
using Talvifen.IdentityGuard.Shared.Unmanaged;
using Talvifen.IdentityGuard.Shared.Utils;
using Microsoft.WindowsCE.Forms;
using TalvifenResources = Talvifen.Locale.Resources;
using System.Text;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Talvifen.IdentityGuard.Shared.Screens.Broker
{
    public class FormBroker : TalvifenForm
    {
        private IContainer _components;

        private MainMenu _mainMenu;

        /// <summary>
        /// _left and _right are the two soft keys. Every screen resets their text, submenus and
        /// click handlers through ClearMenuEvents and then sets its own.
        /// </summary>
        private MenuItem _left;
        private MenuItem _right;
        /// <summary>
        /// Created once in InitializeDefaultMenuItems with fixed Click handlers. Each screen adds
        /// them to the soft-key submenus again when it is shown.
        /// </summary>
        private MenuItem _infoMenu;
        private MenuItem _settingsMenu;
        private MenuItem _advancedMenuItem;
        private MenuItem _close;
        private MenuItem _clearDefaultMenuItem;
        private MenuItem _setDefaultMenuItem;
        private MenuItem _moveUpMenuItem;
        private MenuItem _moveDownMenuItem;
        private MenuItem _editIdentityMenuItem;
        private MenuItem _addIdentityMenuItem;
        private MenuItem _identityListMenuItem;
        private MenuItem _reactivateIdentityMenuItem;
        private MenuItem _deleteIdentityMenuItem;
        private MenuItem _cancelAddIdentityMenuItem;
        private MenuItem _cancelReactivateIdentityMenuItem;
        private MenuItem _copyRegistrationCodeMenuItem;
        private MenuItem _copyOtpMenuItem;
        private MenuItem _cancelSettingsMenuItem;
        private MenuItem _cancelEditIdentityMenuItem;
        private MenuItem _updateEditIdentityMenuItem;
        
        /// <summary>
        /// _globalPanel holds the header, footer and dock. _dock holds every screen, each set to
        /// fill it.
        /// </summary>
        private Panel _globalPanel;
        private Panel _dock;
        /// <summary>
        /// Replaced in InitializeDock by the scrolling panels from WrapInScroller. The Show methods
        /// hide and show these panels rather than the wrapped controls.
        /// </summary>
        private Panel _addIdentityScroller;
        private Panel _settingsScroller;
        private Panel _editIdentityScroller;

        private SplashForm _splash;

        private Header _header;
        private Footer _footer;
        private Info _info;
        private Settings _settings;
        private AddIdentity _addIdentity;
        private EditIdentity _editIdentity;
        private LockedOut _lockedOut;
        private UnlockApp _unlockApp;
        private Advanced _advanced;
        private PinEntry _pinEntry;
        private RegistrationCode _registrationCode;
        private IdentityList _identityList;
        private Otp _otp;
        private HelpList _helpList;
        private HelpDetail _helpDetail;
        
        /// <summary>
        /// These four fields are static, so they belong to the type and are shared by every
        /// FormBroker instance. _sessionValidated records a correct PIN this session and lets
        /// ShowOtpScreen skip the PIN prompt.
        /// </summary>
        private static Boolean _sessionValidated;
        private static Identity _sessionIdentity;
        /// <summary>
        /// One-shot idle timer. BeginTimeoutTimer creates or restarts it, and SessionIdleTimerTick
        /// handles its expiry.
        /// </summary>
        private static System.Threading.Timer _sessionTimedOutTimer;
        /// <summary>
        /// Help item currently shown. PopScreen and HelpBack read it to rebuild the help screens.
        /// </summary>
        private static HelpItem _currentHelpItem;

        /// <summary>
        /// Per-second OTP refresh timer. HideAll disposes it, so leaving the OTP screen through any
        /// Show method stops it.
        /// </summary>
        private System.Threading.Timer _otpTimer;

        /// <summary>
        /// _timedOutPinEntry marks the PIN prompt raised by the idle timer. When it is set,
        /// PinEntryPinValid pops back to the interrupted screen, and PopScreen clears it.
        /// </summary>
        private bool _timedOutPinEntry;
        /// <summary>
        /// Change-PIN state is read by PinEntryPinValid in this order. _changePinChallenge means
        /// the old PIN must be checked first, _changePinChanged means a new PIN is being set, and
        /// _changePinLock means the PIN is being removed.
        /// </summary>
        private bool _changePinChallenge;
        private bool _changePinChanged;
        private bool _changePinLock;
        /// <summary>
        /// True while a registration code is on screen; AddIdentitySave does nothing then.
        /// </summary>
        private bool _registrationCodeDisplayed;
        /// <summary>
        /// Screens to return to, with the last entry on top. PushCurrentScreen adds to it and
        /// PopScreen removes from it.
        /// </summary>
        private readonly List<Control> modalStack = new List<Control>();
        /// <summary>
        /// Every click handler that a screen may attach to _left or _right, so that ClearMenuEvents
        /// can detach all of them.
        /// </summary>
        private readonly List<EventHandler> _handlers = new List<EventHandler>();

        #region GUI Implementation And Event Handlers

        /// <summary>
        /// All setup runs in PreLoad. The Load event later closes the splash and starts the
        /// workflow.
        /// </summary>
        public FormBroker()
        {
            PreLoad();
        }

        /// <summary>
        /// Method which initializes all forms and its controls
        /// </summary>
        private void PreLoad()
        {
            // Must come first: Install, reached from here, runs the bootstrapper and
            // CreateInstances, and every later step uses the controls that creates.
            ShowSplashScreen();
            BackColor = App.Context.BackColor;
            Text = TalvifenResources.ApplicationTitle;
            AutoScaleMode = AutoScaleMode.Dpi;
            // Handlers and shared menu items must exist before any screen is shown, since the Show
            // methods attach them to the soft keys.
            InitializeHandlers();
            InitializeDefaultMenuItems();
            var dimensions = DimensionSet.Current;
            // Header and footer are sized before the dock, which takes its height from theirs.
            InitializeHeader(dimensions);
            InitializeFooter();
            InitializeIdentityList(dimensions);
            InitializeRegistrationCode();
            InitializeDock(dimensions);

            _globalPanel.Controls.Add(_header);
            _globalPanel.Controls.Add(_footer);
            _globalPanel.Controls.Add(_dock);

            Controls.Add(_globalPanel);
            Menu = _mainMenu;
            Menu.MenuItems.Add(_left);
            Menu.MenuItems.Add(_right);

            // FormBrokerLoad closes the splash and calls StartWorkflow once the form loads.
            Load += FormBrokerLoad;

            _addIdentity.ValidationChanged += AddIdentityValidationChanged;
            _unlockApp.ChallengeValid += UnlockAppChallengeValid;
            _unlockApp.ChallengeInvalid += UnlockAppChallengeInvalid;
            _identityList.ListItemDoubleClicked += IdentityListClick;
            _pinEntry.PinInvalid += PinEntryPinInvalid;
            _pinEntry.PinValid += PinEntryPinValid;
            TalvifenControl.SoftKeyboardChanged += SoftKeyboardChanged;

            // Starts the idle countdown; the worker below restarts it on activity.
            BeginTimeoutTimer();

            // Background loop: reads an event name from the ActivityEvent value under System\GWE,
            // blocks until that named event is signalled, then restarts the idle timer. If the key
            // or the value is missing, the loop ends and no activity restarts the timer.
            ThreadPool.QueueUserWorkItem((s) =>
            {
                while (true)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(@"System\GWE"))
                    {
                        if (key == null) { break; }
                        var value = key.GetValue("ActivityEvent");
                        key.Close();
                        if (value == null) { break; }
                        var eventName = (String) value;
                        var handle = new Utils.EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                        // The handle is auto-reset, so each signal releases one wait and the next
                        // pass blocks again.
                        handle.WaitOne();
                        var valid = false;
                        // GetActiveWindow reports the active window for the calling thread's
                        // message queue, so the comparison is run on the UI thread through Invoke.
                        Invoke(()=>
                                {valid = Handle == CoreDll.GetActiveWindow();});
                        // Activity while another window is active leaves the countdown running.
                        if (!valid) { continue; }
                        BeginTimeoutTimer();
                    }
                }
            });
        }

        /// <summary>
        /// The dock takes the window's client height minus the header and footer (on the device the
        /// client is the whole window; under Mono the menu bar and frame are not). Since the footer
        /// is 0 high while hidden, the dock then takes that space.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            _globalPanel.Size = ClientSize;
            if (_dock != null)
            {
                // Example: a client height of 320 with a 40-high header and 30-high footer gives a
                // 250-high dock; with the footer hidden it is 280.
                _dock.Size = new Size(ClientSize.Width, ClientSize.Height - _header.Height - _footer.Height);
            }
        }

        private void SoftKeyboardChanged(object sender, Screens.Base.SoftKeyboardEventArgs e)
        {
            // Sizes the whole panel to the screen bounds from the event, less the menu bar height
            // when the keyboard is hidden. For example, a bounds height of 320 and a menu height
            // of 26 give a 294-high panel.
            var panelSize = e.ScreenBounds.Size;
            if(!e.KeyboardVisible)
            {
                panelSize.Height -= SystemInformation.MenuHeight;
            }
            _globalPanel.Size = panelSize;
        }

        private void SessionIdleTimerTick(object state)
        {
            // True when any identity needs a PIN; an empty list gives false.
            var loginRequired = App.Context.State.Identities.Aggregate(false, (current, identity) => current || identity.RequirePin);
            if (loginRequired || App.Context.State.IsLocked)
            {
                // The timer callback runs on a pool thread, so the screen change is marshalled to
                // the UI thread.
                Invoke(() =>
                {
                    // Skips when a PIN prompt, the lockout, advanced or unlock screen is already
                    // up, or a timeout prompt is pending. A second expiry therefore does not push
                    // another prompt on the stack.
                    if (_timedOutPinEntry || _pinEntry.Visible || _lockedOut.Visible || _advanced.Visible || _unlockApp.Visible) { return; }
                    ShowTimeoutPinEntry();
                });
            }
        }

        /// <summary>
        /// Called from Install once the bootstrapper has returned. _otp starts with no identity;
        /// StartOtpGeneration gives it one later. The scroller panels made here are replaced in
        /// InitializeDock.
        /// </summary>
        private void CreateInstances()
        {
            _components = new Container();
            _globalPanel = new Panel();
            _mainMenu = new MainMenu();
            _header = new Header();
            _dock = new Panel();
            _identityList = new IdentityList();
            _addIdentity = new AddIdentity();
            _editIdentity = new EditIdentity();
            _footer = new Footer();
            _info = new Info();
            _settings = new Settings();
            _lockedOut = new LockedOut();
            _unlockApp = new UnlockApp();
            _advanced = new Advanced();
            _pinEntry = new PinEntry();
            _registrationCode = new RegistrationCode();
            _otp = new Otp(null);
            _helpList = new HelpList();
            _helpDetail = new HelpDetail();
            _addIdentityScroller = new Panel();
            _settingsScroller = new Panel();
        }

        protected void FormBrokerLoad(object sender, EventArgs e)
        {
            // The form was disabled in Install while the bootstrapper ran.
            Visible = true;
            Enabled = true;
            _splash.Close();
            StartWorkflow();
        }

        /// <summary>
        /// Method which controls navigation - pre checks which options should be shown depending on various scenarios
        /// </summary>
        private void StartWorkflow()
        {
            // The first matching rule picks the screen. Lockout comes first, then PIN creation or
            // entry, then the add screen when there are no identities. Next is the default
            // identity's OTP screen, or its reactivation when it is not populated, and the
            // identity list otherwise.
            _header.SetToAppColor();
            _header.Text = TalvifenResources.ApplicationTitle;
            HideAll();
            AutoScroll = false;
            if (App.Context.State.IsLockedOut)
            {
                ShowLockedOut();
                return;
            }
            var containsPinIdentity = App.Context.State.Identities.Aggregate(false, (current, identity) => current || identity.RequirePin);
            if (containsPinIdentity || App.Context.State.IsLocked)
            {
                // A PIN of 0 means none has been set yet, so the user creates one instead of
                // entering one.
                if (App.Context.State.PIN == 0)
                {
                    /* Create PIN screen */
                    ShowNewPinEntry(App.Context.State.DefaultIdentity);
                }
                else
                {
                    /* Enter PIN screen */
                    ShowExistingPinEntry(App.Context.State.DefaultIdentity);
                }
            }
            else
            {
                if (App.Context.State.Identities.Count == 0)
                {
                    //No default PIN, No Identities, No pending default identity
                    ShowAddIdentity(true);
                    return;
                }
                // With no PIN rule in force, the default identity opens directly. An unpopulated
                // default goes to the add screen filled for reactivation.
                if (App.Context.State.DefaultIdentity != null)
                {
                    if (App.Context.State.DefaultIdentity.IsPopulated())
                    {
                        ShowOtpScreen(App.Context.State.DefaultIdentity, false);
                        return;
                    }
                    ShowAddIdentity(true, App.Context.State.DefaultIdentity);
                    return;
                }
                ShowIdentityList();
            }
        }

        /// <summary>
        /// The four message helpers differ only in buttons and icon. The confirm box uses Yes/No
        /// with the second button, No, as default.
        /// </summary>
        private static void ShowInfoMessage(String message, String caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }
        internal static void ShowErrorMessage(String message, String caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }
        internal static void ShowWarnMessage(String message, String caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        }
        internal static DialogResult ShowConfirmMessage(String message, String caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        #region Modal screen Navigation

        /// <summary>
        /// Method pushes a screen onto the modal screen stack
        /// </summary>
        private void PushCurrentScreen()
        {
            // Finds the visible screen by checking in this fixed order, and the first match is the
            // one pushed. When none of these is visible, as on the advanced or info screens,
            // nothing is pushed.
            Control current = null;
            if (_pinEntry.Visible)
            {
                current = _pinEntry;
            }
            else if (_identityList.Visible)
            {
                current = _identityList;
            }
            else if (_settings.Visible)
            {
                current = _settings;
            }
            else if (_helpList.Visible)
            {
                current = _helpList;
            }
            else if (_helpDetail.Visible)
            {
                current = _helpDetail;
            }
            else if (_addIdentity.Visible)
            {
                current = _addIdentity;
            }
            else if (_editIdentity.Visible)
            {
                current = _editIdentity;
            }
            else if (_registrationCode.Visible)
            {
                current = _registrationCode;
            }
            else if (_otp.Visible)
            {
                current = _otp;
            }
            else if (_lockedOut.Visible)
            {
                current = _lockedOut;
            }
            else if (_unlockApp.Visible)
            {
                current = _unlockApp;
            }
            // A screen already on top is not pushed again, so showing the same screen twice leaves
            // one entry.
            if (current != null && modalStack.LastOrDefault() != current)
            {
                modalStack.Add(current);
            }
        }

        /// <summary>
        /// Method pops a top screen from the modal screen stack
        /// </summary>
        private void PopScreen()
        {
            // Leaving any screen through the stack ends a timeout prompt's special handling.
            _timedOutPinEntry = false;
            var previous = modalStack.LastOrDefault();
            // With an empty stack nothing changes and the current screen stays.
            if (previous == null)
            {
                return;
            }
            // The top entry is removed before its screen is shown again.
            modalStack.RemoveAt(modalStack.Count - 1);
            // Screens that need an identity are shown again with the identity they held, not with
            // the identity list's selection, which stands on the first row when nothing is chosen.
            if (previous == _identityList)
            {
                ShowIdentityList();
            }
            else if (previous == _settings)
            {
                ShowSettings(false, false);
            }
            else if (previous == _helpList)
            {
                // Help screens are rebuilt from _currentHelpItem. The cast gives null when the
                // item is not of that kind, and ShowHelpCategory shows null as the top-level list.
                var category = _currentHelpItem as HelpCategory;
                ShowHelpCategory(category, false);
            }
            else if (previous == _helpDetail)
            {
                var topic = _currentHelpItem as HelpTopic;
                ShowHelpTopic(topic, false);
            }
            else if (previous == _addIdentity)
            {
                ShowAddIdentity(false);
            }
            else if (previous == _editIdentity)
            {
                ShowEditIdentity(_editIdentity.Identity, false, false);
            }
            else if (previous == _registrationCode)
            {
                ShowRegistrationCode(_registrationCode.Identity);
            }
            else if (previous == _otp)
            {
                // The OTP screen returns with the session identity and skips the PIN check.
                ShowOtpScreen(_sessionIdentity, true);
            }
            else if (previous == _pinEntry)
            {
                ShowPinEntry(_pinEntry.Identity, _pinEntry.Mode, _pinEntry.Mode == PinEntryMode.Change);
            }
            else if (previous == _lockedOut)
            {
                ShowLockedOut();
            }
            else if (previous == _unlockApp)
            {
                ShowUnlockApp();
            }
        }
        #endregion

        internal void HideFooter()
        {
            // A hidden footer is given height 0 and the layout redone, so the dock grows into its
            // space. The check avoids a second relayout when it is already 0.
            _footer.SendToBack();
            _footer.Visible = false;
            if (_footer.Height != 0)
            {
                _footer.Height = 0;
                OnResize(null);
            }
        }

        internal void ShowFooter()
        {
            // Height is restored from DimensionSet only when it was 0, followed by one relayout.
            _footer.BringToFront();
            _footer.Visible = true;
            if (_footer.Height == 0)
            {
                var dimensions = DimensionSet.Current;
                _footer.Size = new Size(dimensions.Width, dimensions.FooterHeight);
                OnResize(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                try
                {
                    _components.Dispose();
                }
                catch (ObjectDisposedException) { /*Windows Mobile Quirk*/ }
            }
            base.Dispose(disposing);
        }

        private void ClearMenuEvents()
        {
            // Removes each known handler from both soft keys; removing one that is not attached
            // does nothing. Text, submenus and enabled state are reset so the next screen starts
            // from blank keys.
            foreach (var handler in _handlers)
            {
                _left.Click -= handler;
                _right.Click -= handler;
            }
            _left.MenuItems.Clear();
            _left.Text = "";
            _left.Enabled = true;
            _right.MenuItems.Clear();
            _right.Text = "";
            _right.Enabled = true;
        }

        private static void ClearAllControls(Control control)
        {
            // Depth first: each child's own controls are emptied before its parent's collection is
            // cleared.
            foreach (Control subControl in control.Controls)
            {
                ClearAllControls(subControl);
            }
            control.Controls.Clear();
        }

        private void CloseClick(object sender, EventArgs e)
        {
            try
            {
                // The event is static, so without this it would keep a reference to this form.
                TalvifenControl.SoftKeyboardChanged -= SoftKeyboardChanged;
                ClearAllControls(this);
                DisposeOtpTimer();
                DisposeTimeoutTimer();
            }
            catch (ObjectDisposedException){}
            finally 
            {
                // Runs in finally, so state is saved even if tearing down the controls threw.
                lock (this)
                {
                    App.Context.SaveState();
                }
            }
            // Pending messages are processed before the application exits.
            Application.DoEvents();
            Application.Exit();
        }

        private void DisposeOtpTimer()
        {
            if (_otpTimer == null) { return; }
            _otpTimer.Dispose();
            _otpTimer = null;
        }

        /// <summary>
        /// A period of -1 makes the timer fire once. Each call restarts the countdown from the
        /// current timeout setting, so every activity signal or settings save pushes the prompt
        /// back.
        /// </summary>
        private void BeginTimeoutTimer()
        {
            if (_sessionTimedOutTimer == null)
            {
                _sessionTimedOutTimer = new System.Threading.Timer(SessionIdleTimerTick, null, App.Context.State.GetTimeoutMilliseconds(), -1);
                return;
            }
            _sessionTimedOutTimer.Change(App.Context.State.GetTimeoutMilliseconds(), -1);
        }

        private void DisposeTimeoutTimer()
        {
            if (_sessionTimedOutTimer == null) { return; }
            _sessionTimedOutTimer.Dispose();
            _sessionTimedOutTimer = null;
        }

        public void ShowLockedOut()
        {
            // The left key leads to the unlock screen; the right menu offers info, advanced and
            // close.
            _header.Text = TalvifenResources.LockedOutTitle;
            _header.SetToAppColor();
            HideAll();
            _lockedOut.Visible = true;
            _lockedOut.TabStop = true;
            _lockedOut.Focus();
            ShowFooter();
            ClearMenuEvents();
            _left.Text = TalvifenResources.UnlockAppMenuItem;
            _left.Click -= NavigateToUnlockApp;
            _left.Click += NavigateToUnlockApp;
            _right.Text = TalvifenResources.Menu;
            _right.MenuItems.Add(_infoMenu);
            _right.MenuItems.Add(_advancedMenuItem);
            _right.MenuItems.Add(Seperator);
            _right.MenuItems.Add(_close);
        }

        public void ShowUnlockApp()
        {
            // Same order as the other Show methods: header, HideAll, this screen's control, then
            // the soft keys. The response field is cleared each time the screen opens.
            WithSuspendLayout(() =>
                {
                    _header.Text = TalvifenResources.UnlockAppTitle;
                    _header.SetToAppColor();
                    HideAll();
                    _unlockApp.Visible = true;
                    _unlockApp.TabStop = true;
                    _unlockApp.Focus();
                    _unlockApp.ClearField();
                    ShowFooter();
                    ClearMenuEvents();
                    _left.Text = TalvifenResources.UnlockAppMenuItem;
                    _left.Click -= UnlockAppClick;
                    _left.Click += UnlockAppClick;
                    _right.Text = TalvifenResources.Menu;
                    _right.MenuItems.Add(_infoMenu);
                    _right.MenuItems.Add(_advancedMenuItem);
                    _right.MenuItems.Add(Seperator);
                    _right.MenuItems.Add(_close);
                });
        }

        /// <summary>
        /// A PIN identity is routed to PIN creation or entry unless the caller has already checked
        /// the PIN or the session is validated. After a correct PIN, PinEntryPinValid calls back
        /// here with prevalidated true.
        /// </summary>
        private void ShowOtpScreen(Identity identity, Boolean prevalidated)
        {
            _header.Text = identity.TitleLabel;
            _left.Text = TalvifenResources.AddIdentityTitle;
            if (identity.RequirePin && !prevalidated && !_sessionValidated)
            {
                if (App.Context.State.PIN == 0)
                {
                    ShowNewPinEntry(identity);
                }
                else
                {
                    ShowExistingPinEntry(identity);
                }
                return;
            }
            HideAll();
            // _sessionIdentity is what StartOtpGeneration, the timeout prompt and PopScreen use
            // afterwards.
            _sessionIdentity = identity;
            ShowFlipClockArea(identity);
            StartOtpGeneration();

            ClearMenuEvents();
            _header.SetToHexColor(identity.Color);
            _left.Text = TalvifenResources.IdentityListTitle;
            _left.Click -= NavigateToIdentityList;
            _left.Click += NavigateToIdentityList;
            _right.Text = TalvifenResources.Menu;
            _right.MenuItems.Add(_copyOtpMenuItem);
            _right.MenuItems.Add(Seperator);
            _right.MenuItems.Add(_infoMenu);
            _right.MenuItems.Add(_settingsMenu);
            _right.MenuItems.Add(Seperator);
            _right.MenuItems.Add(_close);
            Refresh();
        }

        /// <summary>
        /// Returns the code to show and the seconds left for it. A null identity gives the fixed
        /// initial string and a full interval. When a full interval has passed since
        /// OtpLastGenerated, or force is set, a new code is made for step now / interval; that time
        /// is then stored and saved. Otherwise the code for the step holding OtpLastGenerated is
        /// rebuilt, and the time left is the interval minus the elapsed seconds.
        /// </summary>
        private static String GetCurrentOtp(Identity identity, out Int32 timeRemaining, Boolean force)
        {
            var otp = "00000000";
            if (identity == null)
            {
                timeRemaining = FlipClock.OTP_TIME_INTERVAL;
                return otp;
            }
            var now = DateTime.UtcNow.ToEpochTime();
            var elapsed = now - identity.OtpLastGenerated;
            const int interval = FlipClock.OTP_TIME_INTERVAL;
            // Example with an interval of 30: OtpLastGenerated 985 and now 1000 give elapsed 15,
            // step 985 / 30 = 32 and 15 seconds left. At now 1015 elapsed is 30, so a new code is
            // made for step 33.
            if (elapsed >= interval || force)
            {
                var step = now / interval;
                otp = Talvifen.SoftToken.OneTimePasswordAlgorithm.generateTOTP(Talvifen.SoftToken.OneTimePasswordAlgorithm.HMAC_ALG_SHA256, identity.OtpSecret, step, identity.OtpDigits);
                timeRemaining = interval;
                identity.OtpLastGenerated = now;
                new Action(() => App.Context.SaveState()).FireAndForget();
            }
            else
            {
                long lastStep = identity.OtpLastGenerated / interval;
                otp = Talvifen.SoftToken.OneTimePasswordAlgorithm.generateTOTP(Talvifen.SoftToken.OneTimePasswordAlgorithm.HMAC_ALG_SHA256, identity.OtpSecret, lastStep, identity.OtpDigits);
                // The countdown runs from the moment of generation, not from a step boundary.
                timeRemaining = (Int32) (interval - (elapsed));
            }
            return otp;
        }

        private void StartOtpGeneration()
        {
            // Any earlier refresh timer is stopped first, so one timer runs at a time.
            DisposeOtpTimer();
            // The identity is captured now, and the timer keeps using it even if _sessionIdentity
            // later changes.
            var identity = _sessionIdentity;
            _otp.UpdateIdentity(identity);
            // The first code is drawn at once without forcing a new one.
            WithSuspendLayout(() =>
            {
                try
                {
                    int timeRemaining;
                    var otp = GetCurrentOtp(identity, out timeRemaining, false);
                    _otp.UpdateOtp(otp, timeRemaining, false);
                }
                catch (ObjectDisposedException) { }
            });
            // Fires immediately and then every 1000 ms on a pool thread. Each tick updates the
            // countdown; when the time left reaches 0 or less, a new code is forced, which also
            // resets OtpLastGenerated.
            _otpTimer = new System.Threading.Timer(o =>
            {
                try
                {
                    //Update Time
                    var timeElapsed = DateTime.UtcNow.ToEpochTime() - identity.OtpLastGenerated;
                    var timeRemaining = (int) (FlipClock.OTP_TIME_INTERVAL - timeElapsed);
                    if (timeRemaining > 0)
                    {
                        _otp.UpdateTime(timeRemaining, true);
                    }
                    else
                    {
                        int updatedTime;
                        var otp = GetCurrentOtp(identity, out updatedTime, true);
                        _otp.UpdateOtp(otp, updatedTime, true);
                    }
                }
                catch (ObjectDisposedException) { }
            }, null, 0, 1000);
        }

        /// <summary>
        /// This overload pushes the current screen first, so cancel or save returns to it.
        /// </summary>
        private void ShowEditIdentity(Identity identity, Boolean reset)
        {
            ShowEditIdentity(identity, reset, true);
        }

        private void ShowEditIdentity(Identity identity, Boolean reset, Boolean pushOnModalStack)
        {
            WithSuspendLayout(() =>
                {
                    _header.Text = identity.Name;
                    _header.SetToHexColor(identity.Color);
                    // PopScreen passes false, so returning to this screen does not push it again.
                    if (pushOnModalStack)
                    {
                        PushCurrentScreen();
                    }
                    HideAll();
                    _editIdentityScroller.Visible = true;
                    _editIdentityScroller.TabStop = true;
                    _editIdentity.Identity = identity;
                    _editIdentity.Focus();
                    // reset reloads the fields from the identity. PopScreen passes false to keep
                    // the user's unsaved edits.
                    if (reset)
                    {
                        _editIdentity.UpdateIdentityInformation(reset);
                    }
                    ShowFooter();
                    ClearMenuEvents();
                    // Save runs EditIdentityUpdate. The menu also holds cancel, reactivate, and
                    // update, which asks the edit control to fetch the identity's configuration.
                    _left.Text = TalvifenResources.SaveMenuItem;
                    _left.Click -= EditIdentityUpdate;
                    _left.Click += EditIdentityUpdate;
                    _right.Text = TalvifenResources.Menu;
                    _right.MenuItems.Add(_cancelEditIdentityMenuItem);
                    _right.MenuItems.Add(_reactivateIdentityMenuItem);
                    _right.MenuItems.Add(_updateEditIdentityMenuItem);
                    _right.MenuItems.Add(Seperator);
                    _right.MenuItems.Add(_infoMenu);
                    _right.Enabled = true;
                });
        }

        private void ShowSplashScreen()
        {
            // The splash is owned by this form; if setup fails the application exits.
            _splash = new SplashForm {Owner = this};
            _splash.Show();
            if (!Install())
            {
                Application.Exit();
            }
        }

        internal Boolean Install()
        {
            try
            {
                // Pending messages are processed so the splash can draw before the bootstrapper
                // runs. The form stays disabled until FormBrokerLoad.
                Application.DoEvents();
                Enabled = false;
                // Controls are created only after the bootstrapper returns. Any exception is
                // written to the crash log and reported as false.
                Bootstrapper.Run(_splash);
                CreateInstances();
                return true;
            }
            catch (Exception ex)
            {
                WriteCrashLog(ex);
                return false;
            }
        }

        private void WriteCrashLog(Exception ex)
        {
            // Any failure while writing the log is ignored, so logging a crash never raises a
            // second exception.
            try
            {

                // The Logs folder sits beside the first module of the executing assembly. The file
                // name is the local time to the second, using a 12-hour hour.
                var assemblyFilePath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                var directoryName = Path.GetDirectoryName(assemblyFilePath) + "\\";
                var logDirectory = Path.Combine(directoryName, "Logs");
                var filePath = Path.Combine(logDirectory, DateTime.Now.ToString("yyyy-MM-dd.hh-mm-ss.log"));
                var crashMessage = new StringBuilder();
                crashMessage.AppendLine(ex.Message);
                crashMessage.AppendLine();
                crashMessage.AppendLine(ex.StackTrace);
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }
                using (var fs = File.OpenWrite(filePath))
                {
                    var bytes = Encoding.UTF8.GetBytes(crashMessage.ToString());
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception){}
        }


        /// <summary>
        /// Method which adds identity
        /// </summary>
        private void ShowAddIdentity(Boolean clear)
        {
            ShowAddIdentity(clear, null);
        }

        /// <summary>
        /// clear empties the fields; PopScreen passes false to keep what was typed.
        /// </summary>
        private void ShowAddIdentity(Boolean clear, Identity reactivationIdentity)
        {
            WithSuspendLayout(() =>
                {
                    _header.Text = TalvifenResources.AddIdentityTitle;
                    _header.SetToAppColor();
                    HideAll();
                    ClearMenuEvents();
                    // The footer is hidden after HideAll, which always shows it.
                    HideFooter();
                    if (clear)
                    {
                        _addIdentity.ClearAllFields();
                    }
                    _left.Text = TalvifenResources.SaveMenuItem;
                    _left.Click -= AddIdentitySave;
                    _left.Click += AddIdentitySave;
                    // Save stays disabled until AddIdentityValidationChanged finds the form valid.
                    _left.Enabled = false;
                    _right.Text = TalvifenResources.Menu;
                    // With a reactivation identity, the fields are filled from it and cancelling
                    // asks for confirmation. Without one, ReactivationIdentity is cleared, so
                    // AddIdentitySave creates a new Identity.
                    if (reactivationIdentity != null)
                    {
                        _right.MenuItems.Add(_cancelReactivateIdentityMenuItem);
                        _addIdentity.PopulateReactivate(reactivationIdentity);
                    }
                    else
                    {
                        _right.MenuItems.Add(_cancelAddIdentityMenuItem);
                        _addIdentity.ReactivationIdentity = null;
                    }
                    _right.MenuItems.Add(Seperator);
                    _right.MenuItems.Add(_infoMenu);
                    _right.MenuItems.Add(_settingsMenu);
                    _addIdentityScroller.Visible = true;
                    _addIdentityScroller.TabStop = true;
                    _addIdentity.Focus();
                });
        }

        public void ShowRegistrationCode(Identity identity)
        {
            // Reached after an identity is added, or when a correct PIN finds a registration code
            // still stored on the identity.
            _header.Text = identity.TitleLabel;
            _header.SetToHexColor(identity.Color);
            HideAll();
            ClearMenuEvents();
            ShowFooter();
            _left.Text = TalvifenResources.DoneMenuItem;
            _left.Click -= ShowRegistrationCodeConfirmClick;
            _left.Click += ShowRegistrationCodeConfirmClick;
            _right.Text = TalvifenResources.Menu;
            _right.MenuItems.Add(_copyRegistrationCodeMenuItem);
            _right.MenuItems.Add(Seperator);
            _right.MenuItems.Add(_infoMenu);
            _right.MenuItems.Add(_settingsMenu);
            _registrationCode.Visible = true;
            _registrationCode.TabStop = true;
            // Makes AddIdentitySave return early until RegistrationCodeDismissed clears it.
            _registrationCodeDisplayed = true;
            _registrationCode.Identity = identity;
            _registrationCode.Focus();
            _registrationCode.Refresh();
            // Removing before adding keeps a single subscription however often the screen is
            // shown.
            _registrationCode.Dismissed -= RegistrationCodeDismissed;
            _registrationCode.Dismissed += RegistrationCodeDismissed;
        }

        public void ShowAdvanced()
        {
            WithSuspendLayout(() =>
                {
                    _header.Text = TalvifenResources.AdvancedTitle;
                    _header.SetToAppColor();
                    HideAll();
                    ClearMenuEvents();
                    _advanced.Visible = true;
                    _advanced.TabStop = true;
                    _advanced.Focus();
                    ShowFooter();
                    _left.Text = TalvifenResources.CancelMenuItem;
                    _left.Click -= NavigateToUnlockApp;
                    _left.Click += NavigateToUnlockApp;
                    // Here the right key is a single action rather than a menu, and it
                    // reinitializes all identities.
                    _right.Text = TalvifenResources.ReinitializeMenuItem;
                    _right.Click -= ReactivateIdentities;
                    _right.Click += ReactivateIdentities;
                });
        }

        private void ReactivateIdentities(Object sender, EventArgs e)
        {
            // Deletes the saved state file and recreates it when it exists. The list is cleared
            // either way and the workflow restarts from its first rule.
            if (File.Exists(App.Context.StateFilePath))
            {
                File.Delete(App.Context.StateFilePath);
                Bootstrapper.InitializeStateFile();
            }
            _identityList.ClearIdentities();
            ShowInfoMessage(TalvifenResources.ReactivatedMessage, TalvifenResources.ReactivatedTitle);
            // The right key's handler is removed here as well as by ClearMenuEvents.
            _right.Click -= ReactivateIdentities;
            ClearMenuEvents();
            StartWorkflow();
        }

        public void ShowSettings(Boolean reset)
        {
            // Pushes the current screen, so Save and Cancel return to it.
            ShowSettings(reset, true);
        }

        public void ShowSettings(Boolean reset, Boolean pushOnModalStack)
        {
            WithSuspendLayout(() =>
                {
                    if (pushOnModalStack)
                    {
                        PushCurrentScreen();
                    }
                    _header.Text = TalvifenResources.SettingsTitle;
                    _header.SetToAppColor();
                    HideAll();
                    // The scroller is fitted to the dock and the settings control moved back to
                    // the top each time the screen opens.
                    _settingsScroller.Bounds = new Rectangle(0, 0, _dock.Width, _dock.Height);
                    _settingsScroller.Visible = true;
                    _settingsScroller.TabStop = true;
                    _settings.Location = Point.Empty;
                    _settings.Visible = true;
                    _settings.TabStop = true;
                    _settings.Focus();
                    // Hidden after HideAll, which shows it.
                    HideFooter();
                    ClearMenuEvents();
                    _left.Text = TalvifenResources.SaveMenuItem;
                    _left.Click -= SettingsUpdate;
                    _left.Click += SettingsUpdate;
                    _right.Text = TalvifenResources.Menu;
                    _right.MenuItems.Add(_cancelSettingsMenuItem);
                    _right.MenuItems.Add(Seperator);
                    _right.MenuItems.Add(_infoMenu);
                    _right.Enabled = true;
                    // reset reloads the values; PopScreen passes false to keep unsaved changes.
                    _settings.UpdateSettingsInfo(reset);
                });
        }

        public void ShowNewPinEntry(Identity identity)
        {
            ShowPinEntry(identity, PinEntryMode.Create, false);
        }

        public void ShowExistingPinEntry(Identity identity)
        {
            ShowPinEntry(identity, PinEntryMode.Validate, false);
        }

        public void ShowTimeoutPinEntry()
        {
            // The flag makes PinEntryPinValid return to the interrupted screen, which is pushed
            // next.
            _timedOutPinEntry = true;
            PushCurrentScreen();
            HideAll();
            _header.Text = TalvifenResources.PINEntryTitle;
            _header.SetToAppColor();
            _pinEntry.Identity = _sessionIdentity;
            _pinEntry.Mode = PinEntryMode.Validate;
            _pinEntry.BringToFront();
            _pinEntry.Visible = true;
            _pinEntry.TabStop = true;
            _pinEntry.Focus();
            ShowFooter();
            ClearMenuEvents();
            // No left-key action is set, so this prompt offers no cancel; the menu holds info and
            // close.
            _right.Text = TalvifenResources.Menu;
            _right.MenuItems.Add(_infoMenu);
            _right.MenuItems.Add(Seperator);
            _right.MenuItems.Add(_close);
        }

        public void ShowChangePin(PinEntryMode pinEntryMode)
        {
            ShowChangePin(pinEntryMode, false);
        }

        public void ShowChangePin(PinEntryMode pinEntryMode, Boolean pushOntoModalStack)
        {
            if (pushOntoModalStack)
            {
                PushCurrentScreen();
            }
            // Set so that the next correct PIN, the new one, takes the _changePinChanged branch in
            // PinEntryPinValid and returns to the previous screen.
            _changePinChanged = true;
            _header.Text = pinEntryMode == PinEntryMode.Create ? TalvifenResources.NewPinEntryTitle : TalvifenResources.ChangePINTitle;
            _header.SetToAppColor();
            HideAll();
            // The PIN screen acts for the session identity.
            _pinEntry.Identity = _sessionIdentity;
            _pinEntry.Mode = pinEntryMode;
            _pinEntry.BringToFront();
            _pinEntry.Visible = true;
            _pinEntry.TabStop = true;
            _pinEntry.Focus();
            ShowFooter();
            ClearMenuEvents();
            _left.Text = TalvifenResources.CancelMenuItem;
            _left.Click -= PinEntryPinCancelled;
            _left.Click += PinEntryPinCancelled;
            _right.Text = TalvifenResources.Menu;
            _right.MenuItems.Add(_infoMenu);
            _right.MenuItems.Add(Seperator);
            _right.MenuItems.Add(_close);
        }

        public void ShowPinEntry(Identity identity, PinEntryMode pinEntryMode, Boolean cancel)
        {
            ShowPinEntry(identity, pinEntryMode, cancel, true);
        }

        /// <summary>
        /// With cancel, a Cancel left key (PinEntryPinCancelled, which pops back) and the close
        /// item are added. Without it the left key is blank and the menu holds only info.
        /// </summary>
        public void ShowPinEntry(Identity identity, PinEntryMode pinEntryMode, Boolean cancel, Boolean pushOnStack)
        {
            if (pushOnStack)
            {
                PushCurrentScreen();
            }
            // Create mode gets the new-PIN title; every other mode gets the entry title.
            _header.Text = pinEntryMode == PinEntryMode.Create ? TalvifenResources.NewPinEntryTitle : TalvifenResources.PINEntryTitle;
            _header.SetToAppColor();
            HideAll();
            ShowFooter();
            _pinEntry.Identity = identity;
            _pinEntry.Mode = pinEntryMode;
            _pinEntry.BringToFront();
            _pinEntry.Visible = true;
            _pinEntry.TabStop = true;
            _pinEntry.Focus();
            ShowFooter();
            ClearMenuEvents();
            if (cancel)
            {
                _left.Text = TalvifenResources.CancelMenuItem;
                _left.Click -= PinEntryPinCancelled;
                _left.Click += PinEntryPinCancelled;
            }
            _right.Text = TalvifenResources.Menu;
            _right.MenuItems.Add(_infoMenu);
            if (cancel)
            {
                _right.MenuItems.Add(Seperator);
                _right.MenuItems.Add(_close);
            }
        }
        #endregion

        #region Workflow
        private void PinEntryDoneClick(object sender, EventArgs e)
        {
            // Asks the PIN control to check what was entered.
            _pinEntry.HandlePin();
        }

        /// <summary>
        /// Method which saves the new setting changes
        /// </summary>
        private void SettingsUpdate(Object sender, EventArgs e)
        {
            // After saving, the list is rebuilt from state and the idle timer restarted with the
            // timeout read again, then the previous screen returns.
            _settings.SaveChanges();            
            RefreshIdentityList(DimensionSet.Current);
            BeginTimeoutTimer();
            PopScreen();
        }
        #endregion

        #region Init
        private void InitializeHeader(DimensionSet set)
        {
            _header.Text = TalvifenResources.IdentityListTitle;
            _header.Location = new Point(0, 0);
            _header.Size = new Size(set.Width, set.HeaderHeight);
            _header.Dock = DockStyle.Top;
            _header.TabStop = false;
        }

        private void InitializeHandlers()
        {
            // Any handler attached to _left or _right must be listed here. Otherwise it stays
            // attached when the next screen sets its keys, and one press would run both actions.
            _handlers.Add(AddIdentitySave);
            _handlers.Add(CancelReactivateIdentity);
            _handlers.Add(CopyOtpClick);
            _handlers.Add(CopyRegistrationCodeClick);
            _handlers.Add(EditIdentityUpdate);
            _handlers.Add(NavigateToAdvanced);
            _handlers.Add(NavigateToIdentityList);
            _handlers.Add(NavigateToUnlockApp);
            _handlers.Add(PinEntryDoneClick);
            _handlers.Add(PinEntryPinCancelled);
            _handlers.Add(ReactivateIdentities);
            _handlers.Add(ReactivateIdentity);
            _handlers.Add(RestorePreviousScreen);
            _handlers.Add(SettingsEditIdentityUpdate);
            _handlers.Add(SettingsUpdate);
            _handlers.Add(ShowRegistrationCodeConfirmClick);
            _handlers.Add(UnlockAppClick);
            _handlers.Add(HelpClose);
            _handlers.Add(HelpBack);
            // Events from the screen controls are wired once here.
            _identityList.ListItemSelected += IdentityListItemSelected;
            _settings.ChangePinRequested += SettingsChangePinRequested;
            _settings.EditIdentityClicked += SettingsEditIdentityClicked;
            _settings.ChangePinLockRequested += SettingsChangePinLockRequested;
            _helpList.HelpListItemActivated += HelpListItemActivated;
        }

        private void InitializeDefaultMenuItems()
        {
            // Shared items get their Click handler once here. ClearMenuEvents clears only the
            // submenus that hold them, never these handlers.
            _left = new MenuItem();
            _right = new MenuItem();
            _infoMenu = new MenuItem { Text = TalvifenResources.InfoMenuItem };
            _infoMenu.Click += NavigateToInfo;
            _settingsMenu = new MenuItem { Text = TalvifenResources.Settings };
            _settingsMenu.Click += NavigateToSettings;
            _close = new MenuItem { Text = TalvifenResources.CloseMenuItem };
            _close.Click += CloseClick;
            _clearDefaultMenuItem = new MenuItem { Text = TalvifenResources.ClearDefaultIdentityMenuItem };
            _clearDefaultMenuItem.Click += ClearDefaultIdentity;
            _setDefaultMenuItem = new MenuItem { Text = TalvifenResources.SetDefaultIdentityMenuItem };
            _setDefaultMenuItem.Click += SetDefaultIdentity;
            _moveUpMenuItem = new MenuItem { Text = TalvifenResources.MoveIdentityUpMenuItem };
            _moveUpMenuItem.Click += MoveIdentityUpClick;
            _moveDownMenuItem = new MenuItem { Text = TalvifenResources.MoveIdentityDownMenuItem };
            _moveDownMenuItem.Click += MoveIdentityDownClick;
            _editIdentityMenuItem = new MenuItem { Text = TalvifenResources.EditIdentityMenuItem };
            _editIdentityMenuItem.Click += NavigateToEditIdentity;
            _cancelEditIdentityMenuItem = new MenuItem { Text = TalvifenResources.CancelMenuItem };
            _cancelEditIdentityMenuItem.Click += CancelEditIdentity;
            _addIdentityMenuItem = new MenuItem { Text = TalvifenResources.AddIdentityMenuItem };
            _addIdentityMenuItem.Click += NavigateToAddIdentity;
            _identityListMenuItem = new MenuItem { Text = TalvifenResources.IdentityListMenuTitle };
            _identityListMenuItem.Click += NavigateToIdentityList;
            _reactivateIdentityMenuItem = new MenuItem { Text = TalvifenResources.ReactivateMenuItem };
            _reactivateIdentityMenuItem.Click += ReactivateIdentity;
            _deleteIdentityMenuItem = new MenuItem { Text = TalvifenResources.DeleteIdentityMenuItem };
            _deleteIdentityMenuItem.Click += DeleteIdentityClick;
            // Cancel on the add screen goes straight to the identity list, while cancel of a
            // reactivation first asks for confirmation.
            _cancelAddIdentityMenuItem = new MenuItem { Text = TalvifenResources.CancelMenuItem };
            _cancelAddIdentityMenuItem.Click += NavigateToIdentityList;
            _cancelReactivateIdentityMenuItem = new MenuItem { Text = TalvifenResources.CancelMenuItem };
            _cancelReactivateIdentityMenuItem.Click += CancelReactivateIdentity;
            _copyRegistrationCodeMenuItem = new MenuItem { Text = TalvifenResources.CopyRegistrationCodeMenuItem };
            _copyRegistrationCodeMenuItem.Click += CopyRegistrationCodeClick;
            _copyOtpMenuItem = new MenuItem { Text = TalvifenResources.CopyOtpMenuItem };
            _copyOtpMenuItem.Click += CopyOtpClick;
            _advancedMenuItem = new MenuItem { Text = TalvifenResources.AdvancedMenuItem };
            _advancedMenuItem.Click += NavigateToAdvanced;
            _cancelSettingsMenuItem = new MenuItem { Text = TalvifenResources.CancelMenuItem };
            _cancelSettingsMenuItem.Click += CancelSettings;
            _updateEditIdentityMenuItem = new MenuItem { Text = TalvifenResources.UpdateMenuItem };
            _updateEditIdentityMenuItem.Click += UpdateEditIdentity;
        }

        private void InitializeFooter()
        {
            // The footer docks to the bottom of the global panel.
            _footer.PrePaint();
            _footer.Dock = DockStyle.Bottom;
            _footer.TabStop = false;
        }
        
        private void InitializeRegistrationCode()
        {
            _registrationCode.Location = new Point(0, 0);
        }

        private void HideAll()
        {
            // Hides every screen and stops the OTP timer. It ends by showing the footer, so
            // screens without one must call HideFooter afterwards.
            _pinEntry.Visible = false;
            _pinEntry.TabStop = false;
            _lockedOut.Visible = false;
            _lockedOut.TabStop = false;
            _unlockApp.Visible = false;
            _unlockApp.TabStop = false;
            _advanced.Visible = false;
            _advanced.TabStop = false;
            _identityList.Visible = false;
            _identityList.TabStop = false;
            _settings.Visible = false;
            _settings.TabStop = false;
            _info.Visible = false;
            _info.TabStop = false;
            _otp.Visible = false;
            _otp.TabStop = false;
            _registrationCode.TabStop = false;
            _registrationCode.Visible = false;
            _helpList.TabStop = false;
            _helpList.Visible = false;
            _helpDetail.TabStop = false;
            _helpDetail.Visible = false;
            DisposeOtpTimer();
            _editIdentityScroller.Visible = false;
            _editIdentityScroller.TabStop = false;
            _addIdentityScroller.Visible = false;
            _addIdentityScroller.TabStop = false;
            _settingsScroller.Visible = false;
            _settingsScroller.TabStop = false;
            ShowFooter();
        }

        private void InitializeDock(DimensionSet set)
        {
            _dock.BackColor = App.Context.BackColor;
            // The first dock height is the screen's working area less header and footer; OnResize
            // recomputes it from the client size later.
            var workingHeight = Screen.PrimaryScreen.WorkingArea.Height;
            _dock.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            _dock.Location = new Point(0, _header.Height);
            _dock.Size = new Size(set.Width, workingHeight - _header.Height - _footer.Height);
            _dock.AutoScroll = false;
            // Every screen fills the dock, and the Show methods keep one of them visible.
            AddDockControl(_identityList);
            AddDockControl(_lockedOut);
            AddDockControl(_unlockApp);
            AddDockControl(_advanced);
            AddDockControl(_info);
            AddDockControl(_otp);
            AddDockControl(_registrationCode);
            AddDockControl(_pinEntry);
            AddDockControl(_helpList);
            AddDockControl(_helpDetail);
            // The add, settings and edit screens are wrapped in scrolling panels that replace the
            // panels made in CreateInstances; the Show methods toggle these panels.
            _addIdentityScroller = WrapInScroller(_addIdentity);
            _settingsScroller = WrapInScroller(_settings);
            _editIdentityScroller = WrapInScroller(_editIdentity);
            AddDockControl(_addIdentityScroller);
            AddDockControl(_settingsScroller);
            AddDockControl(_editIdentityScroller);
        }

        private void AddDockControl(Control control)
        {
            control.Dock = DockStyle.Fill;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            control.Size = _dock.Size;
            _dock.Controls.Add(control);
        }

        private Panel WrapInScroller(Control control)
        {
            // A scrolling panel that fills the dock. The wrapped control is docked to its top with
            // its own height, so the panel scrolls when that height exceeds the dock.
            var scroller = new Panel()
                               {
                                   Location = new Point(0,0),
                                   Size = new Size(_dock.Width, _dock.Height),
                                   Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
                                   Dock = DockStyle.Fill,
                                   BackColor = App.Context.BackColor,
                                   Visible = true,
                                   AutoScroll = true
                               };
            control.Anchor = AnchorStyles.None;
            control.Dock = DockStyle.Top;
            control.Parent = scroller;
            scroller.Controls.Add(control);
            return scroller;
        }

        private void RefreshIdentityList(DimensionSet set)
        {
            // Rebuilds every row from State.Identities in order. Row height is 1.5 times the image
            // height, truncated to int: an image height of 45 gives 67.
            var imageHeight = set.IdentityImageHeight;
            _identityList.Items.Clear();
            foreach (var identity in App.Context.State.Identities)
            {
                AlphaImage identityLogo = null;
                if (identity.Logo != null)
                {
                    // A logo image is made only for identities that carry one.
                    identityLogo = App.Context.ImageFactory.GetIdentityLogoImage(identity);
                }
                var listItem = new IdentityListItem()
                                   {
                                       IdentityLogo = identityLogo,
                                       Name = identity.TitleLabel,
                                       Size = new Size(set.Width, (int)(imageHeight * 1.5)),
                                       RowColor = App.Context.RowBackColor,
                                       DefaultColor = App.Context.RowBackColor,
                                       SelectedColor = App.Context.RowSelectedBackColor
                                   };
                // The default identity's row is marked as default.
                if (identity.Equals(App.Context.State.DefaultIdentity))
                {
                    listItem.DefaultChangedTo(true);
                }
                // Tag carries the Identity, and the menu handlers cast it back.
                listItem.Tag = identity;
                _identityList.Add(listItem);
            }
        }

        private void InitializeIdentityList(DimensionSet set)
        {
            var imageHeight = set.IdentityImageHeight;
            RefreshIdentityList(set);
            _identityList.Location = new Point(0, 0);
            // Sized to one image height per identity, but Dock Fill lets the dock decide the size
            // once it is added there.
            _identityList.Size = new Size(set.Width, imageHeight * App.Context.State.Identities.Count);
            _identityList.Visible = false;
            _identityList.Dock = DockStyle.Fill;
            _identityList.BackColor = App.Context.BackColor;
        }

        private void ShowIdentityList()
        {
            WithSuspendLayout(() =>
                {
                    _header.Text = TalvifenResources.IdentityListTitle;
                    _header.SetToAppColor();
                    HideAll();
                    _identityList.Visible = true;
                    _identityList.BringToFront();
                    _identityList.Refresh();
                    _identityList.TabStop = true;
                    _identityList.Focus();
                    // false means both soft keys are rebuilt from scratch.
                    InitializeIdentityListMenu(false);
                });
        }

        /// <summary>
        /// With refresh false, both keys are cleared and both menus built. With true, only the left
        /// submenu is rebuilt, as after a selection, default or order change.
        /// </summary>
        private void InitializeIdentityListMenu(Boolean refresh)
        {
            if (!refresh)
            {
                ClearMenuEvents();
                _left.Text = TalvifenResources.IdentityListMenuTitle;
            }
            else
            {
                _left.MenuItems.Clear();
            }
            var selectedItem = _identityList.SelectedItem;
            var identity = selectedItem?.Tag as Identity;
            var count = App.Context.State.Identities.Count;
            var anyItems = App.Context.State.Identities.Count > 0;
            var defaultIdentityId = App.Context.State.DefaultIdentityIdentifier;
            var isDefault = identity != null && defaultIdentityId == identity.Identifier;
            // Set default is offered whenever there are identities and the selection is not the
            // default, including when nothing is selected. Clear default appears only for a
            // selected default.
            var showSetDefault = anyItems && !isDefault;
            _left.MenuItems.Add(_addIdentityMenuItem);
            if (anyItems)
            {
                _left.MenuItems.Add(_deleteIdentityMenuItem);
            }
            _left.MenuItems.Add(Seperator);
            if (showSetDefault)
            {
                _left.MenuItems.Add(_setDefaultMenuItem);
            }
            if (isDefault)
            {
                _left.MenuItems.Add(_clearDefaultMenuItem);
            }
            // A separator follows the default items only when a row is selected.
            if (showSetDefault || isDefault)
            {
                if (selectedItem != null)
                {
                    _left.MenuItems.Add(Seperator);
                }
            }                  
            // Example with three identities: Index 1 gets only Move down, Index 3 only Move up,
            // and Index 2 both.
            if (selectedItem != null && selectedItem.Index > 1)
            {
                _left.MenuItems.Add(_moveUpMenuItem);
            }
            if (anyItems && selectedItem != null && selectedItem.Index < count)
            {
                _left.MenuItems.Add(_moveDownMenuItem);
            }
            if (selectedItem != null)
            {
                _left.MenuItems.Add(_editIdentityMenuItem);
            }
            if (!refresh)
            {
                _right.Text = TalvifenResources.Menu;
                _right.MenuItems.Add(_infoMenu);
                _right.MenuItems.Add(_settingsMenu);
                _right.MenuItems.Add(Seperator);
                _right.MenuItems.Add(_close);
            }
        }

        public MenuItem Seperator
        {
            get
            {
                // Each read makes a new item, so one menu can hold several; the text "-" makes it
                // a separator line.
                var seperator = new MenuItem() { Text = "-" };
                return seperator;
            }
        }

        private void ShowFlipClockArea(Identity identity)
        {
            _otp.Visible = true;
            ShowFooter();
        }
        #endregion

        #region Event Handlers
        private void NavigateToIdentityList(object sender, EventArgs e)
        {
            // Unsaved edits and dirty settings each get a save prompt. Yes saves through the
            // matching handler, and No drops the pending changes. The list is shown last, whatever
            // those handlers displayed.
            if (_editIdentity.PendingIdentity != null)
            {
                var caption = TalvifenResources.EditIdentityConfirmCancelCaption;
                var message = TalvifenResources.EditIdentityConfirmCancelMessage;
                var confirmResult = ShowConfirmMessage(message, caption);
                if (confirmResult == DialogResult.Yes)
                {
                    EditIdentityUpdate(sender, e);
                }
                else
                {
                    _editIdentity.PendingIdentity = null;
                }
            }
            if (_settings.IsDirty)
            {
                var caption = TalvifenResources.SettingsConfirmCancelCaption;
                var message = TalvifenResources.SettingsConfirmCancelMessage;
                var confirmResult = ShowConfirmMessage(message, caption);
                if (confirmResult == DialogResult.Yes)
                {
                    SettingsUpdate(sender, e);
                }
                else
                {
                    _settings.IsDirty = false;
                }   
            }
            ShowIdentityList();
        }

        private void NavigateToAddIdentity(object sender, EventArgs e)
        {
            ShowAddIdentity(true);
        }

        private void CancelReactivateIdentity(object sender, EventArgs e)
        {
            var result = ShowConfirmMessage(TalvifenResources.CancelReactivateIdentityMessage, TalvifenResources.CancelReactivateIdentityTitle);
            if (result == DialogResult.Yes)
            {
                ShowIdentityList();
            }
        }

        private void NavigateToEditIdentity(object sender, EventArgs e)
        {
            var selectedItem = _identityList.SelectedItem;
// ReSharper disable once PossibleNullReferenceException
            var identity = (Identity) selectedItem.Tag;
            if (identity.IsPopulated())
            {
                ShowEditIdentity(identity, true);
            }
            else
            {
                ShowAddIdentity(true, identity);
            }
        }

        private void NavigateToSettings(object sender, EventArgs e)
        {
            ShowSettings(true);
        }

        private void NavigateToInfo(object sender, EventArgs e)
        {
            // Picks a help context id from the visible screen; 0 opens the top-level help list.
            var contextId = 0;
            if (_addIdentity.Visible)
            {
                contextId = 1;
            }
            else if (_unlockApp.Visible || _lockedOut.Visible)
            {
                contextId = 2;
            }
            else if (_editIdentity.Visible)
            {
                contextId = 4;
            }
            ShowHelp(contextId);
        }
        
        private void CancelEditIdentity(object sender, EventArgs e)
        {       
            // Yes saves through SettingsEditIdentityUpdate and No discards; both paths then pop
            // back to the previous screen.
            if (_editIdentity.PendingIdentity != null)
            {
                var caption = TalvifenResources.EditIdentityConfirmCancelCaption;
                var message = TalvifenResources.EditIdentityConfirmCancelMessage;
                var confirmResult = ShowConfirmMessage(message, caption);
                if (confirmResult == DialogResult.Yes)
                {
                    SettingsEditIdentityUpdate(sender, e);
                }
                else
                {
                    _editIdentity.PendingIdentity = null;
                }
            }
            RestorePreviousScreen(sender, e);
        }

        private void IdentityListClick(Object sender, IdentityListClickEventArgs e)
        {
            // Double-clicking a populated identity opens its OTP screen, through PIN entry if
            // needed. Other identities open the add screen for reactivation.
            if (e.Identity.IsPopulated())
            {
                ShowOtpScreen(e.Identity, false);
            }
            else
            {
                ShowAddIdentity(true, e.Identity);
            }
        }

        private void EditIdentityUpdate(Object sender, EventArgs e)
        {
            var identity = _editIdentity.Identity;
            // Invalid input leaves the edit screen open with nothing saved.
            if (!_editIdentity.ValidateInfo())
            {
                return;
            }
            UpdateIdentity(identity);
            RefreshIdentityList(DimensionSet.Current);
            RestorePreviousScreen(sender, e);
        }

        private void SettingsEditIdentityUpdate(Object sender, EventArgs e)
        {
            // Saves the edit and then opens Settings, pushing the current screen.
            if (!_editIdentity.ValidateInfo()) { return; }
            UpdateIdentity(_editIdentity.Identity);
            RefreshIdentityList(DimensionSet.Current);
            ShowSettings(true);
        }

        /// <summary>
        /// Copies only the fields held by the pending edit and keeps the old name when the pending
        /// one is empty. The pending edit is then cleared so later navigation does not prompt again.
        /// </summary>
        private void UpdateIdentity(Identity identity)
        {
            if (_editIdentity.PendingIdentity != null)
            {
                var pendingIdentity = _editIdentity.PendingIdentity;
                identity.StsUrl = pendingIdentity.StsUrl;
                identity.Color = pendingIdentity.Color;
                identity.Logo = pendingIdentity.Logo;
                identity.Name = string.IsNullOrEmpty(pendingIdentity.Name) ? identity.Name : pendingIdentity.Name;
                identity.Address = pendingIdentity.Address;
                _editIdentity.PendingIdentity = null;
            }
            // State is saved even when no edit was pending.
            App.Context.SaveState();
        }
        
        private void AddIdentitySave(object sender, EventArgs e)
        {
            // Ignored while a registration code is on screen.
            if (_registrationCodeDisplayed)
            {
                return;
            }
            SoftToken.CheckCode checkCode;
            SoftToken.ActivationCode activationCode;
            string serialCode, address, friendlyName;
            // Validation fills the activation values through its out parameters; on failure
            // nothing changes.
            if (!_addIdentity.ValidateActivationInfo(out checkCode, out activationCode, out serialCode,
                out address, out friendlyName)) { return; }
            
            Identity newIdentity;
            var reactivated = false;
            // Reactivation reuses the existing Identity object, which is not added to the list
            // again.
            if (_addIdentity.ReactivationIdentity != null)
            {
                newIdentity = _addIdentity.ReactivationIdentity;
                reactivated = true;
            }
            else
            {
                newIdentity = new Identity();
            }
            newIdentity.OtpSecret = checkCode.Key;
            newIdentity.OtpDigits = activationCode.NumOtpDigits;
            newIdentity.RequirePin = activationCode.RequirePin;
            newIdentity.Name = friendlyName;
            // Position is the identity count before adding, for example 2 for a third identity.
            newIdentity.Position = App.Context.State.Identities.Count;                                                  
            newIdentity.Address = address;
            newIdentity.SerialNumber = serialCode;
            newIdentity.RegistrationCode = checkCode.CheckCodeString;
            // A pending identity's values are copied, including its Identifier. Without one, a
            // fixed default color is used.
            if (_addIdentity.PendingIdentity != null)
            {
                var pendingIdentity = _addIdentity.PendingIdentity;
                newIdentity.StsUrl = pendingIdentity.StsUrl;
                newIdentity.Color = pendingIdentity.Color;
                newIdentity.Logo = pendingIdentity.Logo;
                newIdentity.Identifier = pendingIdentity.Identifier;
                _addIdentity.PendingIdentity = null;
            }
            else
            {
                newIdentity.Color = "#DD0000";
            }
            // Identifier 0 means unset, so a new one is generated.
            if (newIdentity.Identifier == 0)
            {
                newIdentity.Identifier = Identity.GenerateIdentifier();
            }
            // Adding any PIN identity locks the app.
            if (newIdentity.RequirePin)
            {
                App.Context.State.IsLocked = true;
            }
            if (!reactivated)
            {
                App.Context.State.Identities.Add(newIdentity);
                if (App.Context.State.Identities.Count == 0)
                {
                    App.Context.State.DefaultIdentityIdentifier = newIdentity.Identifier;
                }
            }   
            App.Context.SaveState();
            _identityList.Visible = false;
            WithSuspendLayout(() =>
            {
                RefreshIdentityList(DimensionSet.Current);
            });
            // Selects the last row, whose index equals the identity count.
            _identityList.SelectedIndex = App.Context.State.Identities.Count;
            // A PIN identity with no PIN set first creates one. PinEntryPinValid then shows the
            // registration code, since RegistrationCode was set above.
            if (newIdentity.RequirePin && App.Context.State.PIN == 0)
            {
                ShowNewPinEntry(newIdentity);
            }
            else
            {
                ShowRegistrationCode(newIdentity);
            }
        }

        private static void UnlockAppChallengeInvalid(Object sender, EventArgs e)
        {
            ShowErrorMessage(TalvifenResources.UnlockFailedMessage, TalvifenResources.UnlockFailedCaption);
        }

        private void UnlockAppChallengeValid(Object sender, EventArgs e)
        {
            ShowInfoMessage(TalvifenResources.UnlockSuccessMessage, TalvifenResources.UnlockSuccessCaption);
            // A valid unlock challenge clears lockout, failed attempts and the PIN, resets the
            // change-PIN flags and asks for a new PIN.
            App.Context.State.IsLockedOut = false;
            App.Context.State.PINAttempts = 0;
            App.Context.State.PIN = 0;
            App.Context.SaveState();
            _changePinChallenge = false;
            _changePinChanged = false;
            _timedOutPinEntry = false;
            ShowNewPinEntry(App.Context.State.DefaultIdentity);
        }

        private void UnlockAppClick(object sender, EventArgs e)
        {
            _unlockApp.ValidateOcra();
        }

        private void ShowRegistrationCodeConfirmClick(object sender, EventArgs e)
        {
            _registrationCode.Dismiss();
        }

        private void RegistrationCodeDismissed(object sender, IdentityEventArgs e)
        {
            // Dismissal ends the add flow: handlers come off the keys and a sole identity becomes
            // the default. The registration code is then cleared, so later PIN entry goes straight
            // to OTP.
            _registrationCodeDisplayed = false;
            _right.Click -= AddIdentitySave;
            _left.Click -= ShowRegistrationCodeConfirmClick;
            var identity = e.Identity;
            if (App.Context.State.Identities.Count == 1)
            {
                App.Context.State.DefaultIdentityIdentifier = identity.Identifier;
                RefreshIdentityList(DimensionSet.Current);
            }
            identity.RegistrationCode = string.Empty;
            App.Context.SaveState();
            // prevalidated is true, so no PIN check follows.
            ShowOtpScreen(identity, true);
        }

        private void NavigateToUnlockApp(object sender, EventArgs e)
        {
            ShowUnlockApp();
        }

        private void NavigateToAdvanced(object sender, EventArgs e)
        {
            ShowAdvanced();
        }

        private void PinEntryPinCancelled(Object sender, EventArgs e)
        {
            // Clears every change-PIN flag so the next correct PIN is handled normally, then
            // returns to the previous screen.
            _right.Click -= PinEntryPinCancelled;
            _changePinChallenge = false;
            _changePinChanged = false;
            _changePinLock = false;
            PopScreen();
        }

        private void PinEntryPinInvalid(object sender, IdentityEventArgs e)
        {
            // A wrong PIN ends the session's validation and drops unsaved settings; lockout
            // switches to the lockout screen.
            _sessionValidated = false;
            _settings.IsDirty = false;
            if (App.Context.State.IsLockedOut)
            {
                _right.Click -= PinEntryDoneClick;
                ShowLockedOut();
            }
        }

        private void PinEntryPinValid(Object sender, IdentityEventArgs e)
        {
            // The first matching case decides what follows a correct PIN. In order these are a
            // timeout return, a change after the challenge, a return after a change, and PIN
            // removal. Failing those, the identity's registration code or OTP screen is shown, and
            // with no identity, the list.
            _sessionValidated = true;
            App.Context.State.IsLocked = true;
            App.Context.State.PINAttempts = 0;
            App.Context.SaveState();
            _right.Click -= PinEntryDoneClick;
            if (SystemSettings.Platform == WinCEPlatform.PocketPC)
            {
                SoftKeyboard.Enabled = false;
            }
            if (_timedOutPinEntry)
            {
                PopScreen();
            }
            else if (_changePinChallenge)
            {
                // The old PIN was right, so the new one is asked for; ShowChangePin sets
                // _changePinChanged for the next correct PIN.
                ShowChangePin(PinEntryMode.Change);
                _changePinChallenge = false;
            }
            else if (_changePinChanged)
            {
                _changePinChanged = false;
                RestorePreviousScreen(sender, e);
            }
            else if (_changePinLock)
            {
                _changePinLock = false;
                // PIN removal sets the PIN to 0 and unlocks the app, saving before it returns.
                App.Context.State.PIN = 0;
                App.Context.State.IsLocked = false;
                App.Context.SaveState();
                PopScreen();
            }
            else if (e.Identity != null)
            {
                if (string.IsNullOrEmpty(e.Identity.RegistrationCode))
                {
                    ShowOtpScreen(e.Identity, true);
                }
                else
                {
                    ShowRegistrationCode(e.Identity);
                }
            }
            else
            {
                ShowIdentityList();
            }
        }

        private void RestorePreviousScreen(Object sender, EventArgs e)
        {
            PopScreen();
        }

        private void SetDefaultIdentity(object sender, EventArgs e)
        {
            // With nothing selected there is no change.
            var selectedItem = _identityList.SelectedItem;
            if (selectedItem == null) { return; }
// ReSharper disable once PossibleNullReferenceException
            var identity = (Identity) selectedItem.Tag;
            // State is saved on a pool thread while the rows update at once.
            ThreadPool.QueueUserWorkItem(r =>
            {
                App.Context.State.DefaultIdentityIdentifier = identity.Identifier;
                App.Context.SaveState();
            });
            _identityList.ClearDefaults();
            selectedItem.DefaultChangedTo(true);
            InitializeIdentityListMenu(true);
            selectedItem.UpdateItem();
            selectedItem.Update();
        }

        private void ClearDefaultIdentity(Object sender, EventArgs e)
        {
            var currentDefaultIdentity = App.Context.State.DefaultIdentity;
            if (currentDefaultIdentity != null)
            {
                ThreadPool.QueueUserWorkItem(r =>
                {
                    // -1 marks that no identity is default.
                    App.Context.State.DefaultIdentityIdentifier = -1;
                    App.Context.SaveState();
                });
            }
            var currentDefaultItem = _identityList.DefaultItem;
            // Without a marked row the list is left as is, even if the state default was cleared
            // above.
            if (currentDefaultItem == null) { return; }
            _identityList.ClearDefaults();
            currentDefaultItem.DefaultChangedTo(false);
            InitializeIdentityListMenu(true);
            currentDefaultItem.UpdateItem();
            currentDefaultItem.Update();
        }

        private void MoveIdentityUpClick(object sender, EventArgs e)
        {
            var selectedItem = _identityList.SelectedItem;
            // Moving changes Index, so the left menu is rebuilt after the order is saved.
            _identityList.MoveUp(selectedItem);
            SaveIdentityOrdering();
            InitializeIdentityListMenu(true);
        }

        private void MoveIdentityDownClick(Object sender, EventArgs e)
        {
            var selectedItem = _identityList.SelectedItem;
            _identityList.MoveDown(selectedItem);
            SaveIdentityOrdering();
            InitializeIdentityListMenu(true);
        }

        private void IdentityListItemSelected(Object sender, IdentityListClickEventArgs e)
        {
            InitializeIdentityListMenu(true);
        }

        private void AddIdentityValidationChanged(Object sender, EventArgs e)
        {
            // The Save key follows the form's validity only while the add screen is shown.
            if (_addIdentity.Visible)
            {
                _left.Enabled = _addIdentity.IsValid;
            }
        }

        private void CopyOtpClick(Object sender, EventArgs e)
        {
            Clipboard.SetDataObject(_otp.CurrentOtp);
        }

        private void CopyRegistrationCodeClick(Object sender, EventArgs e)
        {
            Clipboard.SetDataObject(_registrationCode.Code);
        }

        private void DeleteIdentityClick(object sender, EventArgs e)
        {
            var selectedItem = _identityList.SelectedItem;
// ReSharper disable once PossibleNullReferenceException
            var identity = (Identity) selectedItem.Tag;
            // The confirm prompt defaults to No; the menu is rebuilt either way.
            var identityMessage = string.Format(TalvifenResources.DeleteIdentityMessage, identity.Name);
            var identityCaption = TalvifenResources.DeleteIdentityCaption;
            if (ShowConfirmMessage(identityMessage, identityCaption) == DialogResult.Yes)
            {
                _identityList.Remove(selectedItem);
                App.Context.State.Identities.Remove(identity);
                // Deleting the default leaves no default.
                if (selectedItem.IsDefault)
                {
                    App.Context.State.DefaultIdentityIdentifier = -1;
                }
                SaveIdentityOrdering();
            }
            InitializeIdentityListMenu(true);
        }

        private void SaveIdentityOrdering()
        {
            // Positions count down from the first item: with three rows the first gets 2 and the
            // last 0. The ascending sort then puts the last row's identity first in
            // State.Identities.
            var max = _identityList.Items.Count;
            for (int i = 0; i < _identityList.Items.Count; i++)
            {
                ((Identity) _identityList.Items[i].Tag).Position = max - i - 1;
            }
            // The saved list follows the positions, so the next start shows the same order.
            App.Context.State.Identities.Sort((a, b) => a.Position.CompareTo(b.Position));
            ThreadPool.QueueUserWorkItem(r=>{App.Context.SaveState();});
        }

        private void SettingsChangePinRequested(Object sender, EventArgs e)
        {
            // With a PIN set, the old one is checked first; with PIN 0, the new one is captured at
            // once.
            _changePinChallenge = App.Context.State.PIN > 0;
            if (_changePinChallenge)
            {
                // prompt for old pin
                ShowPinEntry(null, PinEntryMode.ValidateBeforeChange, true);
            }
            else
            {
                // capture new pin
                ShowChangePin(PinEntryMode.Change, true);

            }
        }

        private void SettingsChangePinLockRequested(Object sender, EventArgs e)
        {
            // Once the PIN is confirmed, PinEntryPinValid removes it and unlocks the app.
            _changePinLock = true;
            ShowPinEntry(null, PinEntryMode.ValidateBeforeChange, true);
        }

        private void SettingsEditIdentityClicked(Object sender, IdentityEventArgs e)
        {
            var identity = e.Identity;
            if (identity.IsPopulated())
            {
                ShowEditIdentity(identity, true);
            }
            else
            {
                ShowAddIdentity(true, identity);
            }
        }
        
        private void CancelSettings(object sender, EventArgs e)
        {   
            // Discards unsaved settings so that navigating away later does not prompt.
            _settings.IsDirty = false;
            RestorePreviousScreen(sender, e);
        }

        private void ReactivateIdentity(object sender, EventArgs e)
        {
            // After confirmation, the identity's activation data is cleared and saved, the list
            // rebuilt, and the add screen opened to reactivate it.
            var result = ShowConfirmMessage(TalvifenResources.ReactivateIdentityMessage, TalvifenResources.ReactivateIdentityTitle);
            if (result != DialogResult.Yes)
            {
                return;
            }
            var identity = _editIdentity.Identity;
            identity.ClearOnReactivate();
            App.Context.SaveState();
            InitializeIdentityList(DimensionSet.Current);
            InitializeIdentityListMenu(true);
            ShowAddIdentity(true, identity);
        }

        private void HelpListItemActivated(Object sender, HelpListEventArgs e)
        {
            // Categories open the list and topics the detail; neither pushes, since help is
            // already on screen.
            if (e.HelpItem.Type == HelpItemType.Category)
            {
                ShowHelpCategory(e.HelpItem as HelpCategory, false);
            }
            else
            {
                ShowHelpTopic(e.HelpItem as HelpTopic, false);
            }
        }

        private void HelpBack(object sender, EventArgs e)
        {
            // Back goes to the category holding the current item.
            if (_currentHelpItem != null)
            {
                ShowHelpCategory(_currentHelpItem.Category, false);
            }
        }

        private void HelpClose(object sender, EventArgs e)
        {
            // Closing help forgets the item and returns to the screen that opened help.
            _currentHelpItem = null;
            PopScreen();
        }

        private void UpdateEditIdentity(object sender, EventArgs e)
        {
            _editIdentity.FetchIdentityConfig();
        }
        #endregion

        #region Help Support
        /// <summary>
        /// Checks every item on one level before descending, so a match here wins over a deeper one
        /// with the same ContextId. Categories are then searched in order, the first match is
        /// returned, and null comes back if none matches.
        /// </summary>
        private HelpItem FindHelpItem(List<HelpItem> items, int contextId)
        {
            foreach (HelpItem item in items)
            {
                if (item.ContextId == contextId)
                {
                    return item;
                }
            }
            HelpItem result = null;
            foreach (HelpItem item in items)
            {
                if (item is HelpCategory)
                {
                    result = FindHelpItem((item as HelpCategory).Items, contextId);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        private void ShowHelp(int contextId)
        {
            // Context 0 skips the search. A found topic opens its detail, and anything else is
            // shown as a category, where null gives the top level.
            HelpItem current =  contextId > 0 ? FindHelpItem(App.Context.Help, contextId) : null;
            if (current != null && current.Type == HelpItemType.Topic)
            {
                ShowHelpTopic(current as HelpTopic);
            }
            else
            {
                ShowHelpCategory(current as HelpCategory);
            }
        }

        private void ShowHelpCategory(HelpCategory category, bool pushOnModalStack)
        {
            WithSuspendLayout(() =>
            {
                // Pushes only when help is entered from another screen. Moving inside help
                // therefore keeps one stack entry, and Close returns to where help started.
                if (!_helpDetail.Visible && !_helpList.Visible)
                {
                    if (pushOnModalStack)
                    {
                        PushCurrentScreen();
                    }
                }
                _currentHelpItem = category;
                // A null category shows the info title and has no left key, only Close.
                var title = category != null ? category.Name : TalvifenResources.InfoTitle;
                var items = category != null ? category.Items : null;
                _header.Text = title;
                _header.SetToAppColor();
                HideAll();
                _helpList.Items = items;
                _helpList.Visible = true;
                _helpList.TabStop = true;
                _helpList.Focus();
                ClearMenuEvents();
                if (category != null)
                {
                    _left.Text = TalvifenResources.HelpBackMenuItem;
                    _left.Click -= HelpBack;
                    _left.Click += HelpBack;
                }
                _right.Text = TalvifenResources.HelpCloseMenuItem;
                _right.Click -= HelpClose;
                _right.Click += HelpClose;
            });
        }

        /// <summary>
        /// This overload pushes unless a help screen is already shown.
        /// </summary>
        private void ShowHelpCategory(HelpCategory category)
        {
            ShowHelpCategory(category, true);
        }
        private void ShowHelpTopic(HelpTopic item)
        {
            ShowHelpTopic(item, true);
        }

        private void ShowHelpTopic(HelpTopic item, bool pushOnModalStack)
        {
            WithSuspendLayout(() =>
            {
                if (!_helpDetail.Visible && !_helpList.Visible)
                {
                    if (pushOnModalStack)
                    {
                        PushCurrentScreen();
                    }
                }
                _currentHelpItem = item;
                _header.Text = TalvifenResources.InfoTitle;
                _header.SetToAppColor();
                HideAll();
                _helpDetail.UpdateTopic(item);
                _helpDetail.Visible = true;
                _helpDetail.TabStop = true;
                _helpDetail.Focus();
                ClearMenuEvents();
                _left.Text = TalvifenResources.HelpBackMenuItem;
                _left.Click -= HelpBack;
                _left.Click += HelpBack;
                _right.Text = TalvifenResources.HelpCloseMenuItem;
                _right.Click -= HelpClose;
                _right.Click += HelpClose;
            });
        }
        #endregion
    }
}
