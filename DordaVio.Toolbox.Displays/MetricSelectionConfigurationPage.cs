/*
 * Builds the metrics configuration page. After the designer creates the controls, one
 * MetricSelectionDataFactoryDataCache is made for this page and given to both trees. The filter
 * and the ordering toolbar are then attached, and Init ties everything together. CreateKey turns
 * node text into a QuantifiedName.
 */
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
	[ConfigurationPage("Metrics")]
	public sealed partial class MetricSelectionConfigurationPage : SelectionConfigurationPage<QuantifiedName>
	{
		public MetricSelectionConfigurationPage()
		{
			InitializeComponent();

			MetricSelectionDataFactoryDataCache dataCache = new MetricSelectionDataFactoryDataCache(this);

			// Both trees get the same cache instance, so they read one set of names and item
			// infos.
			m_availableTree.DataCache = dataCache;
			m_selectedTree.DataCache = dataCache;

			m_availableTree.FilterControl = m_filter;
			m_selectedTree.OrderingToolBar = m_orderingToolBar;

            Init(m_availableTree, m_filter, m_selectedTree, m_splitContainer, dataCache);
		}

		protected override QuantifiedName CreateKey(string text)
		{
			return new QuantifiedName(text);
		}
	}
}
