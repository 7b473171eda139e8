using System;
using System.Text;

namespace Talvifen.SoftToken
{
  ///////////////////////////////////////////////////////////////////////
  // Implementation of an algorithm for decoding activation codes.
  //
  // This covers checksum, number splitting and packing, key derivation,
  // and HMAC operations.
  ///////////////////////////////////////////////////////////////////////
  public class ActivationCodeDecoder
  {
    // Split a number string into groups with a split character.
    private static string splitWithChar(string code, int charsPerGroup, char splitChar)
    {
      StringBuilder result = new StringBuilder(code.Length + 4);
      // i counts from 1 so a separator follows each full group but never the last character.
      // "0123456789" with groups of 5 becomes "01234-56789".
      for (int i = 1; i <= code.Length; i++)
      {
        result.Append(code[i - 1]);
        if ((i % charsPerGroup == 0) && (i < code.Length))
          result.Append(splitChar);
      }
      return result.ToString();
    }

    // Compute the checksum of a number.
    public static int calcChecksum(ulong num, int digits)
    {
      bool odd = true;
      int total = 0;
      int digit;

      // Count from rightmost digit to leftmost digit.
      while (0 < digits--)
      {
        // Extract the next digit.
        digit = (int)(num % 10);
        num /= 10;

        // Double it if it's an alternating digit.
        if (odd)
        {
          // DOUBLE_DIGITS[d] is the digit sum of 2*d (for example 7 -> 14 -> 5), which gives the
          // Luhn scheme. The rightmost digit is doubled because the check digit will be appended
          // to its right. For 7992739871 over 10 digits, this returns 3.
          digit = DOUBLE_DIGITS[digit];
        }

        total += digit;
        odd = !odd;
      }

      // Picks the digit that makes total plus check digit a multiple of 10, so a total of 70 gives
      // 0, not 10.
      int result = total % 10;
      if (result > 0)
        result = 10 - result;

      return result;
    }

    // Calculate a check code from given data.
    //
    // @param key Key to activate the HMAC operation.
    // @param serialNumber Serial number text string.
    // @return The result check number.
    private static int computeCheckCode(byte[] key, string serialNumber)
    {
      // Convert the serial number to bytes and compute its HMAC.
      byte[] serialNumberBytes = ClientUtils.getUtf8Bytes(ClientUtils.removeAllOccurrencesOf(serialNumber, "-"));
      Hmac hmac = new HmacSha256();
      hmac.init(key);
      hmac.update(serialNumberBytes, 0, serialNumberBytes.Length);
      byte[] mac = hmac.doFinal();

      // Use only the last two bytes.
      return (((mac[mac.Length - 2] & 0x1f) << 8) | (mac[mac.Length - 1] & 0xff));
    }

    // Compute the key derivation function.
    //
    // @param serialNumber Serial number text string.
    // @param activationCodeRandom Bytes of random data from an activation code data structure.
    // @param checkCodeRandom Bytes of random data from a check code data structure.
    // @return The derived key.
    private static byte[] computeKey(string serialNumber, byte[] activationCodeRandom, byte[] checkCodeRandom)
    {
      // Combine the activation code and check code random bytes
      // to form the input salt to the KDF.
      byte[] salt = new byte[activationCodeRandom.Length + checkCodeRandom.Length];
      // Activation bytes come first and check-code bytes second. generateCheckCode and
      // validateCheckCode both go through here, so they get the same salt and therefore the same
      // key.
      Array.Copy(activationCodeRandom, 0, salt, 0, activationCodeRandom.Length);
      Array.Copy(checkCodeRandom, 0, salt, activationCodeRandom.Length, checkCodeRandom.Length);

      // Convert the serial number to bytes.
      byte[] serialNumberBytes = ClientUtils.getUtf8Bytes(ClientUtils.removeAllOccurrencesOf(serialNumber, "-"));

      // Compute the derived key.
      Hmac prf = new HmacSha256();
      Pbkdf2 pbkdf = new Pbkdf2();
      pbkdf.setPrf(prf);
      byte[] derivedKey = pbkdf.kdf(
          salt, serialNumberBytes,
          ActivationCodeDecoder.KEY_DERIVATION_ITERATIONS,
          ActivationCodeDecoder.DERIVED_KEY_LENGTH);
      return derivedKey;
    }

