// The 30 functions of the CEC 2014 single-objective benchmark. The official shift vectors,
// rotation matrices and shuffle permutations are data files that are not part of this project:
// the data used here are made in code, in the same shapes, from a generator seeded by
// (func_num, nx) alone. They are not the official files, so values differ from published ones.
using System;

namespace CEC14Lib
{
    /// <summary>
    /// Scores points on one benchmark function at a time. The shift, rotation and shuffle data are
    /// built lazily by test_func and kept until a call asks for another function or dimension, so
    /// alternating between functions rebuilds them on each switch. The generator is seeded from the
    /// function number and dimension alone, so instances in one process build the same data for the
    /// same pair.
    /// </summary>
    public class TestFunc
    {
        /// <summary>
        /// Scale factors of the basic functions, in this order: Elliptic, Bent Cigar, Discus,
        /// Rosenbrock, Ackley, Weierstrass, Griewank, Rastrigin, Modified Schwefel, Katsuura,
        /// HappyCat, HGBat, Expanded Griewank plus Rosenbrock, Expanded Scaffer F6.
        /// </summary>
        static readonly double[] scale = { 1, 1, 1, 2.048 / 100, 1, 0.5 / 100, 600.0 / 100, 5.12 / 100, 1000.0 / 100, 5.0 / 100, 5.0 / 100, 5.0 / 100, 5.0 / 100, 1 };
        /// <summary>
        /// Indexed in step with scale: basic[b] is always scaled by scale[b], and the numbers in
        /// single and hybridG are indices into both arrays.
        /// </summary>
        static readonly Func<double[], double>[] basic = { Elliptic, BentCigar, Discus, Rosenbrock, Ackley, Weierstrass, Griewank, Rastrigin, Schwefel, Katsuura, HappyCat, HGBat, GriewankRosenbrock, Scaffer };

        /// <summary>
        /// Basic function of F1–F16; F8 and F10 are not rotated.
        /// </summary>
        static readonly int[] single = { 0, 1, 2, 3, 4, 5, 6, 7, 7, 8, 8, 9, 10, 11, 12, 13 };

        /// <summary>
        /// Parts and basic functions of the hybrid functions F17–F22.
        /// </summary>
        static readonly double[][] hybridP = { new[] { 0.3, 0.3, 0.4 }, new[] { 0.3, 0.3, 0.4 }, new[] { 0.2, 0.2, 0.3, 0.3 }, new[] { 0.2, 0.2, 0.3, 0.3 }, new[] { 0.1, 0.2, 0.2, 0.2, 0.3 }, new[] { 0.1, 0.2, 0.2, 0.2, 0.3 } };
        /// <summary>
        /// Each row pairs with the row of hybridP at the same index; for example, F17 splits its
        /// coordinates 30/30/40 percent between Modified Schwefel (8), Rastrigin (7) and Elliptic
        /// (0).
        /// </summary>
        static readonly int[][] hybridG = { new[] { 8, 7, 0 }, new[] { 1, 11, 7 }, new[] { 6, 5, 3, 13 }, new[] { 11, 2, 12, 7 }, new[] { 13, 11, 3, 8, 0 }, new[] { 9, 10, 12, 8, 4 } };

        /// <summary>
        /// Components of the composition functions F23–F30, each named by the function 1–22 that
        /// scores it; -1 is the Elliptic function without rotation.
        /// </summary>
        static readonly int[][] compF = { new[] { 4, 1, 2, 3, -1 }, new[] { 10, 9, 14 }, new[] { 11, 9, 1 }, new[] { 11, 13, 1, 6, 7 }, new[] { 14, 9, 11, 6, 1 }, new[] { 15, 13, 11, 16, 1 }, new[] { 17, 18, 19 }, new[] { 20, 21, 22 } };
        /// <summary>
        /// Width of each component's weight; a larger sigma makes the weight fall off more slowly
        /// with distance from that component's shift.
        /// </summary>
        static readonly double[][] compSigma = { new double[] { 10, 20, 30, 40, 50 }, new double[] { 20, 20, 20 }, new double[] { 10, 30, 50 }, new double[] { 10, 10, 10, 10, 10 }, new double[] { 10, 10, 10, 20, 20 }, new double[] { 10, 20, 30, 40, 50 }, new double[] { 10, 30, 50 }, new double[] { 10, 30, 50 } };
        /// <summary>
        /// Multiplies each component's value before its bias is added; F23, for instance, scales
        /// its Bent Cigar component (function 2) by 1e-26.
        /// </summary>
        static readonly double[][] compLambda = { new[] { 1, 1e-6, 1e-26, 1e-6, 1e-6 }, new double[] { 1, 1, 1 }, new[] { 0.25, 1, 1e-7 }, new[] { 0.25, 1, 1e-7, 2.5, 10 }, new[] { 10, 10, 2.5, 25, 1e-6 }, new[] { 2.5, 10, 2.5, 5e-4, 1e-6 }, new double[] { 1, 1, 1 }, new double[] { 1, 1, 1 } };

