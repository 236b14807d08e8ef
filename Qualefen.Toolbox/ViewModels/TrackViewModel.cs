/*
 * Presents one track manager entry for a list owned by a TracksViewModel, exposing the track's
 * length formatted in miles or kilometres, whether it is the parent's current track, whether it
 * can be renamed, and how far its first point lies from a recording location. Length and distance
 * are computed lazily and cached in nullable fields. Handlers subscribed in the constructor clear
 * these caches and raise property-changed notifications so bound views re-read the values. The
 * recording location is supplied from outside through InvalidateDistanceFromRecording and is kept
 * for later recomputation.
 */
namespace Qualefen.Toolbox.ViewModels
{
    using System;
    using System.Linq;
    using System.Resources;
    using Qualefen.Toolbox.Infrastructure;
    using Qualefen.Toolbox.Tracks;
    using Microsoft.Practices.Unity;
    using Microsoft.Maps.MapControl.WPF;
    using DordaVio;
    using System.Globalization;
    using Qualefen.Toolbox.Models;
    using System.Linq.Expressions;

    public class TrackViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        #region Fields

        private Microsoft.Practices.Unity.IUnityContainer m_container;
        private IUnitSchemeManager m_unitSchemeManager;
        private string m_lengthInDisplayUnits;
        private double? m_distanceFromRecording;
        /// <summary>
        /// Null until InvalidateDistanceFromRecording supplies a location; while null,
        /// DistanceFromRecording reports positive infinity.
        /// </summary>
        private MapLocationModel m_firstRecordingLocation;

        #endregion

        #region Constructor

        public TrackViewModel(
            Microsoft.Practices.Unity.IUnityContainer container,
            TracksViewModel tracksViewModel,
            TrackManagerEntry trackEntry)
        {
            // validation
            if (container == null) throw new ArgumentNullException("container");
            if (tracksViewModel == null) throw new ArgumentNullException("tracksModel");
            if (trackEntry == null) throw new ArgumentNullException("trackEntry");

            m_container = container;
            // The unit scheme manager is resolved once here, so a scheme change reaches this
            // instance only through the event subscribed below.
            m_unitSchemeManager = m_container.Resolve<IUnitSchemeManager>();
            m_unitSchemeManager.UnitSchemeChanged += unitSchemeManager_UnitSchemeChanged;

            Parent = tracksViewModel;
            TrackManagerEntry = trackEntry;

            Parent.Model.CurrentTrackChanged += Parent_Model_CurrentTrackChanged;
            TrackManagerEntry.StateChanged += TrackManagerEntry_StateChanged;
            TrackManagerEntry.TrackChanged += TrackManagerEntry_TrackChanged;
        }

        #endregion

        #region Properties

