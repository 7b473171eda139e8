using System.Security.Cryptography;

namespace Talvifen.SoftToken
{
    /// <summary>
    /// Draws random bytes and integers from the platform cryptographic generator.
    /// </summary>
    public sealed class RandomGenerator
    {
        byte[] m_intHolder;
        private RandomNumberGenerator m_rng;

        public RandomGenerator()
        {
            this.m_rng = RandomNumberGenerator.Create();
        }

        public void nextBytes(byte[] destBuffer)
        {
            this.m_rng.GetBytes(destBuffer);
        }

        public int nextInt(int n)
        {
            // A range of at most one value returns 0 without drawing bytes, and so does any
            // negative n.
            if (n <= 1)
            {
                return 0;
            }

            int mask;
            int result;

            // The lock guards the shared four-byte buffer so that concurrent callers do not
            // overwrite each other's draw.
            lock (this.m_rng)
            {
                if (this.m_intHolder == null) {
                    this.m_intHolder = new byte[4];
                }

                mask = 0;

                // Build a mask covering all significant bits of n - 1.
                // LOOP INVARIANT: (mask >= n - 1) &&
                //	for i in [1, 32]: (mask & (1<<(32-i))) == 0 || (1<<(32-i))-1 >= n - 1
                // A long, so it can pass a bound above 2^30 without overflowing.
                long scoot = 1;

                // Example: n = 10 gives mask 15 (binary 1111), the smallest all-ones value that is
                // at least n - 1.
                while (scoot < n)
                {
                    scoot <<= 1;

                    mask <<= 1;
                    mask |= 1;
                }

                // Masked values above n - 1 are drawn again rather than reduced modulo n, which
                // keeps every result in [0, n) equally likely; fewer than half of all draws are
                // rejected.
                this.m_rng.GetBytes(this.m_intHolder);

                result = ClientUtils.compressBytesToInt(this.m_intHolder, 0) & mask;

                // If the number is >= n, try try try again.
                // POST LOOP ASSERT: (result & (n | ALL_BITS_TO_RIGHT_OF_N_EXCLUSIVE)) == 0 &&
                //		for i in [1, 32]: (result & (1<<(32-i))) == 0 || (1<<(32-i))-1 >= n - 1
                while (result >= n) {
                    this.m_rng.GetBytes(this.m_intHolder);

                    result = ClientUtils.compressBytesToInt(this.m_intHolder, 0) & mask;
                }
            }

            return result;
        }
    }
}