    // Decode an activation code.
    //
    // @param code Activation code printed on the authenticator card.
    // @return Activation code with decoded data.
    public static ActivationCode decodeActivationCode(string code)
    {
      // Decode the number encoded into the activation code chars.
      ulong num = validateNumberWithCheckCode(code, ACTIVATION_CODE_LENGTH);

      // Extract bytes encoded into the activation code, most significant byte first.
      byte[] bytes = new byte[ACTIVATION_CODE_RANDOM_BYTE_LENGTH];
      // Fills the bytes from the last one backwards, so the last byte holds the lowest 8 bits. A
      // 15-digit value is below 2^50, so the first byte is at most 3.
      for (int i = bytes.Length - 1; i >= 0; i--)
      {
        bytes[i] = (byte)(num & 0xff);
        num >>= 8;
      }

      // Create the activation code with decoded data.
      ActivationCode activationCode = new ActivationCode();
      activationCode.Code = code;
      // The lowest byte carries the policy: bit 0 is the PIN flag and bit 1 is the OTP length. It
      // also stays in RandomData and feeds the key salt.
      byte policyByte = bytes[bytes.Length - 1];
      if ((policyByte & POLICY_PIN_MASK) == POLICY_PIN_REQUIRED)
        activationCode.RequirePin = true;
      if ((policyByte & POLICY_OTP_LENGTH_MASK) == POLICY_OTP_LENGTH_8)
      {
        activationCode.NumOtpDigits = 8;
      }
      else if ((policyByte & POLICY_OTP_LENGTH_MASK) == POLICY_OTP_LENGTH_6)
      {
        activationCode.NumOtpDigits = 6;
      }
      else
      {
        throw new ArgumentException("'" + code + "' is not a valid activation code; invalid OTP length specified");
      }
      activationCode.RandomData = bytes;
      return activationCode;
    }

    // Accept a number string with an appended check code digit.
    // Validate the appended digit versus the computed checksum of the number.
    //
    // @param toValidate Number string to validate versus the included check digit.
    // @param expectedLength Expected number of digits in the string.
    // @return The validated number, not including the check digit.
    private static ulong validateNumberWithCheckCode(string toValidate, int expectedLength)
    {
      // Validate the length of the number string.
      toValidate = ClientUtils.removeAllOccurrencesOf(toValidate, "-");
      // Dashes are removed first, so grouped input such as "12345-67890" is counted by digits
      // only.
      if (toValidate.Length != expectedLength)
        throw new ArgumentException("Given code does not have the correct number of digits");

      // Split the number string from the check code.
      string code = toValidate.Substring(0, toValidate.Length - 1);
      // This is still a character code here. It becomes a digit value only after the range check.
      int checkDigit = toValidate[toValidate.Length - 1];
      if ('0' <= checkDigit && checkDigit <= '9')
      {
        checkDigit -= '0';
      }
      else
      {
        throw new ArgumentException("'" + (char)checkDigit + "' is not a valid check digit");
      }

      // Convert to a number.
      ulong result;
      try
      {
        result = ulong.Parse(code);
      }
      catch (Exception)
      {
        throw new ArgumentException("'" + toValidate + "' is not a valid code; it is not a number");
      }

      // Compute the checksum and compare.
      int checksum = ActivationCodeDecoder.calcChecksum(result, expectedLength - 1);
      if (checkDigit != checksum)
        throw new ArgumentException("'" + toValidate + "' is not a valid code; the check digit is incorrect");
      return result;
    }

    // Validate a serial number string.
    public static void validateSerialNumber(string serialNumber)
    {
      validateNumberWithCheckCode(serialNumber, ActivationCodeDecoder.SERNUM_LENGTH);
    }

    // Generate a check code.
    //
    // Generate a check code for the given serial number and activation code
    // combination.
    //
    // @param serialNumber Serial number printed on the authenticator card.
    // @param activationCode Activation code printed on the card.
    // @return Check code with derived key.
    public static CheckCode generateCheckCode(string serialNumber, ActivationCode activationCode)
    {
      // Buffer for the random data.
      byte[] randomData = new byte[CHECK_CODE_RANDOM_BYTE_LENGTH];

      // The while loop below retries with new random data whenever the
      // combined number reaches the maximum check code value.
      ulong num;
      byte[] key;
      uint checkNumber;
      RandomGenerator rng = new RandomGenerator();
      int j;
      do
      {
        // Generate the random bytes.
        rng.nextBytes(randomData);

        // Compute the derived key.
        key = ActivationCodeDecoder.computeKey(
            serialNumber, activationCode.RandomData, randomData);

        // Calculate the check code.
        checkNumber = (uint)ActivationCodeDecoder.computeCheckCode(key, serialNumber);

        // Append the random bytes to the check code.
        num = checkNumber;
        // Packs the value as checkNumber * 65536 plus the two random bytes, most significant byte
        // first. decodeCheckCode undoes this in reverse order.
        for (j = 0; j < randomData.Length; j++)
          num = (num << 8) | (byte)(randomData[j] & 0xff);
      } while (num >= CHECK_CODE_MAX_VALUE);  // See above.

      // Create check code structure.
      CheckCode result = new CheckCode();
      result.RandomData = randomData;
      result.CheckNumber = (int)checkNumber;
      result.Key = key;

      // Add a sum digit to the number and split the
      // result into character groups.
      int checksum = ActivationCodeDecoder.calcChecksum(num, ActivationCodeDecoder.CHECK_CODE_LENGTH - 1);
      // num is below CHECK_CODE_MAX_VALUE, so it has at most 9 digits and the string has at most
      // 10. Left-padding with zeros keeps the check digit valid, because calcChecksum already
      // counted the missing leading digits as 0, and DOUBLE_DIGITS[0] is 0.
      string codeString = num.ToString() + checksum;
      while (codeString.Length < ActivationCodeDecoder.CHECK_CODE_LENGTH)
        codeString = "0" + codeString;
      result.CheckCodeString = splitWithChar(codeString, CHECK_CODE_GROUP_LENGTH, '-');

      return result;
    }

