/*
 * Holds one run's function-evaluation count and a growing list of recorded values, which callers
 * fill through the get-only Records list.
 */
using System.Collections.Generic;

namespace AdaptiveDeNet.CSV
{
    public class CEC14Result
    {
        int evals;

        public int FuncEvals
        {
            get { return evals; }
            set { evals = value; }
        }
        public List<double> Records
        {
            get { return records; }
        }
        List<double> records = new List<double>();
    }
}
