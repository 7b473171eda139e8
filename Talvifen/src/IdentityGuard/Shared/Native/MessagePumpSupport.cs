using System;
using System.Runtime.InteropServices;


namespace Talvifen.IdentityGuard.Shared.Native
{
    public class MessagePumpSupport
    {
        #region GetMessage Declarations

        //Message Structure Definition
        [StructLayout(LayoutKind.Sequential)]
        public struct NativeMessage
        {
            public IntPtr hwnd;    // HWND hwnd;    
            public int message;    // UINT message; 
            public IntPtr wParam;  // WPARAM wParam;
            public IntPtr lParam;  // LPARAM lParam;
            public int time;       // DWORD time;   
            public int pt_x;       // POINT pt.x;   
            public int pt_y;       // POINT pt.y;   
        }

        #endregion
    }
}
