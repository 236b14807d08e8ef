/*
 * Keeps this factory's channels, keyed by channel name, in step with the current data selection
 * and the shared metrics manager. A selection change or a ChannelMetricsChanged event rebuilds the
 * whole set through Refresh.
 */
namespace DordaVio.Toolbox.ChannelMetrics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DordaVio.DataAnalysis;

    internal sealed class ChannelMetricsChannelDataFactory : DataFactory<QuantifiedName, Channel, IDataBlocks>
    {
        private readonly ChannelMetricsManager m_channelMetricsManager;

        public ChannelMetricsChannelDataFactory()
        {
            m_channelMetricsManager = ChannelMetricsManager.GetSingleInstance();
            // The singleton's event holds a reference to this factory, so Dispose must remove this
            // handler or the factory stays reachable.
            m_channelMetricsManager.ChannelMetricsChanged += m_channelMetricsManager_ChannelMetricsChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_channelMetricsManager != null)
            {
                m_channelMetricsManager.ChannelMetricsChanged -= m_channelMetricsManager_ChannelMetricsChanged;
            }

            base.Dispose(disposing);
        }

        protected override void OnDataSelectionChanged(EventArgs e)
        {
            base.OnDataSelectionChanged(e);
            Refresh();
        }

        private void m_channelMetricsManager_ChannelMetricsChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Clearing first drops channels from the previous selection. With a null selection the
            // set stays empty.
            Clear();
            var selection = DataSelection;

            if (selection != null)
            {
                var channels = m_channelMetricsManager.CreateChannels(selection);
                // Add is called only when at least one channel was created.
                if (channels.Any())
                    Add(channels.Select(c => new KeyValuePair(c.Name, c)).ToArray());
            }
        }
    }
}
