/*
 * Evaluates a chosen test function on one input vector through a TestFunc sized to dim, returning
 * the single value it writes into a one-element array.
 */
namespace CEC14Lib
{
    public class CEC14func
    {
        TestFunc instance;

        public CEC14func(int dim, int funcNum)
        {
            instance = new TestFunc(dim);
            double[] xx = new double[dim];
            // Runs once on an all-zero vector of length dim and discards the result.
            instance.test_func(xx, new double[1], dim, 1, funcNum);
        }

        public double FEval(double[] input, int dim, int funcNum)
        {
            double[] fitness = new double[1];
            instance.test_func(input, fitness, dim, 1, funcNum);
            return fitness[0];
        }
    }
}
