using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

using DordaVio.Xml.Library;

namespace DordaVio.Xml
{
    /// <summary>
    /// Binds objects to the elements of an XML document. For an element it creates an instance of
    /// the class bound to it (a generated subclass holding an <see cref="XPathReaderWriter{T}"/>),
    /// keeps one live object per element, shares the per-type metadata, and passes the changes
    /// that an <see cref="IXPathNavigatorEdit"/> document reports on to the reader/writers of the
    /// elements concerned.
    /// </summary>
    /// <remarks>
    /// An element is bound to the class registered for its name (the <see cref="XmlRootAttribute"/>
    /// of each type given to the constructor), or else to the type of the parent class's
    /// <see cref="XmlElementAttribute"/> that names it.
    /// </remarks>
    public class XPathReaderWriterFactory
    {
        /// <summary>
        /// How a new reader/writer gets its values.
        /// </summary>
        public enum InitMode
        {
            /// <summary>A new element: defaults are written and required children created.</summary>
            New,
            /// <summary>An existing element: values are read from the XML.</summary>
            Xml,
            /// <summary>A new element: values are copied from a source object.</summary>
            Source
        }

        private readonly Dictionary<XmlQualifiedName, Type> m_types = new Dictionary<XmlQualifiedName, Type>();
        private readonly Dictionary<XPathNavigator, XPathReaderWriterWeakList> m_subscriptions =
            new Dictionary<XPathNavigator, XPathReaderWriterWeakList>(new XPathNavigatorComparer());
        private readonly Dictionary<KeyValuePair<Type, string>, object> m_propertyCaches = new Dictionary<KeyValuePair<Type, string>, object>();
        private readonly Dictionary<Type, XmlEnumConverter> m_enumConverters = new Dictionary<Type, XmlEnumConverter>();
        private readonly List<XmlRichDocument> m_documents = new List<XmlRichDocument>();
        private readonly List<XPathNavigator> m_documentListeners = new List<XPathNavigator>();
        private readonly object m_lock = new object();

