/*
 * P/Invoke bindings into coredll.dll, the Windows CE core system library. They cover events and
 * waits, keyboard input, the message loop, window state, GDI text and gradient drawing, DPAPI data
 * protection and mutexes, plus two managed helpers. Hide minimizes a window through ShowWindow,
 * and GetErrorMessage turns a system error code into text through FormatMessage. Imports marked
 * SetLastError let callers read the native error afterwards with Marshal.GetLastWin32Error.
 */
namespace Talvifen.IdentityGuard.Shared.Unmanaged
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;

    using Talvifen.IdentityGuard.Shared.Native;
    using Talvifen.IdentityGuard.Shared.Security;

    public class CoreDll
    {
        /// <summary>
        /// ShowWindow command value that Hide passes to minimize a window.
        /// </summary>
        private const int SW_MINIMIZED = 6;

        /// <summary>
        /// DrawText format flags, combined with bitwise OR into wFormat; DT_CALCRECT makes DrawText
        /// measure and adjust the rectangle without drawing.
        /// </summary>
        public const int DT_VCENTER = 0x04;
        public const int DT_SINGLELINE = 0x0020;
        public const int DT_END_ELLIPSIS = 0x00008000;
        public const int DT_CALCRECT = 0x00000400;
        public const int DT_WORDBREAK = 0x0010;
        public const int DT_EDITCONTROL = 0x00002000;

        /// <summary>
        /// Win32 error code reported when a named object, such as a mutex from CreateMutex, already
        /// exists.
        /// </summary>
        public const int ERROR_ALREADY_EXISTS = 183;

        /// <summary>
        /// FormatMessage flags, used only by GetErrorMessage.
        /// </summary>
        private const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
        private const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

        /// <summary>
        /// The timeout is in milliseconds; the return value tells whether the object was signalled
        /// or the wait timed out.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);

        /// <summary>
        /// A non-null lpName creates or opens a named event that other processes can share.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// cbSize is the size of one KEYBOARDINPUT entry; the return value counts the inputs
        /// actually inserted.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint SendInput(uint cInputs, KeyboardSupport.KEYBOARDINPUT[] inputs, int cbSize);

        [DllImport("coredll.dll")]
        public static extern int GetAsyncKeyState(int vkey);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool PeekMessage(out MessagePumpSupport.NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        /// <summary>
        /// Bound by name to the wide-character entry point; it returns false when WM_QUIT is
        /// retrieved.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetMessageW", SetLastError = true)]
        public static extern bool GetMessage(out MessagePumpSupport.NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool TranslateMessage(out MessagePumpSupport.NativeMessage lpMsg);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool DispatchMessage(ref MessagePumpSupport.NativeMessage lpMsg);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern void PostQuitMessage(int nExitCode);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr GetActiveWindow();

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr GetCapture();

        [DllImport("coredll.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern bool SetActiveWindow(IntPtr hWnd);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GradientFill(IntPtr hdc, GradientSupport.TRIVERTEX[] pVertex, uint dwNumVertex, GradientSupport.GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

        [DllImport("coredll.dll")]
        extern internal static int ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// DPAPI encryption of pDataIn into pDataOut with optional entropy; CryptUnprotectData
        /// below reverses it and needs the same entropy.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptProtectData(
            ref SecureStorage.DataBlob pDataIn,
            string szDataDescr,
            ref SecureStorage.DataBlob pOptionalEntropy,
            IntPtr pvReserved,
            IntPtr pPromptStruct,
            int dwFlags,
            ref SecureStorage.DataBlob pDataOut
            );

        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptUnprotectData(
            ref SecureStorage.DataBlob pDataIn,
            string szDataDescr,
            ref SecureStorage.DataBlob pOptionalEntropy,
            IntPtr pvReserved,
            IntPtr pPromptStruct,
            int dwFlags,
            ref SecureStorage.DataBlob pDataOut
            );

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public unsafe static extern int FormatMessage(int dwFlags, ref IntPtr lpSource, int dwMessageId, int dwLanguageId, ref string lpBuffer, int nSize, IntPtr* arguments);

        /// <summary>
        /// Minimizes the window rather than hiding it, using SW_MINIMIZED.
        /// </summary>
        public static void Hide(IntPtr handle)
        {
            ShowWindow(handle, SW_MINIMIZED);
        }

        [DllImport("coredll.dll")]
        public static extern IntPtr EnableWindow(IntPtr hWnd, bool enable);

        [DllImport("coredll.dll")]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        /// <summary>
        /// Asks the system to allocate the message buffer and to ignore insert sequences, so the
        /// arguments pointer is passed but not read, and 255 is passed as nSize. A zero return
        /// means FormatMessage failed, and that becomes an exception carrying the error code.
        /// </summary>
        public static unsafe string GetErrorMessage(int errorCode)
        {
            var message = "";
            var source = new IntPtr();
            var arguments = new IntPtr();

            var result = FormatMessage(
                FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS,
                ref source, errorCode, 0, ref message, 255, &arguments);

            if (result == 0)
            {
                throw new System.Exception("Failed to format message for error code " + errorCode + ". ");
            }

            return message;

        }


        [DllImport("coredll.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern int DrawText(IntPtr hdc, string lpStr, int nCount,
            ref Rect lpRect, int wFormat);

        [DllImport("coredll.dll")]
        public static extern int SetTextColor(IntPtr hdc, int crColor);

        [DllImport("coredll.dll")]
        public static extern int SetBkColor(IntPtr hdc, int crColor);

        /// <summary>
        /// If the named mutex already exists, the call still succeeds and the last error is
        /// ERROR_ALREADY_EXISTS, which can be read because SetLastError is set.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int CreateMutex(IntPtr lpMutexAttributes, bool bInitiaOwner, string lpName);

        /// <summary>
        /// Field order Left, Top, Right, Bottom matches the native RECT layout that DrawText reads
        /// and writes by reference.
        /// </summary>
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Right and Bottom are edges, not sizes: a Rectangle at (10, 20) sized 30 by 40 gives
            /// Left 10, Top 20, Right 40, Bottom 60.
            /// </summary>
            public Rect(Rectangle r)
            {
                Left = r.Left;
                Top = r.Top;
                Bottom = r.Bottom;
                Right = r.Right;
            }
        }


    }
}
