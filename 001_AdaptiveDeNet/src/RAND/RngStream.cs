using System;

namespace AdaptiveDeNet.RAND
{
    /// <summary>
    /// L'Ecuyer's MRG32k3a generator split into streams. Each new instance takes the next stream
    /// of the package, 2^127 steps past the one made before it, so generators made by different
    /// threads never overlap. As a System.Random it hands its own numbers to callers such as
    /// MathNet's distributions.
    /// </summary>
    public class RngStream : Random
    {
        private const long m1 = 4294967087;
        private const long m2 = 4294944443;
        private const long a12 = 1403580;
        private const long a13n = 810728;
        private const long a21 = 527612;
        private const long a23n = 1370589;
        private const double norm = 1.0 / (m1 + 1);

        /// <summary>
        /// The two recurrences as 3x3 matrices on (x[n-3], x[n-2], x[n-1]), raised to 2^127.
        /// </summary>
        private static readonly long[,] A1p127 = Power2(new long[,] { { 0, 1, 0 }, { 0, 0, 1 }, { m1 - a13n, a12, 0 } }, 127, m1);
        private static readonly long[,] A2p127 = Power2(new long[,] { { 0, 1, 0 }, { 0, 0, 1 }, { m2 - a23n, 0, a21 } }, 127, m2);

        private static readonly object locker = new object();
        private static long[] nextSeed = { 12345, 12345, 12345, 12345, 12345, 12345 };

        /// <summary>
        /// x[n-3], x[n-2], x[n-1] of the first component, then the same of the second.
        /// </summary>
        private long[] state = new long[6];

        public RngStream()
        {
            lock (locker)
            {
                Array.Copy(nextSeed, state, 6);
                long[] first = MatVec(A1p127, nextSeed, 0, m1);
                long[] second = MatVec(A2p127, nextSeed, 3, m2);
                Array.Copy(first, 0, nextSeed, 0, 3);
                Array.Copy(second, 0, nextSeed, 3, 3);
            }
        }

        /// <summary>
        /// The next new RngStream starts at these six values; the first three must lie below m1,
        /// the last three below m2, and neither three may be all zero.
        /// </summary>
        public static void setPackageSeed(long[] seed)
        {
            lock (locker)
            {
                Array.Copy(seed, nextSeed, 6);
            }
        }

        /// <summary>
        /// Uniform on (0, 1).
        /// </summary>
        public double randU01()
        {
            long p1 = (a12 * state[1] - a13n * state[0]) % m1;
            if (p1 < 0) p1 += m1;
            state[0] = state[1]; state[1] = state[2]; state[2] = p1;

            long p2 = (a21 * state[5] - a23n * state[3]) % m2;
            if (p2 < 0) p2 += m2;
            state[3] = state[4]; state[4] = state[5]; state[5] = p2;

            return (p1 > p2) ? (p1 - p2) * norm : (p1 - p2 + m1) * norm;
        }

        /// <summary>
        /// Uniform integer on i..j, both ends included.
        /// </summary>
        public int randInt(int i, int j)
        {
            return i + (int)((j - i + 1.0) * randU01());
        }

        public override double NextDouble()
        {
            return randU01();
        }

        public override int Next(int n)
        {
            return randInt(0, n - 1);
        }

        private static long[] MatVec(long[,] A, long[] v, int offset, long m)
        {
            long[] result = new long[3];
            for (int i = 0; i < 3; i++)
            {
                for (int k = 0; k < 3; k++)
                {
                    result[i] = (result[i] + MulMod(A[i, k], v[offset + k], m)) % m;
                }
            }
            return result;
        }

        /// <summary>
        /// A^(2^e) mod m by squaring e times.
        /// </summary>
        private static long[,] Power2(long[,] A, int e, long m)
        {
            for (int s = 0; s < e; s++)
            {
                long[,] B = new long[3, 3];
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            B[i, j] = (B[i, j] + MulMod(A[i, k], A[k, j], m)) % m;
                        }
                    }
                }
                A = B;
            }
            return A;
        }

        private static long MulMod(long a, long b, long m)
        {
            return (long)((ulong)a * (ulong)b % (ulong)m);
        }
    }
}
