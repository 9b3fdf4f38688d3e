/*
 * Checks the generated CEC 2014 functions and the CEC14 forms of the sequential optimizer.
 * TestFunc is probed at its first shift and at random points. It is also compared with
 * CEC14FuncImpl and CEC14func on the same inputs. The four algorithms are run on a short budget,
 * and their records are checked by AssertFalling.
 */
using AdaptiveDeNet.CSV;
using AdaptiveDeNet.DifferentialEvolution;
using AdaptiveDeNet.Functions;
using CEC14Lib;
using System;
using Xunit;

namespace AdaptiveDeNet.Tests
{
    public class CEC14Tests
    {
        static double[] RandomPoint(Random random, int n)
        {
            double[] x = new double[n];
            // Each coordinate is uniform in [-100, 100).
            for (int i = 0; i < n; i++) x[i] = random.NextDouble() * 200 - 100;
            return x;
        }

        /// <summary>
        /// A full budget gives 14 records, falling or flat toward 0 and never below it.
        /// </summary>
        internal static void AssertFalling(CEC14Result result, int budget)
        {
            // The run must report exactly the budget as its evaluation count.
            Assert.Equal(budget, result.FuncEvals);
            Assert.Equal(14, result.Records.Count);
            for (int i = 1; i < 14; i++) Assert.True(result.Records[i] <= result.Records[i - 1]);
            Assert.True(result.Records[13] >= 0);
            // Non-increasing records alone would allow a run that never moves, so this demands
            // real progress from the first record to the last.
            Assert.True(result.Records[13] < result.Records[0]);
        }

        [Fact]
        public void EveryFunctionHasItsMinimumAtTheFirstShift()
        {
            Random random = new Random(5);
            foreach (int n in new[] { 10, 30 })
            {
                for (int i = 1; i <= 30; i++)
                {
                    TestFunc function = new TestFunc(n);
                    double[] f = new double[1];
                    // Scoring the zero vector first builds the data; o is null until then, so
                    // reading function.o[0] on the next line needs this call.
                    function.test_func(new double[n], f, n, 1, i);
                    // Same function and dimension, so the data are reused and o[0] stays the point
                    // being scored; the tolerance grows with the bias, as 1e-8 times i.
                    function.test_func(function.o[0], f, n, 1, i);
                    Assert.Equal(100.0 * i, f[0], 1e-8 * i);
                    for (int k = 0; k < 20; k++)
                    {
                        function.test_func(RandomPoint(random, n), f, n, 1, i);
                        // Away from the shift, every function must strictly exceed its bias.
                        Assert.True(f[0] > 100 * i, $"F{i} = {f[0]}");
                    }
                }
            }
        }

        [Fact]
        public void InstancesForTheSameFunctionAgree()
        {
            Random random = new Random(6);
            for (int i = 1; i <= 30; i++)
            {
                CEC14FuncImpl impl = new CEC14FuncImpl(i, 30);
                CEC14func func = new CEC14func(30, i);
                // Two 30-dimensional points are stored back to back and scored in one batch with
                // mx = 2; each half is then checked against a different implementation.
                double[] two = new double[60];
                Array.Copy(RandomPoint(random, 60), two, 60);
                double[] f = new double[2];
                new TestFunc(30).test_func(two, f, 30, 2, i);
                Assert.Equal(f[0], impl.Feval(two[0..30]));
                Assert.Equal(f[1], func.FEval(two[30..60], 30, i));
            }
        }

        [Fact]
        public void Cec14FormsRecordEveryCheckpoint()
        {
            Func<CEC14Suite, Optimizer, CEC14Result>[] runs =
            {
                (s, opt) => opt.JADE(s.LowerBound, s.UpperBound, s.MaxEvals, s.Dim, s.N, s.MyEpps, 0.05, 0.1, s.FESmultipliers, 100, 1),
                (s, opt) => opt.jDE(s.LowerBound, s.UpperBound, s.MaxEvals, s.Dim, s.N, s.MyEpps, 0.1, 0.1, s.FESmultipliers, 100),
                (s, opt) => opt.de_rand_1_bin(0.5, 0.5, s.LowerBound, s.UpperBound, s.MaxEvals, s.Dim, s.N, s.MyEpps, s.FESmultipliers, 100),
                (s, opt) => opt.de_b6e6rl(s.LowerBound, s.UpperBound, s.MaxEvals, s.Dim, s.N, s.MyEpps, 2, 1d / 60, s.FESmultipliers, 100),
            };
            // With 5000, the first checkpoint (50) is no generation's count.
            foreach (var run in runs)
            {
                CEC14Suite suite = new CEC14Suite(1) { MaxEvals = 5000 };
                // A fresh optimizer per run, all on F1 with 5000 evaluations.
                AssertFalling(run(suite, new Optimizer(suite.Function)), 5000);
            }
        }
    }
}
