/*
 * Produces differential-evolution trial vectors; InitParams must run first to store F, Cr,
 * dimension, population size, bounds and the Rand source that every GetTrial call reads. Each
 * GetTrial picks three distinct population indices other than the target and puts the one with the
 * lowest FEval first as the base vector. It then builds the mutant base + F·(second − third), and
 * binomial crossover takes each coordinate from either the mutant or the target. Mutant values
 * outside the bounds go through Common.Zrdcad. The two GetTrial overloads differ only in the
 * random source: one uses the stored Rand, the other a caller-supplied RngStream.
 */
using System;
using AdaptiveDeNet.RAND;

namespace AdaptiveDeNet.DifferentialEvolution.Common.Crossover
{
    /// <summary>
    /// Rand1Bin implements the most straightforward differential operator, known as DE/rand/1/bin as proposed by Storn et al.
    /// </summary>
    public class rand1bin : IStrategy
    {
        private Rand nRand;
        /// <summary>
        /// The bounds arrays are kept by reference, so later changes made by the caller to those
        /// arrays change the limits used here.
        /// </summary>
        public void InitParams(double _F, double _Cr, int _dim, int _N, double[] _lowerBound, double[] _upperBound, Rand _nRand)
        {
            F = _F;
            Cr = _Cr;
            dim = _dim;
            N = _N;
            lowerBound = _lowerBound;
            upperBound = _upperBound;
            nRand = _nRand;
        }

        private double F;
        private double Cr;
        private int dim;
        private int N;
        private double[] lowerBound;
        private double[] upperBound;

        /// <summary>
        /// Return the trial vector by applying the differential mutation and crossover operators.
        /// </summary>
        /// <param name="mainPop"> poplation </param>
        /// <param name="targetIndex"> the index of the target vectors </param>
        /// <returns> the trial vector </returns>
        public Member GetTrial(Member[] mainPop, int targetIndex)
        {
            // The trial starts with FEval NaN from the Member constructor; the caller must
            // evaluate it.
            Member trial = new Member(dim);

            int[] rIndices = GetRIndices(N, targetIndex);

            // jRand forces one coordinate to come from the mutant even when Cr is 0, so at least
            // one coordinate is never copied from the target.
            int jRand = nRand.Next(dim);

            double fmin = Double.MaxValue;

            int indMin = 0;
            // Finds the lowest FEval among the three picks; the strict comparison keeps the
            // earliest on ties, so values 4, 2, 2 give indMin 1.
            for (int i = 0; i < rIndices.Length; i++)
            {

                if (fmin > mainPop[rIndices[i]].FEval)
                {
                    fmin = mainPop[rIndices[i]].FEval;
                    indMin = i;
                }
            }


            // Swapping the best index into slot 0 makes it the base vector, and the other two form
            // the difference.
            int tmp = rIndices[indMin];
            rIndices[indMin] = rIndices[0];
            rIndices[0] = tmp;

            for (int j = 0; j < dim; ++j)
            {
                if (nRand.NextDouble() <= Cr || j == jRand)
                {//mutation
                    // Example: base 1.0, F 0.5, second 3.0 and third 2.0 give 1.5.
                    double newgen = mainPop[rIndices[0]].Vector[j] + F * (mainPop[rIndices[1]].Vector[j] - mainPop[rIndices[2]].Vector[j]);

                    if (newgen < lowerBound[j] || newgen > upperBound[j])
                    {
                        newgen = Common.Zrdcad(newgen, this.lowerBound[j], this.upperBound[j]);
                    }

                    trial.Vector[j] = newgen;
                }
                else
                {//crossover
                    trial.Vector[j] = mainPop[targetIndex].Vector[j];
                }
            }

            return trial;
        }

        /// <summary>
        /// Generates three random different indices for the current iteration of the trrial vectors; a new set of random indices is generated for each iteration.
        /// </summary>
        /// <param name="N">The number of size of the population</param>
        /// <param name="targetIndex">index of the parent</param>

        private int[] GetRIndices(int N, int targetIndex)
        {
            int[] retVals = new int[3];
            // Each index is redrawn until it differs from the target and from the earlier picks,
            // so N must be at least 4 or a loop cannot end. For N = 4 and target 0, the result is
            // some order of 1, 2 and 3.
            int r1 = nRand.Next(N), r2 = nRand.Next(N), r3 = nRand.Next(N);

            while (targetIndex == r1)
            {
                r1 = nRand.Next(N);
            }

            while (targetIndex == r2 || r1 == r2)
            {
                r2 = nRand.Next(N);
            }

            while (targetIndex == r3 || r1 == r3 || r2 == r3)
            {
                r3 = nRand.Next(N);
            }

            retVals[0] = r1;
            retVals[1] = r2;
            retVals[2] = r3;

            return retVals;
        }
        public Member GetTrial(Member[] mainPop, int targetIndex, RngStream rngStream)
        {
            Member trial = new Member(dim);
            // Uses the same distinct-index redraw as GetRIndices, but draws from the caller's
            // RngStream with randInt(0, N - 1).
            int ndm1 = N-1;
            var r1 = rngStream.randInt(0,ndm1);
            var r2 = rngStream.randInt(0,ndm1);
            var r3 = rngStream.randInt(0,ndm1);

            while (targetIndex == r1)
            {
                r1 = rngStream.randInt(0,ndm1);
            }

            while (targetIndex == r2 || r1 == r2)
            {
                r2 = rngStream.randInt(0,ndm1);
            }

            while (targetIndex == r3 || r1 == r3 || r2 == r3)
            {
                r3 = rngStream.randInt(0,ndm1);
            }

            int jRand = rngStream.randInt(0,dim-1);

            // The branches move the lowest-FEval index into r1: if r3 is worse than r2, r2 is
            // compared with r1, otherwise r3 is. Example: FEvals r1 5, r2 2, r3 7 swap r1 and r2,
            // so the base vector has value 2.
            int tmp = 0;
            if (mainPop[r3].FEval > mainPop[r2].FEval)
            {
                //r2,r1,r3
                if (mainPop[r2].FEval < mainPop[r1].FEval)
                {
                    tmp = r1;
                    r1 = r2;
                    r2 = tmp;
                }
            }
            else
            {
                //r3,r1,r2
                if (mainPop[r3].FEval < mainPop[r1].FEval)
                {
                    tmp = r1;
                    r1 = r3;
                    r3 = tmp;
                }
            }

            for (int j = 0; j < dim; ++j)
            {
                // Uses the same binomial crossover as the other overload, with draws taken from
                // rngStream in coordinate order.
                if (rngStream.randU01() <= Cr || j == jRand)
                {//mutation
                    double newgen = mainPop[r1].Vector[j] + F * (mainPop[r2].Vector[j] - mainPop[r3].Vector[j]);

                    if (newgen < lowerBound[j] || newgen > upperBound[j])
                    {
                        newgen = Common.Zrdcad(newgen, this.lowerBound[j], this.upperBound[j]);
                    }

                    trial.Vector[j] = newgen;
                }
                else
                {//crossover
                    trial.Vector[j] = mainPop[targetIndex].Vector[j];
                }
            }

            return trial;
        }
            
    }
   
}