        /// <summary>
        /// Dimension and function number of the data now held; test_func compares them on every
        /// call to decide whether to rebuild.
        /// </summary>
        int nx;
        int funcNum;
        /// <summary>
        /// Shift, rotation and shuffle of each component, made for funcNum and nx.
        /// </summary>
        internal double[][] o;
        /// <summary>
        /// Holds one orthonormal nx-by-nx matrix and one permutation of 0..nx-1 per component; only
        /// the hybrid functions read the permutation.
        /// </summary>
        double[][,] M;
        int[][] S;

        /// <summary>
        /// Records the dimension only; o stays null, so the first test_func call builds the data.
        /// </summary>
        public TestFunc(int dim)
        {
            nx = dim;
        }

        /// <summary>
        /// Scores the mx points stored one after another in x, nx values each, into f.
        /// </summary>
        public void test_func(double[] x, double[] f, int nx, int mx, int func_num)
        {
            // Rebuilds when nothing is built yet or the request differs from the cached pair; a
            // call with a new nx also changes this.nx for later calls.
            if (o == null || func_num != funcNum || nx != this.nx)
            {
                MakeData(func_num, nx);
            }
            // One buffer of exactly nx values is reused for every point, because the basic
            // functions take their dimension from the array length.
            double[] point = new double[nx];
            for (int k = 0; k < mx; k++)
            {
                Array.Copy(x, k * nx, point, 0, nx);
                // Adds a bias of 100 times the function number, so F5 has its minimum at 500;
                // F1–F22 use the data of component 0.
                f[k] = (func_num < 23 ? Value(func_num, point, 0) : Composition(func_num, point)) + 100 * func_num;
            }
        }

        void MakeData(int func_num, int nx)
        {
            // The seed comes from the request alone; for example, F5 at nx 10 gives 5010, so the
            // same pair always yields the same shifts, rotations and permutations.
            Random rng = new Random(1000 * func_num + nx);
            // F1–F22 need one set of data; a composition needs one set per component, for example
            // five for F23.
            int components = func_num < 23 ? 1 : compF[func_num - 23].Length;
            o = new double[components][];
            M = new double[components][,];
            S = new int[components][];
            for (int c = 0; c < components; c++)
            {
                o[c] = new double[nx];
                for (int i = 0; i < nx; i++)
                {
                    // Shift coordinates are uniform in [-80, 80).
                    o[c][i] = rng.NextDouble() * 160 - 80;
                }
                // Gram–Schmidt on random rows gives an orthogonal matrix.
                M[c] = new double[nx, nx];
                for (int i = 0; i < nx; i++)
                {
                    for (int j = 0; j < nx; j++)
                    {
                        M[c][i, j] = rng.NextDouble() * 2 - 1;
                    }
                    // The earlier rows are already unit length, so subtracting dot times each of
                    // them removes that direction without dividing by its length.
                    for (int r = 0; r < i; r++)
                    {
                        double dot = 0;
                        for (int j = 0; j < nx; j++) dot += M[c][i, j] * M[c][r, j];
                        for (int j = 0; j < nx; j++) M[c][i, j] -= dot * M[c][r, j];
                    }
                    double length = 0;
                    for (int j = 0; j < nx; j++) length += M[c][i, j] * M[c][i, j];
                    length = Math.Sqrt(length);
                    for (int j = 0; j < nx; j++) M[c][i, j] /= length;
                }
                S[c] = new int[nx];
                for (int i = 0; i < nx; i++) S[c][i] = i;
                // Fisher–Yates shuffle: position i swaps with a uniform position in 0..i, which
                // gives every permutation the same chance.
                for (int i = nx - 1; i > 0; i--)
                {
                    int j = rng.Next(i + 1);
                    (S[c][i], S[c][j]) = (S[c][j], S[c][i]);
                }
            }
            // Stored last, after every array is built, because test_func checks these two fields
            // together with o to decide whether to reuse the data.
            this.funcNum = func_num;
            this.nx = nx;
        }

        /// <summary>
        /// z = M (s (x - o)) with the data of component c; without rotation z = s (x - o).
        /// </summary>
        double[] ShiftRotate(double[] x, int c, double s, bool rotate)
        {
            int n = x.Length;
            double[] y = new double[n];
            // The scale is applied before rotation; since M is orthonormal, the rotation keeps the
            // length of y.
            for (int i = 0; i < n; i++) y[i] = s * (x[i] - o[c][i]);
            if (!rotate) return y;
            double[] z = new double[n];
            for (int i = 0; i < n; i++)
            {
                // Row i of M dotted with y.
                for (int j = 0; j < n; j++) z[i] += M[c][i, j] * y[j];
            }
            return z;
        }

