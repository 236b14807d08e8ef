using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Metrics.Export;

namespace DordaVio.Toolbox.Metrics
{
    [Serializable]
    public class SegmentsMetricTable : MetricTable, ISerializable
    {
        /// <summary>
        /// Create a metric table that lists metrics vs segments/corners.
        /// </summary>
        public SegmentsMetricTable()
        {
            // Defaults are set through the properties. While no items exist, this only sets the
            // fields.
            Mode = SegmentsMode.Both;
            CompareDatum = false;
        }

        #region ISerializable Members

        /// <summary>
        /// This constructor is required for serialization (it is called by the framework).
        /// </summary>
        /// <param name="info">The information from which to construct the metric table.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="T:System.ArgumentNullException">The info parameter is null.</exception>
        protected SegmentsMetricTable(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reject data written by a newer format before reading any other fields.
            int version = info.GetInt32(s_persistFileVersion);
            if (version > s_currentVersion)
                throw new PersistenceVersionTooNewException();

            // Version 1 stored the mode without an exact type, so it is read as object and then
            // cast.
            if (version > 1)
                Mode = (SegmentsMode)info.GetValue(s_persistDisplayMode, typeof(SegmentsMode));
            else
                Mode = (SegmentsMode)info.GetValue(s_persistDisplayMode, typeof(object));

            CompareDatum = info.GetBoolean(s_persistCompareDatum);
        }

        #endregion

        /// <summary>
        /// Gets the number of rows in the fixed heading area (the area at the top that remains still when the table scrolls vertically).
        /// </summary>
        public override int FixedRowCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the number of fixed columns. See FixedRowCount.
        /// </summary>
        /// <value></value>
        public override int FixedColumnCount
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Gets the number of subrows used for the outing header row.
        /// </summary>
        protected override int OutingHeaderSubRowCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>Gets the number of subrows used for the region header row.</summary>
        protected override int RegionHeaderSubRowCount
        {
            get { return 1; }
        }

        private readonly string[] s_regionDescriptions = { "Segment" };

        /// <summary>Gets the header labels for each of the selected time segment types.</summary>
        protected override string[] RegionDescriptions
        {
            get { return s_regionDescriptions; }
        }

        protected override OutingLayout OutingLayout
        {
            get
            {
                return OutingLayout.GroupedRows;
            }
        }

        /// <summary>Factory function to create a new DataSelectionItem.</summary>
        protected override DataSelectionItem CreateDataSelectionItem(DataSelection dataSelection)
        {
            return new SegmentsDataSelectionItem(dataSelection, this, m_mode);
        }

        /// <summary>Called after all of the DataSelectionItems have been destroyed and before any new ones have been created.</summary>
        protected override void OnDataSelectionItemsChanged()
        {
            // Clears the cached names before the items are recreated, so no stale segments remain.
            m_circuitMapSegmentNames.Clear();
            base.OnDataSelectionItemsChanged();
        }

        /// <summary>Gets the number of columns displayed for the given row.</summary>
        protected override int ColumnCount(int row)
        {
            // get the map ready
            GetCircuitMapSegmentNames();

            // Segment columns plus the label and colour-chip columns, then one for each enabled
            // summary statistic. For example, 5 segments with Min and Max shown gives 5 + 2 + 2 =
            // 9.
            int count = m_circuitMapSegmentNames.Count + FixedColumnCount;

            // add for fastest lap, sector means, etc.
            if (ShowMinimum) count++;
            if (ShowMean) count++;
            if (ShowAverage) count++;
            if (ShowMaximum) count++;
            if (ShowTotal) count++;

            return count;
        }

        /// <summary>Gets the number of subrows in the specified cell.</summary>
        /// <param name="cell">The table cell index.</param>
        /// <param name="row">The table row index.</param>
        protected override int CellSubRows(int cell, int row)
        {
            // just one for headings or region number cells
            return (cell <= 0 || row <= 0 ? 1 : DataSelectionItems.Count);
        }