    // Decode a check code.
    //
    // Decode the number encoded into the check code chars.
    //
    // @param code Check code authenticator card.
    // @return Check code with decoded data.
    public static CheckCode decodeCheckCode(string code)
    {
      // Extract whole number value with checksum validation.
      ulong num = validateNumberWithCheckCode(code, CHECK_CODE_LENGTH);

      // Extract bytes encoded into the check code number.
      byte[] randomData = new byte[CHECK_CODE_RANDOM_BYTE_LENGTH];
      for (int i = randomData.Length - 1; i >= 0; i--)
      {
        randomData[i] = (byte)(num & 0xff);
        num >>= 8;
      }

      // Extract the remaining actual check code.
      int checkNumber = (int)(num & 0x7fffffff);

      // Create the check code structure.
      return new CheckCode()
      {
        CheckCodeString = code,
        RandomData = randomData,
        CheckNumber = checkNumber
      };
    }

    // Validate a check code against an activation code and serial number.
    //
    // @param serialNumber Serial number printed on the authenticator card.
    // @param activationCode Activation code printed on the card.
    // @param checkCode Check code input by user.
    // @return Calculated derived key.
    public static byte[] validateCheckCode(string serialNumber, ActivationCode activationCode, CheckCode checkCode)
    {
      // This generates a mathmatically dependent key and check code for the serial number,
      // activation code, and random data provided.
      byte[] key = ActivationCodeDecoder.computeKey(
        serialNumber, activationCode.RandomData, checkCode.RandomData);
      // Only the same serial number, activation random data and check-code random data reproduce
      // this check number, because the key depends on all three.
      int kcheck = ActivationCodeDecoder.computeCheckCode(key, serialNumber);

      // Validate that an equivalent check code was calculated from the validation process.
      if (kcheck == checkCode.CheckNumber)
        return key;

      throw new ArgumentException("The serial number, activation code, and check code do not match");
    }

    ///////////////////////////////////////////////////////////////////////
    // Internal API constants.
    ///////////////////////////////////////////////////////////////////////

    private static readonly int POLICY_PIN_OPTIONAL = 0;
    private static readonly int POLICY_PIN_REQUIRED = 1;
    private static readonly int POLICY_PIN_MASK = POLICY_PIN_REQUIRED;

    private static readonly int POLICY_OTP_LENGTH_6 = 0;
    private static readonly int POLICY_OTP_LENGTH_8 = 2;
    private static readonly int POLICY_OTP_LENGTH_MASK = 2;

    /// <summary>
    /// 15 digits of data followed by one check digit.
    /// </summary>
    private static readonly int ACTIVATION_CODE_LENGTH = 16;
    private static readonly int ACTIVATION_CODE_RANDOM_BYTE_LENGTH = 7;

    private static readonly int CHECK_CODE_LENGTH = 10;
    private static readonly int CHECK_CODE_GROUP_LENGTH = 5;
    private static readonly int CHECK_CODE_RANDOM_BYTE_LENGTH = 2;

    /// <summary>
    /// Keeps the packed number to 9 digits, so with its check digit it fills CHECK_CODE_LENGTH.
    /// </summary>
    private static readonly ulong CHECK_CODE_MAX_VALUE = 1000000000;

    /// <summary>
    /// Includes the trailing check digit.
    /// </summary>
    private static readonly int SERNUM_LENGTH = 10;

    //	Number of iterations used by the key derivation function.
    private static readonly int KEY_DERIVATION_ITERATIONS = 8;

    //	Length in bytes of the derived key.
    private static readonly int DERIVED_KEY_LENGTH = 16;

    // Doubling of alternating digits for the checksum algorithm.
    private static readonly int[] DOUBLE_DIGITS = { 0, 2, 4, 6, 8, 1, 3, 5, 7, 9 };
  }
}
