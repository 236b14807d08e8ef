/*
 * Publishes the metric output channels that the shared AdvancedMathManager builds for the current
 * data selection, keyed by each channel's Name. A manager notification about metric output
 * channels and a change of data selection both trigger Refresh. Refresh clears the factory and
 * adds the manager's result in a single batch. Dispose(true) drops the manager subscription taken
 * in the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DordaVio.DataAnalysis;
using System.Linq;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal sealed class AdvancedMathMetricOutputChannelDataFactory : DataFactory<QuantifiedName, Channel, IDataBlocks>
    {
        private readonly AdvancedMathManager m_advancedMathManager;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline"),
        SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        static AdvancedMathMetricOutputChannelDataFactory()
        {
            // Uses the same embedded resource and resource type as the channel factory, so these
            // channels show the same icon.
            Icon = new Icon(typeof(AdvancedMathChannelDataFactory), "AdvancedMathChannel.ico");
        }

        public AdvancedMathMetricOutputChannelDataFactory()
        {
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            m_advancedMathManager.MetricOutputChannelsChanged += m_advancedMathManager_MetricOutputChannelsChanged;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="AdvancedMathMetricOutputChannelDataFactory"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources. </param>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                m_advancedMathManager.MetricOutputChannelsChanged -= m_advancedMathManager_MetricOutputChannelsChanged;
            }

            base.Dispose(disposing);
        }

        public Icon GetIcon(QuantifiedName key)
        {
            // Returns null for any key outside the last Refresh result.
            if(!Contains(key))
            {
                return null;
            }

            return Icon;
        }

        protected override void OnDataSelectionChanged(System.EventArgs e)
        {
            base.OnDataSelectionChanged(e);

            Refresh();
        }

        private void m_advancedMathManager_MetricOutputChannelsChanged(object sender, System.EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Clearing before the null check means a missing selection leaves no entries from the
            // previous selection.
            Clear();
            var dataSelection = DataSelection;
            if (dataSelection == null)
            {
                return;
            }

            // The manager builds the whole list from the selection in one call, and each channel's
            // Name becomes its key.
            var advancedMathMetricOutputChannels = m_advancedMathManager.CreateMetricOutputChannels(dataSelection);
            // An empty list leaves the factory cleared and skips Add.
            if (!advancedMathMetricOutputChannels.Any())
            {
                return;
            }

            Add(advancedMathMetricOutputChannels.Select(c => new KeyValuePair(c.Name, c)).ToArray());
        }
    }
}