        protected override int CellSpan(int cell, int row)
        {
            // Only the top-left heading cell spans two columns, covering both the label and
            // colour-chip columns.
            if (cell != 0 || row != 0)
                return 1;

            return 2;
        }


        /// <summary>Returns the text that appears in the indicated table cell.</summary>
        /// <param name="column">The column offset within the table.</param>
        /// <param name="row">The row offset within the table.</param>
        /// <param name="subRow">The subrow index within the row.</param>
        /// <param name="exporting">Whether the result is for display or for export.</param>
        /// <param name="align">Returns the alignment of the cell contents.</param>
        /// <param name="backgroundColor">Returns the background color of the cell.</param>
        /// <returns>The text that appears in the indicated table cell.</returns>
        protected override string CellText(int column, int row, int subRow, bool exporting, out StringAlignment align, out Color backgroundColor)
        {
            backgroundColor = Color.Transparent;
            string text;

            // get the number of segments
            GetCircuitMapSegmentNames();
            int segmentCount = m_circuitMapSegmentNames.Count;

            // Row 0 has one fixed column before the segments because cell (0,0) spans two columns,
            // while data rows have both the label and the colour chip. For example, with 5
            // segments the first extra column is 6 in the header and 7 in data rows.
            int extraColumn = segmentCount + (row == 0 ? 1 : 2);

            // Extra columns are numbered in the fixed order Min, Mean, Average, Max, Total, and
            // only the enabled ones take a slot. With 5 segments and only Mean and Total shown,
            // data rows put Mean at 7 and Total at 8. ColumnCount must count these the same way.
            int? minimumColumn = ShowMinimum ? (int?)extraColumn++ : null;

            int? meanColumn = ShowMean ? (int?)extraColumn++ : null;

            int? averageColumn = ShowAverage ? (int?)extraColumn++ : null;

            int? maximumColumn = ShowMaximum ? (int?)extraColumn++ : null;

            int? totalColumn = ShowTotal ? (int?)extraColumn++ : null;

            align = StringAlignment.Center;

            if (row == 0)
            {
                // header row
                if (column == 0)
                {
                    switch (m_mode)
                    {
                        case SegmentsMode.Straights: text = "Straight Segment"; break;
                        case SegmentsMode.Corners: text = "Corner Segment"; break;
                        default: text = "Segment"; break;
                    }
                    align = StringAlignment.Near;
                }
                else if (column < segmentCount + 1)
                {
                    // region labels
                    text = m_circuitMapSegmentNames.Count >= column
                               ? m_circuitMapSegmentNames[column - 1] : String.Empty;
                }
                else if (column == minimumColumn)
                {
                    text = "Min";
                }
                else if (column == meanColumn)
                {
                    text = "Mean";
                }
                else if (column == averageColumn)
                {
                    text = "Average";
                }
                else if (column == maximumColumn)
                {
                    text = "Max";
                }
                else if (column == totalColumn)
                {
                    text = "Total";
                }
                else
                {
                    text = String.Empty;
                }
            }
            else
            {
                if (column == 0)
                {
                    // units
                    MetricLabel label = MetricLabels[row - FirstMetricRow];
                    text = label.Name + " (" + label.Unit + ")";
                    align = StringAlignment.Near;
                }
                else
                {
                    // numbers
                    int datumIndex = TaskSource.Task.DatumIndex;

                    // Data rows have one subrow per DataSelectionItem (see CellSubRows), so subRow
                    // indexes the items directly.
                    DataSelectionItem item = DataSelectionItems[subRow];
                    double value = double.NaN;
                    double datumValue = double.NaN;

                    // see if we should show delta values
                    bool showDelta = subRow != datumIndex && !exporting && m_compareDatum;

                    DataSelectionItem datumItem = null;
                    // A negative datum index means there is no reference run. datumItem then stays
                    // null and every delta becomes NaN.
                    if (showDelta && datumIndex >= 0)
                        datumItem = DataSelectionItems[datumIndex];

                    if (column == 1)
                    {
                        // item colour chip
                        text = "  ";
                        backgroundColor = item.DataSelection.Color;
                    }
                    else
                    {
                        bool isDisplayUnit = false;
                        int regionIndex = column - FixedColumnCount;

                        if (showDelta)
                        {
                            isDisplayUnit = true;
                            // The check against extraColumn keeps summary columns out of the
                            // region branch. The TimeRegions count guards items that have fewer
                            // regions than the widest item, whose names set the column count.
                            if (column < extraColumn && regionIndex < item.TimeRegions.Count())
                            {
                                // region
                                value = item.GetMetricValueInDisplayUnit(row - 1, regionIndex);
                                datumValue = (datumItem != null ?
                                    datumItem.GetMetricValueInDisplayUnit(row - 1, regionIndex) : double.NaN);
                            }
                            else if (column == minimumColumn)
                            {
                                // minimum
                                value = item.GetStatisticInDisplayUnit(SummaryStatistic.Min, row - 1);
                                datumValue = (datumItem != null ?
                                    datumItem.GetStatisticInDisplayUnit(SummaryStatistic.Min, row - 1) : double.NaN);
                            }
                            else if (column == meanColumn)
                            {
                                // mean
                                value = item.GetStatisticInDisplayUnit(SummaryStatistic.Mean, row - 1);
                                datumValue = (datumItem != null ?
                                    datumItem.GetStatisticInDisplayUnit(SummaryStatistic.Mean, row - 1) : double.NaN);
                            }
                            else if (column == averageColumn)
                            {
                                // average
                                value = item.GetStatisticInDisplayUnit(SummaryStatistic.Average, row - 1);
                                datumValue = (datumItem != null ?
                                    datumItem.GetStatisticInDisplayUnit(SummaryStatistic.Average, row - 1) : double.NaN);
                            }
                            else if (column == maximumColumn)
                            {
                                // maximum
                                value = item.GetStatisticInDisplayUnit(SummaryStatistic.Max, row - 1);
                                datumValue = (datumItem != null ?
                                    datumItem.GetStatisticInDisplayUnit(SummaryStatistic.Max, row - 1) : double.NaN);
                            }
                            else if (column == totalColumn)
                            {
                                // total
                                value = item.GetStatisticInDisplayUnit(SummaryStatistic.Total, row - 1);
                                datumValue = (datumItem != null ?
                                    datumItem.GetStatisticInDisplayUnit(SummaryStatistic.Total, row - 1) : double.NaN);
                            }
                            else
                            {
                                // not found
                                isDisplayUnit = false;
                            }

                            // If there is no datum item, datumValue stays NaN and the delta comes
                            // out NaN. In the "not found" case both values stay NaN, so NaN is
                            // formatted with the plain delta formatter.
                            value -= datumValue;
                            text = !isDisplayUnit ?
                                FormatDeltaValue(row - 1, value, exporting)
                                : FormatDisplayUnitDeltaValue(row - 1, value, exporting);
                        }
                        else
                        {
                            if (column < extraColumn && regionIndex < item.TimeRegions.Count())
                            {
                                // region
                                value = item.GetMetricValue(row - 1, regionIndex);
                            }
                            else if (column == minimumColumn)
                            {
                                // minimum
                                value = item.GetStatistic(SummaryStatistic.Min, row - 1);
                            }
                            else if (column == meanColumn)
                            {
                                // mean
                                value = item.GetStatistic(SummaryStatistic.Mean, row - 1);
                            }
                            else if (column == averageColumn)
                            {
                                // average
                                value = item.GetStatistic(SummaryStatistic.Average, row - 1);
                            }
                            else if (column == maximumColumn)
                            {
                                // maximum
                                value = item.GetStatistic(SummaryStatistic.Max, row - 1);
                            }
                            else if (column == totalColumn)
                            {
                                // total
                                value = item.GetStatisticInDisplayUnit(SummaryStatistic.Total, row - 1);
                                isDisplayUnit = true;
                            }

                            text = !isDisplayUnit ?
                                FormatValue(row - 1, value, exporting)
                                : FormatDisplayUnitValue(row - 1, value, exporting);
                        }
                    }
                }
                align = StringAlignment.Far;
            }

            return text;
        }

