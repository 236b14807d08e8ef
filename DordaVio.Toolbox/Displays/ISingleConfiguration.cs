using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An interface that describes the basic pallet of functionality
    /// for a single configuration (one type and one active representation
    /// at a time).
    /// </summary>
    /// <typeparam name="KeyNameType">The name type to use when accessing names.</typeparam>
    public interface ISingleConfiguration<KeyNameType>
    {
        /// <summary>
        /// Gets the limit.
        /// </summary>
        int Limit { get; }

        /// <summary>
        /// Gets the names.
        /// </summary>
        IList<KeyNameType> Names { get; }

        /// <summary>
        /// Gets the active name.
        /// </summary>
        KeyNameType Active { get; }

        /// <summary>
        /// Determines whether the specified key is displayed.
        /// </summary>
        /// <param name="key">The key.</param>
        bool IsDisplayed(KeyNameType key);

        /// <summary>
        /// Occurs when names or the state of a name listing has changed.
        /// </summary>
        event EventHandler NamesChanged;

        /// <summary>
        /// Occurs when the active name has changed.
        /// </summary>
        event EventHandler ActiveNameChanged;
    }
}
