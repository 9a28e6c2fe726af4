// Small replacement of GameFramework: Utility.Random (seeded System.Random) and Utility.Text.Format.
using System;

namespace GameFramework
{
    public static partial class Utility
    {
        public static class Random
        {
            private static System.Random s_Random = new System.Random(0);

            public static void SetSeed(int seed)
            {
                s_Random = new System.Random(seed);
            }

            /// <summary>
            /// A number in [minValue, maxValue) (minValue when they are equal).
            /// </summary>
            public static int GetRandom(int minValue, int maxValue)
            {
                return s_Random.Next(minValue, maxValue);
            }
        }

        public static class Text
        {
            public static string Format(string format, params object[] args)
            {
                if (format == null)
                {
                    throw new GameFrameworkException("Format is invalid.");
                }

                return string.Format(format, args);
            }
        }
    }
}
