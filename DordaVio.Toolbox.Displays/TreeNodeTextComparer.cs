using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;
using DordaVio.Toolbox.Integration;
using TreeNode = System.Windows.Forms.TreeNode;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// This class defines a TreeNodeTextComparer
	/// </summary>
	internal class TreeNodeTextComparer
        : IComparer
	{
		#region Construction -----------------------------------------------------
		/// <summary>
		/// Gets an instance of a TreeNodeTextComparer.
		/// </summary>
		public static TreeNodeTextComparer Instance
		{
			get
			{
				if (s_instance == null)
				{
					// Created on first use and then shared, since the comparer holds no state.
					s_instance = new TreeNodeTextComparer();
				}

				return s_instance;
			}
		}
		#endregion
		#region IComparer Implementation -----------------------------------------
		/// <summary>
		/// The TreeNodeTextComparer compares the properties of the TreeNodes to see
		/// if they're the same text.
		/// </summary>
		 /// <param name="left">The left object.</param>
		/// <param name="right">The right object.</param>
		/// <returns>Less than zero if the left is less than right, zero if the objects are equal, greater than zero if the left is greater than right.</returns>
		/// <remarks>
		/// Both parameters must be TreeNodes. If both TreeNodes' Tags are DataItemInfos,
		/// the comparison is made on the DataItemInfo's DisplayName. Otherwise, the comparison
		/// is made on the TreeNode's Text property.
		/// </remarks>
		public int Compare(object left, object right)
		{
			int result = 0;

			// Throws InvalidCastException if either argument is not a TreeNode.
			TreeNode leftNode = (TreeNode)left;
			TreeNode rightNode = (TreeNode)right;
			DataItemInfo leftInfo = leftNode.Tag as DataItemInfo;
			DataItemInfo rightInfo = rightNode.Tag as DataItemInfo;

			// Both Tags must be DataItemInfo; a mixed pair falls back to Text. Reading DisplayName
			// may run its update action first.
			if (leftInfo != null && rightInfo != null)
			{
				// string.CompareTo uses the current culture.
				result = leftInfo.DisplayName.CompareTo(rightInfo.DisplayName);
			}
			else
			{
				result = leftNode.Text.CompareTo(rightNode.Text);
			}

			return result;
		}
		#endregion

        #region Private Fields
        /// <summary>
        /// The singleton instance on this (instances are only different per type and this is not typed).
        /// </summary>
        private static TreeNodeTextComparer s_instance;
        #endregion
	}
}
