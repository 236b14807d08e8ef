using System;
using DordaVio.DataAnalysis;
namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An interface that describes a display that has a data source in terms of an ADM and Task
    /// </summary>
    public interface ITaskSource : ISource
    {
        /// <summary>
        /// Gets the task.
        /// </summary>
        Task Task { get; }

        /// <summary>
        /// Occurs when the display's task has changed.
        /// </summary>
        event EventHandler TaskChanged;
    }
}
