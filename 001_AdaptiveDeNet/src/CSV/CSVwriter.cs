/*
 * Writes optimizer output to CSV files whose names end in the current local date. WriteResults
 * writes one formatted Result per line, and WriteCEC14Results writes sorted records followed by
 * timings, each under a header.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AdaptiveDeNet.CSV
{
    public class CSVwriter
    {
        public void WriteResults(string fileName, List<Result> input)
        {
            DateTime date = DateTime.Now;
            // Year, day without zero padding, then two-digit month, with no time part, so two
            // calls on the same day with the same fileName produce the same name.
            string format = "yyyy-d-MM";
            // No directory is created here, so a fileName inside a missing folder makes the
            // StreamWriter constructor throw.
            TextWriter writer = new StreamWriter($"{fileName} {date.ToString(format)}.csv");

            for (int i = 0; i < input.Count; i++)
            {
                writer.WriteLine(input[i].CSVresult(0.0001));
            }
            writer.Close();
        }
        public void WriteCEC14Results(string fileName, List<double> records, List<double> timeElapsed)
        {
            DateTime date = DateTime.Now;
            string format = "yyyy-d-MM";
            // A directory named in fileName is created when missing. A file with the same name and
            // date is overwritten.
            string path = Path.GetFullPath($"{fileName} {date.ToString(format)}.csv");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            TextWriter writer = new StreamWriter(path);

            // Sorts the caller's list in place, in ascending order; timeElapsed is written in run
            // order, unsorted.
            records.Sort();

            writer.WriteLine("records");
            for (int i = 0; i < records.Count; i++)
            {
                writer.WriteLine(records[i]);
            }

            // Two blank lines separate the records column from the timeElapsed column.
            writer.WriteLine("");
            writer.WriteLine("");

            writer.WriteLine("timeElapsed");
            for (int i = 0; i < timeElapsed.Count; i++)
            {
                writer.WriteLine(timeElapsed[i]);
            }
            writer.Close();
        }
    }
}
