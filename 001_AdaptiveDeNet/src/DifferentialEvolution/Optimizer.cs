/*
 * Minimizes a function over a box with four differential-evolution schemes: an archive-based
 * adaptive one (JADE), jDE with per-member F and CR, DE/rand/1/bin with fixed F and Cr, and one
 * whose trials come from Common.StrategyPool. Each scheme has three forms: one that evaluates the
 * Function given to the constructor, one that takes a delegate, and a benchmark form that uses
 * fEval and returns a CEC14Result holding the error FOPT - fX at the fractions of maxEvals queued
 * in FESMultipliers. Every run follows the same path. It builds a uniform random initial
 * population, then runs generations in which one trial per member is built from the unchanged
 * population and evaluated, and a second pass replaces each member that its trial does not lose
 * to. The nRand field is replaced at the start of each run and is read by the archive and p-best
 * helpers, so those helpers only work inside a run.
 */
using AdaptiveDeNet.CSV;
using System;
using System.Collections.Generic;

namespace AdaptiveDeNet.DifferentialEvolution
{
    /// <summary>
    /// Each public method is one complete run. Between runs the class keeps only the evaluator and
    /// the two random sources.
    /// </summary>
    public class Optimizer
    {
        /// <summary>
        /// Objective read by every form that takes no delegate. The parameterless constructor
        /// leaves it null, so those forms then throw NullReferenceException at their first
        /// evaluation, and only the delegate forms can be used.
        /// </summary>
        private Function fEval;
        /// <summary>
        /// Random source for initial positions, index picks, crossover draws and the helpers. Each
        /// run assigns a fresh RAND.Rand here, and the strategy-pool forms hand this same instance
        /// to Common.StrategyPool.
        /// </summary>
        private RAND.Rand nRand;
        /// <summary>
        /// Feeds only the MathNet Normal and Cauchy samples in the JADE forms. Unlike nRand, it is
        /// created once per Optimizer and kept across runs.
        /// </summary>
        private Random systemRandom = new Random();
        public Optimizer(Function fEval) { this.fEval = fEval; }
        public Optimizer() { }

        #region "jade"
        /// <summary>
        /// Runs the archive-based adaptive scheme on fEval. Each trial draws its own myF and myCR
        /// around the running means muF and muCR. Parents beaten or tied by their trial go into an
        /// archive A of up to N members. After each generation both means move toward the values
        /// that produced non-losing trials, weighted by c. The loop ends when the budget is spent
        /// or when FWORST - FOPT is no longer above myEpps.
        /// </summary>
        public Result JADE(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double c, double p)
        {
            // Both running means start at 0.5 and change only in the update at the end of each
            // generation.
            double muF = 0.5;
            double muCR = 0.5;
            // The archive has N slots. InsertToA fills them front to back and nothing here clears
            // one, so the filled slots are always the prefix of length PUnionAlength(A).
            Member[] A = new Member[N];
            nRand = new RAND.Rand();
            // FOPT tracks the lowest value seen in the run, and FWORST is recomputed from the
            // population after each generation.
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] popMember = new Member[N];
            Member[] triaMembers = new Member[N];
            Member triaMember;
            // Width of each coordinate's box, used to scale the initial draws. For example, bounds
            // -5 and 5 give 10, and a draw of 0.3 places the coordinate at 0.3 * 10 - 5 = -2.
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member member = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    member.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                member.FEval = fEval.Feval(member.Vector);
                if (member.FEval < FOPT) { FOPT = member.FEval; }
                popMember[n] = member;
            }
            FWORST = Common.Common.FindMax(popMember);
            // The N initial evaluations count toward the budget. The budget is checked only
            // between generations, so a run can end above maxEvals: with N = 50 and maxEvals 1020,
            // nEval is 1000 after 19 generations, passes the check, and ends at 1050.
            int nEval = N;
            while (nEval < maxEvals && (FWORST - FOPT) > myEpps)
            {
                // Per-member success records for this generation. An entry stays 0 unless that
                // member's trial did not lose, and both mean helpers treat 0 as no record.
                double[] SF = new double[N];
                double[] SCR = new double[N];
                for (int xi = 0; xi < N; xi++)
                {
                    // myF is a normal draw with spread 0.1 around muF, clamped to [0, 1]. myCR is
                    // a Cauchy draw with scale 0.1 around muCR, redrawn while it is not positive
                    // and capped at 1.
                    double myF = MathNet.Numerics.Distributions.Normal.Sample(systemRandom, muF, 0.1);
                    double myCR = MathNet.Numerics.Distributions.Cauchy.Sample(systemRandom, muCR, 0.1);
                    if (myF < 0) { myF = 0; }
                    if (myF > 1) { myF = 1; }
                    while (myCR <= 0)
                    {
                        myCR = MathNet.Numerics.Distributions.Cauchy.Sample(systemRandom, muCR, 0.1);
                    }
                    if (myCR >= 1) { myCR = 1; }
                    // The p-best member is chosen afresh for each trial from the population as it
                    // stood at the start of the generation.
                    int indexPBestMember = GetBestPMemberIndex(popMember, p);
                    int indexMember1 = nRand.Next(N);
                    // Recounted for every trial because InsertToA, called later in this same loop,
                    // can grow the archive during the generation. Indices below N pick from the
                    // population and the rest pick from the archive.
                    int PUnionAcount = N + PUnionAlength(A);
                    int indexMember2 = nRand.Next(PUnionAcount);
                    // indexMember1 must differ from xi, and indexMember2 must differ from both. An
                    // archive index is at least N, so it never equals either and is never redrawn.
                    // With an empty archive this needs N of at least 3, or the second loop never
                    // ends.
                    while (xi == indexMember1) { indexMember1 = nRand.Next(N); }
                    while (xi == indexMember2 || indexMember1 == indexMember2) { indexMember2 = nRand.Next(PUnionAcount); }
                    bool fromA = false;
                    // Maps a union index to an archive slot. For N = 50, an index of 53 reads
                    // A[3], which is filled because PUnionAcount being above 53 means at least
                    // four slots of the prefix are in use.
                    if (indexMember2 > N - 1)
                    {
                        fromA = true;
                        indexMember2 = indexMember2 - N;
                    }
                    triaMember = new Member(dim);
                    // jrand makes sure at least one coordinate always comes from the mutant
                    // formula, even when every crossover draw fails.
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        // The clamped normal sample myF is the per-coordinate probability of
                        // taking the mutant value, and myCR scales both difference terms in the
                        // mutant.
                        if (nRand.NextDouble() <= myF || j == jrand)
                        {
                            double valueMember2;

                            if (fromA) { valueMember2 = A[indexMember2].Vector[j]; }
                            else { valueMember2 = popMember[indexMember2].Vector[j]; }

                            // Mutant coordinate is parent + myCR * (p-best - parent) + myCR *
                            // (member1 - member2), where member2 may be archived. Example: parent
                            // 1, p-best 3, member1 2, member2 0 and myCR 0.5 give 1 + 1 + 1 = 3.
                            double valueJ = popMember[xi].Vector[j] + myCR * (popMember[indexPBestMember].Vector[j] - popMember[xi].Vector[j]) + myCR * (popMember[indexMember1].Vector[j] - valueMember2);

                            // Only coordinates outside [lowerBound, upperBound] go through
                            // Common.Zrdcad with that coordinate's bounds; values inside are kept
                            // as computed.
                            if (valueJ < lowerBound[j] || valueJ > upperBound[j]) { valueJ = Common.Common.Zrdcad(valueJ, lowerBound[j], upperBound[j]); }
                            triaMember.Vector[j] = valueJ;
                        }
                        else { triaMember.Vector[j] = popMember[xi].Vector[j]; }
                    }
                    triaMember.FEval = fEval.Feval(triaMember.Vector);
                    triaMembers[xi] = triaMember;
                    nEval += 1;

                    // A trial that is not worse sends its parent to the archive at once, before
                    // the parent is replaced, and records the myF and myCR that produced it. Once
                    // the archive is full, the parent overwrites a random slot.
                    if (triaMembers[xi].FEval <= popMember[xi].FEval)
                    {
                        InsertToA(popMember[xi], A);
                        SF[xi] = myF;
                        SCR[xi] = myCR;
                    }
                }