        /// <summary>
        /// Function fn of 1–22 (or -1, see compF) without its bias, with the data of component c.
        /// </summary>
        double Value(int fn, double[] x, int c)
        {
            // F1–F16 apply one basic function. fn -1 maps to Elliptic without rotation. F8 and F10
            // skip rotation, so F8 and F9 are both Rastrigin and differ only in rotation, and F10
            // and F11 are both Modified Schwefel in the same way.
            if (fn < 17)
            {
                int b = fn < 0 ? 0 : single[fn - 1];
                return basic[b](ShiftRotate(x, c, scale[b], fn > 0 && fn != 8 && fn != 10));
            }
            // Hybrids shift and rotate with scale 1; each part gets its own basic function's scale
            // afterwards.
            double[] y = ShiftRotate(x, c, 1, true);
            int n = x.Length;
            double[] p = hybridP[fn - 17];
            int[] g = hybridG[fn - 17];
            double value = 0;
            int start = 0;
            for (int k = 0; k < g.Length; k++)
            {
                // Every part but the last takes the ceiling of its share, and the last takes what
                // remains, so the sizes add up to n; for n = 10, F17 gets parts of 3, 3 and 4.
                int size = k < g.Length - 1 ? (int)Math.Ceiling(p[k] * n) : n - start;
                double[] part = new double[size];
                // Coordinates are read through the permutation S, so each basic function sees a
                // shuffled subset of the rotated vector rather than a contiguous block.
                for (int i = 0; i < size; i++) part[i] = scale[g[k]] * y[S[c][start + i]];
                value += basic[g[k]](part);
                start += size;
            }
            return value;
        }

        double Composition(int func_num, double[] x)
        {
            int[] fns = compF[func_num - 23];
            double sum = 0, weights = 0;
            for (int c = 0; c < fns.Length; c++)
            {
                double d = 0;
                // Squared distance from x to component c's shift.
                for (int i = 0; i < x.Length; i++) d += (x[i] - o[c][i]) * (x[i] - o[c][i]);
                double sigma = compSigma[func_num - 23][c];
                // w = exp(-d / (2 n sigma²)) / sqrt(d). At a component's own shift d is 0 and w is
                // set to 1e99, which swamps the other weights, so the result there is about that
                // component's lambda times its value plus 100 c.
                double w = d == 0 ? 1e99 : Math.Exp(-d / (2 * x.Length * sigma * sigma)) / Math.Sqrt(d);
                // Each component is scored with its own shift and rotation (data index c) and
                // carries a bias of 100 c: 0, 100, 200 and so on.
                sum += w * (compLambda[func_num - 23][c] * Value(fns[c], x, c) + 100 * c);
                weights += w;
            }
            // Dividing by the weight sum makes the result a weighted average of the biased
            // component values.
            return sum / weights;
        }

        static double Elliptic(double[] z)
        {
            double f = 0;
            // Weights grow geometrically from 1 on the first coordinate to 1e6 on the last; for n
            // = 3 they are 1, 1000 and 1e6.
            for (int i = 0; i < z.Length; i++) f += Math.Pow(1e6, i / (z.Length - 1.0)) * z[i] * z[i];
            return f;
        }

        static double BentCigar(double[] z)
        {
            double f = z[0] * z[0];
            for (int i = 1; i < z.Length; i++) f += 1e6 * z[i] * z[i];
            return f;
        }

        static double Discus(double[] z)
        {
            double f = 1e6 * z[0] * z[0];
            for (int i = 1; i < z.Length; i++) f += z[i] * z[i];
            return f;
        }

        static double Rosenbrock(double[] z)
        {
            double f = 0;
            for (int i = 0; i < z.Length - 1; i++)
            {
                // Adding 1 moves the optimum from all ones to z = 0, where every term vanishes.
                double u = z[i] + 1, v = z[i + 1] + 1;
                f += 100 * (u * u - v) * (u * u - v) + (u - 1) * (u - 1);
            }
            return f;
        }

        static double Ackley(double[] z)
        {
            double squares = 0, cosines = 0;
            for (int i = 0; i < z.Length; i++)
            {
                squares += z[i] * z[i];
                cosines += Math.Cos(2 * Math.PI * z[i]);
            }
            return -20 * Math.Exp(-0.2 * Math.Sqrt(squares / z.Length)) - Math.Exp(cosines / z.Length) + 20 + Math.E;
        }

        static double Weierstrass(double[] z)
        {
            double f = 0, offset = 0;
            for (int k = 0; k <= 20; k++)
            {
                double ak = Math.Pow(0.5, k), bk = Math.Pow(3, k);
                for (int i = 0; i < z.Length; i++) f += ak * Math.Cos(2 * Math.PI * bk * (z[i] + 0.5));
                // offset is the one-coordinate sum at z = 0, so subtracting n times it makes the
                // value at z = 0 equal to 0.
                offset += ak * Math.Cos(Math.PI * bk);
            }
            return f - z.Length * offset;
        }

