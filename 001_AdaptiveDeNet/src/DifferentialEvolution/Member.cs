/*
 * Pairs a candidate solution vector with its objective value; the sized constructor allocates the
 * vector and sets FEval to NaN until a value is assigned.
 */
using System;
using System.Runtime.InteropServices;

namespace AdaptiveDeNet.DifferentialEvolution
{
    /// <summary>
    /// Member of a poplation, vector + objective function value.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=256)]
    public class Member
    {
        [FieldOffset(0)]
        public double FEval;
        [FieldOffset(8)]
        public double[] Vector;

        public Member(int dim)
        {
            Vector = new double[dim];
            FEval = double.NaN;
        }

        public Member()
        {
        }

    }
}
