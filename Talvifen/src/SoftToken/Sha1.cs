/*
 * Computes SHA-1 incrementally. updateInternal accepts input in chunks of any size, and digest
 * pads the message, emits the 20-byte hash and resets for the next message. Partial input waits in
 * m_buffer until 64 bytes are available, and each full block goes through processBlock, which
 * mixes it into the five chaining words in m_h using the 16-word rolling schedule m_w. m_length
 * counts the bytes since the last reset, and its low six bits tell how much of m_buffer is filled,
 * so each instance hashes one message at a time.
 */
namespace Talvifen.SoftToken
{
    using System;


    public sealed class Sha1 : MessageDigest
    {
        //
        // DIGEST_LENGTH (specific to SHA1)
        //
        public static readonly int DIGEST_LENGTH = 20;

        //
        // private fields
        //
        private byte[] m_buffer;
        /// <summary>
        /// Total input bytes since the last reset; calculateDigest turns this into a bit count in
        /// place.
        /// </summary>
        private long m_length;
        /// <summary>
        /// The five 32-bit chaining words that become the hash.
        /// </summary>
        private uint[] m_h;
        /// <summary>
        /// The message schedule, reused as a 16-word ring for every block.
        /// </summary>
        private uint[] m_w;

        public Sha1()
        {
            m_buffer = new byte[64];
            m_h = new uint[5];
            m_w = new uint[16];

            // The arrays must exist before reset writes the initial chaining values into them.
            reset();
        }

        //
        // methods for inheriting from the MessageDigest class
        //
        internal override void updateInternal(byte[] input, int offset, int length)
        {
            // Bytes already waiting in m_buffer, that is, m_length mod 64.
            int available = (int)(m_length & 0x3f);

            m_length += length;

            // Tops up the partial block first. For example, with 70 bytes seen so far (6 buffered)
            // and 100 new bytes, 58 bytes complete the block and 42 remain; 170 & 63 = 42, which
            // matches the bytes left in the buffer.
            if (available != 0)
            {
                int copiedByteCount = 64 - available;
                // Not enough input to fill the buffer, so it is appended and the method waits for
                // more. When the input exactly completes the block, the block is processed below
                // and nothing is left over.
                if (copiedByteCount > length)
                {
                    Array.Copy(input, offset, m_buffer, available, length);
                    available = copiedByteCount = 0;
                    return;
                }

                Array.Copy(input, offset, m_buffer, available, copiedByteCount);
                processBlock(m_h, m_w, m_buffer, 0);
                offset += copiedByteCount;
                length -= copiedByteCount;
                copiedByteCount = 0;
            }

            // Whole 64-byte blocks are hashed straight from the caller's array, without copying.
            int blockCount = length >> 6;

            //
            // process block by block
            // (a block is 64-bytes long)
            //
            while (--blockCount >= 0)
            {
                processBlock(m_h, m_w, input, offset);
                offset += 64;
            }

            // The remaining bytes (length mod 64) start a new partial block at the front of
            // m_buffer.
            Array.Copy(input, offset, m_buffer, 0, length & 0x3f);
            available = 0;
            blockCount = 0;
            offset = 0;
            length = 0;
        }

        public override byte[] digest()
        {
            calculateDigest();

            byte[] toReturn = new byte[DIGEST_LENGTH];
            // Writes the five words as 20 output bytes, then resets so the instance can hash a new
            // message.
            ClientUtils.spreadIntsToBytes(m_h, toReturn, 0);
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
            // A null buffer, or one with fewer than 20 bytes after offset, is rejected here before
            // any state changes.
            if (buf == null || (buf.Length - offset) < DIGEST_LENGTH)
            {
                throw new System.ArgumentException("The alloted number of bytes in the "
                                + "output buffer is not enough to store the digest");
            }

            calculateDigest();

            ClientUtils.spreadIntsToBytes(m_h, buf, offset);
            reset();
            return DIGEST_LENGTH;
        }

        public override void reset()
        {
            ClientUtils.zeroFill(m_buffer, 0, -1);
            m_length = 0;
            // The standard SHA-1 initial hash values.
            m_h[0] = 0x67452301;
            m_h[1] = 0xefcdab89;
            m_h[2] = 0x98badcfe;
            m_h[3] = 0x10325476;
            m_h[4] = 0xc3d2e1f0;
            ClientUtils.zeroFill(m_w, 0, m_w.Length);
        }

        public override int getDigestLength()
        {
            return DIGEST_LENGTH;
        }


