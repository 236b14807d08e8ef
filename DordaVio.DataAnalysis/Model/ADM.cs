/*
 * ADM is the abstract root of the analysis model, and Tasks is its task collection. The base
 * classes store almost nothing: every value and collection is an abstract member that an
 * implementation supplies, except the list of command groups. Each change notification is an event
 * stored in its own private delegate field. Adding a handler calls the Subscribe hook, and a
 * removal that really detaches a handler calls Unsubscribe, so a subclass can connect to its host
 * lazily. Tasks builds membership testing and enumeration on top of just two abstract members, its
 * Count and its indexer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// The analysis data model: the root of tasks, property factories, settings and licensing. An
	/// implementation supplies the data from its host.
	/// </summary>
	public abstract class ADM : IDisposable
	{
		/// <summary>
		/// The only state the base class owns. Subclasses reach it through the protected add and
		/// remove methods, and readers only get the read-only wrapper, so no outside code can
		/// change it directly.
		/// </summary>
		private readonly List<ICommandGroup> m_commandGroups = new List<ICommandGroup>();

		/// <summary>
		/// None of the members from here down to ResetLicenseCheckTolerance has storage in this
		/// class. Each implementation decides where the value lives. The matching On...Changed
		/// methods below are protected, so only the implementation can raise the notification when
		/// a value changes.
		/// </summary>
		public abstract Tasks Tasks { get; }
		public abstract ChannelPropertyFactory ChannelProperties { get; }
		public abstract EventPropertyFactory EventProperties { get; }
		public abstract MetricPropertyFactory MetricProperties { get; }
		public abstract ConstantFactory Constants { get; }
		public abstract CommonChannels CommonChannels { get; }
		/// <summary>
		/// One of the few settable members. CircuitMapChanged below is the notification a listener
		/// would watch for it, but raising it is up to the overriding setter.
		/// </summary>
		public abstract CircuitMap CircuitMap { get; set; }
		public abstract GroupFactory Groups { get; }
		public abstract Priorities Priorities { get; }
		public abstract QuantityToColorMapping QuantityToColorMapping { get; }
		public abstract RealTimeSettings RealTimeSettings { get; }
		public abstract IList<CaptionFormatField> CaptionFormat { get; }
		public abstract IList<Color> Colors { get; }
		public abstract IList<Favorite> Favorites { get; }
		public abstract TimeFormat TimeFormat { get; set; }
		public abstract short TimePrecision { get; set; }
		public abstract Unit SpeedUnit { get; set; }
		public abstract short SpeedPrecision { get; set; }
		public abstract PerformanceFormat PerformanceFormat { get; set; }
		public abstract OutingSortField OutingSortField { get; set; }
		public abstract SortOrder OutingSortOrder { get; set; }
		public abstract bool UseDataSelectionNameInCaption { get; set; }
		public abstract DataSelectionNameInitialization DataSelectionNameInitialization { get; set; }
		public abstract bool SlowLapFilterEnabled { get; set; }
		public abstract SlowLapMode SlowLapMode { get; set; }
		public abstract long SlowLapMaximumTime { get; set; }
		public abstract double SlowLapAverageSpeed { get; set; }
		public abstract double SlowLapSpeedProportion { get; set; }
		public abstract double SlowLapTimeProportion { get; set; }
		public abstract LicensingState LicensingState { get; }
		public abstract IEnumerable<LicensedFeature> LicensedFeatures { get; }
		public abstract bool IsRealTimeDataLicensed { get; }
		public abstract string ProductName { get; }
		public abstract string ProductKey { get; }
		public abstract string StatusMessage { get; }

		/// <summary>
		/// Looks up one constant by name on the model itself. The Constants property exposes the
		/// whole constant factory instead.
		/// </summary>
		public abstract Constant GetGlobalConstant(string constantName);

		public abstract bool UpdateLicenseCheckTolerance(TimeSpan tolerance);

		public abstract void ResetLicenseCheckTolerance();

		/// <summary>
		/// The command groups the plug-ins added to the host's menus.
		/// </summary>
		protected ReadOnlyCollection<ICommandGroup> CommandGroups
		{
			// AsReadOnly wraps the live list rather than copying it. A wrapper taken earlier
			// therefore shows groups added or removed later, and each get returns a new wrapper
			// over the same list.
			get { return m_commandGroups.AsReadOnly(); }
		}

		/// <summary>
		/// Virtual, so an implementation can also register the group with its host. It keeps the
		/// base call so the list stays in step.
		/// </summary>
		protected virtual void AddCommandGroup(ICommandGroup group)
		{
			// Rejecting null here means code reading CommandGroups never has to skip null entries.
			// Duplicates are not checked, so adding the same group twice lists it twice.
			if (group == null)
			{
				throw new ArgumentNullException("group");
			}
			m_commandGroups.Add(group);
		}

		/// <summary>
		/// Removal is by position, not by group. RemoveAt throws ArgumentOutOfRangeException
		/// outside 0..Count-1. Later groups shift down by one, so after removing index 1 of three
		/// groups, the old index 2 becomes index 1.
		/// </summary>
		protected virtual void RemoveCommandGroup(int index)
		{
			m_commandGroups.RemoveAt(index);
		}

		/// <summary>
		/// Every event in this class follows the same pattern as this one: a private delegate
		/// field, custom accessors that call the Subscribe and Unsubscribe hooks, and a protected
		/// virtual raise method.
		/// </summary>
		private EventHandler m_terminating;
		public event EventHandler Terminating
		{
			// Subscribe runs after the handler has been combined in, so the hook already sees it
			// attached. It runs on every add, not just the first, and an implementation that
			// connects once must keep its own count or flag.
			add { m_terminating += value; Subscribe(); }
			// Unsubscribe only runs when the removal changed the delegate. For example, removing a
			// handler that was never added leaves the same instance, so nothing is called. A
			// handler added twice and removed twice changes the delegate both times, so it calls
			// Unsubscribe twice, matching the two Subscribe calls.
			remove { var before = m_terminating; m_terminating -= value; if (!ReferenceEquals(before, m_terminating)) Unsubscribe(); }
		}
		protected virtual void OnTerminating(EventArgs e)
		{
			// The handler list is read into a local before the null check. Delegates are
			// immutable, so a concurrent remove cannot turn the checked value null before the
			// call. A handler removed while this runs is still called this once.
			EventHandler handler = m_terminating;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Carries no detail in its arguments. A listener re-reads the Tasks property to see what
		/// changed.
		/// </summary>
		private EventHandler m_tasksChanged;
		public event EventHandler TasksChanged
		{
			add { m_tasksChanged += value; Subscribe(); }
			remove { var before = m_tasksChanged; m_tasksChanged -= value; if (!ReferenceEquals(before, m_tasksChanged)) Unsubscribe(); }
		}
		protected virtual void OnTasksChanged(EventArgs e)
		{
			EventHandler handler = m_tasksChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_captionFormatChanged;
		public event EventHandler CaptionFormatChanged
		{
			add { m_captionFormatChanged += value; Subscribe(); }
			remove { var before = m_captionFormatChanged; m_captionFormatChanged -= value; if (!ReferenceEquals(before, m_captionFormatChanged)) Unsubscribe(); }
		}
		protected virtual void OnCaptionFormatChanged(EventArgs e)
		{
			EventHandler handler = m_captionFormatChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Signals that the factory returned by ChannelProperties may have been replaced. A
		/// listener holding the old factory, or subscribed to its events, has to fetch it again.
		/// </summary>
		private EventHandler m_channelPropertyFactoryChanged;
		public event EventHandler ChannelPropertyFactoryChanged
		{
			add { m_channelPropertyFactoryChanged += value; Subscribe(); }
			remove { var before = m_channelPropertyFactoryChanged; m_channelPropertyFactoryChanged -= value; if (!ReferenceEquals(before, m_channelPropertyFactoryChanged)) Unsubscribe(); }
		}
		protected virtual void OnChannelPropertyFactoryChanged(EventArgs e)
		{
			EventHandler handler = m_channelPropertyFactoryChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Same as the channel factory notification, but for the object returned by
		/// EventProperties.
		/// </summary>
		private EventHandler m_eventPropertyFactoryChanged;
		public event EventHandler EventPropertyFactoryChanged
		{
			add { m_eventPropertyFactoryChanged += value; Subscribe(); }
			remove { var before = m_eventPropertyFactoryChanged; m_eventPropertyFactoryChanged -= value; if (!ReferenceEquals(before, m_eventPropertyFactoryChanged)) Unsubscribe(); }
		}
		protected virtual void OnEventPropertyFactoryChanged(EventArgs e)
		{
			EventHandler handler = m_eventPropertyFactoryChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_circuitMapChanged;
		public event EventHandler CircuitMapChanged
		{
			add { m_circuitMapChanged += value; Subscribe(); }
			remove { var before = m_circuitMapChanged; m_circuitMapChanged -= value; if (!ReferenceEquals(before, m_circuitMapChanged)) Unsubscribe(); }
		}
		protected virtual void OnCircuitMapChanged(EventArgs e)
		{
			EventHandler handler = m_circuitMapChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_colorsChanged;
		public event EventHandler ColorsChanged
		{
			add { m_colorsChanged += value; Subscribe(); }
			remove { var before = m_colorsChanged; m_colorsChanged -= value; if (!ReferenceEquals(before, m_colorsChanged)) Unsubscribe(); }
		}
		protected virtual void OnColorsChanged(EventArgs e)
		{
			EventHandler handler = m_colorsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Raised for the CommonChannels object as a whole, not for single entries, since the
		/// arguments are plain EventArgs.
		/// </summary>
		private EventHandler m_commonChannelsChanged;
		public event EventHandler CommonChannelsChanged
		{
			add { m_commonChannelsChanged += value; Subscribe(); }
			remove { var before = m_commonChannelsChanged; m_commonChannelsChanged -= value; if (!ReferenceEquals(before, m_commonChannelsChanged)) Unsubscribe(); }
		}
		protected virtual void OnCommonChannelsChanged(EventArgs e)
		{
			EventHandler handler = m_commonChannelsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_dataSelectionNameInitializationChanged;
		public event EventHandler DataSelectionNameInitializationChanged
		{
			add { m_dataSelectionNameInitializationChanged += value; Subscribe(); }
			remove { var before = m_dataSelectionNameInitializationChanged; m_dataSelectionNameInitializationChanged -= value; if (!ReferenceEquals(before, m_dataSelectionNameInitializationChanged)) Unsubscribe(); }
		}
		protected virtual void OnDataSelectionNameInitializationChanged(EventArgs e)
		{
			EventHandler handler = m_dataSelectionNameInitializationChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_favoritesChanged;
		public event EventHandler FavoritesChanged
		{
			add { m_favoritesChanged += value; Subscribe(); }
			remove { var before = m_favoritesChanged; m_favoritesChanged -= value; if (!ReferenceEquals(before, m_favoritesChanged)) Unsubscribe(); }
		}
		protected virtual void OnFavoritesChanged(EventArgs e)
		{
			EventHandler handler = m_favoritesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_groupFactoryChanged;
		public event EventHandler GroupFactoryChanged
		{
			add { m_groupFactoryChanged += value; Subscribe(); }
			remove { var before = m_groupFactoryChanged; m_groupFactoryChanged -= value; if (!ReferenceEquals(before, m_groupFactoryChanged)) Unsubscribe(); }
		}
		protected virtual void OnGroupFactoryChanged(EventArgs e)
		{
			EventHandler handler = m_groupFactoryChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Licensing has three separate notifications: this one, licensed features, and licensing
		/// state. A listener that depends on more than one has to subscribe to each.
		/// </summary>
		private EventHandler m_isRealTimeDataLicensedChanged;
		public event EventHandler IsRealTimeDataLicensedChanged
		{
			add { m_isRealTimeDataLicensedChanged += value; Subscribe(); }
			remove { var before = m_isRealTimeDataLicensedChanged; m_isRealTimeDataLicensedChanged -= value; if (!ReferenceEquals(before, m_isRealTimeDataLicensedChanged)) Unsubscribe(); }
		}
		protected virtual void OnIsRealTimeDataLicensedChanged(EventArgs e)
		{
			EventHandler handler = m_isRealTimeDataLicensedChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_licensedFeaturesChanged;
		public event EventHandler LicensedFeaturesChanged
		{
			add { m_licensedFeaturesChanged += value; Subscribe(); }
			remove { var before = m_licensedFeaturesChanged; m_licensedFeaturesChanged -= value; if (!ReferenceEquals(before, m_licensedFeaturesChanged)) Unsubscribe(); }
		}
		protected virtual void OnLicensedFeaturesChanged(EventArgs e)
		{
			EventHandler handler = m_licensedFeaturesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_licensingStateChanged;
		public event EventHandler LicensingStateChanged
		{
			add { m_licensingStateChanged += value; Subscribe(); }
			remove { var before = m_licensingStateChanged; m_licensingStateChanged -= value; if (!ReferenceEquals(before, m_licensingStateChanged)) Unsubscribe(); }
		}
		protected virtual void OnLicensingStateChanged(EventArgs e)
		{
			EventHandler handler = m_licensingStateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_outingSortFieldChanged;
		public event EventHandler OutingSortFieldChanged
		{
			add { m_outingSortFieldChanged += value; Subscribe(); }
			remove { var before = m_outingSortFieldChanged; m_outingSortFieldChanged -= value; if (!ReferenceEquals(before, m_outingSortFieldChanged)) Unsubscribe(); }
		}
		protected virtual void OnOutingSortFieldChanged(EventArgs e)
		{
			EventHandler handler = m_outingSortFieldChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_outingSortOrderChanged;
		public event EventHandler OutingSortOrderChanged
		{
			add { m_outingSortOrderChanged += value; Subscribe(); }
			remove { var before = m_outingSortOrderChanged; m_outingSortOrderChanged -= value; if (!ReferenceEquals(before, m_outingSortOrderChanged)) Unsubscribe(); }
		}
		protected virtual void OnOutingSortOrderChanged(EventArgs e)
		{
			EventHandler handler = m_outingSortOrderChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_performanceFormatChanged;
		public event EventHandler PerformanceFormatChanged
		{
			add { m_performanceFormatChanged += value; Subscribe(); }
			remove { var before = m_performanceFormatChanged; m_performanceFormatChanged -= value; if (!ReferenceEquals(before, m_performanceFormatChanged)) Unsubscribe(); }
		}
		protected virtual void OnPerformanceFormatChanged(EventArgs e)
		{
			EventHandler handler = m_performanceFormatChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_prioritiesChanged;
		public event EventHandler PrioritiesChanged
		{
			add { m_prioritiesChanged += value; Subscribe(); }
			remove { var before = m_prioritiesChanged; m_prioritiesChanged -= value; if (!ReferenceEquals(before, m_prioritiesChanged)) Unsubscribe(); }
		}
		protected virtual void OnPrioritiesChanged(EventArgs e)
		{
			EventHandler handler = m_prioritiesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// The product key and product name get their own events even though both properties are
		/// read-only here. A change can only come from the implementation.
		/// </summary>
		private EventHandler m_productKeyChanged;
		public event EventHandler ProductKeyChanged
		{
			add { m_productKeyChanged += value; Subscribe(); }
			remove { var before = m_productKeyChanged; m_productKeyChanged -= value; if (!ReferenceEquals(before, m_productKeyChanged)) Unsubscribe(); }
		}
		protected virtual void OnProductKeyChanged(EventArgs e)
		{
			EventHandler handler = m_productKeyChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_productNameChanged;
		public event EventHandler ProductNameChanged
		{
			add { m_productNameChanged += value; Subscribe(); }
			remove { var before = m_productNameChanged; m_productNameChanged -= value; if (!ReferenceEquals(before, m_productNameChanged)) Unsubscribe(); }
		}
		protected virtual void OnProductNameChanged(EventArgs e)
		{
			EventHandler handler = m_productNameChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_realTimeSettingsChanged;
		public event EventHandler RealTimeSettingsChanged
		{
			add { m_realTimeSettingsChanged += value; Subscribe(); }
			remove { var before = m_realTimeSettingsChanged; m_realTimeSettingsChanged -= value; if (!ReferenceEquals(before, m_realTimeSettingsChanged)) Unsubscribe(); }
		}
		protected virtual void OnRealTimeSettingsChanged(EventArgs e)
		{
			EventHandler handler = m_realTimeSettingsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// The slow-lap settings each have their own event. Changing several of them together
		/// raises one notification per property, not a single combined one.
		/// </summary>
		private EventHandler m_slowLapAverageSpeedChanged;
		public event EventHandler SlowLapAverageSpeedChanged
		{
			add { m_slowLapAverageSpeedChanged += value; Subscribe(); }
			remove { var before = m_slowLapAverageSpeedChanged; m_slowLapAverageSpeedChanged -= value; if (!ReferenceEquals(before, m_slowLapAverageSpeedChanged)) Unsubscribe(); }
		}
		protected virtual void OnSlowLapAverageSpeedChanged(EventArgs e)
		{
			EventHandler handler = m_slowLapAverageSpeedChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_slowLapFilterEnabledChanged;
		public event EventHandler SlowLapFilterEnabledChanged
		{
			add { m_slowLapFilterEnabledChanged += value; Subscribe(); }
			remove { var before = m_slowLapFilterEnabledChanged; m_slowLapFilterEnabledChanged -= value; if (!ReferenceEquals(before, m_slowLapFilterEnabledChanged)) Unsubscribe(); }
		}
		protected virtual void OnSlowLapFilterEnabledChanged(EventArgs e)
		{
			EventHandler handler = m_slowLapFilterEnabledChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_slowLapMaximumTimeChanged;
		public event EventHandler SlowLapMaximumTimeChanged
		{
			add { m_slowLapMaximumTimeChanged += value; Subscribe(); }
			remove { var before = m_slowLapMaximumTimeChanged; m_slowLapMaximumTimeChanged -= value; if (!ReferenceEquals(before, m_slowLapMaximumTimeChanged)) Unsubscribe(); }
		}
		protected virtual void OnSlowLapMaximumTimeChanged(EventArgs e)
		{
			EventHandler handler = m_slowLapMaximumTimeChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_slowLapModeChanged;
		public event EventHandler SlowLapModeChanged
		{
			add { m_slowLapModeChanged += value; Subscribe(); }
			remove { var before = m_slowLapModeChanged; m_slowLapModeChanged -= value; if (!ReferenceEquals(before, m_slowLapModeChanged)) Unsubscribe(); }
		}
		protected virtual void OnSlowLapModeChanged(EventArgs e)
		{
			EventHandler handler = m_slowLapModeChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_slowLapSpeedProportionChanged;
		public event EventHandler SlowLapSpeedProportionChanged
		{
			add { m_slowLapSpeedProportionChanged += value; Subscribe(); }
			remove { var before = m_slowLapSpeedProportionChanged; m_slowLapSpeedProportionChanged -= value; if (!ReferenceEquals(before, m_slowLapSpeedProportionChanged)) Unsubscribe(); }
		}
		protected virtual void OnSlowLapSpeedProportionChanged(EventArgs e)
		{
			EventHandler handler = m_slowLapSpeedProportionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_slowLapTimeProportionChanged;
		public event EventHandler SlowLapTimeProportionChanged
		{
			add { m_slowLapTimeProportionChanged += value; Subscribe(); }
			remove { var before = m_slowLapTimeProportionChanged; m_slowLapTimeProportionChanged -= value; if (!ReferenceEquals(before, m_slowLapTimeProportionChanged)) Unsubscribe(); }
		}
		protected virtual void OnSlowLapTimeProportionChanged(EventArgs e)
		{
			EventHandler handler = m_slowLapTimeProportionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Speed precision and speed unit are separate settings with separate events, so a display
		/// using both has to handle either one.
		/// </summary>
		private EventHandler m_speedPrecisionChanged;
		public event EventHandler SpeedPrecisionChanged
		{
			add { m_speedPrecisionChanged += value; Subscribe(); }
			remove { var before = m_speedPrecisionChanged; m_speedPrecisionChanged -= value; if (!ReferenceEquals(before, m_speedPrecisionChanged)) Unsubscribe(); }
		}
		protected virtual void OnSpeedPrecisionChanged(EventArgs e)
		{
			EventHandler handler = m_speedPrecisionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_speedUnitChanged;
		public event EventHandler SpeedUnitChanged
		{
			add { m_speedUnitChanged += value; Subscribe(); }
			remove { var before = m_speedUnitChanged; m_speedUnitChanged -= value; if (!ReferenceEquals(before, m_speedUnitChanged)) Unsubscribe(); }
		}
		protected virtual void OnSpeedUnitChanged(EventArgs e)
		{
			EventHandler handler = m_speedUnitChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_statusMessageChanged;
		public event EventHandler StatusMessageChanged
		{
			add { m_statusMessageChanged += value; Subscribe(); }
			remove { var before = m_statusMessageChanged; m_statusMessageChanged -= value; if (!ReferenceEquals(before, m_statusMessageChanged)) Unsubscribe(); }
		}
		protected virtual void OnStatusMessageChanged(EventArgs e)
		{
			EventHandler handler = m_statusMessageChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Like the speed settings, the time format and time precision notifications arrive
		/// independently of each other.
		/// </summary>
		private EventHandler m_timeFormatChanged;
		public event EventHandler TimeFormatChanged
		{
			add { m_timeFormatChanged += value; Subscribe(); }
			remove { var before = m_timeFormatChanged; m_timeFormatChanged -= value; if (!ReferenceEquals(before, m_timeFormatChanged)) Unsubscribe(); }
		}
		protected virtual void OnTimeFormatChanged(EventArgs e)
		{
			EventHandler handler = m_timeFormatChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_timePrecisionChanged;
		public event EventHandler TimePrecisionChanged
		{
			add { m_timePrecisionChanged += value; Subscribe(); }
			remove { var before = m_timePrecisionChanged; m_timePrecisionChanged -= value; if (!ReferenceEquals(before, m_timePrecisionChanged)) Unsubscribe(); }
		}
		protected virtual void OnTimePrecisionChanged(EventArgs e)
		{
			EventHandler handler = m_timePrecisionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Last of the change events. It follows the same accessor and raise pattern as the first
		/// one above.
		/// </summary>
		private EventHandler m_useDataSelectionNameInCaptionChanged;
		public event EventHandler UseDataSelectionNameInCaptionChanged
		{
			add { m_useDataSelectionNameInCaptionChanged += value; Subscribe(); }
			remove { var before = m_useDataSelectionNameInCaptionChanged; m_useDataSelectionNameInCaptionChanged -= value; if (!ReferenceEquals(before, m_useDataSelectionNameInCaptionChanged)) Unsubscribe(); }
		}
		protected virtual void OnUseDataSelectionNameInCaptionChanged(EventArgs e)
		{
			EventHandler handler = m_useDataSelectionNameInCaptionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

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
		/// Runs Dispose(true) and then suppresses finalization. Nothing in this class guards
		/// against a second call, so calling it again repeats whatever the override does.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empty in the base class, so the plain Dispose above only does what an override of this
		/// method supplies.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// The tasks of an <see cref="ADM"/>.
	/// </summary>
	public abstract class Tasks : IEnumerable<Task>, IDisposable
	{
		/// <summary>
		/// Contains and the enumerator below read this on every step instead of caching it.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// The other base for Contains and enumeration. Each lookup goes through the
		/// implementation, with no caching here.
		/// </summary>
		public abstract Task this[int index] { get; }

		/// <summary>
		/// Adds a new task and returns it.
		/// </summary>
		public abstract Task AddNew();

		/// <summary>
		/// A linear scan that compares by reference, so a different Task object with equal contents
		/// does not match. For example, with three tasks and the target at index 2, it reads
		/// indexes 0, 1 and 2 and returns true on the third read. A miss reads every index.
		/// </summary>
		public bool Contains(Task task)
		{
			for (int i = 0; i < Count; i++)
			{
				// ReferenceEquals means that passing null only finds a match if the indexer itself
				// returns null for some index.
				if (ReferenceEquals(this[i], task))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Count is re-read on each pass, so changes made during enumeration show up in the loop.
		/// For example, if the task at the current index is removed mid-loop, the next item shifts
		/// down into that index and is skipped.
		/// </summary>
		public IEnumerator<Task> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}

		/// <summary>
		/// The non-generic form simply forwards to the generic enumerator, so both walk the tasks
		/// in the same order.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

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
		/// The same dispose pattern as ADM, with no guard against a repeated call.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Also empty in the base class. Subclasses put their cleanup in an override here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
