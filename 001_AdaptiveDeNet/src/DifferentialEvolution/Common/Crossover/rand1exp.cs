/*
 * Builds DE trial vectors by rand/1 mutation with exponential crossover. Three distinct members
 * other than the target are chosen, and the one with the lowest FEval becomes the base. Trial
 * values base + F * (second - third) fill consecutive coordinates from a random start, wrapping
 * past the end, while uniform draws stay at or below Cr; the other coordinates come from the
 * target. InitParams must run before either GetTrial overload. It stores the bound arrays by
 * reference, and the first overload draws from the Rand it was given, while the second draws from
 * the RngStream passed in.
 */
using AdaptiveDeNet.DifferentialEvolution.Common;
using AdaptiveDeNet.RAND;

namespace AdaptiveDeNet.DifferentialEvolution.Common.Crossover
{
    public class rand1exp : IStrategy
    {
        double F;
        double Cr;
        int dim;
        int N;
        double[] lowerBound;
        double[] upperBound;

        /// <summary>
        /// Random source for GetTrial(mainPop, targetIndex) and GetRIndices only; the RngStream
        /// overload does not use it.
        /// </summary>
        Rand nRand;

        public void InitParams(double _F, double _Cr, int _dim, int _N, double[] _lowerBound, double[] _upperBound, Rand _nRand)
        {
            this.F = _F;
            this.Cr = _Cr;
            this.dim = _dim;
            this.N = _N;
            this.lowerBound = _lowerBound;
            this.upperBound = _upperBound;

            this.nRand = _nRand;
        }
        public Member GetTrial(Member[] mainPop, int targetIndex)
        {
            Member mutant = new Member(dim);

            int[] rIndices = GetRIndices(N, targetIndex);

            // d is the random starting coordinate, and the loops below stop when the wrap-around
            // returns to it.
            int d = nRand.Next(dim);
            int j = d;

            // Strict comparison keeps the first of equal FEval values, and any finite value
            // replaces MaxValue.
            double best = double.MaxValue;
            int bestIndex = 0;

            for (int i = 0; i < rIndices.Length; i++)
            {
                if (best > mainPop[rIndices[i]].FEval)
                {
                    best = mainPop[rIndices[i]].FEval;
                    bestIndex = i;
                }
            }

            // Moves the best of the three into slot 0 so it acts as the base vector, and its old
            // slot takes the former first index.
            int izmena = rIndices[bestIndex];
            rIndices[bestIndex] = rIndices[0];
            rIndices[0] = izmena;

            // The do-while always writes coordinate d from the mutation, so every trial takes at
            // least one mutated value.
            do
            {
                double val = mainPop[rIndices[0]].Vector[j] + F * (mainPop[rIndices[1]].Vector[j] - mainPop[rIndices[2]].Vector[j]);

                if (val < lowerBound[j] || val > upperBound[j])
                {
                    val = Common.Zrdcad(val, lowerBound[j], upperBound[j]);
                }
                mutant.Vector[j] = val;
                j = j + 1;
            } while (nRand.NextDouble() <= Cr && j < dim);

            // Crossover reached the last coordinate, so it continues from 0 up to d - 1 while
            // draws stay at or below Cr. With dim 5 and d 3, coordinates 3 and 4 are mutated, then
            // 0, 1, 2 as long as the draws allow.
            if (j == dim)
            {

                j = 0;
                while (nRand.NextDouble() <= Cr && j < d)
                {

                    double val = mainPop[rIndices[0]].Vector[j] + F * (mainPop[rIndices[1]].Vector[j] - mainPop[rIndices[2]].Vector[j]);

                    if (val < lowerBound[j] || val > upperBound[j])
                    {
                        val = Common.Zrdcad(val, lowerBound[j], upperBound[j]);
                    }

                    mutant.Vector[j] = val;
                    j = j + 1;
                }

                // Coordinates from where the wrapped run stopped up to d - 1 take the target's
                // values.
                if (j < d)
                {
                    for (int i = j; i < d; i++)
                    {
                        mutant.Vector[i] = mainPop[targetIndex].Vector[i];
                    }
                }
            }
            else
            {
                // The run stopped before the end, so the rest up to dim - 1 and 0 to d - 1 are
                // copied from the target. With dim 5, d 3 and a stop at j = 4, coordinates 4 and 0
                // to 2 come from the target.
                for (int i = j; i < mutant.Vector.Length; i++)
                {
                    mutant.Vector[i] = mainPop[targetIndex].Vector[i];
                }
                for (int i = 0; i < d; i++)
                {
                    mutant.Vector[i] = mainPop[targetIndex].Vector[i];

                }
            }

            return mutant;

        }

