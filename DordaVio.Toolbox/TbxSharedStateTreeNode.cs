using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox
{
    internal sealed class TbxSharedStateTreeNode : ISharedStateTreeNode
    {
        #region ISharedStateTreeNode Wrapper Implementation

        private ITbxTreeNode m_nativeTreeNode;

        internal TbxSharedStateTreeNode(ITbxTreeNode nativeTreeNode)
        {
            this.m_nativeTreeNode = nativeTreeNode;
        }
        
        /// <summary>
        /// Intended to be a functional private property enabling other types in the assembly to interact with the
        /// underlying instance. If this object gets penetrated, segmented and replaced with non-specific
        /// implementation like propertyKey read by string then this code will have to be modified to support it as
        /// well as the underpinning implementation.
        /// <para>For producers, see DordaVio.Addin.Toolbox.TreepadDataView. For consumers see DordaVio.Toolbox.TreepadTreeView.</para>
        /// </summary>
        internal ITbxTreeNode NativeTreeNode
        {
            get
            {
                return m_nativeTreeNode;
            }
        }
        #endregion

        #region ISharedStateTreeNode Members

        public override int GetHashCode()
        {
            // This is the identity hash, used when no native cookie is available, so it differs
            // from one wrapper to the next for the same node.
            int hashCode = base.GetHashCode();
            if (m_nativeTreeNode != null)
            {
                System.IntPtr nativeHashCookie = System.IntPtr.Zero;
                if (HResults.Succeeded(m_nativeTreeNode.get_KeyCookie(out nativeHashCookie)))
                {
                    // On a 64-bit process only the low 32 bits of the cookie are used.
                    hashCode = unchecked((int)nativeHashCookie.ToInt64());
                }
            }
            return hashCode;
        }

        public string Name
        {
            get 
            {
                // "Unknown" is returned only when there is no native node; a failed native call
                // may still overwrite it.
                string name = "Unknown";
                if(m_nativeTreeNode != null)
                {
                    m_nativeTreeNode.get_KeyString(out name);
                }
                return name;
            }
        }

        public int NodeType
        {
            get 
            {
                int nodeType = 0;
                if (m_nativeTreeNode != null)
                {
                    m_nativeTreeNode.get_NodeType(out nodeType);
                }
                return nodeType;
            }
        }

        public ISharedStateTreeNode Parent
        {
            get 
            {
                ISharedStateTreeNode parent = null;
                if (m_nativeTreeNode != null)
                {
                    ITbxTreeNode nativeParent = null;
                    // A root node gives a null native parent and so returns null rather than an
                    // empty wrapper.
                    if (HResults.Succeeded(m_nativeTreeNode.get_ParentNode(out nativeParent)))
                    {
                        if (nativeParent != null)
                        {
                            parent = new TbxSharedStateTreeNode(nativeParent);                            
                        }
                    }
                }
                return parent;
            }
        }
        #endregion
    }
}