        //
        // private helper methods
        //
        private void calculateDigest()
        {
            // Pads the message: a 0x80 byte after the data, then zeros, then the 64-bit bit length
            // in the last eight bytes.
            int available = (int)(m_length & 0x3f);
            m_buffer[available++] = (byte)128;

            // The 0x80 marker has gone past byte 56, so the length no longer fits. This block is
            // finished with zeros and the length goes into an extra padding block. For example, 60
            // buffered bytes give available 61 and force a second block, while 55 bytes give 56
            // and fit in one.
            if (available > 56)
            {
                ClientUtils.zeroFill(m_buffer, available, 64 - available);
                processBlock(m_h, m_w, m_buffer, 0);
                available = 0;
            }

            ClientUtils.zeroFill(m_buffer, available, 56 - available);
            available = 0;
            // Converts bytes to bits and also writes the result back into m_length; both digest
            // overloads reset right after, so this count is never reused.
            long length = m_length <<= 3;

            //
            // save length, copying most significant byte first
            //
            m_buffer[56] = ((byte)(length >> 56));
            m_buffer[57] = ((byte)(length >> 48));
            m_buffer[58] = ((byte)(length >> 40));
            m_buffer[59] = ((byte)(length >> 32));
            m_buffer[60] = ((byte)(length >> 24));
            m_buffer[61] = ((byte)(length >> 16));
            m_buffer[62] = ((byte)(length >> 8));
            m_buffer[63] = ((byte)length);

            length = 0;
            processBlock(m_h, m_w, m_buffer, 0);
        }

        private static readonly uint K0 = 0x5a827999;         // Integer(Floor(Sqrt(2) * 2^30))
        private static readonly uint K1 = 0x6ed9eba1;         // Integer(Floor(Sqrt(3) * 2^30))
        private static readonly uint K2 = 0x8f1bbcdc;         // Integer(Floor(Sqrt(5) * 2^30))
        private static readonly uint K3 = 0xca62c1d6;        // Integer(Floor(Sqrt(10) * 2^30))

        private static void processBlock(uint[] h, uint[] w, byte[] input, int offset)
        {
            //
            // first 16 are stored in big-endian order
            //
            uint a = h[0];
            uint b = h[1];
            uint c = h[2];
            uint d = h[3];
            uint e = h[4];

            // With null input, the schedule already in w is used as it stands.
            if (input != null)
            {
                ClientUtils.compressBytesToInts(input, offset, w, 0, w.Length);
            }

            uint t;
            uint index = 0;

            //
            // for the first 16 (0 - 15)
            //
            for (; index < 16; index++)
            {
                // Rounds 0-19 use the choice function. C# binds & tighter than ^, so this reads (b
                // & c) ^ (~b & d). All uint additions wrap modulo 2^32 in the default unchecked
                // context.
                t = ROTL(5, a) + (b & c ^ ~b & d) + e + K0 + w[index];
                e = d;
                d = c;
                c = ROTL(30, b);
                b = a;
                a = t;
            }

            //
            // for the next 4 (16 - 19)
            //
            for (; index < 20; index++)
            {
                // In the ring w, the masks pick the words at rounds i-3, i-8, i-14 and i-16, and
                // the new word replaces the one from i-16, which is no longer needed.
                w[index & 15] = ROTL(1, w[(index + 13) & 15] ^ w[(index + 8) & 15] ^ w[(index + 2) & 15] ^ w[index & 15]);
                t = ROTL(5, a) + (b & c ^ ~b & d) + e + K0 + w[index & 15];
                e = d;
                d = c;
                c = ROTL(30, b);
                b = a;
                a = t;
            }

            //
            // for the next 20 (20 - 39)
            //
            for (; index < 40; index++)
            {
                w[index & 15] = ROTL(1, w[(index + 13) & 15] ^ w[(index + 8) & 15] ^ w[(index + 2) & 15] ^ w[index & 15]);
                // Rounds 20-39 use the parity function b ^ c ^ d; rounds 60-79 reuse it with
                // constant K3.
                t = ROTL(5, a) + (b ^ c ^ d) + e + K1 + w[index & 15];
                e = d;
                d = c;
                c = ROTL(30, b);
                b = a;
                a = t;
            }

            //
            // for the next 20 (40 - 59)
            //
            for (; index < 60; index++)
            {
                w[index & 15] = ROTL(1, w[(index + 13) & 15] ^ w[(index + 8) & 15] ^ w[(index + 2) & 15] ^ w[index & 15]);
                // The majority function: each bit takes the value held by at least two of b, c and
                // d.
                t = ROTL(5, a) + (b & c ^ b & d ^ c & d) + e + K2 + w[index & 15];
                e = d;
                d = c;
                c = ROTL(30, b);
                b = a;
                a = t;
            }

            //
            // for the final 20 (60 - 79)
            //
            for (; index < 80; index++)
            {
                w[index & 15] = ROTL(1, w[(index + 13) & 15] ^ w[(index + 8) & 15] ^ w[(index + 2) & 15] ^ w[index & 15]);
                t = ROTL(5, a) + (b ^ c ^ d) + e + K3 + w[index & 15];
                e = d;
                d = c;
                c = ROTL(30, b);
                b = a;
                a = t;
            }

            // Adds the block's result into the running hash, so the next block starts from it.
            h[0] += a;
            h[1] += b;
            h[2] += c;
            h[3] += d;
            h[4] += e;
        }

        private static uint ROTL(int n, uint x)
        {
            // Rotates left by n bits. Here n is only ever 1, 5 or 30, and the uint right shift
            // fills with zeros.
            return ((x << n) | (x >> (32 - n)));
        }
    }
}
