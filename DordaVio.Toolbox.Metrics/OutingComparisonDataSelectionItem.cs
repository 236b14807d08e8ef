/*
 * Data selection item for outing comparison tables: each selection becomes one nameless region
 * covering the entire outing.
 */
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Metrics
{
    public class OutingComparisonDataSelectionItem : DataSelectionItem, ITableDataSelectionItem
    {
        internal OutingComparisonDataSelectionItem(DataSelection dataSelection, OutingComparisonMetricTable table) : base(dataSelection, table)
        {
            this.Table = table;
        }

        public MetricTable Table { get; }

        /// <summary>
        /// Always succeeds, so every metric has exactly one value, at region index 0.
        /// </summary>
        protected override bool CalculateNamesAndRegions(out string[,] names, out TimeRegion[] regions)
        {
            names = new string[,] {{string.Empty}};
            regions = new[] { TimeRegion.EntireOuting };
            return true;
        }
    }
}
