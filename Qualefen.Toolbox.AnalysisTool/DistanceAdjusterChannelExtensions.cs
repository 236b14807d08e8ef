/*
 * Rescales a calculated distance channel by the step-by-step ratio of an odometer distance to it,
 * but only where that ratio stays within a percentage tolerance. Elsewhere the calculated distance
 * is left unchanged. AdjustDistance chains derived channels built from the Difference statistic of
 * both inputs and multiplies the calculated distance by the resulting per-time factor. The nested
 * IfNotNaN scalar supplies a fallback wherever its first source is NaN.
 */
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.AnalysisTool
{
    internal static class DistanceAdjusterChannelExtensions
    {
        public static Channel AdjustDistance(this Channel calculatedDistance, Channel odometerDistance, double allowedErrorInPercent)
        {
            var sourceDifference = Statistics.Difference(odometerDistance);
            sourceDifference.CalculationRegion = CalculationRegionMode.Region;
            var targetDifference = Statistics.Difference(calculatedDistance);
            targetDifference.CalculationRegion = CalculationRegionMode.Region;

            // Takes the odometer difference where it is a number and falls back to the calculated
            // difference otherwise, so the ratio below becomes 1 at those times.
            var filteredTarget = new IfNotNaN(sourceDifference, targetDifference);

            // Scale the target -dt by factorScale
            var factorScale = filteredTarget / targetDifference;
            // With allowedErrorInPercent 5, minFactor is 0.95 and maxFactor is 1.05.
            var minFactor = ((100.0 - allowedErrorInPercent) / 100.0);
            var maxFactor = ((100.0 + allowedErrorInPercent) / 100.0);
            // Multiplying the two comparisons acts as a logical AND, so criteriaSuccess is nonzero
            // only when the factor lies inside the band, bounds included.
            var criteriaSuccess = ((factorScale >= minFactor) * (factorScale <= maxFactor));
            var criteriaNotSatisfied = PiMath.Equal(criteriaSuccess, 0.0);
            // Inside the band the factor itself is used, for example 1.02 plus 0 gives 1.02.
            // Outside it, 0 times 1.2 plus 1 gives 1, which leaves the distance unchanged. Where
            // the product is NaN, criteriaSuccess takes its place.
            var scalingFactorComponent = new IfNotNaN(criteriaSuccess * factorScale, criteriaSuccess) + criteriaNotSatisfied;

            return calculatedDistance * scalingFactorComponent;
        }

        /// <summary>
        /// Prefers the first source to the second. If the first source is NaN, then the second source is used.
        /// </summary>
        private class IfNotNaN : Scalar
        {
            public IfNotNaN(Scalar odometerDistance, Scalar calculatedDistance)
                : base(odometerDistance, calculatedDistance)
            {
            }

            public override object Clone()
            {
                return new IfNotNaN(CloneSource(0) as Scalar, CloneSource(1) as Scalar);
            }

            /// <summary>
            /// Reports a value only when both sources exist and both return a value; otherwise it
            /// returns false and leaves dValue untouched.
            /// </summary>
            public override bool GetValueAtTime(long nTime, ref double dValue)
            {
                bool isValueValid = false;

                if (Sources[0] != null && Sources[1] != null)
                {
                    double value1 = 0;
                    double value2 = 0;

                    isValueValid = ((ValueProvider)Sources[0]).GetValueAtTime(nTime, ref value1);
                    isValueValid &= ((ValueProvider)Sources[1]).GetValueAtTime(nTime, ref value2);

                    if (isValueValid)
                    {
                        dValue = double.IsNaN(value1) ? value2 : value1;
                    }
                }

                return isValueValid;
            }

            public override void GetChannelDependencies(ref System.Collections.Generic.List<Channel> aDependencies)
            {
            }
        }
    }
}
