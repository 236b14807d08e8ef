/*
 * Keeps a live, filtered set of TValue reader/writers for the elements at or below a fixed
 * navigator position whose schema type equals, or derives from, the type of the global element
 * named by TValue's XmlRootAttribute. The constructor captures that element name and the
 * navigator's schema set, and subscribes to the editable navigator's change events through a
 * helper that references the collection only weakly. Derived classes store the items; this base
 * reports to them through OnCreateItems, OnAddItems, OnRemoveItems and OnItemChange. An edit
 * inside an existing item goes to that item, inserts and removals elsewhere produce add and remove
 * batches, and other changes reload everything when the changed subtree holds a matching item.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace DordaVio.Xml
{
    public abstract class XPathFilteredCollectionBase<TValue>: IFilteredList<TValue> where TValue: class
    {
        private readonly XPathReaderWriterFactory m_factory;
        /// <summary>
        /// This is a private clone fixed at the collection root; every scan and every at-or-below
        /// test in the event handlers starts from it, so later moves of the caller's navigator have
        /// no effect.
        /// </summary>
        private readonly XPathNavigator m_navigator;
        private readonly XmlSchemaSet m_schemaSet;

        /// <summary>
        /// Set once from TValue's XmlRootAttribute; IsDerivedElement uses this name and namespace
        /// to find the base global element.
        /// </summary>
        private string m_elementName;
        private string m_namespace;

        private readonly IXPathNavigatorEdit m_navigatorEdit;

        /// <summary>
        /// Null accepts every matching element. The filter is applied when items are created in the
        /// GetItems scan and in HasChildItems, but not in IsChildOfItem or the parent check of the
        /// removal path.
        /// </summary>
        private Predicate<TValue> m_filter;

        private WeakNotificationHelper m_notificationHelper;

        protected XPathFilteredCollectionBase(XPathReaderWriterFactory factory, XPathNavigator navigator)
        {    
            m_navigator = navigator.Clone();
            m_navigatorEdit = m_navigator as IXPathNavigatorEdit;
            m_factory = factory;

            if (m_navigatorEdit != null)
            {
                m_notificationHelper = new WeakNotificationHelper(this, m_navigatorEdit);
                
                m_schemaSet = m_navigatorEdit.Schemas;
                
                // No items are loaded here; the first scan happens when a derived class calls
                // GetItems.
                GetElementName();
            }
            else
            {
                throw new ArgumentException("Navigator must implement IXPathNavigatorEdit interface", "navigator");
            }
        }

        /// <summary>
        /// Because the helper holds the collection only through a WeakReference, the navigator's
        /// event lists do not keep the collection alive; once it is finalized, its handlers are
        /// detached so they stop receiving events.
        /// </summary>
        ~XPathFilteredCollectionBase()
        {
            if (m_notificationHelper != null)
            {
                m_notificationHelper.Disconnect();
                m_notificationHelper = null;
            }
        }

        protected abstract bool HaveItems { get; }

        protected abstract void OnCreateItems(IList<TValue> items, bool notifyItemsChanged);
        protected abstract void OnAddItems(IList<TValue> items);
        protected abstract void OnRemoveItems(IList<TValue> items);

        protected virtual void OnItemChange(TValue item, NodeChangedEventArgs e)
        {}

        /// <summary>
        /// Orders items by document position. An item without a navigator sorts before one that has
        /// one, and two such items compare equal.
        /// </summary>
        protected virtual int CompareItems(TValue a, TValue b)
        {
            XPathNavigator na = (a is IHasXPathReaderWriter) ? (a as IHasXPathReaderWriter).GetXPathReaderWriter().Navigator : null;
            XPathNavigator nb = (b is IHasXPathReaderWriter) ? (b as IHasXPathReaderWriter).GetXPathReaderWriter().Navigator : null;
            
            if (na == null && nb == null)
            {
                return 0;
            }
            if (na == null)
            {
                return -1;
            }
            if (nb == null)
            {
                return 1;
            }
            
            switch (na.ComparePosition(nb))
            {
                case XmlNodeOrder.Before:
                    return -1;
                case XmlNodeOrder.Same:
                    return 0;
                case XmlNodeOrder.After:
                    return 1;
            }
            
            // Reached for XmlNodeOrder.Unknown, which ComparePosition returns for nodes in
            // different documents; such pairs are ordered with a before b.
            return -1;
        }

        /// <summary>
        /// Rebuilds the list only when nothing is loaded yet or when clear is true.
        /// notifyItemsChanged is read before the scan, so the first load passes false and later
        /// reloads pass true.
        /// </summary>
        protected void GetItems(bool clear)
        {
            List<TValue> items = new List<TValue>();
            if (!HaveItems | clear)
            {
                bool notifyItemsChanged = HaveItems;

                // Passing false limits the scan to the root and its descendants, leaving out the
                // root's following siblings.
                GetItems(m_navigator.Clone(), items, false);

                OnCreateItems(items, notifyItemsChanged);
            }
        }

        /// <summary>
        /// Ignores changes outside the collection root. A change inside an item goes only to that
        /// item; otherwise a full reload happens only when the changed node, its descendants or its
        /// later siblings contain an element that passes the filter.
        /// </summary>
        private void m_navigatorEdit_NodeChanged(object sender, NodeChangedEventArgs e)
        {
            XPathNavigator node = e.Node;
            if (m_navigator.IsSamePosition(node) || m_navigator.IsDescendant(node))
            {
                TValue item;
                if (IsChildOfItem(node, out item))
                {
                    OnItemChange(item, e);
                    return;
                }

                if (HasChildItems(node))
                {
                    GetItems(true);
                }
            }
        }

        /// <summary>
        /// Inserted content that is not inside an existing item is scanned from the inserted node,
        /// without its siblings, and any filter-passing matches are reported together; an empty
        /// batch raises nothing.
        /// </summary>
        private void m_navigatorEdit_NodeInserted(object sender, NodeChangedEventArgs e)
        {
            XPathNavigator node = e.Node;
            
            if (m_navigator.IsSamePosition(node) || m_navigator.IsDescendant(node))
            {
                TValue item;
                if (IsChildOfItem(node, out item))
                {
                    OnItemChange(item, e);
                    return;
                }

                List<TValue> items = new List<TValue>();
                GetItems(node, items, false);
                if (items.Count > 0)
                {
                    OnAddItems(items);
                }
            }
        }

        private void m_navigatorEdit_NodeRemoved(object sender, NodeChangedEventArgs e)
        {
            XPathNavigator node = e.Node;
            XPathNavigator parent = e.Parent;
            
            bool found = false;
            // Only the collection root itself is matched by the removed node; every other case is
            // placed relative to the root through the former parent.
            if (m_navigator.IsSamePosition(node))
            {
                found = true;
            }
            else if (parent != null)
            {
                if (m_navigator.IsSamePosition(parent) || m_navigator.IsDescendant(parent))
                {
                    found = true;
                }
            }
            
            if (found)
            {
                TValue item;
                // A removed node is detached, so the owning item is looked for from its former parent.
                if (parent != null && IsDerivedElement(parent))
                {
                    // IsChildOfItem starts at the parent's parent, so a parent that is itself an
                    // item is checked here first and reported as a new reader/writer over that
                    // parent.
                    OnItemChange(m_factory.CreateReaderWriter<TValue>(parent), e);
                    return;
                }
                if (IsChildOfItem(parent != null ? parent : node, out item))
                {
                    OnItemChange(item, e);
                    return;
                }
                
                List<TValue> items = new List<TValue>();
                // The detached subtree is scanned so the derived class can drop the corresponding
                // items; elements that fail the current filter are not reported.
                GetItems(node, items, false);
                if (items.Count > 0)
                {
                    OnRemoveItems(items);
                }
            }
        }

        /// <summary>
        /// Depth-first search that stops at the first element that matches and passes the filter.
        /// Unlike the scanning GetItems, it also walks the start node's following siblings.
        /// </summary>
        private bool HasChildItems(XPathNavigator navigator)
        {
            bool found = false;
            navigator = navigator.Clone();

            do
            {
                if (IsDerivedElement(navigator))
                {
                    TValue newItem = m_factory.CreateReaderWriter<TValue>(navigator);
                    if (m_filter != null)
                    {
                        if (!m_filter(newItem))
                        {
                            newItem = null;
                        }
                    }
                    if (newItem != null)
                    {
                        found = true;
                    }
                }

                if (found == false)
                {
                    if (navigator.MoveToChild(XPathNodeType.Element))
                    {
                        found = HasChildItems(navigator);
                        navigator.MoveToParent();
                    }
                }
            }
            while (found == false && navigator.MoveToNext(XPathNodeType.Element));

            return found;
        }

        /// <summary>
        /// Finds the nearest ancestor that matches TValue's schema type, excluding the node itself,
        /// and returns a new reader/writer for it. The walk continues up to the document root
        /// rather than stopping at the collection root, and the filter is not applied.
        /// </summary>
        private bool IsChildOfItem(XPathNavigator navigator, out TValue item)
        {
            bool result = false;
            item = default(TValue);
            navigator = navigator.Clone();
            if (navigator.MoveToParent())
            {
                do
                {
                    if (IsDerivedElement(navigator))
                    {
                        item = m_factory.CreateReaderWriter<TValue>(navigator);
                        result = true;
                        break;
                    }
                }
                while (navigator.MoveToParent());
            }
            return result;
        }

        /// <summary>
        /// Assigning the filter, even the same value, always reloads with clear, so OnCreateItems
        /// runs again and notifies when items were already loaded.
        /// </summary>
        Predicate<TValue> IFilteredList<TValue>.Filter
        {
            get { return m_filter; }
            set 
            { 
                m_filter = value;
                GetItems(true);
            }
        }

        /// <summary>
        /// Example: starting at root with children a (containing b) and c, the scan tests root,
        /// then a with siblings allowed, then b inside a, returns, and moves on to c. Items come
        /// out in document order, including items nested inside other items.
        /// </summary>
        private void GetItems(XPathNavigator navigator, List<TValue> items, bool allowNextElement)
        {
            navigator = navigator.Clone();

            do
            {
                if (IsDerivedElement(navigator))
                {
                    TValue newItem = m_factory.CreateReaderWriter<TValue>(navigator);
                    if (m_filter != null)
                    {
                        if (!m_filter(newItem))
                        {
                            newItem = null;
                        }
                    }
                    if (newItem != null)
                    {
                        items.Add(newItem);
                    }
                }

                if (navigator.MoveToChild(XPathNodeType.Element))
                {
                    GetItems(navigator, items, true);
                    // Going back to the parent restores the position, so the loop's MoveToNext
                    // steps through the siblings at this level.
                    navigator.MoveToParent();
                }
            }
            while (allowNextElement && navigator.MoveToNext(XPathNodeType.Element));
        }

        private void GetElementName()
        {
            // Because inherit is false, the attribute must be declared on TValue itself, and
            // exactly one is required; otherwise InvalidOperationException is thrown from the
            // constructor.
            object[] customAttributes = typeof(TValue).GetCustomAttributes(typeof(XmlRootAttribute), false);
            if ((customAttributes.Length == 1) && (customAttributes[0] is XmlRootAttribute))
            {
                XmlRootAttribute rootAttribute = (customAttributes[0] as XmlRootAttribute);
                m_elementName = rootAttribute.ElementName;
                m_namespace = rootAttribute.Namespace;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        private bool IsDerivedElement(XPathNavigator navigator)
        {
            bool derivedOrSameType = false;
            
            // Without a schema set nothing matches, so every scan and every change event finds no
            // items.
            if (m_schemaSet != null)
            {
                XmlSchemaElement baseElement = (XmlSchemaElement)m_schemaSet.GlobalElements[new XmlQualifiedName(m_elementName, m_namespace)];
                XmlSchemaType baseType = null;
                if (baseElement != null)
                {
                    baseType = baseElement.ElementSchemaType;
                }

                // Elements whose name is not a global declaration, and non-element nodes, yield a
                // null type and so never match.
                XmlSchemaElement derivedElement = (XmlSchemaElement)m_schemaSet.GlobalElements[new XmlQualifiedName(navigator.LocalName, navigator.NamespaceURI)];
                XmlSchemaType derivedType = null;
                if (derivedElement != null)
                {
                    derivedType = derivedElement.ElementSchemaType;
                }

                derivedOrSameType = IsDerivedType(baseType, derivedType);
            }
            
            return derivedOrSameType;
        }
        
        /// <summary>
        /// Walks up the base types of type until it matches baseType by qualified name. Anonymous
        /// types have empty names, so they match only the same type object.
        /// </summary>
        private bool IsDerivedType(XmlSchemaType baseType, XmlSchemaType type)
        {
            bool result = false;
            if ((baseType != null) && (type != null))
            {
                if (baseType == type || (!baseType.QualifiedName.IsEmpty && baseType.QualifiedName == type.QualifiedName))
                {
                    result = true;
                }

                if (!result)
                {
                    type = type.BaseXmlSchemaType;
                    if (type != null)
                    {
                        result = IsDerivedType(baseType, type);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Forwards each NodeChanged, NodeInserted and NodeRemoved event to the collection while
        /// the weak target is still alive; once it has been collected, events are dropped without
        /// effect.
        /// </summary>
        private class WeakNotificationHelper
        {
            private readonly WeakReference m_parent;
            private readonly IXPathNavigatorEdit m_navigatorEdit;

            public WeakNotificationHelper(object parent, IXPathNavigatorEdit navigatorEdit)
            {
                m_parent = new WeakReference(parent);
                m_navigatorEdit = navigatorEdit;
                
                if (m_navigatorEdit != null)
                {
                    m_navigatorEdit.NodeChanged += m_navigatorEdit_NodeChanged;
                    m_navigatorEdit.NodeInserted += m_navigatorEdit_NodeInserted;
                    m_navigatorEdit.NodeRemoved += m_navigatorEdit_NodeRemoved;
                }
            }

            public void Disconnect()
            {
                if (m_navigatorEdit != null)
                {
                    m_navigatorEdit.NodeChanged -= m_navigatorEdit_NodeChanged;
                    m_navigatorEdit.NodeInserted -= m_navigatorEdit_NodeInserted;
                    m_navigatorEdit.NodeRemoved -= m_navigatorEdit_NodeRemoved;
                }
            }

            private void m_navigatorEdit_NodeChanged(object sender, NodeChangedEventArgs e)
            {
                XPathFilteredCollectionBase<TValue> parent = m_parent.Target as XPathFilteredCollectionBase<TValue>;
                if (parent != null)
                {
                    parent.m_navigatorEdit_NodeChanged(sender, e);
                }
            }

            private void m_navigatorEdit_NodeInserted(object sender, NodeChangedEventArgs e)
            {
                XPathFilteredCollectionBase<TValue> parent = m_parent.Target as XPathFilteredCollectionBase<TValue>;
                if (parent != null)
                {
                    parent.m_navigatorEdit_NodeInserted(sender, e);
                }
            }

            private void m_navigatorEdit_NodeRemoved(object sender, NodeChangedEventArgs e)
            {
                XPathFilteredCollectionBase<TValue> parent = m_parent.Target as XPathFilteredCollectionBase<TValue>;
                if (parent != null)
                {
                    parent.m_navigatorEdit_NodeRemoved(sender, e);
                }
            }
        }
    }
}
