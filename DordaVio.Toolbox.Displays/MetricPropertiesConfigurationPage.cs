/*
 * Builds a metric properties page whose tree and properties list share one data cache made for
 * this page and its isGlobal flag. The filter is wired to the tree, and all parts are handed to
 * the base Init. Text keys become QuantifiedName values.
 */
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.Displays
{
    public abstract partial class MetricPropertiesConfigurationPage : PropertyConfigurationPage<QuantifiedName>
    {
        private bool m_isGlobal;

        protected MetricPropertiesConfigurationPage(bool isGlobal)
        {
            // Set before InitializeComponent, which passes m_isGlobal into the configuration
            // tree's constructor.
            m_isGlobal = isGlobal;

            InitializeComponent();

            MetricPropertiesDataFactoryDataCache dataCache = new MetricPropertiesDataFactoryDataCache(this, m_isGlobal);
            m_configurationTree.DataCache = dataCache;
            m_propertiesList.DataCache = dataCache;
            m_configurationTree.FilterControl = m_filter;
            Init(m_configurationTree, m_filter, m_propertiesList, m_splitContainer, dataCache);
        }

        protected override QuantifiedName CreateKey(string text)
        {
            return new QuantifiedName(text);
        }
    }
}
