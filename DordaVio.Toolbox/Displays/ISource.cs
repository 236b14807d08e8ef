using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An interface that describes a display that has a source represented by an ADM object.
    /// </summary>
    public interface ISource
    {
        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>The source.</value>
        ADM Source { get; }

        /// <summary>
        /// Occurs when the display's data source has been modified.
        /// </summary>
        event EventHandler SourceChanged;
    }
}
