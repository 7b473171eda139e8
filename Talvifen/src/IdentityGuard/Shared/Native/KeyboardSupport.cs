/*
 * Turns the Down and Up arrow keys into injected Tab and Shift+Tab keystrokes. HandleKeyDown fills
 * an array of KEYBOARDINPUT records and passes it to CoreDll.SendInput. If fewer events are
 * injected than the array holds, it throws with the last Win32 error. Left, Right and every other
 * key pass through unchanged.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Talvifen.IdentityGuard.Shared.Unmanaged;

namespace Talvifen.IdentityGuard.Shared.Native
{
    public class KeyboardSupport
    {
        public const uint INPUT_KEYBOARD = 0x01;
        public const uint KEYEVENTF_KEYUP = 0x02;
        public const ushort VK_TAB       = 0x09;
        public const ushort VK_SHIFT     = 0x10;

        /// <summary>
        /// Marshal.SizeOf of this struct is passed to SendInput as the size of each record, so
        /// removing or reordering fields, including the private and unused ones, changes what
        /// SendInput reads.
        /// </summary>
        public struct KEYBOARDINPUT
        {
            public uint type;
            public ushort wVk;
            ushort wScan;
            public uint dwFlags;
            uint time;
            uint dwExtraInfo;
            uint unused1;
            uint unused2;
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            uint count;
            int ret;
            switch (e.KeyData)
            {
                case Keys.Down:
                {
                    // Setting Handled stops the arrow key from reaching the control's own key
                    // handling.
                    e.Handled = true;
                    KEYBOARDINPUT[] kbdArray = new KEYBOARDINPUT[2];
                    kbdArray[0].type = kbdArray[1].type = INPUT_KEYBOARD;
                    kbdArray[0].wVk  = kbdArray[1].wVk  = VK_TAB;
                    // Record 0 keeps dwFlags at zero, which is a key press, and record 1 releases
                    // the same key.
                    kbdArray[1].dwFlags = KEYEVENTF_KEYUP;
                    count = CoreDll.SendInput(2, kbdArray, Marshal.SizeOf(kbdArray[0]));
                    if (count != 2)
                    {
                        ret = Marshal.GetLastWin32Error();
                        throw new Exception(string.Format("SendInput() returned {0}.",ret));
                    }
                    break;
                }
                case Keys.Up:
                {
                    e.Handled = true;
                    KEYBOARDINPUT[] kbdArray = new KEYBOARDINPUT[4];
                    kbdArray[0].type = kbdArray[1].type = kbdArray[2].type = kbdArray[3].type = INPUT_KEYBOARD;
                    // The order is Shift down, Tab down, Tab up, Shift up, so Tab arrives while
                    // Shift is held.
                    kbdArray[0].wVk  = kbdArray[3].wVk  = VK_SHIFT;
                    kbdArray[1].wVk  = kbdArray[2].wVk  = VK_TAB;
                    kbdArray[2].dwFlags = kbdArray[3].dwFlags = KEYEVENTF_KEYUP;
                    count = CoreDll.SendInput(4, kbdArray, Marshal.SizeOf(kbdArray[0]));
                    if (count != 4)
                    {
                        ret = Marshal.GetLastWin32Error();
                        throw new Exception(string.Format("SendInput() returned {0}.",ret));
                    }
                    break;
                }
                case Keys.Left:
                case Keys.Right:
                    break;
                default:
                    break;
            }
        }
    }
}
