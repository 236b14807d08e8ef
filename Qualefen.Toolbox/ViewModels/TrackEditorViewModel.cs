/*
 * Edits a clone of the track selected in a TracksViewModel: its name, its length, its direction,
 * its segments and its markers. Changes go into Track and are saved through the TrackManager.
 * Edits made on Track are followed by TrackMap.RevertSegments or RevertMarkers, so the map's lists
 * are read back from it. Edits made on the map are copied the other way with ToTrackSegments or
 * ToTrackMarkers. Any change sets IsSaveRequired, which enables the save commands. While it is
 * set, closing the main window or ending the session first asks about unsaved changes. Validation
 * errors are kept per property through INotifyDataErrorInfo and block saving, and Dispose removes
 * every event subscription made here.
 */
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Commands;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Properties;
using Qualefen.Toolbox.Tracks;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;
using DordaVio;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Qualefen.Toolbox.ViewModels
{
    public class TrackEditorViewModel : NotificationObject, INotifyDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Requires tracksViewModel.SelectedTrack to be set, and the selected track to have at
        /// least one segment, because the first segment is selected at once.
        /// </summary>
        public TrackEditorViewModel(IUnityContainer container, TracksViewModel tracksViewModel)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (tracksViewModel == null)
            {
                throw new ArgumentNullException("tracksViewModel");
            }

            m_container = container;
            m_confirmationDialogViewModel = container.Resolve<ConfirmationDialogViewModel>();
            m_errorDialogViewModel = container.Resolve<ErrorDialogViewModel>();
            m_trackManager = container.Resolve<TrackManager>();
            m_unitSchemeManager = m_container.Resolve<IUnitSchemeManager>();
            m_unitSchemeManager.UnitSchemeChanged += new EventHandler(unitSchemeManager_UnitSchemeChanged);
            // Sets m_lengthDisplayUnit from the current unit scheme, which the length properties
            // need before they are read.
            UpdateLengthInDisplayUnits();
            m_tracksViewModel = tracksViewModel;
            // Works on a clone, so the entry held by the track manager keeps its track until
            // PerformSave adds the edited one.
            Track = m_tracksViewModel.SelectedTrack.TrackManagerEntry.Track.Clone();
            // Assigns the field rather than Name, so no validation runs and IsSaveRequired stays
            // false for a freshly opened track.
            m_name = Track.Name;
            TrackMap = new TrackMapModel(null) { Track = Track };
            // Starts with exactly one selected segment, which is the state the split, merge, grow
            // and shrink commands need.
            TrackMap.SelectRange(TrackMap.Segments.First(), TrackMap.Segments.First());
            TrackMap.SegmentsChanged += new EventHandler(TrackMap_SegmentsChanged);
            TrackMap.SelectedSegmentsChanged += new EventHandler(TrackMap_SelectedSegmentsChanged);
            // Subscribes to each current segment's name and type changes and records them in
            // m_segments so they can be removed later.
            HookupSegments();
            // The commands are created last; IsSaveRequired's setter calls RaiseCanExecuteChanged
            // on SaveCommand, so nothing earlier in the constructor may set that flag.
            SplitCommand = new DelegateCommand(Split, CanSplit);
            MergeCommand = new DelegateCommand(Merge, CanMerge);
            GrowCommand = new DelegateCommand(Grow, CanGrow);
            ShrinkCommand = new DelegateCommand(Shrink, CanShrink);
            SaveCommand = new DelegateCommand(() => Save(closeOnSave: false), CanSave);
            SaveAndCloseCommand = new DelegateCommand(SaveAndClose, CanSaveAndClose);
            CloseCommand = new DelegateCommand(Close, CanClose);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the flag also removes the MainWindow.Closing and SessionEnding
                // handlers, so a disposed editor no longer intercepts shutdown.
                IsSaveRequired = false;
                UnhookSegments();
                // A new delegate for the same method and target compares equal to the one added,
                // so this removes the earlier subscription.
                m_unitSchemeManager.UnitSchemeChanged -= new EventHandler(unitSchemeManager_UnitSchemeChanged);
                if (TrackMap != null)
                {
                    TrackMap.SegmentsChanged -= new EventHandler(TrackMap_SegmentsChanged);
                    TrackMap.SelectedSegmentsChanged -= new EventHandler(TrackMap_SelectedSegmentsChanged);
                    TrackMap = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether a new track has been created and must be saved.
        /// </summary>
        public bool IsSaveRequired
        {
            get { return m_isSaveRequired; }
            // Acts only on a real change, so each window and session subscription made when the
            // flag turns true is paired with one removal when it turns false.
            private set
            {
                if (value != m_isSaveRequired)
                {
                    m_isSaveRequired = value;
                    RaisePropertyChanged(() => IsSaveRequired);
                    SaveCommand.RaiseCanExecuteChanged();
                    SaveAndCloseCommand.RaiseCanExecuteChanged();
                    // Without a main window, no closing prompt is hooked up; removing a handler
                    // that was never added does nothing.
                    if (Application.Current.MainWindow != null)
                    {
                        if (m_isSaveRequired)
                        {
                            Application.Current.MainWindow.Closing += MainWindow_Closing;
                            Application.Current.SessionEnding += Application_Current_SessionEnding;
                        }
                        else
                        {
                            Application.Current.MainWindow.Closing -= MainWindow_Closing;
                            Application.Current.SessionEnding -= Application_Current_SessionEnding;
                        }
                    }
                }
            }
        }

        public bool IsEditingMarkers
        {
            get { return m_editingMarker != null; }
        }

        public MapMarkerModel EditingMarker
        {
            get { return m_editingMarker; }
            // Any change clears the IsEditingMarkers error and refreshes Close and SaveAndClose,
            // since both are blocked while a marker is being edited.
            private set
            {
                if (value != m_editingMarker)
                {
                    m_editingMarker = value;
                    RaisePropertyChanged(() => EditingMarker);
                    RemoveErrors("IsEditingMarkers");
                    RaisePropertyChanged(() => IsEditingMarkers);
                    CloseCommand.RaiseCanExecuteChanged();
                    SaveAndCloseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Only reports whether BeginEditingSegments was called without a matching
        /// EndEditingSegments; nothing in this class reads it.
        /// </summary>
        public bool IsEditingSegments
        {
            get { return m_isEditingSegments; }
            private set
            {
                if (value != m_isEditingSegments)
                {
                    m_isEditingSegments = value;
                    RaisePropertyChanged(() => IsEditingSegments);
                }
            }
        }

        public string Name
        {
            get { return m_name; }
            // The edited name lives in m_name and not in Track.Name until a save, which is how
            // Save detects a rename. Validation runs before the change is announced, so the error
            // state is current when bindings react.
            set
            {
                if (value != m_name)
                {
                    m_name = value;
                    ValidateName();
                    RaisePropertyChanged(() => Name);
                    IsSaveRequired = true;
                }
            }
        }

        /// <summary>
        /// Follows m_lengthDisplayUnit, which is metres or feet depending on the unit scheme.
        /// </summary>
        public string LengthDisplayUnitAbbreviation
        {
            get { return UnitsDatabase.Instance.UnitAbbr(Quantity.Distance, m_lengthDisplayUnit); }
        }

        /// <summary>
        /// Gets the track length in units of the currently selected unit scheme.
        /// </summary>
        public double LengthInDisplayUnits
        {
            get
            {
                return UnitsDatabase.Instance.Convert(Track.Length, Quantity.Distance, Unit.Metre, m_lengthDisplayUnit);
            }

            set
            {
                // Zero or negative lengths are rejected, which also keeps the scale factor below
                // positive.
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // Track.Length is held in metres, so the entered value is converted back first; in
                // feet, 3000 becomes 914.4 m.
                double convertedValueNormalized = UnitsDatabase.Instance.Convert(value, Quantity.Distance, m_lengthDisplayUnit, Unit.Metre);
                if (convertedValueNormalized != Track.Length)
                {
                    // Stretches the whole track proportionally: setting 1200 m on a 1000 m track
                    // gives factor 1.2, so a point at 500 m moves to 600 m.
                    double factor = convertedValueNormalized / Track.Length;
                    Track.Length = convertedValueNormalized;
                    foreach (TrackSegment segment in Track.Segments)
                    {
                        foreach (TrackPoint point in segment.Points)
                        {
                            // Points without a distance are left as they are.
                            if (point.Distance.HasValue)
                            {
                                point.Distance = point.Distance.Value * factor;
                            }
                        }
                    }
                    RaisePropertyChanged(() => LengthInDisplayUnits);
                    IsSaveRequired = true;
                }
            }
        }

        public bool IsClockwise
        {
            get { return Track.Direction == TrackDirection.Clockwise; }
            set
            {
                if (value != IsClockwise)
                {
                    // Keeps the same physical segment selected across the reversal. With 5
                    // segments and index 1 selected, it becomes 5 - 1 - 1 = 3 in the reversed
                    // order; with no selection the first segment is used.
                    int oldSegmentIndex = 0;
                    MapSegmentModel segment = TrackMap.SelectedSegments.FirstOrDefault();
                    if (segment != null)
                    {
                        oldSegmentIndex = TrackMap.Segments.IndexOf(segment);
                        oldSegmentIndex = TrackMap.Segments.Count - oldSegmentIndex - 1;
                    }

                    // The track is reversed first and the map's segments and markers are then read
                    // back from it, so that the index lookup below runs against the reversed list.
                    Track.Reverse();
                    TrackMap.RevertSegments();
                    TrackMap.RevertMarkers();
                    segment = TrackMap.Segments[oldSegmentIndex];
                    TrackMap.SelectRange(segment, segment);
                    RaisePropertyChanged(() => IsClockwise);
                    IsSaveRequired = true;
                }
            }
        }

        /// <summary>
        /// Replaced with a fresh clone after each successful save; all editing methods write to
        /// this instance.
        /// </summary>
        public Track Track
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to null by Dispose, which is why the Can methods check it before using it.
        /// </summary>
        public TrackMapModel TrackMap
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the command for splitting a track segment at the middle.
        /// </summary>
        public DelegateCommand SplitCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Splitting needs exactly one selected segment.
        /// </summary>
        private bool CanSplit()
        {
            return
                TrackMap != null
                && TrackMap.SelectedSegments != null
                && TrackMap.SelectedSegments.Count() == 1;
        }

        private void Split()
        {
            if (CanSplit())
            {
                MapSegmentModel originalSegment = TrackMap.SelectedSegments.First();
                int index = TrackMap.Segments.IndexOf(originalSegment);
                // Relies on TrackMap.Segments and Track.Segments having the same order, so the map
                // index picks the matching track segment.
                TrackSegment originalTrackSegment = Track.Segments.ElementAt(index);
                // Splits at the middle point index, rounded up: 7 points split at 4, 6 points at
                // 3.
                Track.SplitSegmentAt(originalTrackSegment, (originalTrackSegment.Points.Count + 1) / 2);
                // Reads the segments back from the changed Track so the new pieces appear on the
                // map before one is selected.
                TrackMap.RevertSegments();

                // Select the newly split segment
                MapSegmentModel newSegment = TrackMap.Segments[index];
                TrackMap.SelectRange(newSegment, newSegment);
                IsSaveRequired = true;
            }
        }

        /// <summary>
        /// Gets the command for merging selected track segment with next.
        /// </summary>
        public DelegateCommand MergeCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Merging with the next segment needs one selected segment that is not the last one.
        /// </summary>
        private bool CanMerge()
        {
            return
                TrackMap != null
                && TrackMap.SelectedSegments != null
                && TrackMap.SelectedSegments.Count() == 1
                && TrackMap.SelectedSegments.First() != TrackMap.Segments.Last();
        }

        private void Merge()
        {
            if (CanMerge())
            {
                MapSegmentModel currentSegment = TrackMap.SelectedSegments.First();
                int index = TrackMap.Segments.IndexOf(currentSegment);
                // Uses the same index on Track as on the map; the merged result is then found at
                // that index and selected.
                Track.MergeSegments(index, 1);
                TrackMap.RevertSegments();

                // Select the newly merged segment
                MapSegmentModel newSegment = TrackMap.Segments[index];
                TrackMap.SelectRange(newSegment, newSegment);
                IsSaveRequired = true;
            }
        }

        /// <summary>
        /// Gets the command for growing a track segment by one.
        /// </summary>
        public DelegateCommand GrowCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only probes whether a resize is possible; any change CanResizeSegment makes to the
        /// location through ref is discarded here.
        /// </summary>
        private bool CanGrow()
        {
            bool resizePossible = false;

            MapLocationModel newMapLocation = GetNextPossibleSegmentEndPoint();
            if (newMapLocation != null)
            {
                resizePossible = TrackMap.CanResizeSegment(TrackMap.SelectedSegments.First(), ref newMapLocation);
            }

            return resizePossible;
        }

        /// <summary>
        /// Returns the location one step into the following segment, i.e. its second location. It
        /// returns null when there is not exactly one selected segment, when the selection is the
        /// last segment or when the next segment has fewer than two locations.
        /// </summary>
        private MapLocationModel GetNextPossibleSegmentEndPoint()
        {
            MapLocationModel newMapLocation = null;

            if (TrackMap != null
                && TrackMap.SelectedSegments != null
                && TrackMap.SelectedSegments.Count() == 1)
            {
                MapSegmentModel currentSegment = TrackMap.SelectedSegments.First();
                if (currentSegment != TrackMap.Segments.Last())
                {
                    // Determine next segment in track map.
                    int index = TrackMap.Segments.IndexOf(currentSegment);
                    MapSegmentModel nextSegment = TrackMap.Segments[index + 1];

                    if (nextSegment.Locations.Count > 1)
                    {
                        newMapLocation = (MapLocationModel)nextSegment.Locations[1];
                    }
                }
            }

            return newMapLocation;
        }

        /// <summary>
        /// Checks the command state again, because Execute can be called when CanExecute would
        /// return false.
        /// </summary>
        private void Grow()
        {
            if (CanGrow())
            {
                MapLocationModel newMapLocation = GetNextPossibleSegmentEndPoint();
                // Unlike Split and Merge, this edits the map first; Track's segments are rebuilt
                // from the map only when UpdateSegmentEnd returns a result.
                if (TrackMap.UpdateSegmentEnd(TrackMap.SelectedSegments.First(), newMapLocation) != null)
                {
                    Track.Segments = TrackMap.ToTrackSegments();
                }
            }
        }

        /// <summary>
        /// Gets the command for shrinking a track segment by one.
        /// </summary>
        public DelegateCommand ShrinkCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Same probe as CanGrow, but moving the segment end one location back.
        /// </summary>
        private bool CanShrink()
        {
            bool resizePossible = false;

            MapLocationModel newMapLocation = GetPreviousPossibleSegmentEndPoint();
            if (newMapLocation != null)
            {
                resizePossible = TrackMap.CanResizeSegment(TrackMap.SelectedSegments.First(), ref newMapLocation);
            }

            return resizePossible;
        }

        /// <summary>
        /// Returns the second to last location of the selected segment, one step before its end. It
        /// needs one selected segment that is not the last segment and has at least two locations;
        /// otherwise it returns null.
        /// </summary>
        private MapLocationModel GetPreviousPossibleSegmentEndPoint()
        {
            MapLocationModel newMapLocation = null;

            if (TrackMap != null
                && TrackMap.SelectedSegments != null
                && TrackMap.SelectedSegments.Count() == 1)
            {
                MapSegmentModel currentSegment = TrackMap.SelectedSegments.First();
                if (currentSegment != TrackMap.Segments.Last())
                {
                    if (currentSegment.Locations.Count > 1)
                    {
                        newMapLocation = (MapLocationModel)currentSegment.Locations[currentSegment.Locations.Count - 2];
                    }
                }
            }

            return newMapLocation;
        }

        /// <summary>
        /// Mirrors Grow: the map is changed first and Track's segments are copied back from it on
        /// success.
        /// </summary>
        private void Shrink()
        {
            if (CanShrink())
            {
                MapLocationModel newMapLocation = GetPreviousPossibleSegmentEndPoint();
                if (TrackMap.UpdateSegmentEnd(TrackMap.SelectedSegments.First(), newMapLocation) != null)
                {
                    Track.Segments = TrackMap.ToTrackSegments();
                }
            }
        }

        /// <summary>
        /// Gets the command for saving changes to the track.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Saving needs unsaved changes and no validation errors, so a bad name disables it.
        /// </summary>
        private bool CanSave()
        {
            return !HasErrors && IsSaveRequired;
        }

        private void Save(bool closeOnSave)
        {
            if (CanSave())
            {
                // A rename is detected by comparing the edited name with the name stored on the
                // track.
                bool isNameDifferent = Name != Track.Name;

                if (isNameDifferent)
                {
                    // Captured before saving so that the old entry can be deleted after the
                    // renamed track is added.
                    TrackManagerEntry oldTrackEntry = m_tracksViewModel.SelectedTrack.TrackManagerEntry;

                    // Check to make sure we do not overwrite another track.
                    if (m_tracksViewModel.Tracks.Any(t =>
                        t.TrackManagerEntry.IsUserTrack
                        && t.TrackManagerEntry.Name.ToLowerInvariant() == Name.ToLowerInvariant()
                        && t.TrackManagerEntry.IsInRootOfUserLibrary))
                    {
                        // Saving continues only if the user confirms, inside the dialog's
                        // callback; the return below keeps it from also running right away.
                        m_confirmationDialogViewModel.ConfirmOperation(
                            Resources.Title_ConfirmReplaceTrack,
                            Resources.Caption_ConfirmReplaceTrack,
                            Resources.ConfirmButton_Replace,
                            () => PerformSave(oldTrackEntry, closeOnSave));
                        return;
                    }

                    PerformSave(oldTrackEntry, closeOnSave);
                    return;
                }

                // Without a rename there is no old entry to delete, so the track is added under
                // its existing name.
                PerformSave(null, closeOnSave);
            }
        }

        /// <summary>
        /// Adds the edited track under Name and, for a rename, then deletes the old entry. On
        /// failure the message goes to the error dialog and IsSaveRequired stays true.
        /// </summary>
        private void PerformSave(TrackManagerEntry oldTrackEntry, bool closeOnSave)
        {
            string errorMessage;
            if (m_trackManager.AddTrack(Name, Track, out errorMessage))
            {
                if (oldTrackEntry != null)
                {
                    m_trackManager.DeleteTrack(oldTrackEntry, out errorMessage);
                }

                // Reselect the original segment
                int index = 0;
                // The selected index is taken before Track is swapped, because TrackMap is given
                // the new instance below.
                MapSegmentModel segment = TrackMap.SelectedSegments.FirstOrDefault();
                if (segment != null)
                {
                    index = TrackMap.Segments.IndexOf(segment);
                }

                // Later edits then go to a new clone rather than to the instance just passed to
                // AddTrack.
                Track = Track.Clone();
                TrackMap.Track = Track;
                segment = TrackMap.Segments[index];
                TrackMap.SelectRange(segment, segment);
                IsSaveRequired = false;
                // Closing comes after IsSaveRequired is cleared, so Close hides the editor without
                // asking again.
                if (closeOnSave)
                {
                    Close();
                }
            }
            else
            {
                m_errorDialogViewModel.ErrorMessage = errorMessage;
            }
        }

        /// <summary>
        /// Gets the command for saving changes to the track and closing the track editor.
        /// </summary>
        public DelegateCommand SaveAndCloseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Needs unsaved changes, no errors and no marker being edited.
        /// </summary>
        private bool CanSaveAndClose()
        {
            return CanSave() && CanClose();
        }

        /// <summary>
        /// With nothing to save and no errors, this does nothing. With errors, it only shows a
        /// dialog whose single button has no action.
        /// </summary>
        private void SaveAndClose()
        {
            if (CanSaveAndClose())
            {
                Save(true);
            }
            else if (HasErrors)
            {
                m_confirmationDialogViewModel.ConfirmOperation(Resources.Title_CantSaveTrackHasErrors,
                    Resources.Caption_CantSaveTrackHasErrors,
                    Resources.Ok,
                    null);
            }
        }

        /// <summary>
        /// Gets the command that closes the track editor without saving changes to the track.
        /// </summary>
        public DelegateCommand CloseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Closing is blocked while a marker is being edited, so a pending marker edit cannot be
        /// left half done.
        /// </summary>
        private bool CanClose()
        {
            return !IsEditingMarkers;
        }

        /// <summary>
        /// Unsaved changes open a three-way dialog. Save goes through SaveAndClose, which closes
        /// only after a successful save; Don't Save drops the changes; Cancel leaves the editor
        /// open.
        /// </summary>
        private void Close()
        {
            if (IsSaveRequired)
            {
                // The caption uses the stored track name, not the edited one in Name.
                m_confirmationDialogViewModel.ConfirmOperation(
                    Resources.Title_ConfirmCloseTrackEditor,
                    string.Format(CultureInfo.CurrentCulture, Resources.Caption_ConfirmCloseTrackEditor, Track.Name),
                    new[]
                    {
                        new ConfirmationAction
                        {
                            ButtonContent = Resources.Save,
                            Action = () => SaveAndClose()
                        },
                        new ConfirmationAction
                        {
                            ButtonContent = Resources.DontSave,
                            Action = () =>
                            {
                                // Clearing the flag first also removes the window closing handlers
                                // before the editor is hidden.
                                IsSaveRequired = false;
                                m_tracksViewModel.HideTrackEditorCommand.Execute();
                            }
                        },
                        new ConfirmationAction
                        {
                            ButtonContent = Resources.Cancel,
                            IsCancel = true
                        }
                    });
            }
            else
            {
                m_tracksViewModel.HideTrackEditorCommand.Execute();
            }
        }

        /// <summary>
        /// Declares that a marker is currently being edited.
        /// </summary>
        /// <param name="marker"></param>
        public void BeginEditingMarker(MapMarkerModel marker)
        {
            if (marker == null)
            {
                throw new ArgumentNullException("marker");
            }

            // Only one marker may be edited at a time; EndEditingMarker or the Discard choice
            // clears it.
            if (m_editingMarker != null)
            {
                throw new InvalidOperationException("Another marker is already being edited");
            }

            EditingMarker = marker;
        }

        /// <summary>
        /// Declares that an edited marker can be used to update the track.
        /// </summary>
        /// <param name="marker">
        /// The marker to update with.
        /// </param>
        /// <param name="resumeEditing">
        /// Action that gets called when the user chooses to resume editing on the invalid marker.
        /// </param>
        public void EndEditingMarker(MapMarkerModel marker, Action resumeEditing)
        {
            if (marker == null)
            {
                throw new ArgumentNullException("marker");
            }

            if (marker != m_editingMarker)
            {
                throw new ArgumentException("marker", "This marker isn't being edited");
            }

            // Any error from an earlier failed attempt is cleared, so only the result of this
            // attempt counts.
            RemoveErrors("IsEditingMarkers");
            bool success = false;
            string errorMessage = null;

            // Make sure that only one intersection is detected.  This is because we don't support
            // moving a marker to the middle of the track.  Only on either end.
            TrackIntersectionPoint ip = TrackIntersectionPoint.CalculateIntersection(Track.Segments, marker.Start.Latitude, marker.Start.Longitude, marker.End.Latitude, marker.End.Longitude);
            // A null result means no usable crossing of the track was found for the marker's start
            // and end coordinates, and the edit is refused.
            if (ip != null)
            {
                // If this is a marker other than the start/finish, we have to split the track at the two locations.
                // The start/finish line can be placed at the middle of a track, so we don't have to do any additional work.
                if (marker.Type != MapMarkerType.StartFinish)
                {
                    // Markers other than start/finish have to lie on a segment boundary, so the
                    // track is split where the marker crosses it.
                    Track.SplitTrackAtMarker(marker.Type.ToTrackMarkerType(), ip);
                }

                // The map's markers, including the moved one, are written into Track before the
                // map is read back from Track.
                Track.Markers = TrackMap.ToTrackMarkers();
                TrackMap.RevertSegments(); // First need to revert the segments, because they may have been split in a half.
                TrackMap.RevertMarkers(); // Need to revert markers because our current marker is gone.
                // Segment indices may have changed after a split, so the selection falls back to
                // the first segment.
                MapSegmentModel segment = TrackMap.Segments.First();
                TrackMap.SelectRange(segment, segment);
                // Clearing the marker ends the editing state, which enables closing again.
                EditingMarker = null;
                IsSaveRequired = true;
                success = true;
            }
            else
            {
                errorMessage = Resources.Error_IncorrectNumberOfStartFinishLineIntersectionsInEditor;
            }

            if (!success)
            {
                // The error under IsEditingMarkers makes HasErrors true, which disables saving
                // until the edit is resolved.
                AddError("IsEditingMarkers", errorMessage);

                // This prevents opening the confirmation dialog multiple times.
                if (!m_isInvalidTrackMarkerConfirmationVisible)
                {
                    // Discard reverts the map's markers and ends the edit, and clearing
                    // EditingMarker also removes the error. Continue Editing keeps the error and
                    // calls resumeEditing, which therefore must not be null when this dialog can
                    // appear.
                    m_confirmationDialogViewModel.ConfirmOperation(
                        Resources.Title_TrackMarkerInvalid,
                        errorMessage,
                        new[]
                        {
                            new ConfirmationAction
                            {
                                ButtonContent = Resources.Discard,
                                Action = () =>
                                {
                                    TrackMap.RevertMarkers(); // Revert changes made
                                    EditingMarker = null;
                                    m_isInvalidTrackMarkerConfirmationVisible = false;
                                }
                            },
                            new ConfirmationAction
                            {
                                ButtonContent = Resources.ContinueEditing,
                                Action = () =>
                                {
                                    m_isInvalidTrackMarkerConfirmationVisible = false;
                                    resumeEditing();
                                },
                                IsCancel = true
                            }
                        });

                    // Set after the dialog is requested; each button resets it, so a later failure
                    // can show the dialog again.
                    m_isInvalidTrackMarkerConfirmationVisible = true;
                }
            }
        }

        /// <summary>
        /// Marks only that segment editing has started; nothing is copied to Track until
        /// EndEditingSegments.
        /// </summary>
        public void BeginEditingSegments()
        {
            IsEditingSegments = true;
        }

        /// <summary>
        /// Declares that edited track segments can be used to update the track.
        /// </summary>
        public void EndEditingSegments()
        {
            // Copies the map's segments into Track and always marks the track as needing a save,
            // even if nothing changed.
            Track.Segments = TrackMap.ToTrackSegments();
            IsEditingSegments = false;
            IsSaveRequired = true;
        }

        private void unitSchemeManager_UnitSchemeChanged(object sender, EventArgs e)
        {
            UpdateLengthInDisplayUnits();
        }

        private void UpdateLengthInDisplayUnits()
        {
            // Metric and ImperialUK both show lengths in metres and ImperialUS in feet; any other
            // scheme value throws.
            switch (m_unitSchemeManager.UnitScheme)
            {
                case UnitScheme.Metric:
                case UnitScheme.ImperialUK:
                    m_lengthDisplayUnit = Unit.Metre;
                    break;

                case UnitScheme.ImperialUS:
                    m_lengthDisplayUnit = Unit.Feet;
                    break;

                default:
                    throw new UnexpectedEnumValueException("unitSchemeManager.UnitScheme", (int)m_unitSchemeManager.UnitScheme, typeof(UnitScheme));
            }

            // Both properties depend on the display unit, so both are announced after it changes.
            RaisePropertyChanged(() => LengthDisplayUnitAbbreviation);
            RaisePropertyChanged(() => LengthInDisplayUnits);
        }

        private void TrackMap_SegmentsChanged(object sender, EventArgs e)
        {
            // Unhooking first keeps a segment from being subscribed twice, and m_segments still
            // holds the old objects even if TrackMap.Segments now holds new ones.
            UnhookSegments();
            HookupSegments();
            GrowCommand.RaiseCanExecuteChanged();
            ShrinkCommand.RaiseCanExecuteChanged();
            // Any change to the map's segments counts as an unsaved change.
            IsSaveRequired = true;
        }

        /// <summary>
        /// Works from m_segments rather than TrackMap.Segments, so it removes exactly the handlers
        /// that HookupSegments added.
        /// </summary>
        private void UnhookSegments()
        {
            foreach (MapSegmentModel segment in m_segments)
            {
                segment.TypeChanged -= segment_TypeChanged;
                segment.NameChanged -= segment_NameChanged;
            }

            m_segments.Clear();
        }

        private void HookupSegments()
        {
            foreach (MapSegmentModel segment in TrackMap.Segments)
            {
                segment.TypeChanged += new EventHandler(segment_TypeChanged);
                segment.NameChanged += new EventHandler(segment_NameChanged);
                m_segments.Add(segment);
            }
        }

        /// <summary>
        /// Split, merge, grow and shrink all depend on the selection, so their buttons are
        /// refreshed whenever it changes.
        /// </summary>
        private void TrackMap_SelectedSegmentsChanged(object sender, EventArgs e)
        {
            SplitCommand.RaiseCanExecuteChanged();
            MergeCommand.RaiseCanExecuteChanged();
            GrowCommand.RaiseCanExecuteChanged();
            ShrinkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Old errors for Name are removed first, so a corrected name clears the error and a bad
        /// one gets the validator's current message.
        /// </summary>
        private void ValidateName()
        {
            const string Key = "Name";

            RemoveErrors(Key);

            string errorMessage;
            if (!Qualefen.Infrastructure.FileNameValidator.IsValid(Name, out errorMessage))
            {
                AddError(Key, errorMessage);
            }
        }

        #region INotifyDataErrorInfo

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// New messages go to the front of the list; a message that is already there is ignored and
        /// raises no event. A list is never left empty, because it is created only just before its
        /// first message is added.
        /// </summary>
        protected void AddError(string propertyName, string error)
        {
            if (!m_errors.ContainsKey(propertyName))
            {
                m_errors[propertyName] = new List<string>();
            }

            if (!m_errors[propertyName].Contains(error))
            {
                m_errors[propertyName].Insert(0, error);
                RaiseErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Removes every message for the property at once, and raises an event only if there were
        /// any.
        /// </summary>
        protected void RemoveErrors(string propertyName)
        {
            if (m_errors.ContainsKey(propertyName))
            {
                m_errors.Remove(propertyName);
                RaiseErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Besides the standard event, HasErrors is announced and the two save commands are
        /// refreshed, since CanSave depends on HasErrors.
        /// </summary>
        protected void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }

            RaisePropertyChanged("HasErrors");
            SaveCommand.RaiseCanExecuteChanged();
            SaveAndCloseCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns null for unknown keys and for a null or empty name, so no errors are reported
        /// for the object as a whole.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !m_errors.ContainsKey(propertyName))
            {
                return null;
            }

            return m_errors[propertyName];
        }

        /// <summary>
        /// True while any property key is present; RemoveErrors deletes whole keys, so an empty
        /// list never keeps this true.
        /// </summary>
        public bool HasErrors
        {
            get { return m_errors.Any(); }
        }

        #endregion

        /// <summary>
        /// The segment's position in the map is used as its index into the track's segments, so the
        /// two lists must stay in the same order.
        /// </summary>
        private void segment_NameChanged(object sender, EventArgs e)
        {
            MapSegmentModel segment = (MapSegmentModel)sender;
            int index = TrackMap.Segments.IndexOf(segment);
            TrackSegment trackSegment = TrackMap.Track.Segments.ElementAt(index);
            trackSegment.Name = segment.Name;
            IsSaveRequired = true;
        }

        private void segment_TypeChanged(object sender, EventArgs e)
        {
            MapSegmentModel segment = (MapSegmentModel)sender;
            int index = TrackMap.Segments.IndexOf(segment);
            TrackSegment trackSegment = TrackMap.Track.Segments.ElementAt(index);
            // Only Corner maps to Corner; every other map segment type becomes Straight.
            trackSegment.Type = segment.Type == DordaVio.DataAnalysis.MapSegmentType.Corner ? TrackSegmentType.Corner : TrackSegmentType.Straight;
            IsSaveRequired = true;
        }

        private void Application_Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            PromptForUnsavedChanges(e);
        }

        /// <summary>
        /// Subscribed only while IsSaveRequired is true, like the session ending handler above.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            PromptForUnsavedChanges(e);
        }

        private void PromptForUnsavedChanges(CancelEventArgs e)
        {
            // If another handler has already cancelled the close, no second prompt is shown.
            if (!e.Cancel)
            {
                // The close is always stopped here; the dialog's buttons decide whether to close
                // again.
                e.Cancel = true;
                m_confirmationDialogViewModel.ConfirmOperation(
                    Resources.Title_ConfirmCloseTrackEditor,
                    string.Format(CultureInfo.CurrentCulture, Resources.Caption_ConfirmCloseTrackEditor, Track.Name),
                    new[]
                    {
                        new ConfirmationAction
                        {
                            ButtonContent = Resources.Save,
                            Action = () =>
                            {
                                // Closes the window only when the save has already finished. If
                                // the save first asks to replace a track, IsSaveRequired is still
                                // true here and the window stays open.
                                SaveAndClose();

                                // Only close the application if the save was successful
                                if (!IsSaveRequired)
                                {
                                    // IsSaveRequired is false at this point, so its Closing
                                    // handler is gone and this Close is not intercepted again.
                                    Application.Current.MainWindow.Close();
                                }
                            }
                        },
                        new ConfirmationAction
                        {
                            ButtonContent = Resources.DontSave,
                            Action = () =>
                            {
                                // Clearing the flag before closing removes the Closing handler, so
                                // this close goes through.
                                IsSaveRequired = false;
                                Application.Current.MainWindow.Close();
                            }
                        },
                        new ConfirmationAction
                        {
                            ButtonContent = Resources.Cancel,
                            Action = () =>
                            {
                                // Resolves the navigation command from the container and runs it
                                // only if the container returned one.
                                NavigateToTrackManagementUICommand command = m_container.Resolve<NavigateToTrackManagementUICommand>();
                                if (command != null)
                                {
                                    command.Execute();
                                }
                            },
                            IsCancel = true
                        }
                    });
            }
        }

        /// <summary>
        /// Validation messages per property name; the presence of any key is what HasErrors
        /// reports.
        /// </summary>
        private Dictionary<string, List<string>> m_errors = new Dictionary<string, List<string>>();
        private IUnityContainer m_container;
        private IUnitSchemeManager m_unitSchemeManager;
        private ConfirmationDialogViewModel m_confirmationDialogViewModel;
        private ErrorDialogViewModel m_errorDialogViewModel;
        private TrackManager m_trackManager;
        private TracksViewModel m_tracksViewModel;
        private bool m_isSaveRequired;
        private MapMarkerModel m_editingMarker;
        private bool m_isEditingSegments;
        /// <summary>
        /// Keeps EndEditingMarker from opening a second invalid-marker dialog while one is already
        /// shown.
        /// </summary>
        private bool m_isInvalidTrackMarkerConfirmationVisible;
        private string m_name;
        /// <summary>
        /// The map segments currently subscribed to, kept separately so they can be unsubscribed
        /// after TrackMap.Segments changes.
        /// </summary>
        private List<MapSegmentModel> m_segments = new List<MapSegmentModel>();
        /// <summary>
        /// Metres or feet, set by UpdateLengthInDisplayUnits, and used to convert between
        /// Track.Length and the displayed length.
        /// </summary>
        private Unit m_lengthDisplayUnit;
    }
}
