/*
 * Converts between whole seconds since the Unix epoch and DateTime, using an epoch of Unspecified
 * kind so no time-zone shift applies.
 */
using System;

namespace Talvifen.IdentityGuard.Shared.Extensions
{
    public static class TimeExtensions
    {
        public static DateTime FromEpochTime(this long seconds) {
            DateTime date = new DateTime(1970,1,1);
            date = date.AddSeconds(seconds);
            return date;
        }
        public static long ToEpochTime(this DateTime dateTime) {
            TimeSpan span = dateTime - new DateTime(1970,1,1);
            // The cast truncates toward zero, so 90.9 seconds becomes 90.
            long sec = (long)span.TotalSeconds;
            return sec;
        }
    }
}
