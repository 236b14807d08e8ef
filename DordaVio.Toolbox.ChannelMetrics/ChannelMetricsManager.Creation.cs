using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.ChannelMetrics
{
	/// <summary>
	/// The data the manager makes for a data selection: each channel whose metric generation is
	/// on carries its channel metric definitions in that property, and every enabled definition
	/// gives a statistic of the channel over the selection.
	/// </summary>
	internal sealed partial class ChannelMetricsManager
	{
		/// <summary>
		/// The output channels of the enabled definitions that ask for one.
		/// </summary>
		public List<Channel> CreateChannels(DataSelection dataSelection)
		{
			List<Channel> channels = new List<Channel>();
			CreateStatistics(dataSelection, properties => properties.OutputChannelEnabled,
				(properties, channelPropertySet, scalar) => channels.Add(CreateScalarChannel(properties, channelPropertySet, scalar, dataSelection)));
			return channels;
		}

		/// <summary>
		/// One metric for each enabled definition.
		/// </summary>
		public List<DataAnalysis.Metric> CreateMetrics(DataSelection dataSelection)
		{
			List<DataAnalysis.Metric> metrics = new List<DataAnalysis.Metric>();
			CreateStatistics(dataSelection, properties => true,
				(properties, channelPropertySet, scalar) => metrics.Add(CreateMetric(properties, channelPropertySet, scalar, dataSelection)));
			return metrics;
		}

		/// <summary>
		/// Hands each statistic of the enabled channels' wanted definitions to create. A definition
		/// whose statistic cannot be made (a value at an extreme with no input channel) is skipped.
		/// </summary>
		private void CreateStatistics(DataSelection dataSelection, Func<ChannelMetricProperties, bool> wanted, Action<ChannelMetricProperties, PropertySet, Scalar> create)
		{
			foreach (KeyValuePair<QuantifiedName, PropertySet> enabledChannel in m_enabledChannels)
			{
				// The property set owns the value it hands out (and disposes it when its values are
				// read again), so it is not disposed here.
				DataAnalysis.ChannelMetrics channelMetrics = enabledChannel.Value.GetPropertyValue(s_channelPropertyMetricGenerationDisplayName) as DataAnalysis.ChannelMetrics;
				if (channelMetrics == null || channelMetrics.Properties == null)
				{
					continue;
				}
				foreach (KeyValuePair<ChannelMetricType, ChannelMetricProperties> definition in channelMetrics.Properties)
				{
					if (definition.Value.Enabled && wanted(definition.Value))
					{
						Scalar scalar = CreateStatisticScaler(enabledChannel.Key, definition.Key, definition.Value.InputChannelKey, dataSelection);
						if (scalar != null)
						{
							create(definition.Value, enabledChannel.Value, scalar);
						}
					}
				}
			}
		}
	}
}
