/*
 * Mirrors the properties of a type T onto one XML node that an XPathNavigator points at. Values
 * are read out of the XML, changes are written back into it, and PropertyChanged is raised on the
 * parent object when the XML changes. The constructor takes a per-type property cache from the
 * factory, or builds one. That cache maps each public property, by its Xml*Attribute, to a
 * Property subclass (attribute, text, element, list, any-element or ignored), and maps qualified
 * XML names back to property names. One of the three Initialize calls then fills either the node
 * or the parent object, with OnInitialize callbacks to the parent around it. After that, the
 * parent routes its gets and sets through GetPropertyValue, SetPropertyValue and
 * SourcePropertyChanged, and XML edits arrive through the IXPathReaderWriter notification methods.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

using DordaVio.Xml.Library;

namespace DordaVio.Xml
{
	/// <summary>
	/// Properties whose getter or setter is abstract on T are read straight from the XML every
	/// time. All other properties are stored on Parent and copied into the XML when they change.
	/// </summary>
	public class XPathReaderWriter<T> : INotifyPropertyChanged, IXPathReaderWriter
	{
		/// <summary>
		/// The object whose properties are mirrored, and the sender of every PropertyChanged event
		/// this class raises.
		/// </summary>
		private readonly object m_parent;
		/// <summary>
		/// Namespace given to XmlElement names that declare none. It is also part of the key under
		/// which the property cache is stored.
		/// </summary>
		private readonly string m_parentNamespace;
		/// <summary>
		/// While set, OnPropertyChanged raises nothing.
		/// </summary>
		private bool m_suppressPropertyChanged;
		/// <summary>
		/// While set, SetPropertyValue, SourcePropertyChanged and the text, element and any-element
		/// setters leave the XML untouched, so values being loaded into Parent are not written
		/// back.
		/// </summary>
		private bool m_updatingFromXml;
		private readonly Type m_abstractType;
		/// <summary>
		/// Positioned on the element this instance owns. Most Property code clones it before
		/// moving, so this position stays put.
		/// </summary>
		private readonly XPathNavigator m_navigator;
		private readonly XPathReaderWriterFactory m_factory;
		/// <summary>
		/// Every public instance property of T, base-class properties first. This array, the next
		/// three collections and the Property objects in them are shared through the cache by every
		/// instance with the same T and namespace.
		/// </summary>
		private readonly PropertyInfo[] m_properties;
		private readonly Dictionary<string, Property> m_propertyData = new Dictionary<string,Property>();
		private readonly List<string> m_elementProperties = new List<string>();
		private readonly Dictionary<XmlQualifiedName, string> m_xmlToProperty = new Dictionary<XmlQualifiedName,string>();
		/// <summary>
		/// Per-instance list wrappers, one per ListProperty, created the first time the list is
		/// read.
		/// </summary>
		private readonly Dictionary<string, IXPathListReaderWriter> m_listReaderWriters = new Dictionary<string, IXPathListReaderWriter>();

		/// <summary>
		/// The four cache collections are taken by reference and replace the field initializers, so
		/// they must never be modified per instance. Subscribe is paired with the Unsubscribe in
		/// the finalizer, and both are keyed by this instance and its navigator.
		/// </summary>
		public XPathReaderWriter(object parent, XPathNavigator navigator, XPathReaderWriterFactory factory, string parentNamespace)
		{
			m_parent = parent;
			m_navigator = navigator;
			m_factory = factory;

			m_abstractType = typeof(T);
			m_parentNamespace = parentNamespace;

			PropertyCache cache = CreatePropertyCache(factory, m_abstractType, parentNamespace);
			m_elementProperties = cache.m_elementProperties;
			m_propertyData = cache.m_propertyData;
			m_xmlToProperty = cache.m_xmlToProperty;
			m_properties = cache.m_properties;

			m_factory.Subscribe(this, m_navigator);
		}

		/// <summary>
		/// Runs on the finalizer thread once the instance is unreachable, and undoes the Subscribe
		/// from the constructor.
		/// </summary>
		~XPathReaderWriter()
		{
			m_factory.Unsubscribe(this, m_navigator);
		}

		public object Parent
		{
			get
			{
				return m_parent;
			}
		}

		/// <summary>
		/// With a source object, its property values are copied in. With null, defaults and the
		/// parent's current values are used. The parent sees CopyingProperties before the work and
		/// Initialized after it.
		/// </summary>
		void IXPathReaderWriter.InitializeFromSource(object source)
		{
			IXPathReaderWriterInitialize initialize = Parent as IXPathReaderWriterInitialize;

			if (initialize != null)
			{
				initialize.OnInitialize(XPathReaderWriterState.CopyingProperties, m_navigator, m_factory);
			}

			if (source != null)
			{
				CopyProperties(source);
			}
			else
			{
				InitializeProperties();
			}

			if (initialize != null)
			{
				initialize.OnInitialize(XPathReaderWriterState.Initialized, m_navigator, m_factory);
			}
		}
		
		/// <summary>
		/// Pushes the XML values into Parent through its property setters. Abstract properties are
		/// skipped because they are never stored and are read from the XML on demand. Both flags
		/// are held for the whole loop so that setter code calling back into this class does not
		/// rewrite the XML it is reading from.
		/// </summary>
		void IXPathReaderWriter.InitializeFromXml()
		{
			IXPathReaderWriterInitialize initialize = Parent as IXPathReaderWriterInitialize;

			if (initialize != null)
			{
				initialize.OnInitialize(XPathReaderWriterState.ReadingXml, m_navigator, m_factory);
			}

			m_suppressPropertyChanged = true;
			m_updatingFromXml = true;

			foreach (Property p in m_propertyData.Values)
			{
				if (!p.IsAbstract)
				{
					p.UpdateFromXml(m_navigator, this);
				}
			}

			m_updatingFromXml = false;
			m_suppressPropertyChanged = false;

			if (initialize != null)
			{
				initialize.OnInitialize(XPathReaderWriterState.Initialized, m_navigator, m_factory);
			}
		}

		/// <summary>
		/// The parent sees CreatedNew before the node is filled, then InitializingNew and
		/// Initialized after it.
		/// </summary>
		void IXPathReaderWriter.InitializeNew()
		{
			IXPathReaderWriterInitialize initialize = Parent as IXPathReaderWriterInitialize;

			if (initialize != null)
			{
				initialize.OnInitialize(XPathReaderWriterState.CreatedNew, m_navigator, m_factory);
			}

			InitializeProperties();

			if (initialize != null)
			{
				initialize.OnInitialize(XPathReaderWriterState.InitializingNew, m_navigator, m_factory);
			}
			if (initialize != null)
			{
				initialize.OnInitialize(XPathReaderWriterState.Initialized, m_navigator, m_factory);
			}
		}

		/// <summary>
		/// Read by the nested Property classes, which only receive this instance as a parameter.
		/// </summary>
		internal bool UpdatingFromXml
		{
			get
			{
				return m_updatingFromXml;
			}
		}

		/// <summary>
		/// BindingList properties are merged rather than assigned: each item of the source's list
		/// is appended to Parent's existing list, so Parent's list object keeps its identity. For
		/// example, a source list of 2 items added to a parent list of 1 gives 3. Other writable
		/// properties go to the XML when they are abstract (they have no storage on Parent) and to
		/// Parent's setter otherwise. Read-only non-list properties are skipped.
		/// </summary>
		private void CopyProperties(object source)
		{
			List<KeyValuePair<Property, object>> attributes = new List<KeyValuePair<Property, object>>();

			foreach (PropertyInfo info in m_properties)
			{
				Property p;
				if (m_propertyData.TryGetValue(info.Name, out p))
				{
					if (p.IsBindingList)
					{
						IList list = info.GetValue(source, null) as IList;
						IList parentList = info.GetValue(Parent, null) as IList;
						if (list != null && parentList != null)
						{
							foreach (object item in list)
							{
								parentList.Add(item);
							}
						}
					}
					else if (info.CanWrite)
					{
						object propertyValue = info.GetValue(source, null);
						if (p.IsAbstract)
						{
							if (!m_updatingFromXml)
							{
								p.SetValue(m_navigator, propertyValue, this);
							}
						}
						else
						{
							info.SetValue(Parent, propertyValue, null);
						}
					}
				}
			}

			if (attributes.Count > 0)
			{
				XmlWriter writer = m_navigator.CreateAttributes();

				foreach (KeyValuePair<Property, object> pair in attributes)
				{
					((pair.Key as AttributeProperty)).WriteAttributeValue(writer, pair.Value);
				}

				writer.Close();
			}
		}

		/// <summary>
		/// Attribute properties are collected first and written in one batch through a single
		/// CreateAttributes writer after the loop. Abstract text properties get their default.
		/// Abstract element properties get an empty child element only when MinOccurs is above
		/// zero. For example, the default of 1 creates a required child, while XmlOccurs
		/// MinOccurs=0 leaves it absent. Non-abstract properties copy Parent's current value into
		/// the XML.
		/// </summary>
		private void InitializeProperties()
		{
			List<KeyValuePair<Property, object>> attributes = new List<KeyValuePair<Property, object>>();

			foreach (PropertyInfo info in m_properties)
			{
				Property p;
				if (m_propertyData.TryGetValue(info.Name, out p) && info.CanWrite)
				{
					if (p.IsAbstract)
					{
						if (p is AttributeProperty)
						{
							if (!m_updatingFromXml)
							{
								object defaultValue = p.GetDefaultValue(this);
								attributes.Add(new KeyValuePair<Property, object>(p, defaultValue));
							}
						}
						else if (p is TextProperty)
						{
							if (!m_updatingFromXml)
							{
								object defaultValue = p.GetDefaultValue(this);
								p.SetValue(m_navigator, defaultValue, this);
							}
						}
						else if (p is ElementProperty)
						{
							if (p.MinOccurs > 0)
							{
								((p as ElementProperty)).InitializeNew(m_navigator, this);
							}
						}
					}
					else
					{
						if (!m_updatingFromXml)
						{
							object propertyValue = info.GetValue(Parent, null);
							p.SetValue(m_navigator, propertyValue, this);
						}
					}
				}
			}

			// The attributes are added to the node when the writer is closed, so Close must come
			// after the last WriteAttributeValue.
			if (attributes.Count > 0)
			{
				XmlWriter writer = m_navigator.CreateAttributes();

				foreach (KeyValuePair<Property, object> pair in attributes)
				{
					((pair.Key as AttributeProperty)).WriteAttributeValue(writer, pair.Value);
				}

				writer.Close();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// A name with no Property falls back to the factory's default for Parent. The cast to PT
		/// throws InvalidCastException when the stored value has another type.
		/// </summary>
		public PT GetPropertyValue<PT>(string propertyName)
		{

			PT value;
			Property p;
			if (m_propertyData.TryGetValue(propertyName, out p))
			{
				value = (PT)p.GetValue(m_navigator, this);
			}
			else
			{
				value = (PT)GetDefaultValue(propertyName);
			}

			return value;
		}

		/// <summary>
		/// Ignored while loading from XML and for names that have no Property. Otherwise the value
		/// goes into the XML, even for abstract properties.
		/// </summary>
		public void SetPropertyValue<PT>(string propertyName, PT value)
		{
			Property p;
			if (!m_updatingFromXml)
			{
				if (m_propertyData.TryGetValue(propertyName, out p))
				{
					p.SetValue(m_navigator, value, this);
				}
			}
		}

		/// <summary>
		/// Called by the parent after one of its own stored properties changed, to copy the new
		/// value into the XML. Suppression covers the write, so change notifications that the write
		/// triggers through this instance are swallowed. The event is then raised once for the
		/// name. Abstract properties are skipped because they already live in the XML.
		/// </summary>
		public void SourcePropertyChanged(PropertyChangedEventArgs e)
		{
			m_suppressPropertyChanged = true;
			Property p;
			if (!m_updatingFromXml)
			{
				if (m_propertyData.TryGetValue(e.PropertyName, out p))
				{
					if (!p.IsAbstract)
					{
						object value = p.Info.GetValue(Parent, null);
						p.SetValue(m_navigator, value, this);
					}
				}
			}
			m_suppressPropertyChanged = false;
			OnPropertyChanged(e.PropertyName);
		}

		private object GetDefaultValue(string propertyName)
		{
			return m_factory.GetDefaultValue(Parent, propertyName);
		}

		/// <summary>
		/// Walks the child elements in the order of m_elementProperties, skipping the run of
		/// elements that matches each earlier property, and reports where the named property's
		/// element is or belongs. OnParent means there are no element children and the navigator
		/// has not moved. OnElement means the navigator is on the first matching element.
		/// AfterElement means it is on the first later sibling, so a new element goes before it.
		/// BeforeElement means the children ran out and it is on the last element, so a new element
		/// goes after it. For example, with properties A, B, C and children a, a, c, asking for B
		/// skips both a elements and returns AfterElement positioned on c.
		/// </summary>
		internal RelativePosition MoveToPropertyEx(string propertyName, XPathNavigator navigator)
		{
			RelativePosition position = RelativePosition.OnParent;
			if (navigator.MoveToChild(XPathNodeType.Element))
			{
				position = RelativePosition.BeforeElement;
				bool end = false;
				foreach (string name in m_elementProperties)
				{
					// skip the elements belonging to the properties that precede
					// the specified property
					XmlElementAttribute[] xmlElements = (XmlElementAttribute[])m_propertyData[name].Attributes;
					if (propertyName != name)
					{
						// Once MoveToNext fails, the navigator stays on the last child and no
						// further property skips anything.
						while (!end && Matches(navigator, xmlElements))
						{
							end = !navigator.MoveToNext(XPathNodeType.Element);
						}
					}
					else
					{
						if (Matches(navigator, xmlElements))
						{
							position = RelativePosition.OnElement;
							break;
						}
						else
						{
							// The children ran out before a later sibling was found, so position
							// keeps BeforeElement and the navigator stays on the last child.
							if (end)
							{
								break;
							}
							else
							{
								position = RelativePosition.AfterElement;
								break;
							}
						}
					}
				}
			}
			return position;
		}

		/// <summary>
		/// determines if the XPathNavigator position matches the element name in a
		/// XmlElementAtribute
		/// </summary>
		private bool Matches(XPathNavigator navigator, XmlElementAttribute[] testXmlElements)
		{
			// Name and namespace must both match exactly. The property constructors have already
			// filled in empty names and namespaces, so the attribute values are complete here.
			bool match = false;
			for (int i = 0; i < testXmlElements.Length; i++)
			{
				if (testXmlElements[i].ElementName == navigator.LocalName && testXmlElements[i].Namespace == navigator.NamespaceURI)
				{
					match = true;
					break;
				}
			}

			return match;
		}

		#region IXPathReaderWriter Members

		/// <summary>
		/// A clone is returned so that callers can move it without disturbing this instance's
		/// position.
		/// </summary>
		XPathNavigator IXPathReaderWriter.Navigator
		{
			get
			{
				return m_navigator.Clone();
			}
		}

		XPathReaderWriterFactory IXPathReaderWriter.Factory
		{
			get
			{
				return m_factory;
			}
		}

		/// <summary>
		/// The inserted element's qualified name picks the property. A list property forwards the
		/// element to its list wrapper, and any other property only raises a change. Names that no
		/// property claims are ignored.
		/// </summary>
		void IXPathReaderWriter.OnElementInserted(XPathNavigator navigator)
		{
			string propertyName;
			if (m_xmlToProperty.TryGetValue(new XmlQualifiedName(navigator.LocalName, navigator.NamespaceURI), out propertyName))
			{
				Property p;
				if (m_propertyData.TryGetValue(propertyName, out p))
				{
					if (p is ListProperty)
					{
						((p as ListProperty)).ElementInserted(navigator, this);
					}
					else
					{
						OnPropertyChanged(propertyName);
					}
				}
			}
		}

		void IXPathReaderWriter.OnElementRemoving(XPathNavigator navigator)
		{
			string propertyName;
			// Same lookup as on insert. Removal is reported before the element goes, so the list
			// wrapper can still read it.
			if (m_xmlToProperty.TryGetValue(new XmlQualifiedName(navigator.LocalName, navigator.NamespaceURI), out propertyName))
			{
				Property p;
				if (m_propertyData.TryGetValue(propertyName, out p))
				{
					if (p is ListProperty)
					{
						((p as ListProperty)).ElementRemoving(navigator, this);
					}
					else
					{
						OnPropertyChanged(propertyName);
					}
				}
			}
		}

		/// <summary>
		/// Attribute and element names are both in m_xmlToProperty. Text and any-element properties
		/// register no names, so their changes never match here.
		/// </summary>
		void IXPathReaderWriter.OnXmlChanged(string name, string namespaceUri)
		{
			string propertyName;
			if (m_xmlToProperty.TryGetValue(new XmlQualifiedName(name, namespaceUri), out propertyName))
			{
				OnPropertyChanged(propertyName);
			}
		}

		/// <summary>
		/// An empty property name is the INotifyPropertyChanged signal that all properties changed.
		/// The refresh is then pushed down into every element value that has its own reader-writer.
		/// </summary>
		void IXPathReaderWriter.OnXmlChanged()
		{
			OnPropertyChanged(string.Empty);
			foreach (string name in m_elementProperties)
			{
				Property p;
				if (m_propertyData.TryGetValue(name, out p))
				{
					object obj = p.GetValue(m_navigator, this);
					IHasXPathReaderWriter hasReaderWriter = obj as IHasXPathReaderWriter;
					if (hasReaderWriter != null)
					{
						hasReaderWriter.GetXPathReaderWriter().OnXmlChanged();
					}

				}
			}
		}

		#endregion

		/// <summary>
		/// Builds each Property once per T and namespace and stores the result in the factory. Per
		/// property, the first kind found wins, in this order: XmlAttribute, XmlText, XmlIgnore,
		/// XmlElement, XmlAnyElement. A second XmlText property, or any property with none of these
		/// attributes, throws InvalidOperationException. In that case nothing is stored, because
		/// SetPropertyCache runs only after the whole loop succeeds.
		/// </summary>
		private static PropertyCache CreatePropertyCache(XPathReaderWriterFactory factory, Type abstractType, string parentNamespace)
		{
			PropertyCache cache = factory.GetPropertyCache(abstractType, parentNamespace) as PropertyCache;
			if (cache == null)
			{
				// the values here need to be cached
				cache = new PropertyCache();

				string textProperty = null;

				// get all the properties for the type, in order from least derived type to most devired type
				cache.m_properties = GetPropertiesInOrder(abstractType);
				foreach (PropertyInfo info in cache.m_properties)
				{
					// a property can have multiple custom attribues but only one persistence attribute
					Property property = null;

					// look for XmlAttribytes
					if (property == null)
					{
						XmlAttributeAttribute[] xml = factory.GetXmlAttributeAttributes(info);
						if (xml.Length > 0)
						{
							property = new AttributeProperty(info, xml, factory);
						}
					}

					// look for XmlText
					if (property == null)
					{
						XmlTextAttribute[] xml = factory.GetXmlTextAttributes(info);
						if (xml.Length > 0)
						{
							if (textProperty != null)
							{
								string msg = string.Format("The XmlTextAttribute cannot be applied to the {0} property. It is already being used on the {1} property.", info.Name, textProperty);
								throw new InvalidOperationException(msg);
							}

							property = new TextProperty(info, xml, factory);
							textProperty = property.Name;
						}
					}

					// look for XmlIgnore
					if (property == null)
					{
						XmlIgnoreAttribute[] xml = factory.GetXmlIgnoreAttributes(info);
						if (xml.Length > 0)
						{
							property = new IgnoreProperty(info, xml, factory);
						}
					}

					// look for XmlElements
					if (property == null)
					{
						XmlElementAttribute[] xml = factory.GetXmlElementAttributes(info);
						if (xml.Length > 0)
						{
							if (IsBindingList(info.PropertyType))
							{
								property = new ListProperty(info, xml, factory, parentNamespace);
							}
							else
							{
								property = new ElementProperty(info, xml, factory, parentNamespace);
							}
							// Element and list properties are recorded in declaration order, which
							// is the order MoveToPropertyEx expects their elements to appear in.
							cache.m_elementProperties.Add(property.Name);
						}
					}

					// look for XmlAnyElement
					if (property == null)
					{
						XmlAnyElementAttribute[] xml = factory.GetXmlAnyElementAttributes(info);
						if (xml.Length > 0)
						{
							property = new AnyElementProperty(info, xml, factory, parentNamespace);
						}
					}

					// check to see if the property got recognized
					if (property != null)
					{
						// If two properties claim the same qualified name, the first one keeps it
						// for change routing.
						foreach (XmlQualifiedName qn in property.QNames)
						{
							if (!cache.m_xmlToProperty.ContainsKey(qn))
							{
								cache.m_xmlToProperty.Add(qn, property.Name);
							}
						}

						// Names are unique here because GetPropertiesInOrder keeps one
						// PropertyInfo per name.
						cache.m_propertyData.Add(property.Name, property);
					}
					else
					{
						// the property code is fined with the specifed attributes, so let the developer know
						string msg = string.Format("{0}.{1} does not have any XML attributes. Please add either an XmlAttribute, XmlElement, XmlText or XmlIgnore attribute.", abstractType.Name, info.Name);
						throw new InvalidOperationException(msg);
					}
				}
				factory.SetPropertyCache(abstractType, parentNamespace, cache);
			}
			return cache;
		}

		/// <summary>
		/// Copies the collected properties out in the dictionary's enumeration order.
		/// </summary>
		private static PropertyInfo[] GetPropertiesInOrder(Type abstractType)
		{
			Dictionary<string, PropertyInfo> allProperties = new Dictionary<string, PropertyInfo>();
			GetPropertiesInOrderInternal(abstractType, allProperties);

			// copy the values to an array
			PropertyInfo[] properties = new PropertyInfo[allProperties.Count];
			allProperties.Values.CopyTo(properties, 0);

			return properties;
		}

		/// <summary>
		/// Recurses to the root type first, so base-class properties are added before derived ones.
		/// A property redeclared or overridden further down keeps the base PropertyInfo because the
		/// first name wins, so an abstract declaration keeps its abstract accessors.
		/// </summary>
		private static void GetPropertiesInOrderInternal(Type type, Dictionary<string, PropertyInfo> allProperties)
		{
			if (type.BaseType != null)
			{
				GetPropertiesInOrderInternal(type.BaseType, allProperties);
			}

			// Only public instance properties count. Static and non-public ones are never mapped.
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			foreach (PropertyInfo info in properties)
			{
				if (!allProperties.ContainsKey(info.Name))
				{
					allProperties.Add(info.Name, info);
				}
			}
		}

		/// <summary>
		/// Raised with Parent as the sender, not this instance, so that listeners see the object
		/// they bound to.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (!m_suppressPropertyChanged)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(Parent, new PropertyChangedEventArgs(propertyName));
				}
			}
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate name. The only caller adds a wrapper after
		/// GetListReaderWriter has returned null.
		/// </summary>
		private void AddListReaderWriter(string propertyName, IXPathListReaderWriter listReaderWriter)
		{
			m_listReaderWriters.Add(propertyName, listReaderWriter);
		}

		private IXPathListReaderWriter GetListReaderWriter(string propertyName)
		{
			IXPathListReaderWriter listReaderWriter;
			m_listReaderWriters.TryGetValue(propertyName, out listReaderWriter);
			return listReaderWriter;
		}

		/// <summary>
		/// True only for a closed BindingList&lt;X&gt; itself. A subclass of BindingList, or any
		/// other list type, is mapped as a single element.
		/// </summary>
		private static bool IsBindingList(Type type)
		{
			bool bindingList = false;
			if (type.IsGenericType)
			{
				Type genericTypeDef = type.GetGenericTypeDefinition();
				if (genericTypeDef == typeof(BindingList<>))
				{
					bindingList = true;
				}
			}
			return bindingList;
		}

		/// <summary>
		/// Parses XSD lexical forms through XmlConvert, so the result does not depend on the
		/// current culture. For example, "true" or "1" gives true. DateTime values are converted to
		/// UTC. Text that does not parse throws FormatException from XmlConvert. An enum never
		/// reaches here, because callers handle enums before calling this.
		/// </summary>
		private static object FromXml(string value, TypeCode typeCode, Type type)
		{
			object obj = null;
			switch (typeCode)
			{
				case TypeCode.Boolean:
					obj = XmlConvert.ToBoolean(value);
					break;

				case TypeCode.Byte:
					obj = XmlConvert.ToByte(value);
					break;

				case TypeCode.SByte:
					obj = XmlConvert.ToSByte(value);
					break;

				case TypeCode.Char:
					obj = XmlConvert.ToChar(value);
					break;

				case TypeCode.DateTime:
					obj = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
					break;

				case TypeCode.Int16:
					obj = XmlConvert.ToInt16(value);
					break;

				case TypeCode.Int32:
					obj = XmlConvert.ToInt32(value);
					break;

				case TypeCode.Int64:
					obj = XmlConvert.ToInt64(value);
					break;

				case TypeCode.UInt16:
					obj = XmlConvert.ToUInt16(value);
					break;

				case TypeCode.UInt32:
					obj = XmlConvert.ToUInt32(value);
					break;

				case TypeCode.UInt64:
					obj = XmlConvert.ToUInt64(value);
					break;

				case TypeCode.Single:
					obj = XmlConvert.ToSingle(value);
					break;

				case TypeCode.Double:
					obj = XmlConvert.ToDouble(value);
					break;

				case TypeCode.Decimal:
					obj = XmlConvert.ToDecimal(value);
					break;

				case TypeCode.String:
					obj = value.ToString();
					break;

				// Of the types whose TypeCode is Object, only TimeSpan and Guid are supported.
				case TypeCode.Object:
					{
						if (type == typeof(TimeSpan))
						{
							obj = XmlConvert.ToTimeSpan(value);
						}
						else if (type == typeof(Guid))
						{
							obj = XmlConvert.ToGuid(value);
						}
					}
					break;
			}

			// Every supported case produces a boxed non-null value, so null here means the type
			// was not handled: DBNull, Empty or another object type.
			if (obj == null)
			{
				string msg = string.Format("XPathReaderWriter property types must be supported by XmlConvert ({0})", type.FullName);
				throw new ArgumentException(msg);
			}

			return obj;
		}

		/// <summary>
		/// The inverse of FromXml. For example, a double 2.5 becomes "2.5", and a DateTime is
		/// written in UTC form. A null string becomes an empty string rather than null.
		/// </summary>
		private static string ToXml(object value, TypeCode typeCode)
		{
			string xmlString = null;
			switch (typeCode)
			{
				case TypeCode.Boolean:
					xmlString = XmlConvert.ToString((bool)value);
					break;
				case TypeCode.Byte:
					xmlString = XmlConvert.ToString((Byte)value);
					break;
				case TypeCode.SByte:
					xmlString = XmlConvert.ToString((sbyte)value);
					break;
				case TypeCode.Char:
					xmlString = XmlConvert.ToString((Char)value);
					break;
				case TypeCode.DateTime:
					xmlString = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.Utc);
					break;
				case TypeCode.Int16:
					xmlString = XmlConvert.ToString((Int16)value);
					break;
				case TypeCode.Int32:
					xmlString = XmlConvert.ToString((int)value);
					break;
				case TypeCode.Int64:
					xmlString = XmlConvert.ToString((Int64)value);
					break;
				case TypeCode.UInt16:
					xmlString = XmlConvert.ToString((UInt16)value);
					break;
				case TypeCode.UInt32:
					xmlString = XmlConvert.ToString((UInt32)value);
					break;
				case TypeCode.UInt64:
					xmlString = XmlConvert.ToString((UInt64)value);
					break;
				case TypeCode.Single:
					xmlString = XmlConvert.ToString((Single)value);
					break;
				case TypeCode.Double:
					xmlString = XmlConvert.ToString((Double)value);
					break;
				case TypeCode.Decimal:
					xmlString = XmlConvert.ToString((Decimal)value);
					break;
				case TypeCode.String:
					xmlString = value != null ? value.ToString() : String.Empty;
					break;
				case TypeCode.Object:
					{
						Type type = value.GetType();
						if (type == typeof(TimeSpan))
						{
							xmlString = XmlConvert.ToString((TimeSpan)value);
						}
						else if (type == typeof(Guid))
						{
							xmlString = XmlConvert.ToString((Guid)value);
						}
					}
					break;
			}

			// Null means the TypeCode or runtime type had no case, which raises the same
			// ArgumentException as on read.
			if (xmlString == null)
			{
				string msg = string.Format("XPathReaderWriter property types must be supported by XmlConvert ({0})", value.GetType().FullName);
				throw new ArgumentException(msg);
			}

			return xmlString;
		}

		/// <summary>
		/// Maps one reflected property to XML. Instances are shared through the cache by every
		/// reader-writer of the same T and namespace, so per-owner data is always passed in as
		/// readerWriter and never stored here.
		/// </summary>
		private abstract class Property
		{
			public readonly string Name;
			public readonly PropertyInfo Info;

			/// <summary>
			/// ValueType is the item type X when the property is a BindingList&lt;X&gt;, and the
			/// property type otherwise.
			/// </summary>
			public readonly bool IsBindingList;
			public readonly bool IsEnum;
			public readonly Attribute[] Attributes;
			/// <summary>
			/// True when either public accessor is abstract. Such a property has no storage on
			/// Parent and is read from the XML.
			/// </summary>
			public readonly bool IsAbstract;

			/// <summary>
			/// TypeCode of ValueType. For an enum this is the underlying integer code, but enums
			/// are converted through m_xmlEnumConverter instead.
			/// </summary>
			public readonly TypeCode TypeCode;
			public readonly Type ValueType;

			protected readonly XPathReaderWriterFactory Factory;
			/// <summary>
			/// Both counts stay 0 unless a subclass constructor sets them.
			/// </summary>
			protected int m_minOccurs;
			protected int m_maxOccurs;
			/// <summary>
			/// Null unless ValueType is an enum, and the factory may still return null for an enum.
			/// Code that reads or writes values checks for null and falls back to defaults or
			/// writes nothing.
			/// </summary>
			protected readonly XmlEnumConverter m_xmlEnumConverter;

			/// <summary>
			/// The default is fetched once, through whichever reader-writer asks first, and then
			/// reused for every owner that shares this Property.
			/// </summary>
			private bool m_haveDefaultValue;
			private object m_defaultValue;

			public abstract XmlQualifiedName[] QNames { get; }
			public abstract object GetValue(XPathNavigator navigator, XPathReaderWriter<T> readerWriter);
			public abstract void SetValue(XPathNavigator navigator, object value, XPathReaderWriter<T> readerWriter);
			protected abstract object GetValueFromXml(XPathNavigator navigator, XPathReaderWriter<T> readerWriter);

			public Property(PropertyInfo info, Attribute[] attributes, XPathReaderWriterFactory factory)
			{
				Name = info.Name;
				Info = info;
				Attributes = attributes;
				Factory = factory;

				// GetGetMethod and GetSetMethod return only public accessors, so a non-public
				// accessor has no effect on IsAbstract.
				MethodInfo getMethod = info.GetGetMethod();
				if (getMethod != null)
				{
					if (getMethod.IsAbstract)
					{
						IsAbstract = true;
					}
				}

				MethodInfo setMethod = info.GetSetMethod();
				if (setMethod != null)
				{
					if (setMethod.IsAbstract)
					{
						IsAbstract = true;
					}
				}

				if (info.PropertyType.IsGenericType)
				{
					Type genericTypeDef = info.PropertyType.GetGenericTypeDefinition();
					if (genericTypeDef == typeof(BindingList<>))
					{
						IsBindingList = true;
						ValueType = info.PropertyType.GetGenericArguments()[0];
					}
				}

				if (!IsBindingList)
				{
					ValueType = Info.PropertyType;
				}

				IsEnum = ValueType.IsEnum;

				if (IsEnum)
				{
					m_xmlEnumConverter = Factory.GetXmlEnumConverter(ValueType);
				}

				TypeCode = Type.GetTypeCode(ValueType);
			}

			/// <summary>
			/// The value is assigned through Parent's own setter via reflection.
			/// </summary>
			public void UpdateFromXml(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				// skip IgnoreProperty
				if (!(this is IgnoreProperty))
				{
					object value = GetValueFromXml(navigator, readerWriter);
					Info.SetValue(readerWriter.Parent, value, null);
				}
			}

			public object GetDefaultValue(XPathReaderWriter<T> readerWriter)
			{
				if (!m_haveDefaultValue)
				{
					m_defaultValue = readerWriter.GetDefaultValue(Name);
					m_haveDefaultValue = true;
				}

				return m_defaultValue;
			}

			public int MinOccurs
			{
				get
				{
					return m_minOccurs;
				}
			}

			public int MaxOccurs
			{
				get
				{
					return m_maxOccurs;
				}
			}
		}

		/// <summary>
		/// Has no XML names, ignores writes and throws on reads, so an ignored property must never
		/// be read through GetPropertyValue.
		/// </summary>
		private class IgnoreProperty : Property
		{
			private readonly XmlQualifiedName[] m_qnames = new XmlQualifiedName[0];
			public IgnoreProperty(PropertyInfo info, Attribute[] attributes, XPathReaderWriterFactory factory)
				: base(info, attributes, factory)
			{
			}
			#region Overrides of Property

			public override XmlQualifiedName[] QNames
			{
				get
				{
					return m_qnames;
				}
			}

			public override object GetValue(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public override void SetValue(XPathNavigator navigator, object value, XPathReaderWriter<T> readerWriter)
			{
			}
			protected override object GetValueFromXml(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			#endregion
		}

		/// <summary>
		/// Maps to the owning element's own text content rather than to a child node. It registers
		/// no qualified names.
		/// </summary>
		private class TextProperty : Property
		{
			private readonly XmlQualifiedName[] m_qnames = new XmlQualifiedName[0];

			public TextProperty(PropertyInfo info, Attribute[] attributes, XPathReaderWriterFactory factory)
				: base(info, attributes, factory)
			{
			}


			#region Overrides of Property

			public override XmlQualifiedName[] QNames
			{
				get
				{
					return m_qnames;
				}
			}

			public override object GetValue(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				return GetValueFromXml(navigator, readerWriter);
			}

			/// <summary>
			/// Nothing is written when the type cannot be element content, or when an enum has no
			/// converter. A null string is written as empty text.
			/// </summary>
			public override void SetValue(XPathNavigator navigator, object value, XPathReaderWriter<T> readerWriter)
			{
				if (!readerWriter.UpdatingFromXml)
				{
					XmlTextAttribute attribute = Attributes[0] as XmlTextAttribute;
					if (Factory.CanBeElementContent(ValueType))
					{
						if (IsEnum)
						{
							if (m_xmlEnumConverter != null)
							{
								navigator.SetValue(m_xmlEnumConverter.ToString(value));
							}
						}
						else
						{
							string text = ToXml(value, TypeCode);
							if (text == null)
							{
								text = string.Empty;
							}
							navigator.SetValue(text);
						}
					}
				}
			}

			/// <summary>
			/// Unlike the setter, a type that cannot be element content is still parsed with
			/// FromXml.
			/// </summary>
			protected override object GetValueFromXml(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				object obj;
				XmlTextAttribute attribute = Attributes[0] as XmlTextAttribute;
				if (Factory.CanBeElementContent(ValueType))
				{
					if (IsEnum)
					{
						if (m_xmlEnumConverter != null)
						{
							obj = m_xmlEnumConverter.Parse(navigator.Value);
						}
						else
						{
							// With no enum converter the value cannot be parsed, so the factory
							// default for Parent is used.
							obj = Factory.GetDefaultValue(readerWriter.Parent, Name);
						}
					}
					else
					{
						obj = FromXml(navigator.Value, TypeCode, ValueType);
					}
				}
				else
				{
					obj = FromXml(navigator.Value, TypeCode, ValueType);
				}
				return obj;
			}
			#endregion
		}

		/// <summary>
		/// Maps a property to one attribute on the owning element. For example, a property Width
		/// with a bare [XmlAttribute] maps to the name Width in the empty namespace.
		/// </summary>
		private class AttributeProperty : Property
		{
			private readonly XmlAttributeAttribute m_xmlAttribute;
			private readonly XmlQualifiedName[] m_qnames;

			public AttributeProperty(PropertyInfo info, Attribute[] attributes, XPathReaderWriterFactory factory)
				: base(info, attributes, factory)
			{

				// A property may carry exactly one XmlAttributeAttribute. The defaults filled in
				// below are written onto the attribute object itself, so later reads of it see
				// them.
				if (attributes.Length == 1)
				{
					XmlAttributeAttribute attribute = (XmlAttributeAttribute)attributes[0];

					if (attribute.Namespace == null)
					{
						attribute.Namespace = String.Empty;
					}

					if (String.IsNullOrEmpty(attribute.AttributeName))
					{
						attribute.AttributeName = info.Name;
					}

					m_qnames = new XmlQualifiedName[1];
					m_qnames[0] = new XmlQualifiedName(attribute.AttributeName, attribute.Namespace);

					m_xmlAttribute = Attributes[0] as XmlAttributeAttribute;
				}
				else
				{
					string msg = string.Format("{0}.{1} contains multiple XmlAttributeAttribute attributes", info.DeclaringType.Name, info.Name);
					throw new InvalidOperationException(msg);
				}
			}

			#region Overrides of Property

			public override XmlQualifiedName[] QNames
			{
				get
				{
					return m_qnames;
				}
			}

			public override object GetValue(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				object value;
				if (IsAbstract)
				{
					value = GetValueFromXml(navigator, readerWriter);
				}
				else
				{
					value = Info.GetValue(readerWriter.Parent, null);
				}

				return value;
			}

			/// <summary>
			/// A null value, or an enum with no converter, removes the attribute if it exists. Any
			/// other value updates the existing attribute or creates one with no prefix.
			/// </summary>
			public override void SetValue(XPathNavigator navigator, object value, XPathReaderWriter<T> readerWriter)
			{
				// caller might need to reposition property
				navigator = navigator.Clone();

				string text = null;
				if (value != null)
				{
					if (IsEnum)
					{
						if (m_xmlEnumConverter != null)
						{
							text = m_xmlEnumConverter.ToString(value);
						}
					}
					else
					{
						text = ToXml(value, TypeCode);
					}
				}

				if (text != null)
				{
					if (navigator.MoveToAttribute(m_xmlAttribute.AttributeName, m_xmlAttribute.Namespace))
					{
						navigator.SetValue(text);
					}
					else
					{
						navigator.CreateAttribute(string.Empty, m_xmlAttribute.AttributeName, m_xmlAttribute.Namespace, text);
					}
				}
				else
				{
					// remove attribute if exists
					if (navigator.MoveToAttribute(m_xmlAttribute.AttributeName, m_xmlAttribute.Namespace))
					{
						navigator.DeleteSelf();
					}
				}
			}

			/// <summary>
			/// Used in the batch write of InitializeProperties. A null value, or an enum with no
			/// converter, writes no attribute.
			/// </summary>
			public void WriteAttributeValue(XmlWriter writer, object value)
			{
				string text = null;
				if (value != null)
				{
					if (IsEnum)
					{
						if (m_xmlEnumConverter != null)
						{
							text = m_xmlEnumConverter.ToString(value);
						}
					}
					else
					{
						text = ToXml(value, TypeCode);
					}
				}

				if (text != null)
				{
					writer.WriteAttributeString(m_xmlAttribute.AttributeName, m_xmlAttribute.Namespace, text);
				}
			}

			/// <summary>
			/// A missing attribute yields the factory default for Parent. Text that is present but
			/// does not parse throws from FromXml.
			/// </summary>
			protected override object GetValueFromXml(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				// clone the navigator so we don't change the state of the original
				navigator = navigator.Clone();

				object value;
				// position the attribute 
				if (navigator.MoveToAttribute(m_xmlAttribute.AttributeName, m_xmlAttribute.Namespace))
				{
					if (IsEnum)
					{
						if (m_xmlEnumConverter != null)
						{
							value = m_xmlEnumConverter.Parse(navigator.Value);
						}
						else
						{
							value = Factory.GetDefaultValue(readerWriter.Parent, Name);
						}
					}
					else
					{
						value = FromXml(navigator.Value, TypeCode, ValueType);
					}
				}
				else
				{
					// return default attribute value
					value = Factory.GetDefaultValue(readerWriter.Parent, Name);
				}

				return value;
			}

			#endregion
		}

		/// <summary>
		/// Maps a property to a single child element. Several XmlElement attributes allow several
		/// element names, and the runtime type of the value chooses among them. Elements with no
		/// declared namespace take parentNamespace, which is why the cache is kept per namespace.
		/// MinOccurs and MaxOccurs are 1 unless an XmlOccursAttribute sets them.
		/// </summary>
		private class ElementProperty : Property
		{
			private readonly XmlQualifiedName[] m_qnames;

			public ElementProperty(PropertyInfo info, Attribute[] attributes, XPathReaderWriterFactory factory, string parentNamespace)
				: base(info, attributes, factory)
			{

				List<XmlQualifiedName> names = new List<XmlQualifiedName>();

				foreach (XmlElementAttribute attribute in attributes)
				{
					if (String.IsNullOrEmpty(attribute.ElementName))
					{
						attribute.ElementName = info.Name;
					}

					if (String.IsNullOrEmpty(attribute.Namespace))
					{
						attribute.Namespace = parentNamespace;
					}

					if (attribute.Type == null)
					{
						attribute.Type = ValueType;
					}

					names.Add(new XmlQualifiedName(attribute.ElementName, attribute.Namespace));
				}

				// convert the list
				m_qnames = names.ToArray();

				// if there is an XmlOccursAttribute it will be honored
				XmlOccursAttribute occurs = (XmlOccursAttribute)System.Attribute.GetCustomAttribute(Info, typeof(XmlOccursAttribute), true);
				if (occurs != null)
				{
					m_minOccurs = occurs.MinOccurs;
					m_maxOccurs = occurs.MaxOccurs;
				}
				else
				{
					m_minOccurs = 1;
					m_maxOccurs = 1;
				}
			}

			#region Overrides of Property

			public override XmlQualifiedName[] QNames
			{
				get
				{
					return m_qnames;
				}
			}

			public override object GetValue(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				object value;
				if (IsAbstract)
				{
					value = GetValueFromXml(navigator, readerWriter);
				}
				else
				{
					value = Info.GetValue(readerWriter.Parent, null);
				}

				return value;
			}

			/// <summary>
			/// Replaces the existing element: the old one is removed, and if the value is non-null
			/// a new one is created with the navigator left on it. Simple values become the
			/// element's text. Any other value becomes a child reader-writer initialized from that
			/// value. A null value only removes the element. The BeginEdit/EndEdit pair wraps the
			/// whole replacement when the navigator supports IXPathNavigatorEdit.
			/// </summary>
			public override void SetValue(XPathNavigator navigator, object value, XPathReaderWriter<T> readerWriter)
			{

				if (!readerWriter.UpdatingFromXml)
				{
					// caller might need to reposition property
					navigator = navigator.Clone();

					bool create = value != null;

					// look to see if there is an IXPathNavigatorEdit
					IXPathNavigatorEdit navigatorEdit = navigator as IXPathNavigatorEdit;
					if (navigatorEdit != null)
					{
						navigatorEdit.BeginEdit();
					}
					UpdateElement(navigator, value != null ? value.GetType() : null, true, create, readerWriter);

					if (value != null)
					{
						if (Factory.CanBeElementContent(ValueType))
						{
							if (IsEnum)
							{
								if (m_xmlEnumConverter != null)
								{
									navigator.SetValue(m_xmlEnumConverter.ToString(value));
								}
							}
							else
							{
								navigator.SetValue(ToXml(value, TypeCode));
							}
						}
						else
						{
							Factory.GetReaderWriter(navigator, XPathReaderWriterFactory.InitMode.Source, value);
						}
					}

					if (navigatorEdit != null)
					{
						navigatorEdit.EndEdit();
					}
				}
			}

			/// <summary>
			/// Adds an empty element for the first XmlElement whose type matches ValueType, or else
			/// the first declared element, and has the factory initialize a new reader-writer on
			/// it. InitializeProperties calls this only when MinOccurs is above zero.
			/// </summary>
			public void InitializeNew(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				// caller might need to reposition property
				navigator = navigator.Clone();

				// look to see if there is an IXPathNavigatorEdit
				IXPathNavigatorEdit navigatorEdit = navigator as IXPathNavigatorEdit;
				if (navigatorEdit != null)
				{
					navigatorEdit.BeginEdit();
				}
				UpdateElement(navigator, ValueType, true, true, readerWriter);

				Factory.GetReaderWriter(navigator, XPathReaderWriterFactory.InitMode.New, null);

				if (navigatorEdit != null)
				{
					navigatorEdit.EndEdit();
				}
			}

			/// <summary>
			/// The first declared element name that is found among the children wins. That
			/// element's declared Type decides between text content and a child reader-writer,
			/// while parsing still uses the property's own TypeCode and enum converter. If no
			/// matching child exists, the result is null.
			/// </summary>
			protected override object GetValueFromXml(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				// clone the navigator so we don't change the state of the original
				navigator = navigator.Clone();

				object value;
				XmlElementAttribute[] xmlElements = Attributes as XmlElementAttribute[];
				XmlElementAttribute xmlElement = null;
				for (int i = 0; i < xmlElements.Length; i++)
				{
					if (navigator.MoveToChild(xmlElements[i].ElementName, xmlElements[i].Namespace))
					{
						xmlElement = xmlElements[i];
						break;
					}
				}

				if (xmlElement != null)
				{
					Type type = xmlElement.Type;

					if (Factory.CanBeElementContent(type))
					{
						if (IsEnum)
						{
							if (m_xmlEnumConverter != null)
							{
								value = m_xmlEnumConverter.Parse(navigator.Value);
							}
							else
							{
								value = Factory.GetDefaultValue(readerWriter.Parent, Name);
							}
						}
						else
						{
							value = FromXml(navigator.Value, TypeCode, ValueType);
						}
					}
					else
					{
						value = Factory.GetReaderWriter(navigator, XPathReaderWriterFactory.InitMode.Xml, null);
					}
				}
				else
				{
					value = null;
				}

				return value;
			}

			#endregion

			/// <summary>
			/// Chooses which XmlElement to write. The first pass accepts an exact type match or a
			/// direct base class. The second pass accepts any ancestor. If neither matches, the
			/// first declared element is used. For example, with [XmlElement(Type=Circle)] and
			/// [XmlElement(Type=Square)], a Circle matches exactly, a BigCircle derived from Circle
			/// matches through its BaseType, and a type two levels below Circle matches only in the
			/// second pass.
			/// </summary>
			private void UpdateElement(XPathNavigator navigator, Type valueType, bool deleteExisting, bool createNew, XPathReaderWriter<T> readerWriter)
			{
				XmlElementAttribute[] xmlElements = Attributes as XmlElementAttribute[];
				XmlElementAttribute xmlElement = xmlElements[0];

				if (valueType != null)
				{
					bool match = false;
					for (int i = 0; i < xmlElements.Length; i++)
					{
						Type xmlType = xmlElements[i].Type;
						if (valueType.BaseType == xmlType || valueType == xmlType)
						{
							xmlElement = xmlElements[i];
							valueType = xmlElement.Type;
							match = true;
							break;
						}
					}

					if (!match)
					{
						for (int i = 0; i < xmlElements.Length; i++)
						{
							Type xmlType = xmlElements[i].Type;
							if (valueType.IsSubclassOf(xmlType))
							{
								xmlElement = xmlElements[i];
								valueType = xmlElement.Type;
								break;
							}
						}
					}
				}

				XPathNavigator clone = navigator.Clone();
				// The navigator passed in is moved here, so the inserts below are made relative to
				// where MoveToPropertyEx leaves it.
				RelativePosition position = readerWriter.MoveToPropertyEx(Name, navigator);

				XPathNavigator deleteNavigator = null;
				// Only the first element of the property's run is found, so only that one is
				// replaced.
				if (deleteExisting && position == RelativePosition.OnElement)
				{
					// if there is an existing element wait to delete untill after the sibling
					// node is available
					deleteNavigator = navigator.Clone();
				}

				if (createNew && xmlElement != null)
				{
					switch (position)
					{
						// There are no element children, so the appended element is the only one
						// with this name and MoveToChild finds it.
						case RelativePosition.OnParent:
							navigator.AppendChildElement("", xmlElement.ElementName, xmlElement.Namespace, null);
							navigator.MoveToChild(xmlElement.ElementName, xmlElement.Namespace);
							break;

						// OnElement inserts right after the old element, which is then deleted, so
						// the new element takes the old one's place. BeforeElement means the
						// navigator is on the last child.
						case RelativePosition.BeforeElement:
						case RelativePosition.OnElement:
							navigator.InsertElementAfter("", xmlElement.ElementName, xmlElement.Namespace, null);
							navigator.MoveToNext();
							break;

						// The navigator is on the first element of a later property, so inserting
						// before it keeps the declared order.
						case RelativePosition.AfterElement:
							navigator.InsertElementBefore("", xmlElement.ElementName, xmlElement.Namespace, null);
							navigator.MoveToPrevious();
							break;
					}
				}

				// Deletion comes last so that the old element could serve as the anchor for the
				// insert.
				if (deleteNavigator != null)
				{
					deleteNavigator.DeleteSelf();
				}
			}
		}

		/// <summary>
		/// Holds one arbitrary child node. It registers no qualified names, so changes under it are
		/// never routed by name.
		/// </summary>
		private class AnyElementProperty : Property
		{
			private readonly XmlQualifiedName[] m_qnames;

			public AnyElementProperty(PropertyInfo info, Attribute[] attributes, XPathReaderWriterFactory factory, string parentNamespace)
				: base(info, attributes, factory)
			{
				m_qnames = new XmlQualifiedName[0];
			}

			#region Overrides of Property

			public override XmlQualifiedName[] QNames
			{
				get
				{
					return (m_qnames);
				}
			}

			public override object GetValue(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				object value;
				if (IsAbstract)
				{
					value = GetValueFromXml(navigator, readerWriter);
				}
				else
				{
					// A non-abstract any-element property has no supported read path.
					throw new NotSupportedException();
				}

				return value;
			}

			/// <summary>
			/// Removes the current first child node, then appends the new value. An XPathNavigator
			/// value has its node copied in. Any other value gets a factory-created child of its
			/// runtime type, which is filled from the value unless the factory reports the value as
			/// default. A null value only clears.
			/// </summary>
			public override void SetValue(XPathNavigator navigator, object value, XPathReaderWriter<T> readerWriter)
			{
				if (!readerWriter.UpdatingFromXml)
				{
					// clone the navigator so we don't change the state of the original
					navigator = navigator.Clone();

					if (navigator.MoveToFirstChild())
					{
						navigator.DeleteSelf();
					}

					if (value != null)
					{
						// see if the value is an instance of a supported XPathNavigator
						if (value.GetType().IsSubclassOf(typeof(XPathNavigator)))
						{
							// add child node using navigator
							navigator.AppendChild(value as XPathNavigator);
						}
						else
						{
							// add child node using factory
							object obj = Factory.AppendChild(navigator, value.GetType());

							// if the value has the default value, skip initialization
							if (!Factory.IsDefault(value))
							{
								((IHasXPathReaderWriter)obj).GetXPathReaderWriter().InitializeFromSource(value);
							}
						}
					}
				}
			}

			/// <summary>
			/// Returns a reader-writer when the factory recognizes the first child node, and
			/// otherwise a navigator on that node. These are the same two forms the setter accepts.
			/// With no child, the result is null.
			/// </summary>
			protected override object GetValueFromXml(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				// clone the navigator so we don't change the state of the original
				navigator = navigator.Clone();
				object value;
				
				bool hasChild = navigator.MoveToFirstChild();

				if (!hasChild)
				{
					value = null;
				}
				else
				{
					value = Factory.CreateReaderWriter(navigator);

					if (value == null)
					{
						value = navigator.Clone();
					}
				}
				return value;
			}

			#endregion
		}

		/// <summary>
		/// Maps a BindingList&lt;X&gt; property to a run of repeated child elements, which are
		/// exposed through a per-owner XPathListReaderWriter. The occurrence counts default to 0
		/// and -1 unless an XmlOccursAttribute sets them.
		/// </summary>
		private class ListProperty : Property
		{
			private readonly Type m_listReaderWriterType;
			private readonly XmlQualifiedName[] m_qnames;

			public ListProperty(PropertyInfo info, Attribute[] attributes, XPathReaderWriterFactory factory, string parentNamespace)
				: base(info, attributes, factory)
			{

				List<XmlQualifiedName> names = new List<XmlQualifiedName>();

				foreach (XmlElementAttribute attribute in attributes)
				{
					if (String.IsNullOrEmpty(attribute.ElementName))
					{
						attribute.ElementName = info.Name;
					}

					if (String.IsNullOrEmpty(attribute.Namespace))
					{
						attribute.Namespace = parentNamespace;
					}

					if (attribute.Type == null)
					{
						attribute.Type = ValueType;
					}

					names.Add(new XmlQualifiedName(attribute.ElementName, attribute.Namespace));
				}

				// convert the list
				m_qnames = names.ToArray();

				// if there is an XmlOccursAttribute it will be honored
				XmlOccursAttribute occurs = (XmlOccursAttribute)System.Attribute.GetCustomAttribute(Info, typeof(XmlOccursAttribute), true);
				if (occurs != null)
				{
					m_minOccurs = occurs.MinOccurs;
					m_maxOccurs = occurs.MaxOccurs;
				}
				else
				{
					m_minOccurs = 0;
					m_maxOccurs = -1;
				}

				// create the type for the list reader writer
				m_listReaderWriterType = typeof(XPathListReaderWriter<,>).MakeGenericType(new Type[] { typeof(T), ValueType });
			}

			#region Overrides of Property

			public override XmlQualifiedName[] QNames
			{
				get
				{
					return m_qnames;
				}
			}

			/// <summary>
			/// Returns the list wrapper, not Parent's BindingList.
			/// </summary>
			public override object GetValue(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				return GetValueFromXml(navigator, readerWriter);
			}

			/// <summary>
			/// Appends the source items to the wrapper without clearing it first. For example, a
			/// source of 2 items added to a wrapper holding 1 leaves 3. A null source adds nothing.
			/// </summary>
			public override void SetValue(XPathNavigator navigator, object value, XPathReaderWriter<T> readerWriter)
			{
				IList sourceList = (IList)value;
				// all lists in the concrete class are IList so they are synchronized with the abstract class
				IList parentList = (IList)GetValueFromXml(navigator, readerWriter);
				if (sourceList != null && parentList != null)
				{
					foreach (object o in sourceList)
					{
						parentList.Add(o);
					}
				}
			}

			/// <summary>
			/// Creates the wrapper the first time and caches it on the owning reader-writer rather
			/// than on this shared Property. It is given its own navigator clone, so later moves
			/// here do not affect it.
			/// </summary>
			protected override object GetValueFromXml(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				navigator = navigator.Clone();
				IXPathListReaderWriter listReaderWriter = readerWriter.GetListReaderWriter(Name);
				if (listReaderWriter == null)
				{
					object[] param = new object[] { readerWriter, Name, (XmlElementAttribute[])Attributes, navigator.Clone(), Factory };
					listReaderWriter = Activator.CreateInstance(m_listReaderWriterType, param) as IXPathListReaderWriter;
					readerWriter.AddListReaderWriter(Name, listReaderWriter);
				}

				return listReaderWriter;
			}

			/// <summary>
			/// Forwards only when the wrapper already exists. Before the list is first read, an
			/// insert reaches no wrapper.
			/// </summary>
			public void ElementInserted(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				XPathNavigator clone = navigator.Clone();
				clone.MoveToParent();
				IXPathListReaderWriter listReaderWriter = readerWriter.GetListReaderWriter(Name);
				if (listReaderWriter != null)
				{
					listReaderWriter.ElementInserted(navigator);
				}
			}

			/// <summary>
			/// Same as ElementInserted, but for an element that is about to be removed.
			/// </summary>
			public void ElementRemoving(XPathNavigator navigator, XPathReaderWriter<T> readerWriter)
			{
				XPathNavigator clone = navigator.Clone();
				clone.MoveToParent();
				IXPathListReaderWriter listReaderWriter = readerWriter.GetListReaderWriter(Name);
				if (listReaderWriter != null)
				{
					listReaderWriter.ElementRemoving(navigator);
				}
			}
			#endregion

		}
		/// <summary>
		/// Holds the reflection results that CreatePropertyCache builds once per T and namespace.
		/// The factory stores it and every reader-writer of that T and namespace shares it.
		/// </summary>
		private class PropertyCache
		{
			public PropertyInfo[] m_properties;
			public Dictionary<string, Property> m_propertyData = new Dictionary<string, Property>();
			public List<string> m_elementProperties = new List<string>();
			public Dictionary<XmlQualifiedName, string> m_xmlToProperty = new Dictionary<XmlQualifiedName, string>();
		}
	}
}
