/*
 * Schwefel function: the constant times n minus the sum of x_i sin(sqrt|x_i|). For n = 1 and x = 0
 * the result is the constant itself.
 */
using System;

namespace AdaptiveDeNet.Functions
{
    public class Schwefel : Function
    {
        public double Feval(double[] x)
        {
            double fx = 0;
            double sum1 = 418.9828872724338;
            double sum2 = 0;
            for (int i = 0; i < x.Length; i++)
            {
                sum2 += x[i] * Math.Sin(Math.Sqrt(Math.Abs(x[i])));
            }
            fx = sum1 * x.Length - sum2;
            return fx;
        }
    }
}
