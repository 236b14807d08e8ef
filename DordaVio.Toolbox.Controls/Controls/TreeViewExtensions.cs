using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// This is an extension class to provide low-level access to <see cref="TreeView"/> and <see cref="TreeViewItem"/> controls.
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// The root generator only knows top-level items, so nested items fall back to a recursive
        /// search through the generated containers.
        /// </summary>
        public static TreeViewItem ContainerFromItem(this TreeView treeView, object item)
        {
            var containerThatMightWork = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
            return containerThatMightWork ?? ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
        }

        static TreeViewItem ContainerFromItem(ItemContainerGenerator generator, ItemCollection children, object item)
        {
            TreeViewItem resultContainer = null;
            foreach (var curChildItem in children)
            {
                var curChildContainer = (TreeViewItem)generator.ContainerFromItem(curChildItem);
                // A child without a generated container, such as a collapsed or virtualized node,
                // is skipped. Items beyond it are still examined.
                if (curChildContainer == null)
                    continue;
                var curChildGenerator = curChildContainer.ItemContainerGenerator;
                resultContainer = (TreeViewItem)curChildGenerator.ContainerFromItem(item);
                if (resultContainer != null)
                    break;
                resultContainer = ContainerFromItem(curChildGenerator, curChildContainer.Items, item);
                if (resultContainer != null)
                    break;
            }
            return resultContainer;
        }
    }
}
