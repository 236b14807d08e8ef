using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Metrics
{
    /// <summary>
    /// Represents a <see cref="TableMetrics"/> instance representing all the segments in the current dataSelection.
    /// </summary>
    public class SegmentsDataSelectionItem : DataSelectionItem, ITableDataSelectionItem
    {

        #region Members ************************************************************************


        private SegmentFinder m_segmentFinder;
        private SegmentsMode m_mode;
        private const string s_dataAnalysisNoSegments = "No Segments";

        #endregion Members


        #region Constructors *******************************************************************


        /// <summary>
        /// Wires the segment finder to the given data selection and subscribes to its events; the
        /// subscriptions are undone in CleanUpSegmentFinder, which runs on dispose, on the finder's
        /// own termination and on the data selection's termination.
        /// </summary>
        internal SegmentsDataSelectionItem(DataSelection dataSelection, SegmentsMetricTable table, SegmentsMode mode)
            : base(dataSelection, table)
        {
            Table = table;
            // SetMode only marks regions dirty when the mode differs from the current one, so a
            // mode equal to the field's default value leaves nothing marked here.
            SetMode(mode);

            m_segmentFinder = new SegmentFinder("Map Position D") { DataSelection = dataSelection};
            m_segmentFinder.Terminating += m_segmentFinder_Terminating;
            m_segmentFinder.Changed += m_segmentFinder_Changed;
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
                CleanUpSegmentFinder();
            }

            base.Dispose(disposing);
        }


        #endregion Construction


        #region MetricContainer interface implementation ***************************************


        /// <summary>
        /// Gets the metrics table.
        /// </summary>
        /// <value>The metrics table.</value>
        public MetricTable Table { get; }

        /// <summary>
        /// Sets the Segments mode.
        /// </summary>
        /// <param name="mode">This value indicates what types of segments should be included.</param>
        public void SetMode(SegmentsMode mode)
        {
            // Skipping equal modes avoids recalculating the regions when the same mode is set
            // again.
            if (m_mode != mode)
            {
                m_mode = mode;
                MarkRegionsDirty();
            }
        }

        #endregion MetricContainer interface implementation


        /// <summary>
        /// Counts the matching segments first so the names and regions arrays can be sized exactly,
        /// then fills them in a second pass with the same filter. Both loops must keep the same
        /// condition, otherwise the index overruns or leaves trailing empty entries.
        /// </summary>
        protected override bool CalculateNamesAndRegions(out string[,] names, out TimeRegion[] regions)
        {
            bool returnValue;

            if (m_segmentFinder != null)
            {
                var total = 0;
                var segments = m_segmentFinder.Segments;
                var segmentsCount = segments.Count;

                // Calculate total required
                for (var s = 0; s < segmentsCount; s++)
                {
                    var mapSegment = segments[s].MapSegment;
                    if (m_mode == SegmentsMode.Both ||
                         (m_mode == SegmentsMode.Corners && mapSegment.Type == MapSegmentType.Corner) ||
                         (m_mode == SegmentsMode.Straights && mapSegment.Type == MapSegmentType.Straight))
                    {
                        total++;
                    }
                }
                names = new string[total, 1];
                regions = new TimeRegion[total];


                // Get data based on mode
                var index = 0;
                for (var s = 0; s < segmentsCount; s++)
                {
                    var segment = segments[s];
                    var mapSegment = segment.MapSegment;
                    if (m_mode == SegmentsMode.Both ||
                         (m_mode == SegmentsMode.Corners && mapSegment.Type == MapSegmentType.Corner) ||
                         (m_mode == SegmentsMode.Straights && mapSegment.Type == MapSegmentType.Straight))
                    {
                        names[index, 0] = mapSegment.Label;
                        regions[index] = segment.TimeRegion;
                        index++;
                    }
                }
                // Reports no usable regions when nothing matched, or when the only segment is the
                // placeholder labelled "No Segments". For example, one segment labelled "No
                // Segments" in Both mode gives total 1 but returns false.
                returnValue = total > 0 && !(segmentsCount == 1 && names[0, 0] == s_dataAnalysisNoSegments);
            }
            else
            {
                // Once the finder has been cleaned up, this falls back to a single "No Regions"
                // entry spanning the entire outing and returns false.
                names = new[,] {{ "No Regions" }};
                regions = new[] { TimeRegion.EntireOuting };
                returnValue = false;
            }


            return returnValue;
        }

        private void m_segmentFinder_Changed(object sender, EventArgs e)
        {
            MarkRegionsDirty();
        }

        /// <summary>
        /// Marks the regions dirty before dropping the finder, so the next calculation takes the
        /// fallback branch.
        /// </summary>
        private void  m_segmentFinder_Terminating(object sender, EventArgs e)
        {
            MarkRegionsDirty();
            CleanUpSegmentFinder();
        }

        protected override void OnDataSelectionTerminating(object sender, EventArgs e)
        {
            CleanUpSegmentFinder();
            base.OnDataSelectionTerminating(sender, e);
        }

        private void CleanUpSegmentFinder()
        {
            if (m_segmentFinder != null)
            {
                m_segmentFinder.Terminating -= m_segmentFinder_Terminating;
                m_segmentFinder.Changed -= m_segmentFinder_Changed;
                // Detaching the data selection lets the finder stop working against it after this
                // item lets go.
                m_segmentFinder.DataSelection = null;
                m_segmentFinder = null;
            }
        }


    }
}
