/*
 * Keeps one shared, lazily created set of tunable values: segment thresholds and the limits and
 * weights MapDistanceMaths uses to match the current location to a map point. Each value starts
 * from a constant default. Its setter stores a new value and raises that property's own changed
 * event only when the value differs. Setters apply no range checks, so a zero or negative limit,
 * tested with a strict less-than, lets no candidate through. MapDistanceMaths reads the properties
 * on every call, so a change takes effect on its next calculation.
 */
using System;

namespace DordaVio.Toolbox.Displays.AerialMap
{
    public class MapSettings
    {
        /// <summary>
        /// Private, so Instance is the only way to get an object; any MapSettings handed to
        /// MapDistanceMaths is therefore this shared one.
        /// </summary>
        private MapSettings() { }
        /// <summary>
        /// Returns the same object on every read, so a change made through one caller is seen by
        /// all of them.
        /// </summary>
        public static MapSettings Instance
        {
            get
            {
                // Created on first access; the static field then keeps this one object, since
                // nothing here resets it.
                if (s_instance == null)
                    s_instance = new MapSettings();
                return s_instance;
            }
        }
        private static MapSettings s_instance = null;

        #region Default Values
        /// <summary>
        /// Segment-detection defaults; they are only read to seed the instance fields, so changing
        /// one alters the starting value, not a value already set.
        /// </summary>
        private static readonly TimeSpan s_defaultMinimumStraightDuration = TimeSpan.FromSeconds(1.0);
        private static readonly TimeSpan s_defaultMinimumCornerDuration = TimeSpan.FromSeconds(0.8);
        private const double s_defaultMinimumStraightLength = 5.0;
        private const double s_defaultMinimumCornerLength = 5.0;
        private const double s_defaultCornerRadiusThreshold = 200.0;
        private const bool s_defaultShowAllSegments = true;

        /// <summary>
        /// Length ratio limit used by CanCompareDistances as |mapLength - trackLength| / mapLength
        /// &lt;= 0.2: a 1000 map with a 1150 track gives 0.15 and passes, a 1250 track gives 0.25
        /// and fails, and 1200 passes because the test is inclusive.
        /// </summary>
        private const double s_maxAllowedDifferenceInLengthForDistanceComparison = 0.2;
        /// <summary>
        /// Radius for CurrentLocationIsInRangeOfMap, which is true when any map point's
        /// GetDistanceTo the current location is strictly below 1000; with no map points it is
        /// false.
        /// </summary>
        private const double s_defaultMaxAllowedSeparationForDistanceComparison = 1000.0;
        /// <summary>
        /// Inline and perpendicular limits for a candidate in GetBestMatchMapDistance; both
        /// absolute components must be strictly below, so inline 39 with perpendicular 59 is kept
        /// but inline 40 is rejected.
        /// </summary>
        private const double s_defaultMaxAllowedInlineComponentOfDistance = 40.0;
        private const double s_defaultMaxAllowedPerpendicularComponentOfDistance = 60.0;
        /// <summary>
        /// Window around the previous matched map distance: points are scanned from the previous
        /// index while |distance - previous| &lt; 200; the first point outside the window after at
        /// least one match ends the scan, while points outside it before any match are skipped.
        /// </summary>
        private const double s_defaultMaxAllowedChangeInMapDistance = 200.0;
        /// <summary>
        /// Ranking weights; the lowest score 0.6*|inline| + 0.2*|perpendicular| + 0.2*|map distance
        /// difference| wins. Example: inline 10, perpendicular 20, difference 30 scores 6 + 4 + 6 =
        /// 16, and inline 5, perpendicular 50, difference 5 scores 3 + 10 + 1 = 14, so the second
        /// point is chosen despite lying further off the line.
        /// </summary>
        private const double s_defaultInlineDisplacementWeight = 0.6;
        private const double s_defaultPerpendicularDisplacmentWeight = 0.2;
        private const double s_defaultDifferenceInMapDistanceWeight = 0.2;
        #endregion

