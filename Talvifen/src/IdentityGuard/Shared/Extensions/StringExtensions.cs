using System;
using System.Linq;

namespace Talvifen.IdentityGuard.Shared.Extensions
{
    public static class StringExtensions
    {
        public static string FormatWith(this string format, params object[] args) {
            return string.Format(format, args);
        }

        /// <summary>
        /// Keeps only the characters 0 to 9.
        /// </summary>
        public static string RemoveNonNumericChars(this string value) {
            return new string(value.Where(c => c >= '0' && c <= '9').ToArray());
        }

        /// <summary>
        /// Four digits that are neither all the same (as 0000) nor a run up or down by one (as
        /// 1234 or 4321).
        /// </summary>
        public static bool IsValidPin(this string pin) {
            if (pin.Length != 4 || pin.RemoveNonNumericChars() != pin) {
                return false;
            }
            int step = pin[1] - pin[0];
            if (pin[2] - pin[1] != step || pin[3] - pin[2] != step) {
                return true;
            }
            return Math.Abs(step) > 1;
        }
    }
}
