/*
 * Adapts CEC14Lib's CEC14func to the Function interface; the function number and dimension fixed
 * at construction are forwarded to every FEval call.
 */
using CEC14Lib;
using System;

namespace AdaptiveDeNet.Functions
{
    public class CEC14FuncImpl : Function
    {
        int funcNum;
        int dim;

        CEC14func cec14;

        /// <summary>
        /// Only calls GC.SuppressFinalize for this wrapper; the CEC14func it holds is left
        /// untouched.
        /// </summary>
        public void Destroy()
        {
            GC.SuppressFinalize(this);
        }

        public CEC14FuncImpl(int funcNum, int dim)
        {
            this.funcNum = funcNum;
            this.dim = dim;
            this.cec14 = new CEC14func(dim, funcNum);
        }
        public double Feval(double[] x)
        {
            return cec14.FEval(x, dim, funcNum);
        }
    }
}
