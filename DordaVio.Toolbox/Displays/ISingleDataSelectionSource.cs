using System;
using DordaVio.DataAnalysis;
namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An interface that describes the basic toolbox plot display's data source in terms of a DataSelection
    /// object, which is used a lot in the Toolbox applications.
    /// </summary>
    public interface ISingleDataSelectionSource : ITaskSource
    {
        /// <summary>
        /// Gets the data selection.
        /// </summary>
        DataSelection DataSelection { get; }

        /// <summary>
        /// Occurs when the plot display's data selection has been modified.
        /// </summary>
        event EventHandler DataSelectionChanged;
    }
}
