/*
 * Builds a tree node entirely in managed code: name, hash code, node type and parent are fixed at
 * construction and held in an inner object that implements ITbxTreeNode, so NativeTreeNode can be
 * passed to native tree and list state calls. The public members and the inner native getters read
 * the same fields, and parents are other SharedStateTreeNode objects whose inner nodes are handed
 * out by get_ParentNode.
 */
using System;

using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox
{
    public sealed class SharedStateTreeNode : ISharedStateTreeNode
    {
        #region Internal Implementation

        private InternalNativeTreeNode m_innerImplementation;

        /// <summary>
        /// Parent may be null for a root node; only the name is checked for null.
        /// </summary>
        public SharedStateTreeNode(string name, int hashCode, int nodeType, SharedStateTreeNode parent)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            m_innerImplementation = new InternalNativeTreeNode(name, hashCode, nodeType, parent);
        }

        //  NOTE: Some incompatibilities exist between managed and native code which don't allow this
        //        visibility to exist at the moment. ITbxTreeNode derived class handling is problematic.
        internal ITbxTreeNode NativeTreeNode
        {
            get
            {
                return m_innerImplementation;
            }
        }

        internal class InternalNativeTreeNode : ITbxTreeNode
        {
            public InternalNativeTreeNode(string name, int hashCode, int nodeType, SharedStateTreeNode parent)
            {
                this.m_hashCode = hashCode;
                this.m_name = name;
                this.m_nodeType = nodeType;
                this.m_parent = parent;
            }

            private int m_hashCode;
            private string m_name;
            private int m_nodeType;
            private SharedStateTreeNode m_parent;

            #region ITbxTreeNode Members

            public uint get_KeyCookie(out IntPtr ppKey)
            {
                // The supplied hash code is returned as a pointer-sized cookie, e.g. hashCode 42
                // gives IntPtr 42, which TbxSharedStateTreeNode.GetHashCode turns back into 42.
                ppKey = new IntPtr(m_hashCode);
                return HResults.S_OK;
            }

            public uint get_KeyString(out string bstrKey)
            {
                bstrKey = m_name;
                return HResults.S_OK;
            }

            public uint get_NodeType(out int plNodeType)
            {
                plNodeType = m_nodeType;
                return HResults.S_OK;
            }

            public uint get_ParentNode(out ITbxTreeNode ppParent)
            {
                // Returns the parent's inner node rather than the parent wrapper, so native
                // callers see an ITbxTreeNode chain; a root returns null.
                ppParent = (m_parent == null ? null : m_parent.NativeTreeNode);
                return HResults.S_OK;
            }
            #endregion
            
            internal int HashCode { 
                get 
                {
                    return m_hashCode;
                }
            }

            internal string Name { 
                get 
                {
                    return m_name;
                }
            }
            
            internal int NodeType { 
                get
                {
                    return m_nodeType;
                }
            }

            internal SharedStateTreeNode Parent {
                get
                {
                    return m_parent;
                }
            }
        }

        #endregion

        #region ISharedStateTreeNode Members

        public override int GetHashCode()
        {
            // Uses the hash code given to the constructor, so nodes built with the same hashCode
            // hash alike whatever their names.
            return m_innerImplementation.HashCode;
        }

        public string Name
        {
            get { return m_innerImplementation.Name; }
        }

        public int NodeType
        {
            get { return m_innerImplementation.NodeType; }
        }

        public ISharedStateTreeNode Parent
        {
            get { return m_innerImplementation.Parent; }
        }

        #endregion
    }
}
