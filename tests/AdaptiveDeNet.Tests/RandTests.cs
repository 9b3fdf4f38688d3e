/*
 * Exercises the random generators. Each must keep its draws in range over 10000 calls, and
 * RngStream's static package seed must restart the stream sequence while concurrently built
 * streams differ. LCG.Skip must match plain stepping, and ALFG instances must be independent, with
 * jumpAhead matching repeated calls.
 */
using AdaptiveDeNet.RAND;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AdaptiveDeNet.Tests
{
    public class RandTests
    {
        [Fact]
        public void GeneratorsStayInTheirRanges()
        {
            Rand rand = new Rand(7);
            MersenneTwister twister = new MersenneTwister(7);
            RngStream stream = new RngStream();
            LCG lcg = new LCG(42);
            ALFG alfg = new ALFG();
            for (int i = 0; i < 10000; i++)
            {
                // Assert.InRange includes both ends, so NextDouble may reach 0 or 1 here, while
                // Next(5) must stay within 0 to 4.
                Assert.InRange(rand.NextDouble(), 0, 1);
                Assert.InRange(rand.Next(5), 0, 4);
                Assert.InRange(StaticRand.NextDouble(), 0, 1);
                Assert.InRange(twister.genrand_real1(), 0, 1);
                Assert.InRange(twister.genrand_N(3), 0, 2);
                double u = stream.randU01();
                // randU01 is held to the open interval, stricter than the other doubles.
                Assert.True(u > 0 && u < 1);
                // randInt includes both bounds, unlike Next(4), which must stay within 0 to 3.
                Assert.InRange(stream.randInt(-2, 2), -2, 2);
                Assert.InRange(stream.Next(4), 0, 3);
                double l = lcg.NextDouble();
                Assert.True(l >= 0 && l < 1);
                double a = alfg.nextDouble();
                Assert.True(a >= 0 && a < 1);
            }
        }

        [Fact]
        public void RngStreamsDifferAndThePackageSeedRestartsThem()
        {
            // The package seed is static, so it is set first. Streams created after it must still
            // differ from one another.
            RngStream.setPackageSeed(new long[] { 1, 2, 3, 4, 5, 6 });
            RngStream first = new RngStream();
            RngStream second = new RngStream();
            double[] firstValues = Enumerable.Range(0, 5).Select(_ => first.randU01()).ToArray();
            Assert.NotEqual(firstValues, Enumerable.Range(0, 5).Select(_ => second.randU01()).ToArray());

            // Setting the same seed again makes the next stream repeat the first stream's values.
            RngStream.setPackageSeed(new long[] { 1, 2, 3, 4, 5, 6 });
            RngStream again = new RngStream();
            Assert.Equal(firstValues, Enumerable.Range(0, 5).Select(_ => again.randU01()).ToArray());

            // Both ends of randInt are reached; streams made at the same moment by several threads
            // are all different.
            HashSet<int> seen = new HashSet<int>(Enumerable.Range(0, 1000).Select(_ => again.randInt(0, 3)));
            // From 1000 draws of randInt(0, 3), all four values 0, 1, 2 and 3 must appear.
            Assert.Equal(4, seen.Count);
            RngStream[] streams = new RngStream[64];
            // The streams are built concurrently, and 64 distinct first draws show that no two got
            // the same starting state.
            Parallel.For(0, streams.Length, i => streams[i] = new RngStream());
            Assert.Equal(streams.Length, streams.Select(s => s.randU01()).Distinct().Count());
        }

        [Fact]
        public void LcgSkipLandsOnTheKthValue()
        {
            foreach (int k in new[] { 1, 2, 3, 27, 100000 })
            {
                LCG stepped = new LCG(42);
                double expected = 0;
                // For k = 1, expected is the first value of a fresh LCG(42), so Skip(1) followed
                // by one call must return that same value. k = 100000 checks a long jump.
                for (int i = 0; i < k; i++) expected = stepped.NextDouble();
                LCG skipped = new LCG(42);
                skipped.Skip(k);
                Assert.Equal(expected, skipped.NextDouble());
            }
        }

        [Fact]
        public void EachAlfgIsItsOwnStreamAndJumpAheadMovesOnlyItsInstance()
        {
            ALFG walked = new ALFG();
            ALFG jumped = new ALFG();
            // Two fresh instances must start from different states.
            Assert.NotEqual(walked.nextDouble(), jumped.nextDouble());

            // A fresh instance copied from another jumps to where that many calls land.
            walked = new ALFG();
            jumped = new ALFG();
            // Copying walked's table makes jumped start at the same point. jumpAhead(100) must
            // then match 100 nextDouble calls, checked over the next five values.
            jumped.setlVect(walked.getlVect());
            jumped.jumpAhead(100);
            for (int i = 0; i < 100; i++) walked.nextDouble();
            for (int i = 0; i < 5; i++) Assert.Equal(walked.nextDouble(), jumped.nextDouble());

            // The next instance starts 2^32 steps past the one made before it, whatever jumpAhead
            // did in between.
            ALFG previous = new ALFG();
            // Cloned so that the jumpAhead below cannot alter the saved start.
            long[] start = (long[])previous.getlVect().Clone();
            previous.jumpAhead(1000);
            ALFG next = new ALFG();
            ALFG expected = new ALFG();
            expected.setlVect(start);
            // Four jumps of 2^30 make the 2^32 steps.
            for (int i = 0; i < 4; i++) expected.jumpAhead(1 << 30);
            Assert.True(expected.TablesAreEqual(next.getlVect()));
        }
    }
}
