using System;
using System.Collections.Generic;

namespace Qualefen.UI.Comparers
{
    // Comparers of metric values where a positive result means the first value is the better one.

    internal sealed class HigherIsBetterDoubleComparer : IComparer<double>
    {
        public int Compare(double x, double y) => x.CompareTo(y);
    }

    internal sealed class HigherAbsIsBetterDoubleComparer : IComparer<double>
    {
        public int Compare(double x, double y) => Math.Abs(x).CompareTo(Math.Abs(y));
    }

    internal sealed class LowerIsBetterDoubleComparer : IComparer<double>
    {
        public int Compare(double x, double y) => y.CompareTo(x);
    }

    internal sealed class LowerAbsIsBetterDoubleComparer : IComparer<double>
    {
        public int Compare(double x, double y) => Math.Abs(y).CompareTo(Math.Abs(x));
    }
}
