/*
 * Defines the contract through which a task reads one outing's data. A subclass supplies the
 * abstract properties, name lists, getters and per-key Contains, state, availability and icon
 * hooks, and raises change events by calling the protected On methods. Each item kind (channels,
 * metrics, events, constants, blobs, media channels) is also exposed through an explicit
 * IDataFactory view that forwards to the matching members here. Every event accessor calls
 * Subscribe on add and Unsubscribe on an effective remove. Besides the event delegates, the only
 * state this base class creates is the time-region collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// One outing as a task sees it: its channels, events, metrics, constants, blobs and media, over
	/// a time region. An implementation supplies the items from its host.
	/// </summary>
	public abstract class DataSelection : IDisposable, IDataFactory<QuantifiedName, Channel, IDataBlocks>, IDataFactory<QuantifiedName, Metric, Scalar>, IDataFactory<string, EventSet, IList<Event>>, IDataFactory<string, Constant, double>, IDataFactory<string, Blob, byte[]>, IDataFactory<string, MediaChannel, ClipManager>
	{
		/// <summary>
		/// Created once with the object and handed out by the virtual TimeRegions getter. A
		/// subclass that overrides that getter decides whether this instance is still reachable.
		/// </summary>
		private readonly TimeRegions m_timeRegions = new TimeRegions();

		public abstract ADM ADM { get; }
		public abstract Task Task { get; }
		/// <summary>
		/// Name, Color, Hidden, EnableRealTimePopUpAlarms and Outing are writable, but their
		/// abstract setters raise nothing by themselves. Listeners hear of a set only if the
		/// subclass calls the matching On...Changed method.
		/// </summary>
		public abstract string Name { get; set; }
		public abstract string Caption { get; }
		public abstract Color Color { get; set; }
		public abstract bool Hidden { get; set; }
		public abstract bool RealTime { get; }
		public abstract bool EnableRealTimePopUpAlarms { get; set; }
		public abstract bool ShowHiddenRegions { get; }
		public abstract Outing Outing { get; set; }
		public abstract OutingProperties OutingProperties { get; }
		public abstract LapMarkers LapMarkers { get; }
		public abstract StatusChannelDefinitions StatusChannelDefinitions { get; }
		public abstract TimeRegionNavigator Navigator { get; }
		/// <summary>
		/// StartTime, EndTime and TimeOffset are long values whose unit and origin are set by the
		/// implementation; nothing in this class compares or combines them.
		/// </summary>
		public abstract long StartTime { get; }
		public abstract long EndTime { get; }
		public abstract long TimeOffset { get; }
		public abstract TimeRegion TimeRegion { get; set; }

		/// <summary>
		/// The regions (laps, segments...) defined over this selection's outing.
		/// </summary>
		public virtual TimeRegions TimeRegions
		{
			// The field is readonly and initialized inline, so this getter never returns null and
			// gives the same collection for the object's whole life.
			get { return m_timeRegions; }
		}

		/// <summary>
		/// There is one name list per item kind, and each is also served as Keys by the matching
		/// factory view. GlobalConstantNames and LocalConstantNames have no view of their own; the
		/// constant view uses ConstantNames only.
		/// </summary>
		public abstract ReadOnlyCollection<QuantifiedName> ChannelNames { get; }
		public abstract ReadOnlyCollection<QuantifiedName> MetricNames { get; }
		public abstract ReadOnlyCollection<string> EventNames { get; }
		public abstract ReadOnlyCollection<string> ConstantNames { get; }
		public abstract ReadOnlyCollection<string> GlobalConstantNames { get; }
		public abstract ReadOnlyCollection<string> LocalConstantNames { get; }
		public abstract ReadOnlyCollection<string> BlobNames { get; }
		public abstract ReadOnlyCollection<string> MediaChannelNames { get; }

		/// <summary>
		/// Each look-up by name also serves as GetData for one factory view. GetGlobalConstant and
		/// GetLocalConstant are reached only by direct calls. This one-argument GetChannel is the
		/// overload that the unit-converting GetChannel below builds on.
		/// </summary>
		public abstract Channel GetChannel(QuantifiedName name);
		public abstract Metric GetMetric(QuantifiedName name);
		public abstract EventSet GetEvents(string name);
		public abstract Constant GetConstant(string name);
		public abstract Constant GetGlobalConstant(string name);
		public abstract Constant GetLocalConstant(string name);
		public abstract Blob GetBlob(string name);
		public abstract MediaChannel GetMediaChannel(string name);

		/// <summary>
		/// Gets a channel converted from its stored unit, SI, to <paramref name="unit"/>. (The Unit
		/// property of its property set is the unit the user sees, not the stored one.)
		/// </summary>
		public Channel GetChannel(QuantifiedName name, Unit unit)
		{
			// A null from the look-up is returned as is, before any conversion is tried, so an
			// unknown name gives null rather than an exception from this method.
			Channel channel = GetChannel(name);
			// Requesting SI skips conversion and returns the very object GetChannel(name) gave,
			// because the stored values are already in SI.
			if (channel == null || unit == Unit.SI)
			{
				return channel;
			}
			// Conversion always starts from Unit.SI, the stored unit, and uses the quantity
			// carried in the name. The Unit in the channel's property set is not consulted.
			Channel converted = channel.Convert(name.Quantity, Unit.SI, unit);
			// The result is tied to this selection before it is returned, so code holding only the
			// converted channel can get back to this selection through its DataSelection property.
			converted.DataSelection = this;
			return converted;
		}

		/// <summary>
		/// These per-key hooks back the factory views' Contains, GetState, GetAvailability and
		/// GetIcon. Every item kind has the same four, and within this class only the views call
		/// them.
		/// </summary>
		protected abstract bool ContainsChannel(QuantifiedName key);
		protected abstract DataState GetChannelState(QuantifiedName key);
		protected abstract DataAvailability GetChannelAvailability(QuantifiedName key);
		protected abstract Icon GetChannelIcon(QuantifiedName key);
		protected abstract bool ContainsMetric(QuantifiedName key);
		protected abstract DataState GetMetricState(QuantifiedName name);
		protected abstract DataAvailability GetMetricAvailability(QuantifiedName name);
		protected abstract Icon GetMetricIcon(QuantifiedName name);
		protected abstract bool ContainsEvent(string key);
		protected abstract DataState GetEventState(string key);
		protected abstract DataAvailability GetEventAvailability(string key);
		protected abstract Icon GetEventIcon(string key);
		protected abstract bool ContainsConstant(string key);
		protected abstract DataState GetConstantState(string key);
		protected abstract DataAvailability GetConstantAvailability(string key);
		protected abstract Icon GetConstantIcon(string key);
		protected abstract bool ContainsBlob(string key);
		protected abstract DataState GetBlobState(string key);
		protected abstract DataAvailability GetBlobAvailability(string key);
		protected abstract Icon GetBlobIcon(string key);
		protected abstract bool ContainsMediaChannel(string key);
		protected abstract DataState GetMediaChannelState(string key);
		protected abstract DataAvailability GetMediaChannelAvailability(string key);
		protected abstract Icon GetMediaChannelIcon(string key);

		/// <summary>
		/// Backing delegate for Terminating. Custom accessors let each add and remove notify the
		/// subclass through Subscribe and Unsubscribe. Every event in this class repeats the same
		/// field, accessor and On method shape.
		/// </summary>
		private EventHandler m_terminating;
		public event EventHandler Terminating
		{
			// Subscribe runs on every add, even when the same handler is added again, so a
			// subclass counting calls sees one per add.
			add { m_terminating += value; Subscribe(); }
			// The delegate is saved before removal because delegate removal returns the same
			// instance when the handler was not present. Comparing references then lets
			// Unsubscribe run only when a handler was really taken off, including when the field
			// becomes null.
			remove { var before = m_terminating; m_terminating -= value; if (!ReferenceEquals(before, m_terminating)) Unsubscribe(); }
		}
		protected virtual void OnTerminating(EventArgs e)
		{
			// Reading the field into a local once means a handler removed on another thread
			// between the null check and the call cannot make the call hit null. Every On method
			// below uses the same step.
			EventHandler handler = m_terminating;
			if (handler != null)
			{
				// Nothing in this class calls OnTerminating. A subclass raises the event through
				// it and may override it to act before passing the event on to listeners.
				handler(this, e);
			}
		}
		/// <summary>
		/// CaptionChanged pairs with the read-only Caption. Since Caption has no setter here, only
		/// the subclass knows when it changes and must call OnCaptionChanged.
		/// </summary>
		private EventHandler m_captionChanged;
		public event EventHandler CaptionChanged
		{
			add { m_captionChanged += value; Subscribe(); }
			remove { var before = m_captionChanged; m_captionChanged -= value; if (!ReferenceEquals(before, m_captionChanged)) Unsubscribe(); }
		}
		protected virtual void OnCaptionChanged(EventArgs e)
		{
			EventHandler handler = m_captionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// ColorChanged, HiddenChanged and NameChanged match writable properties, yet those setters
		/// are abstract. A subclass's setter must call the On method for listeners to be told.
		/// </summary>
		private EventHandler m_colorChanged;
		public event EventHandler ColorChanged
		{
			add { m_colorChanged += value; Subscribe(); }
			remove { var before = m_colorChanged; m_colorChanged -= value; if (!ReferenceEquals(before, m_colorChanged)) Unsubscribe(); }
		}
		protected virtual void OnColorChanged(EventArgs e)
		{
			EventHandler handler = m_colorChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_hiddenChanged;
		public event EventHandler HiddenChanged
		{
			add { m_hiddenChanged += value; Subscribe(); }
			remove { var before = m_hiddenChanged; m_hiddenChanged -= value; if (!ReferenceEquals(before, m_hiddenChanged)) Unsubscribe(); }
		}
		protected virtual void OnHiddenChanged(EventArgs e)
		{
			EventHandler handler = m_hiddenChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_nameChanged;
		public event EventHandler NameChanged
		{
			add { m_nameChanged += value; Subscribe(); }
			remove { var before = m_nameChanged; m_nameChanged -= value; if (!ReferenceEquals(before, m_nameChanged)) Unsubscribe(); }
		}
		protected virtual void OnNameChanged(EventArgs e)
		{
			EventHandler handler = m_nameChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Navigator is read-only here, so this event is how listeners learn it changed. Its plain
		/// EventArgs carry nothing, so handlers read Navigator again.
		/// </summary>
		private EventHandler m_navigatorChanged;
		public event EventHandler NavigatorChanged
		{
			add { m_navigatorChanged += value; Subscribe(); }
			remove { var before = m_navigatorChanged; m_navigatorChanged -= value; if (!ReferenceEquals(before, m_navigatorChanged)) Unsubscribe(); }
		}
		protected virtual void OnNavigatorChanged(EventArgs e)
		{
			EventHandler handler = m_navigatorChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// OutingChanged goes with the writable Outing property, which is abstract like the others,
		/// so raising it after a set is the subclass's job.
		/// </summary>
		private EventHandler m_outingChanged;
		public event EventHandler OutingChanged
		{
			add { m_outingChanged += value; Subscribe(); }
			remove { var before = m_outingChanged; m_outingChanged -= value; if (!ReferenceEquals(before, m_outingChanged)) Unsubscribe(); }
		}
		protected virtual void OnOutingChanged(EventArgs e)
		{
			EventHandler handler = m_outingChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// OutingTypeChanged has no matching property in this class. Its plain EventArgs leave
		/// handlers to fetch whatever they need from the selection.
		/// </summary>
		private EventHandler m_outingTypeChanged;
		public event EventHandler OutingTypeChanged
		{
			add { m_outingTypeChanged += value; Subscribe(); }
			remove { var before = m_outingTypeChanged; m_outingTypeChanged -= value; if (!ReferenceEquals(before, m_outingTypeChanged)) Unsubscribe(); }
		}
		protected virtual void OnOutingTypeChanged(EventArgs e)
		{
			EventHandler handler = m_outingTypeChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// TimesChanged carries plain EventArgs, so a handler re-reads the time values it uses
		/// rather than receiving them.
		/// </summary>
		private EventHandler m_timesChanged;
		public event EventHandler TimesChanged
		{
			add { m_timesChanged += value; Subscribe(); }
			remove { var before = m_timesChanged; m_timesChanged -= value; if (!ReferenceEquals(before, m_timesChanged)) Unsubscribe(); }
		}
		protected virtual void OnTimesChanged(EventArgs e)
		{
			EventHandler handler = m_timesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// The base class never raises this event, even though it owns the collection behind
		/// TimeRegions. Only a subclass calling OnTimeRegionsChanged notifies listeners.
		/// </summary>
		private EventHandler m_timeRegionsChanged;
		public event EventHandler TimeRegionsChanged
		{
			add { m_timeRegionsChanged += value; Subscribe(); }
			remove { var before = m_timeRegionsChanged; m_timeRegionsChanged -= value; if (!ReferenceEquals(before, m_timeRegionsChanged)) Unsubscribe(); }
		}
		protected virtual void OnTimeRegionsChanged(EventArgs e)
		{
			EventHandler handler = m_timeRegionsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// ShowHiddenRegions is read-only here, so this event is the signal that its value may now
		/// differ.
		/// </summary>
		private EventHandler m_showHiddenRegionsChanged;
		public event EventHandler ShowHiddenRegionsChanged
		{
			add { m_showHiddenRegionsChanged += value; Subscribe(); }
			remove { var before = m_showHiddenRegionsChanged; m_showHiddenRegionsChanged -= value; if (!ReferenceEquals(before, m_showHiddenRegionsChanged)) Unsubscribe(); }
		}
		protected virtual void OnShowHiddenRegionsChanged(EventArgs e)
		{
			EventHandler handler = m_showHiddenRegionsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// This event pairs with the writable EnableRealTimePopUpAlarms; as with the other settable
		/// properties, the subclass raises it.
		/// </summary>
		private EventHandler m_enableRealTimePopUpAlarmsChanged;
		public event EventHandler EnableRealTimePopUpAlarmsChanged
		{
			add { m_enableRealTimePopUpAlarmsChanged += value; Subscribe(); }
			remove { var before = m_enableRealTimePopUpAlarmsChanged; m_enableRealTimePopUpAlarmsChanged -= value; if (!ReferenceEquals(before, m_enableRealTimePopUpAlarmsChanged)) Unsubscribe(); }
		}
		protected virtual void OnEnableRealTimePopUpAlarmsChanged(EventArgs e)
		{
			EventHandler handler = m_enableRealTimePopUpAlarmsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// DataChanged carries no names and is not tied to one item kind. Handlers needing the
		/// affected names use the per-kind Added, Removed, IconsChanged or StatusChanged events.
		/// </summary>
		private EventHandler m_dataChanged;
		public event EventHandler DataChanged
		{
			add { m_dataChanged += value; Subscribe(); }
			remove { var before = m_dataChanged; m_dataChanged -= value; if (!ReferenceEquals(before, m_dataChanged)) Unsubscribe(); }
		}
		protected virtual void OnDataChanged(EventArgs e)
		{
			EventHandler handler = m_dataChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Each item kind has a ...Changed event with plain EventArgs plus four events whose
		/// NamesChangedEventArgs name the affected items. Only those four are forwarded by the
		/// factory views, so ChannelsChanged reaches only direct subscribers.
		/// </summary>
		private EventHandler m_channelsChanged;
		public event EventHandler ChannelsChanged
		{
			add { m_channelsChanged += value; Subscribe(); }
			remove { var before = m_channelsChanged; m_channelsChanged -= value; if (!ReferenceEquals(before, m_channelsChanged)) Unsubscribe(); }
		}
		protected virtual void OnChannelsChanged(EventArgs e)
		{
			EventHandler handler = m_channelsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// The channel factory view's Added event adds its handlers here, so subscribing through
		/// IDataFactory triggers Subscribe just as subscribing directly does.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsAdded;
		public event EventHandler<NamesChangedEventArgs<QuantifiedName>> ChannelsAdded
		{
			add { m_channelsAdded += value; Subscribe(); }
			remove { var before = m_channelsAdded; m_channelsAdded -= value; if (!ReferenceEquals(before, m_channelsAdded)) Unsubscribe(); }
		}
		/// <summary>
		/// Hands the caller's NamesChangedEventArgs to every handler unchanged, so the subclass
		/// builds the name list once for all listeners.
		/// </summary>
		protected virtual void OnChannelsAdded(NamesChangedEventArgs<QuantifiedName> e)
		{
			EventHandler<NamesChangedEventArgs<QuantifiedName>> handler = m_channelsAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// ChannelsRemoved is the target of the channel view's Removed event; handlers receive the
		/// removed names through NamesChangedEventArgs.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsRemoved;
		public event EventHandler<NamesChangedEventArgs<QuantifiedName>> ChannelsRemoved
		{
			add { m_channelsRemoved += value; Subscribe(); }
			remove { var before = m_channelsRemoved; m_channelsRemoved -= value; if (!ReferenceEquals(before, m_channelsRemoved)) Unsubscribe(); }
		}
		protected virtual void OnChannelsRemoved(NamesChangedEventArgs<QuantifiedName> e)
		{
			EventHandler<NamesChangedEventArgs<QuantifiedName>> handler = m_channelsRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// ChannelIconsChanged backs the view's IconsChanged. For each listed name, the view's
		/// GetIcon calls GetChannelIcon.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelIconsChanged;
		public event EventHandler<NamesChangedEventArgs<QuantifiedName>> ChannelIconsChanged
		{
			add { m_channelIconsChanged += value; Subscribe(); }
			remove { var before = m_channelIconsChanged; m_channelIconsChanged -= value; if (!ReferenceEquals(before, m_channelIconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnChannelIconsChanged(NamesChangedEventArgs<QuantifiedName> e)
		{
			EventHandler<NamesChangedEventArgs<QuantifiedName>> handler = m_channelIconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// ChannelsStatusChanged backs the view's StatusChanged. The matching hooks for reading the
		/// new values are GetChannelState and GetChannelAvailability.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsStatusChanged;
		public event EventHandler<NamesChangedEventArgs<QuantifiedName>> ChannelsStatusChanged
		{
			add { m_channelsStatusChanged += value; Subscribe(); }
			remove { var before = m_channelsStatusChanged; m_channelsStatusChanged -= value; if (!ReferenceEquals(before, m_channelsStatusChanged)) Unsubscribe(); }
		}
		protected virtual void OnChannelsStatusChanged(NamesChangedEventArgs<QuantifiedName> e)
		{
			EventHandler<NamesChangedEventArgs<QuantifiedName>> handler = m_channelsStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Metric events mirror the channel ones and are also keyed by QuantifiedName. The metric
		/// view forwards Added, Removed, IconsChanged and StatusChanged to the four events that
		/// follow.
		/// </summary>
		private EventHandler m_metricsChanged;
		public event EventHandler MetricsChanged
		{
			add { m_metricsChanged += value; Subscribe(); }
			remove { var before = m_metricsChanged; m_metricsChanged -= value; if (!ReferenceEquals(before, m_metricsChanged)) Unsubscribe(); }
		}
		protected virtual void OnMetricsChanged(EventArgs e)
		{
			EventHandler handler = m_metricsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsAdded;
		public event EventHandler<NamesChangedEventArgs<QuantifiedName>> MetricsAdded
		{
			add { m_metricsAdded += value; Subscribe(); }
			remove { var before = m_metricsAdded; m_metricsAdded -= value; if (!ReferenceEquals(before, m_metricsAdded)) Unsubscribe(); }
		}
		protected virtual void OnMetricsAdded(NamesChangedEventArgs<QuantifiedName> e)
		{
			EventHandler<NamesChangedEventArgs<QuantifiedName>> handler = m_metricsAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsRemoved;
		public event EventHandler<NamesChangedEventArgs<QuantifiedName>> MetricsRemoved
		{
			add { m_metricsRemoved += value; Subscribe(); }
			remove { var before = m_metricsRemoved; m_metricsRemoved -= value; if (!ReferenceEquals(before, m_metricsRemoved)) Unsubscribe(); }
		}
		protected virtual void OnMetricsRemoved(NamesChangedEventArgs<QuantifiedName> e)
		{
			EventHandler<NamesChangedEventArgs<QuantifiedName>> handler = m_metricsRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricIconsChanged;
		public event EventHandler<NamesChangedEventArgs<QuantifiedName>> MetricIconsChanged
		{
			add { m_metricIconsChanged += value; Subscribe(); }
			remove { var before = m_metricIconsChanged; m_metricIconsChanged -= value; if (!ReferenceEquals(before, m_metricIconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnMetricIconsChanged(NamesChangedEventArgs<QuantifiedName> e)
		{
			EventHandler<NamesChangedEventArgs<QuantifiedName>> handler = m_metricIconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsStatusChanged;
		public event EventHandler<NamesChangedEventArgs<QuantifiedName>> MetricsStatusChanged
		{
			add { m_metricsStatusChanged += value; Subscribe(); }
			remove { var before = m_metricsStatusChanged; m_metricsStatusChanged -= value; if (!ReferenceEquals(before, m_metricsStatusChanged)) Unsubscribe(); }
		}
		protected virtual void OnMetricsStatusChanged(NamesChangedEventArgs<QuantifiedName> e)
		{
			EventHandler<NamesChangedEventArgs<QuantifiedName>> handler = m_metricsStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Event-set notifications are keyed by plain string names, unlike channels and metrics.
		/// The event-set view forwards its four name events to EventsAdded, EventsRemoved,
		/// EventIconsChanged and EventsStatusChanged.
		/// </summary>
		private EventHandler m_eventsChanged;
		public event EventHandler EventsChanged
		{
			add { m_eventsChanged += value; Subscribe(); }
			remove { var before = m_eventsChanged; m_eventsChanged -= value; if (!ReferenceEquals(before, m_eventsChanged)) Unsubscribe(); }
		}
		protected virtual void OnEventsChanged(EventArgs e)
		{
			EventHandler handler = m_eventsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// EventsAdded receives handlers from both direct subscribers and the event-set view's
		/// Added, which share one delegate.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<string>> m_eventsAdded;
		public event EventHandler<NamesChangedEventArgs<string>> EventsAdded
		{
			add { m_eventsAdded += value; Subscribe(); }
			remove { var before = m_eventsAdded; m_eventsAdded -= value; if (!ReferenceEquals(before, m_eventsAdded)) Unsubscribe(); }
		}
		protected virtual void OnEventsAdded(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_eventsAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_eventsRemoved;
		public event EventHandler<NamesChangedEventArgs<string>> EventsRemoved
		{
			add { m_eventsRemoved += value; Subscribe(); }
			remove { var before = m_eventsRemoved; m_eventsRemoved -= value; if (!ReferenceEquals(before, m_eventsRemoved)) Unsubscribe(); }
		}
		protected virtual void OnEventsRemoved(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_eventsRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_eventIconsChanged;
		public event EventHandler<NamesChangedEventArgs<string>> EventIconsChanged
		{
			add { m_eventIconsChanged += value; Subscribe(); }
			remove { var before = m_eventIconsChanged; m_eventIconsChanged -= value; if (!ReferenceEquals(before, m_eventIconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnEventIconsChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_eventIconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_eventsStatusChanged;
		public event EventHandler<NamesChangedEventArgs<string>> EventsStatusChanged
		{
			add { m_eventsStatusChanged += value; Subscribe(); }
			remove { var before = m_eventsStatusChanged; m_eventsStatusChanged -= value; if (!ReferenceEquals(before, m_eventsStatusChanged)) Unsubscribe(); }
		}
		protected virtual void OnEventsStatusChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_eventsStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Constant notifications use string names and back the constant view's events. There are
		/// no separate events for the global and local constant lists.
		/// </summary>
		private EventHandler m_constantsChanged;
		public event EventHandler ConstantsChanged
		{
			add { m_constantsChanged += value; Subscribe(); }
			remove { var before = m_constantsChanged; m_constantsChanged -= value; if (!ReferenceEquals(before, m_constantsChanged)) Unsubscribe(); }
		}
		protected virtual void OnConstantsChanged(EventArgs e)
		{
			EventHandler handler = m_constantsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// ConstantsAdded is the target of the constant view's Added event, so handlers attached
		/// either way share this field.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<string>> m_constantsAdded;
		public event EventHandler<NamesChangedEventArgs<string>> ConstantsAdded
		{
			add { m_constantsAdded += value; Subscribe(); }
			remove { var before = m_constantsAdded; m_constantsAdded -= value; if (!ReferenceEquals(before, m_constantsAdded)) Unsubscribe(); }
		}
		protected virtual void OnConstantsAdded(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_constantsAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_constantsRemoved;
		public event EventHandler<NamesChangedEventArgs<string>> ConstantsRemoved
		{
			add { m_constantsRemoved += value; Subscribe(); }
			remove { var before = m_constantsRemoved; m_constantsRemoved -= value; if (!ReferenceEquals(before, m_constantsRemoved)) Unsubscribe(); }
		}
		protected virtual void OnConstantsRemoved(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_constantsRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_constantIconsChanged;
		public event EventHandler<NamesChangedEventArgs<string>> ConstantIconsChanged
		{
			add { m_constantIconsChanged += value; Subscribe(); }
			remove { var before = m_constantIconsChanged; m_constantIconsChanged -= value; if (!ReferenceEquals(before, m_constantIconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnConstantIconsChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_constantIconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_constantsStatusChanged;
		public event EventHandler<NamesChangedEventArgs<string>> ConstantsStatusChanged
		{
			add { m_constantsStatusChanged += value; Subscribe(); }
			remove { var before = m_constantsStatusChanged; m_constantsStatusChanged -= value; if (!ReferenceEquals(before, m_constantsStatusChanged)) Unsubscribe(); }
		}
		protected virtual void OnConstantsStatusChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_constantsStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Blob notifications follow the same pattern with string names; BlobsAdded and
		/// BlobsRemoved back the blob view's Added and Removed.
		/// </summary>
		private EventHandler m_blobsChanged;
		public event EventHandler BlobsChanged
		{
			add { m_blobsChanged += value; Subscribe(); }
			remove { var before = m_blobsChanged; m_blobsChanged -= value; if (!ReferenceEquals(before, m_blobsChanged)) Unsubscribe(); }
		}
		protected virtual void OnBlobsChanged(EventArgs e)
		{
			EventHandler handler = m_blobsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_blobsAdded;
		public event EventHandler<NamesChangedEventArgs<string>> BlobsAdded
		{
			add { m_blobsAdded += value; Subscribe(); }
			remove { var before = m_blobsAdded; m_blobsAdded -= value; if (!ReferenceEquals(before, m_blobsAdded)) Unsubscribe(); }
		}
		protected virtual void OnBlobsAdded(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_blobsAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_blobsRemoved;
		public event EventHandler<NamesChangedEventArgs<string>> BlobsRemoved
		{
			add { m_blobsRemoved += value; Subscribe(); }
			remove { var before = m_blobsRemoved; m_blobsRemoved -= value; if (!ReferenceEquals(before, m_blobsRemoved)) Unsubscribe(); }
		}
		protected virtual void OnBlobsRemoved(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_blobsRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_blobIconsChanged;
		public event EventHandler<NamesChangedEventArgs<string>> BlobIconsChanged
		{
			add { m_blobIconsChanged += value; Subscribe(); }
			remove { var before = m_blobIconsChanged; m_blobIconsChanged -= value; if (!ReferenceEquals(before, m_blobIconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnBlobIconsChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_blobIconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_blobsStatusChanged;
		public event EventHandler<NamesChangedEventArgs<string>> BlobsStatusChanged
		{
			add { m_blobsStatusChanged += value; Subscribe(); }
			remove { var before = m_blobsStatusChanged; m_blobsStatusChanged -= value; if (!ReferenceEquals(before, m_blobsStatusChanged)) Unsubscribe(); }
		}
		protected virtual void OnBlobsStatusChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_blobsStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Media-channel notifications close the set; like every event here, each accessor feeds
		/// Subscribe and Unsubscribe.
		/// </summary>
		private EventHandler m_mediaChannelsChanged;
		public event EventHandler MediaChannelsChanged
		{
			add { m_mediaChannelsChanged += value; Subscribe(); }
			remove { var before = m_mediaChannelsChanged; m_mediaChannelsChanged -= value; if (!ReferenceEquals(before, m_mediaChannelsChanged)) Unsubscribe(); }
		}
		protected virtual void OnMediaChannelsChanged(EventArgs e)
		{
			EventHandler handler = m_mediaChannelsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// MediaChannelsAdded backs the media view's Added event and lists the new names through
		/// NamesChangedEventArgs.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<string>> m_mediaChannelsAdded;
		public event EventHandler<NamesChangedEventArgs<string>> MediaChannelsAdded
		{
			add { m_mediaChannelsAdded += value; Subscribe(); }
			remove { var before = m_mediaChannelsAdded; m_mediaChannelsAdded -= value; if (!ReferenceEquals(before, m_mediaChannelsAdded)) Unsubscribe(); }
		}
		protected virtual void OnMediaChannelsAdded(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_mediaChannelsAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_mediaChannelsRemoved;
		public event EventHandler<NamesChangedEventArgs<string>> MediaChannelsRemoved
		{
			add { m_mediaChannelsRemoved += value; Subscribe(); }
			remove { var before = m_mediaChannelsRemoved; m_mediaChannelsRemoved -= value; if (!ReferenceEquals(before, m_mediaChannelsRemoved)) Unsubscribe(); }
		}
		protected virtual void OnMediaChannelsRemoved(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_mediaChannelsRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_mediaChannelIconsChanged;
		public event EventHandler<NamesChangedEventArgs<string>> MediaChannelIconsChanged
		{
			add { m_mediaChannelIconsChanged += value; Subscribe(); }
			remove { var before = m_mediaChannelIconsChanged; m_mediaChannelIconsChanged -= value; if (!ReferenceEquals(before, m_mediaChannelIconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnMediaChannelIconsChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_mediaChannelIconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// This is the last of the per-kind events; subscribing through the media view's
		/// StatusChanged lands here.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<string>> m_mediaChannelsStatusChanged;
		public event EventHandler<NamesChangedEventArgs<string>> MediaChannelsStatusChanged
		{
			add { m_mediaChannelsStatusChanged += value; Subscribe(); }
			remove { var before = m_mediaChannelsStatusChanged; m_mediaChannelsStatusChanged -= value; if (!ReferenceEquals(before, m_mediaChannelsStatusChanged)) Unsubscribe(); }
		}
		protected virtual void OnMediaChannelsStatusChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_mediaChannelsStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}


		#region The data selection as a factory of each kind of item

		/// <summary>
		/// Channel view: Keys maps to ChannelNames; Contains, GetIcon, GetState and GetAvailability
		/// map to the protected hooks; GetData maps to GetChannel(name), which converts nothing.
		/// </summary>
		ReadOnlyCollection<QuantifiedName> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Keys { get { return ChannelNames; } }
		bool IDataFactory<QuantifiedName, Channel, IDataBlocks>.Contains(QuantifiedName key) { return ContainsChannel(key); }
		Channel IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetData(QuantifiedName key) { return GetChannel(key); }
		Icon IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetIcon(QuantifiedName key) { return GetChannelIcon(key); }
		DataState IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetState(QuantifiedName key) { return GetChannelState(key); }
		DataAvailability IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetAvailability(QuantifiedName key) { return GetChannelAvailability(key); }
		/// <summary>
		/// The view's events attach to the public events, not the fields, so Subscribe and
		/// Unsubscribe run once per handler whichever route is used. A handler added through the
		/// view can be removed directly, since both routes reach the same delegate.
		/// </summary>
		event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Added { add { ChannelsAdded += value; } remove { ChannelsAdded -= value; } }
		event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Removed { add { ChannelsRemoved += value; } remove { ChannelsRemoved -= value; } }
		event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.IconsChanged { add { ChannelIconsChanged += value; } remove { ChannelIconsChanged -= value; } }
		event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.StatusChanged { add { ChannelsStatusChanged += value; } remove { ChannelsStatusChanged -= value; } }
		/// <summary>
		/// The view's owner is this object itself and cannot be replaced: the getter returns this
		/// and the setter always throws NotSupportedException. Each view below does the same.
		/// </summary>
		DataSelection IDataFactory<QuantifiedName, Channel, IDataBlocks>.DataSelection { get { return this; } set { throw new NotSupportedException(); } }

		/// <summary>
		/// The metric view is wired the same way, to MetricNames, the metric hooks, GetMetric and
		/// the four metric name events.
		/// </summary>
		ReadOnlyCollection<QuantifiedName> IDataFactory<QuantifiedName, Metric, Scalar>.Keys { get { return MetricNames; } }
		bool IDataFactory<QuantifiedName, Metric, Scalar>.Contains(QuantifiedName key) { return ContainsMetric(key); }
		Metric IDataFactory<QuantifiedName, Metric, Scalar>.GetData(QuantifiedName key) { return GetMetric(key); }
		Icon IDataFactory<QuantifiedName, Metric, Scalar>.GetIcon(QuantifiedName key) { return GetMetricIcon(key); }
		DataState IDataFactory<QuantifiedName, Metric, Scalar>.GetState(QuantifiedName key) { return GetMetricState(key); }
		DataAvailability IDataFactory<QuantifiedName, Metric, Scalar>.GetAvailability(QuantifiedName key) { return GetMetricAvailability(key); }
		event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.Added { add { MetricsAdded += value; } remove { MetricsAdded -= value; } }
		event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.Removed { add { MetricsRemoved += value; } remove { MetricsRemoved -= value; } }
		event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.IconsChanged { add { MetricIconsChanged += value; } remove { MetricIconsChanged -= value; } }
		event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.StatusChanged { add { MetricsStatusChanged += value; } remove { MetricsStatusChanged -= value; } }
		DataSelection IDataFactory<QuantifiedName, Metric, Scalar>.DataSelection { get { return this; } set { throw new NotSupportedException(); } }

		/// <summary>
		/// Event-set view: GetData returns GetEvents(key), the whole EventSet for that name.
		/// </summary>
		ReadOnlyCollection<string> IDataFactory<string, EventSet, IList<Event>>.Keys { get { return EventNames; } }
		bool IDataFactory<string, EventSet, IList<Event>>.Contains(string key) { return ContainsEvent(key); }
		EventSet IDataFactory<string, EventSet, IList<Event>>.GetData(string key) { return GetEvents(key); }
		Icon IDataFactory<string, EventSet, IList<Event>>.GetIcon(string key) { return GetEventIcon(key); }
		DataState IDataFactory<string, EventSet, IList<Event>>.GetState(string key) { return GetEventState(key); }
		DataAvailability IDataFactory<string, EventSet, IList<Event>>.GetAvailability(string key) { return GetEventAvailability(key); }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.Added { add { EventsAdded += value; } remove { EventsAdded -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.Removed { add { EventsRemoved += value; } remove { EventsRemoved -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.IconsChanged { add { EventIconsChanged += value; } remove { EventIconsChanged -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.StatusChanged { add { EventsStatusChanged += value; } remove { EventsStatusChanged -= value; } }
		DataSelection IDataFactory<string, EventSet, IList<Event>>.DataSelection { get { return this; } set { throw new NotSupportedException(); } }

		/// <summary>
		/// Constant view: Keys and GetData use ConstantNames and GetConstant, so GetGlobalConstant
		/// and GetLocalConstant are not reachable through it.
		/// </summary>
		ReadOnlyCollection<string> IDataFactory<string, Constant, double>.Keys { get { return ConstantNames; } }
		bool IDataFactory<string, Constant, double>.Contains(string key) { return ContainsConstant(key); }
		Constant IDataFactory<string, Constant, double>.GetData(string key) { return GetConstant(key); }
		Icon IDataFactory<string, Constant, double>.GetIcon(string key) { return GetConstantIcon(key); }
		DataState IDataFactory<string, Constant, double>.GetState(string key) { return GetConstantState(key); }
		DataAvailability IDataFactory<string, Constant, double>.GetAvailability(string key) { return GetConstantAvailability(key); }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Constant, double>.Added { add { ConstantsAdded += value; } remove { ConstantsAdded -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Constant, double>.Removed { add { ConstantsRemoved += value; } remove { ConstantsRemoved -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Constant, double>.IconsChanged { add { ConstantIconsChanged += value; } remove { ConstantIconsChanged -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Constant, double>.StatusChanged { add { ConstantsStatusChanged += value; } remove { ConstantsStatusChanged -= value; } }
		DataSelection IDataFactory<string, Constant, double>.DataSelection { get { return this; } set { throw new NotSupportedException(); } }

		/// <summary>
		/// The blob view forwards to BlobNames, GetBlob and the blob hooks.
		/// </summary>
		ReadOnlyCollection<string> IDataFactory<string, Blob, byte[]>.Keys { get { return BlobNames; } }
		bool IDataFactory<string, Blob, byte[]>.Contains(string key) { return ContainsBlob(key); }
		Blob IDataFactory<string, Blob, byte[]>.GetData(string key) { return GetBlob(key); }
		Icon IDataFactory<string, Blob, byte[]>.GetIcon(string key) { return GetBlobIcon(key); }
		DataState IDataFactory<string, Blob, byte[]>.GetState(string key) { return GetBlobState(key); }
		DataAvailability IDataFactory<string, Blob, byte[]>.GetAvailability(string key) { return GetBlobAvailability(key); }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Blob, byte[]>.Added { add { BlobsAdded += value; } remove { BlobsAdded -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Blob, byte[]>.Removed { add { BlobsRemoved += value; } remove { BlobsRemoved -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Blob, byte[]>.IconsChanged { add { BlobIconsChanged += value; } remove { BlobIconsChanged -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Blob, byte[]>.StatusChanged { add { BlobsStatusChanged += value; } remove { BlobsStatusChanged -= value; } }
		DataSelection IDataFactory<string, Blob, byte[]>.DataSelection { get { return this; } set { throw new NotSupportedException(); } }

		/// <summary>
		/// The media-channel view forwards to MediaChannelNames, GetMediaChannel and the media
		/// hooks.
		/// </summary>
		ReadOnlyCollection<string> IDataFactory<string, MediaChannel, ClipManager>.Keys { get { return MediaChannelNames; } }
		bool IDataFactory<string, MediaChannel, ClipManager>.Contains(string key) { return ContainsMediaChannel(key); }
		MediaChannel IDataFactory<string, MediaChannel, ClipManager>.GetData(string key) { return GetMediaChannel(key); }
		Icon IDataFactory<string, MediaChannel, ClipManager>.GetIcon(string key) { return GetMediaChannelIcon(key); }
		DataState IDataFactory<string, MediaChannel, ClipManager>.GetState(string key) { return GetMediaChannelState(key); }
		DataAvailability IDataFactory<string, MediaChannel, ClipManager>.GetAvailability(string key) { return GetMediaChannelAvailability(key); }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, MediaChannel, ClipManager>.Added { add { MediaChannelsAdded += value; } remove { MediaChannelsAdded -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, MediaChannel, ClipManager>.Removed { add { MediaChannelsRemoved += value; } remove { MediaChannelsRemoved -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, MediaChannel, ClipManager>.IconsChanged { add { MediaChannelIconsChanged += value; } remove { MediaChannelIconsChanged -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, MediaChannel, ClipManager>.StatusChanged { add { MediaChannelsStatusChanged += value; } remove { MediaChannelsStatusChanged -= value; } }
		DataSelection IDataFactory<string, MediaChannel, ClipManager>.DataSelection { get { return this; } set { throw new NotSupportedException(); } }
		#endregion

		/// <summary>
		/// Called each time a handler is added to one of this object's events; an implementation
		/// connects to its source's notifications on the first call.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		/// <summary>
		/// Called each time a handler is taken off an event; balances <see cref="Subscribe"/>.
		/// </summary>
		protected virtual void Unsubscribe()
		{
		}

		/// <summary>
		/// This follows the standard dispose pattern: the public call passes true to the virtual
		/// overload, where subclasses release what they hold.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// No finalizer is declared in this class, so suppressing finalization matters only if
			// a subclass adds one; it then stops that finalizer from running after an explicit
			// Dispose.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This is empty in the base, so an override loses nothing by skipping the base call.
		/// disposing is true when reached from Dispose().
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
