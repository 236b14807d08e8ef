/*
 * Presents the items held by XPathFilteredCollectionBase as a Windows Forms IBindingList that can
 * be read, searched and sorted but not grown or shrunk by callers. The item list stays null until
 * the base calls OnCreateItems, so each accessor that reads it first calls GetItems(false). Later
 * base callbacks add, remove or update items, re-sort through CompareItems and raise ListChanged.
 * Structural edits through IList throw NotSupportedException, while item properties stay editable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;

namespace DordaVio.Xml
{
    internal class XPathFilteredList<TValue> : XPathFilteredCollectionBase<TValue>, IBindingList, IFilteredList<TValue> where TValue : class
    {
        /// <summary>
        /// Null until OnCreateItems runs; HaveItems reports this to the base.
        /// </summary>
        private List<TValue> m_items;
        /// <summary>
        /// Null means no sort is applied and CompareItems falls back to the base ordering.
        /// </summary>
        private PropertyDescriptor m_sortProperty;
        private ListSortDirection m_sortDirection;

        internal XPathFilteredList(XPathReaderWriterFactory factory, XPathNavigator navigator)
            : base(factory, navigator)
        {
        }

        /* IBindingList */

        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        object IBindingList.AddNew()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Items may be edited in place, but AllowNew and AllowRemove are false and the matching
        /// calls throw.
        /// </summary>
        bool IBindingList.AllowEdit
        {
            get { return true; }
        }

        bool IBindingList.AllowNew
        {
            get { return false; }
        }

        bool IBindingList.AllowRemove
        {
            get { return false; }
        }

        /// <summary>
        /// Stores the sort before loading, then re-sorts and raises a Reset so bound controls
        /// redraw in full.
        /// </summary>
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            m_sortProperty = property;
            m_sortDirection = direction;

            GetItems(false);
            OnSort();
            OnItemsChanged();
        }

        /// <summary>
        /// Linear scan comparing each item's property value with object.Equals; returns the first
        /// matching index or -1. The key's type must equal or derive from the property type, so an
        /// int key against a long property throws ArgumentException rather than converting.
        /// </summary>
        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            GetItems(false);

            int index = -1;

            Type type1 = property.PropertyType;
            Type type2 = key.GetType();

            if (type2 == type1 || type2.IsSubclassOf(type1))
            {
                for (int i = 0; i < m_items.Count; i++)
                {
                    TValue item = m_items[i];

                    object candidate = property.GetValue(item);
                    if (object.Equals(candidate, key))
                    {
                        index = i;
                        break;
                    }
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Key must be of type {0}", typeof(TValue).Name), "key");
            }

            return index;
        }

        bool IBindingList.IsSorted
        {
            get { return (m_sortProperty != null); }
        }

        /// <summary>
        /// Handlers go into a private event so the base callbacks below can raise it.
        /// </summary>
        event ListChangedEventHandler IBindingList.ListChanged
        {
            add { m_listChanged += value; }
            remove { m_listChanged -= value; }
        }
        private event ListChangedEventHandler m_listChanged;

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clearing the property makes CompareItems use the base comparison; the list is then
        /// re-sorted and reset.
        /// </summary>
        void IBindingList.RemoveSort()
        {
            m_sortProperty = null;

            GetItems(false);
            OnSort();
            OnItemsChanged();

        }

        ListSortDirection IBindingList.SortDirection
        {
            get { return m_sortDirection; }
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get { return m_sortProperty; }
        }

        bool IBindingList.SupportsChangeNotification
        {
            get { return true; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return false; }
        }

        bool IBindingList.SupportsSorting
        {
            get { return true; }
        }


        /* IList */

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Clear()
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            GetItems(false);

            bool contains;
            // A null value fails the type test and raises ArgumentException rather than returning
            // false.
            if (value is TValue)
            {
                contains = ((IList)m_items).Contains(value);
            }
            else
            {
                throw new ArgumentException(string.Format("value must be of type {0}", typeof(TValue).Name), "value");
            }

            return contains;
        }

        int IList.IndexOf(object value)
        {
            GetItems(false);

            int index = -1;
            if (value is TValue)
            {
                index = m_items.IndexOf((TValue)value);
            }
            else
            {
                throw new ArgumentException(string.Format("value must be of type {0}", typeof(TValue).Name), "value");
            }

            return index;
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fixed size but not read-only: the count changes only through base callbacks, while items
        /// stay editable.
        /// </summary>
        bool IList.IsFixedSize
        {
            get { return true; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        object IList.this[int index]
        {
            get
            {
                GetItems(false);

                return m_items[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }


        /* ICollection */

        void ICollection.CopyTo(Array array, int index)
        {
            GetItems(false);

            ((ICollection)m_items).CopyTo(array, index);
        }

        int ICollection.Count
        {
            get
            {
                GetItems(false);

                return ((ICollection)m_items).Count;
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                GetItems(false);

                return ((ICollection)m_items).IsSynchronized;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                GetItems(false);

                return ((ICollection)m_items).SyncRoot;
            }
        }

        /* IEnumerable */

        IEnumerator IEnumerable.GetEnumerator()
        {
            GetItems(false);

            return ((IEnumerable)m_items).GetEnumerator();
        }

        /* XPathFilteredCollectionBase */

        protected override bool HaveItems
        {
            get { return (m_items != null); }
        }

        /// <summary>
        /// Items already present by Equals are skipped, so repeated notifications add no
        /// duplicates; new items are appended, hence the re-sort.
        /// </summary>
        protected override void OnAddItems(IList<TValue> items)
        {
            foreach (TValue item in items)
            {
                if (!m_items.Contains(item))
                {
                    m_items.Add(item);
                }
            }

            OnSort();
            OnItemsChanged();
        }

        /// <summary>
        /// Removal keeps the remaining items in order, so no re-sort is needed before the Reset.
        /// </summary>
        protected override void OnRemoveItems(IList<TValue> items)
        {
            foreach (TValue item in items)
            {
                if (m_items.Contains(item))
                {
                    m_items.Remove(item);
                }
            }

            OnItemsChanged();
        }

        /// <summary>
        /// Copies the supplied items into a new list, so later changes to the argument do not reach
        /// this one; with notifyItemsChanged false no event is raised.
        /// </summary>
        protected override void OnCreateItems(IList<TValue> items, bool notifyItemsChanged)
        {
            m_items = new List<TValue>(items);
            OnSort();
            if (notifyItemsChanged)
            {
                OnItemsChanged();
            }
        }

        /// <summary>
        /// Compares positions before and after re-sorting: an edited item that stays at index 3
        /// gives ItemChanged for 3, while one the edit moves to 0 gives a Reset because other
        /// indexes shifted.
        /// </summary>
        protected override void OnItemChange(TValue item, NodeChangedEventArgs e)
        {
            int oldIndex = m_items.IndexOf(item);
            OnSort();
            if (m_listChanged != null)
            {
                int newIndex = m_items.IndexOf(item);
                if (oldIndex == newIndex)
                {
                    m_listChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, newIndex));
                }
                else
                {
                    m_listChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
                }
            }
        }

        /// <summary>
        /// With a sort property, null values order before non-null ones (null against 5 gives -1),
        /// other values compare through IComparable, and non-comparable values count as equal.
        /// </summary>
        protected override int CompareItems(TValue a, TValue b)
        {
            int result = 0;

            if (m_sortProperty == null)
            {
                result = base.CompareItems(a, b);
            }
            else
            {
                object valueA = m_sortProperty.GetValue(a);
                object valueB = m_sortProperty.GetValue(b);

                if (valueA == null &&
                    valueB == null)
                {
                    result = 0;
                }
                else if (valueA == null)
                {
                    result = -1;
                }
                else if (valueB == null)
                {
                    result = 1;
                }
                else if (valueA is IComparable)
                {
                    result = ((IComparable)valueA).CompareTo(valueB);
                    // Only the IComparable result is negated, so nulls stay first in descending
                    // order too.
                    if (m_sortDirection == ListSortDirection.Descending)
                    {
                        result *= -1;
                    }
                }
            }

            return result;
        }

        private void OnItemsChanged()
        {
            if (m_listChanged != null)
            {
                m_listChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        // private utility

        private void OnSort()
        {
            // List.Sort is not stable, so items that compare equal may change relative order on
            // each re-sort.
            m_items.Sort(CompareItems);
        }
    }
}
