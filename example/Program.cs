/*
 * Chooses one of two runs from the command line. With an argument, it dispatches to the named
 * CEC14Benchmark method and returns before doing any demo work. Without one, it builds a
 * 10-dimensional box and one Dejong1 function shared by both optimizer classes. It then runs all
 * eight optimizer calls while filling the list, and prints and writes the results.
 */
using AdaptiveDeNet.Bechmark;
using AdaptiveDeNet.CSV;
using AdaptiveDeNet.Functions;
using System;
using System.Collections.Generic;
using Sequential = AdaptiveDeNet.DifferentialEvolution.Optimizer;
using MultiThreaded = AdaptiveDeNet.DifferentialEvolution.MultiThreaded.Optimizer;

namespace Example
{
    /// <summary>
    /// With no argument: every optimizer on a 10-dimensional shifted sphere, results printed and
    /// written to "results &lt;date&gt;.csv". With the name of a CEC14Benchmark method: that method,
    /// writing into the working folder.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Only the first argument is read; any further ones are ignored.
            if (args.Length > 0)
            {
                CEC14Benchmark bench = new CEC14Benchmark();
                switch (args[0])
                {
                    case "jdeBench": bench.jdeBench(); break;
                    case "JADEBench": bench.JADEBench(); break;
                    case "JADEParallelBench": bench.JADEParallelBench(); break;
                    case "jDEParallelBench": bench.jDEParallelBench(); break;
                    // The only benchmark method called with an argument.
                    case "deRand1BinBench": bench.deRand1BinBench(1); break;
                    case "deRand1BinBenchParallel": bench.deRand1BinBenchParallel(); break;
                    case "b6e6rlBench": bench.b6e6rlBench(); break;
                    case "b6e6rlBenchParallel": bench.b6e6rlBenchParallel(); break;
                    default: Console.WriteLine($"no benchmark method {args[0]}"); break;
                }
                return;
            }

            int dim = 10, N = 50;
            double[] lowerBound = new double[dim], upperBound = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                lowerBound[i] = -5.12;
                upperBound[i] = 5.12;
            }
            // The constructor takes the upper bound first, then the lower.
            Dejong1 sphere = new Dejong1(upperBound, lowerBound);
            Sequential sequential = new Sequential(sphere);
            MultiThreaded multiThreaded = new MultiThreaded(sphere);

            // The calls run one after another as the list is built, all with 30000 evaluations,
            // dimension 10, population 50 and 1e-10, so the entries can be compared.
            List<Result> results = new List<Result>
            {
                sequential.JADE(lowerBound, upperBound, 30000, dim, N, 1e-10, 0.1, 0.1),
                sequential.jDE(lowerBound, upperBound, 30000, dim, N, 1e-10, 0.1, 0.1),
                sequential.de_rand_1_bin(0.5, 0.9, lowerBound, upperBound, 30000, dim, N, 1e-10),
                sequential.de_b6e6rl(lowerBound, upperBound, 30000, dim, N, 1e-10, 2, 1d / 60),
                multiThreaded.JADE(lowerBound, upperBound, 30000, dim, N, 1e-10, 0.1, 0.1),
                multiThreaded.jDE(lowerBound, upperBound, 30000, dim, N, 1e-10, 0.1, 0.1),
                multiThreaded.de_rand_1_bin(0.5, 0.9, lowerBound, upperBound, 30000, dim, N, 1e-10),
                multiThreaded.b6e6rl(lowerBound, upperBound, 30000, dim, N, 1e-10, 2, 1d / 60),
            };
            foreach (Result result in results)
            {
                Console.WriteLine(result);
            }
            // The prefix names no folder, so the file is written to the working directory.
            new CSVwriter().WriteResults("results", results);
        }
    }
}
