/*
 * Specializes the selection page cache for metrics keyed by QuantifiedName. It takes the metric
 * property factory from the ADM and reads each key's display name from that factory's standard
 * quantified-name property.
 */
using DordaVio.DataAnalysis;
using System;

namespace DordaVio.Toolbox.Displays
{
    internal sealed class MetricSelectionConfigurationPageDataCache :
        SelectionConfigurationPageDataCache<QuantifiedName, Metric, Scalar>
    {
        public MetricSelectionConfigurationPageDataCache(IParentCallback parent)
            : base(parent)
        {

        }
        protected override PropertyFactory<QuantifiedName> GetPropertyFactory(ADM adm)
        {
            if (adm == null)
            {
                throw new ArgumentNullException("adm");
            }
            return adm.MetricProperties;
        }
        protected override string GetDisplayNameDataItemProperty(QuantifiedName quantifiedName)
        {
            string displayName = null;
            // Gives null when the factory is not the Toolbox MetricPropertyFactory or the value is
            // not a string; the base class then falls back to the key's Name.
            DordaVio.Toolbox.MetricPropertyFactory metricPropFactory = PropertyFactory as DordaVio.Toolbox.MetricPropertyFactory;
            if (metricPropFactory != null)
            {
                string propName = DordaVio.DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.QuantifiedName);
                displayName = ((PropertyFactory<QuantifiedName>)metricPropFactory)[quantifiedName].GetPropertyValue(propName) as string;
            }
            return displayName;
        }
    }
}
