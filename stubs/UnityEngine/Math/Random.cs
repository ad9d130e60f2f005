// Stand-in for UnityEngine.Random: the engine's global random numbers (int range excludes max, float range includes it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        // A whole number from min (included) to max (excluded); min itself when the two are equal.
        // When max is below min the range is turned round: above max, up to and including min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (generator)
            {
                if (maxExclusive > minInclusive)
                {
                    return minInclusive + (int)(generator.NextInt64((long)maxExclusive - minInclusive));
                }
                if (maxExclusive == minInclusive)
                {
                    return minInclusive;
                }
                return maxExclusive + 1 + (int)(generator.NextInt64((long)minInclusive - maxExclusive));
            }
        }

        // A number between min and max, both included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // A number between 0 and 1, both included.
        public static float value
        {
            get
            {
                lock (generator)
                {
                    return generator.Next(0, 0x1000001) / (float)0x1000000;
                }
            }
        }
    }
}
