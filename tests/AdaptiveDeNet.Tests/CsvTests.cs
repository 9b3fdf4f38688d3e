/*
 * Writes through CSVwriter into a fresh temporary folder per test and reads the files back. The
 * tests check that the file name gets a suffix after the given prefix, and they check the exact
 * lines written.
 */
using AdaptiveDeNet.CSV;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace AdaptiveDeNet.Tests
{
    public class CsvTests
    {
        static string TempFolder()
        {
            // A GUID makes every folder new, so the file search finds only this test's output.
            return Path.Combine(Path.GetTempPath(), "adaptivedenet-" + Guid.NewGuid());
        }

        [Fact]
        public void WriteResultsWritesOneLinePerResultWithTheSuccessFlag()
        {
            string folder = TempFolder();
            Directory.CreateDirectory(folder);
            List<Result> results = new List<Result>
            {
                new Result() { FuncEvals = 1200, Fmin = 0.00001, Elapsed = 5 },
                new Result() { FuncEvals = 3000, Fmin = 0.5, Elapsed = 7 },
            };

            new CSVwriter().WriteResults(Path.Combine(folder, "results"), results);

            // WriteResults adds a space and a suffix to the prefix before .csv, so the test finds
            // the file by pattern.
            string[] files = Directory.GetFiles(folder, "results *.csv");
            Assert.Single(files);
            // Each line reads funcEvals;flag;elapsed;Fmin; here the flag is 1 for the Fmin of
            // 1E-05 and 0 for 0.5.
            Assert.Equal(new[] { "1200;1;5;1E-05", "3000;0;7;0.5" }, File.ReadAllLines(files[0]));
        }

        [Fact]
        public void WriteCEC14ResultsCreatesTheFolderAndWritesSortedRecordsAndTimes()
        {
            string folder = TempFolder();
            List<double> records = new List<double> { 3, 1, 2 };

            // Neither the folder nor its sub folder is created here, so this call must create
            // them.
            new CSVwriter().WriteCEC14Results(Path.Combine(folder, "sub", "CEC14 func 1"), records, new List<double> { 40, 50 });

            string[] files = Directory.GetFiles(Path.Combine(folder, "sub"), "CEC14 func 1 *.csv");
            Assert.Single(files);
            // Records come out sorted, then two blank lines, then the times in the order given.
            Assert.Equal(new[] { "records", "1", "2", "3", "", "", "timeElapsed", "40", "50" }, File.ReadAllLines(files[0]));
        }
    }
}
