// Stand-in for the Windows CE device library Microsoft.WindowsCE.Forms, so the client runs under Mono.
namespace Microsoft.WindowsCE.Forms
{
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The soft keyboard. There is one keyboard per device, so every InputPanel shows the same
    /// state and raises EnabledChanged when any of them changes it.
    /// </summary>
    public class InputPanel
    {
        private static readonly InputMethod Keyboard = new InputMethod(new Guid("42429667-ae04-11d0-a4f8-00aa00a749b9"));
        private static bool _enabled;
        private static event EventHandler Changed;

        public event EventHandler EnabledChanged;

        public InputPanel()
        {
            InputMethods = new ReadOnlyCollection<InputMethod>(new[] { Keyboard });
            CurrentInputMethod = Keyboard;
            Changed += (sender, e) =>
            {
                var handler = EnabledChanged;
                if (handler != null)
                {
                    handler(this, e);
                }
            };
        }

        /// <summary>
        /// Whether the keyboard is shown.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                var handler = Changed;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The keyboard's rectangle: a quarter of the screen's height along its bottom, e.g. 80
        /// pixels of a 320-pixel screen.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                var screen = Screen.PrimaryScreen.Bounds;
                var height = screen.Height / 4;
                return new Rectangle(screen.Left, screen.Bottom - height, screen.Width, height);
            }
        }

        /// <summary>
        /// The screen's working area, less the keyboard while it is shown.
        /// </summary>
        public Rectangle VisibleDesktop
        {
            get
            {
                var area = Screen.PrimaryScreen.WorkingArea;
                if (_enabled)
                {
                    area.Height = Math.Min(area.Bottom, Bounds.Top) - area.Top;
                }
                return area;
            }
        }

        public ReadOnlyCollection<InputMethod> InputMethods { get; private set; }

        public InputMethod CurrentInputMethod { get; set; }
    }
}