        /// <param name="types">The classes bound to document elements, each with an <see cref="XmlRootAttribute"/>.</param>
        public XPathReaderWriterFactory(params Type[] types)
        {
            foreach (Type type in types)
            {
                XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute), false);
                if (root == null)
                {
                    throw new ArgumentException(string.Format("{0} has no XmlRootAttribute", type.Name), "types");
                }
                m_types[new XmlQualifiedName(string.IsNullOrEmpty(root.ElementName) ? type.Name : root.ElementName, root.Namespace ?? string.Empty)] = type;
            }
        }

        #region Objects of elements

        /// <summary>
        /// Gets the factory that created <paramref name="component"/>, or null for an unbound object.
        /// </summary>
        public static XPathReaderWriterFactory GetFactory(object component)
        {
            IHasXPathReaderWriter hasReaderWriter = component as IHasXPathReaderWriter;
            return hasReaderWriter != null ? hasReaderWriter.GetXPathReaderWriter().Factory : null;
        }

        /// <summary>
        /// Gets a navigator on the element <paramref name="component"/> is bound to.
        /// </summary>
        public XPathNavigator GetNavigator(object component)
        {
            return ((IHasXPathReaderWriter)component).GetXPathReaderWriter().Navigator;
        }

        /// <summary>
        /// Gets the object bound to the element at <paramref name="navigator"/>, read from the XML,
        /// or null when no class is bound to the element.
        /// </summary>
        public object CreateReaderWriter(XPathNavigator navigator)
        {
            Type type = ResolveType(navigator);
            return type != null ? GetReaderWriter(navigator, type, InitMode.Xml, null) : null;
        }

        public T CreateReaderWriter<T>(XPathNavigator navigator) where T : class
        {
            return CreateReaderWriter(navigator) as T;
        }

        /// <summary>
        /// Gets the object bound to the element at <paramref name="navigator"/>. In
        /// <see cref="InitMode.Xml"/> the live object of the element is returned when there is one;
        /// otherwise a new one is made and initialized as <paramref name="mode"/> says.
        /// </summary>
        public object GetReaderWriter(XPathNavigator navigator, InitMode mode, object source)
        {
            Type type = ResolveType(navigator);
            if (type == null)
            {
                throw new InvalidOperationException(string.Format("No class is bound to the element {{{0}}}{1}", navigator.NamespaceURI, navigator.LocalName));
            }
            return GetReaderWriter(navigator, type, mode, source);
        }

        /// <summary>
        /// Appends a new element for <paramref name="type"/> to the element at
        /// <paramref name="navigator"/> and returns its new object.
        /// </summary>
        public object AppendChild(XPathNavigator navigator, Type type)
        {
            type = GetBoundType(type);
            XmlQualifiedName name = GetElementName(type);
            XPathNavigator child = navigator.Clone();
            child.AppendChildElement(child.LookupPrefix(name.Namespace), name.Name, name.Namespace, null);
            child.MoveToChild(XPathNodeType.Element);
            while (child.MoveToNext(XPathNodeType.Element))
            {
            }
            return GetReaderWriter(child, type, InitMode.New, null);
        }

        /// <summary>
        /// Empties the element at <paramref name="navigator"/> and binds a new object of
        /// <paramref name="type"/> to it in place of the old one.
        /// </summary>
        public object ReplaceNavigator(XPathNavigator navigator, Type type)
        {
            navigator = navigator.Clone();
            lock (m_lock)
            {
                m_subscriptions.Remove(navigator);
            }

            XPathNavigator content = navigator.Clone();
            while (content.MoveToFirstAttribute())
            {
                content.DeleteSelf();
            }
            content = navigator.Clone();
            if (content.MoveToFirstChild())
            {
                XPathNavigator last = navigator.Clone();
                last.MoveToFirstChild();
                while (last.MoveToNext())
                {
                }
                content.DeleteRange(last);
            }

            return GetReaderWriter(navigator, GetBoundType(type), InitMode.New, null);
        }

        /// <summary>
        /// Gets the objects of the elements <paramref name="expression"/> selects from <paramref name="navigator"/>.
        /// </summary>
        public List<T> Select<T>(XPathNavigator navigator, XPathExpression expression)
        {
            List<T> items = new List<T>();
            foreach (XPathNavigator node in navigator.Select(expression))
            {
                object item = CreateReaderWriter(node);
                if (item is T)
                {
                    items.Add((T)item);
                }
            }
            return items;
        }

        private object GetReaderWriter(XPathNavigator navigator, Type type, InitMode mode, object source)
        {
            if (mode == InitMode.Xml)
            {
                XPathReaderWriterWeakList existing;
                lock (m_lock)
                {
                    m_subscriptions.TryGetValue(navigator, out existing);
                }
                if (existing != null)
                {
                    foreach (IXPathReaderWriter readerWriter in existing)
                    {
                        if (type.IsInstanceOfType(readerWriter.Parent))
                        {
                            return readerWriter.Parent;
                        }
                    }
                }
            }

            Type readerWriterType = ReaderWriterTypeBuilder.GetReaderWriterType(type);
            object item = Activator.CreateInstance(readerWriterType, navigator.Clone(), this, navigator.NamespaceURI);
            IXPathReaderWriter itemReaderWriter = ((IHasXPathReaderWriter)item).GetXPathReaderWriter();
            switch (mode)
            {
                case InitMode.New:
                    itemReaderWriter.InitializeNew();
                    break;
                case InitMode.Xml:
                    itemReaderWriter.InitializeFromXml();
                    break;
                case InitMode.Source:
                    itemReaderWriter.InitializeFromSource(source);
                    break;
            }
            return item;
        }

        /// <summary>
        /// The class bound to the element at <paramref name="navigator"/>: the registered class of
        /// its name, else the type its parent's class gives the element, else null.
        /// </summary>
        private Type ResolveType(XPathNavigator navigator)
        {
            if (navigator.NodeType != XPathNodeType.Element)
            {
                return null;
            }

            XmlQualifiedName name = new XmlQualifiedName(navigator.LocalName, navigator.NamespaceURI);
            Type type;
            if (m_types.TryGetValue(name, out type))
            {
                return type;
            }

            XPathNavigator parent = navigator.Clone();
            if (!parent.MoveToParent())
            {
                return null;
            }
            Type parentType = null;
            XPathReaderWriterWeakList parentReaderWriters;
            lock (m_lock)
            {
                m_subscriptions.TryGetValue(parent, out parentReaderWriters);
            }
            if (parentReaderWriters != null)
            {
                foreach (IXPathReaderWriter readerWriter in parentReaderWriters)
                {
                    parentType = GetBoundType(readerWriter.Parent.GetType());
                    break;
                }
            }
            if (parentType == null)
            {
                parentType = ResolveType(parent);
            }
            if (parentType == null)
            {
                return null;
            }

            foreach (PropertyInfo info in parentType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (XmlElementAttribute attribute in GetXmlElementAttributes(info))
                {
                    string elementName = string.IsNullOrEmpty(attribute.ElementName) ? info.Name : attribute.ElementName;
                    string ns = string.IsNullOrEmpty(attribute.Namespace) ? parent.NamespaceURI : attribute.Namespace;
                    if (elementName == name.Name && ns == name.Namespace)
                    {
                        Type valueType = attribute.Type ?? GetItemType(info.PropertyType);
                        return CanBeElementContent(valueType) ? null : valueType;
                    }
                }
            }
            return null;
        }

        private static Type GetItemType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(BindingList<>))
            {
                return type.GetGenericArguments()[0];
            }
            return type;
        }

        /// <summary>
        /// The user class behind a generated reader/writer class.
        /// </summary>
        private static Type GetBoundType(Type type)
        {
            return ReaderWriterTypeBuilder.IsGenerated(type) ? type.BaseType : type;
        }

        private XmlQualifiedName GetElementName(Type type)
        {
            foreach (KeyValuePair<XmlQualifiedName, Type> pair in m_types)
            {
                if (pair.Value == type)
                {
                    return pair.Key;
                }
            }
            XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute), false);
            if (root == null)
            {
                throw new InvalidOperationException(string.Format("{0} has no XmlRootAttribute", type.Name));
            }
            return new XmlQualifiedName(string.IsNullOrEmpty(root.ElementName) ? type.Name : root.ElementName, root.Namespace ?? string.Empty);
        }

        #endregion

        #region Values

        /// <summary>
        /// Gets the value a property has when its XML is missing: its <see cref="DefaultValueAttribute"/>,
        /// else the default of its type.
        /// </summary>
        public object GetDefaultValue(object parent, string propertyName)
        {
            PropertyInfo info = GetBoundType(parent.GetType()).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (info == null)
            {
                return null;
            }
            DefaultValueAttribute defaultValue = (DefaultValueAttribute)Attribute.GetCustomAttribute(info, typeof(DefaultValueAttribute), true);
            if (defaultValue != null)
            {
                return defaultValue.Value;
            }
            return info.PropertyType.IsValueType ? Activator.CreateInstance(info.PropertyType) : null;
        }

        /// <summary>
        /// Gets whether every XML property of <paramref name="value"/> holds its default value, so
        /// that copying it onto a new element would change nothing.
        /// </summary>
        public bool IsDefault(object value)
        {
            if (value == null)
            {
                return true;
            }
            foreach (PropertyInfo info in GetBoundType(value.GetType()).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!info.CanRead || info.GetIndexParameters().Length > 0 || GetXmlIgnoreAttributes(info).Length > 0)
                {
                    continue;
                }
                object propertyValue = info.GetValue(value, null);
                if (propertyValue is IList)
                {
                    if (((IList)propertyValue).Count > 0)
                    {
                        return false;
                    }
                }
                else if (!object.Equals(propertyValue, GetDefaultValue(value, info.Name)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets whether values of <paramref name="type"/> are written as text (simple content).
        /// </summary>
        public bool CanBeElementContent(Type type)
        {
            return Type.GetTypeCode(type) != TypeCode.Object || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        public XmlEnumConverter GetXmlEnumConverter(Type enumType)
        {
            lock (m_lock)
            {
                XmlEnumConverter converter;
                if (!m_enumConverters.TryGetValue(enumType, out converter))
                {
                    converter = new XmlEnumConverter(enumType);
                    m_enumConverters.Add(enumType, converter);
                }
                return converter;
            }
        }

        #endregion

        #region Type metadata

        public object GetPropertyCache(Type type, string parentNamespace)
        {
            lock (m_lock)
            {
                object cache;
                m_propertyCaches.TryGetValue(new KeyValuePair<Type, string>(type, parentNamespace), out cache);
                return cache;
            }
        }

        public void SetPropertyCache(Type type, string parentNamespace, object cache)
        {
            lock (m_lock)
            {
                m_propertyCaches[new KeyValuePair<Type, string>(type, parentNamespace)] = cache;
            }
        }

        // Each call returns new attribute instances, which the reader/writer completes in place.
        public XmlAttributeAttribute[] GetXmlAttributeAttributes(PropertyInfo info)
        {
            return (XmlAttributeAttribute[])info.GetCustomAttributes(typeof(XmlAttributeAttribute), true);
        }

        public XmlTextAttribute[] GetXmlTextAttributes(PropertyInfo info)
        {
            return (XmlTextAttribute[])info.GetCustomAttributes(typeof(XmlTextAttribute), true);
        }

        public XmlIgnoreAttribute[] GetXmlIgnoreAttributes(PropertyInfo info)
        {
            return (XmlIgnoreAttribute[])info.GetCustomAttributes(typeof(XmlIgnoreAttribute), true);
        }

        public XmlElementAttribute[] GetXmlElementAttributes(PropertyInfo info)
        {
            return (XmlElementAttribute[])info.GetCustomAttributes(typeof(XmlElementAttribute), true);
        }

        public XmlAnyElementAttribute[] GetXmlAnyElementAttributes(PropertyInfo info)
        {
            return (XmlAnyElementAttribute[])info.GetCustomAttributes(typeof(XmlAnyElementAttribute), true);
        }

        #endregion

        #region Change notification

        /// <summary>
        /// Registers <paramref name="readerWriter"/> as bound to the element at <paramref name="navigator"/>.
        /// Only a weak reference is kept.
        /// </summary>
        public void Subscribe(IXPathReaderWriter readerWriter, XPathNavigator navigator)
        {
            lock (m_lock)
            {
                XPathReaderWriterWeakList list;
                if (!m_subscriptions.TryGetValue(navigator, out list))
                {
                    list = new XPathReaderWriterWeakList();
                    m_subscriptions.Add(navigator.Clone(), list);
                }
                list.Add(readerWriter);

                XPathRichNavigator richNavigator = navigator as XPathRichNavigator;
                if (richNavigator != null && !m_documents.Contains(richNavigator.Document))
                {
                    XPathNavigator listener = navigator.Clone();
                    IXPathNavigatorEdit edit = (IXPathNavigatorEdit)listener;
                    edit.NodeChanged += Document_NodeChanged;
                    edit.NodeInserted += Document_NodeInserted;
                    edit.NodeRemoved += Document_NodeRemoved;
                    m_documents.Add(richNavigator.Document);
                    m_documentListeners.Add(listener);
                }
            }
        }

        /// <summary>
        /// Removes <paramref name="readerWriter"/>, and the entries of collected reader/writers, from
        /// the element at <paramref name="navigator"/>. Called from finalizers too.
        /// </summary>
        public void Unsubscribe(IXPathReaderWriter readerWriter, XPathNavigator navigator)
        {
            lock (m_lock)
            {
                XPathReaderWriterWeakList list;
                if (m_subscriptions.TryGetValue(navigator, out list))
                {
                    list.Remove(readerWriter);
                    list.Collect();
                    if (list.Count == 0)
                    {
                        m_subscriptions.Remove(navigator);
                    }
                }
            }
        }

        private IEnumerable<IXPathReaderWriter> GetSubscribers(XPathNavigator navigator)
        {
            XPathReaderWriterWeakList list = null;
            if (navigator != null)
            {
                lock (m_lock)
                {
                    m_subscriptions.TryGetValue(navigator, out list);
                }
            }
            return (IEnumerable<IXPathReaderWriter>)list ?? new IXPathReaderWriter[0];
        }

        private static XPathNavigator GetParent(XPathNavigator node)
        {
            XPathNavigator parent = node.Clone();
            return parent.MoveToParent() ? parent : null;
        }

        /// <summary>
        /// An attribute or the simple content of an element changed: the owner of the attribute, or
        /// the element and its owner, are told.
        /// </summary>
        private void OnValueChanged(XPathNavigator node, XPathNavigator parent)
        {
            if (node.NodeType == XPathNodeType.Attribute)
            {
                foreach (IXPathReaderWriter readerWriter in GetSubscribers(parent))
                {
                    readerWriter.OnXmlChanged(node.LocalName, node.NamespaceURI);
                }
                return;
            }

            if (node.NodeType != XPathNodeType.Element)
            {
                node = parent;
                parent = node != null ? GetParent(node) : null;
            }
            if (node != null && node.NodeType == XPathNodeType.Element)
            {
                foreach (IXPathReaderWriter readerWriter in GetSubscribers(node))
                {
                    readerWriter.OnXmlChanged();
                }
                foreach (IXPathReaderWriter readerWriter in GetSubscribers(parent))
                {
                    readerWriter.OnXmlChanged(node.LocalName, node.NamespaceURI);
                }
            }
        }

        private void Document_NodeChanged(object sender, NodeChangedEventArgs e)
        {
            XPathNavigator node = e.Node;
            OnValueChanged(node, GetParent(node));
        }

        private void Document_NodeInserted(object sender, NodeChangedEventArgs e)
        {
            XPathNavigator node = e.Node;
            XPathNavigator parent = GetParent(node);
            if (node.NodeType == XPathNodeType.Element)
            {
                foreach (IXPathReaderWriter readerWriter in GetSubscribers(parent))
                {
                    readerWriter.OnElementInserted(node.Clone());
                }
            }
            else
            {
                OnValueChanged(node, parent);
            }
        }

        private void Document_NodeRemoved(object sender, NodeChangedEventArgs e)
        {
            XPathNavigator node = e.Node;
            XPathNavigator parent = e.Parent ?? GetParent(node);
            if (node.NodeType == XPathNodeType.Element)
            {
                foreach (IXPathReaderWriter readerWriter in GetSubscribers(parent))
                {
                    readerWriter.OnElementRemoving(node.Clone());
                }
            }
            else
            {
                OnValueChanged(node, parent);
            }
        }

        #endregion
    }
}
