/*
 * Computes SHA-256 by collecting every byte written into a memory stream and hashing the whole
 * collection in one framework call when a digest is asked for. After that call the collection is
 * cleared, so the same instance starts a new message.
 */
namespace Talvifen.SoftToken
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// SHA-256 digest. Input is buffered until digest(), which hands it to the framework's
    /// SHA-256 and then resets, as Sha1 does.
    /// </summary>
    public sealed class Sha256 : MessageDigest
    {
        public static readonly int DIGEST_LENGTH = 32;

        /// <summary>
        /// Holds all input since the last digest or reset; nothing is hashed before digest().
        /// </summary>
        private MemoryStream m_input = new MemoryStream();

        internal override void updateInternal(byte[] input, int offset, int length)
        {
            m_input.Write(input, offset, length);
        }

        public override byte[] digest()
        {
            byte[] toReturn;
            using (SHA256 sha = SHA256.Create())
            {
                // GetBuffer returns the stream's backing array, which can be longer than the data,
                // so only the first Length bytes are hashed.
                toReturn = sha.ComputeHash(m_input.GetBuffer(), 0, (int)m_input.Length);
            }
            reset();
            return toReturn;
        }

        public override int digest(byte[] buf, int offset)
        {
            if (offset < 0)
            {
                throw new System.ArgumentException("Negative output offset encountered; "
                                + "the offset into the output buffer cannot be negative");
            }
            // With a 40-byte buffer and offset 10 only 30 bytes remain, fewer than 32, so this
            // throws.
            if (buf == null || (buf.Length - offset) < DIGEST_LENGTH)
            {
                throw new System.ArgumentException("The alloted number of bytes in the "
                                + "output buffer is not enough to store the digest");
            }
            Array.Copy(digest(), 0, buf, offset, DIGEST_LENGTH);
            return DIGEST_LENGTH;
        }

        public override void reset()
        {
            // SetLength(0) empties the stream but keeps its capacity for the next message.
            m_input.SetLength(0);
        }

        public override int getDigestLength()
        {
            return DIGEST_LENGTH;
        }
    }
}
