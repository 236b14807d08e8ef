/*
 * Defines the settings that split a lap map into corners and straights and that match two laps by
 * distance. Each value is paired with its own change event, so listeners can react when that one
 * value is edited.
 */
using System;

namespace Qualefen.Toolbox.Infrastructure
{
    /// <summary>
    /// The thresholds that split a lap map into corners and straights, and those of the distance
    /// comparison of two laps.
    /// </summary>
    public interface IMapSettings
    {
        /// <summary>
        /// Duration limits are TimeSpans, while the length limits below are plain doubles with no
        /// unit stated.
        /// </summary>
        TimeSpan MinimumCornerDuration { get; set; }
        event EventHandler MinimumCornerDurationChanged;

        TimeSpan MinimumStraightDuration { get; set; }
        event EventHandler MinimumStraightDurationChanged;

        double MinimumCornerLength { get; set; }
        event EventHandler MinimumCornerLengthChanged;

        double MinimumStraightLength { get; set; }
        event EventHandler MinimumStraightLengthChanged;

        double CornerRadiusThreshold { get; set; }
        event EventHandler CornerRadiusThresholdChanged;

        /// <summary>
        /// This is the only boolean setting; all others are durations or doubles.
        /// </summary>
        bool ShowAllSegments { get; set; }
        event EventHandler ShowAllSegmentsChanged;

        double MaxAllowedDifferenceInLengthForDistanceComparison { get; set; }
        event EventHandler MaxAllowedDifferenceInLengthForDistanceComparisonChanged;

        double MaxAllowedSeparationForDistanceComparison { get; set; }
        event EventHandler MaxAllowedSeparationForDistanceComparisonChanged;

        double MaxAllowedInlineComponentOfDistance { get; set; }
        event EventHandler MaxAllowedInlineComponentOfDistanceChanged;

        double MaxAllowedPerpendicularComponentOfDistance { get; set; }
        event EventHandler MaxAllowedPerpendicularComponentOfDistanceChanged;

        double MaxAllowedChangeInMapDistance { get; set; }
        event EventHandler MaxAllowedChangeInMapDistanceChanged;

        /// <summary>
        /// Three weights follow the limits, one each for inline, perpendicular and map-distance
        /// differences.
        /// </summary>
        double InlineDisplacementWeight { get; set; }
        event EventHandler InlineDisplacementWeightChanged;

        double PerpendicularDisplacmentWeight { get; set; }
        event EventHandler PerpendicularDisplacmentWeightChanged;

        double DifferenceInMapDistanceWeight { get; set; }
        event EventHandler DifferenceInMapDistanceWeightChanged;
    }
}
