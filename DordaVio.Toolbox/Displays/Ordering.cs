using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Represents a collection keys where a representation order is maintained in addition to
  /// the underlying (system-defined) sorting. Derived classes need only define methods for obtaining
  /// a key for a given element and comparing the order between two elements.</summary>
  /// <typeparam name="TKey">The key type.</typeparam>
  /// <typeparam name="TEntry">The element type.</typeparam>
  public abstract class Ordering<TKey,TEntry>: IOrdering<TKey>, IReadOnlyList<TKey>, IDefaultOrdering where TKey: IComparable<TKey>, IEquatable<TKey> {
    /// <summary>
    /// The first m_groupEntryCount entries form a leading block that sorting and sorted inserts
    /// leave alone; only the entries after it are sorted.
    /// </summary>
    private List<TEntry> m_entries = new List<TEntry>();
    private int m_groupEntryCount = 0;
    private SortOrder m_defaultSortOrder;
    /// <summary>
    /// The comparer compares keys, so sorting and inserting keep the same order as long as LessThan
    /// agrees with TKey.CompareTo.
    /// </summary>
    private readonly EntryComparer m_comparer;

    /// <summary>Initializes a new instance of the <see cref="Ordering{TKey,TEntry}"/> class.</summary>
    protected Ordering() {
      m_comparer = new EntryComparer(this);
    }

    /// <summary>Gets a value that indicates whether the collection is read-only.</summary>
    /// <value>This value is always <c>false</c>.</value>
    public bool IsReadOnly {
      get {
        return false;
      }
    }

    /// <summary>Gets or sets the element at the specified index.</summary>
    public TKey this[int index] {
      get {
        return GetKey(m_entries[index]);
      }
      set {
        // Assigning by index is refused because it would bypass entry creation and clean-up.
        throw new NotSupportedException();
      }
    }

    /// <summary>Gets the number of elements contained in the collection.</summary>
    public int Count {
      get {
        return m_entries.Count;
      }
    }

    /// <summary>Gets an enumerator that iterates through the collection.</summary>
    public IEnumerator<TKey> GetEnumerator() {
      // The keys are computed lazily while enumerating, so changing the collection during
      // enumeration makes the underlying List enumerator throw.
      return m_entries.Select(e => GetKey(e)).GetEnumerator();
    }

    /// <inheritdoc cref="GetEnumerator"/>
    IEnumerator IEnumerable.GetEnumerator() {
      return m_entries.Select(e => GetKey(e)).GetEnumerator();
    }

    /// <summary>Gets the set of entries.</summary>
    public IEnumerable<TEntry> Entries {
      get {
        // The live list is returned, so callers see later changes and can cast it back to a list.
        return m_entries;
      }
    }

    /// <summary>Occurs when the order changes.</summary>
    public event EventHandler OrderChanged;

    /// <summary>Raises the <see cref="OrderChanged"/> event.</summary>
    protected virtual void OnOrderChanged() {
      if(OrderChanged != null) {
        OrderChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the default sort order.</summary>
    public SortOrder DefaultSortOrder {
      get {
        return m_defaultSortOrder;
      }
      set {
        if(value != m_defaultSortOrder) {
          m_defaultSortOrder = value;

          OnDefaultSortOrderChanged();
        }

        // Assigning the current value still re-sorts and raises OrderChanged, which throws away
        // any manual Move order.
        if(m_defaultSortOrder == SortOrder.Ascending)
          m_entries.Sort(m_groupEntryCount, m_entries.Count-m_groupEntryCount, m_comparer);
        else {
          // Descending sorts ascending and then reverses, so entries with equal keys end up in
          // reverse order.
          m_entries.Sort(m_groupEntryCount, m_entries.Count-m_groupEntryCount, m_comparer);
          m_entries.Reverse(m_groupEntryCount, m_entries.Count-m_groupEntryCount);
        }

        OnOrderChanged();
      }
    }

    /// <summary>Occurs when the <see cref="DefaultSortOrder"/> value changes.</summary>
    public event EventHandler DefaultSortOrderChanged;

    /// <summary>Raises the <see cref="DefaultSortOrderChanged"/> event.</summary>
    private void OnDefaultSortOrderChanged() {
      if(DefaultSortOrderChanged != null) {
        DefaultSortOrderChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>Moves the the specified key to the specified index.</summary>
    /// <param name="key">The key.</param>
    /// <returns><c>true</c> if the value changed; otherwise <c>false</c>.</returns>
    /// <remarks>This method does not modify the underlying <see cref="DefaultSortOrder"/> value.</remarks>
    /// <exception cref="ArgumentNullException"><paramref name="key"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentException">The value of <paramref name="key"/> was not found in this collection.</exception>
    /// <exception cref="ArgumentOutOfRangeException">The value of <paramref name="newIndex"/> is less than zero
    /// or is greater than or equal to <see cref="Count"/>.</exception>
    public bool Move(TKey key, int newIndex) {
      if(key == null)
        throw new ArgumentNullException("key");

      // IndexOf throws on nothing, so a missing key shows up as -1 and is turned into an
      // ArgumentException.
      int index = IndexOf(key);
      if(index == -1)
        throw new ArgumentException("key");

      if(newIndex < 0 || newIndex >= m_entries.Count)
        throw new ArgumentOutOfRangeException("newIndex");

      bool result = false;
      if(index != newIndex) {
        TEntry entry = m_entries[index];

        // After RemoveAt the entries shift down, and inserting at newIndex leaves the entry at
        // exactly newIndex. Moving index 1 to 3 in A,B,C,D gives A,C,D,B.
        m_entries.RemoveAt(index);
        m_entries.Insert(newIndex, entry);

        OnOrderChanged();

        result = true;
      }

      return result;
    }

    /// <summary>Removes all keys.</summary>
    public void Clear() {
      if(m_entries.Any()) {
        // Entries are disposed before the list is cleared, so the collection owns the disposable
        // entries it creates.
        foreach(TEntry entry in m_entries) {
          CleanUpEntry(entry);
        }

        m_entries.Clear();
        m_groupEntryCount = 0;

        OnOrderChanged();
      }
    }

    /// <summary>Adds a key.</summary>
    /// <param name="key">The key.</param>
    /// <exception cref="ArgumentNullException"><paramref name="key"/> is <c>null</c>.</exception>
    public void Add(TKey key) {
      if(key == null)
        throw new ArgumentNullException("key");

      // Add ignores any index the caller might expect and places the key at its sorted position
      // after the leading block; duplicates are not rejected.
      Add(key, true);
    }

    /// <summary>Inserts a key at the specified index.</summary>
    /// <param name="index">The index.</param>
    /// <param name="key">The key.</param>
    /// <exception cref="ArgumentOutOfRangeException">The value of <paramref name="index"/> is less than zero or is greater
    /// than <see cref="Count"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="key"/> is <c>null</c>.</exception>
    public void Insert(int index, TKey key) {
      if(index < 0 || index > m_entries.Count)
        throw new ArgumentOutOfRangeException("index");

      if(key == null)
        throw new ArgumentNullException("key");

      // Insert places the key at exactly the given index and does not sort it.
      TEntry entry = OnCreateEntry(key);
      Insert(index, entry, true);
    }

    /// <summary>Removes a key.</summary>
    /// <param name="key">The key.</param>
    /// <returns><c>true</c> if the key is removed; otherwise <c>false</c>.</returns>
    public bool Remove(TKey key) {
      bool result = false;

      TEntry entry = Find(key);
      // The null test treats a default entry as not found, so for a value-type TEntry a default
      // value can never be found or removed.
      if(entry != null) {
        result = true;

        CleanUpEntry(entry);
        m_entries.Remove(entry);

        OnOrderChanged();
      }

      return result;
    }

    /// <summary>Removes a key at the specified index.</summary>
    /// <param name="index">The index.</param>
    /// <exception cref="ArgumentOutOfRangeException">The value of <paramref name="index"/> is less than zero or
    /// is greater than the number of keys in the collection.</exception>
    public void RemoveAt(int index) {
      if(index < 0 || index >= m_entries.Count)
        throw new ArgumentOutOfRangeException("index");

      TEntry entry = m_entries[index];

      CleanUpEntry(entry);
      // Remove deletes the first equal entry, so with value-type entries a duplicate earlier in
      // the list may be removed in place of the one at index.
      m_entries.Remove(entry);

      // The leading block count is left unchanged, so removing from the block shifts its boundary
      // onto the entries that follow.
      OnOrderChanged();
    }

    /// <summary>Copies all of the keys to an array.</summary>
    /// <param name="array">The target array.</param>
    /// <param name="arrayIndex">The starting index in <paramref name="array"/> to copy the keys.</param>
    /// <exception cref="ArgumentNullException"><paramref name="array"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="arrayIndex"/> is less than zero.</exception>
    /// <exception cref="ArgumentException">The number of keys is greater than the available space from
    /// <paramref name="arrayIndex"/> to the end of <paramref name="array"/>.</exception>
    public void CopyTo(TKey[] array, int arrayIndex) {
      m_entries.Select(e => GetKey(e)).ToList().CopyTo(array, arrayIndex);
    }

    /// <summary>Gets the index of the specified key.</summary>
    /// <param name="key">The key.</param>
    /// <returns>The index if <paramref name="key"/> is found; otherwise -1.</returns>
    public int IndexOf(TKey key) {
      if(key != null) {
        int i = -1;
        // The search is linear, so IndexOf, Contains and Find cost O(n) each, and LoadKeys and
        // SyncWithFlatList take O(n²).
        foreach(TEntry candidate in m_entries) {
          i++;

          // Keys are matched by Equals, not by the comparer, so two keys that compare as 0 but are
          // not equal are both kept.
          if(key.Equals(GetKey(candidate)))
            return i;
        }
      }

      return -1;
    }

    /// <summary>Determines whether a key is contained in the collection.</summary>
    /// <param name="key">The key.</param>
    /// <returns><c>true</c> if <paramref name="key"/> is contained in the collection; otherwise <c>false</c>.</returns>
    public bool Contains(TKey key) {
      return Find(key) != null;
    }

    /// <summary>Adds keys to the collection.</summary>
    /// <param name="keys">The keys.</param>
    public void LoadKeys(IEnumerable<TKey> keys) {
      // Clear disposes the old entries and raises OrderChanged when it had entries, then the
      // reload raises it again.
      Clear();

      foreach(TKey key in keys) {
        // Duplicates in the input are skipped; keys keep the input order and are not sorted.
        if(Find(key) == null) {
          TEntry entry = OnCreateEntry(key);
          m_entries.Add(entry);
        }
      }

      OnOrderChanged();
    }

    /// <summary>Synchronizes the values in the collection with the specified sequence.</summary>
    /// <param name="flatList">The sequence to synchronize this collection with.</param>
    public void SyncWithFlatList(IEnumerable<TKey> flatList) {
      bool changed = false;

      List<TKey> updatedKeys = flatList.ToList();
      List<TEntry> removedEntries = new List<TEntry>();

      int index = 0;
      // Entries are only collected here and removed after the loop, because removing them inside
      // it would break the enumeration.
      foreach(TEntry entry in m_entries) {
        if(!updatedKeys.Contains(GetKey(entry))) {
          changed = true;

          removedEntries.Add(entry);

          if(index < m_groupEntryCount)
            m_groupEntryCount--;
        }
        index++;
      }

      foreach(TEntry entry in removedEntries) {
        CleanUpEntry(entry);
        m_entries.Remove(entry);
      }

      // New keys are placed in sorted order without an event per key; one OrderChanged follows at
      // the end.
      foreach(TKey key in updatedKeys) {
        if(Find(key) == null) {
          changed = true;
          Add(key, false);
        }
      }

      // The leading block is dropped after syncing, so every entry takes part in the next sort.
      m_groupEntryCount = 0;

      if(changed) {
        OnOrderChanged();
      }
    }

    /// <summary>Gets the key for the specified element.</summary>
    /// <param name="entry">The element.</param>
    /// <returns>The key.</returns>
    public abstract TKey GetKey(TEntry entry);

    /// <summary>
    /// Returns <c>true</c> if <paramref name="left"/> is ordered before <paramref name="right"/>; otherwise
    /// <c>false</c>.
    /// </summary>
    protected abstract bool LessThan(TEntry left, TEntry right);

    /// <summary>Creates a new entry for the specified key.</summary>
    protected abstract TEntry OnCreateEntry(TKey key);

    private void Add(TKey key, bool notify) {
      TEntry entry = OnCreateEntry(key);

      // The scan starts after the leading block, so a new key is never inserted inside it.
      int index = m_groupEntryCount;
      // The scan stops at the first entry the new key should come before, so a new key lands after
      // any entries with an equal key. Inserting 3 into 1,3,5 ascending gives 1,3,3,5.
      while(index < m_entries.Count) {
        // if ascending, insert the element prior to any element considered greater
        if(m_defaultSortOrder == SortOrder.Ascending && LessThan(entry, m_entries[index]))
          break;

        // otherwise, insert the element prior to the first element considered less
        if(m_defaultSortOrder != SortOrder.Ascending && LessThan(m_entries[index], entry))
          break;

        index++;
      }

      Insert(index, entry, notify);
    }

    private void Insert(int index, TEntry entry, bool notify) {
      m_entries.Insert(index, entry);

      if(notify)
        OnOrderChanged();
    }

    private TEntry Find(TKey key) {
      int index = IndexOf(key);
      // A missing key gives default(TEntry), which callers treat as not found.
      return index == -1 ? default(TEntry) : m_entries[index];
    }

    /// <summary>Performs any operations necessary for disposing a value.</summary>
    private void CleanUpEntry(TEntry entry) {
      // Only entries that implement IDisposable need clean-up; other entries are just dropped from
      // the list.
      IDisposable disposable = entry as IDisposable;
      if(disposable != null) {
        disposable.Dispose();
      }
    }

    /// <summary>Implements <see cref="IComparer{T}"/> for the underlying type.</summary>
    private class EntryComparer: IComparer<TEntry> {
      private readonly Ordering<TKey,TEntry> m_parent;

      /// <summary>Initializes a new instance of the <see cref="EntryComparer"/> class.</summary>
      public EntryComparer(Ordering<TKey,TEntry> parent) {
        m_parent = parent;
      }

      /// <summary>Compares two values.</summary>
      /// <param name="first">The first value.</param>
      /// <param name="second">The second value.</param>
      /// <returns> A signed integer that indicates the relative values of <paramref name="first"/> and <paramref name="second"/>.</returns>
      public int Compare(TEntry first, TEntry second) {
        int result = 0;

        // Null entries sort after non-null entries, and two nulls compare as equal.
        if(first != null && second != null) {
          result = m_parent.GetKey(first).CompareTo(m_parent.GetKey(second));
        }
        else if(first == null && second == null) {
          result = 0;
        }
        else if(first != null) {
          result = -1;
        }
        else {
          result = 1;
        }
        return result;
      }
    }
  }

}
