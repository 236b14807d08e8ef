using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;
using System.Xml.Serialization;
using DordaVio.Xml;
namespace DordaVio.Xml
{
	/// <summary>
	/// Provides support for read/write binding a XML element
	/// containing a collection of elements to a List collection
	/// </summary>
	/// <typeparam name="PARENT">
	/// The type of the parent.
	/// </typeparam>
	/// <typeparam name="MEMBER">
	/// The type of the item in the list.
	/// </typeparam>
	internal class XPathListReaderWriter<PARENT, MEMBER>
		: BindingList<MEMBER>, IXPathBindingList<MEMBER>,
			IXPathListReaderWriter
	{
		/// <summary>
		/// The name of the property we are reading/writing.
		/// </summary>
		private readonly string m_propertyName;

		/// <summary>
		/// The parent reader/writer.
		/// </summary>
		private readonly XPathReaderWriter<PARENT> m_parent;

		/// <summary>
		/// The attribute specifying XML element names.
		/// </summary>
		private readonly XmlElementAttribute[] m_attributes;

		/// <summary>
		/// Flag indicating that property sets that occur should 
		/// be ignored.  We use this flag to maintain synchronization
		/// between the list and the XML.
		/// </summary>
		private bool m_ignoreListChanges = false;

		/// <summary>
		/// When true, the list is being built from an XML element.
		/// This indicates that as each item is added to the list,
		/// we should leave the XML unchanged and not modify it
		/// in any way.
		/// </summary>
		private bool m_leaveXmlAlone = false;

		/// <summary>
		/// When true, SetItem is currently being executed.
		/// </summary>
		private bool m_inSetItem = false;

		/// <summary>
		/// The navigator for the parent object (may be different
		/// from the static Navigator property because of XPath
		/// predicates).
		/// </summary>
		private readonly XPathNavigator m_parentNavigator;

		/// <summary>
		/// The factory we use to obtain ref instances.
		/// </summary>
		private readonly XPathReaderWriterFactory m_factory;

		/// <summary>
		/// The cached type properties of the types within the list.
		/// </summary>
		private PropertyDescriptorCollection m_itemTypeProperties;

		private int m_lastChangeIndex = -1;

		/// <summary>
		/// Constructs a <see cref="XPathListReaderWriter{PARENT,MEMBER}"/> object.
		/// </summary>
		/// <param name="parent">
		/// The parent reader/writer.
		/// </param>
		/// <param name="propertyName">
		/// The property name corresponding this listreader/writer.
		/// </param>
		/// <param name="attributes">
		/// Custom attributes for the property.
		/// </param>
		/// <param name="parentNavigator">
		/// The XPath navigator.
		/// </param>
		/// <param name="factory">
		/// The factory used to create ref objects.
		/// </param>
		public XPathListReaderWriter(XPathReaderWriter<PARENT> parent, 
			string propertyName, XmlElementAttribute[] attributes,
			XPathNavigator parentNavigator,
			XPathReaderWriterFactory factory)
		{
			m_parent = parent;
			m_propertyName = propertyName;
			this.m_attributes = attributes;
			this.m_parentNavigator = parentNavigator;
			this.m_factory = factory;
			PopulateList();
			this.AllowNew = true;
		}

		#region IXPathBindingList<MEMBER> Members

		/// <summary>
		/// Adds a new item to the list.
		/// </summary>
		/// <returns>
		/// A <see cref="DT"/> object containing the new item.
		/// </returns>
		public DT AddNew<DT>() where DT : MEMBER
		{
			Type itemType = typeof(DT);
			return (DT) AddNew(itemType);
		}

		/// <summary>
		/// Overridden to support inserting items of derived types.  In
		/// this case we create a new element typed as we find expected
		/// by examining the custom attributes.
		/// </summary>
		/// <returns></returns>
		protected override object AddNewCore()
		{
			// Assumes at least one XmlElementAttribute. Items added through binding use the first
			// declared element type.
			XmlElementAttribute firstAttribute = m_attributes[0];
			object newItem = AddNew(firstAttribute.Type);
			return newItem;
		}

		protected override void ClearItems()
		{
			m_ignoreListChanges = true;

			XPathNavigator navigator = m_parentNavigator.Clone();
			RelativePosition position = MoveToProperty(navigator);
			if (position == RelativePosition.OnElement)
			{
				// The range runs from the first matching element to the last one in the unbroken
				// run. Siblings after a non-matching element stay.
				XPathNavigator end = navigator.Clone();
				XPathNavigator copy = navigator.Clone();
				while (navigator.MoveToNext() && Matches(navigator))
				{
					copy = navigator.Clone();
				}
				// Deleting as a range keeps the edits to the matching elements together and leaves
				// the other children in place.
				end.DeleteRange(copy);
			}
			
			// Handlers must be removed before base.ClearItems drops the references, or cleared
			// items would keep raising list notifications.
			foreach (MEMBER item in this)
			{
				UnhookPropertyChanged(item);
			}
			
			base.ClearItems();

			m_ignoreListChanges = false;
		}

		public override void CancelNew(int itemIndex)
		{
			base.CancelNew (itemIndex);
		}

		public override void EndNew(int itemIndex)
		{
			base.EndNew (itemIndex);
		}

		protected override void InsertItem(int index, MEMBER item)
		{
			// Set while the XML is edited, so ElementInserted and ElementRemoving ignore the
			// notifications raised by our own edits.
			m_ignoreListChanges = true;
			if (!m_leaveXmlAlone)
			{
				// A null item falls back to the first declared element type.
				Type itemType = item != null ? item.GetType() : m_attributes[0].Type;
				
				XPathNavigator navigator = m_parentNavigator.Clone();
				RelativePosition position = MoveToProperty(navigator);
				
				int modIndex = index;
				if (position == RelativePosition.OnElement)
				{
					// Walk at most index matching siblings, so the new element lands just before
					// the one now at that list index. A non-matching sibling ends the run early.
					for (; modIndex > 0; --modIndex)
					{
						if (!Matches(navigator))
						{
							position = RelativePosition.AfterElement;
							break;
						}
						if (!navigator.MoveToNext()) break;
					}
				}
				// Fewer matching elements than index were found, so the navigator is on the last
				// one and the new element goes after it.
				if (modIndex > 0)
				{
					// For example, with two items and index 2, the walk stops on the second
					// element and the new one is added after it.
					position = RelativePosition.BeforeElement;
				}

				IXPathNavigatorEdit edit = m_parentNavigator as IXPathNavigatorEdit;
				if (edit != null)
					edit.BeginEdit();

				XmlElementAttribute attribute = GetXmlElementAttribute(itemType);
				switch (position)
				{
					case RelativePosition.OnParent:
						navigator.AppendChildElement("", attribute.ElementName, attribute.Namespace, null);
						navigator.MoveToFirstChild();
						break;
					case RelativePosition.BeforeElement:
						navigator.InsertElementAfter("", attribute.ElementName, attribute.Namespace, null);
						navigator.MoveToNext();
						break;
					case RelativePosition.OnElement:
					case RelativePosition.AfterElement:
						navigator.InsertElementBefore("", attribute.ElementName,  attribute.Namespace, null);
						navigator.MoveToPrevious();
						break;
				}
				MEMBER newItem = (MEMBER)m_factory.GetReaderWriter(navigator,
					XPathReaderWriterFactory.InitMode.Source, item);
				if (edit != null)
					edit.EndEdit();

				// The list stores the reader/writer bound to the new element rather than the
				// caller's item, whose values are copied in through InitMode.Source.
				base.InsertItem(index, newItem);
				HookPropertyChanged(newItem);
			}
			else
			{
				base.InsertItem(index, item);
				HookPropertyChanged(item);
			}
			m_ignoreListChanges = false;
		}

		protected override void RemoveItem(int index)
		{
			m_ignoreListChanges = true;
			if (!m_leaveXmlAlone)
			{
				// The XML is removed before the list entry, while index still lines up with the
				// element order.
				RemoveElement(index);
			}
			UnhookPropertyChanged(this[index]);
			base.RemoveItem(index);
			m_ignoreListChanges = false;
		}

		protected override void SetItem(int index, MEMBER item)
		{
			// Check for reentrant operations
			if (m_inSetItem) return;

			m_inSetItem = true;
			m_ignoreListChanges = true;

			MEMBER current = this[index];
			UnhookPropertyChanged(current);

			IXPathReaderWriter reader = (current as IHasXPathReaderWriter).GetXPathReaderWriter();
			XPathNavigator navigator = reader.Navigator;

			// The navigator is rebuilt for the base type of the item's runtime type, so the new
			// item's type must derive directly from a listed type. A null item keeps the type of
			// the element it replaces.
			Type baseType = item != null ? item.GetType().BaseType : current.GetType().BaseType;

			// Replace metadata, BaseType should be the base
			// class for a MEMBER.
			MEMBER newItem = (MEMBER)m_factory.ReplaceNavigator(navigator, baseType);

			// Completely replace the XML with what comes from the source
			// item.
			reader = (newItem as IHasXPathReaderWriter).GetXPathReaderWriter();
			// A default-valued item leaves the freshly replaced element as it stands.
			if (item != null && !m_factory.IsDefault(item))
				reader.InitializeFromSource(item);

			base.SetItem(index, newItem);

			HookPropertyChanged(newItem);

			m_ignoreListChanges = false;
			m_inSetItem = false;
		}
		#endregion

		public MEMBER AddNew(Type itemType)
		{
			m_ignoreListChanges = true;

			IXPathNavigatorEdit edit = m_parentNavigator as IXPathNavigatorEdit;
			if (edit != null)
				edit.BeginEdit();

			XPathNavigator navigator = InsertElementAtEnd(itemType);
			MEMBER item = (MEMBER)m_factory.GetReaderWriter(navigator,
				XPathReaderWriterFactory.InitMode.New, null);

			if (edit != null)
				edit.EndEdit();

			m_ignoreListChanges = false;

			// The XML element already exists, so this calls base.InsertItem to skip the
			// element-creating override. m_ignoreListChanges is reset before it, so this list
			// notification still goes out.
			base.InsertItem(Count, item);

			HookPropertyChanged(item);

			return item;
		}

		private void RemoveElement(int index)
		{
			XPathNavigator navigator = m_parentNavigator.Clone();
			RelativePosition position = MoveToProperty(navigator);
			if (position == RelativePosition.OnElement)
			{
				// Steps index siblings without checking names, so it assumes the list order
				// matches the sibling order.
				while (index-- > 0)
				{
					if (!navigator.MoveToNext()) break;
				}
				navigator.DeleteSelf();
			}
		}

		private XPathNavigator InsertElementAtEnd(Type itemType)
		{
			// find element to insert, if needed...
			XPathNavigator navigator = m_parentNavigator.Clone();
			RelativePosition position = MoveToProperty(navigator);
			if (position == RelativePosition.OnElement)
			{
				// Move to the last element of the matching run. If a non-matching sibling is hit,
				// insert before it so the run stays unbroken.
				do
				{
					if (!Matches(navigator))
					{
						position = RelativePosition.AfterElement;
						break;
					}
				}
				while (navigator.MoveToNext());
			}

			// insert element wherever found, before/after element
			XmlElementAttribute attribute = GetXmlElementAttribute(itemType);
			switch (position)
			{
				case RelativePosition.OnParent:
					navigator.AppendChildElement("", attribute.ElementName, attribute.Namespace, null);
					navigator.MoveToFirstChild();
					break;
				case RelativePosition.BeforeElement:
				// Either we are on the last matching element, or no elements were found and the
				// new one follows the property position.
				case RelativePosition.OnElement:
					navigator.InsertElementAfter("", attribute.ElementName, attribute.Namespace, null);
					navigator.MoveToNext();
					break;
				case RelativePosition.AfterElement:
					navigator.InsertElementBefore("", attribute.ElementName, attribute.Namespace, null);
					navigator.MoveToPrevious();
					break;
			}
			return navigator;
		}

		/// <summary>
		/// Gets the XmlElementAttribute given a type.
		/// </summary>
		/// <param name="itemType">
		/// The item type.
		/// </param>
		/// <returns>
		/// The <see cref="XmlElementAttribute"/> attribute.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// Thrown if the type is not found and we cannot process
		/// the list.
		/// </exception>
		private XmlElementAttribute GetXmlElementAttribute(Type itemType)
		{
			XmlElementAttribute attribute = null;
			foreach (XmlElementAttribute candidate in m_attributes)
			{
				if (candidate.Type != null && itemType == candidate.Type)
				{
					attribute = candidate;
					break;
				}
			}
			if ((attribute == null) && (itemType.BaseType != null))
			{
				// Climbs the base types until one is listed. This lets derived classes reuse their
				// ancestor's element name.
				attribute = GetXmlElementAttribute(itemType.BaseType);
			}
			if (attribute == null)
			{
				// The message names the base type of PARENT, which is the user-facing class when
				// PARENT is a generated subclass.
				Type parentType = typeof(PARENT).BaseType;

				string s = String.Format("List items must be derived from a type specified " +
					"in an XmlElementAttribute ({0}.{1})", 
					parentType.Name, m_propertyName);

				throw new InvalidOperationException(s);
			}
			return attribute;
		}

		private void PopulateList()
		{
			m_ignoreListChanges = true;

			XPathNavigator navigator = m_parentNavigator.Clone();
			RelativePosition position = MoveToProperty(navigator);
			if (position == RelativePosition.OnElement)
			{
				while (Matches(navigator))
				{
					MEMBER item = (MEMBER)m_factory.GetReaderWriter(navigator,
						XPathReaderWriterFactory.InitMode.Xml, null);
					// Makes InsertItem, reached through base.Add, keep the existing element
					// instead of creating a second one.
					m_leaveXmlAlone = true;
					base.Add(item);
					m_leaveXmlAlone = false;

					// Only element siblings are visited. The loop ends at the first element whose
					// name and namespace match no attribute.
					if (!navigator.MoveToNext(XPathNodeType.Element))
						break;
				}
			}
			m_ignoreListChanges = false;
		}

		private bool Matches(XPathNavigator navigator)
		{
			bool found = false;
			for (int i = 0; i < m_attributes.Length; ++i)
			{
				if (m_attributes[i].ElementName == navigator.LocalName &&
					m_attributes[i].Namespace == navigator.NamespaceURI)
				{
					found = true;
					break;
				}
			}
			return found;
		}

		private void HookPropertyChanged(object item)
		{
			if (item is INotifyPropertyChanged)
			{
				(item as INotifyPropertyChanged).PropertyChanged +=
					new PropertyChangedEventHandler(Child_PropertyChanged);
			}
		}

		private void UnhookPropertyChanged(object item)
		{
			if (item is INotifyPropertyChanged)
			{
				(item as INotifyPropertyChanged).PropertyChanged -= 
					new PropertyChangedEventHandler(Child_PropertyChanged);
			}
		}

		private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// if property name is blank or null, this is value is invalid
			// and data is bound
			if (sender == null || e == null || String.IsNullOrEmpty(e.PropertyName))
			{
				ResetBindings();
				return;
			}

			try
			{
				MEMBER changedItem = (MEMBER)sender;

				bool found = false;
				// The last reported index is checked first, so a burst of changes on one item
				// skips repeated IndexOf scans.
				int index = m_lastChangeIndex;
				if (index >= 0 && index < Count)
				{
					if (this[index].Equals(changedItem))
						found = true;
				}

				if (!found)
				{
					index = IndexOf(changedItem);
					m_lastChangeIndex = index;
				}

				// A sender no longer in the list is unhooked so it stops raising events, and bound
				// controls are refreshed in full.
				if (index == -1)
				{
					UnhookPropertyChanged(changedItem);
					ResetBindings();
					return;
				}

				if (m_itemTypeProperties == null)
					m_itemTypeProperties = TypeDescriptor.GetProperties(typeof(MEMBER));

				// A property name that is not found gives a null descriptor, which still raises
				// ItemChanged for the whole item.
				PropertyDescriptor property = m_itemTypeProperties.Find(e.PropertyName, true);

				ListChangedEventArgs args = new ListChangedEventArgs(ListChangedType.ItemChanged,
					index, property);

				OnListChanged(args);
			}
			catch (InvalidCastException)
			{
				ResetBindings();
			}
		}

