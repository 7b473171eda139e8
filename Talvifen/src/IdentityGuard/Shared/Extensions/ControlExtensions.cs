using System;
using System.Threading;

namespace Talvifen.IdentityGuard.Shared.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Queues the action on the thread pool and returns at once.
        /// </summary>
        public static void FireAndForget(this Action action) {
            ThreadPool.QueueUserWorkItem(state => action());
        }
    }
}
