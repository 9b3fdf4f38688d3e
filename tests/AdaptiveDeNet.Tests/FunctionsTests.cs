/*
 * Checks that test functions score zero at their optimum and more elsewhere. Dejong1, Griewank and
 * Ackley get the optimum o as both bounds, while Dejong2 and Schwefel are built without arguments
 * and tested at fixed points.
 */
using AdaptiveDeNet.Functions;
using Xunit;

namespace AdaptiveDeNet.Tests
{
    public class FunctionsTests
    {
        /// <summary>
        /// Bounds that meet in one point put the random shift o exactly there.
        /// </summary>
        static double[] Filled(int dim, double value)
        {
            double[] x = new double[dim];
            // Coordinates rise by one. Filled(30, 1.5) gives 1.5, 2.5, ..., 30.5, so Filled(30,
            // 2.5) lies exactly one unit from it in every coordinate.
            for (int i = 0; i < dim; i++) x[i] = value + i;
            return x;
        }

        [Fact]
        public void ClassicFunctionsAreZeroAtTheirOptimumAndPositiveElsewhere()
        {
            double[] o = Filled(30, 1.5);
            double[] away = Filled(30, 2.5);
            Function[] shifted = { new Dejong1(o, o), new Griewank(o, o), new Ackley(o, o) };
            foreach (Function f in shifted)
            {
                Assert.Equal(0, f.Feval(o), 12);
                Assert.True(f.Feval(away) > 0);
            }
            // One unit from the optimum in every coordinate.
            Assert.Equal(20 - 20 * System.Math.Exp(-0.2), new Ackley(o, o).Feval(away), 12);

            Dejong2 dejong2 = new Dejong2();
            double[] ones = new double[10];
            for (int i = 0; i < ones.Length; i++) ones[i] = 1;
            Assert.Equal(0, dejong2.Feval(ones), 12);
            Assert.True(dejong2.Feval(Filled(10, 0)) > 0);

            Schwefel schwefel = new Schwefel();
            double[] optimum = new double[30];
            for (int i = 0; i < optimum.Length; i++) optimum[i] = 420.9687462275036;
            // Only six decimal places, since the optimum coordinate is written to limited
            // precision. At the origin each of the 30 coordinates adds the same constant.
            Assert.Equal(0, schwefel.Feval(optimum), 6);
            Assert.Equal(418.9828872724338 * 30, schwefel.Feval(new double[30]), 6);
        }
    }
}
