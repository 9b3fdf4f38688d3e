/*
 * Runs the differential evolution optimizers on CEC14 test functions and saves each function's
 * results as a CSV file. Each method loops over function numbers and builds a CEC14Suite that
 * supplies bounds, budget, population size and the multiplier queue. It runs a sequential or
 * multithreaded Optimizer a fixed number of times and collects each run's Records and its
 * wall-clock time. Records and times from all runs of one function build up in two lists, which go
 * to CSVwriter.WriteCEC14Results and are then cleared for the next function.
 */
using AdaptiveDeNet.CSV;
using AdaptiveDeNet.DifferentialEvolution;
using AdaptiveDeNet.Functions;
using AdaptiveDeNet.RAND;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CEC14Lib;

namespace AdaptiveDeNet.Bechmark
{
    public class CEC14Benchmark
    {
        /// <summary>
        /// Sequential jDE on functions 1 to 30 (funcNum &lt; 31), two runs each, with the constants
        /// 0.1 and 0.1, written under jDeSequential/.
        /// </summary>
        public void jdeBench()
        {
            List<double> records = new List<double>();
            List<double> timeElapsed = new List<double>();
            // Scales the last optimizer argument by the function number: function 7 passes 700,
            // function 30 passes 3000.
            int multi = 100;
            for (int funcNum = 1; funcNum < 31; funcNum++)
            {
                // One suite serves every run of this function, so its shared multiplier queue has
                // to be refilled between runs.
                CEC14Suite suite = new CEC14Suite(funcNum);
                for (int i = 0; i < 2; i++)
                {

                    // A fresh optimizer per run, so no optimizer state carries over from the
                    // previous run.
                    Optimizer opt = new Optimizer(suite.Function);

                    Stopwatch sw = new Stopwatch();

                    // Only the optimizer call is timed; building the suite and the padding below
                    // are not.
                    sw.Start();
                    var result = opt.jDE(suite.LowerBound, suite.UpperBound, suite.MaxEvals, suite.Dim, suite.N, suite.MyEpps, 0.1, 0.1, suite.FESmultipliers, multi * funcNum);
                    sw.Stop();

                    records.AddRange(result.Records);

                    timeElapsed.Add(sw.ElapsedMilliseconds);
                    // Pads a short run with zeros up to 14 values, one per multiplier in the
                    // suite's queue; a run with 11 records gets 3 zeros. Longer lists are kept
                    // whole, not trimmed.
                    if (result.Records.Count < 14)
                    {
                        int count = 14 - result.Records.Count;
                        for (int k = 0; k < count; k++)
                        {
                            records.Add(0);
                        }
                    }
                    // FESmultipliers returns the suite's own Queue object, so this refill decides
                    // what the next run receives.
                    suite.QueueRenew();
                }
                Console.WriteLine($"func {funcNum} completed");
                CSVwriter writer = new CSVwriter();
                // WriteCEC14Results sorts records in place, so the file holds the values of both
                // runs merged in ascending order, not grouped by run.
                writer.WriteCEC14Results("jDeSequential/" + $"seqCEC14 func {funcNum}", records, timeElapsed);
                // Both lists are reused for the next function, so they must be emptied after
                // writing.
                records.Clear();
                timeElapsed.Clear();
            }
        }
        /// <summary>
        /// Sequential JADE on functions 1 to 30, 25 runs each, with 0.05 and 0.1 and the function
        /// number as an extra final argument, written under JADEseq/.
        /// </summary>
        public void JADEBench()
        {
            List<double> records = new List<double>();
            List<double> timeElapsed = new List<double>();
            int multi = 100;
            for (int funcNum = 1; funcNum < 31; funcNum++)
            {
                CEC14Suite suite = new CEC14Suite(funcNum);
                for (int i = 0; i < 25; i++)
                {

                    Optimizer opt = new Optimizer(suite.Function);

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    var result = opt.JADE(suite.LowerBound, suite.UpperBound, suite.MaxEvals, suite.Dim, suite.N, suite.MyEpps, 0.05, 0.1, suite.FESmultipliers, multi * funcNum, funcNum);
                    sw.Stop();

                    records.AddRange(result.Records);
                    timeElapsed.Add(sw.ElapsedMilliseconds);

                    if (result.Records.Count < 14)
                    {
                        int count = 14 - result.Records.Count;
                        for (int k = 0; k < count; k++)
                        {
                            records.Add(0);
                        }
                    }
                    suite.QueueRenew();
                }
                Console.WriteLine($"func {funcNum} completed");
                CSVwriter writer = new CSVwriter();
                writer.WriteCEC14Results("JADEseq/" + $"seqCEC14 func {funcNum}", records, timeElapsed);
                records.Clear();
                timeElapsed.Clear();
            }
        }

