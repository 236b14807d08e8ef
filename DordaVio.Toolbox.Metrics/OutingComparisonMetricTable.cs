/*
 * Metric table that compares outings side by side. Row 0 is a header, and each later row shows
 * metric index row - 1. Column 0 holds labels, then there is one column per data selection item
 * and after those the enabled statistic columns across items. Every item is an
 * OutingComparisonDataSelectionItem, so each value is read from region 0, its whole-outing region.
 * Cell text is computed from the items on each CellText call.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Metrics.Export;

namespace DordaVio.Toolbox.Metrics
{
    [Serializable]
    public class OutingComparisonMetricTable : MetricTable, ISerializable
    {
        public OutingComparisonMetricTable()
        {

        }

        /// <summary>
        /// The serialization constructor leaves all state to the base class.
        /// </summary>
        protected OutingComparisonMetricTable(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// One fixed header row and one fixed label column.
        /// </summary>
        public override int FixedRowCount => 1;
        public override int FixedColumnCount => 1;

        protected override int OutingHeaderSubRowCount => 0;

        protected override int RegionHeaderSubRowCount => 1;

        private static readonly string[] s_emptyDescriptions = new string[0];

        protected override string[] RegionDescriptions => s_emptyDescriptions;

        protected override OutingLayout OutingLayout => OutingLayout.SingleColumns;

        protected override DataSelectionItem CreateDataSelectionItem(DataSelection dataSelection)
            => new OutingComparisonDataSelectionItem(dataSelection, this);

        /// <summary>
        /// Label column, plus one column per item, plus the visible statistics. For example, 3
        /// items with two statistics shown give 6 columns.
        /// </summary>
        protected override int ColumnCount(int nRow)
            => this.DataSelectionItems.Count + this.VisibleStatisticsCount() + 1;

        protected override int CellSpan(int cell, int row)
            => 1;

        /// <summary>
        /// Columns 1 to Count hold items, and the columns after them hold statistics; anything
        /// unmatched shows "Error".
        /// </summary>
        protected override string CellText(int column, int row, int subRow, bool exporting, out StringAlignment align, out Color backgroundColor)
        {
            backgroundColor = Color.Transparent;
            string result;

            var metricRow = row - 1;
            // Statistic columns are numbered after the item columns in the fixed order Min, Mean,
            // Avg, Max, Total. A hidden statistic gets -1 and takes no number. For example, 2
            // items with Min and Avg shown put Min at column 3 and Avg at column 4.
            var stat = this.DataSelectionItems.Count + 1;
            var minStat = this.ShowMinimum ? stat++ : -1;
            var meanStat = this.ShowMean ? stat++ : -1;
            var avgStat = this.ShowAverage ? stat++ : -1;
            var maxStat = this.ShowMaximum ? stat++ : -1;
            var totalStat = this.ShowTotal ? stat++ : -1;

            if (column == 0)
            {
                if (row == 0)
                {
                    result = string.Empty;
                    align = StringAlignment.Center;
                }
                else
                {
                    // The label for metric index row - 1, shown as its name followed by its unit
                    // in parentheses.
                    var label = this.MetricLabels[metricRow];
                    result = label.Name + " (" + label.Unit + ")";
                    align = StringAlignment.Far;
                }
            }
            else if (column <= this.DataSelectionItems.Count)
            {
                if (this.DataSelectionItems != null)
                {
                    var dsItem = this.DataSelectionItems[column - 1];
                    if (row == 0)
                    {
                        result = dsItem.OutingCaption;
                        align = StringAlignment.Center;
                    }
                    else
                    {
                        // The SI value from the item's cache, passed to FormatValue as read.
                        var val = dsItem.GetMetricValue(metricRow, 0);
                        result = this.FormatValue(metricRow, val, exporting);
                        align = StringAlignment.Far;
                    }
                }
                else
                {
                    result = string.Empty;
                    align = StringAlignment.Near;
                }
            }
            else if (this.ShowMinimum && column == minStat)
            {
                if (row == 0)
                {
                    result = "Min";
                    align = StringAlignment.Center;
                }
                else
                {
                    // NaN values never compare lower and are skipped; with no items, or all values
                    // NaN, the cell shows NaN.
                    var minVal = double.MaxValue;
                    if (this.DataSelectionItems != null)
                    {
                        foreach (var dsItem in this.DataSelectionItems)
                        {
                            var val = dsItem.GetMetricValue(metricRow, 0);
                            if (val < minVal)
                                minVal = val;
                        }
                    }
                    if (minVal == double.MaxValue)
                        minVal = double.NaN;
                    result = this.FormatValue(metricRow, minVal, exporting);
                    align = StringAlignment.Far;
                }
            }
            else if (this.ShowMean && column == meanStat)
            {
                if (row == 0)
                {
                    result = "Mean";
                    align = StringAlignment.Center;
                }
                else
                {
                    // Weights each outing's Total by its Duration: sum(t * d) / sum(d). For
                    // example, Total 4 over 10 s and Total 2 over 30 s give (40 + 60) / 40 = 2.5.
                    // With no items the result is 0/0, which is NaN.
                    var val = double.NaN;
                    if (this.DataSelectionItems != null)
                    {
                        double sum = 0;
                        double sumX = 0;
                        foreach (var dsItem in this.DataSelectionItems)
                        {
                            var t = dsItem.GetStatistic(SummaryStatistic.Total, metricRow);
                            var d = dsItem.GetStatistic(SummaryStatistic.Duration, metricRow);
                            sum += t * d;
                            sumX += d;
                        }
                        val = sum / sumX;
                    }
                    result = this.FormatValue(metricRow, val, exporting);
                    align = StringAlignment.Far;
                }
            }
            else if (this.ShowAverage && column == avgStat)
            {
                if (row == 0)
                {
                    result = "Avg";
                    align = StringAlignment.Center;
                }
                else
                {
                    // A plain average over items: one NaN value makes the result NaN, and with no
                    // items it is 0/0, which is NaN.
                    double sum = 0;
                    var val = double.NaN;
                    if (this.DataSelectionItems != null)
                    {
                        foreach (var dsItem in this.DataSelectionItems)
                        {
                            var mval = dsItem.GetMetricValue(metricRow, 0);
                            sum += mval;
                        }
                        val = sum / this.DataSelectionItems.Count;
                    }
                    result = this.FormatValue(metricRow, val, exporting);
                    align = StringAlignment.Far;
                }
            }
            else if (this.ShowMaximum && column == maxStat)
            {
                if (row == 0)
                {
                    result = "Max";
                    align = StringAlignment.Center;
                }
                else
                {
                    // Mirrors the Min column: NaN values are skipped, and the result is NaN when
                    // nothing is larger than the sentinel.
                    var maxVal = double.MinValue;
                    if (this.DataSelectionItems != null)
                    {
                        foreach (var dsItem in this.DataSelectionItems)
                        {
                            var val = dsItem.GetMetricValue(metricRow, 0);
                            if (val > maxVal)
                                maxVal = val;
                        }
                    }
                    if (maxVal == double.MinValue)
                        maxVal = double.NaN;
                    result = this.FormatValue(metricRow, maxVal, exporting);
                    align = StringAlignment.Far;
                }
            }
            else if (this.ShowTotal && column == totalStat)
            {
                if (row == 0)
                {
                    result = "Total";
                    align = StringAlignment.Center;
                }
                else
                {
                    // Sums values already converted to the display unit and formats them with
                    // FormatDisplayUnitValue, unlike the other columns. With no items the sum is
                    // 0.
                    double sum = 0;
                    if (this.DataSelectionItems != null)
                    {
                        foreach (var dsItem in this.DataSelectionItems)
                        {
                            sum += dsItem.GetMetricValueInDisplayUnit(metricRow, 0);
                        }
                    }
                    result = this.FormatDisplayUnitValue(metricRow, sum, exporting);
                    align = StringAlignment.Far;
                }
            }
            else
            {
                // Reached when the column matches neither an item nor a visible statistic.
                result = "Error";
                align = StringAlignment.Near;
            }
            return result;
        }
    }
}
