using System;
using System.Text;

namespace Talvifen.SoftToken {
	public class OneTimePasswordAlgorithm {
		public static readonly String	HMAC_ALG_SHA1							=	"HmacSHA1";
		public static readonly String	HMAC_ALG_SHA256							=	"HmacSHA256";

		/// <summary>
		/// Entry d is the digit sum of 2*d, for example 7 gives 14, which gives 1 + 4 = 5.
		/// </summary>
		private static readonly int[]	doubleDigits							=	new int[] { 0, 2, 4, 6, 8, 1, 3, 5, 7, 9 };

		private							OneTimePasswordAlgorithm()	{
		}

		/**
		* Computes the checksum digit for the given number
		* over the given count of digits.
		*/
		private static int calcChecksum(ulong num, int digits) {
			// Doubling starts with the least significant digit and then alternates.
			bool doDoubleDigit = true;
			int sum = 0;
			int digit;
			// Positions beyond the number's own length read as zero, and zero doubled stays zero.
			while (0 < digits--) {
				digit = (int) (num%10);
				num /= 10;
				if (doDoubleDigit) {
					digit = doubleDigits [digit];
				}
				sum += digit;
				doDoubleDigit = !doDoubleDigit;
			}
			// The result makes the total a multiple of 10. For example, num 12 over 2 digits
			// doubles 2 to 4 and keeps 1, so the sum is 5 and the check digit is 5.
			int result = sum%10;
			if (result > 0) {
				result = 10 - result;
			}
			return result;
		}

		public static byte[] hmac_otp(string macAlgorithm, byte[] keyBytes, byte[] text) {
			Hmac mac;
			// String == compares values in C#, so any string equal to the constant matches.
			// Anything else throws ArgumentException.
			if (macAlgorithm == HMAC_ALG_SHA1) {
				mac = new HmacSha1();
			}
			else if (macAlgorithm == HMAC_ALG_SHA256) {
				mac = new HmacSha256();
			}
			else {
				throw new ArgumentException("Unsupported HMAC algorithm " + macAlgorithm);
			}
			mac.init(keyBytes);
			mac.update(text, 0, text.Length);
			byte[] result = mac.doFinal();
			return result;
		}

		/**
		 * Convenience method that assumes the use of SHA-1.
		 *
		 * @param	secret the shared secret
		 * @param	movingFactor the counter, time, or other value that
		 * changes on a per use basis.
		 * @param	codeDigits the number of digits in the OTP, not
		 * including the checksum, if any.
		 * @param	addChecksum a flag that indicates if a checksum digit
		 * should be appended to the OTP.
		 * @param	truncationOffset the offset into the MAC result to
		 * begin truncation.  If this value is out of
		 * the range of 0 ... (MAC length - 4) then
		 * dynamic truncation will be used.
		 * Dynamic truncation is when the last 4
		 * bits of the last byte of the MAC are
		 * used to determine the start offset.
		 * @ Thrown if the macAlgorithm is not recognized.
		 * @return	A {@code String} in base 10 that includes
		 * {@code codeDigits} digits plus the optional checksum
		 * digit if requested.
		 */
		public static string generateOTP(byte[] secret, long movingFactor, int codeDigits, bool addChecksum, int truncationOffset) {
			// Always uses SHA-1.
			return generateOTP(HMAC_ALG_SHA1, secret, movingFactor, codeDigits, addChecksum, truncationOffset);
		}


		/**
		 * Generates an OTP using the provided suite for the OCRA HOTP flavor.
		 * This method does no input validation and assumes the input to be correctly formatted
		 * according to the OCRA Input Format definition in RFC 6287.
		 *
		 * @param ocraSuite		a String representing the OCRA Suite in the format defined
		 * 						by RFC 6287
		 * @param key			the shared secret
		 * @param counter		the counter that changes on a per use basis, can be null
		 * 						depending on the constraints of the provided suite
		 * @param question		the challenge/question string from a server, can be null
		 * 						depending on the constraints of the provided suite
		 * @param password		a value containing P, can be null if not required by the suite
		 * 						suite containing the activation code or
		 * 						is not required depending on the constraints of the provided suite
		 * @param sessionInformation	a String containing information about the current session,
		 * 						can be null depending on the constraints of the provided suite
		 * @param timeStamp		a value containing the time the request was initiated by the
		 * 						client, can be null if not required by provided suite.
		 */
		public static string generateOCRA(string ocraSuite, byte[] key, ulong? counter, byte[] question, byte[] password, string sessionInformation, ulong? timeStamp) {
			// The suite text is parsed again on every call. A malformed suite throws
			// ArgumentException, or FormatException for a non-numeric digit count.
			return generateOCRA(OcraSuite.ocraSuiteFromSpec(ocraSuite), key, counter, question, password, sessionInformation, timeStamp);
		}

