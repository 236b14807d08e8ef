using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    public static class TaskSourceExtensions
    {
        /// <summary>
        /// The current outing's data selection, or with current false the datum's. A single-outing
        /// source has no datum; any other source gives null.
        /// </summary>
        public static DataSelection GetDataSelection(this ITaskSource taskSource, bool current)
        {
            IComparisonTaskSource comparisonTaskSource = taskSource as IComparisonTaskSource;
            if (comparisonTaskSource != null)
                return current ? comparisonTaskSource.CurrentDataSelection : comparisonTaskSource.DatumDataSelection;

            ISingleTaskSource singleTaskSource = taskSource as ISingleTaskSource;
            if (singleTaskSource != null && current)
                return singleTaskSource.DataSelection;

            return null;
        }
    }
}
