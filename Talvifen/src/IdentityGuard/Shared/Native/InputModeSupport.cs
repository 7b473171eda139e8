/*
 * Exposes the aygshell SHSetImeMode call so a window's text input mode can be switched, together
 * with the mode values it takes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Native
{
    public class InputModeSupport
    {
        /// <summary>
        /// Sets the input mode for the given window
        /// </summary> 
        [DllImport("aygshell.dll", EntryPoint = "SHSetImeMode")]
        public static extern int SHSetImeMode(IntPtr hWnd, SHIME_MODE nMode);
        /// <summary>
        /// The values are passed unchanged to the native call, so they must stay as listed.
        /// </summary>
        public enum SHIME_MODE
        {
            SHIME_MODE_NONE = 0x00,
            SHIME_MODE_SPELL = 0x01,
            SHIME_MODE_SPELL_CAPS = 0x02,
            SHIME_MODE_SPELL_CAPS_LOCK = 0x03,
            SHIME_MODE_AMBIGUOUS = 0x04,
            SHIME_MODE_AMBIGUOUS_CAPS = 0x05,
            SHIME_MODE_AMBIGUOUS_CAPS_LOCK = 0x06,
            SHIME_MODE_NUMBERS = 0x07,
            SHIME_MODE_CUSTOM = 0x08
        }
    }
}
