namespace Talvifen.SoftToken
{
    using System;
    using System.Text;
    using System.Security.Cryptography;

    /// <summary>
    /// Hex helpers. Encoding produces upper case, and decoding accepts either case.
    /// </summary>
    public class ServerUtils
    {
        // holds the upper-case hex-encoding chars
        public static readonly char[] HEX_CHAR_ENCODING = 
                                        new char[] {'0', '1', '2', '3', '4', '5', '6', '7',
                                                    '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

        /// <summary>
        /// Each byte becomes two characters, high nibble first, e.g. 0x3C gives "3C". An empty
        /// array gives an empty string, and null throws on the Length access.
        /// </summary>
        public static string hexEncode(byte[] toEncode)
        {
            // Exactly two characters per byte.
            StringBuilder sb = new StringBuilder(toEncode.Length << 1);

            for (int i = 0; i < toEncode.Length; ++i)
            {
                byte valueAtIndex = toEncode[i];

                // obtain the first hex-encoding character
                char msb = HEX_CHAR_ENCODING[(valueAtIndex & 0xF0) >> 4];
                // obtain the second hex-encoding character
                char lsb = HEX_CHAR_ENCODING[valueAtIndex & 0x0F];

                // get 2 chars encoding
                sb.Append(msb);
                sb.Append(lsb);
            }
            return sb.ToString();
        }


        // ================================================================================
        //                                  Hex Decoding 
        // ================================================================================
        /// <summary>
        /// Given a hex-encoded string, hexDecodes the string by taking 2 characters
        /// at a time and converting those chars into a byte. Each of the 2
        /// characters is a nibble (4 bits).
        /// 
        /// e.g.
        /// 'A8' is 10101000
        /// '0F' is 00001111
        /// 
        /// returns null if hexString == null
        /// // length of hexString must be an even number
        /// // hexString must contain only valid hexadecimal digits; mix of lower- and upper-case ok
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] hexDecode(String hexString)
        {
            if (hexString == null)
            {
                return null;
            }
            if (hexString.Length % 2 != 0)
            {
                throw new System.ArgumentException("The length of 'hexString' must be an even number");
            }

            // Two characters per byte, e.g. "0Fa8" gives { 0x0F, 0xA8 }. An empty string gives an
            // empty array.
            int finaloutputByteLength = hexString.Length / 2;
            byte[] toReturn = new byte[finaloutputByteLength];
            byte msb;
            byte lsb;
            int hexStringIndex = 0;
            for (int toReturnIndex = 0; toReturnIndex < finaloutputByteLength; ++toReturnIndex)
            {
                msb = ServerUtils.hexDigitToByte(hexString[hexStringIndex]);
                lsb = ServerUtils.hexDigitToByte(hexString[hexStringIndex + 1]);

                toReturn[toReturnIndex] = (byte)((msb << 4) | lsb);
                hexStringIndex += 2;
            }
            return toReturn;
        }

        /// <summary>
        /// Maps one hex digit to 0..15. Any other character throws ArgumentException.
        /// </summary>
        public static byte hexDigitToByte(char c)
        {
            if ((('0' <= c) && (c <= '9')))
            {
                return (byte)(c - '0');
            }
            if ((('a' <= c) && (c <= 'f')))
            {
                return (byte)((c - 'a') + 10);
            }
            if ((('A' <= c) && (c <= 'F')))
            {
                return (byte)((c - 'A') + 10);
            }
            throw new System.ArgumentException("'hexString' must contain only hexadecimal digits - "
                                + "[0..9],[a..f],[A..F]; found - '" + c);
        }    
    }



}
