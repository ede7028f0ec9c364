/*
 * Evaluates achievement criteria against recorded statistics. A comparison code selects one of
 * four tests. A progress fraction between 0 and 1 is derived for display, and a symbol is chosen
 * to show the comparison. The lenient pair pools several at-least targets into one capped total,
 * and each of the two runs the same summing loop over the pairs.
 */
using System;
using System.Collections.Generic;

namespace RunestoneRecords
{
    internal static class AchievementMath
    {
        /// <summary>
        /// Codes 0 to 3 mean at least, at most, equal and not equal. Any other code, an unrecorded
        /// statistic or a NaN value yields false.
        /// </summary>
        internal static bool Met(float current, float target, int operation, bool recorded)
        {
            if (!recorded || float.IsNaN(current))
            {
                return false;
            }

            switch (operation)
            {
                case 0: return current >= target;
                case 1: return current <= target;
                case 2: return current == target;
                case 3: return current != target;
                default: return false;
            }
        }

        internal static float Fraction(float current, float target, int operation, bool recorded)
        {
            if (!recorded || float.IsNaN(current))
            {
                return 0f;
            }

            // Met is called with recorded set to true because the unrecorded case has already
            // returned 0.
            if (Met(current, target, operation, true))
            {
                return 1f;
            }

            // Only an at-least test shows partial progress: target 50 with 20 recorded gives 0.4.
            // An unmet test with any other operator gives 0.
            return operation == 0 && target > 0f
                ? Math.Max(0f, Math.Min(1f, current / target))
                : 0f;
        }

        internal static string Operator(int operation)
        {
            switch (operation)
            {
                // Code 0 is shown as a ratio, such as 20 / 50, rather than as a comparison sign.
                case 0: return "/";
                case 1: return "≤";
                case 2: return "=";
                case 3: return "≠";
                default: return "?";
            }
        }

        // Each contribution is capped at 115% of its requirement before summing.
        internal static float LenientFraction(IEnumerable<Tuple<float, float>> values)
        {
            float numerator = 0f;
            float denominator = 0f;
            foreach (Tuple<float, float> pair in values)
            {
                // Pairs with a target of zero or less are left out of both sums. If every pair is
                // left out, the result is 0.
                if (pair.Item2 <= 0f)
                {
                    continue;
                }

                // A negative recording counts as 0.
                numerator += Math.Min(Math.Max(0f, pair.Item1), pair.Item2 * 1.15f);
                denominator += pair.Item2;
            }

            return denominator > 0f
                ? Math.Max(0f, Math.Min(1f, numerator / denominator))
                : 0f;
        }

        internal static bool LenientMet(IEnumerable<Tuple<float, float>> values)
        {
            float numerator = 0f;
            float denominator = 0f;
            foreach (Tuple<float, float> pair in values)
            {
                if (pair.Item2 <= 0f)
                {
                    continue;
                }

                numerator += Math.Min(Math.Max(0f, pair.Item1), pair.Item2 * 1.15f);
                denominator += pair.Item2;
            }

            // The capped sum must reach the total. Targets 100 and 100 with 150 and 60 recorded
            // give 115 + 60 = 175 of 200, which is unmet. A sum exactly equal to the total is met.
            return denominator > 0f && numerator >= denominator;
        }
    }
}
