namespace Talvifen.SoftToken
{
    using System;
    using System.Text;

    /// <summary>
    /// Byte, word and string helpers shared by the digests, the random generator and the
    /// activation code decoder. Words are read and written big-endian.
    /// </summary>
    internal static class ClientUtils
    {
        public static string removeAllOccurrencesOf(string source, string toRemove)
        {
            return source.Replace(toRemove, "");
        }

        public static byte[] getUtf8Bytes(string source)
        {
            return Encoding.UTF8.GetBytes(source);
        }

        public static int compressBytesToInt(byte[] src, int offset)
        {
            return (src[offset] << 24) | (src[offset + 1] << 16) | (src[offset + 2] << 8) | src[offset + 3];
        }

        public static void compressBytesToInts(byte[] src, int srcOffset, uint[] dst, int dstOffset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                dst[dstOffset + i] = (uint)compressBytesToInt(src, srcOffset + 4 * i);
            }
        }

        public static void spreadIntsToBytes(uint[] src, byte[] dst, int offset)
        {
            for (int i = 0; i < src.Length; i++)
            {
                dst[offset++] = (byte)(src[i] >> 24);
                dst[offset++] = (byte)(src[i] >> 16);
                dst[offset++] = (byte)(src[i] >> 8);
                dst[offset++] = (byte)src[i];
            }
        }

        /// <summary>
        /// A length of -1 clears from offset to the end of the array.
        /// </summary>
        public static void zeroFill(byte[] array, int offset, int length)
        {
            Array.Clear(array, offset, length == -1 ? array.Length - offset : length);
        }

        public static void zeroFill(uint[] array, int offset, int length)
        {
            Array.Clear(array, offset, length == -1 ? array.Length - offset : length);
        }
    }
}
