using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DordaVio.DataAnalysis;
using System.Linq;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Publishes the manager's metrics for the current selection and refuses removal of metric
    /// properties whose names the manager defines.
    /// </summary>
    internal sealed class AdvancedMathMetricDataFactory : DataFactory<QuantifiedName, Metric, Scalar>
    {
        private readonly AdvancedMathManager m_advancedMathManager;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline"),
        SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        static AdvancedMathMetricDataFactory()
        {
            Icon = new Icon(typeof(AdvancedMathMetricDataFactory), "AdvancedMathMetric.ico");
        }

        public AdvancedMathMetricDataFactory()
        {
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            m_advancedMathManager.MetricsChanged += m_advancedMathManager_MetricsChanged;
            // When ADM is null no removal handler is attached. Dispose applies the same check
            // before detaching.
            if (m_advancedMathManager.ADM != null)
            {
                m_advancedMathManager.ADM.MetricProperties.QueryRemoval += m_advancedMathManagerAdmMetricProperties_QueryRemoval;
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="AdvancedMathMetricDataFactory"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources. </param>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                m_advancedMathManager.MetricsChanged -= m_advancedMathManager_MetricsChanged;
                if (m_advancedMathManager.ADM != null)
                {
                    m_advancedMathManager.ADM.MetricProperties.QueryRemoval -= m_advancedMathManagerAdmMetricProperties_QueryRemoval;
                }
            }

            base.Dispose(disposing);
        }

        public Icon GetIcon(QuantifiedName key)
        {
            if(!Contains(key))
            {
                return null;
            }
            
            return Icon;
        }

        protected override void OnDataSelectionChanged(EventArgs e)
        {
            base.OnDataSelectionChanged(e);

            Refresh();
        }

        private void m_advancedMathManager_MetricsChanged(object sender, System.EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Matching uses e.Key.Name alone, so any quantified name whose Name the manager lists is
        /// kept. Example: the manager lists X, so removal of X is refused while Y is removed.
        /// </summary>
        private void m_advancedMathManagerAdmMetricProperties_QueryRemoval(object sender, QueryRemovePropertyEventArgs<QuantifiedName> e)
        {
            //is the metric an advanced math metric
            if(m_advancedMathManager.MetricNames.Contains(e.Key.Name))
            { 
                e.RemoveOption = RemoveOption.DoNotRemove;
                return;
            }

            //is not one of our names, remove
            e.RemoveOption = RemoveOption.Remove;
        }

        private void Refresh()
        {
            Clear();

            var dataSelection = DataSelection;
            if (dataSelection == null)
            {
                return;
            }

            //add the data factory for the keys in our list and in the manager
            var metrics = m_advancedMathManager.CreateMetrics(dataSelection);
            // An empty result skips Add, but the icon notice below still runs.
            if (metrics.Any())
            {
                Add(metrics.Select(m => new KeyValuePair(m.Name, m)).ToArray());
            }

            //notify the icon change for metrics that are in the data selection but are not in our list
            var metricsToRemove = dataSelection.MetricNames.Where(metricName => !metrics.Any(metric => metric.Name == metricName)).ToArray();
            // These are the selection's metric names this factory did not produce. Example: the
            // selection holds A, B and C and the manager creates only A, so the notice covers B
            // and C. GetIcon returns null for them because Contains fails.
            if(metricsToRemove.Any())
            {
                OnIconsChanged( new NamesChangedEventArgs<QuantifiedName>(metricsToRemove));
            }
        }
    }
}