		#region IXPathListReaderWriter Members

		void IXPathListReaderWriter.ElementInserted(XPathNavigator navigator)
		{
			if (!m_ignoreListChanges)
			{
				m_ignoreListChanges = true;

				MEMBER newItem = (MEMBER)m_factory.GetReaderWriter(navigator, 
					XPathReaderWriterFactory.InitMode.Xml, null);

				// Skip elements that the list already holds.
				if (IndexOf(newItem) < 0)
				{
					XPathNavigator insNav = navigator.Clone();
					int index = 0;
					// A new element with no matching previous sibling goes to index 0. Otherwise
					// it goes one past the list position of that sibling.
					if (insNav.MoveToPrevious() && Matches(insNav))
					{
						MEMBER prevItem = (MEMBER)m_factory.GetReaderWriter(insNav, 
							XPathReaderWriterFactory.InitMode.Xml, null);
						index = IndexOf(prevItem);

						index++;
					}

					m_leaveXmlAlone = true;
					Insert(index, newItem);
					m_leaveXmlAlone = false;
				}

				m_ignoreListChanges = false;
			}
		}

		void IXPathListReaderWriter.ElementRemoving(XPathNavigator navigator)
		{
			if (!m_ignoreListChanges)
			{
				m_ignoreListChanges = true;
				MEMBER valuetobeRemoved = (MEMBER)m_factory.GetReaderWriter(navigator, 
					XPathReaderWriterFactory.InitMode.Xml, null);

				m_leaveXmlAlone = true;
				// Remove finds the item by equality with a reader/writer made over the removed
				// element. m_leaveXmlAlone stops RemoveItem from deleting the element a second
				// time.
				Remove(valuetobeRemoved);
				m_leaveXmlAlone = false;
				m_ignoreListChanges = false;
			}
		}

