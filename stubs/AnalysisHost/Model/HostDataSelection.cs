// Part of the stand-in for the native analysis host: a data selection, showing one outing over a
// time region, joined with the channels, event sets and metrics of the tools the host gave it
// (as the native host joins a managed tool's data factories to each data selection).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using DordaVio.DataAnalysis;

namespace AnalysisHost.Model
{
	/// <summary>
	/// A data selection of the analysis host stand-in.
	/// </summary>
	public sealed class HostDataSelection : DataSelection
	{
		private static readonly ReadOnlyCollection<string> s_none = new ReadOnlyCollection<string>(new string[0]);
		private readonly HostTask m_task;
		private readonly HostOutingProperties m_outingProperties = new HostOutingProperties();
		private readonly HostLapMarkers m_noLapMarkers = new HostLapMarkers();
		private readonly Dictionary<QuantifiedName, HostChannel> m_channels = new Dictionary<QuantifiedName, HostChannel>();
		private readonly Dictionary<string, HostEventSet> m_eventSets = new Dictionary<string, HostEventSet>();
		private readonly List<IDataFactory<QuantifiedName, Channel, IDataBlocks>> m_channelFactories = new List<IDataFactory<QuantifiedName, Channel, IDataBlocks>>();
		private readonly List<IDataFactory<string, EventSet, IList<Event>>> m_eventFactories = new List<IDataFactory<string, EventSet, IList<Event>>>();
		private readonly List<IDataFactory<QuantifiedName, Metric, Scalar>> m_metricFactories = new List<IDataFactory<QuantifiedName, Metric, Scalar>>();
		private List<QuantifiedName> m_outingChannelNames = new List<QuantifiedName>();
		private List<string> m_outingEventNames = new List<string>();
		private HostOuting m_outing;
		private TimeRegion m_timeRegion = new TimeRegion(0, 0);
		private string m_name = string.Empty;
		private Color m_color;
		private bool m_hidden;

		internal HostDataSelection(HostTask task, Color color)
		{
			m_task = task;
			m_color = color;
		}

		public override ADM ADM { get { return m_task.ADM; } }
		public override Task Task { get { return m_task; } }
		public override string Caption { get { return m_outing == null ? string.Empty : m_outing.Caption; } }
		public override bool RealTime { get { return false; } }
		public override bool ShowHiddenRegions { get { return false; } }
		public override OutingProperties OutingProperties { get { return m_outingProperties; } }
		public override LapMarkers LapMarkers { get { return m_outing == null ? m_noLapMarkers : m_outing.LapMarkers; } }
		public override StatusChannelDefinitions StatusChannelDefinitions { get { return null; } }
		public override long StartTime { get { return m_timeRegion.Start; } }
		public override long EndTime { get { return m_timeRegion.End; } }
		public override long TimeOffset { get { return 0; } }

		public override string Name
		{
			get { return m_name; }
			set
			{
				if ((value ?? string.Empty) != m_name)
				{
					m_name = value ?? string.Empty;
					OnNameChanged(EventArgs.Empty);
				}
			}
		}

		public override Color Color
		{
			get { return m_color; }
			set
			{
				if (value != m_color)
				{
					m_color = value;
					OnColorChanged(EventArgs.Empty);
				}
			}
		}

		public override bool Hidden
		{
			get { return m_hidden; }
			set
			{
				if (value != m_hidden)
				{
					m_hidden = value;
					OnHiddenChanged(EventArgs.Empty);
				}
			}
		}

		public override bool EnableRealTimePopUpAlarms
		{
			get { return false; }
			set { throw new NotSupportedException("This property is only supported by real-time dataselections"); }
		}

