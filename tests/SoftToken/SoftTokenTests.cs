using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Talvifen.SoftToken;
using Xunit;

namespace Talvifen.SoftToken.Tests
{
    /// <summary>
    /// Activation codes are 15 decimal digits plus a Luhn check digit; the 15 digits are a 7-byte
    /// big-endian number whose lowest byte holds the policy (bit 0: PIN required, bit 1: 8 digits).
    /// Serial numbers are 9 digits plus a Luhn check digit. The valid codes below were built with a
    /// separate Luhn computation.
    /// </summary>
    public class ActivationCodeDecoderTests
    {
        const string SerialNumber = "1234567897";
        const string OtherSerialNumber = "1234567806";
        const string ActivationCodeWithPinAnd8Digits = "1234567890123437";

        [Theory]
        [InlineData("1234567890123403", false, 6)]
        [InlineData("1234567890123411", true, 6)]
        [InlineData("1234-5678-9012-3429", false, 8)]
        [InlineData(ActivationCodeWithPinAnd8Digits, true, 8)]
        public void DecodingActivationCodeReadsPinAndDigitPolicyFromLowestByte(string code, bool requirePin, int digits)
        {
            ActivationCode decoded = ActivationCodeDecoder.decodeActivationCode(code);

            Assert.Equal(requirePin, decoded.RequirePin);
            Assert.Equal(digits, decoded.NumOtpDigits);
        }

        [Fact]
        public void SerialNumberWithCorrectCheckDigitIsAccepted()
        {
            Assert.Null(Record.Exception(() => ActivationCodeDecoder.validateSerialNumber(SerialNumber)));
        }

        [Theory]
        [InlineData("1234567890")]
        [InlineData("1234567898")]
        public void SerialNumberWithWrongCheckDigitIsRejected(string serialNumber)
        {
            Assert.Throws<ArgumentException>(() => ActivationCodeDecoder.validateSerialNumber(serialNumber));
        }

        [Fact]
        public void ActivationCodeWithWrongCheckDigitIsRejected()
        {
            Assert.Throws<ArgumentException>(() => ActivationCodeDecoder.decodeActivationCode("1234567890123430"));
        }

        [Fact]
        public void GeneratedCheckCodeValidatesForItsSerialNumberAndActivationCode()
        {
            ActivationCode activationCode = ActivationCodeDecoder.decodeActivationCode(ActivationCodeWithPinAnd8Digits);
            CheckCode generated = ActivationCodeDecoder.generateCheckCode(SerialNumber, activationCode);

            CheckCode entered = ActivationCodeDecoder.decodeCheckCode(generated.CheckCodeString);

            Assert.Equal(generated.Key, ActivationCodeDecoder.validateCheckCode(SerialNumber, activationCode, entered));
        }

        /// <summary>
        /// Check code for random bytes 12 34, computed separately: key = PBKDF2-HMAC-SHA256 with the
        /// activation and check-code random bytes as password, the serial digits as salt, 8 rounds,
        /// 16 bytes; check number = low 13 bits of HMAC-SHA256(key, serial digits) = 769 (4383 for
        /// the other serial); code = 769 * 65536 + 0x1234 as 9 digits plus a Luhn digit.
        /// </summary>
        [Fact]
        public void CheckCodeFailsForAnotherSerialNumber()
        {
            ActivationCode activationCode = ActivationCodeDecoder.decodeActivationCode(ActivationCodeWithPinAnd8Digits);
            CheckCode checkCode = ActivationCodeDecoder.decodeCheckCode("05040-18441");

            ActivationCodeDecoder.validateCheckCode(SerialNumber, activationCode, checkCode);
            Assert.Throws<ArgumentException>(() => ActivationCodeDecoder.validateCheckCode(OtherSerialNumber, activationCode, checkCode));
        }
    }

    public class OneTimePasswordAlgorithmTests
    {
        /// <summary>
        /// RFC 6238 Appendix B, SHA-256 rows: 32-byte ASCII seed, 30-second steps, 8 digits.
        /// </summary>
        [Theory]
        [InlineData(59L, "46119246")]
        [InlineData(1111111109L, "68084774")]
        [InlineData(1111111111L, "67062674")]
        [InlineData(1234567890L, "91819424")]
        [InlineData(2000000000L, "90698825")]
        [InlineData(20000000000L, "77737706")]
        public void TotpWithHmacSha256MatchesRfc6238(long unixTime, string expected)
        {
            byte[] seed = Encoding.ASCII.GetBytes("12345678901234567890123456789012");

            Assert.Equal(expected, OneTimePasswordAlgorithm.generateTOTP(OneTimePasswordAlgorithm.HMAC_ALG_SHA256, seed, unixTime / 30, 8));
        }

