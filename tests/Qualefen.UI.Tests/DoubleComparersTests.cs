using System.Collections.Generic;
using Qualefen.UI.Comparers;
using Xunit;

namespace Qualefen.UI.Tests
{
    public class DoubleComparersTests
    {
        /// <summary>
        /// Metric displays highlight the value that compares greater, so a positive result means the
        /// first value is the better one.
        /// </summary>
        [Theory]
        [InlineData("HigherIsBetter", 3.0, -5.0)]
        [InlineData("HigherAbsIsBetter", -5.0, 3.0)]
        [InlineData("LowerIsBetter", -5.0, 3.0)]
        [InlineData("LowerAbsIsBetter", 3.0, -5.0)]
        public void ThePositiveResultGoesToTheBetterValue(string comparerName, double better, double worse)
        {
            var comparer = (IComparer<double>)typeof(DoubleComparers).GetProperty(comparerName).GetValue(null);

            Assert.True(comparer.Compare(better, worse) > 0);
            Assert.True(comparer.Compare(worse, better) < 0);
            Assert.Equal(0, comparer.Compare(better, better));
        }
    }
}
