/*
 * Presents a native name list as a generic IList<T>. Each stored string is turned into T by
 * fromName on read, and back into a string by toName on add. Every member goes to the native
 * object on each call, inside a PreventReentrancy scope, and nothing is cached. Whether m_dynNames
 * is set decides two things: which interface Count and the indexer query, and whether the mutating
 * members run or throw NotSupportedException. The four sealed subclasses only fix T and the two
 * conversions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Displays.Integration
{
    /// <summary>
    /// A live list over a native 1-based name list (the channels or events a native display
    /// shows or selects). Reads go to the host every time. Over ITbxDataNames the list is read
    /// only; over ITbxDynDataNames it also adds and removes. Dispose releases the native list.
    /// </summary>
    internal class TbxDataNames<T> : IList<T>, IDisposable
    {
        private ITbxDataNames m_names;
        /// <summary>
        /// Same object as m_names when built over ITbxDynDataNames, otherwise null; a non-null
        /// value is what makes IsReadOnly false and lets Add, Remove and Clear run.
        /// </summary>
        private ITbxDynDataNames m_dynNames;
        /// <summary>
        /// Conversions between native names and T; toName is used only by Add, so read-only lists
        /// never call it.
        /// </summary>
        private readonly Func<string, T> m_fromName;
        private readonly Func<T, string> m_toName;

        internal TbxDataNames(ITbxDataNames names, Func<string, T> fromName, Func<T, string> toName)
        {
            m_names = names;
            m_fromName = fromName;
            m_toName = toName;
        }

        internal TbxDataNames(ITbxDynDataNames names, Func<string, T> fromName, Func<T, string> toName)
            : this((ITbxDataNames)names, fromName, toName)
        {
            m_dynNames = names;
        }

        /// <summary>
        /// Runs only when Dispose was not called, so the native list is still released when the
        /// wrapper is collected.
        /// </summary>
        ~TbxDataNames()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so both paths release and null the fields; a second
        /// call finds m_names null and does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_names != null)
            {
                using (new PreventReentrancy())
                {
                    // ReleaseComObject only applies to runtime-callable wrappers, so a managed
                    // implementation is just dropped.
                    if (Marshal.IsComObject(m_names))
                    {
                        Marshal.ReleaseComObject(m_names);
                    }
                }
                m_names = null;
                m_dynNames = null;
            }
        }

        public int Count
        {
            get
            {
                // After Dispose m_names is null, so Count is 0 and enumeration, CopyTo and IndexOf
                // do nothing.
                int count = 0;
                if (m_names != null)
                {
                    using (new PreventReentrancy())
                    {
                        if (m_dynNames != null)
                        {
                            m_dynNames.get_Count(out count);
                        }
                        else
                        {
                            m_names.get_Count(out count);
                        }
                    }
                }
                return count;
            }
        }

        public bool IsReadOnly
        {
            get { return m_dynNames == null; }
        }

        /// <summary>
        /// The index is 0-based; the native list is asked for index + 1.
        /// </summary>
        public T this[int index]
        {
            get
            {
                // Count asks the native list too, so each indexed read makes two native calls.
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                string name = null;
                using (new PreventReentrancy())
                {
                    // The native list is 1-based, so index 2 of a three-name list asks for item 3.
                    uint hr = m_dynNames != null ? m_dynNames.Item(index + 1, out name) : m_names.Item(index + 1, out name);
                    // A failed HRESULT is reported as out of range as well, even when the index
                    // passed the Count check.
                    if (HResults.Failed(hr))
                    {
                        throw new ArgumentOutOfRangeException("index");
                    }
                }
                return m_fromName(name);
            }
            set { throw new NotSupportedException(); }
        }

        public int IndexOf(T item)
        {
            int count = Count;
            // Linear scan that reads and converts every name back from the host, comparing with
            // the default comparer of T, so QuantifiedName matches follow that type's Equals.
            for (int i = 0; i < count; i++)
            {
                if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(this[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                // The array is not checked first; if it is too small, the assignment throws
                // partway through and the slots already written stay written.
                array[arrayIndex + i] = this[i];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Count is read once when enumeration starts; if the native list shrinks meanwhile,
            // the indexer's own check throws.
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            CheckDynamic();
            using (new PreventReentrancy())
            {
                // The item goes back through toName, so a channel is added by its ToString text.
                if (HResults.Failed(m_dynNames.Add(m_toName(item))))
                {
                    throw new ArgumentException("The name could not be added.", "item");
                }
            }
        }

        public void RemoveAt(int index)
        {
            CheckDynamic();
            using (new PreventReentrancy())
            {
                // Same 0-to-1-based shift as the indexer.
                if (HResults.Failed(m_dynNames.Remove(index + 1)))
                {
                    throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        public bool Remove(T item)
        {
            CheckDynamic();
            // Only the first match is removed.
            int index = IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
            }
            return index >= 0;
        }

        public void Clear()
        {
            CheckDynamic();
            // Removes from the last index down so no removal shifts an index still to come; with
            // three names it removes native items 3, 2, 1.
            for (int index = Count - 1; index >= 0; index--)
            {
                RemoveAt(index);
            }
        }

        public void Insert(int index, T item)
        {
            // Throws even when the list is writable.
            throw new NotSupportedException();
        }

        private void CheckDynamic()
        {
            if (m_dynNames == null)
            {
                throw new NotSupportedException("The list is read only.");
            }
        }
    }

    /// <summary>Channel names a native display shows (read only).</summary>
    internal sealed class TbxChannelDataNames : TbxDataNames<QuantifiedName>
    {
        /// <summary>
        /// Channel names are parsed into QuantifiedName on read and written back with ToString.
        /// </summary>
        internal TbxChannelDataNames(ITbxDataNames names)
            : base(names, name => new QuantifiedName(name), name => name.ToString())
        {
        }
    }

    /// <summary>Event names a native display shows (read only).</summary>
    internal sealed class TbxEventDataNames : TbxDataNames<string>
    {
        /// <summary>
        /// Event names pass through unchanged in both directions.
        /// </summary>
        internal TbxEventDataNames(ITbxDataNames names)
            : base(names, name => name, name => name)
        {
        }
    }

    /// <summary>Channel names a native display is configured with (editable).</summary>
    internal sealed class TbxDynamicChannelDataNames : TbxDataNames<QuantifiedName>
    {
        internal TbxDynamicChannelDataNames(ITbxDynDataNames names)
            : base(names, name => new QuantifiedName(name), name => name.ToString())
        {
        }
    }

    /// <summary>Event names a native display is configured with (editable).</summary>
    internal sealed class TbxDynamicEventDataNames : TbxDataNames<string>
    {
        internal TbxDynamicEventDataNames(ITbxDynDataNames names)
            : base(names, name => name, name => name)
        {
        }
    }
}
