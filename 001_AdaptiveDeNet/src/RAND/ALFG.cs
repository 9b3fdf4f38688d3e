/*
 * Generates pseudorandom numbers with an additive lagged Fibonacci recurrence over a 55-entry
 * table modulo 2^31. Each step adds two table entries and overwrites one of them. To separate
 * streams, the recurrence is written as a 55×55 matrix, raised to a power by repeated squaring in
 * mpow, and applied to the table in vectMul. Static fields, updated under a lock, carry the
 * starting table and the jump matrix from one instance to the next.
 */
using System;
using System.Threading;

namespace AdaptiveDeNet.RAND
{
    public class ALFG
    {
        private const double IntToDoubleMultiplier = 4.656612873077393E-10;

        /// <summary>
        /// Entries are reduced modulo MODULUS after every step, keeping them below 2^31 so that a
        /// product of two entries fits in a long.
        /// </summary>
        long[] lagTable = new long[55];
        /// <summary>
        /// _j and _k are 1-based pointers into lagTable; nextDouble and nextInt keep them 31 slots
        /// apart modulo 55.
        /// </summary>
        int _j = 24;
        int _k = 55;
        int n = 55;
        long MODULUS = 1L << 31;

        /// <summary>
        /// A holds the one-step matrix and is overwritten with its powers by mpow; temp is scratch
        /// space for products.
        /// </summary>
        long[,] A = new long[55, 55];
        long[,] temp = new long[55, 55];
        static object locker = new object();

        public ALFG()
        {
            lock (locker)
            {
                // The first instance seeds a shared table and computes A^(2^32); every later
                // instance copies the shared table and multiplies it by that matrix, starting 2^32
                // steps further on, and leaves its table as the shared one for the next.
                if (firstStream)
                {
                    MersenneTwister mt = new MersenneTwister((ulong)DateTime.Now.Ticks);
                    for (int i = 0; i < lagTable.Length; i++)
                    {
                        lagTable[i] = mt.genrand_N(Int32.MaxValue / 2);
                    }

                    // _k << 3 is 55 × 8, the byte size of the long table, because Buffer.BlockCopy
                    // counts bytes.
                    Buffer.BlockCopy(lagTable, 0, sharedTable, 0, _k << 3);

                    initA(A);
                    initIdent();
                    // The result accumulates in identMatrix and is kept as jumpMatrix, which
                    // later instances apply in vectMul.
                    mpow(1L << 32);
                    jumpMatrix = (long[,])identMatrix.Clone();
                    firstStream = false;
                }
                else
                {
                    Buffer.BlockCopy(sharedTable, 0, lagTable, 0, _k << 3);
                    identMatrix = (long[,])jumpMatrix.Clone();
                    // Advances the copied shared table by the jump, then publishes it so the next
                    // instance jumps again from this point.
                    vectMul();
                    Buffer.BlockCopy(lagTable, 0, sharedTable, 0, _k << 3);
                }

            }

        }

        /// <summary>
        /// Reseeds only this instance's table from a clock-seeded MersenneTwister; the static
        /// shared table and the pointers _j and _k stay unchanged.
        /// </summary>
        public void initTable()
        {
            MersenneTwister mt = new MersenneTwister((ulong)DateTime.Now.Ticks);
            for (int i = 0; i < lagTable.Length; i++)
            {
                lagTable[i] = mt.genrand_N(Int32.MaxValue / 2);
            }

        }

        private void initA(long[,] A)
        {
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    A[i, j] = 0;
                }
            }

            // Builds the one-step matrix: ones below the diagonal shift each entry down one slot,
            // and row 0 adds columns n - 1 and _j - 1. With _j at its initial 24, A·t gives (t[54]
            // + t[23], t[0], ..., t[53]).
            int row = 1;
            int col = 0;
            while (row < n)
            {
                A[row, col] = 1;
                row++;
                col++;
            }

