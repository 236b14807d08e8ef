/*
 * A tree that lists the available metric names. Dragging a tree node starts a copy drag whose
 * data, tagged "Tbx_DragMetrics", holds the text of every selected node. Any other drag item goes
 * to the base handling.
 */
using System.Linq;
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Properties;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
	sealed class AvailableMetricsTree : AvailableItemsTree<QuantifiedName>
	{
		public AvailableMetricsTree()
			: base(Resources.Metrics, StandardSharedState.SelectedMetric)
		{
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			if (e.Item is TreeNode)
			{
				IDataObject data =	ControlDragDrop.CreateDataObject(
										"Tbx_DragMetrics",
										from n in this.SelectedNodes select n.Text);

				this.DoDragDrop(data, DragDropEffects.Copy);
			}
			else
			{
				base.OnItemDrag(e);
			}
		}
	}
}