		/**
		 * Generates an OTP using an already parsed OCRA suite.
		 */
		public static string generateOCRA(OcraSuite ocraSuite, byte[] key, ulong? counter, byte[] question, byte[] password, string sessionInformation, ulong? timeStamp) {
			String result = null;
			byte[] data = null;
			// The trailing +1 is the 0x00 separator between the suite text and the data fields. A
			// field the suite does not use has length 0 and takes no space.
			data = new byte[ocraSuite.OcraSuiteEncoding.Length + ocraSuite.CounterLength + ocraSuite.QuestionLength + ocraSuite.PasswordLength + ocraSuite.SessionInformationLength + ocraSuite.TimeStampLength + 1];
			// separator byte
			data[ocraSuite.OcraSuiteEncoding.Length] = 0x00;
			// add the OCRA suite bytes
			byte[] suiteBytes = ocraSuite.OcraSuiteEncoding;
			Array.Copy(suiteBytes, 0, data, 0, suiteBytes.Length);
			// The fields start just after the separator byte.
			int dataPosition = suiteBytes.Length + 1;

			if (counter != null) {
				ulong lcounter = counter.Value;
				// Writes the counter big-endian: the most significant byte goes first.
				for (int j=0; j < 8; j++) {
					data[7-j + dataPosition] = (byte) (lcounter & 0xFFL);
					lcounter = lcounter >> 8;
				}
			}
			// The position always advances by the field length, so a missing value leaves that
			// field as zero bytes.
			dataPosition += ocraSuite.CounterLength;
			if (question != null && question.Length > 0) {
				// Input longer than the field is cut to fit. Shorter input leaves trailing zero
				// bytes.
				Array.Copy(question, 0, data, dataPosition, Math.Min(ocraSuite.QuestionLength, question.Length));
			}
			dataPosition += ocraSuite.QuestionLength;

			if (password != null && password.Length > 0) {
				Array.Copy(password, 0, data, dataPosition, Math.Min(ocraSuite.PasswordLength, password.Length));
			}
			dataPosition += ocraSuite.PasswordLength;
			if (sessionInformation != null && sessionInformation.Length > 0) {
				Encoding utf8 = Encoding.UTF8;
				// The session text is encoded as UTF-8, and the byte count, not the character
				// count, is what gets cut to the field length.
				suiteBytes = utf8.GetBytes(sessionInformation);
				Array.Copy(suiteBytes, 0, data, dataPosition, Math.Min(ocraSuite.SessionInformationLength, suiteBytes.Length));
			}
			dataPosition += ocraSuite.SessionInformationLength;
			if (timeStamp != null) {
				ulong lTimeStamp = timeStamp.Value;
				for (int j=0; j < 8; j++) {
					data[7-j + dataPosition] = (byte) (lTimeStamp & 0xFFL);
					lTimeStamp = lTimeStamp >> 8;
				}
			}
			dataPosition += ocraSuite.TimeStampLength;
			byte[] digestData = hmac_otp(ocraSuite.HmacAlgorithm, key, data);
			// The low 4 bits of the last byte give an offset from 0 to 15, so offset + 3 stays
			// inside a 20-byte or 32-byte digest.
			int offset = (digestData [digestData .Length - 1]) & 0xf;
			// Masking the top byte with 0x7f clears the sign bit, so binary is never negative.
			int binary = ((digestData[offset] & 0x7f) << 24) |
				((digestData[offset + 1] & 0xff) << 16) |
				((digestData[offset + 2] & 0xff) << 8) |
				(digestData[offset + 3] & 0xff);
			// The parser caps CodeDigits at 8, which keeps this index inside DIGITS_POWER.
			result = (binary % DIGITS_POWER[ocraSuite.CodeDigits]).ToString();
			// Leading zeros are restored. For 6 digits, 4321 becomes "004321".
			while (result.Length < ocraSuite.CodeDigits) {
				result = "0" + result;
			}
			return result;
		}

