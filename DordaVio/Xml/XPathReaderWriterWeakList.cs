/*
 * Holds reader-writer objects in one of two modes: unfrozen, where entries are weak references and
 * may vanish when the garbage collector reclaims them, and frozen, where Freeze copies the live
 * ones into a strong list that keeps them alive. Every member checks m_freezedList to pick the
 * store in use, so exactly one of the two lists holds entries at a time. Freeze and Unfreeze must
 * alternate; calling either twice throws. Collect only works unfrozen and prunes entries whose
 * objects were reclaimed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DordaVio.Xml
{
    /// <summary>
    /// WeakList with Freeze/UnFreeze in which weak references will not be collected
    /// </summary>
    internal class XPathReaderWriterWeakList : IEnumerable<IXPathReaderWriter>
    {
        /// <summary>
        /// Weak list where elements have not been freezed
        /// </summary>
        private readonly List<WeakReference> m_readerWriters = new List<WeakReference>();

        /// <summary>
        /// Synchronization lock
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// When the weak list is freezed, all elements are stored in a regular List
        /// </summary>
        private List<IXPathReaderWriter> m_freezedList;

        /// <summary>
        /// Add
        /// </summary>
        public void Add(IXPathReaderWriter readerWriter)
        {
            // Adds are taken in either mode; unfrozen the list does not keep the object alive.
            lock (m_lock)
            {
                // Null m_freezedList means the unfrozen, weak-reference mode.
                if (m_freezedList == null)
                {
                    WeakReference weakReference = new WeakReference(readerWriter);
                    m_readerWriters.Add(weakReference);
                }
                else
                {
                    // Frozen, the object is held strongly and survives until Unfreeze returns the
                    // list to weak references.
                    m_freezedList.Add(readerWriter);
                }
            }
        }

        /// <summary>
        /// Removes only the first entry found; matching is by reference when unfrozen and by
        /// List.Remove, which uses Equals, when frozen.
        /// </summary>
        public void Remove(IXPathReaderWriter readerWriter)
        {
            lock (m_lock)
            {
                if (m_freezedList == null)
                {
                    for (int i = 0; i < m_readerWriters.Count; ++i)
                    {
                        // Compares the live target by identity, so a reclaimed entry (Target null)
                        // matches only when null is passed.
                        if (object.ReferenceEquals(m_readerWriters[i].Target, readerWriter))
                        {
                            m_readerWriters.RemoveAt(i);
                            break;
                        }
                    }
                }
                else
                {
                    // List.Remove returns false when absent; that result is ignored, so removing
                    // an unknown object does nothing.
                    m_freezedList.Remove(readerWriter);
                }
            }
        }

        /// <summary>
        /// Reports whether the object is held, using identity when unfrozen and Equals via
        /// List.Contains when frozen.
        /// </summary>
        public bool Contains(IXPathReaderWriter readerWriter)
        {
            lock (m_lock)
            {
                bool contains = false;
                if (m_freezedList == null)
                {
                    for (int i = 0; i < m_readerWriters.Count; ++i)
                    {
                        if (object.ReferenceEquals(m_readerWriters[i].Target, readerWriter))
                        {
                            contains = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Frozen mode holds no weak references, so the strong list answers directly.
                    contains = m_freezedList.Contains(readerWriter);
                }
                return contains;
            }
        }

        /// <summary>
        /// Drops entries whose objects were reclaimed; only valid unfrozen.
        /// </summary>
        public void Collect()
        {
            lock (m_lock)
            {
                if (m_freezedList == null)
                {
                    // Walks from the end so RemoveAt does not shift entries not yet visited.
                    for (int i = m_readerWriters.Count - 1; i >= 0; --i)
                    {
                        if (m_readerWriters[i].Target == null)
                        {
                            m_readerWriters.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    // The frozen list holds strong references, so nothing in it can have been
                    // reclaimed.
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Unfrozen, the count includes entries whose objects were reclaimed until Collect removes
        /// them.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                if (m_freezedList == null)
                {
                    count = m_readerWriters.Count;
                }
                else
                {
                    count = m_freezedList.Count;
                }
                return count;
            }
        }

        /// <summary>
        /// Unfrozen, the result is null when the entry's object was reclaimed, and indices count
        /// those entries too.
        /// </summary>
        public IXPathReaderWriter this[int index]
        {
            get
            {
                IXPathReaderWriter readerWriter;
                if (m_freezedList == null)
                {
                    readerWriter = (IXPathReaderWriter)m_readerWriters[index].Target;
                }
                else
                {
                    readerWriter = m_freezedList[index];
                }
                return readerWriter;
            }
        }

        /// <summary>
        /// After freezing a weak list, items are no longer weak referenced.
        /// Iterations operations are faster. Remove operations are faster.
        /// Elements can no longer be added to the weak list.
        /// </summary>
        public void Freeze()
        {
            // Freezing an already frozen list is refused, so the strong list is never replaced
            // while in use.
            if (m_freezedList != null)
            {
                throw new InvalidOperationException();
            }

            lock (m_lock)
            {
                // Copies only live targets, so entries reclaimed before this point are dropped,
                // e.g. three weak entries with one reclaimed give a frozen list of two.
                m_freezedList = new List<IXPathReaderWriter>();
                foreach (WeakReference weakReference in m_readerWriters)
                {
                    IXPathReaderWriter readerWriter = weakReference.Target as IXPathReaderWriter;
                    // The 'as' cast yields null for a reclaimed target, so those are skipped.
                    if (readerWriter != null)
                    {
                        m_freezedList.Add(readerWriter);
                    }
                }
                // Cleared so only the frozen list holds entries while frozen.
                m_readerWriters.Clear();
            }
        }

        /// <summary>
        /// Elements can be added again and they are weak referenced
        /// </summary>
        public void Unfreeze()
        {
            // Unfreeze without a prior Freeze is refused.
            if (m_freezedList == null)
            {
                throw new InvalidOperationException();
            }

            lock (m_lock)
            {
                foreach (IXPathReaderWriter readerWriter in m_freezedList)
                {
                    // Each object becomes a new weak reference, so the list no longer keeps it
                    // alive after this call.
                    m_readerWriters.Add(new WeakReference(readerWriter));
                }
                // Setting this to null is what switches every member back to the weak-reference
                // store.
                m_freezedList = null;
            }
        }

        #region IEnumerable<IXPathReaderWriter> Members

        /// <summary>
        /// Because the iterator body is inside lock, the lock is taken when enumeration starts and
        /// held until it ends or the enumerator is disposed.
        /// </summary>
        public IEnumerator<IXPathReaderWriter> GetEnumerator()
        {
            lock (m_lock)
            {
                if (m_freezedList == null)
                {
                    // Copy to be thread safe
                    List<WeakReference> copy = new List<WeakReference>();
                    foreach (WeakReference weakReference in m_readerWriters)
                    {
                        copy.Add(weakReference);
                    }

                    foreach (WeakReference weakReference in copy)
                    {
                        if (weakReference.Target != null)
                        {
                            yield return (IXPathReaderWriter)weakReference.Target;
                        }
                    }
                }
                else
                {
                    foreach (IXPathReaderWriter readerWriter in m_freezedList)
                    {
                        yield return readerWriter;
                    }
                }
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Non-generic enumeration yields the same items but walks m_readerWriters directly instead
        /// of a copy.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (m_lock)
            {
                if (m_freezedList == null)
                {
                    foreach (WeakReference weakReference in m_readerWriters)
                    {
                        if (weakReference.Target != null)
                        {
                            yield return (IXPathReaderWriter)weakReference.Target;
                        }
                    }
                }
                else
                {
                    foreach (IXPathReaderWriter readerWriter in m_freezedList)
                    {
                        yield return readerWriter;
                    }
                }
            }
        }

        #endregion
    }
}
