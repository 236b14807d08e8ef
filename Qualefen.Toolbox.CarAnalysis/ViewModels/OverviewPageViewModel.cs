using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;
using DordaVio;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox.CarAnalysis.Views;
using Qualefen.Toolbox.Commands;
using Qualefen.Toolbox.Events;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Tracks;
using Qualefen.UI;

namespace Qualefen.Toolbox.CarAnalysis.ViewModels
{
	///////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// ViewModel for the Car Analysis Toolbox application main UI page
	/// </summary>
	///////////////////////////////////////////////////////////////////////////////
	public class OverviewPageViewModel : NotificationObject, IDisposable
	{
		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="container"></param>
		/// <param name="comparisonTaskSource">Data source for current comparison task</param>
		/// <param name="currentMap">Object holding current on-line track map data</param>
		/// <param name="trackMap">Object holding track map that matches data source</param>
		/// <param name="regionManager">Handles navigation </param>
		/// <param name="metricAliasResolver">
		/// object used to resolve the aliases for metrics
		/// </param>
		/// <param name="eventAggregator">
		/// allows us to hook into and publish global events
		/// </param>
		///////////////////////////////////////////////////////////////////////////
		public OverviewPageViewModel(IUnityContainer container,
									IComparisonTaskSource comparisonTaskSource,
									ICurrentMapModel currentMap,
									ITrackMapModel trackMap,
									IRegionManager regionManager,
									MetricAliasResolver metricAliasResolver,
									IEventAggregator eventAggregator)
		{
			// Every dependency except metricAliasResolver is required. metricAliasResolver is
			// stored as given and may be null.
			if (comparisonTaskSource == null)
			{
				throw new ArgumentNullException("comparisonTaskSource");
			}
			if (currentMap == null)
			{
				throw new ArgumentNullException("currentMap");
			}
			if (trackMap == null)
			{
				throw new ArgumentNullException("trackMap");
			}
			if (regionManager == null)
			{
				throw new ArgumentNullException("regionManager");
			}
			if (container == null)
			{
				throw new ArgumentNullException("container");
			}
			if (eventAggregator == null)
			{
				throw new ArgumentNullException("eventAggregator");
			}

			// Display strings start as the NoValue placeholder, so the page shows it until real
			// values arrive. OutingDescription starts empty because it is built by joining parts.
			// These assignments must run before DataSource is set, or they would overwrite the
			// values the setter pulls in.
			OutingDescription = String.Empty;
			OutingDateAndTime = NoValue;
			Location = NoValue;
			Driver = NoValue;
			Duration = NoValue;
			// Assigning through the DataSource setter hooks CurrentDataSelectionChanged and
			// immediately loads the current selection, outing properties, outing and lap markers.
			DataSource = comparisonTaskSource;
			CurrentMap = currentMap;
			TrackMap = trackMap;
			// A change of segments alters the path geometry, so the handler re-raises
			// TrackMapPathGeometry.
			TrackMap.SegmentsChanged += TrackMap_SegmentsChanged;
			m_regionManager = regionManager;
			m_container = container;
			MetricAliasResolver = metricAliasResolver;
			NavigateToDetails = new DelegateCommand(OnNavigateToDetails);
			NavigateToHighlights = new DelegateCommand(OnNavigateToHighlights);
			NavigateToReLive = new DelegateCommand(OnNavigateToReLive);
			// The track arrives only through CurrentTrackSetEvent. Until it is published,
			// TrackName and TrackLength are null.
			eventAggregator.GetEvent<CurrentTrackSetEvent>().Subscribe(OnTrackSet);
			// A change of unit scheme reformats the track length. This subscription is the one
			// that Dispose removes.
			m_unitSchemeManager = container.Resolve<IUnitSchemeManager>();
			m_unitSchemeManager.UnitSchemeChanged += m_unitSchemeManager_UnitSchemeChanged;
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Disposes of resources
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Disposes of resources
		/// </summary>
		/// <param name="disposing">true if resources should be disposed</param>
		///////////////////////////////////////////////////////////////////////////
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				// Clearing the reference makes any later UpdateTrackLength produce a null
				// TrackLength rather than use the released manager.
				if (m_unitSchemeManager != null)
				{
					m_unitSchemeManager.UnitSchemeChanged -= m_unitSchemeManager_UnitSchemeChanged;
					m_unitSchemeManager = null;
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets or sets to the description of the current outing
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public String OutingDescription
		{
			get
			{
				return m_outingDescription;
			}
			private set
			{
				// String inequality compares by value, so assigning equal text raises no
				// notification.
				if (value != m_outingDescription)
				{
					m_outingDescription = value;
					RaisePropertyChanged(() => OutingDescription);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets or sets the date and time of the current outing
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public String OutingDateAndTime
		{
			get
			{
				return m_outingDateAndTime;
			}
			private set
			{
				if (value != m_outingDateAndTime)
				{
					m_outingDateAndTime = value;
					RaisePropertyChanged(() => OutingDateAndTime);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the name of the location where the current outing took place
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public String Location
		{
			get
			{
				return m_location;
			}
			// Unlike the other display strings, Location and Driver have public setters. The next
			// UpdateOutingProperties call replaces whatever was assigned.
			set
			{
				if (value != m_location)
				{
					m_location = value;
					RaisePropertyChanged(() => Location);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the name of the driver associated with the current outing
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public String Driver
		{
			get
			{
				return m_driver;
			}
			set
			{
				if (value != m_driver)
				{
					m_driver = value;
					RaisePropertyChanged(() => Driver);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the duration of the current outing
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public String Duration
		{
			get
			{
				return m_duration;
			}
			private set
			{
				if (value != m_duration)
				{
					m_duration = value;
					RaisePropertyChanged(() => Duration);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the name of the current track
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public String TrackName
		{
			get
			{
				// Null until OnTrackSet supplies a track. Renames are surfaced through
				// m_track_NameChanged.
				if (m_track == null)
				{
					return null;
				}
				else
				{
					return m_track.Name;
				}					
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the length of the current track
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public String TrackLength
		{
			get
			{
				return m_trackLength;
			}
			private set
			{
				if (value != m_trackLength)
				{
					m_trackLength = value;
					RaisePropertyChanged(() => TrackLength);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object providing access to the data source
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public IComparisonTaskSource DataSource
		{
			get
			{
				return m_dataSource;
			}
			private set
			{
				if (value != m_dataSource)
				{
					// The old source is released before the field changes and the new one is
					// hooked after. SetDataSelection(null) cascades down to the outing properties,
					// outing and lap markers.
					if (m_dataSource != null)
					{
						SetDataSelection(null);
						m_dataSource.CurrentDataSelectionChanged -= m_dataSource_CurrentDataSelectionChanged;
					}

					m_dataSource = value;

					if (m_dataSource != null)
					{
						m_dataSource.CurrentDataSelectionChanged += m_dataSource_CurrentDataSelectionChanged;
						// The handler is subscribed before the current selection is read, so a
						// change raised after this point is also picked up.
						SetDataSelection(DataSource.CurrentDataSelection);
					}

					RaisePropertyChanged(() => DataSource);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object containing map related data
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ICurrentMapModel CurrentMap { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object containing map related data
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ITrackMapModel TrackMap { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the path geometry representing the track path
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public PathGeometry TrackMapPathGeometry
		{
			get
			{
				// TrackMap is non-null by the constructor check, but its Track may be null.
				if (TrackMap.Track == null)
				{
					return null;
				}
				else
				{
					return TrackMap.Track.PathGeometry;
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object used to resolve metric aliases
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public MetricAliasResolver MetricAliasResolver { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the command to navigate to the details view
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public DelegateCommand NavigateToDetails { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Handler to navigate to the details view
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void OnNavigateToDetails()
		{
			// Prism resolves the target view by this name, so it relies on CornersPage being
			// registered under its type name.
			m_regionManager.RequestNavigate("OutingDetailsRegion", typeof(CornersPage).Name);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the command to navigate to the highlights view
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public DelegateCommand NavigateToHighlights { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Handler to navigate to the highlights view
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void OnNavigateToHighlights()
		{
			// The highlights command opens StatsPage in the same region as the details view.
			m_regionManager.RequestNavigate("OutingDetailsRegion", typeof(StatsPage).Name);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the command to navigate to the ReLive view
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public DelegateCommand NavigateToReLive { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Handler to navigate to the ReLive view
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void OnNavigateToReLive()
		{
			/* Change view */
			m_regionManager.RequestNavigate("OutingDetailsRegion", typeof(VideoPage).Name);

			/* Start playback */
			System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() =>
				{
					// Queued at Background priority so playback starts only after higher-priority
					// work already queued on this dispatcher, such as the navigation just
					// requested, has run. DataSource.Task is read when the callback runs, not when
					// it is queued.
					return DataSource.Task.PlaybackController.Play();
				},
				System.Windows.Threading.DispatcherPriority.Background);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the command to navigate to the track management view
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public NavigateToTrackManagementUICommand NavigateToTrackManagement
		{
			get
			{
				// Resolved lazily on first access and cached afterwards; the container is kept
				// only for this.
				if (m_navigateToTrackManagement == null)
				{
					m_navigateToTrackManagement = m_container.Resolve<NavigateToTrackManagementUICommand>();
				}

				return m_navigateToTrackManagement;
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Sets the current data selection
		/// </summary>
		/// <param name="value"></param>
		///////////////////////////////////////////////////////////////////////////
		private void SetDataSelection(DataSelection value)
		{
			// Reference comparison means passing the current selection again neither re-hooks it
			// nor reloads values. On teardown the outing properties and outing are released first,
			// which also unhook their own events, and then the selection's events are removed.
			if (value != m_dataSelection)
			{
				/* If need to unhook from current data selection */
				if (m_dataSelection != null)
				{
					SetOutingProperties(null);
					// Clearing the outing clears the lap markers, which resets Duration to
					// NoValue.
					SetOuting(null);
					m_dataSelection.Terminating -= m_dataSelection_Terminating;
					m_dataSelection.OutingChanged -= m_dataSelection_OutingChanged;
				}

				m_dataSelection = value;

				/* If need to hook into new data selection */
				if (m_dataSelection != null)
				{
					m_dataSelection.Terminating += m_dataSelection_Terminating;
					m_dataSelection.OutingChanged += m_dataSelection_OutingChanged;
					SetOutingProperties(m_dataSelection.OutingProperties);
					SetOuting(m_dataSelection.Outing);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Sets the current outing properties
		/// </summary>
		/// <param name="value">values to use to update model</param>
		///////////////////////////////////////////////////////////////////////////
		private void SetOutingProperties(OutingProperties value)
		{
			// When value is null, UpdateOutingProperties does nothing, so the displayed date,
			// location and driver keep their last values.
			if (value != m_outingProperties)
			{
				if (m_outingProperties != null)
				{
					m_outingProperties.Terminating -= m_outingProperties_Terminating;
					m_outingProperties.PropertiesChanged -= m_outingProperties_PropertiesChanged;
				}

				m_outingProperties = value;

				if (m_outingProperties != null)
				{
					m_outingProperties.Terminating += m_outingProperties_Terminating;
					m_outingProperties.PropertiesChanged += m_outingProperties_PropertiesChanged;
				}

				UpdateOutingProperties();
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Sets the current outing
		/// </summary>
		/// <param name="value">values to use to update model</param>
		///////////////////////////////////////////////////////////////////////////
		private void SetOuting(Outing value)
		{
			// The outing owns the lap markers. Every outing change replaces them, and
			// UpdateDuration then runs.
			if (value != m_outing)
			{
				if (m_outing != null)
				{
					SetLapMarkers(null);
					m_outing.Terminating -= m_outing_Terminating;
				}

				m_outing = value;

				if (m_outing != null)
				{
					m_outing.Terminating += m_outing_Terminating;
					SetLapMarkers(m_outing.LapMarkers);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Sets the current lap markers
		/// </summary>
		/// <param name="value"></param>
		///////////////////////////////////////////////////////////////////////////
		private void SetLapMarkers(LapMarkers value)
		{
			// Each of the three lap-marker events is unhooked here and re-hooked below, keeping
			// exactly one subscription per event on the held object.
			if (value != m_lapMarkers)
			{
				if (m_lapMarkers != null)
				{
					m_lapMarkers.Terminating -= m_lapMarkers_Terminating;
					m_lapMarkers.MarkersChanged -= m_lapMarkers_MarkersChanged;
					m_lapMarkers.OutingTimesChanged -= m_lapMarkers_OutingTimesChanged;
				}

				m_lapMarkers = value;

				if (m_lapMarkers != null)
				{
					m_lapMarkers.Terminating += m_lapMarkers_Terminating;
					m_lapMarkers.MarkersChanged += m_lapMarkers_MarkersChanged;
					m_lapMarkers.OutingTimesChanged += m_lapMarkers_OutingTimesChanged;
				}

				UpdateDuration();
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when current data selection changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_dataSource_CurrentDataSelectionChanged(object sender, EventArgs e)
		{
			// The null check covers a notification arriving while no source is held.
			SetDataSelection((DataSource != null) ? DataSource.CurrentDataSelection : null);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when current data selection is about to terminate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_dataSelection_Terminating(object sender, EventArgs e)
		{
			SetDataSelection(null);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when the current data selection has changed its outing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_dataSelection_OutingChanged(object sender, EventArgs e)
		{
			// The outing is read from the source's current selection rather than from the sender.
			// The outing properties are not reloaded here.
			SetOuting(DataSource.CurrentDataSelection.Outing);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when the current outing is about to terminate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_outing_Terminating(object sender, EventArgs e)
		{
			SetOuting(null);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when current lap markers is about to terminate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_lapMarkers_Terminating(object sender, EventArgs e)
		{
			SetLapMarkers(null);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when lap markers has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_lapMarkers_MarkersChanged(object sender, EventArgs e)
		{
			UpdateDuration();
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when lap markers has changed outing times
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_lapMarkers_OutingTimesChanged(object sender, TimesChangedEventArgs e)
		{
			UpdateDuration();
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Updates the duration of the outing
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void UpdateDuration()
		{
			if (m_lapMarkers != null)
			{
				// The outing times are treated as ticks of 100 ns. For example, start 0 and end
				// 12,345,000,000 gives 1,234.5 s, which is 20 min 34.5 s. A negative difference
				// yields a negative TimeSpan.
				TimeSpan duration = TimeSpan.FromTicks(m_lapMarkers.OutingEndTime - m_lapMarkers.OutingStartTime);
				Duration = duration.ToMinutesAndSecondsString(2);
			}
			else
			{
				Duration = NoValue;
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when the current outing properties have changed 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_outingProperties_PropertiesChanged(object sender, EventArgs e)
		{
			UpdateOutingProperties();
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Updates the outing properties from the current outing properties
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void UpdateOutingProperties()
		{
			if (m_outingProperties != null)
			{
				Object tempObject;

				// Only a boxed DateTime is accepted; any other type shows NoValue. "f" is the full
				// date with short time in the current culture.
				if (m_outingProperties.TryGetValue(StandardOutingProperty.OutingDateAndTime, out tempObject) && tempObject != null && tempObject is DateTime)
				{
					DateTime dateAndTime = (DateTime)tempObject;

					OutingDateAndTime = dateAndTime.ToString("f", CultureInfo.CurrentCulture);
				}
				else
				{
					OutingDateAndTime = NoValue;
				}

				// Any non-null value is shown through ToString, whatever its type.
				if (m_outingProperties.TryGetValue(StandardOutingProperty.LocationName, out tempObject) && tempObject != null)
				{
					Location = tempObject.ToString();
				}
				else
				{
					Location = NoValue;
				}

				if (m_outingProperties.TryGetValue(StandardOutingProperty.DriverName, out tempObject) && tempObject != null)
				{
					Driver = tempObject.ToString();
				}
				else
				{
					Driver = NoValue;
				}

				// These checks read the properties assigned just above, so they must follow those
				// assignments. Placeholders are skipped and Driver is never included. With neither
				// part present the description is the empty string. Under a culture whose list
				// separator is ",", the result is "<date>,<location>" with no added space.
				List<String> components = new List<String>();

				if (String.IsNullOrEmpty(OutingDateAndTime) == false && OutingDateAndTime != NoValue)
				{
					components.Add(OutingDateAndTime);
				}
				if (String.IsNullOrEmpty(Location) == false && Location != NoValue)
				{
					components.Add(Location);
				}

				OutingDescription = String.Join(CultureInfo.CurrentUICulture.TextInfo.ListSeparator, components);
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when the current outing properties is about to terminate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_outingProperties_Terminating(object sender, EventArgs e)
		{
			// Unlike SetOutingProperties(null), this does not call UpdateOutingProperties, so the
			// displayed values remain as they were.
			if (m_outingProperties != null)
			{
				m_outingProperties.Terminating -= m_outingProperties_Terminating;
				m_outingProperties.PropertiesChanged -= m_outingProperties_PropertiesChanged;
				m_outingProperties = null;
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when the current track is set
		/// </summary>
		/// <param name="track"></param>
		///////////////////////////////////////////////////////////////////////////
		private void OnTrackSet(Track track)
		{
			// UnHookTrack also nulls m_track, so the old track's NameChanged is removed before the
			// new one is stored and hooked. TrackLength raises its own notification through its
			// setter; TrackName has none, so it is raised here.
			UnHookTrack();
			m_track = track;
			HookupTrack();
			UpdateTrackLength();
			RaisePropertyChanged(() => TrackName);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Updates the track length based on the current track and unit settings
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void UpdateTrackLength()
		{
			// Stays null when there is no track or after the unit manager has been released.
			// m_track.Length is treated as metres. For example, 5,891 m under Metric becomes 5.891
			// km, shown as "5.89" plus the unit abbreviation.
			String trackLength = null;

			if (m_track != null && m_unitSchemeManager != null)
			{
				Double distanceInMeters = m_track.Length;
				Unit trackLengthUnit;

				switch (m_unitSchemeManager.UnitScheme)
				{
					case UnitScheme.Metric:
						trackLengthUnit = Unit.Kilometre;
						break;
					// Both imperial schemes use miles. Any other UnitScheme value throws,
					// including from the event handlers that call this method, so a new enum
					// member needs a case here.
					case UnitScheme.ImperialOne:
					case UnitScheme.ImperialTwo:
						trackLengthUnit = Unit.Mile;
						break;
					default:
						throw new UnexpectedEnumValueException("m_unitSchemeManager.UnitScheme", (Int32)m_unitSchemeManager.UnitScheme, typeof(UnitScheme));
				}

				Double convertedValue = UnitsDatabase.Instance.Convert(distanceInMeters, Quantity.Length, Unit.Metre, trackLengthUnit);
				String abbr = UnitsDatabase.Instance.UnitAbbr(Quantity.Length, trackLengthUnit);

				trackLength = String.Format(CultureInfo.CurrentUICulture, "{0:0.00} {1}", convertedValue, abbr);
			}

			TrackLength = trackLength;
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when unit scheme has been changed
		/// </summary>
		/// <param name="sender">The UnitSchemeManager instance</param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_unitSchemeManager_UnitSchemeChanged(object sender, EventArgs e)
		{
			UpdateTrackLength();
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Hooks into the current track
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void HookupTrack()
		{
			if (m_track != null)
			{
				m_track.NameChanged += m_track_NameChanged;
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Unhooks from the current track
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private void UnHookTrack()
		{
			if (m_track != null)
			{
				m_track.NameChanged -= m_track_NameChanged;
				m_track = null;
			}
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when the current track's name has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void m_track_NameChanged(object sender, EventArgs e)
		{
			RaisePropertyChanged(() => TrackName);
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Called when track segment classifications have been changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///////////////////////////////////////////////////////////////////////////
		private void TrackMap_SegmentsChanged(object sender, EventArgs e)
		{
			RaisePropertyChanged(() => TrackMapPathGeometry);
		}

		private String m_outingDescription;
		private String m_outingDateAndTime;
		private String m_location;
		private String m_driver;
		private String m_duration;
		private String m_trackLength;
		private Track m_track;
		/// <summary>
		/// This is a localised placeholder text. UpdateOutingProperties compares against it to keep
		/// placeholders out of the description, so a real value equal to this text would be dropped
		/// as well.
		/// </summary>
		private static readonly String NoValue = Qualefen.Toolbox.Assets.ToolboxAssets.String_NoValue;
		private readonly IRegionManager m_regionManager;
		private readonly IUnityContainer m_container;
		private IComparisonTaskSource m_dataSource;
		private DataSelection m_dataSelection;
		private Outing m_outing;
		private OutingProperties m_outingProperties;
		private LapMarkers m_lapMarkers;
		private IUnitSchemeManager m_unitSchemeManager;
		private NavigateToTrackManagementUICommand m_navigateToTrackManagement;
	}
}
