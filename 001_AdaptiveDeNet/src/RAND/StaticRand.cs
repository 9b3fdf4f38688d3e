/*
 * One process-wide MersenneTwister, seeded from the clock's tick count when the type is first
 * used; NextDouble returns its genrand_real1 values.
 */
using System;

namespace AdaptiveDeNet.RAND
{
    public static class StaticRand
    {
        private static MersenneTwister rand = new MersenneTwister((ulong)DateTime.Now.Ticks);
        public static double NextDouble()
        {
            return rand.genrand_real1();
        }
    }
}