        // model
        public Qualefen.Toolbox.Tracks.TrackManagerEntry TrackManagerEntry { get; private set; }
        public string LengthInDisplayUnits
        {
            get
            {
                // A null cache means it needs rebuilding; the empty-string result is cached as
                // well, so it is rebuilt only after an invalidation.
                if (m_lengthInDisplayUnits == null)
                {
                    if (m_unitSchemeManager != null && TrackManagerEntry.Track != null)
                    {
                        double lengthMeters = TrackManagerEntry.Track.Length;
                        Unit defaultDistanceUnit;
                        switch (m_unitSchemeManager.UnitScheme)
                        {
                            case UnitScheme.US: defaultDistanceUnit = Unit.Mile; break;
                            case UnitScheme.Metric: defaultDistanceUnit = Unit.Kilometre; break;
                            // Any scheme other than US or Metric throws instead of picking a
                            // fallback unit.
                            default: throw new UnexpectedEnumValueException("unitSchemeManager.UnitScheme", (int)m_unitSchemeManager.UnitScheme, typeof(UnitScheme));
                        }
                        double lengthConvertedUnits = UnitsDatabase.Instance.Convert(lengthMeters, Quantity.Distance, Unit.Metre, defaultDistanceUnit);
                        string unitAbbreviation = UnitsDatabase.Instance.UnitAbbr(Quantity.Distance, defaultDistanceUnit);
                        // The value is rounded to two decimals, so a converted length of 3.14159
                        // prints as 3.14, followed by a space and the unit abbreviation.
                        m_lengthInDisplayUnits = string.Format(CultureInfo.CurrentUICulture, "{0:0.00} {1}", lengthConvertedUnits, unitAbbreviation);
                    }
                    else
                    {
                        m_lengthInDisplayUnits = string.Empty;
                    }
                }
                return m_lengthInDisplayUnits;
            }
        }
        /// <summary>
        /// The null check keeps a track-less entry from counting as current when the parent's
        /// current track is also null.
        /// </summary>
        public bool IsCurrent { get { return TrackManagerEntry.Track != null && TrackManagerEntry.Track == Parent.Model.CurrentTrack; } }
        /// <summary>
        /// Only loaded user tracks can be renamed, so this value changes on state changes and is
        /// re-raised there.
        /// </summary>
        public bool CanRenameTrack { get { return TrackManagerEntry.IsUserTrack && TrackManagerEntry.State == TrackManagerEntryState.Loaded; } }
        public double DistanceFromRecording
        {
            get
            {
                if (!m_distanceFromRecording.HasValue)
                {
                    if (TrackManagerEntry.State == TrackManagerEntryState.Loaded && m_firstRecordingLocation != null)
                    {
                        // The distance is measured to the first point of the first segment; a
                        // track with no segments is treated as infinitely far.
                        var firstTrackSegment = TrackManagerEntry.Track.Segments.FirstOrDefault();
                        if (firstTrackSegment != null)
                        {
                            var trackPoint = firstTrackSegment.Points.First();
                            // A missing altitude or heading is passed as 0.
                            MapLocationModel trackLocation = new MapLocationModel(0, 0, trackPoint.Latitude, trackPoint.Longitude, trackPoint.Altitude.HasValue ? trackPoint.Altitude.Value : 0, trackPoint.Heading.HasValue ? trackPoint.Heading.Value : 0);
                            m_distanceFromRecording = m_firstRecordingLocation.GetDistanceTo(trackLocation);
                        }
                        else
                        {
                            m_distanceFromRecording = double.PositiveInfinity;
                        }
                    }
                    else
                    {
                        // Returned without caching, so a later read recomputes once the entry is
                        // loaded and a recording location has been supplied.
                        return double.PositiveInfinity;
                    }
                }
                return m_distanceFromRecording.HasValue ? m_distanceFromRecording.GetValueOrDefault() : double.PositiveInfinity;
            }
        }

        // view model
        public TracksViewModel Parent { get; private set; }

        #endregion

        #region Event Handlers

        private void Parent_Model_CurrentTrackChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsCurrent);
        }

        private void TrackManagerEntry_StateChanged(object sender, EventArgs e)
        {
            // A state change can make the Track available, so the cached length, possibly an empty
            // string, is cleared.
            InvalidateLengthInDisplayUnits();

            RaisePropertyChanged(() => CanRenameTrack);
            // Only a notification is raised here: the distance cache is kept, while a previously
            // uncached infinity is recomputed on the next read.
            RaisePropertyChanged(() => DistanceFromRecording);
        }

        private void unitSchemeManager_UnitSchemeChanged(object sender, EventArgs e)
        {
            InvalidateLengthInDisplayUnits();
        }

        private void TrackManagerEntry_TrackChanged(object sender, EventArgs e)
        {
            InvalidateLengthInDisplayUnits();
            // Passing the stored location back resets the distance cache without changing the
            // reference point.
            InvalidateDistanceFromRecording(m_firstRecordingLocation);
        }

        #endregion

        #region Private

        private void InvalidateLengthInDisplayUnits()
        {
            m_lengthInDisplayUnits = null;
            // Raising the notification makes bound views read the property again, which rebuilds
            // the text in the current unit scheme.
            RaisePropertyChanged(() => LengthInDisplayUnits);
        }

        internal void InvalidateDistanceFromRecording(MapLocationModel firstRecordingLocation)
        {
            m_firstRecordingLocation = firstRecordingLocation;
            m_distanceFromRecording = null;
            RaisePropertyChanged(() => DistanceFromRecording);
        }

        #endregion
    }
}
