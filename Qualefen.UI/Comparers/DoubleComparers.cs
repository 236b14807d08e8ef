/*
 * Holds one shared instance of each of four double comparers, created when the class is first
 * used, and hands them out through read-only properties, plus a None property that returns null
 * instead of a comparer.
 */
using System.Collections.Generic;

namespace Qualefen.UI.Comparers
{
    public static class DoubleComparers
    {
        /// <summary>
        /// These fields are assigned only here, so each property returns the same instance on every
        /// call.
        /// </summary>
        private static IComparer<double> s_higherIsBetter = new HigherIsBetterDoubleComparer();
        private static IComparer<double> s_higherAbsIsBetter = new HigherAbsIsBetterDoubleComparer();
        private static IComparer<double> s_lowerIsBetter = new LowerIsBetterDoubleComparer();
        private static IComparer<double> s_lowerAbsIsBetter = new LowerAbsIsBetterDoubleComparer();

        public static IComparer<double> HigherIsBetter { get { return s_higherIsBetter; } }
        public static IComparer<double> HigherAbsIsBetter { get { return s_higherAbsIsBetter; } }
        public static IComparer<double> LowerIsBetter { get { return s_lowerIsBetter; } }
        public static IComparer<double> LowerAbsIsBetter { get { return s_lowerAbsIsBetter; } }

        /// <summary>
        /// This returns null, not a comparer object.
        /// </summary>
        public static IComparer<double> None { get { return null; } }
    }
}
