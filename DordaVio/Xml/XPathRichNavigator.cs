/*
 * Wraps an XPathNavigator and forwards navigation, reading and editing to it, while tying it to an
 * XmlRichDocument for edit sessions, schemas and change events. Operations that take another
 * navigator first unwrap it with GetWrappedNavigator, so only peers of this type are accepted.
 * Change events from the document are re-raised with this navigator as sender, and the document
 * subscription exists only while at least one handler of that kind is attached. Clone shares the
 * document but clones the inner navigator.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;

namespace DordaVio.Xml
{
    /// <summary>
    /// Implements IXPathNavigatorEdit for edit sessions and events, and IHasXmlNode so the
    /// underlying XmlNode can be reached.
    /// </summary>
    internal class XPathRichNavigator : XPathNavigator, IXPathNavigatorEdit, IHasXmlNode
    {
        /// <summary>
        /// Shared by every clone; supplies events, edit sessions and schemas.
        /// </summary>
        private XmlRichDocument m_document;
        /// <summary>
        /// Every position and editing call is forwarded here; this object has no position of its
        /// own.
        /// </summary>
        private XPathNavigator m_wrapped;
        
        /// <summary>
        /// Handlers attached to this navigator; non-null only while at least one handler is
        /// attached.
        /// </summary>
        private NodeChangedEventHandler m_nodeInserted;
        private NodeChangedEventHandler m_nodeRemoved;
        private NodeChangedEventHandler m_nodeChanged;

        /// <summary>
        /// Used only by Clone, which fills the fields itself.
        /// </summary>
        private XPathRichNavigator()
        {
        }

        /// <summary>
        /// Both arguments are stored as given; later calls dereference them without checks.
        /// </summary>
        public XPathRichNavigator(XmlRichDocument document, XPathNavigator wrapped)
        {
            m_wrapped = wrapped;
            m_document = document;
        }

        /// <summary>
        /// Hashes the inner navigator, so two wrappers around the same inner object hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return m_wrapped.GetHashCode();
        }

        public override string ToString()
        {
            return m_wrapped.ToString();
        }

        public override string BaseURI
        {
            get
            {
                return m_wrapped.BaseURI;
            }
        }

        internal XPathNavigator WrappedNavigator
        {
            get
            {
                return m_wrapped;
            }
        }

        internal XmlRichDocument Document
        {
            get
            {
                return m_document;
            }
        }

        /// <summary>
        /// The inner navigator is cloned so moving the copy leaves this one in place.
        /// </summary>
        public override XPathNavigator Clone()
        {
            XPathRichNavigator result = new XPathRichNavigator();
            result.m_document = m_document;
            result.m_wrapped = m_wrapped.Clone();
            return result;
        }

        public override IXmlSchemaInfo SchemaInfo
        {
            get
            {
                return m_wrapped.SchemaInfo;
            }
        }

        public override bool IsEmptyElement
        {
            get
            {
                return m_wrapped.IsEmptyElement;
            }
        }

        /// <summary>
        /// A navigator not of this type yields false rather than comparing against an unwrapped
        /// foreign navigator.
        /// </summary>
        public override bool IsSamePosition(XPathNavigator other)
        {
            XPathNavigator navigator = GetWrappedNavigator(other);
            if (navigator == null)
            {
                return false;
            }
            return m_wrapped.IsSamePosition(navigator);
        }

        public override string LocalName
        {
            get
            {
                return m_wrapped.LocalName;
            }
        }

        /// <summary>
        /// Moving to a navigator of another type fails with false and leaves the position
        /// unchanged.
        /// </summary>
        public override bool MoveTo(XPathNavigator other)
        {
            XPathNavigator navigator = GetWrappedNavigator(other);
            if (navigator == null)
            {
                return false;
            }
            return m_wrapped.MoveTo(navigator);
        }

        public override bool MoveToFirstAttribute()
        {
            return m_wrapped.MoveToFirstAttribute();
        }

        public override bool MoveToFirstChild()
        {
            return m_wrapped.MoveToFirstChild();
        }

        public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
        {
            return m_wrapped.MoveToFirstNamespace(namespaceScope);
        }

        public override bool MoveToId(string id)
        {
            return m_wrapped.MoveToId(id);
        }

        public override bool MoveToNext()
        {
            return m_wrapped.MoveToNext();
        }

        public override bool MoveToNextAttribute()
        {
            return m_wrapped.MoveToNextAttribute();
        }

        public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
        {
            return m_wrapped.MoveToNextNamespace(namespaceScope);
        }

        public override bool MoveToParent()
        {
            return m_wrapped.MoveToParent();
        }

        public override bool MoveToPrevious()
        {
            return m_wrapped.MoveToPrevious();
        }

        public override string Name
        {
            get
            {
                return m_wrapped.Name;
            }
        }

        public override XmlNameTable NameTable
        {
            get
            {
                return m_wrapped.NameTable;
            }
        }

        public override string NamespaceURI
        {
            get
            {
                return m_wrapped.NamespaceURI;
            }
        }

        public override XPathNodeType NodeType
        {
            get
            {
                return m_wrapped.NodeType;
            }
        }

        public override string Prefix
        {
            get
            {
                return m_wrapped.Prefix;
            }
        }

        public override string Value
        {
            get
            {
                return m_wrapped.Value;
            }
        }

        public override XmlWriter AppendChild()
        {
            return m_wrapped.AppendChild();
        }

        public override bool CanEdit
        {
            get
            {
                return m_wrapped.CanEdit;
            }
        }

        public override XmlWriter CreateAttributes()
        {
            return m_wrapped.CreateAttributes();
        }

        /// <summary>
        /// Unlike MoveTo, an end node that is not of this type throws instead of returning false.
        /// </summary>
        public override void DeleteRange(XPathNavigator lastSiblingToDelete)
        {
            XPathNavigator wrappedNavigator = GetWrappedNavigator(lastSiblingToDelete);
            if (wrappedNavigator == null)
            {
                throw new NotSupportedException();
            }
            m_wrapped.DeleteRange(wrappedNavigator);
        }

        public override XmlWriter InsertAfter()
        {
            return m_wrapped.InsertAfter();
        }

        public override XmlWriter InsertBefore()
        {
            return m_wrapped.InsertBefore();
        }

        public override XmlWriter PrependChild()
        {
            return m_wrapped.PrependChild();
        }

        /// <summary>
        /// The end node must be of this type; otherwise NotSupportedException is thrown and nothing
        /// is replaced.
        /// </summary>
        public override XmlWriter ReplaceRange(XPathNavigator lastSiblingToReplace)
        {
            XPathNavigator wrappedNavigator = GetWrappedNavigator(lastSiblingToReplace);
            if (wrappedNavigator == null)
            {
                throw new NotSupportedException();
            }
            return m_wrapped.ReplaceRange(wrappedNavigator);
        }

        public override void SetValue(string value)
        {
            m_wrapped.SetValue(value);
        }

        /// <summary>
        /// Unlike most members, this calls the base XPathNavigator implementation instead of the
        /// inner navigator.
        /// </summary>
        public override XPathNodeIterator SelectChildren(string name, string namespaceURI)
        {
            return base.SelectChildren(name, namespaceURI);
        }

        public override XPathNodeIterator SelectChildren(XPathNodeType type)
        {
            return base.SelectChildren(type);
        }

        public override object UnderlyingObject
        {
            get
            {
                return m_wrapped.UnderlyingObject;
            }
        }


        /// <summary>
        /// Returns the inner navigator of a peer, or null for null or any other navigator type.
        /// </summary>
        private static XPathNavigator GetWrappedNavigator(XPathNavigator navigator)
        {
            XPathRichNavigator richNavigator = navigator as XPathRichNavigator;
            if (richNavigator == null)
            {
                return null;
            }
            return richNavigator.m_wrapped;
        }


        /// <summary>
        /// Subscribes to the document only when the first handler arrives and unsubscribes when the
        /// last leaves, so an unwatched navigator adds no document handler.
        /// </summary>
        public event NodeChangedEventHandler NodeChanged
        {
            add
            {
                // Checked before adding so the document handler is attached once, not per
                // subscriber.
                if (m_nodeChanged == null)
                {
                    m_document.NodeChanged += new NodeChangedEventHandler(m_document_NodeChanged);
                }
                m_nodeChanged += value;
            }
            remove
            {
                m_nodeChanged -= value;
                // Once the last handler is gone the document handler is detached; a new delegate
                // instance still removes it because delegate equality compares target and method.
                if (m_nodeChanged == null)
                {
                    m_document.NodeChanged -= new NodeChangedEventHandler(m_document_NodeChanged);
                }
            }
        }

        public event NodeChangedEventHandler NodeInserted
        {
            add
            {
                if (m_nodeInserted == null)
                {
                    m_document.NodeInserted += new NodeChangedEventHandler(m_document_NodeInserted);
                }
                m_nodeInserted += value;
            }
            remove
            {
                m_nodeInserted -= value;
                if (m_nodeInserted == null)
                {
                    m_document.NodeInserted -= new NodeChangedEventHandler(m_document_NodeInserted);
                }
            }
        }

        public event NodeChangedEventHandler NodeRemoved
        {
            add
            {
                if (m_nodeRemoved == null)
                {
                    m_document.NodeRemoved += new NodeChangedEventHandler(m_document_NodeRemoved);
                }
                m_nodeRemoved += value;
            }
            remove
            {
                m_nodeRemoved -= value;
                if (m_nodeRemoved == null)
                {
                    m_document.NodeRemoved -= new NodeChangedEventHandler(m_document_NodeRemoved);
                }
            }
        }

        /// <summary>
        /// Edit sessions are held by the document, so every navigator over it shares the same
        /// session.
        /// </summary>
        public void BeginEdit()
        {
            m_document.BeginEdit();
        }

        public void EndEdit()
        {
            m_document.EndEdit();
        }

        /// <summary>
        /// Comes from the document, not the inner navigator.
        /// </summary>
        public System.Xml.Schema.XmlSchemaSet Schemas
        {
            get
            {
                return m_document.Schemas;
            }
        }


        /// <summary>
        /// Throws InvalidCastException when the inner navigator does not implement IHasXmlNode.
        /// </summary>
        public System.Xml.XmlNode GetNode()
        {
            return ((IHasXmlNode)m_wrapped).GetNode();
        }

        /// <summary>
        /// Re-raises the document's event with this navigator as sender; the event arguments pass
        /// through unchanged.
        /// </summary>
        private void m_document_NodeChanged(object sender, NodeChangedEventArgs e)
        {
            if (m_nodeChanged != null)
            {
                m_nodeChanged(this, e);
            }
        }

        private void m_document_NodeInserted(object sender, NodeChangedEventArgs e)
        {
            if (m_nodeInserted != null)
            {
                m_nodeInserted(this, e);
            }
        }

        private void m_document_NodeRemoved(object sender, NodeChangedEventArgs e)
        {
            if (m_nodeRemoved != null)
            {
                m_nodeRemoved(this, e);
            }
        }
    }
}
