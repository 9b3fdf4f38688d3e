/*
 * Evaluates the Rosenbrock sum over consecutive coordinate pairs; GetInstance returns a fresh
 * instance.
 */
using AdaptiveDeNet.RAND;

namespace AdaptiveDeNet.Functions
{
    public class Dejong2 : Function
    {
        public double Feval(double[] x)
        {
            double retVal = 0;

            // Example: (1, 1) gives 0, and (0, 0) gives 0 + 1 = 1; a single coordinate gives 0.
            for (int i = 0; i < x.Length - 1; i++)
            {
                double thisOne = x[i] * x[i] - x[i + 1];
                double nextOne = 1.0 - x[i];
                retVal += 100.0 * thisOne * thisOne + nextOne * nextOne;
            }
            return retVal;
        }


        public Function GetInstance()
        {
            return new Dejong2();
        }
    }
}
