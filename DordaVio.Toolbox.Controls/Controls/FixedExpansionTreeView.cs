/*
 * Marks each preview double-click on the tree as handled, so no double-click goes on to the tree's
 * items.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordaVio.Toolbox.Controls.Controls
{
    public class FixedExpansionTreeView : TreeView
    {
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            e.Handled = true;
        }
    }
}
