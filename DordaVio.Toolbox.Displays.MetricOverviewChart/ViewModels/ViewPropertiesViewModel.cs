/*
 * Holds the layout mode edited in the view section of the properties dialog, starting from the
 * chart control's current value. A change marks the owning PropertiesViewModel dirty, and that
 * model's ApplyProperties copies the value back to the control. This class raises no change
 * notification itself.
 */
using System.ComponentModel;

using DordaVio.Toolbox.Displays.MetricOverviewChart.Controls;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	internal class ViewPropertiesViewModel
	{
		#region Private Fields

		private LayoutMode m_layoutMode;

		private PropertiesViewModel m_propertiesViewModel;

		#endregion Private Fields

		#region Internal Constructors

		internal ViewPropertiesViewModel(MetricOverviewChartControl chartControl, PropertiesViewModel propertiesViewModel)
		{
			this.m_layoutMode = chartControl.LayoutMode;

			this.m_propertiesViewModel = propertiesViewModel;
		}

		#endregion Internal Constructors

		#region Public Properties

		/// <summary>
		/// The property grid shows this property under the label "Y-Axis view".
		/// </summary>
		[DisplayName("Y-Axis view")]
		public LayoutMode LayoutMode
		{
			get
			{
					return this.m_layoutMode;
			}

			set
			{
				if (value != this.m_layoutMode)
				{
					this.m_layoutMode = value;
					this.m_propertiesViewModel.IsDirty = true;
				}
			}
		}

		#endregion Public Properties
	}
}
