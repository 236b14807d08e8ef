/*
 * Wraps one native tree state object so managed code can read and change the caret, the collapsed
 * nodes and the selected nodes of a Treepad tree. The wrapper and its two
 * SharedStateTreeTreeNodeCollection views share the same native reference, and each view's
 * CollectionType picks which native add, remove, query and clear calls it makes. Node arguments
 * are unwrapped to their ITbxTreeNode from either SharedStateTreeNode or TbxSharedStateTreeNode,
 * and native nodes come back wrapped in a new TbxSharedStateTreeNode. After Dispose the references
 * are null, so getters return null or false and setters and Clear do nothing beyond their
 * null-argument checks.
 */
using System;

using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// This class provides a common interface that acts as a wrapper for a COM object that is used to track the state of
    /// an instance of the Treepad windows.
    /// <para>We're not particularly interested in the internals of this object so its binding to the underlying representation is kept to a minimum.</para>
    /// </summary>
    public sealed class SharedStateTree : IDisposable
    {
        #region Object Instance Implementation

        /// <summary>
        /// May be null, after Dispose or when construction yields no ITbxTreeState; every member
        /// checks it before calling native code.
        /// </summary>
        private ITbxTreeState m_nativeTreeState;
        private SharedStateTreeTreeNodeCollection m_collapsedNodes;
        private SharedStateTreeTreeNodeCollection m_selectedNodes;

        /// <summary>
        /// Creates a new tree state backed by a new native tree state object.
        /// </summary>
        public SharedStateTree()
        {
            // The as cast gives null rather than throwing if the created object lacks
            // ITbxTreeState, leaving a wrapper whose members all do nothing.
            this.m_nativeTreeState = new TreeState() as ITbxTreeState;
            // Both views receive the same native reference, so they read and write one shared
            // state.
            m_collapsedNodes = new SharedStateTreeTreeNodeCollection(m_nativeTreeState, SharedStateTreeTreeNodeCollection.CollectionType.Collapsed);
            m_selectedNodes = new SharedStateTreeTreeNodeCollection(m_nativeTreeState, SharedStateTreeTreeNodeCollection.CollectionType.Selected);
        }

        /// <summary>
        /// Only meant to be called by treepad for the object it consumes.
        /// </summary>
        /// <param name="nativeTreeState"></param>
        internal SharedStateTree(ITbxTreeState nativeTreeState)
        {
            // A null argument is accepted here and gives a wrapper that behaves as if disposed.
            this.m_nativeTreeState = nativeTreeState;
            m_collapsedNodes = new SharedStateTreeTreeNodeCollection(m_nativeTreeState, SharedStateTreeTreeNodeCollection.CollectionType.Collapsed);
            m_selectedNodes = new SharedStateTreeTreeNodeCollection(m_nativeTreeState, SharedStateTreeTreeNodeCollection.CollectionType.Selected);
        }

        /// <summary>
        /// Drops references only; nothing here releases the native object itself, and the views are
        /// emptied first so they stop calling into it too.
        /// </summary>
        public void Dispose()
        {
            m_collapsedNodes.Dispose();
            m_selectedNodes.Dispose();
            m_nativeTreeState = null;
        }
        
        /// <summary>
        /// Intended to be a functional private property enabling other types in the assembly to interact with the
        /// underlying instance. If this object gets penetrated, segmented and replaced with non-specific
        /// implementation like propertyKey read by string then this code will have to be modified to support it as
        /// well as the underpinning implementation.
        /// <para>For producers, see DordaVio.Addin.Toolbox.TreepadDataView. For consumers see DordaVio.Toolbox.TreepadTreeView.</para>
        /// </summary>
        internal ITbxTreeState NativeTreeState
        {
            get
            {
                return m_nativeTreeState;
            }
        }

        public ISharedStateTreeNode Caret
        {
            get
            {
                ISharedStateTreeNode returnValue = null;                
                if (m_nativeTreeState != null)
                {
                    ITbxTreeNode node = null;
                    // A failed HRESULT yields null; on success a new wrapper is made per read, so
                    // two reads of Caret return different objects for the same native node.
                    if (HResults.Succeeded(m_nativeTreeState.get_Caret(out node)))
                    {
                        returnValue = new TbxSharedStateTreeNode(node);
                    }
                }
                return returnValue;
            }
            set
            {
                // Null is refused even after Dispose, because this check runs before the native
                // reference is tested.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (m_nativeTreeState != null)
                {
                    // Only the two known wrapper types can supply a native node; any other
                    // ISharedStateTreeNode implementation throws NotSupportedException, but only
                    // while the native state is still held.
                    if (value is SharedStateTreeNode)
                    {
                        m_nativeTreeState.put_Caret((value as SharedStateTreeNode).NativeTreeNode);
                    }
                    else if (value is TbxSharedStateTreeNode)
                    {
                        m_nativeTreeState.put_Caret((value as TbxSharedStateTreeNode).NativeTreeNode);
                    }
                    else
                    {
                        throw new NotSupportedException("Only values of type TreeNode are supported");
                    }
                }
            }
        }

        public SharedStateTreeTreeNodeCollection CollapsedNodes
        {
            get
            {
                return m_collapsedNodes;
            }
        }

        public SharedStateTreeTreeNodeCollection SelectedNodes
        {
            get
            {
                return m_selectedNodes;
            }
        }

        public void Clear()
        {
            // After Dispose this is a no-op; otherwise the whole reset is left to the native
            // ClearAll.
            if (m_nativeTreeState != null)
            {
                m_nativeTreeState.ClearAll();
            }
        }

        /// <summary>
        /// Returns null when disposed, when the native object does not also implement
        /// ITbxTreeState2, or when the native clone fails; otherwise the result wraps a separate
        /// native object with its own collection views.
        /// </summary>
        public SharedStateTree Clone()
        {
            SharedStateTree sst = null;
            if (m_nativeTreeState != null)
            {
                ITbxTreeState2 nativeTreeState2 = m_nativeTreeState as ITbxTreeState2;
                if (nativeTreeState2 != null)
                {
                    ITbxTreeState2 nativeClone = null;
                    if (HResults.Succeeded(nativeTreeState2.Clone(out nativeClone)))
                    {
                        // The explicit cast throws InvalidCastException if the clone does not
                        // implement ITbxTreeState.
                        sst = new SharedStateTree((ITbxTreeState)nativeClone);
                    }
                }
            }
            return sst;
        }

        #endregion
    }

    /// <summary>
    /// Provides a method to get and manage the individual collections (Collapsed and Selected) contained in the SharedStateTree object.
    /// </summary>
    public sealed class SharedStateTreeTreeNodeCollection
    {
        #region Types

        /// <summary>
        /// Chooses which half of the native tree state a view addresses; the same value drives the
        /// switch in the indexer and in Clear.
        /// </summary>
        internal enum CollectionType
        {
            Collapsed,
            Selected                
        }

        #endregion

        private ITbxTreeState m_nativeTreeState;
        private CollectionType m_type;

        /// <summary>
        /// Created by SharedStateTree with its own native reference; a null reference makes every
        /// member a no-op apart from the null-node checks.
        /// </summary>
        internal SharedStateTreeTreeNodeCollection(ITbxTreeState nativeTreeState, CollectionType type)
        {
            m_nativeTreeState = nativeTreeState;
            m_type = type;
        }

        /// <summary>
        /// Called from SharedStateTree.Dispose; afterwards the indexer reads false, and setting it
        /// or calling Clear does nothing.
        /// </summary>
        internal void Dispose()
        {
            m_nativeTreeState = null;
        }

        /// <summary>
        /// Reading asks the native state whether the node is in this view's set; writing true adds
        /// it and false removes it, e.g. tree.SelectedNodes[node] = true calls AddSelectedNode and
        /// tree.CollapsedNodes[node] = false calls RemoveCollapsedNode.
        /// </summary>
        public bool this[ISharedStateTreeNode node]
        {
            get
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }

                // Starts false so that a disposed view reports every node as neither collapsed nor
                // selected.
                bool returnValue = false;
                if (m_nativeTreeState != null)
                {
                    ITbxTreeNode native = null;
                    if (node is SharedStateTreeNode)
                    {
                        native = (node as SharedStateTreeNode).NativeTreeNode;
                    }
                    else if (node is TbxSharedStateTreeNode)
                    {
                        native = (node as TbxSharedStateTreeNode).NativeTreeNode;
                    }
                    else
                    {
                        throw new NotSupportedException("Only values of type TreeNode are supported");
                    }
                    switch (m_type)
                    {
                        case CollectionType.Collapsed:
                            m_nativeTreeState.IsCollapsed(native, out returnValue);
                            break;
                        case CollectionType.Selected:
                            m_nativeTreeState.IsSelected(native, out returnValue);
                            break;
                    }
                }
                return returnValue;
            }
            set
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }
                if (m_nativeTreeState != null)
                {
                    ITbxTreeNode native = null;
                    if (node is SharedStateTreeNode)
                    {
                        native = (node as SharedStateTreeNode).NativeTreeNode;
                    }
                    else if (node is TbxSharedStateTreeNode)
                    {
                        native = (node as TbxSharedStateTreeNode).NativeTreeNode;
                    }
                    else
                    {
                        throw new NotSupportedException("Only values of type TreeNode are supported");
                    }
                    switch (m_type)
                    {
                        case CollectionType.Collapsed:
                            if (value)
                            {
                                m_nativeTreeState.AddCollapsedNode(native);
                            }
                            else
                            {
                                m_nativeTreeState.RemoveCollapsedNode(native);
                            }
                            break;
                        case CollectionType.Selected:
                            if (value)
                            {
                                m_nativeTreeState.AddSelectedNode(native);
                            }
                            else
                            {
                                m_nativeTreeState.RemoveSelectedNode(native);
                            }                                
                            break;
                    }
                }
            }
        }

        public void Clear()
        {
            // Calls only the native clear for this view's set, ClearCollapsed or ClearSelected,
            // unlike SharedStateTree.Clear which calls ClearAll.
            if (m_nativeTreeState != null)
            {
                switch (m_type)
                {
                    case CollectionType.Collapsed:
                        m_nativeTreeState.ClearCollapsed();
                        break;
                    case CollectionType.Selected:
                        m_nativeTreeState.ClearSelected();
                        break;
                }
            }
        }
    }
}
