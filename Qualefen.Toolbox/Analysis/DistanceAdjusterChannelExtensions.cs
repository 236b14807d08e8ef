/*
 * Rescales a calculated distance channel by the ratio of the odometer channel's Difference
 * statistic to its own, taken over the whole data, but only when that ratio lies within the
 * allowed percentage of one; otherwise the scale factor is one. The private IfNotNaN scalar
 * returns its first source's value, or its second's where the first is NaN.
 */
using DordaVio;
using DordaVio.DataAnalysis;


namespace Qualefen.Toolbox.Analysis
{
    public static class DistanceAdjusterChannelExtensions
    {
        public static Channel AdjustDistance(this Channel calculatedDistance, Channel odometerDistance, double allowedErrorInPercent)
        {
            // Calc the ratio to the odometer Distance and calc the threshold
            Scalar odometerDiff = Statistics.Difference(odometerDistance);
            odometerDiff.CalculationRegion = CalculationRegionMode.WholeData;

            Scalar calculatedDiff = Statistics.Difference(calculatedDistance);
            calculatedDiff.CalculationRegion = CalculationRegionMode.WholeData;

            // Where the odometer difference is NaN the calculated difference takes its place, so
            // the ratio becomes one.
            Scalar ifNotNaN = new IfNotNaN(odometerDiff, calculatedDiff);

            Scalar ratio = ifNotNaN / calculatedDiff;

            // With allowedErrorInPercent 5 the band is 0.95 to 1.05, so an odometer difference of
            // 1020 against a calculated 1000 gives 1.02 and passes.
            double lowerThreshold = (100d - allowedErrorInPercent) / 100d;
            double upperThreshold = (100d + allowedErrorInPercent) / 100d;

            // Multiplying the two comparisons acts as a logical and, and notInThreshold is its
            // complement.
            Scalar isInThreshold = (ratio >= (Scalar)lowerThreshold) * (ratio <= (Scalar)upperThreshold);
            Scalar notInThreshold = PiMath.Equal(isInThreshold, (Scalar)0d);

            // In band this is ratio + 0; out of band it is 0 * ratio + 1 = 1, so a ratio of 1.1
            // with 5 percent leaves the channel unchanged. If 0 * ratio is NaN, IfNotNaN falls
            // back to isInThreshold.
            Scalar limitedRatio = new IfNotNaN(isInThreshold * ratio, isInThreshold) + notInThreshold;

            return calculatedDistance * limitedRatio;
        }

        private class IfNotNaN : Scalar
        {
            public IfNotNaN(Scalar odometerDistance, Scalar calculatedDistance)
                : base(odometerDistance, calculatedDistance)
            {

            }

            public override object Clone()
            {
                return new IfNotNaN(this.CloneSource(0) as Scalar, this.CloneSource(1) as Scalar);
            }

            /// <summary>
            /// The first source's value, or the second's where the first is NaN; false when either
            /// source has no value at the time.
            /// </summary>
            public override bool GetValueAtTime(long nTime, ref double dValue)
            {
                bool isValueValid = false;

                if (this.Sources[0] != null && this.Sources[1] != null)
                {
                    double value1 = 0;
                    double value2 = 0;

                    isValueValid = ((ValueProvider)this.Sources[0]).GetValueAtTime(nTime, ref value1);
                    isValueValid &= ((ValueProvider)this.Sources[1]).GetValueAtTime(nTime, ref value2);

                    if (isValueValid)
                        dValue = double.IsNaN(value1) ? value2 : value1;
                }

                return isValueValid;
            }

            public override void GetChannelDependencies(ref System.Collections.Generic.List<Channel> aDependencies)
            {
                // NOOP
            }
        }
    }
}
