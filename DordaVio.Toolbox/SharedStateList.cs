using System;

using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// This class provides a common interface that acts as a wrapper for a COM object that is used to track
    /// the visual state of an instance of the Treepad list windows.
    /// <para>We're not particularly interested in the internals of this object so its binding to the underlying representation is kept to a minimum.</para>
    /// </summary>
    public sealed class SharedStateList : IDisposable
    {
        #region Types

        /// <summary>
        /// The numbers of these values are passed straight to and from the native list mode, so
        /// they must keep their order.
        /// </summary>
        public enum SortMode
        {
            Undefined,
            Alphabetic,
            Categorised,
        }

        #endregion

        #region Object Instance Implementation

        private ITbxListState m_nativeListState;

        /// <summary>
        /// Creates a new list state backed by a new native list state object.
        /// </summary>
        public SharedStateList()
        {
            this.m_nativeListState = new ListState() as ITbxListState;
            // The categories wrapper throws ArgumentNullException if the native cast above gave
            // null.
            this.m_collapsedCategories = new SharedStateListCategories(m_nativeListState);
        }

        /// <summary>
        /// Only meant to be called by treepad for the object it consumes.
        /// </summary>
        /// <param name="nativeListState"></param>
        internal SharedStateList(ITbxListState nativeListState)
        {
            this.m_nativeListState = nativeListState;
            this.m_collapsedCategories = new SharedStateListCategories(m_nativeListState);
        }

        public void Dispose()
        {
            m_collapsedCategories.Dispose();
            m_nativeListState = null;
        }
        
        /// <summary>
        /// Intended to be a functional private property enabling other types in the assembly to interact with the
        /// underlying instance. If this object gets penetrated, segmented and replaced with non-specific
        /// implementation like propertyKey read by string then this code will have to be modified to support it as
        /// well as the underpinning implementation.
        /// <para>For producers, see DordaVio.Addin.Toolbox.TreepadDataView. For consumers see DordaVio.Toolbox.TreepadTreeView.</para>
        /// </summary>
        internal ITbxListState NativeListState
        {
            get
            {
                return m_nativeListState;
            }
        }

        public SortMode Mode
        {
            get
            {
                SortMode mode = SortMode.Undefined;
                if (m_nativeListState != null)
                {
                    int nativeMode;
                    m_nativeListState.get_ListMode(out nativeMode);
                    // The native value is cast without a range check, so an unknown number becomes
                    // an unnamed SortMode value. The HRESULT is ignored, so nativeMode's value
                    // after a failed call is whatever the native code left there.
                    mode = (SortMode)nativeMode;
                }
                return mode;
            }
            set
            {
                if (m_nativeListState != null)
                {
                    m_nativeListState.put_ListMode((int)value);
                }
             }
        }

        public ISharedStateTreeNode SelectedNode
        {
            get
            {
                ISharedStateTreeNode selectedNode = null;
                if (m_nativeListState != null)
                {
                    ITbxTreeNode node = null;
                    if (HResults.Succeeded(m_nativeListState.get_SelectedNode(out node)))
                    {
                        selectedNode = new TbxSharedStateTreeNode(node);
                    }
                }
                return selectedNode;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (m_nativeListState != null)
                {
                    ITbxTreeNode nativeNode = null;
                    if (value is SharedStateTreeNode)
                    {
                        nativeNode = (value as SharedStateTreeNode).NativeTreeNode;
                    }
                    else if (value is TbxSharedStateTreeNode)
                    {
                        nativeNode = (value as TbxSharedStateTreeNode).NativeTreeNode;
                    }
                    else
                    {
                        throw new NotSupportedException("Only values of type TreeNode are supported");
                    }
                    m_nativeListState.put_SelectedNode(nativeNode);
                }
            }
        }

        private SharedStateListCategories m_collapsedCategories;
        
        private SharedStateListCategories CollapsedCategories
        {
            get
            {
                return m_collapsedCategories;
            }
        }

        #endregion
    }

    public sealed class SharedStateListCategories
    {
        private ITbxListState m_nativeListState;
        internal SharedStateListCategories(ITbxListState nativeListState)
        {
            if (nativeListState == null)
            {
                throw new ArgumentNullException("nativeListState");
            }
            this.m_nativeListState = nativeListState;
        }

        internal void Dispose()
        {
            m_nativeListState = null;
        }

        /// <summary>
        /// Reading gives false after Dispose. Writing after Dispose does nothing.
        /// </summary>
        public bool this[string category]
        {
            get
            {
                bool isCollapsed = false;
                if (m_nativeListState != null)
                {
                    m_nativeListState.IsCollapsed(category, out isCollapsed);
                }
                return isCollapsed;
            }
            set
            {
                if (value)
                {
                    if (m_nativeListState != null)
                    {
                        m_nativeListState.AddCollapsedCategory(category);
                    }
                }
                else
                {
                    if (m_nativeListState != null)
                    {
                        m_nativeListState.RemoveCollapsedCategory(category);
                    }
                }
            }
        }
    }
}
