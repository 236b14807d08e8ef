using System;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Metrics
{
    /// <summary>
    /// Represents extended properties based metrics
    /// </summary>
    public class TimeRegionsDataSelectionItem : DataSelectionItem
    {



        #region Members ************************************************************************


        private TimeRegions m_regions;

        private bool m_useAboveAverageMinimumDuration;
        private double m_minimumDurationSeconds;

        private bool m_includeOutLaps;
        private bool m_includeInLaps;
        private bool m_includeSlowLaps;

        private LapOrdering m_lapOrdering;



        #endregion Members

        #region Constructors *******************************************************************


        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRegionsDataSelectionItem"/> class.
        /// </summary>
        /// <remarks>This constructor is for creating a custom <see cref="DataSelectionItem"/> for a single metric 
        /// table using different <see cref="DataSelection"/> objects than the default data selection in the
        /// <see cref="MetricsView"/>. The <see cref="DataSelection"/> can be specified via the
        /// <see cref="DataSelectionItem.GetDataSelection()"/> method.
        /// </remarks>
        public TimeRegionsDataSelectionItem(DataSelection dataSelection, ITimeRegionMetricsSettings timeRegionMetricsSettings)
            : base(dataSelection, timeRegionMetricsSettings)
        {
            // A setting of 0 means no minimum, and -1 means above-average laps only; any other
            // value is a plain threshold in seconds. The cast to int drops any fractional part of
            // the setting.
            SetMinimumDurationSeconds((int)timeRegionMetricsSettings.MinimumDuration);
            SetIncludeOutLaps(timeRegionMetricsSettings.IncludeOutLaps);
            SetIncludeInLaps(timeRegionMetricsSettings.IncludeInLaps);
            SetIncludeSlowLaps(timeRegionMetricsSettings.IncludeSlowLaps);
            SetLapOrdering(timeRegionMetricsSettings.LapOrdering);

            DataSelection.ShowHiddenRegionsChanged += DataSelection_ShowHiddenRegionsChanged;
            
            m_regions = dataSelection.TimeRegions;
            m_regions.Changed += m_regions_Changed;
            m_regions.ExtendedPropertiesChanged += m_regions_ExtendedPropertiesChanged;
            m_regions.Terminating += m_regions_Terminating;
        }

        #endregion Constructors


        #region Destruction ********************************************************************


        /// <summary>
        /// Called by <see cref="DisposableObject{T}.Dispose()"/> and <see cref="DisposableObject{T}.Finalize"/>.
        /// </summary>
        /// <param name="disposing">Indicates whether the method was called by the Dispose method.</param>
        /// <remarks>
        ///   <para>If the disposing parameter is true, the method was invoked by the <see cref="IDisposable.Dispose"/>
        /// method and both managed and unmanaged resources should be disposed. If the disposing parameter is 
        /// false, the method was invoked by the finalizer and only unmanaged resources should be disposed.
        /// </para>
        /// </remarks>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (DataSelection != null)
                {
                    DataSelection.ShowHiddenRegionsChanged -= DataSelection_ShowHiddenRegionsChanged;
                }
                CleanUpRegions();
            }

            base.Dispose(disposing);
        }

        #endregion Construction



        /// <summary>
        /// Sets the minimum duration in seconds.
        /// </summary>
        /// <param name="seconds">The new value to use for the minimum duration in seconds.</param>
        public void SetMinimumDurationSeconds(int seconds)
        {
            // 0 maps to double.MinValue, so every lap passes the strict greater-than test.
            if (seconds == 0)
            {
                m_minimumDurationSeconds = double.MinValue;
            }
            else if (seconds == -1)
            {
                // double.MaxValue acts as a sentinel telling CalculateNamesAndRegions to replace
                // it with the average lap duration. The flag below remembers the mode so the
                // average can be recomputed later.
                m_minimumDurationSeconds = double.MaxValue;
            }
            else
            {
                m_minimumDurationSeconds = seconds;
            }
            m_useAboveAverageMinimumDuration = seconds == -1;
            MarkRegionsDirty();
        }


        public void SetIncludeOutLaps(bool includeOutLaps)
        {
            m_includeOutLaps = includeOutLaps;
            if (m_useAboveAverageMinimumDuration)
            {
                m_minimumDurationSeconds = double.MaxValue;
            }
            MarkRegionsDirty();
        }

        public void SetIncludeInLaps(bool includeInLaps)
        {
            m_includeInLaps = includeInLaps;
            if (m_useAboveAverageMinimumDuration)
            {
                m_minimumDurationSeconds = double.MaxValue;
            }
            MarkRegionsDirty();
        }

        public void SetIncludeSlowLaps(bool includeSlowLaps)
        {
            m_includeSlowLaps = includeSlowLaps;
            MarkRegionsDirty();
        }

        public void SetLapOrdering(LapOrdering lapOrdering)
        {
            m_lapOrdering = lapOrdering;
            MarkRegionsDirty();
        }


        /// <summary>
        /// Drops the first region (out-lap) and the last region (in-lap) unless each is included,
        /// then filters by the hidden flag, minimum duration and slow-lap flag. For example, with
        /// 10 regions and both laps excluded, skip is 1 and take is 8.
        /// </summary>
        protected override bool CalculateNamesAndRegions(out string[,] names, out TimeRegion[] regions)
        {
            var returnValue = false;

            var regionCount = m_regions?.Count;
            if ((regionCount ?? 0) > 0)
            {
                var skip = 0 + (m_includeOutLaps ? 0 : 1);
                var take = (regionCount - skip) - (m_includeInLaps ? 0 : 1);
                // regionCount is a nullable int, so take is nullable too; the null case is already
                // ruled out by the count check above.
                take = take ?? 0;
                if (take > 0)
                {
                    var orderedRegions = m_lapOrdering == LapOrdering.Ascending
                        ? m_regions.Skip(skip).Take(take.Value)
                        : m_regions.Reverse().Skip(m_includeInLaps ? 0 : 1).Take(take.Value);

                    // Replaces the sentinel with the mean RangeSeconds of the laps kept above,
                    // before the hidden and slow filters apply. For example, laps of 90, 100 and
                    // 110 seconds give 100, so only the 110-second lap passes the strict
                    // comparison. The result is stored, so it is reused until m_regions_Changed
                    // or a change to the out-lap or in-lap setting resets the sentinel.
                    if (m_minimumDurationSeconds == double.MaxValue)
                    {
                        m_minimumDurationSeconds = double.MinValue;
                        if (take.Value > 0)
                        {
                            var totalSeconds = orderedRegions.Sum(r => r.RangeSeconds);
                            m_minimumDurationSeconds = totalSeconds / take.Value;
                        }
                    }
                    var showHiddenRegions = DataSelection.ShowHiddenRegions;
                    // The slow-lap test only applies when the slow-lap filter is enabled and slow
                    // laps are not included; regions without extended properties are never treated
                    // as slow.
                    var hideSlowRegions = DataSelection.ADM.SlowLapFilterEnabled && !m_includeSlowLaps;
                    regions = orderedRegions.Where(r => (showHiddenRegions || !r.Hidden) && 
                                                        r.RangeSeconds > m_minimumDurationSeconds && 
                                                        (!hideSlowRegions || !r.ExtendedPropertiesSet || !r.IsSlow)).ToArray();
                    names = new string[regions.Length, 1];
                    for (var i = 0; i < regions.Length; i++)
                    {
                        names[i, 0] = regions[i].Description;
                    }
                    // Returns true even when the filters leave zero regions, in which case names
                    // and regions are empty arrays.
                    returnValue = true;
                }
                else
                {
                    names = new[,] { { "No Regions" } };
                    regions = new[] { TimeRegion.EntireOuting };
                }
            }
            else
            {
                names = new[,] { { "No Regions" } };
                regions = new[] { TimeRegion.EntireOuting };
            }
            return returnValue;
        }


        protected override void OnDataSelectionOutingChanged(object sender, EventArgs e)
        {
            MarkRegionsDirty();
            base.OnDataSelectionOutingChanged(sender, e);
        }

        protected override void OnDataSelectionTerminating(object sender, EventArgs e)
        {
            if (DataSelection != null)
            {
                DataSelection.ShowHiddenRegionsChanged -= DataSelection_ShowHiddenRegionsChanged;
            }
            base.OnDataSelectionTerminating(sender, e);
        }

        private void DataSelection_ShowHiddenRegionsChanged(object sender, EventArgs e)
        {
            MarkRegionsDirty();
        }

        private void m_regions_Changed(object sender, EventArgs e)
        {
            // Have to update minimum duration because it depends on average lap duration
            if (m_useAboveAverageMinimumDuration)
            {
                // Restoring the sentinel forces the average to be recomputed on the next
                // calculation.
                m_minimumDurationSeconds = double.MaxValue;
            }
            MarkRegionsDirty();
        }

        private void m_regions_ExtendedPropertiesChanged(object sender, EventArgs e)
        {
            MarkRegionsDirty();
        }

        private void m_regions_Terminating(object sender, EventArgs e)
        {
            // Unsubscribes and nulls the regions before marking them dirty, so the recalculation
            // sees a count of zero and falls back to "No Regions".
            CleanUpRegions();
            MarkRegionsDirty();
        }

        private void CleanUpRegions()
        {
            if (m_regions != null)
            {
                m_regions.Changed -= m_regions_Changed;
                m_regions.ExtendedPropertiesChanged -= m_regions_ExtendedPropertiesChanged;
                m_regions.Terminating -= m_regions_Terminating;
                m_regions = null;
            }
        }


    }
}
