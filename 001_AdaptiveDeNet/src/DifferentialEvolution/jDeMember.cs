/*
 * Extends Member with per-member F and CR values plus its own vector and objective value. VectorJ
 * and FEvalJ read these private fields rather than the inherited Vector and FEval, and the
 * constructor starts fEval at NaN.
 */
using System;

namespace AdaptiveDeNet.DifferentialEvolution
{
    public class jDeMember : Member
    {
        private double f;
        private double cr;
        private double[] vector;
        private double fEval;

        public jDeMember(int dim)
        {
            this.vector = new double[dim];
            this.fEval = double.NaN;
        }

        public double F
        {
            get { return f; }
            set { f = value; }
        }

        public double CR
        {
            get { return cr; }
            set { cr = value; }
        }

        public double[] VectorJ
        {
            get { return this.vector; }
            set { this.vector = value; }
        }

        public double FEvalJ
        {
            get { return this.fEval; }
            set { this.fEval = value; }
        }
    }
}
