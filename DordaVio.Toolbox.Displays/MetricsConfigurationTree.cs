/*
 * Provides a tree of configured metrics, built on the items configuration tree with the metrics
 * caption, the selected-metric shared state and the global flag passed through. Dragging a node
 * starts a copy-only drag carrying the text of every selected node under the "Tbx_DragMetrics"
 * format name.
 */
namespace DordaVio.Toolbox.Displays
{
    using System.Linq;
    using System.Windows.Forms;

    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox.Displays.Properties;
    using DordaVio.Toolbox.Forms;

    /// <summary>
    ///     Represents the tree of metrics that can be configured for a specified
    ///     <see cref="IDataDisplayControl{T}" />.
    /// </summary>
    internal sealed class MetricsConfigurationTree : ItemsConfigurationTree<QuantifiedName>
    {
        public MetricsConfigurationTree(bool isGlobal)
            : base(Resources.Metrics, StandardSharedState.SelectedMetric, isGlobal)
        {
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            // Only tree nodes start a metric drag; other dragged items go to the base handler.
            if (e.Item is TreeNode)
            {
                IDataObject data = ControlDragDrop.CreateDataObject(
                    "Tbx_DragMetrics",
                    from n in this.SelectedNodes select n.Text);
                this.DoDragDrop(data, DragDropEffects.Copy);
            }
            else
                base.OnItemDrag(e);
        }
    }
}