		#endregion

		private RelativePosition MoveToProperty(XPathNavigator navigator)
		{
			return m_parent.MoveToPropertyEx(m_propertyName, navigator);
		}
	}

	/// <summary>
	/// Provides a comparer for XPath navigators that compares
	/// underlying implementation that allows the navigators to
	/// be used as hash keys/lookup objects in hash tables.
	/// </summary>
	public class XPathNavigatorComparer : IEqualityComparer<XPathNavigator>
	{
		private readonly IEqualityComparer m_comparer =
			XPathNavigator.NavigatorComparer;

		#region IEqualityComparer<XPathNavigator> Members

		bool IEqualityComparer<XPathNavigator>.Equals(XPathNavigator x, XPathNavigator y)
		{
			// Rich navigators are unwrapped so that a wrapped and a plain navigator on the same
			// node compare equal and hash alike. Equals and GetHashCode must unwrap in the same
			// way.
			if (x is XPathRichNavigator)
				x = (x as XPathRichNavigator).WrappedNavigator;
			if (y is XPathRichNavigator)
				y = (y as XPathRichNavigator).WrappedNavigator;

			return m_comparer.Equals(x, y);
		}

		int IEqualityComparer<XPathNavigator>.GetHashCode(XPathNavigator obj)
		{
			if (obj is XPathRichNavigator)
				obj = (obj as XPathRichNavigator).WrappedNavigator;

			return m_comparer.GetHashCode(obj);
		}

		#endregion
	}
}