        #region implementation

        /// <summary>
        /// Rebuilds the segment names from scratch on every call, so the column layout always
        /// follows the current items. It is empty when there is no task source or no items.
        /// </summary>
        private void GetCircuitMapSegmentNames()
        {
            // get the map from the first node we can find which has one
            m_circuitMapSegmentNames.Clear();

            if (TaskSource != null && TaskSource.Source != null)
            {
                // find the selection item with most regions
                int regionsMax = 0;
                DataSelectionItem mostRegionsItem = null;
                foreach (var item in DataSelectionItems)
                {
                    int count = item.RegionNames.GetLength(0);
                    if (count > regionsMax)
                    {
                        // this item has more (or all) of the regions
                        mostRegionsItem = item;
                        regionsMax = count;
                    }
                }

                // take all of those region names
                if (mostRegionsItem != null)
                {
                    // Only the first column of the two-dimensional RegionNames array is used as
                    // the label.
                    m_circuitMapSegmentNames.AddRange(Enumerable.Range(0, mostRegionsItem.RegionNames.GetLength(0))
                        .Select(x => mostRegionsItem.RegionNames[x, 0]).ToArray());
                }
            }
        }

        private readonly List<string> m_circuitMapSegmentNames = new List<string>();

        private static readonly PropertyChangedEventArgs s_compareDatumPropertyChangedEventArgs = new PropertyChangedEventArgs("CompareDatum");

