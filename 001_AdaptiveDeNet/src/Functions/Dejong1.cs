/*
 * Evaluates a sphere function: the sum of squared distances from p to an offset o drawn uniformly
 * within the bounds at construction, so p = o gives 0.
 */
using AdaptiveDeNet.RAND;

namespace AdaptiveDeNet.Functions
{
    public class Dejong1 : Function
    {
        private double[] o;

        public Dejong1(double[] upperBound, double[] lowerBound)
        {
            o = new double[upperBound.Length];

            for (int i = 0; i < o.Length; i++)
            {
                o[i] = StaticRand.NextDouble() * (upperBound[i] - lowerBound[i]) + lowerBound[i];
            }
        }

        public double Feval(double[] p)
        {

            double retVal = 0;

            // p must not be longer than o.
            for (int i = 0; i < p.Length; i++)
            {
                retVal += (p[i] - o[i]) * (p[i] - o[i]);
            }
            return retVal;
        }
    }
}
