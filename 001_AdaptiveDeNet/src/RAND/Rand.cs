/*
 * Routes Random's NextDouble and Next(int) to a MersenneTwister seeded from clock ticks, from a
 * given seed, or taken from another Rand. Random members not overridden here keep the base
 * generator.
 */
using System;

namespace AdaptiveDeNet.RAND
{
    /// <summary>
    /// Generic random number generator. Expands the native C# random number generator
    /// </summary>
    public class Rand : Random
    {
        private MersenneTwister rand;

        public Rand() : base()
        {
            // Two instances created within the same clock tick get the same seed and therefore the
            // same sequence.
            rand = new MersenneTwister((ulong)DateTime.Now.Ticks);
        }

        public Rand(long seed)
            : base()
        {
            rand = new MersenneTwister((ulong)seed);
        }

        public Rand(Rand rand)
        {
            this.rand = rand.rand;
        }

        public override double NextDouble()
        { 
            return rand.genrand_real1();
      }


        public override int Next(int n)
        {
            return rand.genrand_N(n);
        }

    }
}
