/*
 * Wraps an XmlDocument, tracks the edits made to it and raises one NodeChanged, NodeInserted or
 * NodeRemoved event per finished edit. The document's own change events feed ProcessNodeChanged,
 * which turns the XmlNode into a navigator and passes it to HandleNodeChanged. That method folds
 * every change made between BeginEdit and the matching EndEdit into one node: the node itself, an
 * ancestor that was also changed, or the nearest common ancestor. The outermost EndEdit marks the
 * document dirty, lets a subclass react through ProcessChanges, and raises the event.
 * SuppressChanges turns this tracking off during Load and while ProcessChanges runs.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml;
using System.IO;

namespace DordaVio.Xml {
    public class XmlRichDocument {
        /// <summary>
        /// Kind of the pending change; any mix of different nodes is reported as Change.
        /// </summary>
        private enum NodeChangeType {
            None,
            Insert,
            Remove,
            Change
        }

        private XPathNavigator m_navigator;
        private bool m_isDirty;
        private int m_editCount;
        /// <summary>
        /// Every node touched during the current outermost edit, compared by position rather than
        /// by navigator instance; only the keys are used, and it is cleared when the outermost edit
        /// ends.
        /// </summary>
        private readonly Dictionary<XPathNavigator, bool> m_nodesChanged =
            new Dictionary<XPathNavigator, bool>(new EqualityComparer<XPathNavigator>(XPathNavigator.NavigatorComparer));
        /// <summary>
        /// The single node that will be reported when the outermost edit ends, with its parent and
        /// change type; the parent is kept so a Remove event can still say where the node was.
        /// </summary>
        private XPathNavigator m_nodeChanged;
        private XPathNavigator m_nodeChangedParent;
        private NodeChangeType m_nodeChangeType;
        private XmlNameTable m_nameTable;
        /// <summary>
        /// While true, document events are ignored and BeginEdit and EndEdit do nothing, so an edit
        /// must begin and end under the same setting or the nesting count goes wrong.
        /// </summary>
        private bool m_suppressChanges;
        private XmlDocument m_document;
        private XmlSchemaSet m_schemas;

        /// <summary>
        /// Starts with an empty document that uses the given name table and schemas.
        /// </summary>
        public XmlRichDocument(XmlSchemaSet schemas, XmlNameTable nameTable) : this(schemas,
            nameTable, null) {
        }

        /// <summary>
        /// Copies another instance: the source's XmlDocument is cloned rather than shared, and its
        /// dirty flag is carried over.
        /// </summary>
        protected XmlRichDocument(XmlRichDocument sourceDocument) : this(sourceDocument.m_schemas,
            sourceDocument.m_nameTable, sourceDocument.m_document) {
            this.m_isDirty = sourceDocument.IsDirty;
        }

        /// <summary>
        /// Shared setup; when a source document is given, Validate(null) runs on the clone, and
        /// with no handler a schema error there surfaces as an exception.
        /// </summary>
        private XmlRichDocument(XmlSchemaSet schemas, XmlNameTable nameTable, XmlDocument sourceDocument)
        {
            this.m_schemas = schemas;
            this.m_nameTable = nameTable;
            if (sourceDocument != null)
            {
                // Clone the document
                m_document = (XmlDocument)sourceDocument.Clone();

                // Set schemas
                m_document.Schemas = m_schemas;

                // Force default attributes to be restored
                m_document.Validate(null);
            }
            else
            {
                // Create a new document
                m_document = new XmlDocument(m_nameTable);

                // Set schemas
                m_document.Schemas = m_schemas;
            }
            // Removal is hooked through NodeRemoving, which fires while the node is still
            // attached, so a navigator and parent can still be built for it.
            this.m_document.NodeChanged += new XmlNodeChangedEventHandler(this.m_document_NodeChanged);
            this.m_document.NodeInserted += new XmlNodeChangedEventHandler(this.m_document_NodeInserted);
            this.m_document.NodeRemoving += new XmlNodeChangedEventHandler(this.m_document_NodeRemoving);
        }

        /// <summary>
        /// After Close the document is null, so CreateNavigator returns null and no further change
        /// events arrive.
        /// </summary>
        public virtual void Close()
        {
            // Release navigator
            if (this.m_navigator != null)
            {
                this.m_navigator = null;
            }

            // Release document
            if (this.m_document != null)
            {
                this.m_document.NodeChanged -= new XmlNodeChangedEventHandler(this.m_document_NodeChanged);
                this.m_document.NodeInserted -= new XmlNodeChangedEventHandler(this.m_document_NodeInserted);
                this.m_document.NodeRemoving -= new XmlNodeChangedEventHandler(this.m_document_NodeRemoving);
                this.m_document = null;
            }

            // Release schemas and nametable references
            this.m_schemas = null;
            this.m_nameTable = null;

            // Release node change variables
            this.m_nodeChanged = null;
            this.m_nodeChangedParent = null;
            this.m_nodesChanged.Clear();
        }

        public XmlNameTable NameTable
        {
            get
            {
                return this.m_nameTable;
            }
        }

        public XmlSchemaSet Schemas
        {
            get
            {
                return this.m_schemas;
            }
        }

        /// <summary>
        /// The navigator is created once and cached; each caller gets a clone, so moving it never
        /// moves the shared one.
        /// </summary>
        public XPathNavigator CreateNavigator()
        {
            // If navigator is not set
            if (m_navigator == null)
            {
                // Create and set navigator
                m_navigator = CreateNavigator(m_document);
            }

            // If navigator has been set
            if (m_navigator != null)
            {
                // Return cloned navigator
                return m_navigator.Clone();
            }

            // No navigator
            return null;
        }

        /// <summary>
        /// Set at the end of each outermost edit that recorded a change, cleared by Save, and
        /// copied by the protected constructor.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return this.m_isDirty;
            }
            protected set
            {
                this.m_isDirty = value;
            }
        }

        /// <summary>
        /// Edits nest: only the first call, taken from a count of zero, clears the pending change,
        /// and each call must be paired with EndEdit.
        /// </summary>
        public void BeginEdit()
        {
            if (!this.SuppressChanges)
            {
                if (this.m_editCount == 0)
                {
                    this.m_nodeChangeType = NodeChangeType.None;
                    this.m_nodeChanged = null;
                }
                this.m_editCount++;
            }
        }

        /// <summary>
        /// Only the call that brings the count back to zero reports anything; for example, after
        /// two BeginEdit calls the first EndEdit just lowers the count to 1.
        /// </summary>
        public void EndEdit()
        {
            if (!this.SuppressChanges)
            {
                this.m_editCount--;
                if (this.m_editCount == 0)
                {
                    // Nothing is raised or marked dirty when no change was recorded during the
                    // edit.
                    if (this.m_nodeChanged != null)
                    {
                        // Tree has been modified
                        SetDirty();

                        // Clone the node changed
                        XPathNavigator nodeChanged = this.m_nodeChanged.Clone();

                        // Suppress changes made while the changes are processed
                        SuppressChanges = true;

                        // If change not processed
                        if (!ProcessChanges(ref nodeChanged))
                        {
                            // Clone changed node
                            nodeChanged = this.m_nodeChanged != null ? this.m_nodeChanged.Clone() : null;
                        }

                        // Enable notification of node changed
                        SuppressChanges = false;

                        // The event type is whatever HandleNodeChanged settled on; the navigator
                        // given to listeners may have been swapped by ProcessChanges.
                        switch (this.m_nodeChangeType)
                        {
                            case NodeChangeType.Change:
                                this.OnNodeChanged(new NodeChangedEventArgs(nodeChanged));
                                break;
                            case NodeChangeType.Insert:
                                this.OnNodeInserted(new NodeChangedEventArgs(nodeChanged));
                                break;
                            // The parent is cloned alongside the node so listeners get a position
                            // that stays in the tree after the removal.
                            case NodeChangeType.Remove:
                                XPathNavigator nodeChangedParent = this.m_nodeChangedParent != null ? this.m_nodeChangedParent.Clone() : null;
                                this.OnNodeRemoved(new NodeChangedEventArgs(nodeChanged, nodeChangedParent));
                                break;
                        }

                        m_nodeChangedParent = null;
                    }
                    this.m_nodesChanged.Clear();
                    this.m_nodeChangeType = NodeChangeType.None;
                    this.m_nodeChanged = null;
                }
            }
        }

        public event NodeChangedEventHandler NodeChanged;

        public event NodeChangedEventHandler NodeInserted;

        public event NodeChangedEventHandler NodeRemoved;

        /// <summary>
        /// Reading does not validate; the whole tree is validated only after OnLoading has run, and
        /// tracking is off throughout, so loading neither raises events nor marks the document
        /// dirty.
        /// </summary>
        public virtual void Load(Stream stream, ValidationEventHandler validationHandler)
        {
            // Create a stream reader for the supplied stream
            StreamReader reader = new StreamReader(stream);

            // Create XML reader settings
            XmlReaderSettings readerSettings = new XmlReaderSettings();

            // Assign schemas
            readerSettings.Schemas = m_schemas;

            // Do not validate
            readerSettings.ValidationType = ValidationType.None;

            // Attach validation events
            readerSettings.ValidationEventHandler += validationHandler; 

            // Create XML reader for the stream
            XmlReader xmlReader = XmlReader.Create(reader, readerSettings);

            // Suppress node changed events
            SuppressChanges = true;

            // Load the document
            m_document.Load(xmlReader);

            // Close the reader
            xmlReader.Close();

            // Create navigator
            m_navigator = CreateNavigator(m_document);

            // Call virtual method
            OnLoading(m_navigator, validationHandler);

            // Validate the document
            Document.Validate(validationHandler);

            // Request node changed events
            SuppressChanges = false;
        }

        /// <summary>
        /// Work is done on a copy reloaded from memory, so OnSaving can change what gets written
        /// without touching the live document or setting off change tracking; only the copy is
        /// written to the stream.
        /// </summary>
        public virtual void Save(Stream stream)
        {
            // Save in a temporary stream
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Save document in memory stream
                m_document.Save(memoryStream);

                // Seek to beginning of the stream
                memoryStream.Seek(0, SeekOrigin.Begin);

                // Create a new document instance
                XmlDocument savedDocument = new XmlDocument();

                // Load the document from the memory stream
                savedDocument.Load(memoryStream);

                // Create navigator for the document
                XPathNavigator onSaveNavigator = CreateNavigator(savedDocument);

                // Call virtual method
                OnSaving(onSaveNavigator);

                // Save to destination stream
                savedDocument.Save(stream);                
            }

            // Not dirty anymore
            m_isDirty = false;
        }

        protected XmlDocument Document
        {
            get
            {
                return this.m_document;
            }
        }

        /// <summary>
        /// Set by Load and EndEdit around their own work, and open to subclasses.
        /// </summary>
        protected bool SuppressChanges
        {
            get
            {
                return this.m_suppressChanges;
            }
            set
            {
                this.m_suppressChanges = value;
            }
        }

        /// <summary>
        /// Hook that receives a navigator over the throwaway copy being saved; edits made through
        /// it reach the output only.
        /// </summary>
        protected virtual void OnSaving(XPathNavigator navigator)
        {
            // No default work to do
        }

        /// <summary>
        /// Hook called after the document is read and before it is validated, while tracking is
        /// still off.
        /// </summary>
        protected virtual void OnLoading(XPathNavigator navigator, ValidationEventHandler validationHandler)
        {
            // No default work to do
        }

        protected virtual void OnNodeChanged(NodeChangedEventArgs e)
        {
            // If event handle is defined
            if (NodeChanged != null)
            {
                // Invoke event delegate
                NodeChanged.Invoke(this, e);
            }
        }

        protected virtual void OnNodeInserted(NodeChangedEventArgs e)
        {
            // If event handle is defined
            if (NodeInserted != null)
            {
                // Invoke event delegate
                NodeInserted.Invoke(this, e);
            }
        }

        protected virtual void OnNodeRemoved(NodeChangedEventArgs e)
        {
            // If event handle is defined
            if (NodeRemoved != null)
            {
                // Invoke event delegate
                NodeRemoved.Invoke(this, e);
            }
        }

        /// <summary>
        /// Hook called at the end of an edit with tracking off; it may edit the document and
        /// replace the reported navigator, and must return true for that replacement to be kept.
        /// </summary>
        protected virtual bool ProcessChanges(ref XPathNavigator navigatorChanged)
        {
            // Nothing to process by default
            return false;
        }

        /// <summary>
        /// Checks only strict ancestors of the node, walking up a clone so the caller's navigator
        /// stays put, against the nodes recorded in this edit.
        /// </summary>
        private bool IsChildOfChangedNode(XPathNavigator node)
        {
            bool isChild = false;
            node = node.Clone();
            if (this.m_nodesChanged.Count > 0)
            {
                while (node.MoveToParent())
                {
                    if (this.m_nodesChanged.TryGetValue(node, out isChild))
                    {
                        isChild = true;
                        break;
                    }
                }
            }
            return isChild;
        }

        /// <summary>
        /// Merges one change into the pending one; outside an edit it wraps the change in its own
        /// BeginEdit and EndEdit so the event fires straight away.
        /// </summary>
        private void HandleNodeChanged(XPathNavigator node, NodeChangeType changeType)
        {
            // If change is part of an edit process
            if (this.m_editCount > 0)
            {
                XPathNavigator navigatorDiffers = node.Clone();
                XPathNavigator changedDiffers = (this.m_nodeChanged != null) ? this.m_nodeChanged.Clone() : null;
                if (m_nodesChanged.ContainsKey(node) == false)
                {
                    m_nodesChanged.Add(node, false);
                }
                // IsDescendant is true here when the pending node lies under the new one, so a
                // change to an ancestor replaces the pending change with its own type.
                if ((this.m_nodeChangeType == NodeChangeType.None) || node.IsDescendant(this.m_nodeChanged))
                {
                    this.m_nodeChanged = node;
                    this.m_nodeChangedParent = node.Clone();
                    this.m_nodeChangedParent.MoveToParent();
                    this.m_nodeChangeType = changeType;

                    // Processed single change
                    return;
                }
                // A repeat of the pending node, or a change inside a node already touched, leaves
                // the pending change as it is.
                if (!this.m_nodeChanged.IsSamePosition(node) && !IsChildOfChangedNode(node))
                {
                    // A removed node is leaving the tree, so the search for a common ancestor
                    // starts from its parent instead.
                    if (this.m_nodeChangeType == NodeChangeType.Remove)
                    {
                        changedDiffers = this.m_nodeChangedParent.Clone();
                    }

                    // Move up until the common ancestor of both changes is found
                    while (!changedDiffers.IsSamePosition(navigatorDiffers) && !navigatorDiffers.IsDescendant(changedDiffers))
                    {
                        // If at the root, use the document element
                        if (navigatorDiffers.NodeType == XPathNodeType.Root)
                        {
                            // Climbing stops at the document element rather than the root. For
                            // example, pending /a/b/c and new /a/b/d: d is not c and does not
                            // contain c, so it moves to b, which contains c, and b becomes the
                            // pending Change.
                            navigatorDiffers.MoveToFirstChild();
                            break;
                        }

                        navigatorDiffers.MoveToParent();
                    }
                    this.m_nodeChanged = navigatorDiffers;
                    this.m_nodeChangedParent = navigatorDiffers.Clone();
                    this.m_nodeChangedParent.MoveToParent();
                    this.m_nodeChangeType = NodeChangeType.Change;
                }
            }
            else
            {
                // BeginEdit first clears the pending fields, then they are set for this single
                // node before EndEdit reports it.
                this.BeginEdit();
                this.m_nodeChanged = node;
                this.m_nodeChangedParent = node.Clone();
                this.m_nodeChangedParent.MoveToParent();
                this.m_nodeChangeType = changeType;
                this.EndEdit();
            }
        }

        private void SetDirty()
        {
            this.m_isDirty = true;
        }

        private void m_document_NodeInserted(object sender, XmlNodeChangedEventArgs e)
        {
            ProcessNodeChanged(e.Node, NodeChangeType.Insert);
        }

        private void m_document_NodeRemoving(object sender, XmlNodeChangedEventArgs e)
        {
            ProcessNodeChanged(e.Node, NodeChangeType.Remove);
        }

        private void m_document_NodeChanged(object sender, XmlNodeChangedEventArgs e)
        {
            ProcessNodeChanged(e.Node, NodeChangeType.Change);
        }

        /// <summary>
        /// Node types that yield no navigator are reported through their nearest ancestor that
        /// does; changes to nodes not attached to this document are dropped.
        /// </summary>
        private void ProcessNodeChanged(XmlNode nodeChanged, NodeChangeType changeType)
        {
            // If changes are not suppressed
            if (!SuppressChanges)
            {
                // Create navigator
                XPathNavigator navigatorChanged = CreateNavigator(nodeChanged);

                // While navigator not created, try the parent node
                while (navigatorChanged == null && nodeChanged != null)
                {
                    nodeChanged = GetParent(nodeChanged);
                    navigatorChanged = CreateNavigator(nodeChanged);
                }

                // If node changed found and is not orphaned
                if (nodeChanged != null && !IsOrphan(nodeChanged))
                {
                    // Handle node changed
                    HandleNodeChanged(navigatorChanged, changeType);
                }
            }
        }

        /// <summary>
        /// An attribute's ParentNode is null, so its owning element is used as its parent instead.
        /// </summary>
        private XmlNode GetParent(XmlNode node)
        {
            XmlNode parentNode;
            if (node is XmlAttribute) {
                parentNode = ((XmlAttribute) node).OwnerElement;
            }
            else {
                parentNode = node.ParentNode;
            }
            return parentNode;
        }

        /// <summary>
        /// Climbs to the topmost ancestor; the node counts as attached only when that ancestor is
        /// an XmlDocument.
        /// </summary>
        private bool IsOrphan(XmlNode node)
        {
            while (GetParent(node) != null)
            {
                node = GetParent(node);
            }

            return node.NodeType != XmlNodeType.Document;
        }

        /// <summary>
        /// Returns null for a null node or when the node gives no navigator; otherwise the node's
        /// navigator is wrapped together with this document.
        /// </summary>
        private XPathNavigator CreateNavigator(XmlNode node)
        {
            // Initialise navigator
            XPathNavigator navigator = null;

            // If XmlNode specified
            if (node != null)
            {
                // Create navigator
                XPathNavigator n = node.CreateNavigator();

                // If navigator created
                if (n != null)
                {
                    // Wrap navigator within class
                    navigator = new XPathRichNavigator(this, n);
                }
            }

            // Return navigator
            return navigator;
        }
    }
}
