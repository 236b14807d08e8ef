using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Represents a collection of keys where a representation order is maintained in addition to
  /// any underlying (system-defined) sorting.</summary>
  /// <typeparam name="T">The key type.</typeparam>
  public interface IOrdering<T>: IList<T> {
    /// <summary>Gets or sets the default sort order.</summary>
    SortOrder DefaultSortOrder { get; set; }

    /// <summary>Occurs when the <see cref="DefaultSortOrder"/> value changes.</summary>
    event EventHandler DefaultSortOrderChanged;

    /// <summary>Occurs when the order changes.</summary>
    event EventHandler OrderChanged;

    /// <summary>Moves the the specified key to the specified index.</summary>
    /// <returns><c>true</c> if the value changed; otherwise <c>false</c>.</returns>
    /// <remarks>This method does not modify the underlying <see cref="DefaultSortOrder"/> value.</remarks>
    bool Move(T key, int newIndex);

    /// <summary>Adds keys to the collection.</summary>
    void LoadKeys(IEnumerable<T> keys);

    /// <summary>Synchronizes the values in the collection with the specified sequence.</summary>
    void SyncWithFlatList(IEnumerable<T> flatList);
  }

}
