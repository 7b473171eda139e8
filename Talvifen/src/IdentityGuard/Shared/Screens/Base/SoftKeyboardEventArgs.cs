using System;
using System.Drawing;

namespace Talvifen.IdentityGuard.Shared.Screens.Base
{
    /// <summary>
    /// The screen area left visible and the keyboard's place after the soft keyboard is shown or
    /// hidden.
    /// </summary>
    public class SoftKeyboardEventArgs : EventArgs
    {
        public Rectangle ScreenBounds { get; set; }
        public bool KeyboardVisible { get; set; }
        public Rectangle KeyboardBounds { get; set; }
    }
}
