/*
 * Tracks which channels have metric generation enabled in the ADM's channel property factory, and
 * raises ChannelMetricsChanged when that set changes or when an enabled channel's
 * metric-generation property changes. Assigning the ADM subscribes to the factory's enabled-set
 * event and to each enabled channel's property set, and records those sets in a dictionary so the
 * same handlers can be removed when the ADM is replaced or cleared. Helper methods build statistic
 * scalars from a channel over a data selection, wrap them as metrics or channels, and copy display
 * settings (autoscale, range, unit, user unit, decimal places, colour) into the matching property
 * set. One shared instance is handed out by GetSingleInstance and released by
 * DisposeSingleInstance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.ChannelMetrics
{
	internal sealed partial class ChannelMetricsManager : IDisposable
	{
		/// <summary>
		/// Display names are looked up once when the type is initialised, and property sets are
		/// read and written by these names rather than by enum value.
		/// </summary>
		private static string s_channelPropertyAutoscaleDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Autoscale);
		private static string s_channelPropertyColorDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Color);
		private static string s_channelPropertyDecimalPlacesDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DecimalPlaces);
		private static string s_channelPropertyDisplayMaximumDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DisplayMaximum);
		private static string s_channelPropertyDisplayMinimumDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DisplayMinimum);
		private static string s_channelPropertyMetricGenerationDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.MetricGeneration);
		private static string s_channelPropertyUnitDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit);
		private static string s_channelPropertyUserUnitDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.UserUnit);
		private static string s_channelPropertyQuantityDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Quantity);
		private static string s_metricPropertyAutoscaleDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Autoscale);
		private static string s_metricPropertyColorDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Color);
		private static string s_metricPropertyDecimalPlacesDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);
		private static string s_metricPropertyDisplayMaximumDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMaximum);
		private static string s_metricPropertyDisplayMinimumDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMinimum);
		private static string s_metricPropertyUnitDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Unit);
		private static string s_metricPropertyUserUnitDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UserUnit);
		private static readonly ChannelMetricType[] s_channelMetricTypes = (ChannelMetricType[])Enum.GetValues(typeof(ChannelMetricType));

		/// <summary>
		/// Created on the first GetSingleInstance call and cleared by DisposeSingleInstance, so a
		/// later call builds a fresh, unattached instance.
		/// </summary>
		private static ChannelMetricsManager s_singleton;

		private ADM m_adm;

		/// <summary>
		/// Channels currently subscribed to, keyed by name, holding the PropertySet whose Changed
		/// event was hooked so that unhooking detaches from that same object.
		/// </summary>
		private readonly Dictionary<QuantifiedName, PropertySet> m_enabledChannels = new Dictionary<QuantifiedName, PropertySet>();

		public event EventHandler ChannelMetricsChanged;

		/// <summary>
		/// Private, so instances come only through GetSingleInstance.
		/// </summary>
		private ChannelMetricsManager()
		{
		}

		public static ChannelMetricsManager GetSingleInstance()
		{
			if (s_singleton == null)
			{
				s_singleton = new ChannelMetricsManager();
			}
			return s_singleton;
		}

		public static void DisposeSingleInstance()
		{
			if (s_singleton != null)
			{
				s_singleton.Dispose();
				// Cleared after disposing so the next GetSingleInstance call does not return a
				// detached manager.
				s_singleton = null;
			}
		}

		/// <summary>
		/// Write-only. The old ADM is unhooked before m_adm is replaced, because the unhook helpers
		/// read m_adm.ChannelProperties. Assigning the same instance does nothing. Assigning null
		/// only unhooks and raises no change event.
		/// </summary>
		public ADM ADM
		{
			set
			{
				if (m_adm != value)
				{
					if (m_adm != null)
					{
						UnhookPropertyFactory();
					}
					m_adm = value;
					if (value != null)
					{
						HookUpPropertyFactory();
						OnChannelMetricsChanged();
					}
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clearing ADM through its setter detaches every handler. When disposing is false nothing
		/// is done.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing && m_adm != null)
			{
				ADM = null;
			}
		}

		/// <summary>
		/// If the ADM's indexer returns null for the name, nothing is written. The user unit is
		/// copied from the source channel's property set, not from metricProperties.
		/// </summary>
		private void SetMetricProperties(QuantifiedName name, ChannelMetricProperties metricProperties, PropertySet channelPropertySet)
		{
			PropertySet metricPropertySet = m_adm.MetricProperties[name];
			if (metricPropertySet != null)
			{
				metricPropertySet.SetPropertyValue(s_metricPropertyAutoscaleDisplayName, metricProperties.Autoscale);
				metricPropertySet.SetPropertyValue(s_metricPropertyDisplayMinimumDisplayName, metricProperties.DisplayMinimum);
				metricPropertySet.SetPropertyValue(s_metricPropertyDisplayMaximumDisplayName, metricProperties.DisplayMaximum);
				metricPropertySet.SetPropertyValue(s_metricPropertyUnitDisplayName, metricProperties.Units);
				metricPropertySet.SetPropertyValue(s_metricPropertyUserUnitDisplayName, channelPropertySet.GetPropertyValue(s_channelPropertyUserUnitDisplayName));
				metricPropertySet.SetPropertyValue(s_metricPropertyDecimalPlacesDisplayName, metricProperties.DecimalPlaces);
				metricPropertySet.SetPropertyValue(s_metricPropertyColorDisplayName, metricProperties.Color);
			}
		}

		/// <summary>
		/// The metric's name pairs the configured metric name with the source channel's quantity.
		/// Its properties are written only when the ADM has no entry for that name yet, so existing
		/// metric property values are never overwritten here.
		/// </summary>
		private MathMetric CreateMetric(ChannelMetricProperties channelMetricsProperties, PropertySet channelPropertySet, Scalar statisticsScalar, DataSelection dataSelection)
		{
			Quantity quantity = (Quantity)channelPropertySet.GetPropertyValue(s_channelPropertyQuantityDisplayName);
			MathMetricInformation information = new MathMetricInformation
			{
				Name = new QuantifiedName(channelMetricsProperties.Name, quantity),
				Quantity = quantity,
				Unit = channelMetricsProperties.Units,
				UserUnits = (string)channelPropertySet.GetPropertyValue(s_channelPropertyUserUnitDisplayName),
				DecimalPlaces = channelMetricsProperties.DecimalPlaces
			};
			MathMetric metric = new MathMetric(information);
			metric.Initialise(statisticsScalar);
			metric.DataSelection = dataSelection;
			if (!m_adm.MetricProperties.ContainsKey(information.Name))
			{
				SetMetricProperties(information.Name, channelMetricsProperties, channelPropertySet);
			}
			return metric;
		}

		/// <summary>
		/// Channel counterpart of SetMetricProperties. CreateScalarChannel calls it
		/// unconditionally, so existing channel property values are overwritten on each creation.
		/// </summary>
		private void SetChannelProperties(QuantifiedName name, ChannelMetricProperties metricProperties, PropertySet channelPropertySet)
		{
			PropertySet propertySet = m_adm.ChannelProperties[name];
			if (propertySet != null)
			{
				propertySet.SetPropertyValue(s_channelPropertyAutoscaleDisplayName, metricProperties.Autoscale);
				propertySet.SetPropertyValue(s_channelPropertyDisplayMinimumDisplayName, metricProperties.DisplayMinimum);
				propertySet.SetPropertyValue(s_channelPropertyDisplayMaximumDisplayName, metricProperties.DisplayMaximum);
				propertySet.SetPropertyValue(s_channelPropertyUnitDisplayName, metricProperties.Units);
				propertySet.SetPropertyValue(s_channelPropertyUserUnitDisplayName, channelPropertySet.GetPropertyValue(s_channelPropertyUserUnitDisplayName));
				propertySet.SetPropertyValue(s_channelPropertyDecimalPlacesDisplayName, metricProperties.DecimalPlaces);
				propertySet.SetPropertyValue(s_channelPropertyColorDisplayName, metricProperties.Color);
			}
		}

		private Channel CreateScalarChannel(ChannelMetricProperties channelMetricsProperties, PropertySet channelPropertySet, Scalar scalar, DataSelection dataSelection)
		{
			Quantity quantity = (Quantity)channelPropertySet.GetPropertyValue(s_channelPropertyQuantityDisplayName);
			QuantifiedName name = new QuantifiedName(channelMetricsProperties.Name, quantity);
			// Every region mode other than Entire maps to Individual.
			ScalarAsChannelRegionMode regionMode = channelMetricsProperties.RegionMode == ChannelMetricRegionMode.Entire
				? ScalarAsChannelRegionMode.Entire
				: ScalarAsChannelRegionMode.Individual;
			// The wrapper gives the scalar-derived channel the metric's own quantified name.
			Channel channel = new ChannelWrapper(PiMath.ScalarAsChannel(scalar, regionMode), name);
			channel.DataSelection = dataSelection;
			SetChannelProperties(name, channelMetricsProperties, channelPropertySet);
			return channel;
		}

		/// <summary>
		/// Returns null for ValueAtMinimum or ValueAtMaximum when inputChannelKey is null, and for
		/// any metric type without a case below, so callers must handle a null scalar.
		/// </summary>
		private Scalar CreateStatisticScaler(QuantifiedName channelName, ChannelMetricType channelMetricType, string inputChannelKey, DataSelection dataSelection)
		{
			Channel channel = Channel.GetChannel(channelName);
			// The selection is set before any statistic is taken, so the statistics cover only the
			// chosen data.
			channel.DataSelection = dataSelection;
			Scalar scalar = null;
			switch (channelMetricType)
			{
				case ChannelMetricType.Min:
					scalar = Statistics.Min(channel);
					break;
				case ChannelMetricType.Max:
					scalar = Statistics.Max(channel);
					break;
				case ChannelMetricType.Difference:
					scalar = Statistics.Difference(channel);
					break;
				case ChannelMetricType.Initial:
					scalar = Statistics.Initial(channel);
					break;
				case ChannelMetricType.Final:
					scalar = Statistics.Final(channel);
					break;
				case ChannelMetricType.Mean:
					scalar = Statistics.Mean(channel);
					break;
				case ChannelMetricType.StandardDeviation:
					// Biased standard deviation divides by n rather than n−1.
					scalar = Statistics.BiasedStandardDeviation(channel);
					break;
				case ChannelMetricType.ValueAtMinimum:
					// The time of the minimum is found on the input channel, and the named channel
					// is read at that time. For example, if the input channel's minimum occurs at
					// 2.5 s, the result is the named channel's value at 2.5 s.
					if (inputChannelKey != null)
					{
						Channel inputChannel = Channel.GetChannel(inputChannelKey);
						inputChannel.DataSelection = dataSelection;
						StandardStatistics statistics = Statistics.Standard(inputChannel);
						scalar = Statistics.ValueAtTime(channel, statistics.TimeOfMin);
					}
					break;
				case ChannelMetricType.ValueAtMaximum:
					if (inputChannelKey != null)
					{
						Channel inputChannel = Channel.GetChannel(inputChannelKey);
						inputChannel.DataSelection = dataSelection;
						StandardStatistics statistics = Statistics.Standard(inputChannel);
						scalar = Statistics.ValueAtTime(channel, statistics.TimeOfMax);
					}
					break;
			}
			return scalar;
		}

		/// <summary>
		/// Casting assumes the ADM's ChannelProperties is a TbxChannelPropertyFactory; any other
		/// type throws InvalidCastException. The enabled-set event is hooked first, then each
		/// channel that is already enabled.
		/// </summary>
		private void HookUpPropertyFactory()
		{
			((TbxChannelPropertyFactory)m_adm.ChannelProperties).ChannelsWithMetricsEnabledChanged += m_adm_ChannelProperties_ChannelsWithMetricsEnabledChanged;
			HookupChannelPropertySets();
		}

		private void UnhookPropertyFactory()
		{
			((TbxChannelPropertyFactory)m_adm.ChannelProperties).ChannelsWithMetricsEnabledChanged -= m_adm_ChannelProperties_ChannelsWithMetricsEnabledChanged;
			UnhookChannelPropertySets();
		}

		private void HookupChannelPropertySets()
		{
			foreach (QuantifiedName name in ((TbxChannelPropertyFactory)m_adm.ChannelProperties).ChannelsWithMetricsEnabled)
			{
				HookupChannelPropertySet(name);
			}
		}

		/// <summary>
		/// Dictionary.Add throws if the name is already present, so each name must be hooked only
		/// once. The enabled-set handler hooks only names that are not yet tracked.
		/// </summary>
		private void HookupChannelPropertySet(QuantifiedName name)
		{
			PropertySet channelPropertySet = m_adm.ChannelProperties[name];
			channelPropertySet.Changed += propertySet_Changed;
			m_enabledChannels.Add(name, channelPropertySet);
		}

		/// <summary>
		/// Names that are not tracked are ignored.
		/// </summary>
		private void UnhookChannelPropertySet(QuantifiedName name)
		{
			PropertySet channelPropertySet;
			if (m_enabledChannels.TryGetValue(name, out channelPropertySet))
			{
				m_enabledChannels.Remove(name);
				channelPropertySet.Changed -= propertySet_Changed;
			}
		}

		private void UnhookChannelPropertySets()
		{
			// The keys are snapshotted with ToList because UnhookChannelPropertySet removes
			// entries, which would otherwise invalidate the enumerator.
			foreach (QuantifiedName key in m_enabledChannels.Keys.ToList())
			{
				UnhookChannelPropertySet(key);
			}
		}

		private void propertySet_Changed(object sender, EventArgs e)
		{
			PropertyChangedEventArgs args = e as PropertyChangedEventArgs;
			// Events that carry no PropertyChangedEventArgs are treated as relevant. Other events
			// trigger a refresh only for the metric-generation property.
			if (args == null || args.PropertyName == s_channelPropertyMetricGenerationDisplayName)
			{
				OnChannelMetricsChanged();
			}
		}

		/// <summary>
		/// Reconciles the tracked channels with the factory's current set. For example, if {A, B}
		/// is tracked and the factory now reports {B, C}, A is unhooked, C is hooked and one event
		/// is raised. If the two sets are equal, no event is raised.
		/// </summary>
		private void m_adm_ChannelProperties_ChannelsWithMetricsEnabledChanged(object sender, EventArgs e)
		{
			ICollection<QuantifiedName> channelsWithMetricsEnabled = ((TbxChannelPropertyFactory)m_adm.ChannelProperties).ChannelsWithMetricsEnabled;
			bool changed = false;
			// ToList is needed because the loop body changes m_enabledChannels.
			foreach (QuantifiedName removed in m_enabledChannels.Keys.Except(channelsWithMetricsEnabled).ToList())
			{
				changed = true;
				UnhookChannelPropertySet(removed);
			}
			foreach (QuantifiedName added in channelsWithMetricsEnabled.Except(m_enabledChannels.Keys).ToList())
			{
				changed = true;
				HookupChannelPropertySet(added);
			}
			if (changed)
			{
				OnChannelMetricsChanged();
			}
		}

		private void OnChannelMetricsChanged()
		{
			// The null-conditional call makes raising the event harmless when there are no
			// subscribers.
			ChannelMetricsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
