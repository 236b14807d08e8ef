using System;
using System.Collections.Generic;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Exposes basic ordering properties.
    /// </summary>
    /// <typeparam name="TKey">The key in the ordering.</typeparam>
    public interface IOrdering<TKey> : IReadOnlyList<TKey>
        where TKey : IComparable<TKey>, IEquatable<TKey>
    {
        /// <summary>
        /// Performs move on the ordering.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="newIndex">The new index.</param>
        bool Move(TKey key, int newIndex);

        /// <summary>
        /// Occurs when the Order has changed.
        /// </summary>
        event EventHandler OrderChanged;
    }
}
