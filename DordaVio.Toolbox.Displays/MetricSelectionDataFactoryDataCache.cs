using System;
using System.ComponentModel;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// This class defines the data cache for Metric-based properties.
    /// </summary>
    sealed class MetricSelectionDataFactoryDataCache
        : SelectionDataFactoryDataCache<QuantifiedName, Metric, Scalar>
    {
        #region Construction -----------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the MetricSelectionDataFactoryDataCache class.
        /// </summary>
        /// <param name="configurationPage">The configuration page that owns this property.</param>
        public MetricSelectionDataFactoryDataCache(MetricSelectionConfigurationPage configurationPage) 
            : base(configurationPage)
        {
        }
        #endregion
        #region PropertyDataCache Overridden -------------------------------------
        /// <summary>
        /// Gets the property factory for a given ADM
        /// </summary>
        protected override PropertyFactory<QuantifiedName> GetPropertyFactory(ADM adm)
        {
            if (adm == null)
            {
                // Not reached through the base class, which only hooks up a non-null ADM.
                throw new ArgumentNullException("adm");
            }

            return adm.MetricProperties;
        }
        #endregion
        #region Protected Overridden ---------------------------------------------
        /// <summary>
        /// Calculates the proper display name for a given metric key.
        /// </summary>
        protected override string GetDisplayName(QuantifiedName keyName)
        {
            string displayName = null;

            // The display name property is looked up only when the current factory is a
            // MetricPropertyFactory; with no ADM hooked up this is null.
            MetricPropertyFactory factory = this.PropertyFactory as MetricPropertyFactory;
            if (factory != null)
            {
                displayName =
                    this.PropertyFactory[keyName].GetPropertyValue(
                        DordaVio.DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayName))
                        as string;
            }

            // A missing or empty display name falls back to the key's Name.
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = keyName.Name;
            }

            return displayName;
        }
        /// <summary>
        /// Handles the ControlChanged event
        /// </summary>
        protected override void OnControlChanged()
        {
            base.OnControlChanged();
            IMetricOrderingProperties values = this.Control as IMetricOrderingProperties;
            // Ordering becomes null when there is no control or it does not implement
            // IMetricOrderingProperties.
            this.Ordering = values == null ? null : values.MetricOrdering;
        }
        #endregion
    }
}
