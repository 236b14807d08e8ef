using System;

namespace DordaVio
{
    /// <summary>
    /// FilterList provides predicate filtering.
    /// </summary>
    public interface IFilteredList<TValue>
    {
        /// <summary>
        /// The filter applied to the items. Any handling of a null predicate is left to the
        /// implementation.
        /// </summary>
        Predicate<TValue> Filter { get; set; }
    }
}
