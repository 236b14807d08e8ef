using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace DordaVio.Xml
{
    /// <summary>
    /// Implements a list of <see cref="Object"/>s read and written through a XPathReaderWriter.
    /// </summary>
    /// <typeparam name="T">The <see cref="Type"/> of the <see cref="Object"/> to create items with.</typeparam>
    public class XmlElementList<T>: IBindingListView, IBindingList, IList, ICollection, IEnumerable, ITypedList, ICloneable
    {
        /// <summary>
        /// Accepts filters of the form Name='value'. The value may hold spaces and parentheses, and
        /// Match finds the pattern anywhere in the filter string.
        /// </summary>
        private static readonly Regex s_equalFilterParser = new Regex(@"(?<Property>[\w]+)='(?<Value>[\S ()]+)'");
        /// <summary>
        /// Tried only after the equality pattern fails. Because the equality pattern is unanchored,
        /// a filter like A!='x' can still match it, with the '!' left out of the property group.
        /// </summary>
        private static readonly Regex s_notEqualFilterParser = new Regex(@"(?<Property>[\w]+)!='(?<Value>[\S ()]+)'");

        private string m_filter;
        private string m_filterAttribute;
        private string m_filterValue;
        private bool m_equalFilter;

        private readonly string m_elementName;
        private readonly string m_prefix;
        private XPathNavigator m_navigator;
        private readonly IXmlNamespaceResolver m_context;
        private List<T> m_list;

        private readonly XPathReaderWriterFactory m_readerWriterFactory;

        private PropertyDescriptor m_sortProperty;
        private ListSortDirection m_sortDirection;
        private bool m_isSorted;
        private bool m_sort;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlElementList&lt;T&gt;"/> class with the specified <see cref="XPathNavigator"/>.
        /// </summary>
        /// <param name="navigator"></param>
        /// <param name="readerWriterFactory"></param>
        /// <param name="context"></param>
        /// <exception cref="InvalidOperationException"><typeparamref name="T"/> doesn't implement an <see cref="XmlRootAttribute"/>. The item type must be declared with this attribute.</exception>
        public XmlElementList(XPathNavigator navigator, XPathReaderWriterFactory readerWriterFactory, IXmlNamespaceResolver context)
        {
            m_navigator = navigator;
            m_readerWriterFactory = readerWriterFactory;
            m_context = context;

            // The item type's XmlRoot attribute supplies the element name and namespace that every
            // selection is built from.
            object[] customAttributes = typeof(T).GetCustomAttributes(typeof(XmlRootAttribute), false);
            if ((customAttributes.Length == 1) && (customAttributes[0] is XmlRootAttribute))
            {
                XmlRootAttribute rootAttribute = (customAttributes[0] as XmlRootAttribute);
                m_elementName = rootAttribute.ElementName;
                // A prefix declared in the document takes precedence. Only when none is in scope
                // does the resolver passed to the constructor supply one.
                m_prefix = m_navigator.LookupPrefix(rootAttribute.Namespace);
                if (string.IsNullOrEmpty(m_prefix))
                {
                    m_prefix = m_context.LookupPrefix(rootAttribute.Namespace);
                }
            }
            else
            {
                throw new InvalidOperationException();
            }

            // The list is filled at once, so Count and the indexer work right after construction.
            UpdateList();
        }

        /// <summary>
        /// Ges or sets the xpath navigator.
        /// </summary>
        public XPathNavigator Navigator
        {
            get { return m_navigator; }
            set
            {
                m_navigator = value;
                // Moving to another navigator reselects every item and raises a Reset.
                UpdateList();
            }
        }

        /// <summary>
        /// Applies an advanced sort
        /// </summary>
        /// <param name="sorts"></param>
        /// <exception cref="NotSupportedException">The collection cannot be sorted.</exception>
        public void ApplySort(ListSortDescriptionCollection sorts)
        {
            throw new NotSupportedException();
        }

        public string Filter
        {
            get { return m_filter; }
            set 
            { 
                m_filter = value;
                // A filter that cannot be parsed is cleared and throws an ArgumentException, so an
                // invalid string is never kept.
                UpdateFilter();
            }
        }

        public void RemoveFilter()
        {
            ClearFilter();
            UpdateList();
        }

        public ListSortDescriptionCollection SortDescriptions
        {
            get { throw new NotSupportedException(); }
        }

        public bool SupportsAdvancedSorting
        {
            get { return false; }
        }

        public bool SupportsFiltering
        {
            get { return true; }
        }

        /// <summary>
        /// Adds the <see cref="PropertyDescriptor"/> to the indexes used for searching.
        /// </summary>
        /// <param name="property">The <see cref="PropertyDescriptor"/> to add to the indexes used for searching.</param>
        public void AddIndex(PropertyDescriptor property)
        {
        }

        /// <summary>
        /// Adds a new item to the list.
        /// </summary>
        /// <returns>The item that was added to the list.</returns>
        /// <exception cref="NotSupportedException">You cannot add new items to the list.</exception>
        public object AddNew()
        {
            throw new NotSupportedException();
        }

        public bool AllowEdit
        {
            get { return false; }
        }

        public bool AllowNew
        {
            get { return false; }
        }

        public bool AllowRemove
        {
            get { return false; }
        }

        /// <summary>
        /// Sorts the list based on a <see cref="PropertyDescriptor"/> and a <see cref="ListSortDirection"/>.
        /// </summary>
        /// <param name="property">The <see cref="PropertyDescriptor"/> to sort by.</param>
        /// <param name="direction">One of the <see cref="ListSortDirection"/> values.</param>
        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            m_sortProperty = property;
            m_sortDirection = direction;
            // The sort request is stored and reapplied after every later reload. IsSorted reports
            // whether the last reload was able to sort.
            m_sort = true;
            
            UpdateList();
        }


        /// <summary>
        /// Returns the index of the row that has the given <see cref="PropertyDescriptor"/>.
        /// </summary>
        /// <param name="property">The <see cref="PropertyDescriptor"/> to search on.</param>
        /// <param name="key">The value of the <paramref name="property"/> parameter to search for.</param>
        /// <returns>The index of the row that has the given <see cref="PropertyDescriptor"/>.</returns>
        public int Find(PropertyDescriptor property, object key)
        {
            int index = -1;
            for (int i = 0; i < m_list.Count; i++)
            {
                // Compares with key.Equals, so a null key throws. Returns the first match in the
                // current, possibly sorted, order, or -1 when nothing matches.
                if (key.Equals(property.GetValue(m_list[i])))
                {
                    index = i;
                    break;
                }
            }
            return index;
        } 


        /// <summary>
        /// Gets whether the items in the list are sorted.
        /// </summary>
        public bool IsSorted
        {
            get { return m_isSorted; }
        }

        /// <summary>
        /// Event when the list changes or an item in the list changes.
        /// </summary>
        public event ListChangedEventHandler ListChanged;

        /// <summary>
        /// Removes the <see cref="PropertyDescriptor"/> from the indexes used for searching.
        /// </summary>
        /// <param name="property">The <see cref="PropertyDescriptor"/> to remove from the indexes used for searching.</param>
        public void RemoveIndex(PropertyDescriptor property)
        {
        }

        /// <summary>
        /// Removes any sort applied with ApplySort.
        /// </summary>
        public void RemoveSort()
        {
            m_sort = false;
            m_sortProperty = null;

            UpdateList();
        }

        /// <summary>
        /// Gets the direction of the sort.
        /// </summary>
        public ListSortDirection SortDirection
        {
            get { return m_sortDirection; }
        }

        /// <summary>
        /// Gets the <see cref="PropertyDescriptor"/> that is being used for sorting.
        /// </summary>
        public PropertyDescriptor SortProperty
        {
            get { return m_sortProperty; }
        }

        /// <summary>
        /// Gets whether a <see cref="ListChanged"/> event is raised when the list changes or an item in the list changes.
        /// </summary>
        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether the list supports searching using the Find method.
        /// </summary>
        public bool SupportsSearching
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether the list supports sorting.
        /// </summary>
        public bool SupportsSorting
        {
            get { return true; }
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            // Throws a plain Exception rather than NotSupportedException, so callers that catch
            // only the latter will not handle it.
            throw new Exception("The method or operation is not implemented.");
        }

        public int IndexOf(object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize
        {
            get { return true; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public object this[int index]
        {
            get
            {
                return m_list[index];
            }
            set { throw new NotSupportedException("The list is readonly."); }
        }


        public void CopyTo(Array array, int index)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            // Null, because the list offers no object to lock on.
            get { return null; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        public object Clone()
        {
            // The clone gets its own navigator copy but shares the factory and namespace context
            // with this list.
            XmlElementList<T> l = new XmlElementList<T>(m_navigator.Clone(), m_readerWriterFactory, m_context);
            // Filter fields are copied directly instead of through the Filter setter, which avoids
            // reparsing the filter and an extra reload.
            l.m_filter = m_filter;
            l.m_filterAttribute = m_filterAttribute;
            l.m_filterValue = m_filterValue;
            l.m_equalFilter = m_equalFilter;
            if (IsSorted)
            {
                // ApplySort reloads the clone with the copied filter and sort. Otherwise the clone
                // reloads once with the filter alone.
                l.ApplySort(m_sortProperty, m_sortDirection);
            }
            else
            {
                l.UpdateList();
            }
            return l;
        }


        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // Columns are always the public properties of T, whatever list accessors are passed
            // in.
            return TypeDescriptor.GetProperties(typeof(T));
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return string.Empty;
        }

        /// <summary>
        /// Raises the <see cref="ListChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ListChangedEventArgs"/> that contains the event data.</param>
        protected virtual void OnListChanged(ListChangedEventArgs e)
        {
            if (ListChanged != null)
            {
                ListChanged(this, e);
            }
        }


        private void UpdateFilter()
        {
            if (!string.IsNullOrEmpty(m_filter))
            {
                m_filterAttribute = null;
                m_filterValue = null;
                Match match = GetFilterMatch();

                if (match.Success)
                {
                    Group propertyGroup = match.Groups["Property"];
                    Group valueGroup = match.Groups["Value"];

                    // Indexing Groups by name never returns null, so this check always passes. A
                    // group that did not match yields an empty string, which the checks below
                    // catch.
                    if ((propertyGroup != null) && (valueGroup != null))
                    {
                        string propertyName = propertyGroup.ToString();
                        PropertyInfo propertyInfo = typeof(T).GetProperty(propertyName);
                        if (propertyInfo != null)
                        {
                            // Only properties that map to an XML attribute can be filtered,
                            // because the filter becomes an XPath attribute test.
                            object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(XmlAttributeAttribute), false);
                            if ((customAttributes.Length == 1) && (customAttributes[0] is XmlAttributeAttribute))
                            {
                                XmlAttributeAttribute attributeAttribute = (customAttributes[0] as XmlAttributeAttribute);
                                m_filterAttribute = attributeAttribute.AttributeName;
                                m_filterValue = valueGroup.ToString();
                            }
                        }
                    }
                }

                // Reached when the filter did not match, named an unknown property, or named a
                // property without an XmlAttribute.
                if (string.IsNullOrEmpty(m_filterAttribute))
                {
                    ClearFilter();
                    throw new ArgumentException("The format of the filter is not correct.", "m_filterAttribute");
                }
                if (string.IsNullOrEmpty(m_filterValue))
                {
                    ClearFilter();
                    throw new ArgumentException("The format of the filter is not correct.", "m_filterValue");
                }
            }
            else
            {
                ClearFilter();
            }

            // Runs for a valid filter and for a cleared one. It does not run when an exception is
            // thrown above.
            UpdateList();
        }

        private void UpdateList()
        {
            // Every reload makes a new list object and drops the previous sort state. A Reset is
            // always raised afterwards.
            m_list = m_readerWriterFactory.Select<T>(m_navigator, GetItemsExpression());
            m_isSorted = false;
            if (m_sort)
            {
                m_isSorted = SortList();
            }
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        private bool SortList()
        {
            bool sorted = false;
            // A list with zero or one items counts as sorted. A longer list is sorted only when
            // its first value is IComparable.
            if (m_list.Count > 1)
            {
                // The test uses only the first item. A null value there leaves the list unsorted,
                // even if later values are comparable.
                object tst = m_sortProperty.GetValue(m_list[0]);
                if (tst is IComparable)
                {
                    XmlElementListComparer comparer = new XmlElementListComparer(m_sortDirection);

                    object[] values = new object[m_list.Count];
                    T[] tmp = new T[m_list.Count];
                    for (int i = 0; i < m_list.Count; i++)
                    {
                        values[i] = m_sortProperty.GetValue(m_list[i]);
                        tmp[i] = m_list[i];
                    }

                    // Sorts the values and the items together as paired arrays, so each item moves
                    // with its key.
                    Array.Sort(values, tmp, comparer);

                    m_list.Clear();
                    m_list.AddRange(tmp);
                    sorted = true;
                }
            }
            else
            {
                sorted = true;
            }
            return sorted;
        }

        private Match GetFilterMatch()
        {
            Match match = s_equalFilterParser.Match(m_filter);
            if (match.Success)
            {
                // m_equalFilter changes only on a successful match. After a failed parse it keeps
                // the value from the previous filter.
                m_equalFilter = true;
            }
            else
            {
                match = s_notEqualFilterParser.Match(m_filter);
                if (match.Success)
                {
                    m_equalFilter = false;
                }
            }

            return match;
        }

        private void ClearFilter()
        {
            // m_equalFilter is not reset, but it is ignored while the attribute and value are
            // null.
            m_filter = null;
            m_filterAttribute = null;
            m_filterValue = null;
        }

        private XPathExpression GetCountExpression()
        {
            return MakeExpression(string.Format("count({0})", GetRootExpression()));
        }

        private XPathExpression GetItemsExpression()
        {
            return MakeExpression(GetRootExpression());
        }

        private string GetRootExpression()
        {
            string result;
            if ((m_filterAttribute != null) && (m_filterValue != null))
            {
                if (m_equalFilter)
                {
                    result = string.Format(".//*[derivedElement('{0}:{1}')][@{2}={3}]", m_prefix, m_elementName,
                                           m_filterAttribute, ToXPathLiteral(m_filterValue));
                }
                else
                {
                    result = string.Format(".//*[derivedElement('{0}:{1}')][@{2}!={3}]", m_prefix, m_elementName,
                                           m_filterAttribute, ToXPathLiteral(m_filterValue));
                }
            }
            else
            {
                result = string.Format(".//*[derivedElement('{0}:{1}')]", m_prefix, m_elementName);
            }

            return result;
        }

        private static string ToXPathLiteral(string value)
        {
            // Builds an XPath 1.0 string literal. XPath has no escape character, so a value
            // containing both quote kinds is split with concat. For example, a'b"c becomes
            // concat('a',"'",'b"c').
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }
            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        private XPathExpression MakeExpression(string expr)
        {
            XPathExpression expression = XPathExpression.Compile(expr);
            // The context must resolve the prefix and the derivedElement function. Compiling alone
            // does not bind either.
            expression.SetContext(m_context);
            return expression;
        }
    }
}
