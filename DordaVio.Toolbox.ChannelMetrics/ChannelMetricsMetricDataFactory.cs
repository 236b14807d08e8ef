/*
 * Exposes channel metrics as metric data. Whenever the shared manager reports a change or the data
 * selection changes, the factory clears its contents and refills them with metrics the manager
 * builds for the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.ChannelMetrics
{
	internal sealed class ChannelMetricsMetricDataFactory : DataFactory<QuantifiedName, DataAnalysis.Metric, Scalar>
	{
		private readonly ChannelMetricsManager m_channelMetricsManager;

		public ChannelMetricsMetricDataFactory()
		{
			// This is the shared instance. Disposing this factory only unsubscribes and leaves the
			// manager alive.
			m_channelMetricsManager = ChannelMetricsManager.GetSingleInstance();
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
			// Clear runs first, so a null selection or an empty metric list leaves the factory
			// empty.
			Clear();

			DataSelection dataSelection = DataSelection;

			if (dataSelection != null)
			{
				List<DataAnalysis.Metric> channelMetrics = m_channelMetricsManager.CreateMetrics(dataSelection);
				if (channelMetrics.Any())
				{
					Add(channelMetrics.Select(m => new KeyValuePair(m.Name, m)).ToArray());
				}
			}
		}
	}
}
