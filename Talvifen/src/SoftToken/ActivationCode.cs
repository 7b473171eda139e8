/*
 * Holds activation settings: an OTP digit count, a PIN-required flag, a code string and random
 * bytes, defaulting to 0, false, null and null, with no checks on set.
 */
using System;

namespace Talvifen.SoftToken
{
    public class ActivationCode
    {
        int numOtpDigits = 0;
        bool requirePin = false;
        String code = null;
        byte[] randomData = null;

        public int NumOtpDigits { get { return numOtpDigits; } set { this.numOtpDigits = value; } }
        public bool RequirePin { get { return requirePin; } set { this.requirePin = value; } }
        public String Code { get { return code; } set { this.code = value; } }
        public byte[] RandomData { get { return randomData; } set { this.randomData = value; } }
    }
}
