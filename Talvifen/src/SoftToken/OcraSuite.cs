using System;
using System.Globalization;
using System.Text;

namespace Talvifen.SoftToken {
	/// <summary>
	/// Holds the HMAC choice, the digit count and the byte length of each data field, all parsed
	/// from an OCRA suite string.
	/// </summary>
	public class OcraSuite {

		public static readonly String SUITE_SHA256_6_Q8		= "OCRA-1:HOTP-SHA256-6:QN08";
		public static readonly String SUITE_SHA256_8_Q8		= "OCRA-1:HOTP-SHA256-8:QN08";
		/**
		 * The String representing the OCRA suite as defined by RFC 6287.
		 * This is String, for example, will be something like "OCRA-1:HOTP-SHA256-8:QN08"
		 */
		private String ocraSuite;
		/**
		 * The bytes of the provided suite.
		 */
		private byte[] ocraSuiteEncoding;
		private String hmacAlgorithm;
		private int codeDigits;
		private int counterLength;
		private int questionLength;
		private int passwordLength;
		private int sessionInformationLength;
		private int timeStampLength;
		public String OcraSuiteDescription { get { return ocraSuite; } }
		public byte[] OcraSuiteEncoding { get { return ocraSuiteEncoding; } }
		public String HmacAlgorithm { get { return hmacAlgorithm; } }
		public int CodeDigits { get { return codeDigits; } }
		public int CounterLength { get { return counterLength; } }
		public int QuestionLength { get { return questionLength; } }
		public int PasswordLength { get { return passwordLength; } }
		public int SessionInformationLength { get { return sessionInformationLength; } }
		public int TimeStampLength { get { return timeStampLength; } }

		/**
		 * Creates an instance of OcraSuite from a provided suite specification.
		 *
		 * @param suiteSpec a String representing a suite spec.
		 * @ if program to read the OCRA suite data or
		 * the contained illegal values
		 * @return an instance of OcraSuite based on the provided input.
		 */
		public static OcraSuite ocraSuiteFromSpec(String suiteSpec) {
			OcraSuite suite = new OcraSuite();
			suite.ocraSuite = suiteSpec;
			Encoding utf8encoding = Encoding.UTF8;
			// The bytes keep the caller's original casing, and these exact bytes go into the HMAC
			// input.
			suite.ocraSuiteEncoding = utf8encoding.GetBytes(suiteSpec);
			// The lowered copy is used only for matching, so suite keywords are recognised in any
			// case.
			String lowered = suite.ocraSuite.ToLower(CultureInfo.InvariantCulture);
			String[] parts = lowered.Split(new char[]{':'});
			// A suite needs exactly three colon-separated parts: version, crypto function and data
			// input.
			if (parts.Length != 3) {
				throw new ArgumentException("Invalid OCRA suite: " + suite.ocraSuite);
			}
			String ocraVersion = parts[0];
			String cryptoFunction = parts[1];
			String dataInput = parts[2];

			if (!"ocra-1".Equals(ocraVersion)) {
				throw new ArgumentException("Unknown OCRA version; only version 1 is supported");
			}

			// "> 1" requires at least two characters before the hash name. For example,
			// "hotp-sha1-6" finds "-sha1-" at index 4.
			if (cryptoFunction.IndexOf("-sha1-") > 1) {
				suite.hmacAlgorithm = OneTimePasswordAlgorithm.HMAC_ALG_SHA1;
			}
			else if (cryptoFunction.IndexOf("-sha256-") > 1) {
				suite.hmacAlgorithm = OneTimePasswordAlgorithm.HMAC_ALG_SHA256;
			}
			else if (cryptoFunction.IndexOf("-sha512-") > 1) {
				throw new ArgumentException("SHA-512 is not supported by this implementation");
			}
			else {
				throw new ArgumentException("Unknown crypto function for use in OCRA: " + cryptoFunction);
			}
			// The digit count is the text after the last '-', so "hotp-sha256-8" gives 8.
			// Non-numeric text throws FormatException.
			suite.codeDigits = (int) uint.Parse(cryptoFunction.Substring(cryptoFunction.LastIndexOf("-") + 1));
			if (suite.codeDigits > 8) {
				throw new ArgumentException("This HOTP implementation only supports up to 8 digits");
			}

			if (dataInput.StartsWith("c-")) {
				suite.counterLength = 8;
			}

			// Every accepted suite must carry a question, and the question field is always 128
			// bytes whatever the q format states.
			if (dataInput.StartsWith("q") || dataInput.StartsWith("c-q")) {
				suite.questionLength = 128;
			}
			else {
				throw new ArgumentException("Invalid OCRA data input specification: " + dataInput);
			}

			// The 20 bytes here match the length of a SHA-1 digest.
			if (dataInput.IndexOf("-psha1") > 1) {
				suite.passwordLength = 20;
			}

			if (dataInput.IndexOf("-s") > 1) {
				suite.sessionInformationLength = 64;
			}

			if (dataInput.IndexOf("-t") > 1) {
				suite.timeStampLength = 8;
			}

			return suite;
		}

		public override String ToString() {
			return ocraSuite;
		}
	}
}