        static double Griewank(double[] z)
        {
            double sum = 0, product = 1;
            for (int i = 0; i < z.Length; i++)
            {
                sum += z[i] * z[i] / 4000;
                // The cosine divisor is the square root of the 1-based coordinate index.
                product *= Math.Cos(z[i] / Math.Sqrt(i + 1));
            }
            return 1 + sum - product;
        }

        static double Rastrigin(double[] z)
        {
            double f = 0;
            for (int i = 0; i < z.Length; i++) f += z[i] * z[i] - 10 * Math.Cos(2 * Math.PI * z[i]) + 10;
            return f;
        }

        static double Schwefel(double[] z)
        {
            int n = z.Length;
            double f = 418.9828872724338 * n;
            for (int i = 0; i < n; i++)
            {
                // The shift by 420.97… and the constant of 418.98 per coordinate put the minimum
                // near z = 0 with a value near 0. Beyond |u| = 500, the term folds u back into
                // range and adds a quadratic penalty divided by 10000 n.
                double u = z[i] + 420.9687462275036;
                if (Math.Abs(u) <= 500)
                {
                    f -= u * Math.Sin(Math.Sqrt(Math.Abs(u)));
                }
                else if (u > 500)
                {
                    double r = 500 - u % 500;
                    f -= r * Math.Sin(Math.Sqrt(r)) - (u - 500) * (u - 500) / (10000.0 * n);
                }
                else
                {
                    double r = Math.Abs(u) % 500;
                    f -= (r - 500) * Math.Sin(Math.Sqrt(500 - r)) - (u + 500) * (u + 500) / (10000.0 * n);
                }
            }
            return f;
        }

        static double Katsuura(double[] z)
        {
            int n = z.Length;
            double product = 1;
            for (int i = 0; i < n; i++)
            {
                double sum = 0;
                for (int j = 1; j <= 32; j++)
                {
                    double t = Math.Pow(2, j) * z[i];
                    // Distance from 2^j z to the nearest integer, scaled back by 2^-j, for j from
                    // 1 to 32; at z = 0 every term is 0, the product is 1 and the result is 0.
                    sum += Math.Abs(t - Math.Floor(t + 0.5)) / Math.Pow(2, j);
                }
                product *= Math.Pow(1 + (i + 1) * sum, 10 / Math.Pow(n, 1.2));
            }
            return 10.0 / (n * n) * product - 10.0 / (n * n);
        }

        static double HappyCat(double[] z)
        {
            double r2 = 0, sum = 0;
            for (int i = 0; i < z.Length; i++)
            {
                // Measured from 1, so z = 0 gives r2 = n and sum = -n, and the value 0 + (n/2 -
                // n)/n + 0.5 is 0.
                r2 += (z[i] - 1) * (z[i] - 1);
                sum += z[i] - 1;
            }
            return Math.Pow(Math.Abs(r2 - z.Length), 0.25) + (0.5 * r2 + sum) / z.Length + 0.5;
        }

        static double HGBat(double[] z)
        {
            double r2 = 0, sum = 0;
            for (int i = 0; i < z.Length; i++)
            {
                r2 += (z[i] - 1) * (z[i] - 1);
                sum += z[i] - 1;
            }
            // Same reference point as HappyCat: at z = 0 the root term is 0 and the mean term
            // cancels the 0.5.
            return Math.Sqrt(Math.Abs(r2 * r2 - sum * sum)) + (0.5 * r2 + sum) / z.Length + 0.5;
        }

        static double GriewankRosenbrock(double[] z)
        {
            double f = 0;
            for (int i = 0; i < z.Length; i++)
            {
                // The index wraps, pairing the last coordinate with the first; each Rosenbrock
                // pair term t is fed into a one-variable Griewank.
                double u = z[i] + 1, v = z[(i + 1) % z.Length] + 1;
                double t = 100 * (u * u - v) * (u * u - v) + (u - 1) * (u - 1);
                f += t * t / 4000 - Math.Cos(t) + 1;
            }
            return f;
        }

        static double Scaffer(double[] z)
        {
            double f = 0;
            for (int i = 0; i < z.Length; i++)
            {
                // Pairs wrap the same way, so n coordinates give n terms, and each term is 0 when
                // both coordinates are 0.
                double u = z[i], v = z[(i + 1) % z.Length];
                double s = u * u + v * v;
                double sine = Math.Sin(Math.Sqrt(s));
                f += 0.5 + (sine * sine - 0.5) / ((1 + 0.001 * s) * (1 + 0.001 * s));
            }
            return f;
        }
    }
}
