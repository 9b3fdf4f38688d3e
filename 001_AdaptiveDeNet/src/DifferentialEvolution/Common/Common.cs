using System;

namespace AdaptiveDeNet.DifferentialEvolution.Common
{
    /// <summary>
    /// Helpers shared by the optimizers and the crossover strategies. A lower FEval is the better
    /// one.
    /// </summary>
    public static class Common
    {
        public static double FindMax(Member[] pop)
        {
            double max = double.MinValue;
            for (int i = 0; i < pop.Length; i++)
            {
                if (pop[i].FEval > max) { max = pop[i].FEval; }
            }
            return max;
        }

        /// <summary>
        /// jDE members keep their value in FEvalJ, not in the base FEval.
        /// </summary>
        public static double FindMax(jDeMember[] pop)
        {
            double max = double.MinValue;
            for (int i = 0; i < pop.Length; i++)
            {
                if (pop[i].FEvalJ > max) { max = pop[i].FEvalJ; }
            }
            return max;
        }

        public static double[] GetBestMember(Member[] pop)
        {
            int best = 0;
            for (int i = 1; i < pop.Length; i++)
            {
                if (pop[i].FEval < pop[best].FEval) { best = i; }
            }
            return pop[best].Vector;
        }

        /// <summary>
        /// jDE members keep their point in VectorJ, not in the base Vector.
        /// </summary>
        public static double[] GetBestMember(jDeMember[] pop)
        {
            int best = 0;
            for (int i = 1; i < pop.Length; i++)
            {
                if (pop[i].FEvalJ < pop[best].FEvalJ) { best = i; }
            }
            return pop[best].VectorJ;
        }

        /// <summary>
        /// The multi-threaded layout: each member is dim coordinates followed by its fitness at
        /// fitnessPointers[i]. Returns a copy of the coordinates of the member with the smallest
        /// fitness.
        /// </summary>
        public static double[] GetBestMember(double[] holder, int[] fitnessPointers, int N, int dim)
        {
            int best = 0;
            for (int i = 1; i < N; i++)
            {
                if (holder[fitnessPointers[i]] < holder[fitnessPointers[best]]) { best = i; }
            }
            double[] point = new double[dim];
            Array.Copy(holder, fitnessPointers[best] - dim, point, 0, dim);
            return point;
        }

        /// <summary>
        /// Mirrors a coordinate that left [lower, upper] back across the bound it crossed, again
        /// until it lies inside.
        /// </summary>
        public static double Zrdcad(double value, double lower, double upper)
        {
            while (value < lower || value > upper)
            {
                if (value > upper) { value = 2 * upper - value; }
                else { value = 2 * lower - value; }
            }
            return value;
        }
    }
}
