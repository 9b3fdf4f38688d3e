using System;
using AdaptiveDeNet.DifferentialEvolution.Common.Crossover;
using AdaptiveDeNet.RAND;

namespace AdaptiveDeNet.DifferentialEvolution.Common
{
    /// <summary>
    /// The twelve b6e6rl strategies for the sequential optimizer: 0–5 rand1bin and 6–11 rand1exp,
    /// with the F and Cr rows of the multi-threaded optimizer. A strategy is picked by roulette on
    /// (n_i + n0) / Σ(n_j + n0), where n_i counts its successes from 1; when any probability falls
    /// below delta, all counts go back to 1 and all probabilities to 1/12.
    /// </summary>
    public class StrategyPool
    {
        private IStrategy[] strategies = new IStrategy[12];
        internal long[] strategySuccesses = new long[12];
        internal double[] stratPropabilities = new double[12];
        private Rand nRand;
        private double n0;
        private double delta;

        public StrategyPool(int dim, int N, double[] lowerBound, double[] upperBound, Rand nRand, double n0, double delta)
        {
            this.nRand = nRand;
            this.n0 = n0;
            this.delta = delta;
            double[][] controlParameters = MultiThreaded.Optimizer.GetControlParameters(dim);
            for (int i = 0; i < strategies.Length; i++)
            {
                strategies[i] = i < 6 ? new rand1bin() : new rand1exp();
                strategies[i].InitParams(controlParameters[i][0], controlParameters[i][1], dim, N, lowerBound, upperBound, nRand);
            }
            Reset();
        }

        /// <summary>
        /// Item1 is the strategy used, Item2 the trial.
        /// </summary>
        public Tuple<int, Member> GetTrialMember(Member[] pop, int target)
        {
            double random1 = nRand.NextDouble();
            double lastProb = 0;
            int strategy = 0;
            do
            {
                lastProb += stratPropabilities[strategy];
            } while (lastProb < random1 && ++strategy < 11);
            return Tuple.Create(strategy, strategies[strategy].GetTrial(pop, target));
        }

        /// <summary>
        /// Credits a success to the strategy and recomputes the probabilities.
        /// </summary>
        public void EvalStrategyPool(int strategy)
        {
            strategySuccesses[strategy]++;
            double sum = 0;
            for (int i = 0; i < strategySuccesses.Length; i++)
            {
                sum += strategySuccesses[i] + n0;
            }
            for (int i = 0; i < stratPropabilities.Length; i++)
            {
                stratPropabilities[i] = (strategySuccesses[i] + n0) / sum;
                if (stratPropabilities[i] < delta)
                {
                    Reset();
                    return;
                }
            }
        }

        private void Reset()
        {
            for (int i = 0; i < 12; i++)
            {
                strategySuccesses[i] = 1;
                stratPropabilities[i] = 1.0 / 12;
            }
        }
    }
}
