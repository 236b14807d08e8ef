using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Reflection;

namespace DordaVio.Xml {
    /// <summary>
    /// Binds a virtual-mode grid to the items an XPath expression selects. Each row is backed by a
    /// T built from one item node, and cells go through the T property named by the column's
    /// DataPropertyName. The grid must already have its columns before construction, because the
    /// column map is built once here.
    /// </summary>
    public class DataGridViewHandler<T> where T : DataGridViewItemHandler, new() {
        private readonly DataGridView m_grid;
        private readonly XsltContext m_context;
        private XPathNavigator m_navigator;
        private readonly XPathExpression m_itemsExpression;
        private readonly XPathExpression m_ancestorExpression;
        /// <summary>
        /// Holds only columns whose property has a converter that works both to and from string.
        /// Columns missing from this map are made read-only and show no value.
        /// </summary>
        private readonly Dictionary<DataGridViewColumn, ColumnInfo> m_columnMap =
            new Dictionary<DataGridViewColumn, ColumnInfo>();
        private List<T> m_items;
        private SortOrder m_sortOrder;
        private DataGridViewColumn m_sortedColumn;

        // Methods
        public DataGridViewHandler(DataGridView grid, XsltContext context, XPathExpression itemExpression,
            XPathExpression reverseExpression)
        {
            this.m_grid = grid;
            this.m_context = context;
            this.m_itemsExpression = itemExpression;
            this.m_ancestorExpression = reverseExpression;
            // These handlers stay attached to the grid for the handler's lifetime, since nothing
            // here detaches them.
            this.m_grid.ColumnHeaderMouseClick += this.m_grid_ColumnHeaderMouseClick;
            this.m_grid.CellValueNeeded += this.m_grid_CellValueNeeded;
            this.m_grid.CellValuePushed += this.m_grid_CellValuePushed;

            // For each data grid column
            foreach (DataGridViewColumn column in m_grid.Columns)
            {
                // Get the column property name
                string propertyName = column.DataPropertyName;

                // Get the property info for this item
                PropertyInfo propertyInfo = typeof(T).GetProperty(propertyName);

                // Indicates writable item
                bool writable = false;

                // If property info obtained
                if (propertyInfo != null)
                {
                    // Initialise converter
                    TypeConverter converter = null;

                    // Get the type converter attributes
                    TypeConverterAttribute[] converterAttributes =
                        (TypeConverterAttribute[])propertyInfo.GetCustomAttributes(typeof(TypeConverterAttribute), true);

                    // Enumerate attributes
                    foreach (TypeConverterAttribute converterAttribute in converterAttributes)
                    {
                        // Get the type of the converter from string
                        System.Type converterType = System.Type.GetType(converterAttribute.ConverterTypeName);

                        // Create an instance of the converter
                        converter = (TypeConverter)System.Activator.CreateInstance(converterType);
                    }

                    // If converter not obtained from attributes
                    if (converter == null)
                    {
                        // Get the converter from the property type
                        converter = TypeDescriptor.GetConverter(propertyInfo.PropertyType);
                    }

                    // If converter can convert from and to a string
                    if (converter != null && converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string)))
                    {
                        // Add column to map
                        m_columnMap.Add(column, new ColumnInfo(propertyInfo, converter));

                        // If writable
                        if (propertyInfo.CanWrite)
                        {
                            // Indicate writable item
                            writable = true;
                        }
                    }
                }

                // Set column read-only flag
                column.ReadOnly = !writable;
            }

