/*
 * Pairs a time-regions selection item with the TimeRegionsMetricTable given to its constructor,
 * exposing that table through ITableDataSelectionItem.
 */
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Metrics
{
    public class TableTimeRegionsDataSelectionItem : TimeRegionsDataSelectionItem, ITableDataSelectionItem
    {
        internal TableTimeRegionsDataSelectionItem(DataSelection dataSelection, TimeRegionsMetricTable table)
            : base(dataSelection, table)
        {
            Table = table;
        }

        /// <summary>
        /// Read-only and set once in the constructor, so it never changes for the item's lifetime.
        /// </summary>
        public MetricTable Table { get; }
    }
}