        #region Locally Stored Values
        /// <summary>
        /// Working values, each seeded from its default when the single instance is built; only the
        /// property setters change them afterwards.
        /// </summary>
        private TimeSpan m_minimumStraightDuration = s_defaultMinimumStraightDuration;
        private TimeSpan m_minimumCornerDuration = s_defaultMinimumCornerDuration;
        private double m_minimumStraightLength = s_defaultMinimumStraightLength;
        private double m_minimumCornerLength = s_defaultMinimumCornerLength;
        private double m_cornerRadiusThreshold = s_defaultCornerRadiusThreshold;
        private bool m_showAllSegments = s_defaultShowAllSegments;

        /// <summary>
        /// Distance-matching values read by MapDistanceMaths; the weights need not sum to 1, since
        /// only the order of the scores decides the match.
        /// </summary>
        private double m_maxAllowedDifferenceInLengthForDistanceComparison = s_maxAllowedDifferenceInLengthForDistanceComparison;
        private double m_maxAllowedSeparationForDistanceComparison = s_defaultMaxAllowedSeparationForDistanceComparison;
        private double m_maxAllowedInlineComponentOfDistance = s_defaultMaxAllowedInlineComponentOfDistance;
        private double m_maxAllowedPerpendicularComponentOfDistance = s_defaultMaxAllowedPerpendicularComponentOfDistance;
        private double m_maxAllowedChangeInMapDistance = s_defaultMaxAllowedChangeInMapDistance;
        private double m_inlineDisplacementWeight = s_defaultInlineDisplacementWeight;
        private double m_perpendicularDisplacementWeight = s_defaultPerpendicularDisplacmentWeight;
        private double m_differenceInMapDistanceWeight = s_defaultDifferenceInMapDistanceWeight;
        #endregion

