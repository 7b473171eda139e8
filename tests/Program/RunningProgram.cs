using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared;
using Talvifen.IdentityGuard.Shared.Configuration;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens;
using Talvifen.IdentityGuard.Shared.Screens.Broker;

namespace Talvifen.IdentityGuard.ProgramTests
{
    /// <summary>
    /// The program on a state folder of its own (Mono takes ApplicationData from XDG_CONFIG_HOME).
    /// A UI timer, which ticks in a message box's modal loop, answers the box with its first
    /// button (Yes or OK) and keeps its text (Mono's MessageBoxForm.msgbox_text) in Messages.
    /// </summary>
    sealed class RunningProgram : IDisposable
    {
        /// <summary>Valid serial number and activation codes (see tests/SoftToken).</summary>
        public const string Serial = "12345-67897", CodeWithoutPin = "1234-5678-9012-3403", CodeWithPin = "1234-5678-9012-3411";

        readonly string _home = Path.Combine(Path.GetTempPath(), "identityguard-" + Guid.NewGuid().ToString("N"));
        readonly string _previousHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly Timer _boxAnswerer = new Timer { Interval = 50 };

        public List<string> Messages { get; } = new List<string>();
        public FormBroker Form { get; private set; }

        public RunningProgram(UserState saved = null)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
            if (saved != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                new MobileContext(typeof(App).Assembly) { StateFilePath = StateFile, State = saved }.SaveState();
            }
            _boxAnswerer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) { return; }
                Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Controls.OfType<Button>().First().PerformClick();
            };
            _boxAnswerer.Start();
            Start();
        }

        public string StateFile => Path.Combine(_home, "Talvifen", "IdentityGuard.dat");
        public UserState State => App.Context.State;
        public MenuItem Left => Form.Menu.MenuItems[0];
        public MenuItem Right => Form.Menu.MenuItems[1];

        public static UserState SavedState(int defaultIdentifier, params Identity[] identities) =>
            new UserState { Identities = identities.ToList(), DefaultIdentityIdentifier = defaultIdentifier };

        /// <summary>An activated identity with the RFC 6238 SHA-256 seed as its secret.</summary>
        public static Identity ActivatedIdentity(string name, int identifier, bool requirePin = false) => new Identity
        {
            Name = name, Identifier = identifier, SerialNumber = "1234567897", OtpDigits = 8, RequirePin = requirePin,
            OtpSecret = System.Text.Encoding.ASCII.GetBytes("12345678901234567890123456789012")
        };

        /// <summary>One identity, the default, that requires the PIN 2580.</summary>
        public static UserState LockedState(bool lockedOut) => new UserState
        {
            Identities = { ActivatedIdentity("Bank", 7, requirePin: true) },
            DefaultIdentityIdentifier = 7, PIN = 2580, IsLocked = true, IsLockedOut = lockedOut, PINAttempts = lockedOut ? 5 : 0
        };

        /// <summary>Fills in the add-identity screen, with no address, and presses Save.</summary>
        public void Activate(string name, string code)
        {
            var addIdentity = Screen<AddIdentity>();
            Find(addIdentity, "txtName").Text = name;
            Find(addIdentity, "txtSerial").Text = Serial;
            Find(addIdentity, "txtCode").Text = code;
            Left.PerformClick();
        }

        /// <summary>
        /// Types the text into the control that has the focus: each character's key goes down and
        /// up as a message, and the message loop turns it into the character, as for a key press.
        /// (SendKeys needs an active window, and Xvfb has no window manager to make one.)
        /// </summary>
        public void Type(string text)
        {
            var forms = typeof(Control).Assembly;
            var msg = forms.GetType("System.Windows.Forms.Msg");
            var post = forms.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
            var focused = Descendants(Form).Single(c => c.Focused);
            foreach (var key in text)
            {
                // WM_KEYDOWN, WM_KEYUP
                foreach (var message in new[] { 0x100, 0x101 })
                {
                    post.Invoke(null, new object[] { focused.Handle, Enum.ToObject(msg, message), (IntPtr)key, IntPtr.Zero });
                }
                Application.DoEvents();
            }
        }

        public void Restart()
        {
            Form.Dispose();
            Start();
        }

        void Start()
        {
            Form = new FormBroker();
            Form.Show();
        }

        public T Screen<T>() where T : Control => Descendants(Form).OfType<T>().First();

        static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        public Control Find(Control screen, string name) => screen.Controls.Find(name, true).Single();

        public void Choose(MenuItem softKey, string entry) =>
            softKey.MenuItems.Cast<MenuItem>().Single(m => m.Text == entry).PerformClick();

        /// <summary>Pumps messages until the condition holds, two seconds at most.</summary>
        public static void WaitUntil(Func<bool> condition)
        {
            for (var end = DateTime.UtcNow.AddSeconds(2); !condition() && DateTime.UtcNow < end;)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            _boxAnswerer.Dispose();
            Form.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousHome);
            try { Directory.Delete(_home, true); } catch (IOException) { }
        }
    }
}
