/*
 * Lets only one client instance run: a named mutex keyed on the assembly's full name is created,
 * and the broker form runs only when no process already holds that name.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Screens.Broker;
using Talvifen.IdentityGuard.Shared.Unmanaged;
using System.Reflection;


namespace Talvifen.IdentityGuard.Client
{
    static class Program
    {
        /// <summary>
        /// Win32 error code read after creating the mutex to detect another running instance.
        /// </summary>
        private const int ERROR_ALREADY_EXISTS = 183;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            var mutex = CoreDll.CreateMutex(IntPtr.Zero, true, Assembly.GetExecutingAssembly().FullName);
            if (Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS)
                return; // already running

            Application.Run(new FormBroker()); 
        }
    }
}
