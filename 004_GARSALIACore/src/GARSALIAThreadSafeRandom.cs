/*
 * Wraps a single System.Random so several threads can draw numbers from it. Every public method
 * locks that generator before drawing, because a Random instance is not safe for concurrent use.
 */
using System;

namespace GARSALIA.Core
{
    public class GARSALIAThreadSafeRandom
    {
        /// <summary>
        /// Also serves as the lock object. The seeding constructors replace it with a seeded
        /// generator.
        /// </summary>
        readonly Random rand = new Random();

        public GARSALIAThreadSafeRandom ()
        {
        }

        public GARSALIAThreadSafeRandom (int seed)
        {
            this.rand = new Random (seed);
        }

        public GARSALIAThreadSafeRandom (GARSALIAThreadSafeRandom seedSource)
        {
            // Seeds from another instance, drawing a value in [0, int.MaxValue) under that
            // instance's own lock.
            this.rand = new Random (seedSource.GetInt (0, int.MaxValue));
        }

        /// <summary>
        /// The result is symmetric, in [-range, range), not [0, range).
        /// </summary>
        public double GetDouble(double range = 1.0 )
        {
            lock(rand)
            {
                return GetDoubleInternalUnsafe (range);
            }
        }

        public (double,double,double) Get3Doubles(double rangeA, double rangeB, double rangeC)
        {
            // One lock covers all three draws, so no other thread can take values between them.
            lock (rand)
            {
                var randA = GetDoubleInternalUnsafe (rangeA);
                var randB = GetDoubleInternalUnsafe (rangeB);
                var randC = GetDoubleInternalUnsafe (rangeC);

                return (randA, randB, randC);
            }
        }

        public double GetDoublePositive(double range = 1.0 )
        {
            lock(rand)
            {
                return rand.NextDouble () * range;
            }
        }

        public double GetDouble (double min, double max)
        {
            lock (rand)
            {
                return rand.NextDouble () * (max - min) + min;
            }
        }

        public bool GetBool()
        {
            lock(rand)
            {
                // True when Next returns 0, which is about half the time.
                return rand.Next (0, 2) == 0;
            }
        }

        public int GetInt (int minValue, int maxValue)
        {
            lock(rand)
            {
                // maxValue is exclusive: GetInt(0, 3) yields 0, 1 or 2.
                return rand.Next (minValue, maxValue);
            }
        }

        /// <summary>
        /// Callers must hold the lock on rand. Example: NextDouble 0.25 with range 4 gives (0.25 -
        /// 0.5) * 2 * 4 = -2.
        /// </summary>
        private double GetDoubleInternalUnsafe(double range)
        {
            return (rand.NextDouble () - 0.5) * 2.0 * range;
        }
    }
}
