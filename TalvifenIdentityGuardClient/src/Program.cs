using Talvifen.IdentityGuard.Shared.Screens.Broker;
using Talvifen.IdentityGuard.Shared.Unmanaged;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Client
{
  internal static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [MTAThread]
    private static void Main()
    {
      // The mutex is named after the assembly's full name and must be created before reading the
      // last error.
      CoreDll.CreateMutex(System.IntPtr.Zero, true, Assembly.GetExecutingAssembly().FullName);
      // ERROR_ALREADY_EXISTS means a mutex with this name already exists, so a second launch
      // exits without opening a window.
      if (Marshal.GetLastWin32Error() != CoreDll.ERROR_ALREADY_EXISTS)
        Application.Run(new FormBroker());
    }
  }
}