        /// <summary>
        /// Multithreaded JADE on functions 1 to 30 with a single run each (i &lt; 1), written under
        /// JADEpara/.
        /// </summary>
        public void JADEParallelBench()
        {
            List<double> records = new List<double>();
            List<double> timeElapsed = new List<double>();
            int multi = 100;
            for (int funcNum = 1; funcNum < 31; funcNum++)
            {
                CEC14Suite suite = new CEC14Suite(funcNum);
                for (int i = 0; i < 1; i++)
                {

                    AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer opt = new AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer(suite.Function);

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    var result = opt.JADE(suite.LowerBound, suite.UpperBound, suite.MaxEvals, suite.Dim, suite.N, suite.MyEpps, 0.05, 0.1, suite.FESmultipliers, multi * funcNum, funcNum);
                    sw.Stop();

                    records.AddRange(result.Records);
                    timeElapsed.Add(sw.ElapsedMilliseconds);

                    if (result.Records.Count < 14)
                    {
                        int count = 14 - result.Records.Count;
                        for (int k = 0; k < count; k++)
                        {
                            records.Add(0);
                        }
                    }
                    suite.QueueRenew();
                }
                Console.WriteLine($"func {funcNum} completed");
                CSVwriter writer = new CSVwriter();
                writer.WriteCEC14Results("JADEpara/" + $"paraCEC14 func {funcNum}", records, timeElapsed);
                records.Clear();
                timeElapsed.Clear();
            }
        }

        /// <summary>
        /// Multithreaded jDE on functions 1 to 30, ten runs each, written under jDeParallel/.
        /// </summary>
        public void jDEParallelBench()
        {
            List<double> records = new List<double>();
            List<double> timeElapsed = new List<double>();
            int multi = 100;
            for (int funcNum = 1; funcNum < 31; funcNum++)
            {
                CEC14Suite suite = new CEC14Suite(funcNum);
                for (int i = 0; i < 10; i++)
                {
                    AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer opt = new AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer(suite.Function);

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    // The multithreaded jDE takes its arguments in a different order from the
                    // sequential one: the queue, the scaled value and the function number come
                    // before the two 0.1 constants.
                    var result = opt.jDE(suite.LowerBound, suite.UpperBound, suite.MaxEvals, suite.Dim, suite.N, suite.MyEpps, suite.FESmultipliers, multi * funcNum, funcNum, 0.1, 0.1);
                    sw.Stop();

                    records.AddRange(result.Records);
                    timeElapsed.Add(sw.ElapsedMilliseconds);

                    if (result.Records.Count < 14)
                    {
                        int count = 14 - result.Records.Count;
                        for (int k = 0; k < count; k++)
                        {
                            records.Add(0);
                        }
                    }
                    suite.QueueRenew();
                }
                Console.WriteLine($"func {funcNum} completed");
                CSVwriter writer = new CSVwriter();
                writer.WriteCEC14Results("jDeParallel/" + $"paraCEC14 func {funcNum}", records, timeElapsed);
                records.Clear();
                timeElapsed.Clear();
            }
        }

        /// <summary>
        /// Sequential DE/rand/1/bin with the two leading 0.5 values, five runs per function,
        /// written under derand1bin/.
        /// </summary>
        public void deRand1BinBench(int funcNum)
        {
            List<double> records = new List<double>();
            List<double> timeElapsed = new List<double>();
            int multi = 100;
            // Only functions 1, 2 and 3 are covered, and the loop variable i serves as the
            // function number.
            for (int i = 1; i < 4; i++)
            {
                CEC14Suite suite = new CEC14Suite(i);
                for (int j = 0; j < 5; j++)
                {

                    Optimizer opt = new Optimizer(suite.Function);

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    var result = opt.de_rand_1_bin(0.5, 0.5, suite.LowerBound, suite.UpperBound, suite.MaxEvals, suite.Dim, suite.N, suite.MyEpps, suite.FESmultipliers, multi * i);
                    sw.Stop();
                    records.AddRange(result.Records);
                    if (result.Records.Count < 14)
                    {
                        int count = 14 - result.Records.Count;
                        for (int k = 0; k < count; k++)
                        {
                            records.Add(0);
                        }
                    }
                    timeElapsed.Add(sw.ElapsedMilliseconds);
                    suite.QueueRenew();
                }
                Console.WriteLine($"func {i} completed");
                CSVwriter writer = new CSVwriter();
                writer.WriteCEC14Results("derand1bin/" + $"seqCEC14 func {i}", records, timeElapsed);
                records.Clear();
                timeElapsed.Clear();
            }
        }

