/*
 * Evaluates the Ackley function shifted by a point o, which the constructor draws uniformly inside
 * the given bounds from StaticRand, with one entry per upper bound.
 */
using System;
using AdaptiveDeNet.RAND;

namespace AdaptiveDeNet.Functions
{
    public class Ackley : Function
    {
        public double[] o;

        public Ackley(double[] upperBound, double[] lowerBound)
        {
            o = new double[upperBound.Length];
            for (int i = 0; i < o.Length; i++)
            {
                o[i] =
                StaticRand.NextDouble() * (upperBound[i] - lowerBound[i]) + lowerBound[i];
            }
        }
        public double Feval(double[] x)
        {
            double retVal = 0, first = 0, second = 0;
            // The loops always read 30 coordinates, so x and o must have at least 30.
            double dim = 30;
            for (int i = 0; i < 30; i++)
            {
                first += (x[i] - o[i]) * (x[i] - o[i]);
            }
            for (int i = 0; i < 30; i++)
            {
                second += Math.Cos(2*Math.PI*(x[i] - o[i]));
            }

            // At x equal to o, first is 0 and second is 30, so the value is -20 - e + 20 + e = 0.
            retVal = (-20 * Math.Exp((-0.2) * (Math.Sqrt(first/dim)))) - (Math.Exp(second / dim)) + 20 + Math.E;

            return retVal;
        }
    }
}
