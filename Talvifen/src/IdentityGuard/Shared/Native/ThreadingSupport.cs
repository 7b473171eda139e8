/*
 * Holds one threading constant, declared public and const so callers can reference it without an
 * instance.
 */
namespace Talvifen.IdentityGuard.Shared.Native
{
    public class ThreadingSupport
    {
        /// <summary>
        /// 0x102 equals 258 in decimal.
        /// </summary>
        public const int WAIT_TIMEOUT = 0x102;
    }
}