            // These repeat the assignments made at the start of the constructor and do not change
            // any value.
            this.m_itemsExpression = itemExpression;
            this.m_ancestorExpression = reverseExpression;
        }

        /// <summary>
        /// Gets or sets navigator the handler is processing.
        /// </summary>
        public XPathNavigator Navigator
        {
            get { return m_navigator; }
            // Handlers are removed from the old navigator before the new one is stored. Otherwise
            // both documents would keep raising events into this grid. Setting null clears the
            // rows, and the grid is always rebuilt.
            set
            {
                // If navigator already set
                if (m_navigator != null)
                {
                    // Attempt to cast to node changed interface
                    IXPathNavigatorEdit navigatorEdit = m_navigator as IXPathNavigatorEdit;

                    // If cast is successful
                    if (navigatorEdit != null)
                    {
                        // Release node changed events
                        navigatorEdit.NodeChanged -= OnNodeChanged;
                        navigatorEdit.NodeInserted -= OnNodeInserted;
                        navigatorEdit.NodeRemoved -= OnNodeRemoved;
                    }
                }

                // Set new navigator
                m_navigator = value;

                // If navigator set
                if (m_navigator != null)
                {
                    // Attempt to cast to node changed interface
                    IXPathNavigatorEdit navigatorEdit = m_navigator as IXPathNavigatorEdit;

                    // If cast is successful
                    if (navigatorEdit != null)
                    {
                        // Request node changed events
                        navigatorEdit.NodeChanged += OnNodeChanged;
                        navigatorEdit.NodeInserted += OnNodeInserted;
                        navigatorEdit.NodeRemoved += OnNodeRemoved;
                    }
                }

                // Refresh view
                RefreshGrid();
            }
        }

        /// <summary>
        /// Determines the relationship of a node in relation to the current selection.
        /// </summary>
        private enum NodeRelationship
        {
            None,
            Same,
            Parent,
            Child
        }

        /// <summary>
        /// A change to a node that contains items rebuilds every row. A change inside a single item
        /// repaints only that item's row. Changes elsewhere are ignored.
        /// </summary>
        private void OnNodeChanged(object sender, NodeChangedEventArgs e)
        {
            // Get the changed node
            XPathNavigator node = e.Node;

            // If it has child items
            if (HasChildItems(node))
            {
                // Refresh entire tree
                RefreshGrid();
            }
            else
            {
                // If child of item
                if (IsChildOfItem(node))
                {
                    // Attempt to locate child item
                    XPathNodeIterator ancestorIterator = e.Node.Select(m_ancestorExpression);

                    // If navigation was successful
                    if (ancestorIterator.MoveNext())
                    {
                        // Handle item change
                        HandleItemChange(ancestorIterator.Current);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the change handler, an insert under an item falls back to a full rebuild when the
        /// ancestor expression finds no item.
        /// </summary>
        private void OnNodeInserted(object sender, NodeChangedEventArgs e)
        {
            // Get the changed node
            XPathNavigator node = e.Node;

            // If it has child items
            if (HasChildItems(node))
            {
                // Refresh entire tree
                RefreshGrid();
            }
            else
            {
                // If child of item
                if (IsChildOfItem(node))
                {
                    // Attempt to locate child item
                    XPathNodeIterator ancestorIterator = e.Node.Select(m_ancestorExpression);

                    // If navigation was successful
                    if (ancestorIterator.MoveNext())
                    {
                        // Handle item change
                        HandleItemChange(ancestorIterator.Current);
                    }
                    else
                    {
                        // Refresh entire tree
                        RefreshGrid();
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as inserts. By the time this runs the node is detached, so the ancestor
        /// lookup may fail and force a full rebuild.
        /// </summary>
        private void OnNodeRemoved(object sender, NodeChangedEventArgs e)
        {
            // Get the changed node
            XPathNavigator node = e.Node;

            // If it has child items
            if (HasChildItems(node))
            {
                // Refresh entire tree
                RefreshGrid();
            }
            else
            {
                // If child of item
                if (IsChildOfItem(node))
                {
                    // Attempt to locate child item
                    XPathNodeIterator ancestorIterator = e.Node.Select(m_ancestorExpression);

                    // If navigation was successful
                    if (ancestorIterator.MoveNext())
                    {
                        // Handle item change
                        HandleItemChange(ancestorIterator.Current);
                    }
                    else
                    {
                        // Refresh entire tree
                        RefreshGrid();
                    }
                }
            }
        }

        /// <summary>
        /// True when the item expression, evaluated with this node as context, selects at least one
        /// node.
        /// </summary>
        private bool HasChildItems(XPathNavigator navigator)
        {
            // Attempt to locate child item
            XPathNavigator itemNavigator = navigator.SelectSingleNode(m_itemsExpression);

            // If navigator found
            if (itemNavigator != null)
            {
                // Return positive
                return true;
            }

            // Return negative outcome
            return false;
        }

        private bool IsChildOfItem(XPathNavigator navigator)
        {
            // Attempt to locate child item
            XPathNavigator itemNavigator = navigator.SelectSingleNode(m_ancestorExpression);

            // If navigator found
            if (itemNavigator != null)
            {
                // Return positive
                return true;
            }

            // Return negative outcome
            return false;
        }

        /// <summary>
        /// Rebuilds the rows so that row i always matches m_items[i]. That index pairing is what
        /// the cell value events depend on. The previous sort is reapplied afterwards, and column 0
        /// is used ascending on the first load. The grid therefore needs at least one column.
        /// </summary>
        private void RefreshGrid()
        {
            // If high-level items exist
            if (m_items != null)
            {
                // Clear and release items
                m_items.Clear();
                // Left null while there is no navigator, so that the cell events supply nothing.
                m_items = null;
            }

            // Clear the grid
            m_grid.Rows.Clear();

            // If there is an XML document
            if (m_navigator != null)
            {
                // Select items
                XPathNodeIterator itemIterator = m_navigator.Select(m_itemsExpression);

                // Create generic items list
                m_items = new List<T>();

                // Enumerate items found
                foreach (XPathNavigator item in itemIterator)
                {
                    // Create new grid row
                    DataGridViewRow row = new DataGridViewRow();

                    // Add to grid as row
                    m_grid.Rows.Add(row);

                    // Create generic data grid view item handler
                    T handler = new T();

                    // Initialise the view
                    handler.Initialise(m_context, item);

                    // Add handler to items list
                    m_items.Add(handler);
                }
            }

            // If sorted column is known
            if (m_sortedColumn != null)
            {
                // Sort grid items
                Sort(m_sortedColumn, m_sortOrder);
            }
            else
            {
                // Sort grid items
                Sort(m_grid.Columns[0], SortOrder.Ascending);
            }
        }

        /// <summary>
        /// Finds the row by node position, not by object identity, because events hand over fresh
        /// clones. Only the first match is repainted.
        /// </summary>
        private void HandleItemChange(XPathNavigator node)
        {
            // If items exist
            if (m_items != null)
            {
                // Enumerate items
                for (int i = 0; i < m_items.Count; i++)
                {
                    // Get handler at index
                    XPathNavigator navigator = m_items[i].Navigator;

                    // If handler is processing the changed item
                    if (navigator != null && navigator.IsSamePosition(node))
                    {
                        // Invalidate the row for the item
                        m_grid.InvalidateRow(i);

                        // Exit for loop
                        break;
                    }
                }
            }
        }

        private void m_grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Get the data grid column
            DataGridViewColumn column = m_grid.Columns[e.ColumnIndex];

            // Find column info instance in map
            // If column items exist
            // If column info instance found
            ColumnInfo columnInfo;
            // The m_items null check covers cell requests made while rows are being rebuilt.
            if (m_items != null && m_columnMap.TryGetValue(column, out columnInfo))
            {
                // Display item value as string
                e.Value = columnInfo.ToString(m_items[e.RowIndex]);
            }
        }

        private void m_grid_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            // Get the data grid column
            DataGridViewColumn column = m_grid.Columns[e.ColumnIndex];

            // Find column info instance in map
            // If column items exist
            // If column info instance found
            ColumnInfo columnInfo;
            // An edited value is written into the T property. Any converter failure, such as an
            // unknown enum name, is thrown from this event.
            if (m_items != null && m_columnMap.TryGetValue(column, out columnInfo))
            {
                // Parse value into custom object to node
                columnInfo.Parse((string)e.Value, m_items[e.RowIndex]);
            }
        }

        /// <summary>
        /// Clicking the sorted column again flips the direction. Clicking a new column starts
        /// ascending and clears the old column's glyph.
        /// </summary>
        private void m_grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Get the column
            DataGridViewColumn column = m_grid.Columns[e.ColumnIndex];

            // If column is sortable
            if (column.SortMode != DataGridViewColumnSortMode.NotSortable)
            {
                // Get currently sorted column
                DataGridViewColumn sortedColumn = m_sortedColumn;
                SortOrder sortOrder = m_sortOrder;

                // If sorting item column
                if (sortedColumn == column)
                {
                    // Toggle ascending/descending sorting
                    sortOrder = sortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                }
                else
                {
                    // Default to ascending sorting
                    sortOrder = SortOrder.Ascending;

                    // If sorted column specified
                    if (sortedColumn != null)
                    {
                        // Reset sorted column
                        sortedColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
                    }
                }

                // Set new sort order
                column.HeaderCell.SortGlyphDirection = sortOrder;

                // Sort items
                Sort(column, sortOrder);
            }
        }

        /// <summary>
        /// Only m_items is reordered. Rows are not moved, so after invalidating, the grid requests
        /// each cell again by index. An unmapped column compares everything as equal, which leaves
        /// the order undefined. List.Sort is not stable, so equal keys may change places.
        /// </summary>
        private void Sort(DataGridViewColumn sortColumn, SortOrder order)
        {
            // If associated items exist
            if (m_items != null)
            {
                // Sort items using sorting comparer
                m_items.Sort(delegate(T a, T b)
                {
                    // Initialise result
                    int compare = 0;

                    // Find column info instance in map
                    // If column info instance found
                    ColumnInfo columnInfo;
                    if (m_columnMap.TryGetValue(sortColumn, out columnInfo))
                    {
                        // Compare items
                        compare = columnInfo.Compare(a, b);
                    }

                    // If sorting by descending order
                    if (order == SortOrder.Descending)
                    {
                        // Reverse comparison
                        compare *= -1;
                    }

                    // Return comparison result
                    return compare;
                });
            }

            // Remember sorted column
            m_sortedColumn = sortColumn;
            m_sortOrder = order;

            // Refresh view
            m_grid.Invalidate();
        }

        /// <summary>
        /// Holds a mapped property together with the converter used for display, editing and
        /// sorting.
        /// </summary>
        private class ColumnInfo
        {
            private readonly PropertyInfo m_property;
            private readonly TypeConverter m_converter;

            public ColumnInfo(PropertyInfo property, TypeConverter converter)
            {
                this.m_property = property;
                this.m_converter = converter;
            }

            public void Parse(string value, T handler)
            {
                // Get converted object
                object propertyObject = m_converter.ConvertFrom(value);

                // Set item value
                m_property.SetValue(handler, propertyObject, null);
            }

            public string ToString(T handler)
            {
                // Shows a failed read or conversion as the exception text in the cell, so that
                // painting does not fail.
                try
                {
                    // Get property value object
                    object propertyObject = m_property.GetValue(handler, null);

                    // Convert to string
                    return (string)m_converter.ConvertTo(propertyObject, typeof(string));
                }
                catch (System.Exception ex)
                {
                    // Return exception message
                    return ex.Message;
                }
            }

            /// <summary>
            /// Needs property values that implement IComparable. A null value sorts before any other.
            /// </summary>
            public int Compare(T i1, T i2)
            {
                // Get items' property values
                object v1 = m_property.GetValue(i1, null);
                object v2 = m_property.GetValue(i2, null);

                // Compare values
                if (v1 == null)
                {
                    return v2 == null ? 0 : -1;
                }
                return ((System.IComparable)v1).CompareTo(v2);
            }
        }
    }
}
