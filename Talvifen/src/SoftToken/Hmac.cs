/*
 * Computes an HMAC over a MessageDigest. init stores key XOR 0x36 and key XOR 0x5c back to back
 * and primes the digest with the first. update feeds that inner hash, and doFinal hashes the outer
 * pad plus the inner result, then resets for the next message under the same key. init must run
 * before update or doFinal.
 */
using System;

namespace Talvifen.SoftToken
{
    /**
      *	Implementation of HMAC.
      *
      * Named-after/Modeled-off of: http://www.bouncycastle.org/viewcvs_java/index.cgi/trunk/crypto/src/crypto/macs/HMac.java?rev=436
      */
    public abstract class Hmac
    {
        private MessageDigest m_digest;
        private byte[] m_kxorIpad_kxorOpad;
        private int m_blockSize;
        private byte[] m_oneByte;

        internal Hmac(MessageDigest digest, int messageDigestBlockSize)
        {
            this.m_blockSize = messageDigestBlockSize;
            // Twice the block size holds the inner pad in the first half and the outer pad in the
            // second; 64 gives 128 bytes.
            this.m_kxorIpad_kxorOpad = new byte[this.m_blockSize << 1];
            this.m_digest = digest;
        }

        public void init(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentException("The key cannot be null");
            }

            byte[] localKey = key;

            // If the key is longer than the block size, hash it and use the digest instead of the actual key.
            int keyLength = localKey.Length;

            // A key of exactly the block size is used as is; a 100-byte key with SHA-256 shrinks
            // to its 32-byte hash.
            if (keyLength > this.m_blockSize)
            {
                this.m_digest.reset();
                this.m_digest.update(localKey, 0, localKey.Length);

                localKey = this.m_digest.digest();

                keyLength = localKey.Length;
            }

            // Calculate the padded keys
            int i = 0;

            for (; i < keyLength; i++)
            {
                this.m_kxorIpad_kxorOpad[i] = (byte)(localKey[i] ^ (byte)(0x36));
                this.m_kxorIpad_kxorOpad[i + this.m_blockSize] = (byte)(localKey[i] ^ (byte)(0x5c));
            }

            // Past the key's end the key counts as zero bytes, so each pad byte is just the pad
            // constant.
            for (; i < this.m_blockSize; i++)
            {
                this.m_kxorIpad_kxorOpad[i] = (byte)(0x36);
                this.m_kxorIpad_kxorOpad[i + this.m_blockSize] = (byte)(0x5c);
            }

            this.m_digest.reset();

            this.m_digest.update(this.m_kxorIpad_kxorOpad, 0, this.m_blockSize);
        }

        /**
          * Calculate the authentication code.
          */
        public byte[] doFinal()
        {
            // The outer hash reuses m_digest straight after this call, so it relies on digest()
            // leaving the digest ready for new input.
            byte[] tmp = this.m_digest.digest();

            // Calculate H(K XOR OPAD, H(K XOR IPAD, text))
            this.m_digest.update(this.m_kxorIpad_kxorOpad, this.m_blockSize, this.m_blockSize);
            this.m_digest.update(tmp, 0, tmp.Length);

            // Return it.
            byte[] ret = this.m_digest.digest();

            this.reset();

            return ret;
        }

        public void update(byte[] input, int offset, int len)
        {
            this.m_digest.update(input, offset, len);
        }

        public void update(byte input)
        {
            if (this.m_oneByte == null)
            {
                this.m_oneByte = new byte[1];
            }

            this.m_oneByte[0] = input;

            this.m_digest.update(this.m_oneByte, 0, 1);
        }

        public void reset()
        {
            this.m_digest.reset();

            this.m_digest.update(this.m_kxorIpad_kxorOpad, 0, this.m_blockSize);
        }

        public int getMacLength()
        {
            return this.m_digest.getDigestLength();
        }
    }

    public sealed class HmacSha1 : Hmac
    {
        /// <summary>
        /// 64 bytes is the block size of both SHA-1 and SHA-256.
        /// </summary>
        public HmacSha1() : base(new Sha1(), 64) { }
    }

    public sealed class HmacSha256 : Hmac
    {
        public HmacSha256() : base(new Sha256(), 64) { }
    }

}
