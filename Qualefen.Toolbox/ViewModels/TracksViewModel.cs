/*
 * Presents the track library as a filtered, sorted list of track view models, keeps a per-region
 * visibility list, and exposes commands to select, create, duplicate, import, export, edit and
 * remove tracks. The constructor subscribes to the track manager, the current-track model and two
 * map models. It then builds Tracks and Regions from the model, and each later change event from
 * those sources rebuilds or refreshes them. Filtering combines the official/user choice, hidden
 * regions kept in application settings, and a name filter. Sorting uses nested comparers that
 * always place available tracks ahead of the rest. Each dialog and the editor gets a new view
 * model when shown, and that view model is disposed when hidden.
 */
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Commands;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Properties;
using Qualefen.Toolbox.Tracks;
using Qualefen.UI.Comparers;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using DordaVio;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// Dispose unsubscribes from every model and map event and unhooks all track entries, so the
    /// models stop keeping this instance alive.
    /// </summary>
    public class TracksViewModel : NotificationObject, IDisposable
    {
        #region Fields

        /// <summary>
        /// Upper limit for the length of the local vector between a start/finish line's crossing of
        /// the route and the route's first point before ImportTrack shifts the line.
        /// </summary>
        private const double s_startFinishLineErrorTolerance = 0.1;
        /// <summary>
        /// Dispatcher of the thread that constructs the view model. Deferred settings saves and
        /// track-state refreshes are posted to it.
        /// </summary>
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Set while a refresh triggered by a track state change is queued, so a burst of
        /// StateChanged events posts only one dispatcher callback. Read and written only under
        /// m_updatingTrackCommandsLock.
        /// </summary>
        private bool m_updatingTrackCommands;
        private Object m_updatingTrackCommandsLock = new Object();
        /// <summary>
        /// Set while a settings save is queued on the dispatcher, so repeated HiddenRegions writes
        /// within one dispatcher turn cause a single Settings.Default.Save.
        /// </summary>
        private bool m_settingsSavePending;
        private IUnityContainer m_container;
        private ConfirmationDialogViewModel m_confirmationDialogViewModel;
        private ErrorDialogViewModel m_errorDialogViewModel;
        private TrackViewModel m_selectedTrack;
        private Visibility m_trackCreationDialogVisibility = Visibility.Collapsed;
        private TrackCreationDialogViewModel m_trackCreationDialogViewModel;
        private Visibility m_trackEditorVisibility = Visibility.Collapsed;
        private TrackEditorViewModel m_trackEditorViewModel;
        private Visibility m_trackExportToSDDialogVisibility = Visibility.Collapsed;
        private TrackExportToSDDialogViewModel m_trackExportToSDDialogViewModel;
        private TrackSortOrder m_sortOrder;
        private ListCollectionView m_tracksListCollectionView;
        private ICurrentMapModel m_currentMap;
        private IDatumMapModel m_datumMap;
        private string m_nameFilter;
        private TrackVisibility m_trackVisibility;
        private NavigateToUpdatesUICommand m_navigateToUpdates;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for any null argument. The dialogs are resolved from the
        /// container once and reused for every confirmation and error message.
        /// </summary>
        public TracksViewModel(IUnityContainer container, TracksModel model, ICurrentMapModel currentMap, IDatumMapModel datumMap)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            if (model == null)
                throw new ArgumentNullException("model");
            if (currentMap == null)
                throw new ArgumentNullException("currentMap");
            if (datumMap == null)
                throw new ArgumentNullException("datumMap");

            m_container = container;
            m_confirmationDialogViewModel = container.Resolve<ConfirmationDialogViewModel>();
            m_errorDialogViewModel = container.Resolve<ErrorDialogViewModel>();

            m_currentMap = currentMap;
            m_currentMap.SegmentsChanged += m_currentMap_SegmentsChanged;

            m_datumMap = datumMap;
            m_datumMap.SegmentsChanged += m_datumMap_SegmentsChanged;

            // The commands must exist before the model is hooked up and tracks are populated,
            // because setting SelectedTrack raises CanExecuteChanged on these commands.
            SetCurrentTrackCommand = new DelegateCommand(SetCurrentTrack, CanSetCurrentTrack);
            ClearCurrentTrackCommand = new DelegateCommand(ClearCurrentTrack, CanClearCurrentTrack);
            ShowTrackCreationDialogCommand = new DelegateCommand(ShowTrackCreationDialog, CanShowTrackCreationDialog);
            HideTrackCreationDialogCommand = new DelegateCommand(HideTrackCreationDialog, CanHideTrackCreationDialog);
            DuplicateTrackCommand = new DelegateCommand(DuplicateTrack, CanDuplicateTrack);
            ImportTrackCommand = new DelegateCommand(ImportTrack);
            ExportTrackCommand = new DelegateCommand(ExportTrack, CanExportTrack);
            ShowTrackExportToSDDialogCommand = new DelegateCommand(ShowTrackExportToSDDialog, CanShowTrackExportToSDDialog);
            HideTrackExportToSDDialogCommand = new DelegateCommand(HideTrackExportToSDDialog, CanHideTrackExportToSDDialog);
            ShowTrackEditorCommand = new DelegateCommand(ShowTrackEditor, CanShowTrackEditor);
            HideTrackEditorCommand = new DelegateCommand(HideTrackEditor, CanHideTrackEditor);
            RemoveTrackCommand = new DelegateCommand(RemoveTrack, CanRemoveTrack);

            Model = model;
            Model.TrackManager.RegionsChanged += Model_TrackManager_RegionsChanged;
            Model.TrackManager.TracksCollectionChanged += Model_TrackManager_TracksCollectionChanged;
            Model.CurrentTrackChanged += Model_CurrentTrackChanged;

            // The default collection view of Tracks is the one the UI binds to, so the filter and
            // custom sort set here apply to the displayed list. The initial sort is by distance
            // from the recording, which matches the default SortOrder value.
            Tracks = new ObservableCollection<TrackViewModel>();
            m_tracksListCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(Tracks);
            m_tracksListCollectionView.Filter = TrackPassesFilter;
            m_tracksListCollectionView.CustomSort = AscendingDistanceTrackComparer.Instance;

            // The region list is shown in ascending order of the regions' Name property.
            Regions = new ObservableCollection<TrackRegionViewModel>();
            var regionsView = (ListCollectionView)CollectionViewSource.GetDefaultView(Regions);
            regionsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            // The order matters here: UpdateRegions refreshes the tracks view, which must already
            // exist, and InvalidateDistancesFromRecording iterates Tracks, so PopulateTracks must
            // run first.
            UpdateRegions();
            PopulateTracks();
            InvalidateDistancesFromRecording();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each block clears the reference it has just unsubscribed from, so a second call finds
        /// nothing left to undo.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_currentMap != null)
                {
                    m_currentMap.SegmentsChanged -= m_currentMap_SegmentsChanged;
                    m_currentMap = null;
                }

                if (m_datumMap != null)
                {
                    m_datumMap.SegmentsChanged -= m_datumMap_SegmentsChanged;
                    m_datumMap = null;
                }

                if (Model != null)
                {
                    Model.CurrentTrackChanged -= Model_CurrentTrackChanged;
                    Model.TrackManager.RegionsChanged -= Model_TrackManager_RegionsChanged;
                    Model.TrackManager.TracksCollectionChanged -= Model_TrackManager_TracksCollectionChanged;
                    // Removes every view model and StateChanged subscription before Model is
                    // cleared, since UnhookTracks still reads SelectedTrack and Tracks.
                    UnhookTracks(Model.TrackManager.Tracks);
                    Model = null;
                }
            }
        }

        #endregion

        #region Properties

        public TracksModel Model { get; private set; }

        public ObservableCollection<TrackRegionViewModel> Regions { get; private set; }

        /// <summary>
        /// Returns true when no region is hidden and false when every region is hidden. It returns
        /// null when regions are mixed, and also returns true when there are no regions at all.
        /// </summary>
        public bool? AllRegionsVisible
        {
            get
            {
                if (Regions.Any(r => !r.Visible))
                {
                    if (Regions.Any(r => r.Visible))
                        return null;
                    else
                        return false;
                }
                else
                    return true;
            }
            set
            {
                // A null assignment toggles the current state. From true it becomes false, from
                // false it becomes true, and from null it becomes false because HasValue is then
                // false. Each region's Visible setter raises VisibleChanged, which rewrites
                // HiddenRegions once per region.
                if (value.HasValue == false)
                    value = AllRegionsVisible != true && AllRegionsVisible.HasValue;
                if (value != AllRegionsVisible)
                {
                    foreach (var r in Regions)
                        r.Visible = value.Value;
                    RaisePropertyChanged(() => AllRegionsVisible);
                }
            }
        }

        /// <summary>
        /// Alpha3 codes of hidden regions, stored as one semicolon-separated string in settings.
        /// For example, hiding two regions stores "AAA;BBB", and reading that value splits it back
        /// into two codes.
        /// </summary>
        private IEnumerable<String> HiddenRegions
        {
            get
            {
                return Settings.Default.HiddenTrackRegions.Split(';');
            }
            set
            {
                Settings.Default.HiddenTrackRegions = String.Join(";", value);

                // The setting is updated at once, but the save is deferred to the dispatcher.
                // Setting every region's visibility in a loop therefore writes the file only once,
                // after the loop finishes.
                if (!m_settingsSavePending)
                {
                    m_settingsSavePending = true;
                    m_dispatcher.InvokeAsync(() =>
                    {
                        m_settingsSavePending = false;
                        Settings.Default.Save();
                    });
                }
            }
        }

        public ObservableCollection<TrackViewModel> Tracks { get; private set; }

        public bool HaveCurrentTrack { get { return Model.CurrentTrack != null; } }

        /// <summary>
        /// A change swaps the view's CustomSort comparer through OnTrackSortingOptionChanged, which
        /// makes the view re-sort.
        /// </summary>
        public TrackSortOrder SortOrder
        {
            get { return m_sortOrder; }
            set
            {
                if (value != m_sortOrder)
                {
                    m_sortOrder = value;
                    RaisePropertyChanged(() => SortOrder);
                    OnTrackSortingOptionChanged();
                }
            }
        }

        /// <summary>
        /// Every command whose CanExecute depends on the selected track is re-evaluated when the
        /// selection changes.
        /// </summary>
        public TrackViewModel SelectedTrack
        {
            get
            {
                return m_selectedTrack;
            }
            set
            {
                if (value != m_selectedTrack)
                {
                    m_selectedTrack = value;
                    RaisePropertyChanged(() => SelectedTrack);
                    RaiseSelectedTrackCommandsCanExecuteChanged();
                }
            }
        }

        public TrackCreationDialogViewModel TrackCreationDialogViewModel
        {
            get { return m_trackCreationDialogViewModel; }
            private set
            {
                if (value != m_trackCreationDialogViewModel)
                {
                    m_trackCreationDialogViewModel = value;
                    RaisePropertyChanged(() => TrackCreationDialogViewModel);
                }
            }
        }

        /// <summary>
        /// Showing or hiding flips the CanExecute of the show and hide commands, because each
        /// command only applies in one of the two states.
        /// </summary>
        public Visibility TrackCreationDialogVisibility
        {
            get
            {
                return m_trackCreationDialogVisibility;
            }
            private set
            {
                if (value != m_trackCreationDialogVisibility)
                {
                    m_trackCreationDialogVisibility = value;
                    RaisePropertyChanged(() => TrackCreationDialogVisibility);
                    ShowTrackCreationDialogCommand.RaiseCanExecuteChanged();
                    HideTrackCreationDialogCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public TrackEditorViewModel TrackEditorViewModel
        {
            get { return m_trackEditorViewModel; }
            private set
            {
                if (value != m_trackEditorViewModel)
                {
                    m_trackEditorViewModel = value;
                    RaisePropertyChanged(() => TrackEditorViewModel);
                }
            }
        }

        /// <summary>
        /// TracksVisibility is derived from this value, so its change is raised here as well.
        /// </summary>
        public Visibility TrackEditorVisibility
        {
            get
            {
                return m_trackEditorVisibility;
            }
            private set
            {
                if (value != m_trackEditorVisibility)
                {
                    m_trackEditorVisibility = value;
                    RaisePropertyChanged(() => TrackEditorVisibility);
                    RaisePropertyChanged(() => TracksVisibility);
                    ShowTrackEditorCommand.RaiseCanExecuteChanged();
                    HideTrackEditorCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The track list is collapsed exactly while the editor is visible, so only one of the two
        /// is shown at a time.
        /// </summary>
        public Visibility TracksVisibility
        {
            get { return (TrackEditorVisibility != Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public TrackExportToSDDialogViewModel TrackExportToSDDialogViewModel
        {
            get { return m_trackExportToSDDialogViewModel; }
            private set
            {
                if (value != m_trackExportToSDDialogViewModel)
                {
                    m_trackExportToSDDialogViewModel = value;
                    RaisePropertyChanged(() => TrackExportToSDDialogViewModel);
                }
            }
        }

        public Visibility TrackExportToSDDialogVisibility
        {
            get
            {
                return m_trackExportToSDDialogVisibility;
            }
            private set
            {
                if (value != m_trackExportToSDDialogVisibility)
                {
                    m_trackExportToSDDialogVisibility = value;
                    RaisePropertyChanged(() => TrackExportToSDDialogVisibility);
                    ShowTrackExportToSDDialogCommand.RaiseCanExecuteChanged();
                    HideTrackExportToSDDialogCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Refreshing the view re-runs TrackPassesFilter on every track with the new text.
        /// </summary>
        public string NameFilter
        {
            get { return m_nameFilter; }
            set
            {
                if (value != m_nameFilter)
                {
                    m_nameFilter = value;
                    m_tracksListCollectionView.Refresh();
                }
            }
        }

        /// <summary>
        /// Refreshing the view re-applies the official/user part of TrackPassesFilter.
        /// </summary>
        public TrackVisibility TrackVisibility
        {
            get { return m_trackVisibility; }
            set
            {
                if (value != m_trackVisibility)
                {
                    m_trackVisibility = value;
                    m_tracksListCollectionView.Refresh();
                    RaisePropertyChanged(() => TrackVisibility);
                }
            }
        }

        /// <summary>
        /// A track passes only if all three tests pass. Its kind must match TrackVisibility. Its
        /// region must be unknown or not hidden. It must also match the name filter, and an empty
        /// filter accepts every name.
        /// </summary>
        private bool TrackPassesFilter(object value)
        {
            var result = false;
            var track = ((TrackViewModel)value).TrackManagerEntry;
            if (TrackVisibility == TrackVisibility.All ||
                !track.IsUserTrack && TrackVisibility == TrackVisibility.Official ||
                track.IsUserTrack && TrackVisibility == TrackVisibility.User)
            {
                if (track.GeographicalInfo == null || !HiddenRegions.Contains(track.GeographicalInfo.Alpha3Code))
                {
                    if (String.IsNullOrEmpty(NameFilter))
                        result = true;
                    else
                    {
                        // The track name is cut to the filter's length before comparing, so the
                        // filter is matched against the start of the name. For example, the filter
                        // "mon" and the name "Monza" compare "Mon" with "mon", which gives a
                        // case-insensitive distance of 0.
                        var namePrefix = track.Name;
                        if (namePrefix.Length > NameFilter.Length)
                            namePrefix = namePrefix.Substring(0, NameFilter.Length);
                        var levenshteinDistance = LevenshteinDistance.CalculateIgnoreCase(namePrefix, NameFilter);
                        result = levenshteinDistance <= 50;
                    }
                }
            }
            return result;
        }

        public bool HideOfficialTracks { get { return Model.TrackManager.HideOfficialTracks; } }

        public bool AnyTracksAvailable { get { return Tracks.Any(); } }

        /// <summary>
        /// Official tracks count as available only when the track manager reports an official
        /// library version.
        /// </summary>
        public bool AnyOfficialTracksAvailable { get { return Model.TrackManager.OfficialTrackLibraryVersion != null; } }

        /// <summary>
        /// A map counts as valid only when it still exists and has at least one segment.
        /// InvalidateDistancesFromRecording uses this to choose between the two maps.
        /// </summary>
        private bool CurrentMapValid { get { return (m_currentMap != null && m_currentMap.Segments.Any()); } }

        private bool DatumMapValid { get { return (m_datumMap != null && m_datumMap.Segments.Any()); } }

        /// <summary>
        /// Stored directly in the application settings. A change notification is raised only when
        /// the stored value actually changes.
        /// </summary>
        public TrackTileSize TileSize
        {
            get { return Settings.Default.TrackTileSize; }
            set
            {
                if (Settings.Default.TrackTileSize != value)
                {
                    Settings.Default.TrackTileSize = value;
                    RaisePropertyChanged(() => TileSize);
                }
            }
        }

        #endregion

        #region Commands

        #region SetCurrentTrack

        public DelegateCommand SetCurrentTrackCommand { get; private set; }

        /// <summary>
        /// Only a track whose entry is in the Available state can become the current track. The
        /// same test gates duplicating, exporting, exporting to SD and editing.
        /// </summary>
        private bool CanSetCurrentTrack()
        {
            return SelectedTrack != null &&
                SelectedTrack.TrackManagerEntry.State == TrackManagerEntryState.Available;
        }

        /// <summary>
        /// The CanExecute test is repeated because Execute can be invoked without it being checked
        /// first.
        /// </summary>
        private void SetCurrentTrack()
        {
            if (CanSetCurrentTrack())
                Model.CurrentTrack = SelectedTrack.TrackManagerEntry.Track;
        }

        #endregion

        #region ClearCurrentTrack

        public DelegateCommand ClearCurrentTrackCommand { get; private set; }

        private bool CanClearCurrentTrack()
        {
            return HaveCurrentTrack;
        }

        private void ClearCurrentTrack()
        {
            if (CanClearCurrentTrack())
                Model.CurrentTrack = null;
        }

        #endregion

        /// <summary>
        /// Called when either the selection or the model's current track changes, since the set
        /// command depends on the first and the clear command on the second.
        /// </summary>
        private void RaiseCurrentTrackCommandsCanExecuteChanged()
        {
            SetCurrentTrackCommand.RaiseCanExecuteChanged();
            ClearCurrentTrackCommand.RaiseCanExecuteChanged();
        }

        #region ShowTrackCreationDialog

        public DelegateCommand ShowTrackCreationDialogCommand { get; private set; }

        private bool CanShowTrackCreationDialog()
        {
            return TrackCreationDialogVisibility != Visibility.Visible;
        }

        /// <summary>
        /// Each time the dialog is shown, it gets a new view model that is given the container and
        /// this view model.
        /// </summary>
        private void ShowTrackCreationDialog()
        {
            if (CanShowTrackCreationDialog())
            {
                TrackCreationDialogViewModel = new TrackCreationDialogViewModel(m_container, this);
                TrackCreationDialogVisibility = Visibility.Visible;
            }
        }

        #endregion

        #region HideTrackCreationDialog

        public DelegateCommand HideTrackCreationDialogCommand { get; private set; }

        private bool CanHideTrackCreationDialog()
        {
            return TrackCreationDialogVisibility == Visibility.Visible;
        }

        /// <summary>
        /// The view is collapsed before the view model it binds to is disposed and cleared.
        /// </summary>
        private void HideTrackCreationDialog()
        {
            if (CanHideTrackCreationDialog())
            {
                TrackCreationDialogVisibility = Visibility.Collapsed;
                TrackCreationDialogViewModel.Dispose();
                TrackCreationDialogViewModel = null;
            }
        }

        #endregion

        #region ShowTrackExportToSDDialog

        public DelegateCommand ShowTrackExportToSDDialogCommand { get; private set; }

        /// <summary>
        /// Export to SD needs an available selected track and a dialog that is not already open.
        /// The track is handed to the dialog's view model when the dialog is shown.
        /// </summary>
        private bool CanShowTrackExportToSDDialog()
        {
            return SelectedTrack != null &&
                SelectedTrack.TrackManagerEntry.State == TrackManagerEntryState.Available &&
                TrackExportToSDDialogVisibility != Visibility.Visible;
        }

        private void ShowTrackExportToSDDialog()
        {
            if (CanShowTrackExportToSDDialog())
            {
                TrackExportToSDDialogViewModel = new TrackExportToSDDialogViewModel(m_container, this, SelectedTrack.TrackManagerEntry.Track);
                TrackExportToSDDialogVisibility = Visibility.Visible;
            }
        }

        #endregion

        #region HideTrackExportToSDDialog

        public DelegateCommand HideTrackExportToSDDialogCommand { get; private set; }

        private bool CanHideTrackExportToSDDialog()
        {
            return TrackExportToSDDialogVisibility == Visibility.Visible;
        }

        private void HideTrackExportToSDDialog()
        {
            if (CanHideTrackExportToSDDialog())
            {
                TrackExportToSDDialogVisibility = Visibility.Collapsed;
                TrackExportToSDDialogViewModel.Dispose();
                TrackExportToSDDialogViewModel = null;
            }
        }

        #endregion

        #region DuplicateTrack

        public DelegateCommand DuplicateTrackCommand { get; private set; }

        private bool CanDuplicateTrack()
        {
            return SelectedTrack != null && SelectedTrack.TrackManagerEntry.State == TrackManagerEntryState.Available;
        }

        /// <summary>
        /// The copy gets the NameFormat_Copy name built from the source name. If that name already
        /// exists among the user-library root entries, compared case-insensitively, a numbered
        /// variant is generated from the taken names instead.
        /// </summary>
        private void DuplicateTrack()
        {
            if (CanDuplicateTrack())
            {
                // Only entries in the root of the user library are taken into account when
                // checking for name clashes.
                var existingNames = Tracks.Where(t => t.TrackManagerEntry.IsInRootOfUserLibrary).Select(t => t.TrackManagerEntry.Name);
                var trackCopy = SelectedTrack.TrackManagerEntry.Track.Clone();
                var name = String.Format(CultureInfo.CurrentCulture, Resources.NameFormat_Copy, SelectedTrack.TrackManagerEntry.Name);
                if (existingNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                    name = NumberedNameGenerator.Generate(name, existingNames);
                String error = null;
                try
                {
                    // AddTrack reports failures through error. File-access and I/O exceptions are
                    // turned into error messages as well, so both kinds of failure reach the error
                    // dialog the same way.
                    Model.TrackManager.AddTrack(name, trackCopy, out error);
                }
                catch (UnauthorizedAccessException ex)
                {
                    error = ex.Message;
                }
                catch (IOException ex)
                {
                    error = ex.Message;
                }
                // Assigned on every path, and null when no step reported an error.
                m_errorDialogViewModel.ErrorMessage = error;
            }
        }

        #endregion

        #region ImportTrack

        /// <summary>
        /// Falls back to the Documents folder when the stored path is empty or no longer exists.
        /// Because the setter compares against this resolved value, picking the Documents folder
        /// while the setting is empty saves nothing.
        /// </summary>
        private String TrackImportExportDirectory
        {
            get
            {
                var directoryPath = Settings.Default.TrackImportExportDirectory;
                if (String.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
                    directoryPath = Folders.GetKnownFolderPath(KnownFolder.Documents);
                else
                    directoryPath = Settings.Default.TrackImportExportDirectory;
                return directoryPath;
            }
            set
            {
                if (value != TrackImportExportDirectory)
                {
                    Settings.Default.TrackImportExportDirectory = value;
                    Settings.Default.Save();
                }
            }
        }

        public DelegateCommand ImportTrackCommand { get; private set; }

        /// <summary>
        /// Parses the chosen GPX file, checks its lap markers, and adds it to the user library
        /// under a free name. A track needs either exactly one start/finish line that crosses the
        /// route, or exactly one start line and exactly one finish line. Each other case sets a
        /// specific error message.
        /// </summary>
        private void ImportTrack()
        {
            var dialog = new OpenFileDialog { Title = Resources.Title_Import, Filter = GpxTrack.FileFilter, RestoreDirectory = false, InitialDirectory = TrackImportExportDirectory };
            if (dialog.ShowDialog() == true)
            {
                // The folder is remembered as soon as a file is chosen, even if parsing then
                // fails.
                TrackImportExportDirectory = Path.GetDirectoryName(dialog.FileName);

                Track track = null;
                String error = null;
                try
                {
                    using (var stream = File.OpenRead(dialog.FileName))
                        track = GpxTrack.Parse(stream);
                }
                catch (UnauthorizedAccessException ex)
                {
                    error = ex.Message;
                }
                catch (IOException ex)
                {
                    error = ex.Message;
                }
                // The track stays null when opening or parsing threw one of the caught exceptions,
                // and in that case error already holds the message.
                if (track != null)
                {
                    var startFinishMarkers = track.Markers.Where(marker => marker.Type == TrackMarkerType.StartFinish).ToList();
                    if (startFinishMarkers.Any())
                    {
                        // A single start/finish line must cross the route. If it does not, the
                        // import fails with the intersection error. Two or more start/finish lines
                        // fail with their own error.
                        if (startFinishMarkers.Count() == 1)
                        {
                            var startFinishMarker = startFinishMarkers.Single();
                            // Intersects the marker's start-to-end line with the track segments
                            // using the coordinates of both ends.
                            var startFinishIntersectionPoint = TrackIntersectionPoint.CalculateIntersection(
                                track.Segments, startFinishMarker.Start.Latitude, startFinishMarker.Start.Longitude, startFinishMarker.End.Latitude, startFinishMarker.End.Longitude);
                            if (startFinishIntersectionPoint != null)
                            {
                                // The route's first point is compared with the crossing point.
                                // When the local vector between them is longer than the tolerance,
                                // both ends of the marker are shifted by the GPS vector that the
                                // crossing point computes toward that route point.
                                var startFinishMarkerRouteStartPoint = track.Segments.First().Points.First();
                                var trackPointShift = startFinishIntersectionPoint.GetLocalVector(startFinishMarkerRouteStartPoint);
                                if (trackPointShift.Length > s_startFinishLineErrorTolerance)
                                {
                                    trackPointShift = startFinishIntersectionPoint.GetGpsVector(startFinishMarkerRouteStartPoint);
                                    startFinishMarker.Start.Shift(trackPointShift);
                                    startFinishMarker.End.Shift(trackPointShift);
                                }
                                // Called only on the start/finish path. The separate
                                // start-and-finish path adds the track without it.
                                track.AutoClose();
                                // Characters not allowed in file names are replaced by '_', as in the SD export.
                                var name = TrackExportToSDDialogViewModel.ToValidFileName(track.Name);
                                var existingNames = Tracks.Where(t => t.TrackManagerEntry.IsInRootOfUserLibrary).Select(t => t.TrackManagerEntry.Name);
                                if (existingNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                                    name = NumberedNameGenerator.Generate(name, existingNames);
                                Model.TrackManager.AddTrack(name, track, out error);
                            }
                            else
                                error = Resources.Error_IncorrectNumberOfStartFinishLineIntersections;
                        }
                        else
                            error = Resources.Error_TooManyStartFinishLines;
                    }
                    else
                    {
                        // Without a start/finish line, a track needs exactly one start marker and
                        // then exactly one finish marker. The first test that fails decides which
                        // error is shown.
                        var startMarkers = track.Markers.Where(marker => marker.Type == TrackMarkerType.Start).ToList();
                        if (!startMarkers.Any())
                            error = Resources.Error_NoStartOrStartFinishLines;
                        else if (startMarkers.Count() != 1)
                            error = Resources.Error_TooManyStartLines;
                        else
                        {
                            var finishMarkers = track.Markers.Where(marker => marker.Type == TrackMarkerType.Finish).ToList();
                            if (!finishMarkers.Any())
                                error = Resources.Error_NoFinishLine;
                            else if (finishMarkers.Count() != 1)
                                error = Resources.Error_TooManyFinishLines;
                            else
                            {
                                // Characters not allowed in file names are replaced by '_', as in the SD export.
                                var name = TrackExportToSDDialogViewModel.ToValidFileName(track.Name);
                                var existingNames = Tracks.Where(t => t.TrackManagerEntry.IsInRootOfUserLibrary).Select(t => t.TrackManagerEntry.Name);
                                if (existingNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                                    name = NumberedNameGenerator.Generate(name, existingNames);
                                Model.TrackManager.AddTrack(name, track, out error);
                            }
                        }
                    }
                }
                // Stays null when the import succeeded and AddTrack reported nothing.
                m_errorDialogViewModel.ErrorMessage = error;
            }
        }

        #endregion

        #region ExportTrack

        public DelegateCommand ExportTrackCommand { get; private set; }

        private bool CanExportTrack()
        {
            return SelectedTrack != null && SelectedTrack.TrackManagerEntry.State == TrackManagerEntryState.Available;
        }

        /// <summary>
        /// Writes the selected track as GPX to the chosen file and remembers the chosen folder for
        /// the next import or export.
        /// </summary>
        private void ExportTrack()
        {
            var track = SelectedTrack.TrackManagerEntry.Track;
            var dialog = new SaveFileDialog
            {
                Title = Resources.Title_Export,
                Filter = GpxTrack.FileFilter,
                FileName = track.Name,
                RestoreDirectory = false,
                CreatePrompt = false,
                OverwritePrompt = true,
                InitialDirectory = TrackImportExportDirectory
            };
            if (dialog.ShowDialog() == true)
            {
                TrackImportExportDirectory = Path.GetDirectoryName(dialog.FileName);

                String error = null;
                try
                {
                    // An existing file is deleted first because File.OpenWrite does not truncate.
                    // Writing a shorter GPX over a longer file would otherwise leave old bytes at
                    // the end.
                    if (File.Exists(dialog.FileName))
                        File.Delete(dialog.FileName);
                    using (var stream = File.OpenWrite(dialog.FileName))
                        GpxTrack.Save(track, stream);
                }
                catch (UnauthorizedAccessException ex)
                {
                    error = ex.Message;
                }
                catch (IOException ex)
                {
                    error = ex.Message;
                }
                m_errorDialogViewModel.ErrorMessage = error;
            }
        }

        #endregion

        #region ShowTrackEditor

        public DelegateCommand ShowTrackEditorCommand { get; private set; }

        /// <summary>
        /// Only user tracks can be edited, and only when they are available and no editor is
        /// already open.
        /// </summary>
        private bool CanShowTrackEditor()
        {
            return TrackEditorVisibility != Visibility.Visible &&
                SelectedTrack != null &&
                SelectedTrack.TrackManagerEntry.IsUserTrack &&
                SelectedTrack.TrackManagerEntry.State == TrackManagerEntryState.Available;
        }

        private void ShowTrackEditor()
        {
            if (CanShowTrackEditor())
            {
                TrackEditorViewModel = new TrackEditorViewModel(m_container, this);
                TrackEditorVisibility = Visibility.Visible;
            }
        }

        #endregion

        #region HideTrackEditor

        public DelegateCommand HideTrackEditorCommand { get; private set; }

        private bool CanHideTrackEditor()
        {
            return TrackEditorVisibility == Visibility.Visible;
        }

        private void HideTrackEditor()
        {
            if (CanHideTrackEditor())
            {
                TrackEditorVisibility = Visibility.Collapsed;
                TrackEditorViewModel.Dispose();
                TrackEditorViewModel = null;
            }
        }

        #endregion

        #region RemoveTrack

        public DelegateCommand RemoveTrackCommand { get; private set; }

        private bool CanRemoveTrack()
        {
            // Removal needs only a selected user track, whatever its state.
            return SelectedTrack != null && SelectedTrack.TrackManagerEntry.IsUserTrack;
        }

        /// <summary>
        /// The removal runs only once the user confirms, and it reads SelectedTrack at that moment
        /// rather than when the command was invoked. A false return from the model puts its error
        /// text into the error dialog.
        /// </summary>
        private void RemoveTrack()
        {
            m_confirmationDialogViewModel.ConfirmOperation(Resources.Title_ConfirmRemoveTrack, Resources.Caption_ConfirmRemoveTrack, Resources.ConfirmButton_Remove,
                () =>
                {
                    String error = null;
                    if (!Model.RemoveTrack(SelectedTrack.TrackManagerEntry, out error))
                        m_errorDialogViewModel.ErrorMessage = error;
                });
        }

        #endregion

        #region RaiseSelectedTrackCommandsCanExecuteChanged

        /// <summary>
        /// Re-evaluates every command whose CanExecute reads SelectedTrack or its entry state. It
        /// runs on selection changes, region changes and deferred track state changes.
        /// </summary>
        private void RaiseSelectedTrackCommandsCanExecuteChanged()
        {
            RaiseCurrentTrackCommandsCanExecuteChanged();
            DuplicateTrackCommand.RaiseCanExecuteChanged();
            ExportTrackCommand.RaiseCanExecuteChanged();
            ShowTrackExportToSDDialogCommand.RaiseCanExecuteChanged();
            ShowTrackEditorCommand.RaiseCanExecuteChanged();
            RemoveTrackCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region NavigateToUpdates

        /// <summary>
        /// Resolved from the container on first access and cached for every later access.
        /// </summary>
        public NavigateToUpdatesUICommand NavigateToUpdatesCommand
        {
            get
            {
                if (m_navigateToUpdates == null)
                    m_navigateToUpdates = m_container.Resolve<NavigateToUpdatesUICommand>();

                return m_navigateToUpdates;
            }
        }

        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// Region changes rebuild the region list and re-run the filter, and command states are
        /// re-checked afterwards.
        /// </summary>
        private void Model_TrackManager_RegionsChanged(object sender, EventArgs e)
        {
            UpdateRegions();
            RaiseSelectedTrackCommandsCanExecuteChanged();
        }

        /// <summary>
        /// Rebuilds Regions from the track manager, setting each region as visible unless its
        /// Alpha3 code is in the saved hidden list. The tracks view is then refreshed so the region
        /// filter applies, and the tri-state AllRegionsVisible is re-raised.
        /// </summary>
        private void UpdateRegions()
        {
            var hiddenRegions = HiddenRegions;

            Regions.Clear();
            foreach (var region in Model.TrackManager.Regions)
            {
                var regionViewModel = new TrackRegionViewModel(region, !hiddenRegions.Contains(region.Alpha3Code));
                regionViewModel.VisibleChanged += regionViewModel_VisibleChanged;
                Regions.Add(regionViewModel);
            }
            m_tracksListCollectionView.Refresh();
            RaisePropertyChanged(() => AllRegionsVisible);
        }

        /// <summary>
        /// Saves the codes of every region that is now hidden, not just the one that changed, and
        /// re-filters the tracks.
        /// </summary>
        private void regionViewModel_VisibleChanged(object sender, EventArgs e)
        {
            HiddenRegions = Regions.Where(r => !r.Visible).Select(r => r.Region.Alpha3Code);
            m_tracksListCollectionView.Refresh();
            RaisePropertyChanged(() => AllRegionsVisible);
        }

        /// <summary>
        /// Mirrors changes to the track manager's entries onto Tracks. Add and Remove create or
        /// drop view models together with their StateChanged subscriptions, Replace does both, and
        /// Reset clears the list.
        /// </summary>
        private void Model_TrackManager_TracksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    HookupTracks(e.NewItems.Cast<TrackManagerEntry>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    UnhookTracks(e.OldItems.Cast<TrackManagerEntry>());
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Tracks.Clear();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    UnhookTracks(e.OldItems.Cast<TrackManagerEntry>());
                    HookupTracks(e.NewItems.Cast<TrackManagerEntry>());
                    break;
                // Actions not handled above, such as Move, throw.
                default:
                    throw new UnexpectedEnumValueException("e.Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
            }
            // Without an official library, TrackVisibility is reset to All, so the official/user
            // choice is not left in effect.
            if (!AnyOfficialTracksAvailable)
                TrackVisibility = TrackVisibility.All;
            RaisePropertyChanged(() => AnyTracksAvailable);
            RaisePropertyChanged(() => AnyOfficialTracksAvailable);
        }

        private void Model_CurrentTrackChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => HaveCurrentTrack);
            RaiseCurrentTrackCommandsCanExecuteChanged();
        }

        /// <summary>
        /// Creates a view model for each entry that exists at construction.
        /// </summary>
        private void PopulateTracks()
        {
            HookupTracks(Model.TrackManager.Tracks);
            // HookupTracks selected the last track. The first one is written to the field here
            // instead, so no change notification is raised.
            m_selectedTrack = Tracks.FirstOrDefault();
            if (!AnyOfficialTracksAvailable)
                TrackVisibility = TrackVisibility.All;
        }

        /// <summary>
        /// Removes the view models of the given entries and drops their StateChanged subscriptions.
        /// If the selected track was among those removed, the first remaining available track is
        /// selected instead, or none if there is no available track.
        /// </summary>
        private void UnhookTracks(IEnumerable<TrackManagerEntry> tracks)
        {
            var deletedTrack = SelectedTrack;
            foreach (var trackEntry in tracks)
            {
                trackEntry.StateChanged -= trackEntry_StateChanged;
                var trackViewModel = Tracks.FirstOrDefault(t => t.TrackManagerEntry == trackEntry);
                if (trackViewModel != null)
                {
                    var viewModel = Tracks.Single(vm => vm.TrackManagerEntry == trackEntry);
                    Tracks.Remove(viewModel);
                    if (viewModel == deletedTrack)
                        deletedTrack = null;
                }
            }
            // deletedTrack is null either because the selection was removed above or because
            // nothing was selected to begin with. In both cases a new selection is chosen.
            if (deletedTrack == null)
                SelectedTrack = Tracks.FirstOrDefault(t => t.TrackManagerEntry.State == TrackManagerEntryState.Available);
        }

        /// <summary>
        /// Appends one view model per entry and subscribes to its state changes. The last item in
        /// Tracks then becomes the selection, so a newly added track is selected.
        /// </summary>
        private void HookupTracks(IEnumerable<TrackManagerEntry> tracks)
        {
            foreach (var trackEntry in tracks)
            {
                Tracks.Add(new TrackViewModel(m_container, this, trackEntry));
                trackEntry.StateChanged += trackEntry_StateChanged;
            }
            SelectedTrack = Tracks.LastOrDefault();
        }

        /// <summary>
        /// State changes are coalesced. The first event posts a dispatcher callback, and later
        /// events are ignored until that callback clears the flag. The callback then re-checks
        /// command states and refreshes the view, since both filtering and sorting depend on entry
        /// state.
        /// </summary>
        private void trackEntry_StateChanged(object sender, EventArgs e)
        {
            lock (m_updatingTrackCommandsLock)
            {
                if (!m_updatingTrackCommands)
                {
                    m_updatingTrackCommands = true;
                    m_dispatcher.InvokeAsync(() =>
                    {
                        lock (m_updatingTrackCommandsLock)
                        {
                            m_updatingTrackCommands = false;
                            RaiseSelectedTrackCommandsCanExecuteChanged();
                            m_tracksListCollectionView.Refresh();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Maps each sort order to its comparer. Setting CustomSort makes the view re-sort, and an
        /// unknown enum value throws.
        /// </summary>
        private void OnTrackSortingOptionChanged()
        {
            switch (SortOrder)
            {
                case TrackSortOrder.DistanceFromRecordingAscending:
                    m_tracksListCollectionView.CustomSort = AscendingDistanceTrackComparer.Instance;
                    break;
                case TrackSortOrder.NameAscending:
                    m_tracksListCollectionView.CustomSort = AscendingNameTrackComparer.Instance;
                    break;
                case TrackSortOrder.NameDescending:
                    m_tracksListCollectionView.CustomSort = DescendingNameTrackComparer.Instance;
                    break;
                default:
                    throw new UnexpectedEnumValueException("SortOrder", (int)SortOrder, typeof(TrackSortOrder));
            }
        }

        /// <summary>
        /// The current map only supplies the reference location while the datum map has no
        /// segments, so its changes are ignored otherwise.
        /// </summary>
        private void m_currentMap_SegmentsChanged(object sender, EventArgs e)
        {
            if (!DatumMapValid)
                InvalidateDistancesFromRecording();
        }

        private void m_datumMap_SegmentsChanged(object sender, EventArgs e)
        {
            InvalidateDistancesFromRecording();
        }

        #endregion

        #region Misc

        /// <summary>
        /// Chooses the reference map in this order: the datum map if it has segments, otherwise the
        /// current map if it has segments, otherwise none. The first location of that map, or null,
        /// is passed to every track, and the view is refreshed so that distance sorting uses the
        /// new values.
        /// </summary>
        private void InvalidateDistancesFromRecording()
        {
            MapLocationModel mapLocation = null;
            var map = !DatumMapValid ? (CurrentMapValid ? (IMapModel)m_currentMap : null) : m_datumMap;
            if (map != null)
                mapLocation = map.Locations.FirstOrDefault();
            foreach (var track in Tracks)
                track.InvalidateDistanceFromRecording(mapLocation);
            m_tracksListCollectionView.Refresh();
        }

        #endregion

        #region Comparers

        /// <summary>
        /// Base comparer for the tracks view. Available tracks always sort before unavailable ones.
        /// Two unavailable tracks are ordered by natural name order, and two available tracks are
        /// ordered by the subclass's OnCompare.
        /// </summary>
        private abstract class TrackComparer : IComparer
        {
            protected abstract int OnCompare(TrackViewModel a, TrackViewModel b);

            public int Compare(object x, object y)
            {
                var a = (TrackViewModel)x;
                var b = (TrackViewModel)y;
                int result;
                // For example, if a is available and b is not, the result is -1 whatever the sort
                // order, so a descending name sort still keeps the available tracks at the top.
                if (a.TrackManagerEntry.State == TrackManagerEntryState.Available && b.TrackManagerEntry.State == TrackManagerEntryState.Available)
                    result = OnCompare(a, b);
                else if (a.TrackManagerEntry.State == TrackManagerEntryState.Available)
                    result = -1;
                else if (b.TrackManagerEntry.State == TrackManagerEntryState.Available)
                    result = +1;
                else
                    result = NaturalStringComparer.Instance.Compare(a.TrackManagerEntry.Name, b.TrackManagerEntry.Name);
                return result;
            }
        }

        private class AscendingNameTrackComparer : TrackComparer
        {
            public static readonly AscendingNameTrackComparer Instance = new AscendingNameTrackComparer();

            protected override int OnCompare(TrackViewModel a, TrackViewModel b)
            {
                return NaturalStringComparer.Instance.Compare(a.TrackManagerEntry.Name, b.TrackManagerEntry.Name);
            }
        }

        private class DescendingNameTrackComparer : TrackComparer
        {
            public static readonly DescendingNameTrackComparer Instance = new DescendingNameTrackComparer();

            /// <summary>
            /// The arguments are swapped to reverse the natural name order.
            /// </summary>
            protected override int OnCompare(TrackViewModel a, TrackViewModel b)
            {
                return NaturalStringComparer.Instance.Compare(b.TrackManagerEntry.Name, a.TrackManagerEntry.Name);
            }
        }

        private class AscendingDistanceTrackComparer : TrackComparer
        {
            public static readonly AscendingDistanceTrackComparer Instance = new AscendingDistanceTrackComparer();

            /// <summary>
            /// Compares the distances from the recording with Comparer.Default. Equal distances
            /// fall back to ascending natural name order, so tracks at the same distance keep a
            /// stable, readable order.
            /// </summary>
            protected override int OnCompare(TrackViewModel a, TrackViewModel b)
            {
                var result = Comparer.Default.Compare(a.DistanceFromRecording, b.DistanceFromRecording);
                if (result == 0)
                    result = NaturalStringComparer.Instance.Compare(a.TrackManagerEntry.Name, b.TrackManagerEntry.Name);
                return result;
            }
        }

        #endregion
    }
}