                //Elitism selection
                for (int xi = 0; xi < N; xi++)
                {
                    // Replacement waits until all N trials exist, so every trial in a generation
                    // was built from the same population. Ties go to the trial, which lets the
                    // population move across flat regions.
                    if (triaMembers[xi].FEval <= popMember[xi].FEval)
                    {
                        popMember[xi] = triaMembers[xi];
                        if (triaMembers[xi].FEval < FOPT) { FOPT = triaMembers[xi].FEval; }
                    }
                }
                // Recomputed after replacement so that the spread test in the loop condition sees
                // the new population.
                FWORST = Common.Common.FindMax(popMember);

                // muF moves toward the mean of the recorded myF values taken over their nonzero
                // entries, and muCR toward the square-weighted mean from meanL. With c = 0.1 and
                // no successes both helpers return 0, so muF = 0.5 becomes 0.45. With a single
                // success at 0.8, muF becomes 0.9 * 0.5 + 0.1 * 0.8 = 0.53.
                muF = (1 - c) * muF + c * meanA(SF, nEval);
                muCR = (1 - c) * muCR + c * meanL(SCR);
            }
            // Replacement keeps the better of parent and trial, so a member with FOPT's value
            // remains in the final population. Point comes from Common.GetBestMember over that
            // population.
            return new Result() { FuncEvals = nEval, Fmin = FOPT, Point = Common.Common.GetBestMember(popMember) };
        }

        /// <summary>
        /// Same algorithm, state and stopping rule as the first JADE form, but every evaluation
        /// calls the delegate. fEval is not needed here, so the parameterless constructor is
        /// enough.
        /// </summary>
        public Result JADE(Func<double[], double> function, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double c, double p)
        {
            double muF = 0.5;
            double muCR = 0.5;
            Member[] A = new Member[N];
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] popMember = new Member[N];
            Member[] triaMembers = new Member[N];
            Member triaMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member member = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    member.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                // Initial evaluations use the delegate and count toward the N evaluations that
                // nEval starts from.
                member.FEval = function(member.Vector);
                if (member.FEval < FOPT) { FOPT = member.FEval; }
                popMember[n] = member;
            }
            FWORST = Common.Common.FindMax(popMember);
            int nEval = N;
            while (nEval < maxEvals && (FWORST - FOPT) > myEpps)
            {
                double[] SF = new double[N];
                double[] SCR = new double[N];
                for (int xi = 0; xi < N; xi++)
                {
                    double myF = MathNet.Numerics.Distributions.Normal.Sample(systemRandom, muF, 0.1);
                    double myCR = MathNet.Numerics.Distributions.Cauchy.Sample(systemRandom, muCR, 0.1);
                    if (myF < 0) { myF = 0; }
                    if (myF > 1) { myF = 1; }
                    while (myCR <= 0)
                    {
                        myCR = MathNet.Numerics.Distributions.Cauchy.Sample(systemRandom, muCR, 0.1);
                    }
                    if (myCR >= 1) { myCR = 1; }
                    // Picked again for every trial, at a cost of about N * NP comparisons each
                    // time: with N = 100 and p = 0.05, that is 500.
                    int indexPBestMember = GetBestPMemberIndex(popMember, p);
                    int indexMember1 = nRand.Next(N);
                    int PUnionAcount = N + PUnionAlength(A);
                    int indexMember2 = nRand.Next(PUnionAcount);
                    while (xi == indexMember1) { indexMember1 = nRand.Next(N); }
                    // The same distinctness rules apply as in the first form: archive indices
                    // never collide, and an empty archive needs N of at least 3.
                    while (xi == indexMember2 || indexMember1 == indexMember2) { indexMember2 = nRand.Next(PUnionAcount); }
                    bool fromA = false;
                    if (indexMember2 > N - 1)
                    {
                        fromA = true;
                        indexMember2 = indexMember2 - N;
                    }
                    triaMember = new Member(dim);
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        if (nRand.NextDouble() <= myF || j == jrand)
                        {
                            double valueMember2;

                            if (fromA) { valueMember2 = A[indexMember2].Vector[j]; }
                            else { valueMember2 = popMember[indexMember2].Vector[j]; }

                            double valueJ = popMember[xi].Vector[j] + myCR * (popMember[indexPBestMember].Vector[j] - popMember[xi].Vector[j]) + myCR * (popMember[indexMember1].Vector[j] - valueMember2);

                            if (valueJ < lowerBound[j] || valueJ > upperBound[j]) { valueJ = Common.Common.Zrdcad(valueJ, lowerBound[j], upperBound[j]); }
                            triaMember.Vector[j] = valueJ;
                        }
                        else { triaMember.Vector[j] = popMember[xi].Vector[j]; }
                    }
                    // Each trial costs exactly one delegate call, so nEval counts delegate calls.
                    triaMember.FEval = function(triaMember.Vector);
                    triaMembers[xi] = triaMember;
                    nEval += 1;

                    if (triaMembers[xi].FEval <= popMember[xi].FEval)
                    {
                        InsertToA(popMember[xi], A);
                        SF[xi] = myF;
                        SCR[xi] = myCR;
                    }
                }

                //Elitism selection
                for (int xi = 0; xi < N; xi++)
                {
                    // The same not-worse test as the archive step above, so every parent archived
                    // in this generation is replaced here.
                    if (triaMembers[xi].FEval <= popMember[xi].FEval)
                    {
                        popMember[xi] = triaMembers[xi];
                        if (triaMembers[xi].FEval < FOPT) { FOPT = triaMembers[xi].FEval; }
                    }
                }
                FWORST = Common.Common.FindMax(popMember);

                // The means update once per generation, after replacement, using only this
                // generation's records.
                muF = (1 - c) * muF + c * meanA(SF, nEval);
                muCR = (1 - c) * muCR + c * meanL(SCR);
            }
            return new Result() { FuncEvals = nEval, Fmin = FOPT, Point = Common.Common.GetBestMember(popMember) };
        }

        /// <summary>
        /// Benchmark form of JADE on fEval. It skips the spread test and runs until nEval reaches
        /// maxEvals, then reports only the evaluation count and the error records. FESMultipliers
        /// is consumed as it goes, and each fraction it dequeues adds one FOPT - fX entry.
        /// </summary>
        public CEC14Result JADE(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double c, double p, Queue<double> FESMultipliers, double fX, int funcNum)
        {
            var result = new CEC14Result();
            double muF = 0.5;
            double muCR = 0.5;
            Member[] A = new Member[N];
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] popMember = new Member[N];
            Member[] triaMembers = new Member[N];
            Member triaMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member member = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    member.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                member.FEval = fEval.Feval(member.Vector);
                if (member.FEval < FOPT) { FOPT = member.FEval; }
                popMember[n] = member;
            }
            FWORST = Common.Common.FindMax(popMember);
            int nEval = N;
            // Only the budget ends this loop, so every fraction up to the final nEval / maxEvals
            // gets a record.
            while (nEval < maxEvals)
            {
                double[] SF = new double[N];
                double[] SCR = new double[N];
                for (int xi = 0; xi < N; xi++)
                {
                    double myF = MathNet.Numerics.Distributions.Normal.Sample(systemRandom, muF, 0.1);
                    double myCR = MathNet.Numerics.Distributions.Cauchy.Sample(systemRandom, muCR, 0.1);
                    if (myF < 0) { myF = 0; }
                    if (myF > 1) { myF = 1; }
                    while (myCR <= 0)
                    {
                        myCR = MathNet.Numerics.Distributions.Cauchy.Sample(systemRandom, muCR, 0.1);
                    }
                    if (myCR >= 1) { myCR = 1; }
                    // The trial construction from here to the evaluation matches the non-benchmark
                    // JADE forms step for step.
                    int indexPBestMember = GetBestPMemberIndex(popMember, p);
                    int indexMember1 = nRand.Next(N);
                    int PUnionAcount = N + PUnionAlength(A);
                    int indexMember2 = nRand.Next(PUnionAcount);
                    while (xi == indexMember1) { indexMember1 = nRand.Next(N); }
                    while (xi == indexMember2 || indexMember1 == indexMember2) { indexMember2 = nRand.Next(PUnionAcount); }
                    bool fromA = false;
                    if (indexMember2 > N - 1)
                    {
                        fromA = true;
                        indexMember2 = indexMember2 - N;
                    }
                    triaMember = new Member(dim);
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        if (nRand.NextDouble() <= myF || j == jrand)
                        {
                            double valueMember2;

                            if (fromA) { valueMember2 = A[indexMember2].Vector[j]; }
                            else { valueMember2 = popMember[indexMember2].Vector[j]; }

                            double valueJ = popMember[xi].Vector[j] + myCR * (popMember[indexPBestMember].Vector[j] - popMember[xi].Vector[j]) + myCR * (popMember[indexMember1].Vector[j] - valueMember2);

                            if (valueJ < lowerBound[j] || valueJ > upperBound[j]) { valueJ = Common.Common.Zrdcad(valueJ, lowerBound[j], upperBound[j]); }
                            triaMember.Vector[j] = valueJ;
                        }
                        else { triaMember.Vector[j] = popMember[xi].Vector[j]; }
                    }
                    triaMember.FEval = fEval.Feval(triaMember.Vector);
                    triaMembers[xi] = triaMember;
                    nEval += 1;

                    // Archive and success records update on the same not-worse test used by the
                    // replacement pass below.
                    if (triaMembers[xi].FEval <= popMember[xi].FEval)
                    {
                        InsertToA(popMember[xi], A);
                        SF[xi] = myF;
                        SCR[xi] = myCR;
                    }
                }

                //Elitism selection
                for (int xi = 0; xi < N; xi++)
                {
                    if (triaMembers[xi].FEval <= popMember[xi].FEval)
                    {
                        popMember[xi] = triaMembers[xi];
                        if (triaMembers[xi].FEval < FOPT) { FOPT = triaMembers[xi].FEval; }
                    }
                }
                FWORST = Common.Common.FindMax(popMember);

                // The mean update runs before the checkpoint loop, but records use FOPT alone, so
                // the order does not change them.
                muF = (1 - c) * muF + c * meanA(SF, nEval);
                muCR = (1 - c) * muCR + c * meanL(SCR);

                // A checkpoint fires in the first generation where nEval reaches the fraction
                // times maxEvals, and several may fire in one generation. For example, with N = 50,
                // maxEvals 10000 and fraction 0.1, it fires at 1000, after 19 generations.
                while (FESMultipliers.Count > 0 && nEval >= (FESMultipliers.Peek() * maxEvals))
                {
                    result.Records.Add(FOPT - fX);
                    FESMultipliers.Dequeue();
                }
            }
            // Records and FuncEvals are the only outputs here; no final position is returned.
            result.FuncEvals = nEval;
            return result;
        }

        /// <summary>
        /// Adds member to the archive by reference. The first null slot takes it, and once all
        /// A.Length slots are filled it overwrites a slot chosen by nRand.Next(A.Length). Storing
        /// the reference is enough because replacement puts a new object in the population slot
        /// instead of changing the archived one.
        /// </summary>
        private void InsertToA(Member member, Member[] A)
        {
            bool inserted = false;
            for (int i = 0; i < A.Length; i++)
            {
                if (A[i] == null)
                {
                    A[i] = member;
                    inserted = true;
                    break;
                }
            }

            if (!inserted)
            {
                A[nRand.Next(A.Length)] = member;
            }
        }

        /// <summary>
        /// Counts filled archive slots. Filling goes front to back, so the count is also one past
        /// the highest valid archive index.
        /// </summary>
        private int PUnionAlength(Member[] A)
        {
            int PUnionAlength = 0;
            for (int i = 0; i < A.Length; i++)
            {
                if (A[i] != null)
                {
                    PUnionAlength += 1;
                }
            }
            return PUnionAlength;
        }

        /// <summary>
        /// This returns the index of a member chosen at random from the NP best by fitness, at
        /// least one. For example, with N = 100 and p = 0.05, NP is 5. Each pass finds the member
        /// that follows the previous pick by value, and among equal values by index.
        /// </summary>
        private int GetBestPMemberIndex(Member[] mainPop, double p)
        {
            // Rounds N * p to the nearest integer, with a floor of 1. For example, N = 10 and p =
            // 0.05 give 0.5, which Math.Round takes to the even value 0 and Math.Max raises to 1.
            int NP = Math.Max(1, (int)Math.Round(mainPop.Length * p));
            int[] pMemberIndexArray = new int[NP];
            // Starting at double.MinValue with index -1 lets the first pass take the lowest value,
            // and the lowest index among equals. Each later pass resumes just after the previous
            // pick.
            double minFEval = double.MinValue;
            int minIndex = -1;

            for (int i = 0; i < NP; i++)
            {
                // fevalBuff restarts on each pass, and the strict > keeps the first index holding
                // the smallest value still allowed.
                double fevalBuff = double.MaxValue;
                for (int j = 0; j < mainPop.Length; j++)
                {
                    // The comparison against minFEval and minIndex is what moves each pass to the
                    // next member, so a value shared by several members is picked once for each.
                    if (fevalBuff > mainPop[j].FEval && (mainPop[j].FEval > minFEval || (mainPop[j].FEval == minFEval && j > minIndex)))
                    {
                        pMemberIndexArray[i] = j;
                        fevalBuff = mainPop[j].FEval;
                    }
                }
                minFEval = fevalBuff;
                minIndex = pMemberIndexArray[i];
            }
            // Picks uniformly among the NP gathered indices with nRand, so a run must have set
            // nRand first.
            return pMemberIndexArray[nRand.Next(NP)];
        }

        /// <summary>
        /// Returns the sum of squares over the sum, which weights larger entries more: {0.5, 1.0}
        /// give (0.25 + 1) / 1.5 ≈ 0.833, against an arithmetic mean of 0.75. Zero entries add
        /// nothing to either sum, so members without a record drop out. When all entries are 0 the
        /// division gives NaN and the method returns 0.
        /// </summary>
        private double meanL(double[] Sf)
        {
            double squareSum = 0;
            for (int i = 0; i < Sf.Length; i++)
            {
                squareSum += Sf[i] * Sf[i];
            }

            double linearSum = 0;
            for (int i = 0; i < Sf.Length; i++)
            {
                linearSum += Sf[i];
            }
            double fraction = (squareSum / linearSum);
            if (double.IsNaN(fraction) || double.IsInfinity(fraction)) { return 0; }
            else { return fraction; }
        }

        /// <summary>
        /// Arithmetic mean of the nonzero entries. Zeros are left out of the count as well as the
        /// sum, so {0.4, 0, 0.6} gives 0.5. A recorded value of exactly 0, such as a myF clamped to
        /// 0, counts as no record. With no nonzero entries it returns 0.
        /// </summary>
        private double meanA(double[] Scr, int popEvals)
        {
            double sum = 0;
            double n = 0;
            for (int i = 0; i < Scr.Length; i++)
            {
                sum += Scr[i];
                if (Scr[i] != 0) { n++; }
            }
            if (n == 0 || sum == 0) { return 0; }
            return sum / n;
        }
        #endregion

        #region "jdeopt"

        /// <summary>
        /// Runs jDE on fEval. Each member carries its own F and CR, trials use DE/rand/1 mutation
        /// with binomial crossover, and a trial's F and CR survive only if the trial replaces its
        /// parent. It stops at the budget or when FWORST - FOPT is no longer above myEpps.
        /// </summary>
        public Result jDE(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double pi1, double pi2)
        {
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            jDeMember[] MainPop = new jDeMember[N];
            jDeMember[] TrialPop = new jDeMember[N];
            jDeMember TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                jDeMember mainPopMem = new jDeMember(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.VectorJ[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                mainPopMem.FEvalJ = fEval.Feval(mainPopMem.VectorJ);
                if (mainPopMem.FEvalJ < FOPT) { FOPT = mainPopMem.FEvalJ; }
                // Initial F and CR are raw nRand draws, whereas later resets keep F at 0.1 or
                // above.
                mainPopMem.F = nRand.NextDouble();
                mainPopMem.CR = nRand.NextDouble();
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Main loop
            while (nEval < maxEvals && (FWORST - FOPT) > myEpps)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    TestMember = new jDeMember(dim);
                    // The trial starts with its parent's parameters, and this copy is how
                    // successful F and CR values are inherited.
                    TestMember.CR = MainPop[population].CR;
                    TestMember.F = MainPop[population].F;

                    // randomVals[1] and [3] decide whether to reset F and CR, with probabilities
                    // pi1 and pi2, and [0] and [2] supply the new values. For example,
                    // randomVals[0] = 0.5 gives F = 0.1 + 0.45 = 0.55. All four draws are taken
                    // whether or not a reset happens.
                    double[] randomVals = new double[4];
                    for (int k = 0; k < 4; k++)
                    {
                        randomVals[k] = nRand.NextDouble();
                    }
                    if (randomVals[1] < pi1)
                    {
                        TestMember.F = 0.1 + (randomVals[0] * 0.9);
                    }
                    if (randomVals[3] < pi2)
                    {
                        TestMember.CR = randomVals[2];
                    }

                    //Individual randomly selected
                    int a = nRand.Next(N);
                    int b = nRand.Next(N);
                    int c = nRand.Next(N);
                    // a, b and c must differ from the current member and from each other, which
                    // requires N of at least 4; with fewer, the last loop never ends.
                    while (population == a) { a = nRand.Next(N); }
                    while (population == b || a == b) { b = nRand.Next(N); }
                    while (population == c || a == c || b == c) { c = nRand.Next(N); }
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        // Crossover uses the trial's possibly reset CR, so a new CR affects the
                        // very trial it was drawn for.
                        if (nRand.NextDouble() <= TestMember.CR || j == jrand)
                        {
                            // Mutant coordinate is a + F * (b - c). For example, a = 1, b = 4, c =
                            // 2 and F = 0.5 give 1 + 0.5 * 2 = 2.
                            double value = MainPop[a].VectorJ[j] + TestMember.F * (MainPop[b].VectorJ[j] - MainPop[c].VectorJ[j]);
                            if (value < lowerBound[j] || value > upperBound[j]) { value = Common.Common.Zrdcad(value, lowerBound[j], upperBound[j]); }
                            TestMember.VectorJ[j] = value;
                        }
                        else { TestMember.VectorJ[j] = MainPop[population].VectorJ[j]; }
                    }

                    TestMember.FEvalJ = fEval.Feval(TestMember.VectorJ);
                    TrialPop[population] = TestMember;
                    nEval += 1;
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    // Accepting a trial also adopts its F and CR, because the whole trial object
                    // replaces the parent.
                    if (TrialPop[population].FEvalJ <= MainPop[population].FEvalJ)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEvalJ < FOPT) { FOPT = TrialPop[population].FEvalJ; }
                    }
                }
                FWORST = Common.Common.FindMax(MainPop);
            }

            return new Result() { FuncEvals = nEval, Fmin = FOPT, Point = Common.Common.GetBestMember(MainPop) };
        }

        /// <summary>
        /// Same jDE run as the first form, with each evaluation made through the delegate, so fEval
        /// may be null.
        /// </summary>
        public Result jDE(Func<double[], double> function, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double pi1, double pi2)
        {
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            jDeMember[] MainPop = new jDeMember[N];
            jDeMember[] TrialPop = new jDeMember[N];
            jDeMember TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                jDeMember mainPopMem = new jDeMember(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.VectorJ[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                // F and CR are drawn after the evaluation, as in the first form, so the delegate
                // sees only the position.
                mainPopMem.FEvalJ = function(mainPopMem.VectorJ);
                if (mainPopMem.FEvalJ < FOPT) { FOPT = mainPopMem.FEvalJ; }
                mainPopMem.F = nRand.NextDouble();
                mainPopMem.CR = nRand.NextDouble();
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Main loop
            while (nEval < maxEvals && (FWORST - FOPT) > myEpps)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    TestMember = new jDeMember(dim);
                    TestMember.CR = MainPop[population].CR;
                    TestMember.F = MainPop[population].F;

                    double[] randomVals = new double[4];
                    for (int k = 0; k < 4; k++)
                    {
                        randomVals[k] = nRand.NextDouble();
                    }
                    if (randomVals[1] < pi1)
                    {
                        TestMember.F = 0.1 + (randomVals[0] * 0.9);
                    }
                    if (randomVals[3] < pi2)
                    {
                        TestMember.CR = randomVals[2];
                    }

                    //Individual randomly selected
                    int a = nRand.Next(N);
                    int b = nRand.Next(N);
                    int c = nRand.Next(N);
                    // The distinctness rules need N of at least 4 here too.
                    while (population == a) { a = nRand.Next(N); }
                    while (population == b || a == b) { b = nRand.Next(N); }
                    while (population == c || a == c || b == c) { c = nRand.Next(N); }
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        if (nRand.NextDouble() <= TestMember.CR || j == jrand)
                        {
                            double value = MainPop[a].VectorJ[j] + TestMember.F * (MainPop[b].VectorJ[j] - MainPop[c].VectorJ[j]);
                            if (value < lowerBound[j] || value > upperBound[j]) { value = Common.Common.Zrdcad(value, lowerBound[j], upperBound[j]); }
                            TestMember.VectorJ[j] = value;
                        }
                        else { TestMember.VectorJ[j] = MainPop[population].VectorJ[j]; }
                    }

                    TestMember.FEvalJ = function(TestMember.VectorJ);
                    TrialPop[population] = TestMember;
                    nEval += 1;
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    // Ties go to the trial, so its parameters take over even without improvement.
                    if (TrialPop[population].FEvalJ <= MainPop[population].FEvalJ)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEvalJ < FOPT) { FOPT = TrialPop[population].FEvalJ; }
                    }
                }
                FWORST = Common.Common.FindMax(MainPop);
            }

            return new Result() { FuncEvals = nEval, Fmin = FOPT, Point = Common.Common.GetBestMember(MainPop) };
        }

        /// <summary>
        /// Benchmark form of jDE on fEval. Unlike the other benchmark forms, it also stops once
        /// FOPT is within 1e-07 of fX. Fractions not yet reached at that point stay in the queue
        /// with no record, and if the initial population is already that close, the loop never runs
        /// and no records are made.
        /// </summary>
        public CEC14Result jDE(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double pi1, double pi2, Queue<double> FESMultipliers, double fX)
        {
            var result = new CEC14Result();
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            jDeMember[] MainPop = new jDeMember[N];
            jDeMember[] TrialPop = new jDeMember[N];
            jDeMember TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                jDeMember mainPopMem = new jDeMember(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.VectorJ[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                mainPopMem.FEvalJ = fEval.Feval(mainPopMem.VectorJ);
                if (mainPopMem.FEvalJ < FOPT) { FOPT = mainPopMem.FEvalJ; }
                mainPopMem.F = nRand.NextDouble();
                mainPopMem.CR = nRand.NextDouble();
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Main loop
            while (nEval < maxEvals && (FOPT - fX) > 1e-07)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    TestMember = new jDeMember(dim);
                    TestMember.CR = MainPop[population].CR;
                    TestMember.F = MainPop[population].F;

                    double[] randomVals = new double[4];
                    for (int k = 0; k < 4; k++)
                    {
                        randomVals[k] = nRand.NextDouble();
                    }
                    // Same reset rule as the other jDE forms: F lands in [0.1, 1.0) only if
                    // nRand.NextDouble stays below 1.
                    if (randomVals[1] < pi1)
                    {
                        TestMember.F = 0.1 + (randomVals[0] * 0.9);
                    }
                    if (randomVals[3] < pi2)
                    {
                        TestMember.CR = randomVals[2];
                    }

                    //Individual randomly selected
                    int a = nRand.Next(N);
                    int b = nRand.Next(N);
                    int c = nRand.Next(N);
                    // Needs N of at least 4 for these loops to finish.
                    while (population == a) { a = nRand.Next(N); }
                    while (population == b || a == b) { b = nRand.Next(N); }
                    while (population == c || a == c || b == c) { c = nRand.Next(N); }
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        if (nRand.NextDouble() <= TestMember.CR || j == jrand)
                        {
                            double value = MainPop[a].VectorJ[j] + TestMember.F * (MainPop[b].VectorJ[j] - MainPop[c].VectorJ[j]);
                            if (value < lowerBound[j] || value > upperBound[j]) { value = Common.Common.Zrdcad(value, lowerBound[j], upperBound[j]); }
                            TestMember.VectorJ[j] = value;
                        }
                        else { TestMember.VectorJ[j] = MainPop[population].VectorJ[j]; }
                    }

                    TestMember.FEvalJ = fEval.Feval(TestMember.VectorJ);
                    TrialPop[population] = TestMember;
                    nEval += 1;
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    if (TrialPop[population].FEvalJ <= MainPop[population].FEvalJ)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEvalJ < FOPT) { FOPT = TrialPop[population].FEvalJ; }
                    }
                }
                // FWORST is kept current although this form's loop condition reads FOPT instead.
                FWORST = Common.Common.FindMax(MainPop);

                // The checkpoint fires once nEval reaches fraction times maxEvals, as in the JADE
                // benchmark form.
                while (FESMultipliers.Count > 0 && nEval >= (FESMultipliers.Peek() * maxEvals))
                {
                    result.Records.Add(FOPT - fX);
                    FESMultipliers.Dequeue();
                }
            }

            result.FuncEvals = nEval;
            return result;
        }
        #endregion

        #region "de"

        /// <summary>
        /// Classic DE/rand/1/bin on fEval with fixed F and Cr. Each coordinate comes from the
        /// mutant with probability Cr, plus the jrand coordinate, and F scales the difference b -
        /// c. It stops at the budget or when FWORST - FOPT is no longer above myEpps.
        /// </summary>
        public Result de_rand_1_bin(double F, double Cr, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps)
        {
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] MainPop = new Member[N];
            Member[] TrialPop = new Member[N];
            Member TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member mainPopMem = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                mainPopMem.FEval = fEval.Feval(mainPopMem.Vector);
                if (mainPopMem.FEval < FOPT) { FOPT = mainPopMem.FEval; }
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Main loop
            while (nEval < maxEvals && (FWORST - FOPT) > myEpps)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    TestMember = new Member(dim);

                    //Individual randomly selected
                    int a = nRand.Next(N);
                    int b = nRand.Next(N);
                    int c = nRand.Next(N);
                    // The three donors must be distinct from the target and from each other, so N
                    // must be at least 4.
                    while (population == a) { a = nRand.Next(N); }
                    while (population == b || a == b) { b = nRand.Next(N); }
                    while (population == c || a == c || b == c) { c = nRand.Next(N); }
                    // jrand keeps at least one mutant coordinate even when Cr is 0.
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        if (nRand.NextDouble() <= Cr || j == jrand)
                        {
                            // With F = 0.8, a = 0, b = 1 and c = -1, the mutant coordinate is 1.6
                            // before any bound handling.
                            double value = MainPop[a].Vector[j] + F * (MainPop[b].Vector[j] - MainPop[c].Vector[j]);
                            if (value < lowerBound[j] || value > upperBound[j]) { value = Common.Common.Zrdcad(value, lowerBound[j], upperBound[j]); }
                            TestMember.Vector[j] = value;
                        }
                        else { TestMember.Vector[j] = MainPop[population].Vector[j]; }
                    }



                    TestMember.FEval = fEval.Feval(TestMember.Vector);
                    TrialPop[population] = TestMember;
                    nEval += 1;
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    // Synchronous replacement: every trial of this generation was built from the
                    // population before any of them was accepted.
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEval < FOPT) { FOPT = TrialPop[population].FEval; }
                    }
                }
                FWORST = Common.Common.FindMax(MainPop);
            }

            return new Result() { FuncEvals = nEval, Fmin = FOPT, Point = Common.Common.GetBestMember(MainPop) };
        }

        /// <summary>
        /// Delegate form of DE/rand/1/bin, with the same rules and stopping test as the fEval form.
        /// </summary>
        public Result de_rand_1_bin(Func<double[], double> function, double F, double Cr, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps)
        {
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] MainPop = new Member[N];
            Member[] TrialPop = new Member[N];
            Member TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member mainPopMem = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                mainPopMem.FEval = function(mainPopMem.Vector);
                if (mainPopMem.FEval < FOPT) { FOPT = mainPopMem.FEval; }
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Main loop
            while (nEval < maxEvals && (FWORST - FOPT) > myEpps)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    TestMember = new Member(dim);

                    //Individual randomly selected
                    int a = nRand.Next(N);
                    int b = nRand.Next(N);
                    int c = nRand.Next(N);
                    while (population == a) { a = nRand.Next(N); }
                    while (population == b || a == b) { b = nRand.Next(N); }
                    while (population == c || a == c || b == c) { c = nRand.Next(N); }
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        // Cr = 1 takes every coordinate from the mutant, and Cr = 0 takes only
                        // jrand.
                        if (nRand.NextDouble() <= Cr || j == jrand)
                        {
                            double value = MainPop[a].Vector[j] + F * (MainPop[b].Vector[j] - MainPop[c].Vector[j]);
                            if (value < lowerBound[j] || value > upperBound[j]) { value = Common.Common.Zrdcad(value, lowerBound[j], upperBound[j]); }
                            TestMember.Vector[j] = value;
                        }
                        else { TestMember.Vector[j] = MainPop[population].Vector[j]; }
                    }



                    TestMember.FEval = function(TestMember.Vector);
                    TrialPop[population] = TestMember;
                    nEval += 1;
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    // Ties go to the trial, as in the other schemes.
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEval < FOPT) { FOPT = TrialPop[population].FEval; }
                    }
                }
                FWORST = Common.Common.FindMax(MainPop);
            }

            return new Result() { FuncEvals = nEval, Fmin = FOPT, Point = Common.Common.GetBestMember(MainPop) };
        }

        /// <summary>
        /// Benchmark form of DE/rand/1/bin on fEval. It runs the whole budget and records FOPT - fX
        /// at each queued fraction reached.
        /// </summary>
        public CEC14Result de_rand_1_bin(double F, double Cr, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, Queue<double> FESMultipliers, double fX)
        {
            var result = new CEC14Result();
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] MainPop = new Member[N];
            Member[] TrialPop = new Member[N];
            Member TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member mainPopMem = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                mainPopMem.FEval = fEval.Feval(mainPopMem.Vector);
                if (mainPopMem.FEval < FOPT) { FOPT = mainPopMem.FEval; }
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Main loop
            while (nEval < maxEvals)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    TestMember = new Member(dim);

                    //Individual randomly selected
                    int a = nRand.Next(N);
                    int b = nRand.Next(N);
                    int c = nRand.Next(N);
                    while (population == a) { a = nRand.Next(N); }
                    while (population == b || a == b) { b = nRand.Next(N); }
                    while (population == c || a == c || b == c) { c = nRand.Next(N); }
                    int jrand = nRand.Next(dim);
                    for (int j = 0; j < dim; j++)
                    {
                        if (nRand.NextDouble() <= Cr || j == jrand)
                        {
                            double value = MainPop[a].Vector[j] + F * (MainPop[b].Vector[j] - MainPop[c].Vector[j]);
                            if (value < lowerBound[j] || value > upperBound[j]) { value = Common.Common.Zrdcad(value, lowerBound[j], upperBound[j]); }
                            TestMember.Vector[j] = value;
                        }
                        else { TestMember.Vector[j] = MainPop[population].Vector[j]; }
                    }



                    TestMember.FEval = fEval.Feval(TestMember.Vector);
                    TrialPop[population] = TestMember;
                    nEval += 1;
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEval < FOPT) { FOPT = TrialPop[population].FEval; }
                    }
                }

                // With N = 20 and maxEvals 1000, fractions 0.1 and 0.2 fire after generations 4
                // and 9, when nEval is 100 and 200.
                while (FESMultipliers.Count > 0 && nEval >= (FESMultipliers.Peek() * maxEvals))
                {
                    result.Records.Add(FOPT - fX);
                    FESMultipliers.Dequeue();
                }

                // Running the checkpoints before this recompute does not change the records, which
                // read only FOPT.
                FWORST = Common.Common.FindMax(MainPop);
            }
            result.FuncEvals = nEval;
            return result;
        }
        #endregion

        #region "b6e6rl"
        /// <summary>
        /// Variant whose trials come from Common.StrategyPool. The pool builds each trial from the
        /// population and the member index, and returns it with a first item that is handed back to
        /// EvalStrategyPool whenever the trial does not lose to its parent. n0 and delta go only to
        /// the pool's constructor. The run stops at the budget or on the myEpps spread test.
        /// </summary>
        public Result de_b6e6rl(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double n0, double delta)
        {
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] MainPop = new Member[N];
            Member[] TrialPop = new Member[N];
            Member TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member mainPopMem = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                mainPopMem.FEval = fEval.Feval(mainPopMem.Vector);
                if (mainPopMem.FEval < FOPT) { FOPT = mainPopMem.FEval; }
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Strategy pool
            Common.StrategyPool strPool = new Common.StrategyPool(dim, N, lowerBound, upperBound, nRand, n0, delta);
            //Main loop
            while (nEval < maxEvals && (FWORST - FOPT) > myEpps)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    // The pool is built after the initial population and shares nRand, so its
                    // draws interleave with this run's. GetTrialMember receives the population as
                    // it stood at the start of the generation, together with the index of the
                    // member the trial competes with.
                    var trialSolution = strPool.GetTrialMember(MainPop, population);
                    TestMember = trialSolution.Item2;


                    // FEval is set here from fEval, so every trial the pool produces costs one
                    // counted evaluation.
                    TestMember.FEval = fEval.Feval(TestMember.Vector);
                    TrialPop[population] = TestMember;
                    nEval += 1;

                    // The pool is credited right after each evaluation, on the same not-worse test
                    // as the replacement pass, so every credited trial is also accepted below.
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        strPool.EvalStrategyPool(trialSolution.Item1);
                    }
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    // Replacement runs after the pool has already been credited for this whole
                    // generation.
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEval < FOPT) { FOPT = TrialPop[population].FEval; }
                    }
                }
                FWORST = Common.Common.FindMax(MainPop);
            }

            return new Result() { FuncEvals = nEval, Fmin = FOPT, Point = Common.Common.GetBestMember(MainPop) };
        }

        /// <summary>
        /// Delegate form of the strategy-pool variant; only the evaluation calls differ from the
        /// fEval form.
        /// </summary>
        public Result de_b6e6rl(Func<double[], double> function, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double n0, double delta)
        {
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] MainPop = new Member[N];
            Member[] TrialPop = new Member[N];
            Member TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member mainPopMem = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                mainPopMem.FEval = function(mainPopMem.Vector);
                if (mainPopMem.FEval < FOPT) { FOPT = mainPopMem.FEval; }
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Strategy pool
            Common.StrategyPool strPool = new Common.StrategyPool(dim, N, lowerBound, upperBound, nRand, n0, delta);
            //Main loop
            while (nEval < maxEvals && (FWORST - FOPT) > myEpps)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    // The pool gets the unchanged MainPop for every trial of the generation, as in
                    // the fEval form.
                    var trialSolution = strPool.GetTrialMember(MainPop, population);
                    TestMember = trialSolution.Item2;


                    TestMember.FEval = function(TestMember.Vector);
                    TrialPop[population] = TestMember;
                    nEval += 1;

                    // Credit is given on ties as well as on improvements.
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        strPool.EvalStrategyPool(trialSolution.Item1);
                    }
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEval < FOPT) { FOPT = TrialPop[population].FEval; }
                    }
                }
                FWORST = Common.Common.FindMax(MainPop);
            }

            return new Result() { FuncEvals = nEval, Fmin = FOPT, Point = Common.Common.GetBestMember(MainPop) };
        }

        /// <summary>
        /// This is the benchmark form of the strategy-pool variant. It runs the full budget and
        /// records the error against fX at each checkpoint it reaches. myEpps is not used.
        /// </summary>
        public CEC14Result de_b6e6rl(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double n0, double delta, Queue<double> FESMultipliers, double fX)
        {
            var result = new CEC14Result();
            nRand = new RAND.Rand();
            double FOPT = double.MaxValue;
            double FWORST = double.MinValue;
            Member[] MainPop = new Member[N];
            Member[] TrialPop = new Member[N];
            Member TestMember;
            double[] xBD = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                xBD[i] = upperBound[i] - lowerBound[i];
            }
            //Initial population
            for (int n = 0; n < N; n++)
            {
                Member mainPopMem = new Member(dim);
                for (int j = 0; j < dim; j++)
                {
                    mainPopMem.Vector[j] = (nRand.NextDouble() * xBD[j]) + lowerBound[j];
                }
                mainPopMem.FEval = fEval.Feval(mainPopMem.Vector);
                if (mainPopMem.FEval < FOPT) { FOPT = mainPopMem.FEval; }
                MainPop[n] = mainPopMem;
            }
            FWORST = Common.Common.FindMax(MainPop);
            int nEval = N;

            //Strategy pool
            Common.StrategyPool strPool = new Common.StrategyPool(dim, N, lowerBound, upperBound, nRand, n0, delta);
            //Main loop
            while (nEval < maxEvals)
            {
                for (int population = 0; population < N; population++)
                {//Individual y
                    // Each call returns a new trial for the member at this index, built from the
                    // current MainPop.
                    var trialSolution = strPool.GetTrialMember(MainPop, population);
                    TestMember = trialSolution.Item2;


                    TestMember.FEval = fEval.Feval(TestMember.Vector);
                    TrialPop[population] = TestMember;
                    nEval += 1;

                    // The same not-worse test that credits the pool also decides replacement
                    // below.
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        strPool.EvalStrategyPool(trialSolution.Item1);
                    }
                }

                //Elitism selection
                for (int population = 0; population < N; population++)
                {
                    // Replacement updates FOPT, which the checkpoint records read next.
                    if (TrialPop[population].FEval <= MainPop[population].FEval)
                    {
                        MainPop[population] = TrialPop[population];
                        if (TrialPop[population].FEval < FOPT) { FOPT = TrialPop[population].FEval; }
                    }
                }

                // The checkpoint fires once nEval reaches fraction times maxEvals, as in the other
                // benchmark forms.
                while (FESMultipliers.Count > 0 && nEval >= (FESMultipliers.Peek() * maxEvals))
                {
                    result.Records.Add(FOPT - fX);
                    FESMultipliers.Dequeue();
                }

                FWORST = Common.Common.FindMax(MainPop);
            }

            // The count can exceed maxEvals by up to N - 1, because the budget is checked only
            // between generations.
            result.FuncEvals = nEval;
            return result;
        }
        #endregion
    }
}