        /// <summary>
        /// Same trial construction driven by a caller-supplied RngStream instead of the shared
        /// Rand, so callers can each use their own stream.
        /// </summary>
        public Member GetTrial(Member[] mainPop, int targetIndex, RngStream rngStream)
        {
            Member mutant = new Member(dim);

            // Indices are drawn with randInt(0, N - 1) and redrawn until all three are distinct
            // and differ from the target, which needs N of at least 4.
            int t1 = N - 1;
            int r1 = rngStream.randInt(0, t1);
            int r2 = rngStream.randInt(0, t1);
            int r3 = rngStream.randInt(0, t1);

            while (targetIndex == r1)
            {
                r1 = rngStream.randInt(0, t1);
            }

            while (targetIndex == r2 || r1 == r2)
            {
                r2 = rngStream.randInt(0, t1);
            }

            while (targetIndex == r3 || (r1 == r3 || r2 == r3))
            {
                r3 = rngStream.randInt(0, t1);
            }

            int d = rngStream.randInt(0, dim - 1);
            int j = d;

            int temp;

            // These comparisons put the lowest FEval of the three into r1, as the first overload
            // does. With FEval 5, 2 and 9 for r1, r2 and r3, 9 > 2 and 2 < 5, so r1 and r2 swap.
            if (mainPop[r3].FEval > mainPop[r2].FEval)
            {
                if (mainPop[r2].FEval < mainPop[r1].FEval)
                {
                    temp = r1;
                    r1 = r2;
                    r2 = temp;
                }
            }
            else if (mainPop[r3].FEval < mainPop[r1].FEval)
            {
                temp = r1;
                r1 = r3;
                r3 = temp;
            }

            do
            {
                double val = mainPop[r1].Vector[j] + F * (mainPop[r2].Vector[j] - mainPop[r3].Vector[j]);

                if (val < lowerBound[j] || val > upperBound[j])
                {
                    val = Common.Zrdcad(val, lowerBound[j], upperBound[j]);
                }
                mutant.Vector[j] = val;
                j = j + 1;
            } while (rngStream.randU01() <= Cr && j < dim);

            if (j == dim)
            {

                j = 0;
                while (rngStream.randU01() <= Cr && j < d)
                {

                    double val = mainPop[r1].Vector[j] + F * (mainPop[r2].Vector[j] - mainPop[r3].Vector[j]);

                    if (val < lowerBound[j] || val > upperBound[j])
                    {
                        val = Common.Zrdcad(val, lowerBound[j], upperBound[j]);
                    }

                    mutant.Vector[j] = val;
                    j = j + 1;
                }

                if (j < d)
                {
                    for (int i = j; i < d; i++)
                    {
                        mutant.Vector[i] = mainPop[targetIndex].Vector[i];
                    }
                }
            }
            else
            {
                for (int i = j; i < mutant.Vector.Length; i++)
                {
                    mutant.Vector[i] = mainPop[targetIndex].Vector[i];
                }
                for (int i = 0; i < d; i++)
                {
                    mutant.Vector[i] = mainPop[targetIndex].Vector[i];

                }
            }

            return mutant;
        }
        /// <summary>
        /// Draws three distinct indices in [0, N) that all differ from targetIndex by redrawing on
        /// collision. N must be at least 4, or the loops cannot finish.
        /// </summary>
        private int[] GetRIndices(int N, int targetIndex)
        {
            int[] rIndices = new int[3];
            int r1 = nRand.Next(N);
            int r2 = nRand.Next(N);
            int r3 = nRand.Next(N);

            while (targetIndex == r1)
            {
                r1 = nRand.Next(N);
            }

            while (targetIndex == r2 || r1 == r2)
            {
                r2 = nRand.Next(N);
            }

            while (targetIndex == r3 || (r1 == r3 || r2 == r3))
            {
                r3 = nRand.Next(N);
            }

            rIndices[0] = r1;
            rIndices[1] = r2;
            rIndices[2] = r3;

            return rIndices;
        }
    }
}
