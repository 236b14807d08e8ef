/*
 * Provides a tree of channels for a data display, built on the available-items tree with the
 * channels caption and the selected-channel shared state. Dragging a node starts a copy-only drag
 * carrying the text of every selected node under the "Tbx_DragChannels" format name.
 */
namespace DordaVio.Toolbox.Displays
{
    using System.Linq;
    using System.Windows.Forms;

    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox.Displays.Properties;
    using DordaVio.Toolbox.Forms;

    /// <summary>
    ///     Represents the tree of available channels that can be displayed for a specified
    ///     <see cref="IDataDisplayControl{T}" />.
    /// </summary>
    internal sealed class AvailableChannelsTree : AvailableItemsTree<QuantifiedName>
    {
        public AvailableChannelsTree()
            : base(Resources.Channels, StandardSharedState.SelectedChannel)
        {
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            // Only tree nodes start a channel drag; any other dragged item is left to the base
            // handling.
            if (e.Item is TreeNode)
            {
                IDataObject data = ControlDragDrop.CreateDataObject(
                    "Tbx_DragChannels",
                    from n in this.SelectedNodes select n.Text);
                this.DoDragDrop(data, DragDropEffects.Copy);
            }
            else
                base.OnItemDrag(e);
        }
    }
}
