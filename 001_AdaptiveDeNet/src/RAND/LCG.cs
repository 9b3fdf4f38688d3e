using System.Linq;
using System.Numerics;

namespace AdaptiveDeNet.RAND
{
    public class LCG
    {
        const long a = 1664525;
        const long c = 1013904223;
        const long m = (1L << 32) - 1;
        const long m1 = 1L << 32;
        const long b = a - 1;

        long _prevState;
        long _seed;

        public LCG(long seed)
        {
            _seed = seed;
            _prevState = seed;
        }


        public LCG()
        {
        }
        /// <summary>
        /// Returns next double in the sequence from [0,1). If the previos
        /// state was set by the constructor we return first element of the
        /// sequence.
        /// </summary>
        /// <returns></returns>
        public double NextDouble()
        {
            // Standard LCG step x' = (a*x + c) mod 2^32; the state stays below 2^32 so a*x fits in
            // a long.
            long nextState = (a * _prevState + c) % m1;
            _prevState = nextState;
            // Dividing by 2^32 maps the state into [0,1); for example state 2^31 gives 0.5.
            return (double)nextState / m1;
        }

        
        /// <summary>
        /// Jumps using x_n = a^n*x + c*(a^n - 1)/(a - 1) mod 2^32 with n = iterNum - 1, so the next
        /// NextDouble returns element iterNum counted from the current state.
        /// </summary>
        public void Skip(int iterNum)
        {
            int n = iterNum - 1;
            long m = Lmul(n);
            long ret1, ret2;
            ret1 = (long)((ulong)m * (ulong)_prevState % (ulong)m1);
            // (a^n - 1)/(a - 1) comes from a^n reduced mod (a - 1)*2^32, where the division is
            // exact.
            ret2 = (long)((BigInteger.ModPow(a, n, b * m1) - 1) / b) * c % m1;
            _prevState = (ret1 + ret2) % m1;
        }

        public double[] GetNextSeq(int count)
        {
            double[] ret = new double[count];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = NextDouble();
            }
            return ret;
        }

        public long State
        {
            get { return _prevState; }
            set { _prevState = value; }
        }

        /// <summary>
        /// Computes a^n
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        long Lmul(int exp)
        {
            long p = a;
            long retVal = 1;
            while (exp > 0)
            {
                if (exp % 2 == 1)
                {
                    retVal *= p;
                    retVal %= m1;
                }
                exp /= 2;
                p = (p * p) % m1;
            }
            return retVal;

        }


    }
}
