using System;

namespace Talvifen.SoftToken
{
    /// <summary>
    /// This is the Core interface to all the message digest algorithms.
    /// </summary>
    public abstract class MessageDigest
    {
        // to avoid new byte[1] everytime
        private byte[] m_oneByte;

        /// <summary>
        /// Only types in this assembly can derive from this class.
        /// </summary>
        internal MessageDigest() { }

        /// <summary>
        /// Resets the digest for further use.
        /// </summary>
        public abstract void reset();

        /// <summary>
        /// Updates the digest using the specified array of bytes.
        /// </summary>
        /// <param name="input"> the array of bytes. </param>
        public void update(byte[] input)
        {
            // A null or empty array leaves the digest state unchanged.
            if (input == null || input.Length == 0)
            {
                return;
            }
            else
            {
                updateInternal(input, 0, input.Length);
            }
        }

        /// <summary>
        /// Updates the digest using the specified array of bytes, starting
        /// at the specified offset.
        /// </summary>
        /// <param name="input"> the array of bytes. </param>
        /// <param name="offset"> the offset to start from in the array of bytes. </param>
        /// <param name="length"> the number of bytes to use, starting at offset. </param>
        public void update(byte[] input, int offset, int length)
        {
            // A null array or zero length returns before the range checks, so offset is not
            // validated in that case.
            if ((input == null) || (length == 0))
            {
                return;
            }
            // The sum check catches int overflow. For example, offset 10 with length int.MaxValue
            // wraps to a negative value.
            if (offset < 0 || offset > input.Length
                            || length < 0 || (offset + length) < 0
                            || (offset + length) > input.Length)
            {
                throw new IndexOutOfRangeException();
            }
            updateInternal(input, offset, length);
        }

        /// <summary>
        /// Updates the digest using the specified byte.
        /// </summary>
        /// <param name="input"> the byte to use for the update. </param>
        public void update(byte input)
        {
            // One buffer is allocated lazily and reused for every single-byte update on this
            // instance.
            if (m_oneByte == null)
                m_oneByte = new byte[1];
            m_oneByte[0] = input;
            updateInternal(m_oneByte, 0, 1);
        }

        /// <summary>
        /// The public overloads only pass non-empty ranges that lie inside the array.
        /// </summary>
        internal abstract void updateInternal(byte[] input, int offset, int length);

        /// <summary>
        /// Computes the final digest.
        /// </summary>
        /// <returns> the message digest. </returns>
        public abstract byte[] digest();

        /// <summary>
        /// Computes the final digest.
        /// </summary>
        /// <param name="buf"> output buffer for the computed digest </param>
        /// <param name="offset"> offset into the output buffer to begin storing the digest </param>
        /// <returns> number of bytes placed into the output buffer </returns>
        public abstract int digest(byte[] buf, int offset);

        /// <summary>
        /// Returns the length of the digest in bytes.
        /// </summary>
        /// <returns> the length of the digest in bytes.</returns>
        public abstract int getDigestLength();
    }
}
