/*
 * Provides the fixtures that MultiThreadedOptimizerTests imports: the sizes, Bound, BoxedSphere,
 * AssertSolved and AssertSolves. It also tests the sequential Optimizer. Each algorithm must solve
 * a boxed shifted sphere, with the function given either at construction or on the call. A
 * 300-dimensional run must finish within ten seconds, and helpers in Common and StrategyPool are
 * checked against worked values.
 */
using AdaptiveDeNet.CSV;
using AdaptiveDeNet.DifferentialEvolution;
using AdaptiveDeNet.DifferentialEvolution.Common;
using AdaptiveDeNet.Functions;
using AdaptiveDeNet.RAND;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace AdaptiveDeNet.Tests
{
    public class SequentialOptimizerTests
    {
        /// <summary>
        /// These are shared with the multi-threaded tests through the static import, so both suites
        /// use 10 dimensions, 50 members and 40000 evaluations.
        /// </summary>
        internal const int Dim = 10, N = 50, Budget = 40000;

        internal static double[] Bound(double value)
        {
            double[] bound = new double[Dim];
            for (int i = 0; i < Dim; i++) bound[i] = value;
            return bound;
        }

        /// <summary>
        /// Fmin near 0, Point inside the box and scoring Fmin, the budget kept, and more than the
        /// first population spent.
        /// </summary>
        internal static void AssertSolved(Result result, Function function, double lower, double upper)
        {
            // The pass mark is 1e-4, even though the runs are asked for 1e-10.
            Assert.True(result.Fmin < 1e-4, $"Fmin {result.Fmin}");
            // Exact equality, so Fmin must be the score of the very Point returned.
            Assert.Equal(result.Fmin, function.Feval(result.Point));
            Assert.All(result.Point, x => Assert.InRange(x, lower, upper));
            // With N = 50 and Budget = 40000 this range is 51 to 40050: at least one trial beyond
            // the first population, and at most N evaluations past the budget.
            Assert.InRange(result.FuncEvals, N + 1, Budget + N);
        }

        /// <summary>
        /// A shifted sphere on [lower, upper] that counts the points it is asked for outside that
        /// box.
        /// </summary>
        internal class BoxedSphere : Function
        {
            readonly Dejong1 sphere;
            readonly double lower, upper;
            /// <summary>
            /// Raised through Interlocked because multi-threaded runs call Feval from several
            /// threads at once.
            /// </summary>
            internal int Outside;

            internal BoxedSphere(double lower, double upper)
            {
                // Scoring is delegated to this Dejong1, built from the box bounds; the wrapper
                // itself only counts.
                sphere = new Dejong1(Bound(upper), Bound(lower));
                this.lower = lower;
                this.upper = upper;
            }

            public double Feval(double[] x)
            {
                foreach (double v in x)
                {
                    // Counted per coordinate, so one point with three coordinates outside the box
                    // adds three.
                    if (v < lower || v > upper) Interlocked.Increment(ref Outside);
                }
                return sphere.Feval(x);
            }
        }

        /// <summary>
        /// Each run gets the same sphere on [lower, upper], and none may ask for a point outside.
        /// </summary>
        internal static void AssertSolves(double lower, double upper, params Func<BoxedSphere, Result>[] runs)
        {
            BoxedSphere f = new BoxedSphere(lower, upper);
            // Every run shares f, so Outside accumulates over all runs before the single check
            // below.
            foreach (Func<BoxedSphere, Result> run in runs) AssertSolved(run(f), f, lower, upper);
            Assert.Equal(0, f.Outside);
        }

        /// <summary>
        /// With p = 0.01, N × p rounds to 0, and the p-best guide is the best member alone.
        /// </summary>
        [Fact]
        public void JadeSolvesTheShiftedSphere()
        {
            AssertSolves(-5.12, 5.12,
                f => new Optimizer(f).JADE(Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1),
                f => new Optimizer().JADE(f.Feval, Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1),
                f => new Optimizer(f).JADE(Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.01));
        }

        [Fact]
        public void JdeSolvesTheShiftedSphere()
        {
            AssertSolves(-5.12, 5.12,
                f => new Optimizer(f).jDE(Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1),
                f => new Optimizer().jDE(f.Feval, Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10, 0.1, 0.1));
        }

        [Fact]
        public void DeRand1BinSolvesTheShiftedSphere()
        {
            AssertSolves(-5.12, 5.12,
                f => new Optimizer(f).de_rand_1_bin(0.5, 0.9, Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10),
                f => new Optimizer().de_rand_1_bin(f.Feval, 0.5, 0.9, Bound(-5.12), Bound(5.12), Budget, Dim, N, 1e-10));
        }

        [Fact]
        public void B6e6rlSolvesTheShiftedSphere()
        {
            AssertSolves(1, 3,
                f => new Optimizer(f).de_b6e6rl(Bound(1), Bound(3), Budget, Dim, N, 1e-10, 2, 1d / 60),
                f => new Optimizer().de_b6e6rl(f.Feval, Bound(1), Bound(3), Budget, Dim, N, 1e-10, 2, 1d / 60));
        }

        [Fact]
        public async Task FirstPopulationFillsMoreThan255Dimensions()
        {
            // The box is zeros to ones in 300 dimensions. Each run below gets a budget of 5, equal
            // to its N of 5.
            double[] lower = new double[300], upper = new double[300];
            Array.Fill(upper, 1);
            Func<double[], double> sum = x => x.Sum();
            Func<Optimizer, Result>[] runs =
            {
                opt => opt.JADE(sum, lower, upper, 5, 300, 5, 0, 0.1, 0.1),
                opt => opt.jDE(sum, lower, upper, 5, 300, 5, 0, 0.1, 0.1),
                opt => opt.de_rand_1_bin(sum, 0.5, 0.9, lower, upper, 5, 300, 5, 0),
                opt => opt.de_b6e6rl(sum, lower, upper, 5, 300, 5, 0, 2, 1d / 60),
            };
            foreach (var run in runs)
            {
                // Run on the thread pool so that a run which never returns leaves the 10-second
                // Delay to win WhenAny, which fails Assert.Same.
                Task<Result> task = Task.Run(() => run(new Optimizer()));
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
                Result result = await task;
                Assert.Equal(result.Fmin, sum(result.Point));
            }
        }

        [Fact]
        public void ZrdcadMirrorsUntilInside()
        {
            // 6 in [-5, 5] reflects off 5 to 4. 27 in [0, 10] reflects off 10 to -7, then off 0 to
            // 7. -23 goes to 23, then -3, then 3.
            Assert.Equal(4, Common.Zrdcad(6, -5, 5));
            Assert.Equal(-3, Common.Zrdcad(-7, -5, 5));
            Assert.Equal(7, Common.Zrdcad(27, 0, 10));
            Assert.Equal(3, Common.Zrdcad(-23, 0, 10));
        }

        [Fact]
        public void JdeMembersAreReadThroughVectorJAndFEvalJ()
        {
            jDeMember[] pop = new jDeMember[3];
            for (int i = 0; i < pop.Length; i++)
            {
                pop[i] = new jDeMember(2) { FEvalJ = new[] { 5.0, 1.0, 9.0 }[i] };
                pop[i].VectorJ[0] = i;
            }
            // With FEvalJ values 5, 1 and 9, FindMax returns 9. The best member is the one scoring
            // 1, whose VectorJ[0] was set to 1.
            Assert.Equal(9, Common.FindMax(pop));
            Assert.Equal(1, Common.GetBestMember(pop)[0]);

            // The multi-threaded layout: coordinates, then the fitness.
            double[] holder = { 0, 1, 2, 7, 3, 4, 5, 6 };
            // Indices 3 and 7 point at fitness slots holding 7 and 6, each after its two
            // coordinates (1, 2 and 4, 5). The lower fitness wins, giving {4, 5}.
            Assert.Equal(new double[] { 4, 5 }, Common.GetBestMember(holder, new[] { 3, 7 }, 2, 2));
        }

        [Fact]
        public void StrategyPoolCreditsSuccessesAndResetsBelowDelta()
        {
            Member[] pop = new Member[N];
            Rand rand = new Rand(3);
            for (int i = 0; i < N; i++)
            {
                pop[i] = new Member(Dim) { FEval = i };
                // FEval equals the index, and coordinates are drawn in [1, 3), inside the pool's
                // box.
                for (int j = 0; j < Dim; j++) pop[i].Vector[j] = 1 + 2 * rand.NextDouble();
            }
            StrategyPool pool = new StrategyPool(Dim, N, Bound(1), Bound(3), rand, 2, 1d / 60);

            pool.EvalStrategyPool(3);
            // One success gives strategy 3 a weight of 4 and each of the other eleven a weight of
            // 3, 37 in all.
            Assert.Equal(4.0 / 37, pool.stratPropabilities[3], 12);
            Assert.Equal(3.0 / 37, pool.stratPropabilities[0], 12);

            // Strategy 3 now wins most draws.
            int[] picks = new int[12];
            // 143 more successes raise strategy 3's weight to 147, making the total 180. Strategy
            // 3 is then drawn with chance 147/180, about 1633 of 2000 draws.
            for (int k = 0; k < 143; k++) pool.EvalStrategyPool(3);
            for (int k = 0; k < 2000; k++)
            {
                // Item1 is the chosen strategy index and Item2 the trial member, whose coordinates
                // must stay in [1, 3].
                Tuple<int, Member> trial = pool.GetTrialMember(pop, k % N);
                picks[trial.Item1]++;
                Assert.All(trial.Item2.Vector, x => Assert.InRange(x, 1, 3));
            }
            Assert.True(picks[3] > 1500, $"strategy 3 picked {picks[3]} times");

            // The next success takes the others below 1/60, and everything starts again.
            Assert.Equal(3.0 / 180, pool.stratPropabilities[0], 12);
            // 3/180 equals 1/60 exactly, so no reset has happened yet. One more success makes the
            // others 3/181, which is below 1/60.
            pool.EvalStrategyPool(3);
            Assert.All(pool.stratPropabilities, p => Assert.Equal(1.0 / 12, p));
            Assert.All(pool.strategySuccesses, n => Assert.Equal(1, n));
        }
    }
}
