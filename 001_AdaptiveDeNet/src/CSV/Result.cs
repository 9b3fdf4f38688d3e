/*
 * Holds the outcome of one optimizer run: evaluation count, best value, elapsed time, a difference
 * value and the best point. It can format them as a semicolon-separated line or as short text.
 */
namespace AdaptiveDeNet.CSV
{
    /// <summary>
    /// Result of the one run of the algorithm.
    /// </summary>
    public class Result
    {
        int evals;
        double fmin;
        double elapsed;
        double fminDiff;
        double[] point;

        public int FuncEvals
        {
            get { return evals; }
            set { evals = value; }
        }
        public double Fmin
        {
            get { return fmin; }
            set { fmin = value; }
        }

        public double Elapsed
        {
            get { return elapsed; }
            set { elapsed = value; }
        }
        public double FminDiff
        {
            get { return fminDiff; }
            set { fminDiff = value; }
        }
        public double[] Point
        {
            get { return point; }
            set { point = value; }
        }
       

        /// <summary>
        /// Emits evals;success;elapsed;fmin, where success is 1 when fmin is below 0.0001 and 0
        /// otherwise; for example fmin 0.00005 gives 1. Doubles are written in the current
        /// culture's number format.
        /// </summary>
        public string CSVresult(double rel)
        {
            int res = 0;
            if (this.fmin < 0.0001)
                res = 1;
            return evals + ";" + res + ";" + elapsed + ";" + fmin;
        }

       
        public override string ToString()
        {
            return "fevals: " + evals + "R: " + fmin;
        }
    }
}
