using System;

using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Provides absolute settings for use in the map view.
    /// </summary>
    public class MapSettings : IMapSettings
    {
        #region Default values

        /// <summary>Represents the default value for the minimum straight duration.</summary>
        private static readonly TimeSpan s_defaultMinimumStraightDuration = TimeSpan.FromSeconds(1); // s

        /// <summary>Represents the default value for the minimum corner duration.</summary>
        private static readonly TimeSpan s_defaultMinimumCornerDuration = TimeSpan.FromSeconds(0.8); // s

        /// <summary>Represents the default value for the minimum straight length.</summary>
        private const double s_defaultMinimumStraightLength = 5; // m

        /// <summary>Represents the default value for the minimum corner length.</summary>
        private const double s_defaultMinimumCornerLength = 5; // m

        /// <summary>Represents the default value for the corner radius threshold.</summary>
        private const double s_defaultCornerRadiusThreshold = 200; // m

        /// <summary>Represents the default show all segments option state.</summary>
        private const bool s_defaultShowAllSegments = true;

        /// <summary>Represents the default maximum allowed length difference (as a fraction of the first length) for the distance comparison algorithm.</summary>
        private const double s_maxAllowedDifferenceInLengthForDistanceComparison = 0.2; // 20%

        /// <summary>Represents the default maximum allowed separation for the distance comparison algorithm.</summary>
        private const double s_defaultMaxAllowedSeparationForDistanceComparison = 1000; // m

        /// <summary>Represents the default maximum allowed inline component of the separation distance for the distance comparison algorithm algorithm.</summary>
        private const double s_defaultMaxAllowedInlineComponentOfDistance = 40; // m

        /// <summary>Represents the default maximum allowed perpendicular component of the separation distance for the distance comparison algorithm algorithm.</summary>
        private const double s_defaultMaxAllowedPerpendicularComponentOfDistance = 60; // m

        /// <summary>Represents the default maximum allowed magnitude of a change in map distance.</summary>
        private const double s_defaultMaxAllowedChangeInMapDistance = 200; // m
        
        /// <summary>Represents the default value for the inline weight.</summary>
        private const double s_defaultInlineDisplacementWeight = 0.6; // arb units
        
        /// <summary>Represents the default value for the perpendicular weight.</summary>
        private const double s_defaultPerpendicularDisplacmentWeight = 0.2; // arb units
        
        /// <summary>Represents the default value for the difference in length weight.</summary>
        private const double s_defaultDifferenceInMapDistanceWeight = 0.2; // arb units

        #endregion // Default values

        /// <summary>
        /// Gets or sets the minimum allowed duration of a corner segment.
        /// Will be exported in settings file</summary>
        public TimeSpan MinimumCornerDuration
        {
            // The getter returns the stored value as is; the setter never checks sign or range, so
            // a zero or negative minimum duration is stored and passed on to whatever listens.
            get { return m_minimumCornerDuration; }
            set
            {
                // The inequality check means assigning the current value again raises no event, so
                // listeners that resegment the track only run on a real change.
                if (value != m_minimumCornerDuration)
                {
                    m_minimumCornerDuration = value;
                    // The null check covers the case of no subscribers; without it raising the
                    // event would throw a NullReferenceException.
                    if (MinimumCornerDurationChanged != null)
                        MinimumCornerDurationChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MinimumCornerDuration"/> property is changed.</summary>
        public event EventHandler MinimumCornerDurationChanged;

        /// <summary>
        /// Gets or sets the minimum allowed duration of a straight segment.
        /// Will be exported in settings file</summary>
        public TimeSpan MinimumStraightDuration
        {
            // Defaults to one second, longer than the 0.8 second corner default, so a straight
            // must last longer than a corner before it counts.
            get { return m_minimumStraightDuration; }
            set
            {
                // Same change guard as the other settings: an equal TimeSpan, compared by ticks,
                // leaves the field and listeners untouched.
                if (value != m_minimumStraightDuration)
                {
                    m_minimumStraightDuration = value;
                    // The event carries no old or new value, so handlers must read the property
                    // again to see the new setting.
                    if (MinimumStraightDurationChanged != null)
                        MinimumStraightDurationChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MinimumStraightDuration"/> property is changed.</summary>
        public event EventHandler MinimumStraightDurationChanged;

        /// <summary>
        /// Gets or sets the minimum allowed arc length of a corner segment.
        /// Will be exported in settings file</summary>
        public double MinimumCornerLength
        {
            // Length is in metres; the default of 5 matches the straight length default, so both
            // segment kinds share one length floor unless changed.
            get { return m_minimumCornerLength; }
            set
            {
                // Comparison is exact double equality, so a value that differs only by rounding
                // still counts as a change and raises the event.
                if (value != m_minimumCornerLength)
                {
                    m_minimumCornerLength = value;
                    if (MinimumCornerLengthChanged != null)
                        MinimumCornerLengthChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MinimumCornerLength"/> property is changed.</summary>
        public event EventHandler MinimumCornerLengthChanged;

        /// <summary>
        /// Gets or sets the minimum allowed length of a straight segment.
        /// Will be exported in settings file</summary>
        public double MinimumStraightLength
        {
            // Metres, like the corner length; no lower bound is enforced, so zero disables the
            // length filter in effect only as far as the consumer allows.
            get { return m_minimumStraightLength; }
            set
            {
                // Unchanged values are ignored here, which keeps repeated writes from the settings
                // file from triggering extra work.
                if (value != m_minimumStraightLength)
                {
                    m_minimumStraightLength = value;
                    if (MinimumStraightLengthChanged != null)
                        MinimumStraightLengthChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MinimumStraightLength"/> property is changed.</summary>
        public event EventHandler MinimumStraightLengthChanged;

        /// <summary>
        /// Gets or sets the maximum corner radius for which a segment will be classified as a corner.
        /// Will be exported in settings file</summary>
        public double CornerRadiusThreshold
        {
            // A segment counts as a corner when its radius is at or below this many metres, 200 by
            // default; raising it turns gentler bends into corners.
            get { return m_cornerRadiusThreshold; }
            set
            {
                // Changing this threshold alters which samples are corners, so listeners are
                // expected to redo segmentation when the event fires.
                if (value != m_cornerRadiusThreshold)
                {
                    m_cornerRadiusThreshold = value;
                    if (CornerRadiusThresholdChanged != null)
                        CornerRadiusThresholdChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="CornerRadiusThreshold"/> property is changed.</summary>
        public event EventHandler CornerRadiusThresholdChanged;

        /// <summary>
        /// Gets or sets a value determining whether all the detected segments will be shown or only
        /// the defined straights.
        /// Will be exported in settings file</summary>
        public bool ShowAllSegments
        {
            // True by default, so all detected segments are shown unless the user chooses only the
            // defined straights.
            get { return m_showAllSegments; }
            set
            {
                if (value != m_showAllSegments)
                {
                    m_showAllSegments = value;
                    if (ShowAllSegmentsChanged != null)
                        ShowAllSegmentsChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="ShowAllSegments"/> property is changed.</summary>
        public event EventHandler ShowAllSegmentsChanged;

        /// <summary>
        /// Gets or sets the maximum allowed length difference between two lengths that will be compared, as a fraction of the first.
        /// Will be exported in settings file</summary>
        public double MaxAllowedDifferenceInLengthForDistanceComparison
        {
            // A fraction, not a percentage: 0.2 allows lengths within 20% of the first, so a first
            // length of 100 m accepts 80 to 120 m.
            get { return m_maxAllowedDifferenceInLengthForDistanceComparison; }
            set
            {
                // The fraction is relative to the first length, so the check is not symmetric;
                // swapping the two lengths can change the result.
                if (value != m_maxAllowedDifferenceInLengthForDistanceComparison)
                {
                    m_maxAllowedDifferenceInLengthForDistanceComparison = value;
                    if (MaxAllowedDifferenceInLengthForDistanceComparisonChanged != null)
                        MaxAllowedDifferenceInLengthForDistanceComparisonChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MaxAllowedDifferenceInLengthForDistanceComparison"/> property is changed.</summary>
        public event EventHandler MaxAllowedDifferenceInLengthForDistanceComparisonChanged;

        /// <summary>
        /// Gets or sets the maximum allowed separation distance for the distance comparison algorithm.
        /// Will be exported in settings file</summary>
        public double MaxAllowedSeparationForDistanceComparison
        {
            // Metres; with the default 1000 m, pairs further apart than this are left out of the
            // distance comparison.
            get { return m_maxAllowedSeparationForDistanceComparison; }
            set
            {
                if (value != m_maxAllowedSeparationForDistanceComparison)
                {
                    m_maxAllowedSeparationForDistanceComparison = value;
                    if (MaxAllowedSeparationForDistanceComparisonChanged != null)
                        MaxAllowedSeparationForDistanceComparisonChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MaxAllowedSeparationForDistanceComparison"/> property is changed.</summary>
        public event EventHandler MaxAllowedSeparationForDistanceComparisonChanged;

        /// <summary>
        /// Gets or sets the maximum allowed inline component of the separation distance for the distance comparison algorithm.
        /// Will be exported in settings file</summary>
        public double MaxAllowedInlineComponentOfDistance
        {
            // Metres along the direction of travel; the default 40 m is tighter than the 60 m
            // perpendicular limit.
            get { return m_maxAllowedInlineComponentOfDistance; }
            set
            {
                if (value != m_maxAllowedInlineComponentOfDistance)
                {
                    m_maxAllowedInlineComponentOfDistance = value;
                    if (MaxAllowedInlineComponentOfDistanceChanged != null)
                        MaxAllowedInlineComponentOfDistanceChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MaxAllowedInlineComponentOfDistance"/> property is changed.</summary>
        public event EventHandler MaxAllowedInlineComponentOfDistanceChanged;

        /// <summary>
        /// Gets or sets the maximum allowed perpendicular component of the separation distance for the distance comparison algorithm.
        /// Will be exported in settings file</summary>
        public double MaxAllowedPerpendicularComponentOfDistance
        {
            // Metres across the direction of travel; default 60 m, wider than the 40 m inline
            // limit.
            get { return m_maxAllowedPerpendicularComponentOfDistance; }
            set
            {
                if (value != m_maxAllowedPerpendicularComponentOfDistance)
                {
                    m_maxAllowedPerpendicularComponentOfDistance = value;
                    if (MaxAllowedPerpendicularComponentOfDistanceChanged != null)
                        MaxAllowedPerpendicularComponentOfDistanceChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MaxAllowedPerpendicularComponentOfDistance"/> property is changed.</summary>
        public event EventHandler MaxAllowedPerpendicularComponentOfDistanceChanged;

        /// <summary>
        /// Gets or sets the maximum allowed change in map distance for the distance comparison algorithm.
        /// Will be exported in settings file</summary>
        public double MaxAllowedChangeInMapDistance
        {
            // Metres; the default 200 m caps how far the map distance may shift in one comparison
            // step.
            get { return m_maxAllowedChangeInMapDistance; }
            set
            {
                if (value != m_maxAllowedChangeInMapDistance)
                {
                    m_maxAllowedChangeInMapDistance = value;
                    if (MaxAllowedChangeInMapDistanceChanged != null)
                        MaxAllowedChangeInMapDistanceChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="MaxAllowedChangeInMapDistance"/> property is changed.</summary>
        public event EventHandler MaxAllowedChangeInMapDistanceChanged;

        /// <summary>
        /// Gets or sets the inline displacement weight.
        /// Will be exported in settings file</summary>
        public double InlineDisplacementWeight
        {
            // Defaults are 0.6 inline, 0.2 perpendicular and 0.2 map distance, which add up to 1;
            // the setters do not keep that sum, so changing one weight alone makes the total
            // differ from 1.
            get { return m_inlineDisplacementWeight; }
            set
            {
                if (value != m_inlineDisplacementWeight)
                {
                    m_inlineDisplacementWeight = value;
                    if (InlineDisplacementWeightChanged != null)
                        InlineDisplacementWeightChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="InlineDisplacementWeight"/> property is changed.</summary>
        public event EventHandler InlineDisplacementWeightChanged;

        /// <summary>
        /// Gets or sets the perpendicular displacement weight.
        /// Will be exported in settings file</summary>
        public double PerpendicularDisplacmentWeight
        {
            // The property and event keep the spelling "Displacment" while the backing field is
            // spelt correctly; renaming the public name would break anything bound to it by name,
            // such as an exported settings file.
            get { return m_perpendicularDisplacementWeight; }
            set
            {
                if (value != m_perpendicularDisplacementWeight)
                {
                    m_perpendicularDisplacementWeight = value;
                    if (PerpendicularDisplacmentWeightChanged != null)
                        PerpendicularDisplacmentWeightChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="PerpendicularDisplacmentWeight"/> property is changed.</summary>
        public event EventHandler PerpendicularDisplacmentWeightChanged;

        /// <summary>
        /// Gets or sets the difference in map distance weight.
        /// Will be exported in settings file</summary>
        public double DifferenceInMapDistanceWeight
        {
            // The third weight of the comparison, 0.2 by default, applied to the difference in map
            // distance.
            get { return m_differenceInMapDistanceWeight; }
            set
            {
                if (value != m_differenceInMapDistanceWeight)
                {
                    m_differenceInMapDistanceWeight = value;
                    if (DifferenceInMapDistanceWeightChanged != null)
                        DifferenceInMapDistanceWeightChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Raised when the <see cref="DifferenceInMapDistanceWeight"/> property is changed.</summary>
        public event EventHandler DifferenceInMapDistanceWeightChanged;


        /// <summary> Backing field for <see cref="MinimumStraightDuration"/>.</summary>
        private TimeSpan m_minimumStraightDuration = s_defaultMinimumStraightDuration;

        /// <summary> Backing field for <see cref="MinimumCornerDuration"/>.</summary>
        private TimeSpan m_minimumCornerDuration = s_defaultMinimumCornerDuration;

        /// <summary> Backing field for <see cref="MinimumStraightLength"/>.</summary>
        private double m_minimumStraightLength = s_defaultMinimumStraightLength;

        /// <summary> Backing field for <see cref="MinimumCornerLength"/>.</summary>
        private double m_minimumCornerLength = s_defaultMinimumCornerLength;

        /// <summary> Backing field for <see cref="CornerRadiusThreshold"/>.</summary>
        private double m_cornerRadiusThreshold = s_defaultCornerRadiusThreshold;

        /// <summary> Backing field for <see cref="ShowAllSegments"/>.</summary>
        private bool m_showAllSegments = s_defaultShowAllSegments;

        /// <summary> Backing field for <see cref="MaxAllowedDifferenceInLengthForDistanceComparison"/>.</summary>
        private double m_maxAllowedDifferenceInLengthForDistanceComparison =
            s_maxAllowedDifferenceInLengthForDistanceComparison;

        /// <summary> Backing field for <see cref="MaxAllowedSeparationForDistanceComparison"/>.</summary>
        private double m_maxAllowedSeparationForDistanceComparison = s_defaultMaxAllowedSeparationForDistanceComparison;

        /// <summary> Backing field for <see cref="MaxAllowedInlineComponentOfDistance"/>.</summary>
        private double m_maxAllowedInlineComponentOfDistance = s_defaultMaxAllowedInlineComponentOfDistance;

        /// <summary> Backing field for <see cref="MaxAllowedPerpendicularComponentOfDistance"/>.</summary>
        private double m_maxAllowedPerpendicularComponentOfDistance = s_defaultMaxAllowedPerpendicularComponentOfDistance;

        /// <summary> Backing field for <see cref="MaxAllowedChangeInMapDistance"/>.</summary>
        private double m_maxAllowedChangeInMapDistance = s_defaultMaxAllowedChangeInMapDistance;

        /// <summary> Backing field for <see cref="InlineDisplacementWeight"/>.</summary>
        private double m_inlineDisplacementWeight = s_defaultInlineDisplacementWeight;
        
        /// <summary> Backing field for <see cref="PerpendicularDisplacmentWeight"/>.</summary>
        private double m_perpendicularDisplacementWeight = s_defaultPerpendicularDisplacmentWeight;

        /// <summary> Backing field for <see cref="DifferenceInMapDistanceWeight"/>.</summary>
        private double m_differenceInMapDistanceWeight = s_defaultDifferenceInMapDistanceWeight;
    }
}
