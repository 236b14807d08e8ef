using System;

namespace Qualefen.Infrastructure
{
    /// <summary>
    /// How far apart two texts are, as the number of single-character insertions, deletions and
    /// substitutions that turn one into the other, given as a percentage of the longer text:
    /// 0 for equal texts, 100 for texts with nothing in common.
    /// </summary>
    public static class LevenshteinDistance
    {
        public static int CalculateIgnoreCase(string first, string second)
        {
            return Calculate(first.ToUpperInvariant(), second.ToUpperInvariant());
        }

        private static int Calculate(string first, string second)
        {
            int length = Math.Max(first.Length, second.Length);
            if (length == 0)
                return 0;

            var previous = new int[second.Length + 1];
            var current = new int[second.Length + 1];
            for (int j = 0; j <= second.Length; j++)
                previous[j] = j;

            for (int i = 1; i <= first.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= second.Length; j++)
                {
                    int substitution = previous[j - 1] + (first[i - 1] == second[j - 1] ? 0 : 1);
                    current[j] = Math.Min(substitution, Math.Min(previous[j], current[j - 1]) + 1);
                }
                var swap = previous;
                previous = current;
                current = swap;
            }

            return previous[second.Length] * 100 / length;
        }
    }
}
