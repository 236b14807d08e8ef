using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An interface that exposes basic default ordering functionality.
    /// </summary>
    public interface IDefaultOrdering
    {
        /// <summary>
        /// Gets or sets the default sort order.
        /// </summary>
        SortOrder DefaultSortOrder { get; set; }

        /// <summary>
        /// Occurs when the default sort order has changed.
        /// </summary>
        event EventHandler DefaultSortOrderChanged;
    }
}