		/// <summary>
		/// The region shown: the whole outing when it is loaded.
		/// </summary>
		public override TimeRegion TimeRegion
		{
			get { return m_timeRegion; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (value != m_timeRegion)
				{
					m_timeRegion = value;
					OnTimesChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The outing shown; an outing of the stand-in's outing factory, or null.
		/// </summary>
		public override Outing Outing
		{
			get { return m_outing; }
			set
			{
				if (value != null && !(value is HostOuting))
				{
					throw new ArgumentException("Outing must be an outing of the analysis host stand-in, or null.", "value");
				}
				if (ReferenceEquals(value, m_outing))
				{
					return;
				}
				HostOuting previous = m_outing;
				m_outing = (HostOuting)value;
				if (previous != null && ReferenceEquals(previous.DataSelection, this))
				{
					previous.DataSelection = null;
				}
				if (m_outing != null)
				{
					m_outing.DataSelection = this;
				}
				UpdateFromOuting();
			}
		}

		/// <summary>
		/// Follows the content of the outing: its properties, regions, channels and event sets.
		/// </summary>
		internal void UpdateFromOuting()
		{
			HostADM adm = (HostADM)ADM;
			List<QuantifiedName> channelNames = new List<QuantifiedName>();
			List<string> eventNames = new List<string>();
			if (m_outing != null)
			{
				foreach (OutingChannel channel in m_outing.Channels)
				{
					HostChannelProperties.Put(adm.ChannelStore, channel, m_outing.ReplaceProperties);
					channelNames.Add(channel.Name);
				}
				foreach (string name in m_outing.EventNames)
				{
					((HostEventPropertyFactory)adm.EventProperties).Put(name);
					eventNames.Add(name);
				}
			}
			m_outingProperties.Set(m_outing == null ? new Dictionary<StandardOutingProperty, object>() : m_outing.Properties.ToDictionary(p => p.Key, p => p.Value));
			m_timeRegion = m_outing == null ? new TimeRegion(0, 0) : new TimeRegion(m_outing.LapMarkers.OutingStartTime, m_outing.LapMarkers.OutingEndTime);
			TimeRegions.Set(m_outing == null ? Enumerable.Empty<TimeRegion>() : m_outing.Laps());
			foreach (HostChannel channel in m_channels.Values)
			{
				channel.SetBlocks(m_outing == null ? null : m_outing.GetBlocks(channel.Name));
			}
			foreach (HostEventSet eventSet in m_eventSets.Values)
			{
				eventSet.SetEvents(m_outing == null ? null : m_outing.GetEventList(eventSet.Name));
			}

			List<QuantifiedName> previousChannels = m_outingChannelNames;
			List<string> previousEvents = m_outingEventNames;
			m_outingChannelNames = channelNames;
			m_outingEventNames = eventNames;
			OnOutingChanged(EventArgs.Empty);
			OnCaptionChanged(EventArgs.Empty);
			OnTimesChanged(EventArgs.Empty);
			OnTimeRegionsChanged(EventArgs.Empty);
			Changed(previousChannels, channelNames, m_channelFactories, OnChannelsRemoved, OnChannelsAdded, OnChannelsChanged);
			Changed(previousEvents, eventNames, m_eventFactories, OnEventsRemoved, OnEventsAdded, OnEventsChanged);
			OnDataChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Reports the names the outing no longer gives and those it gives now, leaving out names a
		/// tool gives all along.
		/// </summary>
		private static void Changed<TKey, TValue, TData>(List<TKey> before, List<TKey> after, List<IDataFactory<TKey, TValue, TData>> factories,
			Action<NamesChangedEventArgs<TKey>> removed, Action<NamesChangedEventArgs<TKey>> added, Action<EventArgs> changed)
		{
			TKey[] gone = before.Except(after).Where(k => !factories.Any(f => f.Contains(k))).ToArray();
			TKey[] come = after.Except(before).Where(k => !factories.Any(f => f.Contains(k))).ToArray();
			if (gone.Length > 0)
			{
				removed(new NamesChangedEventArgs<TKey>(gone));
			}
			if (come.Length > 0)
			{
				added(new NamesChangedEventArgs<TKey>(come));
			}
			if (gone.Length > 0 || come.Length > 0)
			{
				changed(EventArgs.Empty);
			}
		}

		#region Tools

		/// <summary>
		/// Joins the data factories of a tool made for this data selection (channels, event sets,
		/// metrics, whichever it is) to the selection's own items.
		/// </summary>
		public void AddDataFactories(object tool)
		{
			Join(tool as IDataFactory<QuantifiedName, Channel, IDataBlocks>, m_channelFactories, OnChannelsAdded, OnChannelsRemoved, OnChannelsStatusChanged, OnChannelIconsChanged, OnChannelsChanged);
			Join(tool as IDataFactory<string, EventSet, IList<Event>>, m_eventFactories, OnEventsAdded, OnEventsRemoved, OnEventsStatusChanged, OnEventIconsChanged, OnEventsChanged);
			Join(tool as IDataFactory<QuantifiedName, Metric, Scalar>, m_metricFactories, OnMetricsAdded, OnMetricsRemoved, OnMetricsStatusChanged, OnMetricIconsChanged, OnMetricsChanged);
		}

		private void Join<TKey, TValue, TData>(IDataFactory<TKey, TValue, TData> factory, List<IDataFactory<TKey, TValue, TData>> factories,
			Action<NamesChangedEventArgs<TKey>> added, Action<NamesChangedEventArgs<TKey>> removed, Action<NamesChangedEventArgs<TKey>> status,
			Action<NamesChangedEventArgs<TKey>> icons, Action<EventArgs> changed)
		{
			if (factory == null)
			{
				return;
			}
			factory.DataSelection = this;
			factories.Add(factory);
			factory.Added += (sender, e) => { added(e); changed(EventArgs.Empty); };
			factory.Removed += (sender, e) => { removed(e); changed(EventArgs.Empty); };
			factory.StatusChanged += (sender, e) => status(e);
			factory.IconsChanged += (sender, e) => icons(e);
			if (factory.Keys.Count > 0)
			{
				added(new NamesChangedEventArgs<TKey>(factory.Keys));
				changed(EventArgs.Empty);
			}
		}

		private static TResult FromTools<TKey, TValue, TData, TResult>(List<IDataFactory<TKey, TValue, TData>> factories, TKey key, Func<IDataFactory<TKey, TValue, TData>, TResult> get, TResult none)
		{
			IDataFactory<TKey, TValue, TData> factory = factories.FirstOrDefault(f => f.Contains(key));
			return factory == null ? none : get(factory);
		}

		private static ReadOnlyCollection<TKey> Names<TKey, TValue, TData>(IEnumerable<TKey> own, List<IDataFactory<TKey, TValue, TData>> factories)
		{
			return own.Concat(factories.SelectMany(f => f.Keys)).Distinct().ToList().AsReadOnly();
		}

		#endregion

		#region Channels: the outing's, then the tools'

		public override ReadOnlyCollection<QuantifiedName> ChannelNames { get { return Names(m_outingChannelNames, m_channelFactories); } }

		/// <summary>
		/// The channel of that name, one per name; while neither the outing nor a tool has it, a
		/// channel without data that follows the data selection to later outings.
		/// </summary>
		public override Channel GetChannel(QuantifiedName name)
		{
			if (!m_outingChannelNames.Contains(name) && m_channelFactories.Any(f => f.Contains(name)))
			{
				return FromTools(m_channelFactories, name, f => f.GetData(name), null);
			}
			HostChannel channel;
			if (!m_channels.TryGetValue(name, out channel))
			{
				channel = new HostChannel(name, m_outing == null ? null : m_outing.GetBlocks(name));
				channel.DataSelection = this;
				m_channels.Add(name, channel);
			}
			return channel;
		}

		protected override bool ContainsChannel(QuantifiedName key) { return ChannelNames.Contains(key); }

		protected override DataState GetChannelState(QuantifiedName key)
		{
			return m_outingChannelNames.Contains(key) ? DataState.Valid : FromTools(m_channelFactories, key, f => f.GetState(key), DataState.NoData);
		}

		protected override DataAvailability GetChannelAvailability(QuantifiedName key)
		{
			return m_outingChannelNames.Contains(key) ? DataAvailability.Immediate : FromTools(m_channelFactories, key, f => f.GetAvailability(key), DataAvailability.NotAvailable);
		}

		protected override Icon GetChannelIcon(QuantifiedName key) { return FromTools(m_channelFactories, key, f => f.GetIcon(key), null); }

		#endregion

		#region Event sets: the outing's, then the tools'

		public override ReadOnlyCollection<string> EventNames { get { return Names(m_outingEventNames, m_eventFactories); } }

		public override EventSet GetEvents(string name)
		{
			if (!m_outingEventNames.Contains(name))
			{
				return FromTools(m_eventFactories, name, f => f.GetData(name), null);
			}
			HostEventSet eventSet;
			if (!m_eventSets.TryGetValue(name, out eventSet))
			{
				eventSet = new HostEventSet(name, m_outing.GetEventList(name));
				eventSet.DataSelection = this;
				m_eventSets.Add(name, eventSet);
			}
			return eventSet;
		}

		protected override bool ContainsEvent(string key) { return EventNames.Contains(key); }

		protected override DataState GetEventState(string key)
		{
			return m_outingEventNames.Contains(key) ? DataState.Valid : FromTools(m_eventFactories, key, f => f.GetState(key), DataState.NoData);
		}

		protected override DataAvailability GetEventAvailability(string key)
		{
			return m_outingEventNames.Contains(key) ? DataAvailability.Immediate : FromTools(m_eventFactories, key, f => f.GetAvailability(key), DataAvailability.NotAvailable);
		}

		protected override Icon GetEventIcon(string key) { return FromTools(m_eventFactories, key, f => f.GetIcon(key), null); }

		#endregion

		#region Metrics: the tools'

		public override ReadOnlyCollection<QuantifiedName> MetricNames { get { return Names(Enumerable.Empty<QuantifiedName>(), m_metricFactories); } }
		public override Metric GetMetric(QuantifiedName name) { return FromTools(m_metricFactories, name, f => f.GetData(name), null); }
		protected override bool ContainsMetric(QuantifiedName key) { return m_metricFactories.Any(f => f.Contains(key)); }
		protected override DataState GetMetricState(QuantifiedName name) { return FromTools(m_metricFactories, name, f => f.GetState(name), DataState.NoData); }
		protected override DataAvailability GetMetricAvailability(QuantifiedName name) { return FromTools(m_metricFactories, name, f => f.GetAvailability(name), DataAvailability.NotAvailable); }
		protected override Icon GetMetricIcon(QuantifiedName name) { return FromTools(m_metricFactories, name, f => f.GetIcon(name), null); }

		#endregion

		#region Constants: the ADM's global ones; the text outing has no local constants, blobs or media

		public override ReadOnlyCollection<string> ConstantNames { get { return GlobalConstantNames; } }
		public override ReadOnlyCollection<string> GlobalConstantNames { get { return ADM.Constants.Keys; } }
		public override ReadOnlyCollection<string> LocalConstantNames { get { return s_none; } }
		public override Constant GetConstant(string name) { return GetGlobalConstant(name); }
		public override Constant GetGlobalConstant(string name) { return ADM.GetGlobalConstant(name); }
		public override Constant GetLocalConstant(string name) { return null; }
		protected override bool ContainsConstant(string key) { return ADM.Constants.Contains(key); }
		protected override DataState GetConstantState(string key) { return ADM.Constants.GetState(key); }
		protected override DataAvailability GetConstantAvailability(string key) { return ADM.Constants.GetAvailability(key); }
		protected override Icon GetConstantIcon(string key) { return ADM.Constants.GetIcon(key); }

		public override ReadOnlyCollection<string> BlobNames { get { return s_none; } }
		public override Blob GetBlob(string name) { return null; }
		protected override bool ContainsBlob(string key) { return false; }
		protected override DataState GetBlobState(string key) { return DataState.NoData; }
		protected override DataAvailability GetBlobAvailability(string key) { return DataAvailability.NotAvailable; }
		protected override Icon GetBlobIcon(string key) { return null; }

		public override ReadOnlyCollection<string> MediaChannelNames { get { return s_none; } }
		public override MediaChannel GetMediaChannel(string name) { return null; }
		protected override bool ContainsMediaChannel(string key) { return false; }
		protected override DataState GetMediaChannelState(string key) { return DataState.NoData; }
		protected override DataAvailability GetMediaChannelAvailability(string key) { return DataAvailability.NotAvailable; }
		protected override Icon GetMediaChannelIcon(string key) { return null; }

		#endregion

		/// <summary>
		/// Not part of the stand-in: no display, page or tool reaches it.
		/// </summary>
		public override TimeRegionNavigator Navigator { get { throw new NotSupportedException(); } }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnTerminating(EventArgs.Empty);
				if (m_outing != null)
				{
					HostOuting outing = m_outing;
					m_outing = null;
					outing.DataSelection = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
