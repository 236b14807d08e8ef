/*
 * Keeps TreeNode items in a CollectionWithEvents and looks them up by their Text. Every lookup,
 * removal and containment test goes through IndexOf(string), so nodes are told apart by text
 * alone, and the first node with a given text wins when several share it.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DordaVio;

namespace DordaVio.Toolbox.Forms
{
    public sealed class TreeNodeCollection : CollectionWithEvents<TreeNode>
    {
        #region ctor
        public TreeNodeCollection()
        {
        }

        public TreeNodeCollection(IList<TreeNode> source)
            : base(source)
        {
        }
        #endregion

        #region Remove(string text)
        public void Remove(string text)
        {
            int index = IndexOf(text);
            if (index != -1)
            {
                RemoveAt(index);
            }
        }
        #endregion

        #region Remove(TreeNode item)
        /// <summary>
        /// Removes the first node whose Text equals item.Text, which may be a different instance
        /// from item. A null item throws when its Text is read.
        /// </summary>
        public void Remove(TreeNode item)
        {
            Remove(item.Text);
        }
        #endregion

        #region Contains(string text)
        public bool Contains(string text)
        {
            return this.IndexOf(text) != -1 ? true : false;
        }
        #endregion

        #region Contains(TreeNode item)
        public bool Contains(TreeNode item)
        {
            return Contains(item.Text);
        }
        #endregion

        #region IndexOf(string text)
        /// <summary>
        /// Linear search for the first node whose Text equals text under ordinal, case-sensitive
        /// comparison; returns -1 when there is none.
        /// </summary>
        public int IndexOf(string text)
        {
            int index = -1;
            var localCount = Items.Count;
            for (int i = 0; i < localCount; i++)
            {
                if (text == Items[i].Text)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        #endregion

        #region IndexOf(TreeNode item)
        public int IndexOf(TreeNode item)
        {
            return IndexOf(item.Text);
        }
        #endregion

        #region Item[int index]
        /// <summary>
        /// Get-only, and hides the inherited indexer.
        /// </summary>
        public new TreeNode this[int index]
        {
            get
            {
                return Items[index];
            }
        }
        #endregion

        #region Item[string text]
        /// <summary>
        /// Returns null instead of throwing when no node has this text.
        /// </summary>
        public TreeNode this[string text]
        {
            get
            {
                TreeNode result = null;
                int index = IndexOf(text);;
                if (index != -1)
                {
                    result = Items[index];
                }
                return result;
            }
        }
        #endregion
    }
}
