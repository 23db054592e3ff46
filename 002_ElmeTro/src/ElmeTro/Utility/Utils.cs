using System;

namespace ElmeTro.Utility
{
    public static class Utils
    {
        private static readonly Random s_random = new Random();

        /// <summary>
        /// A random integer from min up to, but not including, max.
        /// </summary>
        public static int GetRandomInt(int min, int max)
        {
            return s_random.Next(min, max);
        }

        public static float GetRandomFloat(float min, float max)
        {
            return min + (float)s_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// True with the probability chance, from 0 (never) to 1 (always).
        /// </summary>
        public static bool GetChance(float chance)
        {
            return s_random.NextDouble() < chance;
        }
    }
}
