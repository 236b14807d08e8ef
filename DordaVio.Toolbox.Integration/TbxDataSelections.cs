/*
 * Wraps a native collection of data selections and hands out managed DataSelection wrappers for
 * its items. Wrappers are created on first request, either by index or by matching a native
 * selection object, and are cached per native object so the same item keeps returning the same
 * wrapper. MarkDirty rebuilds that cache against the current native list and drops wrappers for
 * items no longer listed. Dispose releases the native collection, after which Count reports zero.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration
{
    internal sealed class TbxDataSelections : DataSelections
    {
        /// <summary>
        /// Native collection that every query reads from; null after Dispose.
        /// </summary>
        ITbxDataSelections m_nativeDataSelections;
        /// <summary>
        /// Cache from native selection object to its wrapper; an item is added once, when it is
        /// first wrapped by the indexer or by TryGetDataSelectionForInterface.
        /// </summary>
        Dictionary<ITbxDataSelection, DataSelection> m_dataSelections = new Dictionary<ITbxDataSelection, DataSelection>();
        /// <summary>
        /// Parent task handed to every wrapper this collection creates.
        /// </summary>
        DordaVio.DataAnalysis.Task m_task;

        internal TbxDataSelections(
            DordaVio.DataAnalysis.Task parent,
            ITbxDataSelections dataSelections)
        {
            m_nativeDataSelections = dataSelections;
            m_task = parent;
        }

        /// <summary>
        /// Releases the native runtime-callable wrapper whether or not disposing is true, so the
        /// release also runs from the finalizer; base.Dispose sits in finally so base cleanup runs
        /// even if the release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (m_nativeDataSelections != null)
                {
                    using (new PreventReentrancy())
                    {
                        if (Marshal.IsComObject(m_nativeDataSelections))
                        {
                            Marshal.ReleaseComObject(m_nativeDataSelections);
                        }
                    }

                    m_nativeDataSelections = null;
                }
                    
                m_task = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        ~TbxDataSelections()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Returns 0 once the native collection has been released; the result code of get_Count is
        /// not checked.
        /// </summary>
        public override int Count
        {
            get
            {
                int count = 0;

                if (m_nativeDataSelections != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeDataSelections.get_Count(out count);
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Public index is zero-based but the native collection is one-based, so index 0 reads
        /// native item 1; returns null when index is not below Count or the native call does not
        /// return S_OK.
        /// </summary>
        public override DataSelection this[int index]
        {
            get 
            {
                DataSelection dataSelection = null;

                if (this.Count > index)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection nativeDataSelection;
                        if (m_nativeDataSelections.get_Item(index + 1, out nativeDataSelection) == HResults.S_OK)
                        {
                            // An existing cached wrapper is reused, so repeated reads of one item
                            // give the same instance.
                            if (!m_dataSelections.TryGetValue(nativeDataSelection, out dataSelection))
                            {
                                dataSelection = TbxDataSelection.GetWrapper(
                                    m_task,
                                    nativeDataSelection);
                                m_dataSelections.Add(nativeDataSelection, dataSelection);
                            }
                        }
                    }
                }

                return dataSelection;
            }
        }

        /// <summary>
        /// A cache hit returns true at once; otherwise the native list is scanned for the same
        /// object and a new wrapper is built and cached; false with a null result when nothing
        /// matches or the collection is released.
        /// </summary>
        internal bool TryGetDataSelectionForInterface(ITbxDataSelection nativeDataSelection, out DataSelection dataSelection)
        {
            bool result = true;

            if (!m_dataSelections.TryGetValue(nativeDataSelection, out dataSelection))
            {
                result = false;
                dataSelection = null;
                if (m_nativeDataSelections != null)
                {
                    using (new PreventReentrancy())
                    {
                        int count = 0;
                        m_nativeDataSelections.get_Count(out count);
                        for (int i = 1; i <= count; i++)
                        {
                            ITbxDataSelection itemDataSelection;
                            // Matches by object identity with ReferenceEquals, not by Equals.
                            if (m_nativeDataSelections.get_Item(i, out itemDataSelection) == HResults.S_OK
                                && object.ReferenceEquals(itemDataSelection, nativeDataSelection))
                            {
                                dataSelection = TbxDataSelection.GetWrapper(
                                    m_task,
                                    itemDataSelection);
                                m_dataSelections.Add(itemDataSelection, dataSelection);
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the cache from the native list as it is now. Example: cache holds A and B,
        /// native now lists A and C; the new cache keeps only A, B's wrapper is dropped, and C is
        /// wrapped only when next requested.
        /// </summary>
        internal void MarkDirty()
        {
            if (m_nativeDataSelections != null)
            {
                using (new PreventReentrancy())
                {
                    int count = 0;
                    m_nativeDataSelections.get_Count(out count);
                    // The old cache is held aside and a fresh one swapped in before the scan, so
                    // only items still listed are carried over.
                    var dataSelections = m_dataSelections;
                    m_dataSelections = new Dictionary<ITbxDataSelection, DataSelection>();
                    for (int i = 1; i <= count; i++)
                    {
                        ITbxDataSelection itemDataSelection;
                        DataSelection dataSelection;
                        if (m_nativeDataSelections.get_Item(i, out itemDataSelection) == HResults.S_OK
                            && dataSelections.TryGetValue(itemDataSelection, out dataSelection))
                        {
                            m_dataSelections.Add(itemDataSelection, dataSelection);
                            dataSelections[itemDataSelection] = null;
                        }
                    }
                }
            }
        }
    }
}