        private SegmentsMode m_mode;
        private bool m_compareDatum;

        #region persistence

        /// <summary>
        /// Bump this whenever the persisted fields change, and guard the new reads in the
        /// constructor by version.
        /// </summary>
        private const int s_currentVersion = 2;

        private const string s_persistFileVersion = "SegmentFileVersion";
        private const string s_persistDisplayMode = "DisplayMode";
        private const string s_persistCompareDatum = "CompareDatum";

        #endregion

        #endregion

        /// <summary>Gets or sets the categories of time segment which are displayed.</summary>
        public SegmentsMode Mode
        {
            get { return m_mode; }
            // Pushes the mode to existing items before storing it. New items pick it up from
            // m_mode in CreateDataSelectionItem.
            set
            {
                var items = DataSelectionItems;
                if (items != null)
                {
                    // OfType skips items of any other type instead of throwing on a failed cast.
                    foreach (SegmentsDataSelectionItem item in items.OfType<SegmentsDataSelectionItem>())
                    {
                        item.SetMode(value);
                    }
                }
                m_mode = value;
            }
        }

        /// <summary>Gets or sets whether table shows values vs datum or not.</summary>
        public bool CompareDatum
        {
            get { return m_compareDatum; }
            set
            {
                // The event is raised only on a real change, so setting the same value is silent.
                if (value != m_compareDatum)
                {
                    m_compareDatum = value;
                    OnPropertyChanged(s_compareDatumPropertyChangedEventArgs);
                    if (CompareDatumChanged != null) CompareDatumChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Occurs when the CompareDatum property has changed.</summary>
        public event EventHandler CompareDatumChanged;

        #region ISerializable Members

        /// <summary>
        /// This method is required for serialization (it is called by the framework).
        /// </summary>
        /// <param name="info">The information from which to construct the metric table.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The version key must be written alongside the fields, because the deserialising
            // constructor reads it first.
            info.AddValue(s_persistFileVersion, s_currentVersion);
            info.AddValue(s_persistDisplayMode, m_mode);
            info.AddValue(s_persistCompareDatum, CompareDatum);
            base.GetObjectData(info, context);
        }
        #endregion
    }

}