        /// <summary>
        /// RFC 6287 Appendix C.1 gives SHA-256 8-digit QN08 values only for the suite with a SHA-1
        /// hashed PIN "1234"; the numeric question goes in as its hex digits, left aligned, with a
        /// '0' appended to an odd count as the RFC's reference code does.
        /// </summary>
        [Theory]
        [InlineData("00000000", "83238735")]
        [InlineData("11111111", "01501458")]
        [InlineData("22222222", "17957585")]
        [InlineData("33333333", "86776967")]
        [InlineData("44444444", "86807031")]
        public void OcraHotpSha256With8DigitsAndNumericQuestionMatchesRfc6287(string question, string expected)
        {
            byte[] key = ServerUtils.hexDecode("3132333435363738393031323334353637383930313233343536373839303132");
            string questionHex = ulong.Parse(question).ToString("X");
            if (questionHex.Length % 2 != 0)
                questionHex += "0";
            byte[] pinHash;
            using (SHA1 sha1 = SHA1.Create())
                pinHash = sha1.ComputeHash(Encoding.ASCII.GetBytes("1234"));

            string ocra = OneTimePasswordAlgorithm.generateOCRA(OcraSuite.SUITE_SHA256_8_Q8 + "-PSHA1", key, null, ServerUtils.hexDecode(questionHex), pinHash, null, null);

            Assert.Equal(expected, ocra);
        }
    }

    /// <summary>
    /// RFC 2202 (HMAC-SHA1) and RFC 4231 (HMAC-SHA256) test cases 1, 2 and 6; case 6 has a key
    /// longer than the 64-byte block.
    /// </summary>
    public class HmacTests
    {
        const string Case6Data = "Test Using Larger Than Block-Size Key - Hash Key First";

        [Theory]
        [InlineData(0x0b, 20, "Hi There", "B617318655057264E28BC0B6FB378C8EF146BE00")]
        [InlineData(0xaa, 80, Case6Data, "AA4AE5E15272D00E95705637CE8A3B55ED402112")]
        public void HmacSha1MatchesRfc2202(int keyByte, int keyLength, string data, string expected)
        {
            Assert.Equal(expected, Mac(new HmacSha1(), RepeatedByte(keyByte, keyLength), data));
        }

        [Theory]
        [InlineData(0x0b, 20, "Hi There", "B0344C61D8DB38535CA8AFCEAF0BF12B881DC200C9833DA726E9376C2E32CFF7")]
        [InlineData(0xaa, 131, Case6Data, "60E431591EE0B67F0D8A26AACBF5B77F8E0BC6213728C5140546040F0EE37F54")]
        public void HmacSha256MatchesRfc4231(int keyByte, int keyLength, string data, string expected)
        {
            Assert.Equal(expected, Mac(new HmacSha256(), RepeatedByte(keyByte, keyLength), data));
        }

        [Theory]
        [InlineData(false, "EFFCDF6AE5EB2FA2D27416D5F184DF9C259A7C79")]
        [InlineData(true, "5BDCC146BF60754E6A042426089575C75A003F089D2739839DEC58B964EC3843")]
        public void HmacWithShortTextKeyMatchesRfc2202AndRfc4231(bool sha256, string expected)
        {
            Hmac hmac = sha256 ? (Hmac)new HmacSha256() : new HmacSha1();

            Assert.Equal(expected, Mac(hmac, Encoding.ASCII.GetBytes("Jefe"), "what do ya want for nothing?"));
        }

        static byte[] RepeatedByte(int value, int length)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = (byte)value;
            return bytes;
        }

        static string Mac(Hmac hmac, byte[] key, string data)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            hmac.init(key);
            hmac.update(bytes, 0, bytes.Length);
            return ServerUtils.hexEncode(hmac.doFinal());
        }
    }

    public class RandomGeneratorTests
    {
        [Fact]
        public void NextIntWithABoundAboveTwoToTheThirtyReturnsAValueBelowIt()
        {
            var draw = Task.Run(() => new RandomGenerator().nextInt(int.MaxValue));

            Assert.True(draw.Wait(TimeSpan.FromSeconds(10)));
            Assert.InRange(draw.Result, 0, int.MaxValue - 1);
        }
    }
}
