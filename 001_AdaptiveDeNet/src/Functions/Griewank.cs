/*
 * Shifted Griewank function with its optimum at a random point o inside the bounds: sum((x - o)^2)
 * / 4000 - prod cos((x_i - o_i) / sqrt(i + 1)) + 1. At x = o the sum is 0 and the product is 1,
 * giving 0.
 */
using AdaptiveDeNet.RAND;
using System;

namespace AdaptiveDeNet.Functions
{
    public class Griewank : Function
    {
        private double[] o;

        /// <summary>
        /// Takes the upper bound first; o gets one coordinate per bound entry, drawn uniformly
        /// between the bounds from the process-wide StaticRand.
        /// </summary>
        public Griewank(double[] upperBound, double[] lowerBound)
        {
            this.o = new double[upperBound.Length];
            for (int i = 0; i < o.Length; i++)
            {
                this.o[i] = StaticRand.NextDouble() * (upperBound[i] - lowerBound[i]) + lowerBound[i];
            }
        }

        public double Feval(double[] x)
        {
            double fx = 0;
            double sum = 0;
            double prod = 1;

            // x must not be longer than o, or o[i] is out of range.
            for (int i = 0; i < x.Length; i++)
            {
                sum = sum + (x[i] - o[i]) * (x[i] - o[i]);
            }
            for (int i = 0; i < x.Length; i++)
            {
                prod = prod * Math.Cos((x[i] - o[i]) / Math.Sqrt(i + 1));
            }
            fx = (sum / 4000) - prod + 1;

            return fx;
        }
    }
}