            A[0, n - 1] = 1;
            A[0, _j - 1] = 1;


        }

        private void fillZeroes(long[,] dest)
        {
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    dest[i, j] = 0;
                }
            }
        }
        /// <summary>
        /// Each instance's own, so jumpAhead moves only this instance; the 2^32 jump shared by the
        /// constructors stays in jumpMatrix.
        /// </summary>
        long[,] identMatrix = new long[55,55];
        static long[,] jumpMatrix;

        /// <summary>
        /// Rebuilds A and the identity on each call because mpow overwrites both, then advances
        /// this table by num matrix steps; num 0 leaves it unchanged, and _j and _k do not move.
        /// </summary>
        public void jumpAhead(int num)
        {
            initA(A);
            initIdent();
            mpow(num);
            vectMul();
        }

        private void initIdent()
        {
            int k, j;
            for (k = 0; k < n; k++)
            {
                for (j = 0; j < n; j++)
                {
                    identMatrix[k, j] = 0;
                }
            }

            int i = 0;
            int l = 0;
            while (i < n)
            {
                identMatrix[i, l] = 1;
                i++;
                l++;
            }
        }

        /// <summary>
        /// Square-and-multiply: identMatrix must hold the identity first and accumulates the
        /// result, while A is squared each round. For exp 5, identMatrix becomes A, A is squared
        /// twice to A^4, and identMatrix then becomes A·A^4 = A^5. A ends as a higher power rather
        /// than the one-step matrix.
        /// </summary>
        private long[,] mpow(long exp)
        {
            while (exp > 0)
            {
                if (exp % 2 == 1)
                {
                    temp = mmult(identMatrix, A);
                    for (int i = 0; i < n; i++)
                    {
                        for (int s = 0; s < n; s++)
                        {
                            identMatrix[i, s] = temp[i, s];
                        }
                    }
                    fillZeroes(temp);
                    exp -= 1;
                }

                temp = mmult(A, A);
                for (int i = 0; i < n; i++)
                {
                    for (int s = 0; s < n; s++)
                    {
                        A[i, s] = temp[i, s];
                    }
                }
                fillZeroes(temp);

                exp /= 2;
            }
            return A;
        }

        private void vectMul()
        {
            // Results go to column 0 of temp first, because every output row needs the whole
            // unchanged table; updating lagTable in place would mix old and new entries.
            fillZeroes(temp);
            long helper = 0;

            for (int i = 0; i < n; i++)
            {
                helper = 0;
                for (int j = 0; j < n; j++)
                {
                    helper += (identMatrix[i, j] * lagTable[j]);
                    // With both operands below 2^31, reducing after each term keeps helper below
                    // 2^31 before the next product (under 2^62) is added, so the long never
                    // overflows.
                    helper = helper % MODULUS;
                    temp[i, 0] = helper;
                }

            }
            for (int i = 0; i < n; i++)
            {
                lagTable[i] = temp[i, 0];
            }

        }

        private long[,] mmod(long[,] A)
        {
            long[,] retVal = new long[55, 55];

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    retVal[i, j] = A[i, j] % MODULUS;
                }
            }
            return retVal;
        }

        /// <summary>
        /// A cubic-time product that uses the same per-term reduction as vectMul, so entries stay
        /// below MODULUS; each call returns a new matrix.
        /// </summary>
        private long[,] mmult(long[,] A, long[,] B)
        {
            long[,] retVal = new long[55, 55];

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    for (int k = 0; k < n; k++)
                    {
                        retVal[i, j] += A[i, k] * B[k, j];
                        retVal[i, j] = retVal[i, j] % MODULUS;
                    }
                }
            }
            return retVal;
        }



        public double nextDouble()
        {
            // Sums the entries at slots _j - 1 and _k - 1 and stores the result back in slot _k -
            // 1.
            long next = (lagTable[(_j - 1)] + lagTable[(_k - 1)]) % MODULUS;

            lagTable[(_k - 1)] = next;
            // Both pointers move down one slot and wrap from 0 to 55. Because they stay 31 apart
            // modulo 55, they never reach 0 together, so a single else-if is enough. Starting from
            // _j 24 and _k 55, after 24 calls _j wraps while _k is 31.
            _j--; _k--;
            if (_j == 0)
            {
                _j = 55;
            }
            else if (_k == 0)
            {
                _k = 55;
            }

            return next * IntToDoubleMultiplier;
        }

        public int nextInt(int iN)
        {
            long next = (lagTable[(_j - 1)] + lagTable[(_k - 1)]) % MODULUS;

            lagTable[(_k - 1)] = next;
            _j--; _k--;
            if (_j == 0)
            {
                _j = 55;
            }
            else if (_k == 0)
            {
                _k = 55;
            }

            // Scales next from [0, 2^31) into [0, iN); for example, next 2^30 with iN 10 gives 5.
            return (int)(next * (iN / (double)MODULUS));
        }

        public void printA()
        {
            Console.WriteLine();
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    Console.Write(identMatrix[i, j]);
                }
                Console.WriteLine();

            }
            Console.WriteLine(";");
        }

        /// <summary>
        /// Returns the live table, so changes made through the array alter this generator's next
        /// outputs.
        /// </summary>
        public long[] getlVect()
        {
            return lagTable;
        }

        /// <summary>
        /// Copies the first 55 entries of input, which must hold at least that many.
        /// </summary>
        public void setlVect(long[] input)
        {
            for (int i = 0; i < n; i++)
            {
                lagTable[i] = input[i];
            }
        }

        public bool TablesAreEqual(long[] input)
        {
            for (int i = 0; i < lagTable.Length; i++)
            {
                if (input[i] != lagTable[i])
                    return false;
            }
            return true;
         }
        CountdownEvent countdown = new CountdownEvent(2);
        /// <summary>
        /// Runs two threads that each count to a million, then blocks until both have signaled the
        /// countdown, which was created with a count of 2.
        /// </summary>
        public void Test()
        {
            int i = 0;
            double b=0;
            Thread t = new Thread(delegate()
            {
                for (int j = 0; j < 1e6; j++)
                {
                    i++;
                }
                countdown.Signal();
            });
            t.Start();

          Thread t2 =  new Thread(delegate()
            {
                for (int j = 0; j < 1e6; j++)
                {
                    b++;
                }
                countdown.Signal();
            });
            t2.Start();

            countdown.Wait();


        }

        /// <summary>
        /// Static, so the seeding branch runs only for the first instance in the process.
        /// </summary>
        static bool firstStream = true;
        static long[] sharedTable = new long[55];


    }
}
