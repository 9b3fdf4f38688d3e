namespace AdaptiveDeNet.RAND
{
    /// <summary>
    /// Mersenne Twister with the genrand_* calls used here; MathNet.Numerics generates the
    /// numbers.
    /// </summary>
    public class MersenneTwister
    {
        private MathNet.Numerics.Random.MersenneTwister rand;

        /// <summary>
        /// Only the low 32 bits of the seed are used.
        /// </summary>
        public MersenneTwister(ulong seed)
        {
            rand = new MathNet.Numerics.Random.MersenneTwister((int)seed);
        }

        /// <summary>
        /// Uniform on [0, 1]; MathNet's draw never reaches 1 itself.
        /// </summary>
        public double genrand_real1()
        {
            return rand.NextDouble();
        }

        /// <summary>
        /// Uniform integer in [0, n).
        /// </summary>
        public int genrand_N(int n)
        {
            return rand.Next(n);
        }
    }
}