		/**
		 * Generates a (T)OTP using the HOTP (RFC 4226) algorithm.
		 *
		 * @param	macAlgorithm the string name of the MAC algorithm.
		 * @param	key the shared secret.  The length should match the
		 * 		byte output size of the chosen MAC algorithm.  Values must be
		 * 		between 32 hex chars (128 bits) and 128 hex chars (512 bites)
		 * 		according to the RFC so the size here must be between 16 and 64.
		 * @param	time the moving factor.
		 * 		This is the current time in seconds divided by the time step (which
		 * 		is usually 30).  The output of this method is only
		 * 		valid for this value.  The token and authentication server
		 * 		must the same value during authentication.
		 * @param	returnDigits the length of the output string in
		 * 		decimal digits.  Note that the generation process
		 * 		is independent of this value; that is, if the output
		 * 		is set to 8 digits in length, it is merely a
		 * 		truncation of the 6 digit value.  This is a convenience
		 * 		so that the method user can set their preference on length
		 * 		while allowing the native algorithm to generate it's
		 * 		most secure value (6 digits for instance).  This value must
		 * 		be between 6 and 8, inclusive.  Note that the
		 * 		HOTP/TOTP algorithm only provides 31 bits, or about 9 decimal
		 * 		digits of randomness, so the algorithm can't go higher unless
		 * 		the 0x7f0000000 mask on the top of byte position 0 of the
		 * 		truncated value is removed, which doesn't meet the spec.
		 *
		 *	@return	String that represents an int with {@code	returnDigits} decimal digits
		 */
		public static string generateTOTP(string hmacAlgorithm, byte[] key, long time, int returnDigits) {
			// An offset of -1 always selects dynamic truncation, and no checksum digit is added.
			return generateOTP(hmacAlgorithm, key, time, returnDigits, false, -1);
		}

		/**
		 * This method generates a HOTP value for the given set of parameters.
		 *
		 * @param hmacAlgorithm 	the HMAC algorithm to use with the OTP
		 * @param secret 		    the shared secret
		 * @param movingFactor 		the counter, time, or other value that changes on a per use
		 * 							basis.
		 * @param codeDigits 		the number of digits in the OTP, not including the checksum, if
		 * 							any.
		 * @param addChecksum 		a flag that indicates if a checksum digit should be appended to the OTP.
		 * @param truncationOffset 	path offset into the MAC result to begin truncation.
		 * 							Dynamic truncation is when the last 4 bits of the last byte of
		 * 							the MAC are used to determine the start offset.
		 * 							This parameter MUST be a number between 0..(MAC result length - 4)
		 * 							If this is NOT the case, then dynamic truncation is used.
		 * @ if the provided MAC algorithm isn't supported
		 * @return 					a String in base 10 that includes codeDigits digits plus the
		 * 							optional checksum digit if requested.
		 */
		public static string generateOTP(string hmacAlgorithm, byte[] secret, long movingFactor, int codeDigits, bool addChecksum, int truncationOffset) {
			String result = null;
			// The output width counts the checksum digit when one is added.
			int digits = addChecksum ? (codeDigits + 1) : codeDigits;
			byte[] text = new byte[8];
			// The moving factor fills 8 bytes big-endian, with the last byte holding the lowest 8
			// bits.
			for (int i = text.Length - 1; i >= 0; i--) {
				text[i] = (byte) (movingFactor & 0xff);
				movingFactor >>= 8;
			}

			byte[] hash = hmac_otp(hmacAlgorithm, secret, text);

			int offset = hash[hash.Length - 1] & 0xf;

			const int msb = 0x7f;
			// Only an offset from 0 up to but not including hash.Length - 4 overrides dynamic
			// truncation. For a 20-byte SHA-1 result that is 0 to 15.
			if ((0 <= truncationOffset) && (truncationOffset < (hash.Length - 4))) {
				offset = truncationOffset;
			}
			int binary = ((hash[offset] & msb) << 24) |
			             ((hash[offset + 1] & 0xff) << 16) |
			             ((hash[offset + 2] & 0xff) << 8) |
			             (hash[offset + 3] & 0xff);
			// codeDigits must be between 0 and 8, or indexing DIGITS_POWER throws
			// IndexOutOfRangeException.
			int otp = binary%DIGITS_POWER[codeDigits];
			if (addChecksum) {
				// The check digit is appended as the last digit. For example, an otp of 12 with 2
				// code digits becomes 125.
				otp = (otp*10) + calcChecksum(unchecked((ulong) otp), codeDigits);
			}
			result = otp.ToString();
			// Padding restores leading zeros that are lost by the integer modulo.
			result = result.PadLeft(digits, '0');
			return result;
		}


		/// <summary>
		/// Entry n is 10 to the power n, so this table sets the 8-digit limit.
		/// </summary>
		private static readonly int[] DIGITS_POWER
				// 0 1  2   3    4     5      6       7        8
			= { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000 };
	}
}
