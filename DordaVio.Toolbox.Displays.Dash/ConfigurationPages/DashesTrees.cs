using System;
using System.Linq;
using System.Windows.Forms;

using DordaVio.Toolbox.Displays.Dash.Properties;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays.Dash.ConfigurationPages
{
	/// <summary>
	/// The tree of the dashes the data selections offer; dragged dashes go to a Dash display as
	/// "Tbx_DragDashes" names.
	/// </summary>
	internal sealed class AvailableDashesTree : AvailableItemsTree<String>
	{
		public AvailableDashesTree()
			: base(Resources.Dashes, StandardSharedState.SelectedDash)
		{
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			if (e.Item is TreeNode)
			{
				IDataObject data = ControlDragDrop.CreateDataObject(
					"Tbx_DragDashes",
					from n in this.SelectedNodes select n.Text);
				this.DoDragDrop(data, DragDropEffects.Copy);
			}
			else
				base.OnItemDrag(e);
		}
	}

	/// <summary>
	/// The tree of the dash the display shows.
	/// </summary>
	internal sealed class SelectedDashesTree : SelectedItemsTree<String>
	{
		public SelectedDashesTree()
			: base(Resources.Dashes, StandardSharedState.SelectedDash)
		{
		}
	}
}
