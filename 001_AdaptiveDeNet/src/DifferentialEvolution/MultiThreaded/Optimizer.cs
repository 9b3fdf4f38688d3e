/*
 * Runs the differential-evolution variants JADE, b6e6rl, de_rand_1_bin and jDE, splitting the
 * population into contiguous chunks with one worker per chunk. Each run fills flat double buffers
 * with random members, each stored as its coordinates followed by its fitness, then starts
 * threadCount workers. In each generation the coordinator sets every worker's go event, waits for
 * every done event, swaps the main and trial buffers, and updates any adaptive parameters. Workers
 * read only the main buffer and write only their own chunk of the trial buffer. Each run reassigns
 * the instance's event, flag and strategy fields, so runs on one instance must not overlap.
 */
using AdaptiveDeNet.CSV;
using AdaptiveDeNet.DifferentialEvolution.Common;
using AdaptiveDeNet.RAND;
using CEC14Lib;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.RootFinding;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace AdaptiveDeNet.DifferentialEvolution.MultiThreaded
{
    /// <summary>
    /// Holds the synchronisation handles and strategy state shared between the coordinating caller
    /// and the workers of the current run; every public run method reinitialises them before
    /// starting workers.
    /// </summary>
    public class Optimizer
    {
        private const double H = 12;
        /// <summary>
        /// Objective for every overload without a Func parameter: it scores the initial population
        /// and, outside the CEC14 overloads, every trial; workers call it concurrently.
        /// </summary>
        public Function fEval;
        /// <summary>
        /// This defaults to one worker per logical processor.
        /// </summary>
        public int threadCount = Environment.ProcessorCount;
        /// <summary>
        /// Start gate used only by the two de_rand_1_bin overloads that create dedicated threads;
        /// those workers block on it until the coordinator has started all of them.
        /// </summary>
        private ManualResetEvent mre = new ManualResetEvent(false);
        /// <summary>
        /// Start barrier for the thread-pool overloads: each worker signals once after its setup,
        /// and the coordinator waits on it before its first Set on any lockers element. Each run
        /// replaces it with one counting threadCount.
        /// </summary>
        private CountdownEvent countdown = new CountdownEvent(2);
        /// <summary>
        /// End barrier: each worker signals once after leaving its generation loop, and the
        /// coordinator waits on it before reading the final main buffer, so no worker is still
        /// running when the result is built.
        /// </summary>
        private CountdownEvent outerCountdown = new CountdownEvent(2);
        /// <summary>
        /// Per-worker go signals: the coordinator sets all of them to start a generation, and each
        /// worker resets its own right after waking, so the next Set is needed before it runs
        /// again.
        /// </summary>
        private ManualResetEventSlim[] lockers = new ManualResetEventSlim[2];
        /// <summary>
        /// Per-worker finished signals: a worker sets its entry once its whole chunk is written,
        /// and the coordinator waits on and resets every entry before swapping buffers.
        /// </summary>
        private ManualResetEventSlim[] doneEvents = new ManualResetEventSlim[2];
        /// <summary>
        /// Generator used only on the coordinator thread to place the initial population and, in
        /// jDE, the initial Cr and F pairs; workers draw from their own RngStream instead.
        /// </summary>
        private Rand nRand;
        /// <summary>
        /// Loop flag each worker checks after finishing a pass; a run sets it true before starting
        /// workers and false once its own generation loop ends.
        /// </summary>
        private bool condition = true;
        /// <summary>
        /// Guards the JADE archive A and its count sizeA, and the strategy probability rewrite in
        /// EvalStrategyPool.
        /// </summary>
        object locker = new object();
        /// <summary>
        /// One success counter per b6e6rl strategy, stored at offset 16 + 16·i so that counters are
        /// 128 bytes apart; workers increment them with Interlocked, and the coordinator reads them
        /// between generations.
        /// </summary>
        public long[] strategySuccesses;
        /// <summary>
        /// Selection probabilities of the twelve b6e6rl strategies: workers read them for every
        /// member, and the coordinator rewrites them only while all workers are parked.
        /// </summary>
        public double[] stratPropabilities = new double[12];
        /// <summary>
        /// Constant added to every strategy's success count in EvalStrategyPool and NjSum; each
        /// b6e6rl run stores its argument here.
        /// </summary>
        private double n0;
        /// <summary>
        /// Threshold for EvalStrategyPool: once any strategy's share falls below it, both
        /// probabilities and counters are reset.
        /// </summary>
        private double delta;

        /// <summary>
        /// Chunk bounds and buffer sizes come from threadCount, and workers read it during the run,
        /// so it must only be changed between runs.
        /// </summary>
        public int ThreadCount
        {
            get { return threadCount; }
            set { threadCount = value; }
        }

        /// <summary>
        /// Returns the pseudo-handle of the calling thread; the de_rand_1_bin overloads that create
        /// dedicated threads pass it to SetThreadAffinityMask.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();
        /// <summary>
        /// Returns the operating-system id of the calling thread, which the thread-pool overloads
        /// match against Process.Threads to find the ProcessThread to pin.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();
        /// <summary>
        /// Restricts the thread behind hThread to the cores set in the mask; it is called only on
        /// Windows.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern UIntPtr SetThreadAffinityMask(IntPtr hThread, UIntPtr dwThreadAffinityMask);

        /// <summary>
        /// nRand created here is replaced at the start of every run, so each run gets a fresh
        /// generator after the package seed is set.
        /// </summary>
        public Optimizer(Function fEval)
        {
            this.fEval = fEval;
            this.nRand = new Rand();
        }

        /// <summary>
        /// Leaves fEval null, so only the overloads that take a Func can run on an instance built
        /// this way.
        /// </summary>
        public Optimizer()
        {
        }

        /// <summary>
        /// Returns the highest fitness among the members listed in fitnessPointers. It starts from
        /// Double.MinValue, so any finite fitness replaces it; an empty list returns that start
        /// value, and NaN fitness values never win the comparison.
        /// </summary>
        private double FindMax(double[] Q, int[] fitnessPointers)
        {
            double max = Double.MinValue;
            for (int i = 0; i < fitnessPointers.Length; i++)
            {
                if (max < Q[fitnessPointers[i]])
                    max = Q[fitnessPointers[i]];
            }
            return max;
        }

        /// <summary>
        /// Returns the lowest fitness in the same way as FindMax, starting from Double.MaxValue; an
        /// empty list returns that value, and NaN values are never taken.
        /// </summary>
        private double FindMin(double[] Q, int[] fitnessPointers)
        {
            double min = Double.MaxValue;
            for (int i = 0; i < fitnessPointers.Length; i++)
            {
                if (min > Q[fitnessPointers[i]])
                    min = Q[fitnessPointers[i]];
            }
            return min;
        }

        /// <summary>
        /// Runs JADE with an external archive, scoring trials with CEC14func and recording the
        /// error above fX at each FESMultipliers checkpoint. Only the evaluation budget stops it.
        /// Workers create their own lockers entries before signalling countdown, and the first two
        /// workers are pinned to cores.
        /// </summary>
        public CEC14Result JADE(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double c, double p, Queue<double> FESMultipliers, double fX, int funcNum)
        {
            // All shared handles are recreated here, so handles left set or counted down by an
            // earlier run on this instance do not leak into this one.
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            // uCr and uF are locals captured by the worker lambdas, so workers sample around
            // whatever values the coordinator last wrote between generations.
            double uCr = 0.5, uF = 0.5;

            CEC14Result cec14res = new CEC14Result();
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            // Masking keeps the low 31 bits of the tick count, giving a non-negative seed below
            // 2^31; the same value fills all six seed components.
            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            // The package seed is set before nRand and before any worker creates its RngStream in
            // this run.
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue;
            // Per-coordinate width of the box; a uniform draw in [0,1) times this width plus the
            // lower bound lands inside the bounds.
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            // Starts at N because the initial population has already been evaluated once per
            // member.
            int popEvals = N;

            // Sixteen unused doubles (128 bytes) at the start, and sixteen more between
            // consecutive worker chunks, so chunks written by different workers never share a
            // 64-byte cache line.
            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            int[] SArchivePointers = new int[N];
            // Size = padding + N·(dim+1) + threadCount·spacing. With dim 2, N 10 and 4 workers
            // that is 16 + 30 + 64 = 110, and member 9 (chunk 3) sits at 16 + 27 + 48 = 91 with
            // its fitness at 93.
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            // The archive reuses the population layout: archive slot k holds dim coordinates at
            // populationPointers[k], and its fitness slot is never written.
            double[] A = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            int sizeA = 0;
            // One slot per member at padding + j + i·spacing, so each worker's Cr and F results
            // also sit in their own padded block.
            double[] Scr = new double[padding + N + (threadCount * spacing)];
            double[] Sf = new double[padding + N + (threadCount * spacing)];

            int memberIndex = 0;
            for (int i = 0; i < threadCount; i++)
            {
                // Chunk bounds come from integer division: N 10 over 4 workers gives starts 0, 2,
                // 5, 7 and end 10, so chunk sizes are 2, 3, 2, 3. The same formula is used in the
                // workers, which keeps these pointers aligned with each worker's members.
                for (int j = N * i / threadCount, upperLimit = N * (i + 1) / threadCount; j < upperLimit; j++)
                {
                    // memberIndex advances in member order, so it always equals j, and
                    // SArchivePointers[n] is the slot of member n. For example, member 5 in chunk
                    // 2 maps to 16 + 5 + 32 = 53.
                    SArchivePointers[memberIndex] = padding + j + (i * spacing);
                    memberIndex++;
                }
            }

            // h counts members in order as well, so populationPointers[j] and fitnessPointers[j]
            // describe member j.
            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                // x is reused for every member in the chunk; Array.Copy below copies it into the
                // buffer, so later draws do not disturb stored members.
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    // Member j of chunk i starts after the padding, j earlier members of dim+1
                    // doubles each, and i spacing gaps; its fitness follows directly at popPointer
                    // + dim.
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = fEval.Feval(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    // Only mainPopHolder is filled; trialsPopHolder is filled entirely by the
                    // first generation, because every worker writes each of its members there.
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            FindMax(mainPopHolder, fitnessPointers);
            // The coordinator keeps fMin as the lowest fitness in the current main buffer; it
            // feeds the checkpoint records.
            fMin = FindMin(mainPopHolder, fitnessPointers);

            long[] affinity = new long[2];
            // Worker 0 is pinned to core 0 and worker 1 to core 2. Any further workers are left
            // unpinned.
            affinity[0] = 0b0001;
            affinity[1] = 0b0100;

            // iThread copies g in each iteration, because all lambdas would otherwise share the
            // single loop variable g and could see a later value.
            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                // The lambda captures mainPopHolder, trialsPopHolder, sizeA, uCr and uF as shared
                // variables, so the coordinator's buffer swap and parameter updates are seen by
                // the workers in the next pass.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    #region Node Parameters
                    // The handle is created here, before countdown.Signal. The coordinator does
                    // not touch lockers until countdown.Wait returns, so it never reads a null
                    // element. It starts unset, so even the first pass waits for the coordinator.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    // The same integer split as the initial fill, so this worker handles exactly
                    // the members whose slots lie in its padded block.
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int dimLimit = dim - 1;
                    // Each worker draws from its own stream, so no generator state is shared
                    // between threads.
                    RngStream localStream = new RngStream();

                    // Only workers whose index has an entry in affinity are pinned, and only on
                    // Windows; ProcessorAffinity takes the mask value directly.
                    if (OperatingSystem.IsWindows() && iThread < affinity.Length)
                    {
                        uint unmanagedId = GetCurrentThreadId();
                        // The pool thread's ProcessThread is found by matching the OS thread id;
                        // the affinity applies to that OS thread.
                        ProcessThread thread = Process.GetCurrentProcess().Threads.Cast<ProcessThread>().Where(entry => entry.Id == unmanagedId).First();
                        thread.ProcessorAffinity = (IntPtr)affinity[iThread];
                    }

                    CEC14func cec14func = new CEC14func(30, funcNum);
                    double fTrial = 0;

                    int n = nChunkStart;
                    double[] x = new double[dim];

                    double popCr = 0;
                    double popF = 0;

                    // Signalled only after the lockers entry and all locals exist, so the
                    // coordinator cannot Set an event before the worker is ready to wait on it.
                    countdown.Signal();
                    #endregion
                    do
                    {
                        #region Do
                        #region For
                        // Resetting right after waking is safe, because the coordinator sets this
                        // event again only after this worker has set doneEvents, which comes later
                        // in the pass.
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        n = nChunkStart;
                        for (; n < nChunkEnd; n++)
                        {
                            // Cr is drawn from a normal distribution around uCr with standard
                            // deviation 0.1 and then clipped to [0,1]; a draw of 1.07, for
                            // example, becomes 1.
                            popCr = Normal.Sample(localStream, uCr, 0.1);
                            // F is drawn from a Cauchy distribution with location uF and scale
                            // 0.1; the loop below redraws every non-positive value, and any value
                            // of 1 or more is capped at 1.
                            popF = Cauchy.Sample(localStream, uF, 0.1);

                            if (popCr < 0)
                            {
                                popCr = 0;
                            }
                            else if (popCr > 1)
                            {
                                popCr = 1;
                            }
                            while (popF <= 0)
                            {
                                popF = Cauchy.Sample(localStream, uF, 0.1);
                            }

                            if (popF >= 1.0)
                            {
                                popF = 1.0;
                            }
                            // best is one member drawn at random from the lowest-fitness group
                            // that GetBestPMemberIndex selects; that function re-scans
                            // mainPopHolder on every call.
                            int best = GetBestPMemberIndex(mainPopHolder, fitnessPointers, p, N, localStream);
                            int popMem2 = localStream.Next(N);
                            // Indices below N pick population members, and higher ones pick
                            // archive entries. With N 50 and sizeA 20, a draw of 63 becomes
                            // archive slot 13.
                            int PUnionAcount = N + sizeA;
                            int popMem4 = localStream.Next(PUnionAcount);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.Next(N);
                            }
                            // popMem4 is compared with popMem2 before the archive offset is
                            // removed, so any archive draw already differs from popMem2.
                            while (n == popMem2 || popMem2 == popMem4)
                            {
                                popMem4 = localStream.Next(PUnionAcount);
                            }
                            bool archive = false;
                            if (popMem4 > N - 1)
                            {
                                archive = true;
                                popMem4 -= N;
                            }
                            // The archive vector is copied into x under locker, because another
                            // worker may be overwriting that slot at the same moment.
                            if (archive)
                            {
                                lock (locker)
                                {
                                    for (int k = 0; k < dim; k++)
                                    {
                                        x[k] = A[populationPointers[popMem4] + k];
                                    }
                                }
                            }
                            // Coordinate jrand always takes the mutated value, so a trial differs
                            // from its parent in at least one coordinate even when Cr is 0.
                            int jrand = localStream.randInt(0, dimLimit);
                            // This equals populationPointers[n], because n lies in this worker's
                            // chunk and both use the same layout formula.
                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;
                            int p1 = popPointer;
                            int j = 0;
                            // Binomial crossover: each coordinate takes the mutated value when its
                            // uniform draw is at most Cr or when it is jrand; otherwise it copies
                            // the parent's coordinate.
                            while (p1 < fitnessPointer)
                            {
                                if ((localStream.randU01() <= popCr) || (j == jrand))
                                {
                                    if (archive)
                                    {
                                        // x[j] still holds the archive coordinate here, because
                                        // coordinate j of x is read in the same step that
                                        // overwrites it. Reusing x as the archive buffer therefore
                                        // works.
                                        x[j] = mainPopHolder[populationPointers[n] + j] + popF * (mainPopHolder[populationPointers[best] + j] - mainPopHolder[populationPointers[n] + j]) + popF * (mainPopHolder[populationPointers[popMem2] + j] - x[j]);
                                    }
                                    else
                                    {
                                        // The mutated value moves member n toward best by F and
                                        // adds F times the difference between popMem2 and popMem4.
                                        x[j] = mainPopHolder[populationPointers[n] + j] + popF * (mainPopHolder[populationPointers[best] + j] - mainPopHolder[populationPointers[n] + j]) + popF * (mainPopHolder[populationPointers[popMem2] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    }
                                    // Only out-of-bounds coordinates are passed to
                                    // Common.Common.Zrdcad together with their bounds; in-range
                                    // values are kept as they are.
                                    if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                    {
                                        x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    x[j] = mainPopHolder[p1];
                                }
                                p1++;
                                j++;
                            }
                            fTrial = cec14func.FEval(x, 30, funcNum);
                            // Using <= lets a trial with equal fitness replace its parent, so the
                            // population can move across flat regions.
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                // Every member's trial-buffer slot is written on both branches, so
                                // after the pass the trial buffer holds a complete next
                                // generation.
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(x, 0, trialsPopHolder, popPointer, dim);
                                // When the archive is full, a replaced parent overwrites a random
                                // slot under the lock. Otherwise it is appended, and the count is
                                // raised, under the same lock.
                                if (sizeA >= N)
                                {
                                    // The slot is drawn from N positions, which all exist once
                                    // sizeA has reached N; the copy is the parent's coordinates
                                    // taken before the swap replaces them.
                                    int randomSlot = localStream.Next(N);
                                    lock (locker)
                                    {
                                        Array.Copy(mainPopHolder, popPointer, A, populationPointers[randomSlot], dim);
                                    }
                                }
                                else if (sizeA < N)
                                {
                                    lock (locker)
                                    {
                                        // Checked again under the lock: another worker may
                                        // have taken the last free slot meanwhile.
                                        int slot = sizeA < N ? sizeA++ : localStream.Next(N);
                                        Array.Copy(mainPopHolder, popPointer, A, populationPointers[slot], dim);
                                    }
                                }
                                // Only successful trials write their Cr and F. The coordinator
                                // clears the slots after every generation.
                                Scr[SArchivePointers[n]] = popCr;
                                Sf[SArchivePointers[n]] = popF;
                            }
                            else
                            {
                                // A rejected trial copies the parent unchanged, so the swap keeps
                                // the parent.
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        // This signals that the thread's whole chunk is now in trialsPopHolder.
                        // The coordinator does not swap until every doneEvents entry has been set.
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    // Reached only once condition reads false after a pass; after this call the
                    // worker touches no shared buffer.
                    outerCountdown.Signal();
                }
                );
            }
            // Blocks until every worker has created its lockers entry and signalled, so the Set
            // calls below find non-null handles.
            countdown.Wait();

            // The loop runs while popEvals is below maxEvals, so the total may exceed maxEvals by
            // up to N−1: with maxEvals 1050 and N 100, ten generations run and popEvals ends at
            // 1100.
            while (popEvals < maxEvals)
            {
                // Every worker is released for one pass; each worker resets its own event, so the
                // coordinator never resets lockers.
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                // Each done event is reset after waiting, so next generation's Wait blocks until
                // that worker finishes again.
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                // The swap is safe here because every worker is parked on its locker; workers read
                // the new main buffer only after the next Set.
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;
                FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);

                //update u_Cr and u_F
                // These means are read while the workers are parked, so every Scr and Sf slot
                // written in this generation is visible here.
                double meanSl = meanL(Sf, SArchivePointers, N);
                // meanA averages the non-zero Cr values of this generation's successes; the Scr
                // and Sf arrays are then zeroed so the next generation starts empty.
                double meanA = this.meanA(Scr, popEvals, SArchivePointers, N);
                Array.Clear(Scr);
                Array.Clear(Sf);
                // Each mean is a weighted blend with weight c. With c 0.1, uCr 0.5 and a mean Cr
                // of 0.6, uCr becomes 0.9·0.5 + 0.1·0.6 = 0.51.
                uCr = (1 - c) * uCr + (c * meanA);
                uF = (1 - c) * uF + (c * meanSl);

                popEvals += N;

                // A checkpoint is recorded once popEvals reaches multiplier × maxEvals. With
                // maxEvals = 300000, N = 100 and a multiplier of 0.01, that is 3000, reached after
                // 29 generations. Several may be recorded in one generation.
                while (FESMultipliers.Count > 0 && popEvals >= FESMultipliers.Peek() * maxEvals)
                {
                    // Each record is the distance of the best fitness above fX at the checkpoint.
                    cec14res.Records.Add(fMin - fX);
                    FESMultipliers.Dequeue();
                }
            }
            // A worker already parked on its locker runs one more pass before it sees the flag;
            // that pass writes only trial-side data (trialsPopHolder, A, Scr, Sf), which is not
            // read again.
            condition = false;

            // Wakes every worker so that none stays blocked on its locker and all of them reach
            // outerCountdown.
            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i].Set();
            }
            // The run returns only after every worker has signalled, so no worker is still using
            // the shared buffers afterwards.
            outerCountdown.Wait();

            // FuncEvals counts the initial population plus N per generation; it does not include
            // the pass that follows the stop.
            cec14res.FuncEvals = popEvals;
            return cec14res;
        }

        /// <summary>
        /// Runs JADE with fEval for both the initial population and trials, stopping only on the
        /// evaluation budget, and returns the final lowest fitness with the point taken from the
        /// last main buffer. Workers are not pinned here.
        /// </summary>
        public Result JADE(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double c, double p)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            double uCr = 0.5, uF = 0.5;

            // The coordinator creates these handles and each worker creates its own again before
            // signalling countdown. The coordinator sets them only after countdown.Wait, so its
            // Set reaches the handle the worker waits on.
            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            // As in every overload, the seed comes from the clock, so two runs started in the same
            // tick get the same package seed.
            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            int[] SArchivePointers = new int[N];
            // Same padded layout as the CEC14 overload: member j of chunk i starts at padding +
            // j·(dim+1) + i·spacing.
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] A = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            int sizeA = 0;
            double[] Scr = new double[padding + N + (threadCount * spacing)];
            double[] Sf = new double[padding + N + (threadCount * spacing)];

            // Builds the padded per-member Cr and F slots in member order, matching the chunk
            // split used by the workers.
            int memberIndex = 0;
            for (int i = 0; i < threadCount; i++)
            {
                for (int j = N * i / threadCount, upperLimit = N * (i + 1) / threadCount; j < upperLimit; j++)
                {
                    SArchivePointers[memberIndex] = padding + j + (i * spacing);
                    memberIndex++;
                }
            }

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = fEval.Feval(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    #region Node Parameters
                    // Replaces the coordinator's handle before countdown.Signal, so the
                    // coordinator's first Set can only land on this new handle.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();

                    double[] x = new double[dim];

                    double popCr = 0, popF = 0, fTrial = 0;
                    int n = nChunkStart;
                    countdown.Signal();
                    #endregion
                    do
                    {
                        #region Do
                        #region For
                        // Here n is reset between Wait and Reset instead of after both; the order
                        // does not matter, because the coordinator does not Set again before this
                        // pass ends.
                        lockers[iThread].Wait();
                        n = nChunkStart;
                        lockers[iThread].Reset();
                        for (; n < nChunkEnd; n++)
                        {
                            // Cr is normal around uCr and clipped to [0,1]; F is Cauchy around uF,
                            // redrawn while non-positive and capped at 1.
                            popCr = Normal.Sample(localStream, uCr, 0.1);
                            popF = Cauchy.Sample(localStream, uF, 0.1);

                            if (popCr < 0)
                            {
                                popCr = 0;
                            }
                            else if (popCr > 1)
                            {
                                popCr = 1;
                            }
                            while (popF <= 0)
                            {
                                popF = Cauchy.Sample(localStream, uF, 0.1);
                            }

                            if (popF >= 1.0)
                            {
                                popF = 1.0;
                            }
                            // With N 100 and p 0.05, best is one of the 5 lowest-fitness members,
                            // each chosen with equal chance.
                            int best = GetBestPMemberIndex(mainPopHolder, fitnessPointers, p, N, localStream);
                            int popMem2 = localStream.Next(N);
                            // The archive count is read here as it stands; it can only grow up to
                            // N during a run, so the draw range is at most 2N.
                            int PUnionAcount = N + sizeA;
                            int popMem4 = localStream.Next(PUnionAcount);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.Next(N);
                            }
                            while (n == popMem2 || popMem2 == popMem4)
                            {
                                popMem4 = localStream.Next(PUnionAcount);
                            }
                            bool archive = false;
                            if (popMem4 > N - 1)
                            {
                                archive = true;
                                popMem4 -= N;
                            }

                            if (archive)
                            {
                                // Held while reading, because a concurrent success in another
                                // chunk may overwrite this archive slot under the same lock.
                                lock (locker)
                                {
                                    for (int k = 0; k < dim; k++)
                                    {
                                        x[k] = A[populationPointers[popMem4] + k];
                                    }
                                }
                            }

                            // jrand guarantees that at least one coordinate is mutated even when
                            // the drawn Cr is 0.
                            int jrand = localStream.randInt(0, dimLimit);
                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;

                            int p1 = popPointer;
                            int j = 0;
                            while (p1 < fitnessPointer)
                            {
                                if ((localStream.randU01() <= popCr) || (j == jrand))
                                {
                                    if (archive)
                                    {
                                        // The archive coordinate stored in x[j] is consumed before
                                        // x[j] is overwritten.
                                        x[j] = mainPopHolder[populationPointers[n] + j] + popF * (mainPopHolder[populationPointers[best] + j] - mainPopHolder[populationPointers[n] + j]) + popF * (mainPopHolder[populationPointers[popMem2] + j] - x[j]);
                                    }
                                    else
                                    {
                                        x[j] = mainPopHolder[populationPointers[n] + j] + popF * (mainPopHolder[populationPointers[best] + j] - mainPopHolder[populationPointers[n] + j]) + popF * (mainPopHolder[populationPointers[popMem2] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    }
                                    if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                    {
                                        x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    x[j] = mainPopHolder[p1];
                                }
                                p1++;
                                j++;
                            }
                            // fEval is called concurrently by all workers, each with its own x
                            // array.
                            fTrial = fEval.Feval(x);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(x, 0, trialsPopHolder, popPointer, dim);
                                // The archive is filled up to N parents and then replaces random
                                // slots, so it never holds more than N vectors.
                                if (sizeA >= N)
                                {
                                    int randomSlot = localStream.Next(N);
                                    lock (locker)
                                    {
                                        Array.Copy(mainPopHolder, popPointer, A, populationPointers[randomSlot], dim);
                                    }
                                }
                                else if (sizeA < N)
                                {
                                    lock (locker)
                                    {
                                        // Checked again under the lock: another worker may
                                        // have taken the last free slot meanwhile.
                                        int slot = sizeA < N ? sizeA++ : localStream.Next(N);
                                        Array.Copy(mainPopHolder, popPointer, A, populationPointers[slot], dim);
                                    }
                                }
                                // Only successes write these slots; because the arrays are zeroed
                                // each generation, an empty slot reads as 0 in meanL and meanA.
                                Scr[SArchivePointers[n]] = popCr;
                                Sf[SArchivePointers[n]] = popF;
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        // After this Set the worker loops back and blocks on its locker, unless
                        // condition has been cleared.
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            countdown.Wait();

            // Stops only on maxEvals; the convergence threshold myEpps does not enter this
            // condition.
            while (popEvals < maxEvals)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                // After the swap, the old main buffer becomes the next trial buffer and is fully
                // overwritten in the next pass.
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;
                FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);

                //update u_Cr and u_F
                double meanSl = meanL(Sf, SArchivePointers, N);
                double meanA = this.meanA(Scr, popEvals, SArchivePointers, N);
                Array.Clear(Scr);
                Array.Clear(Sf);
                // uCr and uF are written only here, while workers are parked, so a pass samples
                // from one fixed pair.
                uCr = (1 - c) * uCr + (c * meanA);
                uF = (1 - c) * uF + (c * meanSl);

                popEvals += N;
            }
            // Workers woken after this flag is cleared may run one last pass that writes only
            // trialsPopHolder, A, Scr and Sf.
            condition = false;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i].Set();
            }
            outerCountdown.Wait();

            // Fmin is the lowest fitness of the final main buffer; Point is built by
            // Common.Common.GetBestMember from that same buffer.
            return new Result()
            {
                FuncEvals = popEvals,
                Fmin = fMin,
                Point = Common.Common.GetBestMember(mainPopHolder, fitnessPointers, N, dim)
            };
        }


        /// <summary>
        /// Runs JADE on a caller-supplied delegate instead of fEval, so it also works on an
        /// instance built without an objective. Every worker calls the delegate concurrently;
        /// otherwise it matches the fEval overload, including stopping only on the evaluation
        /// budget.
        /// </summary>
        public Result JADE(Func<double[], double> function, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double c, double p)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            // Both adaptive means start at 0.5 and are shared with the workers through the
            // closure.
            double uCr = 0.5, uF = 0.5;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            int[] SArchivePointers = new int[N];
            // Trial and archive buffers share this size so populationPointers can address any of
            // them.
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] A = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            int sizeA = 0;
            double[] Scr = new double[padding + N + (threadCount * spacing)];
            double[] Sf = new double[padding + N + (threadCount * spacing)];

            int memberIndex = 0;
            for (int i = 0; i < threadCount; i++)
            {
                for (int j = N * i / threadCount, upperLimit = N * (i + 1) / threadCount; j < upperLimit; j++)
                {
                    SArchivePointers[memberIndex] = padding + j + (i * spacing);
                    memberIndex++;
                }
            }

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    // The delegate scores the initial population on the coordinator thread before
                    // any worker exists.
                    f1 = function(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    #region Node Parameters
                    // Recreated before countdown.Signal so that the coordinator's first Set
                    // targets this handle.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();

                    double[] x = new double[dim];

                    double popCr = 0, popF = 0, fTrial = 0;
                    int n = nChunkStart;
                    countdown.Signal();
                    #endregion
                    do
                    {
                        #region Do
                        #region For
                        lockers[iThread].Wait();
                        n = nChunkStart;
                        lockers[iThread].Reset();
                        // Each pass covers exactly the members from nChunkStart up to nChunkEnd,
                        // so chunks never overlap between workers.
                        for (; n < nChunkEnd; n++)
                        {
                            popCr = Normal.Sample(localStream, uCr, 0.1);
                            popF = Cauchy.Sample(localStream, uF, 0.1);

                            if (popCr < 0)
                            {
                                popCr = 0;
                            }
                            else if (popCr > 1)
                            {
                                popCr = 1;
                            }
                            // A Cauchy draw can be far from uF, so only draws at or below 0 are
                            // redrawn, and large ones are capped below.
                            while (popF <= 0)
                            {
                                popF = Cauchy.Sample(localStream, uF, 0.1);
                            }

                            if (popF >= 1.0)
                            {
                                popF = 1.0;
                            }
                            // Pcount is recomputed on every call from N and p, so p can be any
                            // fraction and still yields at least one candidate.
                            int best = GetBestPMemberIndex(mainPopHolder, fitnessPointers, p, N, localStream);
                            int popMem2 = localStream.Next(N);
                            int PUnionAcount = N + sizeA;
                            int popMem4 = localStream.Next(PUnionAcount);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.Next(N);
                            }
                            while (n == popMem2 || popMem2 == popMem4)
                            {
                                popMem4 = localStream.Next(PUnionAcount);
                            }
                            bool archive = false;
                            if (popMem4 > N - 1)
                            {
                                archive = true;
                                popMem4 -= N;
                            }

                            if (archive)
                            {
                                // The lock is held while reading the archive, because its contents
                                // change when other workers succeed.
                                lock (locker)
                                {
                                    for (int k = 0; k < dim; k++)
                                    {
                                        x[k] = A[populationPointers[popMem4] + k];
                                    }
                                }
                            }

                            int jrand = localStream.randInt(0, dimLimit);
                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;

                            int p1 = popPointer;
                            int j = 0;
                            while (p1 < fitnessPointer)
                            {
                                if ((localStream.randU01() <= popCr) || (j == jrand))
                                {
                                    if (archive)
                                    {
                                        x[j] = mainPopHolder[populationPointers[n] + j] + popF * (mainPopHolder[populationPointers[best] + j] - mainPopHolder[populationPointers[n] + j]) + popF * (mainPopHolder[populationPointers[popMem2] + j] - x[j]);
                                    }
                                    else
                                    {
                                        // Without an archive draw, both difference vectors come
                                        // from the current main buffer.
                                        x[j] = mainPopHolder[populationPointers[n] + j] + popF * (mainPopHolder[populationPointers[best] + j] - mainPopHolder[populationPointers[n] + j]) + popF * (mainPopHolder[populationPointers[popMem2] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    }
                                    if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                    {
                                        x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    x[j] = mainPopHolder[p1];
                                }
                                p1++;
                                j++;
                            }
                            // The delegate receives this worker's x array, which the worker reuses
                            // for the next member.
                            fTrial = function(x);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(x, 0, trialsPopHolder, popPointer, dim);
                                // When the archive is full, each success overwrites one random
                                // archive slot with the replaced parent.
                                if (sizeA >= N)
                                {
                                    int randomSlot = localStream.Next(N);
                                    lock (locker)
                                    {
                                        Array.Copy(mainPopHolder, popPointer, A, populationPointers[randomSlot], dim);
                                    }
                                }
                                else if (sizeA < N)
                                {
                                    lock (locker)
                                    {
                                        // Checked again under the lock: another worker may
                                        // have taken the last free slot meanwhile.
                                        int slot = sizeA < N ? sizeA++ : localStream.Next(N);
                                        Array.Copy(mainPopHolder, popPointer, A, populationPointers[slot], dim);
                                    }
                                }
                                // Records the successful Cr and F in this member's slot for the
                                // coordinator's means.
                                Scr[SArchivePointers[n]] = popCr;
                                Sf[SArchivePointers[n]] = popF;
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        // Signals that this worker's share of trialsPopHolder is complete.
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            countdown.Wait();

            // popEvals counts the initial population plus N per generation, as in the other JADE
            // overloads.
            while (popEvals < maxEvals)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;
                FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);

                //update u_Cr and u_F
                double meanSl = meanL(Sf, SArchivePointers, N);
                // meanA receives popEvals but computes only from the Scr slots.
                double meanA = this.meanA(Scr, popEvals, SArchivePointers, N);
                Array.Clear(Scr);
                Array.Clear(Sf);
                uCr = (1 - c) * uCr + (c * meanA);
                uF = (1 - c) * uF + (c * meanSl);

                popEvals += N;
            }
            condition = false;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i].Set();
            }
            outerCountdown.Wait();

            // The returned count includes the initial population.
            return new Result()
            {
                FuncEvals = popEvals,
                Fmin = fMin,
                Point = Common.Common.GetBestMember(mainPopHolder, fitnessPointers, N, dim)
            };
        }

        /// <summary>
        /// Returns the Lehmer mean sum(F²)/sum(F) over all member slots; empty slots are 0 and add
        /// nothing. For successful F values 0.4 and 0.8 it gives (0.16 + 0.64) / 1.2 ≈ 0.667,
        /// leaning toward the larger values.
        /// </summary>
        private double meanL(double[] Sf, int[] SArchivePointers, int N)
        {
            double num = 0;
            for (int i = 0; i < N; i++)
            {
                num += Sf[SArchivePointers[i]] * Sf[SArchivePointers[i]];
            }
            double div = 0;
            for (int i = 0; i < N; i++)
            {
                div += Sf[SArchivePointers[i]];
            }
            // With no successes both sums are 0, so the division yields NaN, and the guard below
            // turns that into 0.
            double result = num / div;

            if (double.IsNaN(result) || double.IsInfinity(result)) return 0;
            return result;
        }

        /// <summary>
        /// Returns the arithmetic mean of the non-zero Cr slots: successes with Cr 0.3 and 0.9 give
        /// 1.2 / 2 = 0.6. A success whose Cr was clipped to exactly 0 looks like an empty slot and
        /// is not counted.
        /// </summary>
        private double meanA(double[] Scr, int popEvals, int[] SArchivePointers, int N)
        {
            double sum = 0;
            double n = 0;
            for (int i = 0; i < N; i++)
            {
                sum += Scr[SArchivePointers[i]];
                if (Scr[SArchivePointers[i]] != 0.0)
                {
                    n++;
                }
            }
            // Returns 0 when no slot is non-zero.
            if (n == 0 || sum == 0)
            {
                return 0;
            }
            return sum / n;
        }

        /// <summary>
        /// This takes the Pcount lowest fitness values, at least one, by repeated selection. Each
        /// pass finds the member that follows the previous one by value, and among equal values by
        /// index. Math.Round rounds halves to even, so N = 50 and p = 0.05 give 2.5 → 2.
        /// </summary>
        private int GetBestPMemberIndex(double[] mainPopHolder, int[] fitnessPointers, double p, int N, RngStream localStream)
        {
            // With N 100 and p 0.05 this gives 5; with N 20 and p 0.01 the rounded 0 is raised to
            // 1, so only the single lowest member remains.
            int Pcount = Math.Max(1, (int)Math.Round(N * p));
            int[] sortedArray = new int[Pcount];
            // The search starts below every finite fitness, so the first pass finds the overall
            // minimum, taking the lowest index on ties.
            double prevMax = double.MinValue;
            int prevIndex = -1;
            for (int i = 0; i < Pcount; i++)
            {
                double currMin = double.MaxValue;
                for (int j = 0; j < N; j++)
                {
                    double fitness = mainPopHolder[fitnessPointers[j]];
                    // Equal fitness values are taken in index order, so each member sharing a
                    // value gets its own slot.
                    if (currMin > fitness && (fitness > prevMax || (fitness == prevMax && j > prevIndex)))
                    {
                        sortedArray[i] = j;
                        currMin = fitness;
                    }
                }
                // The value and index just chosen become the floor for the next pass, so each pass
                // picks the next member in (fitness, index) order. Each call costs Pcount·N
                // comparisons.
                prevMax = currMin;
                prevIndex = sortedArray[i];
            }
            // Each of the Pcount lowest members is returned with equal chance.
            return sortedArray[localStream.Next(Pcount)];
        }

        /// <summary>
        /// Runs b6e6rl, choosing one of twelve fixed (F, Cr) strategies per member by roulette and
        /// updating the strategy probabilities from success counts after each generation. Trials
        /// are scored with CEC14func, error records are taken at each FESMultipliers checkpoint,
        /// and only the evaluation budget stops the run. The first two workers are pinned to cores.
        /// </summary>
        public CEC14Result b6e6rl(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double n0, double delta, Queue<double> FESMultipliers, double fX, int funcNum)
        {
            CEC14Result cec14res = new CEC14Result();

            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            // Copied into fields so that EvalStrategyPool, which runs on the coordinator between
            // generations, can read them.
            this.n0 = n0;
            this.delta = delta;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = fEval.Feval(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            // Row i holds F in column 0 and Cr in column 1 for strategy i; the table depends only
            // on dim.
            double[][] controlParameters = GetControlParameters(dim);
            int strategySuccesPad = 16;
            int strategySuccesSpacing = 16;
            // Twelve counters spaced sixteen longs apart after a sixteen-long pad; stratPtrs[i]
            // holds counter i's index. ResetStrategySuccesses uses the same numbers written out,
            // so they must stay equal.
            this.strategySuccesses = new long[strategySuccesPad + 12 * strategySuccesSpacing];
            int[] stratPtrs = new int[12];
            for (int i = 0; i < 12; i++)
            {
                int csp = strategySuccesPad + (i * strategySuccesSpacing);
                // Every counter starts at 1, which keeps every strategy's share positive even
                // before any success.
                strategySuccesses[csp] = 1;
                stratPtrs[i] = csp;
            }
            // Both resets run before any worker starts, so the first generation selects each
            // strategy with probability 1/12.
            this.ResetStrategySelectionProb();
            this.ResetStrategySuccesses();

            long[] affinity = new long[2];
            affinity[0] = 0b0001;
            affinity[1] = 0b0100;

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // These must equal padding and spacing above, because popPointer below has to
                    // land on the member's own slot in the shared layout.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int tpPadding = 16;
                    int tpSpacing = 16;
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    // popLimit bounds the member draws; three mutually distinct members different
                    // from n need N of at least 4, or the loops below never end.
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();

                    if (OperatingSystem.IsWindows() && iThread < affinity.Length)
                    {
                        uint unmanagedId = GetCurrentThreadId();
                        ProcessThread thread = Process.GetCurrentProcess().Threads.Cast<ProcessThread>().Where(entry => entry.Id == unmanagedId).First();
                        thread.ProcessorAffinity = (IntPtr)affinity[iThread];
                    }

                    CEC14func cec14func = new CEC14func(30, funcNum);

                    double[] x = new double[dim];
                    double fTrial = 0;
                    int n = nChunkStart;

                    countdown.Signal();
                    do
                    {
                        #region do
                        #region for rand
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        n = nChunkStart;
                        for (; n < nChunkEnd; n++)
                        {
                            #region Prob stuf
                            // Roulette selection: probabilities are summed until the total reaches
                            // the draw. With all twelve at 1/12 and a draw of 0.2 the sums are
                            // 0.083, 0.167 and 0.25, so strategy 2 (F 0.5, Cr 1) is chosen.
                            double random1 = localStream.NextDouble();
                            double lastProb = 0;
                            int decidedStrategy = 0;
                            int stratCount = 0;
                            do
                            {
                                lastProb += stratPropabilities[stratCount];
                                decidedStrategy = stratCount;
                                stratCount++;
                            } while ((lastProb < random1) && (stratCount < 12));

                            //F
                            double f = controlParameters[decidedStrategy][0];
                            //Cr
                            double cr = controlParameters[decidedStrategy][1];
                            #endregion

                            // popMem2, popMem3 and popMem4 end up distinct from each other and
                            // from n, each redrawn until it differs from those fixed before it.
                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            // Moves the lowest-fitness member of the three into popMem2, which
                            // becomes the base vector. With fitness values 5, 2 and 7 for popMem2,
                            // popMem3 and popMem4, the first branch swaps, so popMem2 holds the
                            // member with fitness 2.
                            int swap = 0;
                            if (mainPopHolder[fitnessPointers[popMem4]] > mainPopHolder[fitnessPointers[popMem3]])
                            {
                                if (mainPopHolder[fitnessPointers[popMem3]] < mainPopHolder[fitnessPointers[popMem2]])
                                {
                                    swap = popMem2;
                                    popMem2 = popMem3;
                                    popMem3 = swap;
                                }
                            }
                            else
                            {
                                if (mainPopHolder[fitnessPointers[popMem4]] < mainPopHolder[fitnessPointers[popMem2]])
                                {
                                    swap = popMem2;
                                    popMem2 = popMem4;
                                    popMem4 = swap;
                                }
                            }

                            // Uses the worker-local padding values, which give the same offset as
                            // populationPointers[n].
                            int popPointer = tpPadding + (n * (dim + 1)) + (iThread * tpSpacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate
                            // Strategy indices 0–5 use binomial crossover, 6–11 the exponential
                            // branch below.
                            if (decidedStrategy < 6)
                            {
                                // Binomial trial: the base is popMem2 plus F times (popMem3 −
                                // popMem4). With Cr 1 every coordinate is mutated; with dim 10 and
                                // Cr 0.5, jrand plus about 4.5 other coordinates are mutated on
                                // average.
                                int p1 = popPointer;
                                int j = 0;
                                while (p1 < fitnessPointer)
                                {
                                    if ((localStream.randU01() <= cr) || (j == jrand))
                                    {
                                        x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                        if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                        {
                                            x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                        }
                                    }
                                    else
                                    {
                                        x[j] = mainPopHolder[p1];
                                    }
                                    p1++;
                                    j++;
                                }
                            }
                            else
                            {
                                // Exponential trial starting at jrand. With dim 5 and jrand 3,
                                // coordinates 3 and 4 mutate, the run wraps to 0 and mutates it, a
                                // failed draw stops it at 1, and coordinates 1 and 2 are copied
                                // from the parent.
                                int j = jrand;
                                if (decidedStrategy >= 6)
                                {
                                    for (int i = 0; i < x.Length; i++)
                                    {
                                        x[i] = 0;
                                    }

                                    // The do-while mutates at least coordinate jrand, then
                                    // continues while each draw is at most cr, up to the last
                                    // coordinate.
                                    do
                                    {
                                        x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                        if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                        {
                                            x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                        }
                                        j++;
                                    } while ((localStream.NextDouble() <= cr) && (j < dim));

                                    // Reaching dim means the run wrapped, so it continues from 0
                                    // and may go up to, but not past, jrand.
                                    if (j == dim)
                                    {
                                        j = 0;
                                        while ((localStream.NextDouble() <= cr) && (j < jrand))
                                        {
                                            x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                            if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                            {
                                                x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                            }
                                            j++;
                                        }
                                        // Coordinates from where the wrapped run stopped up to
                                        // jrand are copied from the parent, so every coordinate is
                                        // set.
                                        if (j < jrand)
                                        {
                                            for (int i = j; i < jrand; i++)
                                            {
                                                x[i] = mainPopHolder[popPointer + i];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a wrap, the parent fills the remainder after the
                                        // run and everything before jrand, which covers all
                                        // coordinates not mutated.
                                        for (int i = j; i < dim; i++)
                                        {
                                            x[i] = mainPopHolder[popPointer + i];
                                        }
                                        for (int i = 0; i < jrand; i++)
                                        {
                                            x[i] = mainPopHolder[popPointer + i];
                                        }
                                    }
                                }
                            }
                            #endregion
                            // The trial is scored by this worker's own CEC14func instance.
                            fTrial = cec14func.FEval(x, 30, funcNum);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                // Interlocked makes increments from different workers on the same
                                // counter add up; the counter for the chosen strategy grows once
                                // per success.
                                Interlocked.Increment(ref this.strategySuccesses[stratPtrs[decidedStrategy]]);
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(x, 0, trialsPopHolder, popPointer, dim);
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        // The trial buffer's chunk is complete, and the success counters for this
                        // pass are final once every worker has set its event.
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            countdown.Wait();

            // Stops only when the budget is used; population spread does not enter this overload's
            // condition.
            while (popEvals < maxEvals)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;

                FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
                // Runs after the swap while every worker is parked, so no increment can arrive
                // while the probabilities are rewritten.
                EvalStrategyPool(stratPtrs);
                // Several checkpoints can be passed in one generation, and each one gets the same
                // fMin − fX value.
                while (FESMultipliers.Count > 0 && popEvals >= FESMultipliers.Peek() * maxEvals)
                {
                    cec14res.Records.Add(fMin - fX);
                    FESMultipliers.Dequeue();
                }
            }
            // Workers still run one pass if already parked; the success counts from that pass are
            // not evaluated.
            condition = false;

            for (int j = 0; j < lockers.Length; j++)
            {
                lockers[j].Set();
            }
            outerCountdown.Wait();

            // Includes N for the initial population.
            cec14res.FuncEvals = popEvals;
            return cec14res;
        }

        /// <summary>
        /// Runs b6e6rl on fEval and returns the final best fitness. It stops when the budget is
        /// reached or when the spread between the highest and lowest fitness is at most myEpps.
        /// </summary>
        public Result b6e6rl(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double n0, double delta)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            this.n0 = n0;
            this.delta = delta;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            // fMax is needed here because the loop condition uses the fitness spread.
            double fMin = Double.MaxValue, fMax = Double.MinValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            // The two population buffers have identical layouts, so swapping them keeps every
            // pointer valid.
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = fEval.Feval(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            // The spread check starts from the initial population; if all members already differ
            // by no more than myEpps, no generation runs.
            fMax = FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            double[][] controlParameters = GetControlParameters(dim);
            int strategySuccesPad = 16;
            int strategySuccesSpacing = 16;
            this.strategySuccesses = new long[strategySuccesPad + 12 * strategySuccesSpacing];
            int[] stratPtrs = new int[12];
            for (int i = 0; i < 12; i++)
            {
                int csp = strategySuccesPad + (i * strategySuccesSpacing);
                strategySuccesses[csp] = 1;
                stratPtrs[i] = csp;
            }
            // The probabilities restart at 1/12 each and the counters at 1 for every run, so
            // nothing carries over between runs on one instance.
            this.ResetStrategySelectionProb();
            this.ResetStrategySuccesses();

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Replaces the coordinator's handle before countdown.Signal, so the
                    // coordinator's first Set can only reach this handle.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int tpPadding = 16;
                    int tpSpacing = 16;
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();

                    double[] x = new double[dim];
                    double fTrial = 0;
                    int n = nChunkStart;

                    countdown.Signal();
                    do
                    {
                        #region do
                        #region for rand
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        n = nChunkStart;
                        for (; n < nChunkEnd; n++)
                        {
                            #region Prob stuf
                            // The cumulative loop stops at index 11 even if rounding leaves the
                            // summed probabilities slightly under the draw.
                            double random1 = localStream.NextDouble();
                            double lastProb = 0;
                            int decidedStrategy = 0;
                            int stratCount = 0;
                            do
                            {
                                lastProb += stratPropabilities[stratCount];
                                decidedStrategy = stratCount;
                                stratCount++;
                            } while ((lastProb < random1) && (stratCount < 12));

                            //F
                            double f = controlParameters[decidedStrategy][0];
                            //Cr
                            double cr = controlParameters[decidedStrategy][1];
                            #endregion

                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            // After this block, the base vector popMem2 is never worse than the
                            // other two picks.
                            int swap = 0;
                            if (mainPopHolder[fitnessPointers[popMem4]] > mainPopHolder[fitnessPointers[popMem3]])
                            {
                                if (mainPopHolder[fitnessPointers[popMem3]] < mainPopHolder[fitnessPointers[popMem2]])
                                {
                                    swap = popMem2;
                                    popMem2 = popMem3;
                                    popMem3 = swap;
                                }
                            }
                            else
                            {
                                if (mainPopHolder[fitnessPointers[popMem4]] < mainPopHolder[fitnessPointers[popMem2]])
                                {
                                    swap = popMem2;
                                    popMem2 = popMem4;
                                    popMem4 = swap;
                                }
                            }

                            int popPointer = tpPadding + (n * (dim + 1)) + (iThread * tpSpacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate
                            // Strategies 0–5 use Cr 0, 0.5 or 1 with F 0.5 or 0.8; with Cr 0 the
                            // mutated coordinate is jrand.
                            if (decidedStrategy < 6)
                            {
                                int p1 = popPointer;
                                int j = 0;
                                while (p1 < fitnessPointer)
                                {
                                    if ((localStream.randU01() <= cr) || (j == jrand))
                                    {
                                        x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                        if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                        {
                                            x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                        }
                                    }
                                    else
                                    {
                                        x[j] = mainPopHolder[p1];
                                    }
                                    p1++;
                                    j++;
                                }
                            }
                            else
                            {
                                // Exponential crossover copies a contiguous run of mutated
                                // coordinates, wrapping at dim; its cr values come from
                                // GetExpCrValues.
                                int j = jrand;
                                if (decidedStrategy >= 6)
                                {
                                    for (int i = 0; i < x.Length; i++)
                                    {
                                        x[i] = 0;
                                    }

                                    do
                                    {
                                        x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                        if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                        {
                                            x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                        }
                                        j++;
                                    } while ((localStream.NextDouble() <= cr) && (j < dim));

                                    if (j == dim)
                                    {
                                        j = 0;
                                        while ((localStream.NextDouble() <= cr) && (j < jrand))
                                        {
                                            x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                            if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                            {
                                                x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                            }
                                            j++;
                                        }
                                        if (j < jrand)
                                        {
                                            for (int i = j; i < jrand; i++)
                                            {
                                                x[i] = mainPopHolder[popPointer + i];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int i = j; i < dim; i++)
                                        {
                                            x[i] = mainPopHolder[popPointer + i];
                                        }
                                        for (int i = 0; i < jrand; i++)
                                        {
                                            x[i] = mainPopHolder[popPointer + i];
                                        }
                                    }
                                }
                            }
                            #endregion
                            // fEval scores every trial here, the same objective as the initial
                            // population.
                            fTrial = fEval.Feval(x);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                // Successes are counted per strategy and accumulate across
                                // generations until EvalStrategyPool resets them.
                                Interlocked.Increment(ref this.strategySuccesses[stratPtrs[decidedStrategy]]);
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(x, 0, trialsPopHolder, popPointer, dim);
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            countdown.Wait();

            // Also stops once the population has converged: with myEpps 1e-8 the run ends when the
            // highest and lowest fitness differ by 1e-8 or less.
            while (popEvals < maxEvals && (fMax - fMin) > myEpps)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;

                // fMax is refreshed every generation for the spread test.
                fMax = FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
                // Probabilities for the next generation depend on all successes since the last
                // reset, not only on this generation's.
                EvalStrategyPool(stratPtrs);
            }
            condition = false;

            for (int j = 0; j < lockers.Length; j++)
            {
                lockers[j].Set();
            }
            outerCountdown.Wait();

            // Fmin comes from the last FindMin on the final main buffer.
            return new Result()
            {
                FuncEvals = popEvals,
                Fmin = fMin,
                Point = Common.Common.GetBestMember(mainPopHolder, fitnessPointers, N, dim)
            };
        }

        /// <summary>
        /// Runs b6e6rl on a caller-supplied delegate, with the same spread and budget stops as the
        /// fEval overload. The delegate is invoked concurrently by every worker.
        /// </summary>
        public Result b6e6rl(Func<double[], double> function, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double n0, double delta)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            this.n0 = n0;
            this.delta = delta;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue, fMax = Double.MinValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    // The initial population is scored on the coordinator thread before workers
                    // start.
                    f1 = function(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            fMax = FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            double[][] controlParameters = GetControlParameters(dim);
            int strategySuccesPad = 16;
            int strategySuccesSpacing = 16;
            // Counters are reallocated for each run, so increments from an earlier run's final
            // pass cannot reach this array.
            this.strategySuccesses = new long[strategySuccesPad + 12 * strategySuccesSpacing];
            int[] stratPtrs = new int[12];
            for (int i = 0; i < 12; i++)
            {
                int csp = strategySuccesPad + (i * strategySuccesSpacing);
                strategySuccesses[csp] = 1;
                stratPtrs[i] = csp;
            }
            this.ResetStrategySelectionProb();
            this.ResetStrategySuccesses();

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Created before countdown.Signal, so the coordinator sets only handles that
                    // workers wait on.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int tpPadding = 16;
                    int tpSpacing = 16;
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();

                    double[] x = new double[dim];
                    double fTrial = 0;
                    int n = nChunkStart;

                    countdown.Signal();
                    do
                    {
                        #region do
                        #region for rand
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        n = nChunkStart;
                        for (; n < nChunkEnd; n++)
                        {
                            #region Prob stuf
                            // One uniform draw per member picks its strategy.
                            double random1 = localStream.NextDouble();
                            double lastProb = 0;
                            int decidedStrategy = 0;
                            int stratCount = 0;
                            do
                            {
                                lastProb += stratPropabilities[stratCount];
                                decidedStrategy = stratCount;
                                stratCount++;
                            } while ((lastProb < random1) && (stratCount < 12));

                            //F
                            double f = controlParameters[decidedStrategy][0];
                            //Cr
                            double cr = controlParameters[decidedStrategy][1];
                            #endregion

                            // These picks are uniform over the population, unlike the JADE
                            // overloads, which also draw from an archive.
                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            int swap = 0;
                            // Ties keep the earlier pick as base, because the swaps use strict
                            // comparisons.
                            if (mainPopHolder[fitnessPointers[popMem4]] > mainPopHolder[fitnessPointers[popMem3]])
                            {
                                if (mainPopHolder[fitnessPointers[popMem3]] < mainPopHolder[fitnessPointers[popMem2]])
                                {
                                    swap = popMem2;
                                    popMem2 = popMem3;
                                    popMem3 = swap;
                                }
                            }
                            else
                            {
                                if (mainPopHolder[fitnessPointers[popMem4]] < mainPopHolder[fitnessPointers[popMem2]])
                                {
                                    swap = popMem2;
                                    popMem2 = popMem4;
                                    popMem4 = swap;
                                }
                            }

                            int popPointer = tpPadding + (n * (dim + 1)) + (iThread * tpSpacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate
                            // Binomial branch for strategies below 6.
                            if (decidedStrategy < 6)
                            {
                                int p1 = popPointer;
                                int j = 0;
                                while (p1 < fitnessPointer)
                                {
                                    if ((localStream.randU01() <= cr) || (j == jrand))
                                    {
                                        x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                        if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                        {
                                            x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                        }
                                    }
                                    else
                                    {
                                        x[j] = mainPopHolder[p1];
                                    }
                                    p1++;
                                    j++;
                                }
                            }
                            else
                            {
                                int j = jrand;
                                if (decidedStrategy >= 6)
                                {
                                    for (int i = 0; i < x.Length; i++)
                                    {
                                        x[i] = 0;
                                    }

                                    do
                                    {
                                        x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                        if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                        {
                                            x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                        }
                                        j++;
                                    } while ((localStream.NextDouble() <= cr) && (j < dim));

                                    // The wrap case means the run covered every coordinate from
                                    // jrand to the end.
                                    if (j == dim)
                                    {
                                        j = 0;
                                        while ((localStream.NextDouble() <= cr) && (j < jrand))
                                        {
                                            x[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                            if ((x[j] < lowerBound[j]) || (x[j] > upperBound[j]))
                                            {
                                                x[j] = Common.Common.Zrdcad(x[j], lowerBound[j], upperBound[j]);
                                            }
                                            j++;
                                        }
                                        if (j < jrand)
                                        {
                                            for (int i = j; i < jrand; i++)
                                            {
                                                x[i] = mainPopHolder[popPointer + i];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int i = j; i < dim; i++)
                                        {
                                            x[i] = mainPopHolder[popPointer + i];
                                        }
                                        for (int i = 0; i < jrand; i++)
                                        {
                                            x[i] = mainPopHolder[popPointer + i];
                                        }
                                    }
                                }
                            }
                            #endregion
                            // The delegate receives the worker's reused x array.
                            fTrial = function(x);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                // The increment is atomic, so concurrent successes on the same
                                // strategy are all counted.
                                Interlocked.Increment(ref this.strategySuccesses[stratPtrs[decidedStrategy]]);
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(x, 0, trialsPopHolder, popPointer, dim);
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            countdown.Wait();

            // Spread and budget are re-checked once per generation after the swap.
            while (popEvals < maxEvals && (fMax - fMin) > myEpps)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;

                fMax = FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
                // After this call the next generation's workers read the new probabilities.
                EvalStrategyPool(stratPtrs);
            }
            condition = false;

            for (int j = 0; j < lockers.Length; j++)
            {
                lockers[j].Set();
            }
            outerCountdown.Wait();

            return new Result()
            {
                FuncEvals = popEvals,
                Fmin = fMin,
                Point = Common.Common.GetBestMember(mainPopHolder, fitnessPointers, N, dim)
            };
        }

        /// <summary>
        /// Sets each strategy's probability to (successes + n0) / NjSum. If any share falls below
        /// delta, probabilities and counters are reset to their starting values and the scan stops.
        /// With n0 2, eleven counters at 1 and one at 25, the sum is 60 and the small shares are
        /// 0.05, so a delta of 0.06 resets.
        /// </summary>
        private void EvalStrategyPool(int[] stratSuccsPointers)
        {
            double Njsum;

            lock (locker)
            {
                // Computed once before the loop, so all twelve shares use the same denominator and
                // sum to 1.
                Njsum = NjSum(stratSuccsPointers);
                for (int i = 0; i < stratPropabilities.Length; i++)
                {
                    stratPropabilities[i] = (this.strategySuccesses[stratSuccsPointers[i]] + this.n0) / Njsum;
                    if (stratPropabilities[i] < this.delta)
                    {
                        // Entries already rewritten in this scan are overwritten by the 1/12
                        // reset.
                        this.ResetStrategySelectionProb();
                        this.ResetStrategySuccesses();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sums successes + n0 over all strategies; right after a reset it is 12·(1 + n0).
        /// </summary>
        private double NjSum(int[] stratSuccsPointers)
        {
            double retval = 0;
            for (int i = 0; i < stratSuccsPointers.Length; i++)
            {
                retval += (this.strategySuccesses[stratSuccsPointers[i]] + this.n0);
            }
            return retval;
        }

        /// <summary>
        /// The offsets 16 + 16·i must match strategySuccesPad and strategySuccesSpacing, or the
        /// reset hits slots that no stratPtrs entry names.
        /// </summary>
        private void ResetStrategySuccesses()
        {
            for (int i = 0; i < 12; i++)
            {
                int csp = 16 + (i * 16);
                this.strategySuccesses[csp] = 1;
            }
        }

        /// <summary>
        /// Gives every strategy the same share, 1/12, which the roulette loop sums to 1.
        /// </summary>
        private void ResetStrategySelectionProb()
        {
            for (int i = 0; i < this.stratPropabilities.Length; i++)
            {
                this.stratPropabilities[i] = 1.0 / 12;
            }
        }

        /// <summary>
        /// Fills twelve (F, Cr) rows: rows 0–5 pair F 0.5 and 0.8 with Cr 0, 0.5 and 1; rows 6–11
        /// pair the same F values with the three dimension-dependent Cr values from GetExpCrValues.
        /// Row 4, for example, is F 0.8 with Cr 0.5.
        /// </summary>
        internal static double[][] GetControlParameters(int dim)
        {
            double[][] controlParameters = new double[12][];
            for (int i = 0; i < controlParameters.Length; i++)
            {
                controlParameters[i] = new double[2];
            }
            double[] fValues = new double[] { 0.5, 0.8 };
            double[] crValues = new double[] { 0.0, 0.5, 1.0 };

            int count = 0;
            for (int i = 0; i < fValues.Length; i++)
            {
                for (int j = 0; j < crValues.Length; j++)
                {
                    controlParameters[count][0] = fValues[i];
                    controlParameters[count][1] = crValues[j];
                    count++;
                }
            }

            double[] fValues2 = new double[] { 0.5, 0.8 };
            double[] crValues2 = GetExpCrValues(dim);
            // Starts at 6 so that exponential rows follow the six binomial rows, matching the
            // strategy split used by the workers.
            int count2 = 6;
            for (int i = 0; i < fValues2.Length; i++)
            {
                for (int j = 0; j < crValues2.Length; j++)
                {
                    controlParameters[count2][0] = fValues2[i];
                    controlParameters[count2][1] = crValues2[j];
                    count2++;
                }
            }
            return controlParameters;
        }

        /// <summary>
        /// Returns Cr values for exponential crossover: each root x solves (1 − x^dim) / (dim·(1 −
        /// x)) = target. That expression is the expected fraction of mutated coordinates when a run
        /// starting at one coordinate continues with probability x per step, up to dim.
        /// </summary>
        private static double[] GetExpCrValues(int _dim)
        {
            double[] crValues = new double[3];
            double dim = _dim;
            // Targets split the interval from 1/dim to 1 into quarters. For dim 10 they are 0.325,
            // 0.55 and 0.775, stored in that order.
            double v1 = (1 + (1 / dim)) / 2;
            double v2 = ((1 / dim) + v1) / 2;
            double v3 = (v1 + 1) / 2;
            double[] targets = new double[3];
            targets[0] = v2; targets[1] = v1; targets[2] = v3;

            for (int i = 0; i < crValues.Length; i++)
            {
                // Only entries 0, 1 and dim are set, and the lambda below uses entries 0 and 1
                // together with Math.Pow for the x^dim term.
                double[] polyCoeffs = new double[_dim + 1];
                polyCoeffs[_dim] = 1;
                polyCoeffs[0] = (dim * targets[i]) - 1;
                polyCoeffs[1] = -dim * targets[i];
                // The polynomial x^dim − dim·t·x + dim·t − 1 is positive at 0 for any target above
                // 1/dim and slightly negative just below 1, where x = 1 is always a root. Stopping
                // the bracket at 0.999999 keeps bisection on the other root.
                crValues[i] = Bisection.FindRoot(x => Math.Pow(x, dim) + polyCoeffs[0] + polyCoeffs[1] * x, 0.0, 0.999999, 0.00000001, 100);
            }
            return crValues;
        }

        /// <summary>
        /// Runs de_rand_1_bin with fixed F and Cr on fEval, stopping on budget or when the fitness
        /// spread is at most myEpps. Its workers are dedicated background threads, each pinned on
        /// Windows to the core matching its index.
        /// </summary>
        public Result de_rand_1_bin(double F, double Cr, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            // Here only the coordinator creates the lockers handles; workers use them as created.
            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue, fMax = Double.MinValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = fEval.Feval(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            fMax = FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                // Each worker is a new background thread at highest priority, so an unfinished
                // worker does not keep the process alive. No countdown is needed because the
                // handles exist before the threads start.
                new Thread(new ThreadStart(() =>
                {
                    // On Windows these overloads pin worker i to core i through the native mask
                    // 1 << i. The uint shift allows at most 32 workers.
                    if (OperatingSystem.IsWindows())
                    {
                        SetThreadAffinityMask(GetCurrentThread(), new UIntPtr((uint)1 << iThread));
                    }
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();
                    double[] trialsPoint = new double[dim];
                    double fTrial = 0;

                    // Every worker waits on this gate until the coordinator has started all
                    // threads and called mre.Set.
                    mre.WaitOne();
                    do
                    {
                        #region do
                        #region for rand
                        // The coordinator's first Set may come before or after this Wait; the
                        // event stays set until this worker resets it, so the signal is not lost.
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        for (int n = nChunkStart; n < nChunkEnd; n++)
                        {
                            // Three distinct members, all different from n, are needed; N must be
                            // at least 4.
                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate

                            // Here p is a buffer index walking the parent's coordinates, not a
                            // probability.
                            int p = popPointer;
                            int j = 0;
                            while (p < fitnessPointer)
                            {
                                // With Cr 0.9 and dim 10, jrand plus about 8.1 of the other nine
                                // coordinates take the mutated value.
                                if ((localStream.randU01() <= Cr) || (j == jrand))
                                {
                                    // The base is popMem2 with F times (popMem3 − popMem4) added;
                                    // the picks are not reordered by fitness here.
                                    trialsPoint[j] = mainPopHolder[populationPointers[popMem2] + j] + F * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    if ((trialsPoint[j] < lowerBound[j]) || (trialsPoint[j] > upperBound[j]))
                                    {
                                        trialsPoint[j] = Common.Common.Zrdcad(trialsPoint[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    trialsPoint[j] = mainPopHolder[p];
                                }
                                p++;
                                j++;
                            }

                            #endregion
                            // fEval is called concurrently from every worker with that worker's
                            // own trialsPoint array.
                            fTrial = fEval.Feval(trialsPoint);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(trialsPoint, 0, trialsPopHolder, popPointer, dim);
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        // After this Set the worker checks condition and, if it is still set,
                        // waits for the next generation.
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    outerCountdown.Signal();
                }))
                { IsBackground = true, Priority = ThreadPriority.Highest }.Start();
            }
            // Releases all workers at once, after every thread has been started.
            mre.Set();
            // Spread and budget are both tested after each generation.
            while (popEvals < maxEvals && (fMax - fMin) > myEpps)
            {
                for (int i = 0; i < lockers.Length; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;

                fMax = FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
            }
            // Workers already parked run one more pass that writes only trialsPopHolder before
            // exiting.
            condition = false;

            {
                for (int j = 0; j < lockers.Length; j++)
                {
                    lockers[j].Set();
                }
                // Waits until every dedicated thread has signalled, so the buffers are no longer
                // in use when the result is built.
                outerCountdown.Wait();
                return new Result()
                {
                    FuncEvals = popEvals,
                    Fmin = fMin,
                    Point = Common.Common.GetBestMember(mainPopHolder, fitnessPointers, N, dim)
                };
            }
        }

        /// <summary>
        /// Same as the fEval de_rand_1_bin overload but scores with a caller-supplied delegate,
        /// which every worker calls concurrently.
        /// </summary>
        public Result de_rand_1_bin(Func<double[], double> function, double F, double Cr, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue, fMax = Double.MinValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            // Starts at N so that the initial evaluations count toward the budget.
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = function(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            fMax = FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                // Dedicated background threads, one per chunk; worker i is pinned to core i on
                // Windows with the same 1 << i mask.
                new Thread(new ThreadStart(() =>
                {
                    if (OperatingSystem.IsWindows())
                    {
                        SetThreadAffinityMask(GetCurrentThread(), new UIntPtr((uint)1 << iThread));
                    }
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();
                    double[] trialsPoint = new double[dim];
                    double fTrial = 0;

                    // The gate holds workers until the coordinator calls mre.Set after creating
                    // every thread.
                    mre.WaitOne();
                    do
                    {
                        #region do
                        #region for rand
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        // n covers only this worker's chunk, so trialsPopHolder writes from
                        // different workers never overlap.
                        for (int n = nChunkStart; n < nChunkEnd; n++)
                        {
                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate

                            int p = popPointer;
                            int j = 0;
                            while (p < fitnessPointer)
                            {
                                if ((localStream.randU01() <= Cr) || (j == jrand))
                                {
                                    // The mutated coordinate is built from three members of the
                                    // current main buffer.
                                    trialsPoint[j] = mainPopHolder[populationPointers[popMem2] + j] + F * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    if ((trialsPoint[j] < lowerBound[j]) || (trialsPoint[j] > upperBound[j]))
                                    {
                                        trialsPoint[j] = Common.Common.Zrdcad(trialsPoint[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    trialsPoint[j] = mainPopHolder[p];
                                }
                                p++;
                                j++;
                            }

                            #endregion
                            // The delegate is called from several threads at once.
                            fTrial = function(trialsPoint);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(trialsPoint, 0, trialsPopHolder, popPointer, dim);
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    outerCountdown.Signal();
                }))
                { IsBackground = true, Priority = ThreadPriority.Highest }.Start();
            }
            // All threads have been started and all handles exist before workers may proceed.
            mre.Set();
            // fMax and fMin from the initial population decide whether any generation runs at all.
            while (popEvals < maxEvals && (fMax - fMin) > myEpps)
            {
                for (int i = 0; i < lockers.Length; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;

                fMax = FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
            }
            condition = false;

            {
                for (int j = 0; j < lockers.Length; j++)
                {
                    lockers[j].Set();
                }
                // Blocks until every worker has exited its loop.
                outerCountdown.Wait();
                return new Result()
                {
                    FuncEvals = popEvals,
                    Fmin = fMin,
                    Point = Common.Common.GetBestMember(mainPopHolder, fitnessPointers, N, dim)
                };
            }
        }

        /// <summary>
        /// Runs de_rand_1_bin on the CEC14 benchmark: fEval scores the initial population, each
        /// worker's CEC14func scores trials, and checkpoint errors are recorded. Only the budget
        /// stops it, and up to four workers are pinned.
        /// </summary>
        public CEC14Result de_rand_1_bin(double F, double Cr, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, Queue<double> FESMultipliers, double fX, int funcNum)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            CEC14Result cec14res = new CEC14Result();
            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue, fMax = Double.MinValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;
            //padding = spacing = 0 for CEC14 functions
            int padding = 0;
            // With both zero, members are packed back to back: member j starts at j·(dim+1), so
            // with dim 2 member 5 starts at 15 and its fitness sits at 17.
            int spacing = 0;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    // The same formula as the padded overloads, with the padding terms at zero.
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = fEval.Feval(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            // There are four single-core masks, so this overload pins at most four workers and
            // leaves the rest unpinned.
            long[] affinity = new long[4];
            affinity[0] = 0b0001;
            affinity[1] = 0b0010;
            affinity[2] = 0b0100;
            affinity[3] = 0b1000;
            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Created before countdown.Signal; this overload also creates the handles on
                    // the coordinator, and the worker's copy replaces that one.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();
                    // Workers 0–3 get one core each on Windows; workers from index 4 on keep the
                    // default affinity.
                    if (OperatingSystem.IsWindows() && iThread < affinity.Length)
                    {
                        uint unmanagedId = GetCurrentThreadId();
                        ProcessThread thread = Process.GetCurrentProcess().Threads.Cast<ProcessThread>().Where(entry => entry.Id == unmanagedId).First();
                        thread.ProcessorAffinity = (IntPtr)affinity[iThread];
                    }

                    // Each worker owns its evaluator instance, so no evaluator state is shared
                    // between threads.
                    CEC14func cec14func = new CEC14func(30, funcNum);

                    double[] trialsPoint = new double[dim];
                    double fTrial = 0;
                    int n = nChunkStart;

                    countdown.Signal();
                    do
                    {
                        #region do
                        #region for rand
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        n = nChunkStart;
                        for (; n < nChunkEnd; n++)
                        {
                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            // With zero padding and spacing this equals n·(dim+1), the same slot
                            // used by the initial fill.
                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate

                            int p = popPointer;
                            int j = 0;
                            while (p < fitnessPointer)
                            {
                                if ((localStream.randU01() <= Cr) || (j == jrand))
                                {
                                    trialsPoint[j] = mainPopHolder[populationPointers[popMem2] + j] + F * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    if ((trialsPoint[j] < lowerBound[j]) || (trialsPoint[j] > upperBound[j]))
                                    {
                                        trialsPoint[j] = Common.Common.Zrdcad(trialsPoint[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    trialsPoint[j] = mainPopHolder[p];
                                }
                                p++;
                                j++;
                            }
                            #endregion
                            // Trials use CEC14func while the initial population used fEval.
                            fTrial = cec14func.FEval(trialsPoint, 30, funcNum);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(trialsPoint, 0, trialsPopHolder, popPointer, dim);
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                            }
                        }
                        #endregion
                        doneEvents[iThread].Set();
                        #endregion
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            countdown.Wait();

            // Only the evaluation budget ends this loop.
            while (popEvals < maxEvals)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;

                FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
                // A checkpoint at multiplier m is recorded once popEvals reaches m·maxEvals; with
                // maxEvals 1000 and N 100, multiplier 0.25 is first met at 300.
                while (FESMultipliers.Count > 0 && popEvals >= FESMultipliers.Peek() * maxEvals)
                {
                    cec14res.Records.Add(fMin - fX);
                    FESMultipliers.Dequeue();
                }
            }
            condition = false;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i].Set();
            }
            outerCountdown.Wait();

            // FuncEvals includes the initial population.
            cec14res.FuncEvals = popEvals;
            return cec14res;
        }

        /// <summary>
        /// Runs jDE on the CEC14 benchmark: every member carries its own Cr and F, each is
        /// regenerated at random with probabilities p1 and p2 before use, and it is kept only if
        /// its trial succeeds. Besides the budget, the run stops once fMin is within 1e-07 of fX.
        /// </summary>
        public CEC14Result jDE(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, Queue<double> FESMultipliers, double fX, int funcNum, double p1, double p2)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            CEC14Result cec14res = new CEC14Result();
            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = fEval.Feval(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            // Each member owns a (Cr, F) pair at CrPointers[n] and CrPointers[n] + 1, in two
            // buffers swapped together with the populations, so a pair stays with its member.
            int[] CrPointers = new int[N];
            double[] fCrMain = new double[padding + 2 * N + (threadCount * spacing)];
            double[] fCrTrial = new double[padding + 2 * N + (threadCount * spacing)];
            int crCount = 0;
            for (int i = 0; i < threadCount; i++)
            {
                // The loop body advances j once more, so j steps by two per member. With N 10 and
                // 4 workers, chunk 1 (members 2–4) gets pointers 36, 38 and 40.
                for (int j = padding + 2 * (N * i / threadCount) + (i * spacing), upperLimit = padding + 2 * (N * (i + 1) / threadCount) + (i * spacing); j < upperLimit; j++)
                {
                    CrPointers[crCount] = j;
                    // Initial Cr and F both come from nRand on the coordinator thread, before any
                    // worker starts.
                    fCrMain[j] = nRand.NextDouble();
                    j++;
                    fCrMain[j] = nRand.NextDouble();
                    crCount++;
                }
            }

            FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            long[] affinity = new long[2];
            affinity[0] = 0b0001;
            affinity[1] = 0b0100;

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Recreated before countdown.Signal so that the coordinator's first Set
                    // reaches the waited-on handle.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();

                    // The first two workers are pinned on Windows; the rest run unpinned.
                    if (OperatingSystem.IsWindows() && iThread < affinity.Length)
                    {
                        uint unmanagedId = GetCurrentThreadId();
                        ProcessThread thread = Process.GetCurrentProcess().Threads.Cast<ProcessThread>().Where(entry => entry.Id == unmanagedId).First();
                        thread.ProcessorAffinity = (IntPtr)affinity[iThread];
                    }

                    CEC14func cec14func = new CEC14func(30, funcNum);
                    double[] trialsPoint = new double[dim];
                    double fTrial = 0;
                    int n = nChunkStart;
                    // Four uniform draws per member: rnd[1] decides whether Cr is replaced using
                    // rnd[0], and rnd[3] decides whether F is replaced by rnd[2].
                    double[] rnd = new double[4];

                    countdown.Signal();
                    do
                    {
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        n = nChunkStart;
                        for (; n < nChunkEnd; n++)
                        {
                            // The stored pair is read from fCrMain, which the coordinator swapped
                            // in after the previous generation.
                            double cr = fCrMain[CrPointers[n]];
                            double f = fCrMain[CrPointers[n] + 1];
                            for (int r = 0; r < 4; r++)
                            {
                                rnd[r] = localStream.randU01();
                            }
                            // A replaced Cr is 0.1 + 0.9·rnd[0]; a draw of 0.5 gives 0.55.
                            if (rnd[1] < p1)
                            {
                                cr = 0.1 + rnd[0] * 0.9;
                            }
                            if (rnd[3] < p2)
                            {
                                f = rnd[2];
                            }

                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate
                            int p = popPointer;
                            int j = 0;
                            while (p < fitnessPointer)
                            {
                                // Binomial crossover uses this member's own Cr, with jrand always
                                // mutated.
                                if ((localStream.randU01() <= cr) || (j == jrand))
                                {
                                    trialsPoint[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    if ((trialsPoint[j] < lowerBound[j]) || (trialsPoint[j] > upperBound[j]))
                                    {
                                        trialsPoint[j] = Common.Common.Zrdcad(trialsPoint[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    trialsPoint[j] = mainPopHolder[p];
                                }
                                p++;
                                j++;
                            }
                            #endregion
                            fTrial = cec14func.FEval(trialsPoint, 30, funcNum);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(trialsPoint, 0, trialsPopHolder, popPointer, dim);
                                // A successful trial passes its Cr and F on to the member for the
                                // next generation.
                                fCrTrial[CrPointers[n]] = cr;
                                fCrTrial[CrPointers[n] + 1] = f;
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                                // A failed trial keeps the member's previous pair, so replacements
                                // that did not help are dropped.
                                fCrTrial[CrPointers[n]] = fCrMain[CrPointers[n]];
                                fCrTrial[CrPointers[n] + 1] = fCrMain[CrPointers[n] + 1];
                            }
                        }
                        // Both the population chunk and its Cr/F pairs are complete in the trial
                        // buffers at this point.
                        doneEvents[iThread].Set();
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            countdown.Wait();

            // The run also ends once fMin − fX is at most 1e-07; checkpoints not yet reached then
            // get no record.
            while (popEvals < maxEvals && (fMin - fX) > 1e-07)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;
                // Swapped in the same step as the populations, so each member and its pair stay in
                // matching generations.
                temp = fCrMain;
                fCrMain = fCrTrial;
                fCrTrial = temp;

                FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
                // The error is recorded at each checkpoint reached; several can be recorded in one
                // generation.
                while (FESMultipliers.Count > 0 && popEvals >= FESMultipliers.Peek() * maxEvals)
                {
                    cec14res.Records.Add(fMin - fX);
                    FESMultipliers.Dequeue();
                }
            }
            condition = false;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i].Set();
            }
            outerCountdown.Wait();

            // The count includes the initial population and N per generation run.
            cec14res.FuncEvals = popEvals;
            return cec14res;
        }

        /// <summary>
        /// Runs jDE on fEval, stopping on budget or when the fitness spread is at most myEpps, and
        /// returns the final best fitness and point.
        /// </summary>
        public Result jDE(double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double p1, double p2)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue, fMax = Double.MinValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = fEval.Feval(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            // One padded pair slot per member, laid out in chunk order like the population.
            int[] CrPointers = new int[N];
            double[] fCrMain = new double[padding + 2 * N + (threadCount * spacing)];
            double[] fCrTrial = new double[padding + 2 * N + (threadCount * spacing)];
            int crCount = 0;
            for (int i = 0; i < threadCount; i++)
            {
                // Two slots per member: Cr at the even offset and F right after it.
                for (int j = padding + 2 * (N * i / threadCount) + (i * spacing), upperLimit = padding + 2 * (N * (i + 1) / threadCount) + (i * spacing); j < upperLimit; j++)
                {
                    CrPointers[crCount] = j;
                    fCrMain[j] = nRand.NextDouble();
                    j++;
                    fCrMain[j] = nRand.NextDouble();
                    crCount++;
                }
            }

            // The spread between these two values decides whether the first generation runs.
            fMax = FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Created before signalling, so the coordinator sets only the handle the
                    // worker waits on.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();

                    double[] trialsPoint = new double[dim];
                    double fTrial = 0;
                    int n = nChunkStart;
                    double[] rnd = new double[4];

                    countdown.Signal();
                    do
                    {
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        n = nChunkStart;
                        for (; n < nChunkEnd; n++)
                        {
                            // Cr and F come from the member's current pair; the coin flips below
                            // may replace either before use.
                            double cr = fCrMain[CrPointers[n]];
                            double f = fCrMain[CrPointers[n] + 1];
                            for (int r = 0; r < 4; r++)
                            {
                                rnd[r] = localStream.randU01();
                            }
                            // Each coin flip compares a uniform draw with p1 or p2, so each
                            // parameter is replaced with roughly that probability.
                            if (rnd[1] < p1)
                            {
                                cr = 0.1 + rnd[0] * 0.9;
                            }
                            if (rnd[3] < p2)
                            {
                                f = rnd[2];
                            }

                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate
                            int p = popPointer;
                            int j = 0;
                            while (p < fitnessPointer)
                            {
                                if ((localStream.randU01() <= cr) || (j == jrand))
                                {
                                    trialsPoint[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    if ((trialsPoint[j] < lowerBound[j]) || (trialsPoint[j] > upperBound[j]))
                                    {
                                        trialsPoint[j] = Common.Common.Zrdcad(trialsPoint[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    trialsPoint[j] = mainPopHolder[p];
                                }
                                p++;
                                j++;
                            }
                            #endregion
                            // Scored by fEval, concurrently with other workers.
                            fTrial = fEval.Feval(trialsPoint);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(trialsPoint, 0, trialsPopHolder, popPointer, dim);
                                // Writing into fCrTrial rather than fCrMain keeps other workers,
                                // if they read pairs, seeing only the current generation.
                                fCrTrial[CrPointers[n]] = cr;
                                fCrTrial[CrPointers[n] + 1] = f;
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                                fCrTrial[CrPointers[n]] = fCrMain[CrPointers[n]];
                                fCrTrial[CrPointers[n] + 1] = fCrMain[CrPointers[n] + 1];
                            }
                        }
                        // Marks this worker's chunk and pairs as complete.
                        doneEvents[iThread].Set();
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            countdown.Wait();

            // Spread and budget both end the loop.
            while (popEvals < maxEvals && (fMax - fMin) > myEpps)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;
                // The pair buffers are swapped only while workers are parked.
                temp = fCrMain;
                fCrMain = fCrTrial;
                fCrTrial = temp;

                fMax = FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
            }
            condition = false;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i].Set();
            }
            outerCountdown.Wait();

            // Point is built from the final main buffer after every worker has exited.
            return new Result()
            {
                FuncEvals = popEvals,
                Fmin = fMin,
                Point = Common.Common.GetBestMember(mainPopHolder, fitnessPointers, N, dim)
            };
        }

        /// <summary>
        /// Runs jDE on a caller-supplied delegate with the same stops as the fEval overload; every
        /// worker calls the delegate concurrently.
        /// </summary>
        public Result jDE(Func<double[], double> function, double[] lowerBound, double[] upperBound, int maxEvals, int dim, int N, double myEpps, double p1, double p2)
        {
            mre = new ManualResetEvent(false);
            countdown = new CountdownEvent(threadCount);
            outerCountdown = new CountdownEvent(threadCount);
            lockers = new ManualResetEventSlim[threadCount];
            doneEvents = new ManualResetEventSlim[threadCount];
            condition = true;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i] = new ManualResetEventSlim(false);
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i] = new ManualResetEventSlim(false);
            }

            long ptime = DateTime.Now.Ticks & 0x7FFFFFFF;
            RngStream.setPackageSeed(new long[6] { ptime, ptime, ptime, ptime, ptime, ptime });
            nRand = new Rand();

            double fMin = Double.MaxValue, fMax = Double.MinValue;
            double[] lu = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lu[i] = upperBound[i] - lowerBound[i];
            }
            int popEvals = N;

            int padding = 16;
            int spacing = 16;
            int[] populationPointers = new int[N];
            int[] fitnessPointers = new int[N];
            double[] mainPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];
            double[] trialsPopHolder = new double[padding + ((dim + 1) * N) + (threadCount * spacing)];

            int h = 0;
            for (int i = 0; i < threadCount; i++)
            {
                int upperLimit = N * (i + 1) / threadCount;
                double[] x = new double[dim];
                double f1 = 0;
                for (int j = N * i / threadCount; j < upperLimit; j++)
                {
                    int popPointer = padding + j * (dim + 1) + i * spacing;
                    int fitnessPointer = popPointer + dim;
                    populationPointers[h] = popPointer;
                    fitnessPointers[h] = fitnessPointer;
                    int k = popPointer;
                    int l = 0;
                    while (k < fitnessPointer)
                    {
                        x[l] = nRand.NextDouble() * lu[l] + lowerBound[l];
                        k++;
                        l++;
                    }
                    f1 = function(x);
                    if (f1 < fMin)
                    {
                        fMin = f1;
                    }
                    Array.Copy(x, 0, mainPopHolder, popPointer, dim);
                    mainPopHolder[fitnessPointer] = f1;
                    h++;
                }
            }

            // Pair slots per member, laid out in chunk order and swapped with the populations
            // every generation.
            int[] CrPointers = new int[N];
            double[] fCrMain = new double[padding + 2 * N + (threadCount * spacing)];
            double[] fCrTrial = new double[padding + 2 * N + (threadCount * spacing)];
            int crCount = 0;
            for (int i = 0; i < threadCount; i++)
            {
                for (int j = padding + 2 * (N * i / threadCount) + (i * spacing), upperLimit = padding + 2 * (N * (i + 1) / threadCount) + (i * spacing); j < upperLimit; j++)
                {
                    CrPointers[crCount] = j;
                    fCrMain[j] = nRand.NextDouble();
                    j++;
                    fCrMain[j] = nRand.NextDouble();
                    crCount++;
                }
            }

            // Initial spread for the convergence test.
            fMax = FindMax(mainPopHolder, fitnessPointers);
            fMin = FindMin(mainPopHolder, fitnessPointers);

            for (int g = 0; g < threadCount; g++)
            {
                int iThread = g;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Recreated before countdown.Signal so that the coordinator's Set reaches it.
                    lockers[iThread] = new ManualResetEventSlim(false);
                    int nChunkStart = N * iThread / threadCount;
                    int nChunkEnd = N * (iThread + 1) / threadCount;
                    int popLimit = N - 1;
                    int dimLimit = dim - 1;
                    RngStream localStream = new RngStream();

                    double[] trialsPoint = new double[dim];
                    double fTrial = 0;
                    int n = nChunkStart;
                    double[] rnd = new double[4];

                    countdown.Signal();
                    do
                    {
                        lockers[iThread].Wait();
                        lockers[iThread].Reset();
                        n = nChunkStart;
                        for (; n < nChunkEnd; n++)
                        {
                            // The pair read here is the member's inherited Cr and F.
                            double cr = fCrMain[CrPointers[n]];
                            double f = fCrMain[CrPointers[n] + 1];
                            for (int r = 0; r < 4; r++)
                            {
                                rnd[r] = localStream.randU01();
                            }
                            // A replaced Cr lies between 0.1 and 1, and a replaced F is the raw
                            // draw rnd[2].
                            if (rnd[1] < p1)
                            {
                                cr = 0.1 + rnd[0] * 0.9;
                            }
                            if (rnd[3] < p2)
                            {
                                f = rnd[2];
                            }

                            int popMem2 = localStream.randInt(0, popLimit);
                            int popMem3 = localStream.randInt(0, popLimit);
                            int popMem4 = localStream.randInt(0, popLimit);
                            while (n == popMem2)
                            {
                                popMem2 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem3 || popMem2 == popMem3)
                            {
                                popMem3 = localStream.randInt(0, popLimit);
                            }
                            while (n == popMem4 || (popMem2 == popMem4 || popMem3 == popMem4))
                            {
                                popMem4 = localStream.randInt(0, popLimit);
                            }
                            int jrand = localStream.randInt(0, dimLimit);

                            int popPointer = padding + (n * (dim + 1)) + (iThread * spacing);
                            int fitnessPointer = popPointer + dim;
                            #region mutate
                            int p = popPointer;
                            int j = 0;
                            while (p < fitnessPointer)
                            {
                                if ((localStream.randU01() <= cr) || (j == jrand))
                                {
                                    trialsPoint[j] = mainPopHolder[populationPointers[popMem2] + j] + f * (mainPopHolder[populationPointers[popMem3] + j] - mainPopHolder[populationPointers[popMem4] + j]);
                                    if ((trialsPoint[j] < lowerBound[j]) || (trialsPoint[j] > upperBound[j]))
                                    {
                                        trialsPoint[j] = Common.Common.Zrdcad(trialsPoint[j], lowerBound[j], upperBound[j]);
                                    }
                                }
                                else
                                {
                                    trialsPoint[j] = mainPopHolder[p];
                                }
                                p++;
                                j++;
                            }
                            #endregion
                            // The delegate scores the worker's reused trialsPoint array.
                            fTrial = function(trialsPoint);
                            if (fTrial <= mainPopHolder[fitnessPointer])
                            {
                                trialsPopHolder[fitnessPointer] = fTrial;
                                Array.Copy(trialsPoint, 0, trialsPopHolder, popPointer, dim);
                                // Successful parameters are inherited by this member for the next
                                // generation.
                                fCrTrial[CrPointers[n]] = cr;
                                fCrTrial[CrPointers[n] + 1] = f;
                            }
                            else
                            {
                                trialsPopHolder[fitnessPointer] = mainPopHolder[fitnessPointer];
                                Array.Copy(mainPopHolder, popPointer, trialsPopHolder, popPointer, dim);
                                fCrTrial[CrPointers[n]] = fCrMain[CrPointers[n]];
                                fCrTrial[CrPointers[n] + 1] = fCrMain[CrPointers[n] + 1];
                            }
                        }
                        doneEvents[iThread].Set();
                    } while (condition);
                    outerCountdown.Signal();
                }
                );
            }
            // Workers start only after every one of them has signalled its setup.
            countdown.Wait();

            while (popEvals < maxEvals && (fMax - fMin) > myEpps)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    lockers[i].Set();
                }
                for (int i = 0; i < doneEvents.Length; i++)
                {
                    doneEvents[i].Wait();
                    doneEvents[i].Reset();
                }
                double[] temp = mainPopHolder;
                mainPopHolder = trialsPopHolder;
                trialsPopHolder = temp;
                // The population and pair buffers move to the next generation together.
                temp = fCrMain;
                fCrMain = fCrTrial;
                fCrTrial = temp;

                fMax = FindMax(mainPopHolder, fitnessPointers);
                fMin = FindMin(mainPopHolder, fitnessPointers);
                popEvals += N;
            }
            condition = false;

            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i].Set();
            }
            // After this wait no worker touches the buffers, so the result is read from a stable
            // main buffer.
            outerCountdown.Wait();

            return new Result()
            {
                FuncEvals = popEvals,
                Fmin = fMin,
                Point = Common.Common.GetBestMember(mainPopHolder, fitnessPointers, N, dim)
            };
        }

        /// <summary>
        /// Disposes the handles created by the most recent run; each run replaces these fields, so
        /// handles from earlier runs are not reached here.
        /// </summary>
        public void Dispose()
        {
            mre.Dispose();
            countdown.Dispose();
            outerCountdown.Dispose();
            // Each worker's go and done events are released before finalization is suppressed.
            for (int i = 0; i < lockers.Length; i++)
            {
                lockers[i].Dispose();
            }
            for (int i = 0; i < doneEvents.Length; i++)
            {
                doneEvents[i].Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }
}