        #region Public Accessors
        public TimeSpan MinimumCornerDuration
        {
            get { return m_minimumCornerDuration; }

            // Every setter below follows this pattern: an equal value is ignored so no event
            // fires, and the field is written before the event so handlers read the new value.
            set
            {
                if (value != m_minimumCornerDuration)
                {
                    m_minimumCornerDuration = value;
                    // Handlers run synchronously inside the setter, on the caller's thread, before
                    // the setter returns.
                    if (MinimumCornerDurationChanged != null)
                        MinimumCornerDurationChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="MinimumCornerDuration"/> is changed.
        /// </summary>
        public event EventHandler MinimumCornerDurationChanged;

        public TimeSpan MinimumStraightDuration
        {
            get { return m_minimumStraightDuration; }

            set
            {
                if (value != m_minimumStraightDuration)
                {
                    m_minimumStraightDuration = value;
                    if (MinimumStraightDurationChanged != null)
                        MinimumStraightDurationChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="MinimumStraightDuration"/> is changed.
        /// </summary>
        public event EventHandler MinimumStraightDurationChanged;

        public double MinimumCornerLength
        {
            get { return m_minimumCornerLength; }

            set
            {
                // Double comparison is exact: 5.0 and 5.0000001 count as different and raise the
                // event, while NaN never equals itself, so setting NaN raises the event on every
                // write.
                if (value != m_minimumCornerLength)
                {
                    m_minimumCornerLength = value;
                    if (MinimumCornerLengthChanged != null)
                        MinimumCornerLengthChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="MinimumCornerLength"/> is changed.
        /// </summary>
        public event EventHandler MinimumCornerLengthChanged;

        public double MinimumStraightLength
        {
            get { return m_minimumStraightLength; }

            set
            {
                if (value != m_minimumStraightLength)
                {
                    m_minimumStraightLength = value;
                    if (MinimumStraightLengthChanged != null)
                        MinimumStraightLengthChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="MinimumStraightLength"/> is changed.
        /// </summary>
        public event EventHandler MinimumStraightLengthChanged;


        public double CornerRadiusThreshold
        {
            get { return m_cornerRadiusThreshold; }

            set
            {
                if (value != m_cornerRadiusThreshold)
                {
                    m_cornerRadiusThreshold = value;
                    if (CornerRadiusThresholdChanged != null)
                        CornerRadiusThresholdChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="CornerRadiusThreshold"/> is changed.
        /// </summary>
        public event EventHandler CornerRadiusThresholdChanged;

        public bool ShowAllSegments
        {
            get { return m_showAllSegments; }

            set
            {
                // A repeated true or false write is silent; only a flip raises
                // ShowAllSegmentsChanged.
                if (value != m_showAllSegments)
                {
                    m_showAllSegments = value;
                    if (ShowAllSegmentsChanged != null)
                        ShowAllSegmentsChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowAllSegments"/> is changed.
        /// </summary>
        public event EventHandler ShowAllSegmentsChanged;

        public double MaxAllowedDifferenceInLengthForDistanceComparison
        {
            get { return m_maxAllowedDifferenceInLengthForDistanceComparison; }

            set
            {
                if (value != m_maxAllowedDifferenceInLengthForDistanceComparison)
                {
                    m_maxAllowedDifferenceInLengthForDistanceComparison = value;
                    if (MaxAllowedDifferenceInLengthForDistanceComparisonChanged != null)
                        MaxAllowedDifferenceInLengthForDistanceComparisonChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="MaxAllowedDifferenceInLengthForDistanceComparison"/> is changed.
        /// </summary>
        public event EventHandler MaxAllowedDifferenceInLengthForDistanceComparisonChanged;

        public double MaxAllowedSeparationForDistanceComparison
        {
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

        /// <summary>
        /// Occurs when <see cref="MaxAllowedSeparationForDistanceComparison"/> is changed.
        /// </summary>
        public event EventHandler MaxAllowedSeparationForDistanceComparisonChanged;

        /// <summary>
        /// This limit also bounds the correction added to the matched point's mapped distance,
        /// since the result is that distance plus the signed inline component, then clamped to
        /// 0..mapLength.
        /// </summary>
        public double MaxAllowedInlineComponentOfDistance
        {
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

        /// <summary>
        /// Occurs when <see cref="MaxAllowedInlineComponentOfDistance"/> is changed.
        /// </summary>
        public event EventHandler MaxAllowedInlineComponentOfDistanceChanged;

        public double MaxAllowedPerpendicularComponentOfDistance
        {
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

        /// <summary>
        /// Occurs when <see cref="MaxAllowedPerpendicularComponentOfDistance"/> is changed.
        /// </summary>
        public event EventHandler MaxAllowedPerpendicularComponentOfDistanceChanged;

        /// <summary>
        /// Compared against mapped distances, after conversion from the 65535-based circuit scale,
        /// not against raw circuit values.
        /// </summary>
        public double MaxAllowedChangeInMapDistance
        {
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

        /// <summary>
        /// Occurs when <see cref="MaxAllowedChangeInMapDistance"/> is changed.
        /// </summary>
        public event EventHandler MaxAllowedChangeInMapDistanceChanged;

        /// <summary>
        /// Raising a weight makes its term dominate the ranking; setting all three to zero makes
        /// every score 0, leaving the earliest candidate in scan order first because OrderBy is
        /// stable.
        /// </summary>
        public double InlineDisplacementWeight
        {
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

        /// <summary>
        /// Occurs when <see cref="InlineDisplacementWeight"/> is changed.
        /// </summary>
        public event EventHandler InlineDisplacementWeightChanged;

        /// <summary>
        /// Backs m_perpendicularDisplacementWeight; MapDistanceMaths reads it under this property
        /// name.
        /// </summary>
        public double PerpendicularDisplacmentWeight
        {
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

        /// <summary>
        /// Occurs when <see cref="PerpendicularDisplacmentWeight"/> is changed.
        /// </summary>
        public event EventHandler PerpendicularDisplacmentWeightChanged;

        /// <summary>
        /// Weights the gap between a candidate's mapped distance and the previous match, favouring
        /// points near where the last match was found.
        /// </summary>
        public double DifferenceInMapDistanceWeight
        {
            get { return m_differenceInMapDistanceWeight; }

            set
            {
                // Like the other setters it passes EventArgs.Empty, so handlers must read the
                // property to learn the new value.
                if (value != m_differenceInMapDistanceWeight)
                {
                    m_differenceInMapDistanceWeight = value;
                    if (DifferenceInMapDistanceWeightChanged != null)
                        DifferenceInMapDistanceWeightChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="DifferenceInMapDistanceWeight"/> is changed.
        /// </summary>
        public event EventHandler DifferenceInMapDistanceWeightChanged;
        #endregion
    }
}