        /// <summary>
        /// Multithreaded DE/rand/1/bin with 24 worker threads on functions 1 to 4, 15 runs each.
        /// </summary>
        public void deRand1BinBenchParallel()
        {
            List<double> records = new List<double>();
            List<double> timeElapsed = new List<double>();
            int multi = 100;
            int numOfThreads = 24;
            for (int i = 1; i < 5; i++)
            {
                CEC14Suite suite = new CEC14Suite(i);
                for (int j = 0; j < 15; j++)
                {

                    AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer opt = new AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer(suite.Function);
                    // The thread count is set on the optimizer before the call that uses it.
                    opt.ThreadCount = numOfThreads;

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    var result = opt.de_rand_1_bin(0.5, 0.5, suite.LowerBound, suite.UpperBound, suite.MaxEvals, suite.Dim, suite.N, suite.MyEpps, suite.FESmultipliers, i * multi, i);
                    sw.Stop();
                    records.AddRange(result.Records);
                    if (result.Records.Count < 14)
                    {
                        int count = 14 - result.Records.Count;
                        for (int k = 0; k < count; k++)
                        {
                            records.Add(0);
                        }
                    }
                    timeElapsed.Add(sw.ElapsedMilliseconds);
                    suite.QueueRenew();
                }
                Console.WriteLine($"func {i} completed");
                CSVwriter writer = new CSVwriter();
                // The thread count is part of the name, e.g. "vysledky/paraCEC14 func 2
                // threadCount 24" followed by the date.
                writer.WriteCEC14Results("vysledky/" + $"paraCEC14 func {i} threadCount {numOfThreads}", records, timeElapsed);
                records.Clear();
                timeElapsed.Clear();
            }
        }

        /// <summary>
        /// Sequential de_b6e6rl on functions 1 to 30, ten runs each, with 2 and 1/60. Unlike the
        /// methods above, every run builds its own suite, so no queue refill is needed, and short
        /// runs are not padded.
        /// </summary>
        public void b6e6rlBench()
        {
            List<double> records = new List<double>();
            List<double> timeElapsed = new List<double>();
            int multi = 100;

            for (int funcNum = 1; funcNum < 31; funcNum++)
            {
                for (int i = 0; i < 10; i++)
                {

                    CEC14Suite suite = new CEC14Suite(funcNum);
                    // The evaluation budget is set explicitly, even though the constructor already
                    // gives 300000.
                    suite.MaxEvals = 300000;
                    Optimizer opt = new Optimizer(suite.Function);

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    // The d suffix makes 1d / 60 a floating-point division; the integer form 1 /
                    // 60 would pass 0.
                    var result = opt.de_b6e6rl(suite.LowerBound, suite.UpperBound, suite.MaxEvals, suite.Dim, suite.N, suite.MyEpps, 2, 1d / 60, suite.FESmultipliers, funcNum * multi);
                    sw.Stop();

                    records.AddRange(result.Records);

                    timeElapsed.Add(sw.ElapsedMilliseconds);

                    // The cast holds only while suite.Function is still the CEC14FuncImpl the
                    // suite constructor created; a different Function assigned through the setter
                    // would throw InvalidCastException here.
                    CEC14FuncImpl func = (CEC14FuncImpl)suite.Function;
                    func.Destroy();
                    // Dropping the reference lets the suite and its function object be collected
                    // before the next run builds new ones.
                    suite = null;
                }
                Console.WriteLine($"func: {funcNum} completed");
                CSVwriter writer = new CSVwriter();
                writer.WriteCEC14Results("b6e6rl/" + $"CEC14 func {funcNum}", records, timeElapsed);
                records.Clear();
                timeElapsed.Clear();
            }
        }

        /// <summary>
        /// Multithreaded b6e6rl, using the same per-run suite pattern as b6e6rlBench, with the
        /// function number as an extra final argument, written under b6e6rlParallel/.
        /// </summary>
        public void b6e6rlBenchParallel()
        {
            List<double> records = new List<double>();
            List<double> timeElapsed = new List<double>();
            int multi = 100;

            for (int funcNum = 1; funcNum < 31; funcNum++)
            {
                for (int i = 0; i < 10; i++)
                {
                    CEC14Suite suite = new CEC14Suite(funcNum);
                    suite.MaxEvals = 300000;
                    AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer opt = new AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer(suite.Function);

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    var result = opt.b6e6rl(suite.LowerBound, suite.UpperBound, suite.MaxEvals, suite.Dim, suite.N, suite.MyEpps, 2, 1d / 60, suite.FESmultipliers, funcNum * multi, funcNum);
                    sw.Stop();

                    records.AddRange(result.Records);

                    timeElapsed.Add(sw.ElapsedMilliseconds);

                    CEC14FuncImpl func = (CEC14FuncImpl)suite.Function;
                    func.Destroy();
                    suite = null;
                }
                Console.WriteLine($"func: {funcNum} completed");
                CSVwriter writer = new CSVwriter();
                writer.WriteCEC14Results("b6e6rlParallel/" + $"CEC14 func {funcNum}", records, timeElapsed);

                records.Clear();
                timeElapsed.Clear();
            }
        }
    }
}
