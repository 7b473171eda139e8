using System;
using System.Threading;
using Talvifen.IdentityGuard.Shared.Unmanaged;

namespace Talvifen.IdentityGuard.Shared.Utils
{
    /// <summary>
    /// A named system event, opened through CreateEvent, that the compact framework's own
    /// EventWaitHandle cannot open by name.
    /// </summary>
    public class EventWaitHandle
    {
        private const int INFINITE = -1;
        private const int WAIT_OBJECT_0 = 0;

        private readonly IntPtr _handle;

        public EventWaitHandle(bool initialState, EventResetMode mode, string name)
        {
            _handle = CoreDll.CreateEvent(IntPtr.Zero, mode == EventResetMode.ManualReset, initialState, name);
        }

        /// <summary>
        /// Blocks until the event is signalled.
        /// </summary>
        public bool WaitOne()
        {
            return CoreDll.WaitForSingleObject(_handle, INFINITE) == WAIT_OBJECT_0;
        }
    }
}
