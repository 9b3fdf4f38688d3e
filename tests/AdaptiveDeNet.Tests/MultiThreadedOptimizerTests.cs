/*
 * Runs the multi-threaded Optimizer through the same boxed-sphere checks as the sequential tests,
 * using the statically imported AssertSolves, Bound, Dim, N and Budget. It then runs each
 * algorithm's CEC14 form with many threads and with one, and hands each result to
 * CEC14Tests.AssertFalling. One test reuses a single optimizer across three consecutive runs.
 */
using AdaptiveDeNet.CSV;
using AdaptiveDeNet.Functions;
using System;
using Xunit;
using static AdaptiveDeNet.Tests.SequentialOptimizerTests;
using MultiThreadedOptimizer = AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer;

namespace AdaptiveDeNet.Tests
{
    public class MultiThreadedOptimizerTests
    {
        [Fact]
        public void JadeSolvesTheShiftedSphere()
        {
            // Each lambda is one run on the same BoxedSphere. The first gives the function to the
            // constructor; the second passes f.Feval on the call.
            AssertSolves(-5.12, 5.12,
                f => new MultiThreadedOptimizer(f).JADE(Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1),
                f => new MultiThreadedOptimizer().JADE(f.Feval, Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1));
        }

        [Fact]
        public void JdeSolvesTheShiftedSphere()
        {
            AssertSolves(-5.12, 5.12,
                f => new MultiThreadedOptimizer(f).jDE(Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1),
                f => new MultiThreadedOptimizer().jDE(f.Feval, Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1));
        }

        /// <summary>
        /// Three runs on one optimizer: the workers of a run must be gone before the next starts.
        /// </summary>
        [Fact]
        public void DeRand1BinSolvesTheShiftedSphere()
        {
            MultiThreadedOptimizer opt = null;
            // opt is assigned inside the first lambda, and AssertSolves calls the runs in order,
            // so the second and third reuse that optimizer. Its constructor function is the shared
            // sphere f, so the third's jDE still targets it.
            AssertSolves(-5.12, 5.12,
                f => (opt = new MultiThreadedOptimizer(f)).de_rand_1_bin(0.5, 0.9, Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10),
                f => opt.de_rand_1_bin(f.Feval, 0.5, 0.9, Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10),
                f => opt.jDE(Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1));
        }

        /// <summary>
        /// The box leaves out 0, so a coordinate that exponential crossover left unset shows.
        /// </summary>
        [Fact]
        public void B6e6rlSolvesTheShiftedSphere()
        {
            AssertSolves(1, 3,
                f => new MultiThreadedOptimizer(f).b6e6rl(Bound(1), Bound(3), Budget, Dim, N, 1e-10, 2, 1d / 60),
                f => new MultiThreadedOptimizer().b6e6rl(f.Feval, Bound(1), Bound(3), Budget, Dim, N, 1e-10, 2, 1d / 60));
        }

        [Fact]
        public void Cec14FormsRecordEveryCheckpoint()
        {
            // Each entry takes a fresh suite and optimizer. JADE puts its two tuning values before
            // the checkpoint arguments, while jDE puts them after.
            Func<CEC14Suite, MultiThreadedOptimizer, CEC14Result>[] runs =
            {
                (s, opt) => opt.JADE(s.LowerBound, s.UpperBound, s.MaxEvals, s.Dim, s.N, s.MyEpps, 0.05, 0.1, s.FESmultipliers, 100, 1),
                (s, opt) => opt.jDE(s.LowerBound, s.UpperBound, s.MaxEvals, s.Dim, s.N, s.MyEpps, s.FESmultipliers, 100, 1, 0.1, 0.1),
                (s, opt) => opt.de_rand_1_bin(0.5, 0.5, s.LowerBound, s.UpperBound, s.MaxEvals, s.Dim, s.N, s.MyEpps, s.FESmultipliers, 100, 1),
                (s, opt) => opt.b6e6rl(s.LowerBound, s.UpperBound, s.MaxEvals, s.Dim, s.N, s.MyEpps, 2, 1d / 60, s.FESmultipliers, 100, 1),
            };
            // With 5000, the first checkpoint (50) is no generation's count.
            foreach (int threads in new[] { Environment.ProcessorCount, 1 })
            {
                foreach (var run in runs)
                {
                    // A new suite and optimizer are made for every run at every thread count.
                    // MaxEvals is lowered to 5000, the same figure handed to AssertFalling.
                    CEC14Suite suite = new CEC14Suite(1) { MaxEvals = 5000 };
                    // ThreadCount is set in the initializer, before the run starts. The outer loop
                    // covers ProcessorCount threads and then one.
                    CEC14Result result = run(suite, new MultiThreadedOptimizer(suite.Function) { ThreadCount = threads });
                    CEC14Tests.AssertFalling(result, 5000);
                }
            }
        }
    }
}
