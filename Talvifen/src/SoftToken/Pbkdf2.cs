/*
 * Derives a key with PBKDF2. kdf keys the PRF once with the password and fills the output from
 * consecutive blocks F(P, S, c, i). Each block XORs c chained MAC outputs seeded with the salt and
 * the block index. The PRF defaults to HmacSha1 unless setPrf was called before kdf.
 */
using System;

namespace Talvifen.SoftToken
{
    public class Pbkdf2
    {
        private Hmac m_prf;

        public Pbkdf2()
        {
        }

        public void setPrf(Hmac prf)
        {
            m_prf = prf;
        }

        public byte[] kdf(byte[] P, byte[] S, int c, int dkLen)
        {

            // A dkLen of 0 gives l = 1 and r = 0 and returns an empty array; a negative dkLen
            // throws when the array is allocated.
            if (dkLen > 10000)
            {
                throw new ArgumentException("Too much data requested from KDF");
            }

            if (m_prf == null)
            {
                m_prf = new HmacSha1();
            }

            int hLen = m_prf.getMacLength();
            // With hLen 20 and dkLen 50, l = 49/20 + 1 = 3 and r = 50 - 40 = 10, so blocks 1 and 2
            // copy 20 bytes each and block 3 copies 10.
            int l = (dkLen - 1) / hLen + 1;
            int r = dkLen - (l - 1) * hLen;

            byte[] derivedKey = new byte[dkLen];
            int doffset = 0;

            this.m_prf.init(P);

            for (int i = 1; i <= l; i++)
            {
                byte[] T = F(P, S, c, i);
                if (i == l)
                {
                    Array.Copy(T, 0, derivedKey, doffset, r);
                }
                else
                {
                    Array.Copy(T, 0, derivedKey, doffset, T.Length);
                }
                doffset += hLen;
            }

            return derivedKey;
        }

        private byte[] F(byte[] P, byte[] S, int c, int i)
        {

            m_prf.update(S, 0, S.Length);
            for (int j = 3; j >= 0; j--)
            {
                // Emits i as four big-endian bytes, so i = 1 gives 00 00 00 01.
                byte b = (byte)(((int)((uint)i >> (j << 3))) & 0xff);
                m_prf.update(b);
            }

            byte[] result = m_prf.doFinal();

            byte[] u = result;

            // With c of 1 or less the loop is skipped and the block is U1 alone.
            for (int round = 2; round <= c; round++)
            {

                m_prf.update(u, 0, u.Length);
                u = m_prf.doFinal();

                // F = U1 (ex) U2 (ex) ... (ex) Uc
                for (int j = 0; j < result.Length; j++)
                {
                    result[j] ^= u[j];
                }
            }

            return result;
        }
    }
}
