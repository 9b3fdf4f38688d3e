/*
 * Packages one CEC14 benchmark setup: bounds, evaluation budget, population size, a tolerance, the
 * multiplier queue and the objective. The getters return the stored objects themselves, so a
 * caller changing the bound arrays or dequeuing from FESmultipliers changes the suite's state.
 * QueueRenew is what restores the queue between runs.
 */
using AdaptiveDeNet.Functions;
using System;
using System.Collections.Generic;

namespace AdaptiveDeNet.Functions
{
    public class CEC14Suite
    {
        double[] lowerBound;
        double[] upperBound;
        double myEpps;
        int funcNum;
        int maxEvals;
        int n;
        int dim;
        Queue<double> fESmultipliers;

        Function function;

        /// <summary>
        /// Defaults: every coordinate in [-100, 100], dim 30, n 50, maxEvals 300000, myEpps 1e-7,
        /// and 14 ascending multipliers from 0.01 to 1. The bound arrays and the CEC14FuncImpl are
        /// sized by the dim passed here.
        /// </summary>
        public CEC14Suite(int funcNum, int dim = 30)
        {
            this.funcNum = funcNum;
            this.lowerBound = new double[dim];
            this.upperBound = new double[dim];

            for (int i = 0; i < lowerBound.Length; i++)
            {
                lowerBound[i] = -100;
            }
            for (int i = 0; i < upperBound.Length; i++)
            {
                upperBound[i] = 100;
            }

            this.myEpps = 0.0000001d;
            this.maxEvals = 300000;
            this.n = 50;

            this.dim = dim;
            this.fESmultipliers = new Queue<double>();
            this.fESmultipliers.Enqueue(0.01);
            this.fESmultipliers.Enqueue(0.02);
            this.fESmultipliers.Enqueue(0.03);
            this.fESmultipliers.Enqueue(0.05);
            this.fESmultipliers.Enqueue(0.1);
            this.fESmultipliers.Enqueue(0.2);
            this.fESmultipliers.Enqueue(0.3);
            this.fESmultipliers.Enqueue(0.4);
            this.fESmultipliers.Enqueue(0.5);
            this.fESmultipliers.Enqueue(0.6);
            this.fESmultipliers.Enqueue(0.7);
            this.fESmultipliers.Enqueue(0.8);
            this.fESmultipliers.Enqueue(0.9);
            this.fESmultipliers.Enqueue(1);

            // Built last, from the constructor's funcNum and dim; later changes through the
            // FuncNum or Dim setters do not rebuild it.
            function = new CEC14FuncImpl(funcNum, dim);
        }

        public Function Function
        {
            get
            {
                return this.function;
            }
            set
            {
                this.function = value;
            }
        }

        public Queue<double> FESmultipliers
        {
            get
            {
                return this.fESmultipliers;
            }
            set
            {
                this.fESmultipliers = value;
            }
        }
        /// <summary>
        /// Changes only the stored number; the bound arrays and the function keep the constructor's
        /// dimension.
        /// </summary>
        public int Dim
        {
            get
            {
                return this.dim;
            }
            set
            {
                this.dim = value;
            }
        }
        public int N
        {
            get
            {
                return this.n;
            }
            set
            {
                this.n = value;
            }
        }
        public int MaxEvals
        {
            get
            {
                return this.maxEvals;
            }
            set
            {
                this.maxEvals = value;
            }
        }
        /// <summary>
        /// Changes only the stored number; the Function keeps the number it was built with.
        /// </summary>
        public int FuncNum
        {
            get
            {
                return this.funcNum;
            }
            set
            {
                this.funcNum = value;
            }
        }
        public double MyEpps
        {
            get
            {
                return this.myEpps;
            }
            set
            {
                this.myEpps = value;
            }
        }
        public double[] UpperBound
        {
            get
            {
                return this.upperBound;
            }
            set
            {
                this.upperBound = value;
            }
        }
        public double[] LowerBound
        {
            get
            {
                return this.lowerBound;
            }
            set
            {
                this.lowerBound = value;
            }
        }

        /// <summary>
        /// Refills the queue only when it holds fewer than 14 entries; at 14 or more it is left as
        /// is. Clear drops any leftover entries first, so a queue with 3 entries left comes back as
        /// the full ascending list of 14.
        /// </summary>
        public void QueueRenew()
        {
            if (fESmultipliers.Count < 14)
            {
                this.fESmultipliers.Clear();
                this.fESmultipliers.Enqueue(0.01);
                this.fESmultipliers.Enqueue(0.02);
                this.fESmultipliers.Enqueue(0.03);
                this.fESmultipliers.Enqueue(0.05);
                this.fESmultipliers.Enqueue(0.1);
                this.fESmultipliers.Enqueue(0.2);
                this.fESmultipliers.Enqueue(0.3);
                this.fESmultipliers.Enqueue(0.4);
                this.fESmultipliers.Enqueue(0.5);
                this.fESmultipliers.Enqueue(0.6);
                this.fESmultipliers.Enqueue(0.7);
                this.fESmultipliers.Enqueue(0.8);
                this.fESmultipliers.Enqueue(0.9);
                this.fESmultipliers.Enqueue(1);
            }
        }
    }
}
