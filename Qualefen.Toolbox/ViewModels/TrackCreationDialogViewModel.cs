/*
 * Backs a dialog that builds a track from the map of the open outing. It uses the datum outing
 * when one is open and the current outing otherwise. The constructor subscribes to outing and
 * time-region events so the lap description, outing state and Create button stay current, and
 * Dispose detaches those handlers. Validation follows INotifyDataErrorInfo: messages are kept per
 * property in m_errors, and HasErrors gates CreateCommand. Create checks for a clash with an
 * existing user track and may ask for confirmation before CreateTrack calls AddTrack. On success
 * the dialog closes through the parent view model; on failure the error is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Commands;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Properties;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.ViewModels
{
    public class TrackCreationDialogViewModel : NotificationObject, INotifyDataErrorInfo, IDisposable
    {
        private IUnityContainer m_container;
        private ConfirmationDialogViewModel m_confirmationDialogViewModel;
        private TracksViewModel m_tracksViewModel;
        private OpenOutingsModel m_openOutingsModel;
        /// <summary>
        /// Starts as the default resource name, and ValidateFileName is not run for it, so there is
        /// no Name error until the first change.
        /// </summary>
        private string m_name = Resources.Name_TrackDefault;
        private string m_errorMessage;
        private ICurrentTimeRegionsModel m_currentTimeRegionsModel;
        private IDatumTimeRegionsModel m_datumTimeRegionsModel;
        private IDatumMapModel m_datumMapModel;
        private ICurrentMapModel m_currentMapModel;

        public TrackCreationDialogViewModel(IUnityContainer container, TracksViewModel tracksViewModel)
        {
            // Validate our inputs
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            if (tracksViewModel == null)
            {
                throw new ArgumentNullException("tracksViewModel");
            }

            // Store the parameters
            m_container = container;
            // Resolved once here and reused for every replace confirmation.
            m_confirmationDialogViewModel = container.Resolve<ConfirmationDialogViewModel>();
            m_tracksViewModel = tracksViewModel;

            // Create our commands
            CreateCommand = new DelegateCommand(Create, CanCreate);
            CloseCommand = new DelegateCommand(Close);
            NavigateToOpenTabCommand = new DelegateCommand(NavigateToOpenTab);

            // Respond when the current outing changes
            m_openOutingsModel = container.Resolve<OpenOutingsModel>();
            // One handler serves both current and datum events, because either change can alter
            // OutingType and HaveOutings.
            m_openOutingsModel.HaveCurrentOutingChanged += m_openOutingsModel_HaveOutingChanged;
            m_openOutingsModel.HaveDatumOutingChanged += m_openOutingsModel_HaveOutingChanged;
            m_openOutingsModel.CurrentOutingPropertiesChanged += m_openOutingsModel_OutingPropertiesChanged;
            m_openOutingsModel.DatumOutingPropertiesChanged += m_openOutingsModel_OutingPropertiesChanged;

            // Monitor changes to the time regions
            m_currentTimeRegionsModel = container.Resolve<ICurrentTimeRegionsModel>();
            m_currentTimeRegionsModel.SelectedTimeRegionChanged += OnSelectedTimeRegionChanged;
            m_datumTimeRegionsModel = container.Resolve<IDatumTimeRegionsModel>();
            m_datumTimeRegionsModel.SelectedTimeRegionChanged += OnSelectedTimeRegionChanged;

            // Get our models
            m_currentMapModel = container.Resolve<ICurrentMapModel>();
            m_datumMapModel = container.Resolve<IDatumMapModel>();

            // Initialise model state
            UpdateMultipleLapsSelected();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribing stops the long-lived models from holding delegates to this instance and
        /// calling into it. The fields are then nulled, so members that read them must not be used
        /// after disposal.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_openOutingsModel != null)
                {
                    m_openOutingsModel.HaveCurrentOutingChanged -= m_openOutingsModel_HaveOutingChanged;
                    m_openOutingsModel.HaveDatumOutingChanged -= m_openOutingsModel_HaveOutingChanged;
                    m_openOutingsModel.CurrentOutingPropertiesChanged -= m_openOutingsModel_OutingPropertiesChanged;
                    m_openOutingsModel.DatumOutingPropertiesChanged -= m_openOutingsModel_OutingPropertiesChanged;
                    m_openOutingsModel = null;
                }

                if (m_currentTimeRegionsModel != null)
                {
                    m_currentTimeRegionsModel.SelectedTimeRegionChanged -= OnSelectedTimeRegionChanged;
                    m_currentTimeRegionsModel = null;
                }

                if (m_datumTimeRegionsModel != null)
                {
                    m_datumTimeRegionsModel.SelectedTimeRegionChanged -= OnSelectedTimeRegionChanged;
                    m_datumTimeRegionsModel = null;
                }

                m_currentMapModel = null;
                m_datumMapModel = null;
            }
        }

        public string Name
        {
            get { return m_name; }
            set
            {
                // Only a real change triggers validation and notification, so setting the same
                // text again raises nothing.
                if (value != m_name)
                {
                    m_name = value;
                    // Validating before RaisePropertyChanged means the Name errors are already
                    // updated when the binding refreshes.
                    ValidateFileName(m_name);
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        public OpenOutingType OutingType
        {
            get
            {
                // When both outings are open, the datum outing wins, and map and lap choices
                // follow it.
                return m_openOutingsModel.HaveDatumOuting ? OpenOutingType.Datum : OpenOutingType.Current;
            }
        }

        public bool MultipleLapsSelected { get; private set; }

        public string LapDescription
        {
            get
            {
                // Stays null unless exactly one time region matches the selected region.
                string result = null;

                // What type are we
                ITimeRegionsModel timeRegions = null;
                switch (OutingType)
                {
                    case OpenOutingType.Current:
                        timeRegions = m_currentTimeRegionsModel;
                        break;
                    case OpenOutingType.Datum:
                        timeRegions = m_datumTimeRegionsModel;
                        break;
                    default:
                        // OutingType only returns Current or Datum, so this is reached only if
                        // that getter changes.
                        throw new NotSupportedException();
                }

                // Do we have a model
                if (timeRegions != null)
                {
                    // Do we have a selection
                    ITimeRegion selectedItem = timeRegions.TimeRegions.SingleOrDefault(t => t.Region == timeRegions.SelectedTimeRegion);
                    // SingleOrDefault throws if two regions share the selected region. When a
                    // match is found, the text is the region description followed by its duration
                    // in parentheses.
                    if (selectedItem != null)
                    {
                        result = string.Format("{0} ({1})", selectedItem.Region.Description, selectedItem.DurationString);
                    }
                }

                return result;
            }
        }

        public bool HaveOutings
        {
            // True if either kind of outing is open; this is the first half of CanCreate.
            get { return m_openOutingsModel.HaveDatumOuting || m_openOutingsModel.HaveCurrentOuting; }
        }

        public string ErrorMessage
        {
            get { return m_errorMessage; }
            // Shared by failed creates and the multiple-laps message, so whichever is set last is
            // what the dialog shows.
            private set
            {
                if (value != m_errorMessage)
                {
                    m_errorMessage = value;
                    RaisePropertyChanged(() => ErrorMessage);
                }
            }
        }

        #region Create Command

        public DelegateCommand CreateCommand { get; private set; }

        private bool CanCreate()
        {
            // Both conditions must hold: a Name error or a multiple-laps error (any key in
            // m_errors) disables creation.
            return HaveOutings && !HasErrors;
        }

        private void Create()
        {
            // Only the displayed message is cleared; entries in m_errors remain, so HasErrors
            // still reflects them.
            ErrorMessage = null;
            // Checked again because the command can be executed without the view first asking
            // CanExecute.
            if (CanCreate())
            {
                // Determine which model to use
                IMapModel mapModel = null;
                // There is no default branch, so if neither case matches, mapModel stays null and
                // nothing happens.
                switch (OutingType)
                {
                    case OpenOutingType.Current:
                        mapModel = m_currentMapModel;
                        break;
                    case OpenOutingType.Datum:
                        mapModel = m_datumMapModel;
                        break;
                }

                // A clash means a user track in the root of the user library whose name matches
                // after lowercasing both with the invariant culture, so "Oval" and "oval" collide.
                if (mapModel != null)
                {
                    // First check to see if we would overwrite an existing track
                    bool alreadyExists = m_tracksViewModel.Tracks.Any(t => 
                        t.TrackManagerEntry.IsUserTrack && 
                        t.TrackManagerEntry.Name.ToLowerInvariant() == Name.ToLowerInvariant() && 
                        t.TrackManagerEntry.IsInRootOfUserLibrary);

                    if (alreadyExists)
                    {
                        // CreateTrack is passed as the action to the confirmation view model,
                        // together with the replace title, caption and button text, so on this
                        // path the track is built from that callback rather than here.
                        this.m_confirmationDialogViewModel.ConfirmOperation(Resources.Title_ConfirmReplaceTrack, Resources.Caption_ConfirmReplaceTrack, Resources.ConfirmButton_Replace, () =>
                        {
                            CreateTrack(mapModel);
                        });
                    }
                    else
                    {
                        // Create the track
                        CreateTrack(mapModel);
                    }
                }
            }
        }

        private void CreateTrack(IMapModel mapModel)
        {
            string error;
            // AddTrack reports failure through its out parameter. On failure the dialog stays open
            // and shows the message instead of closing.
            if (m_tracksViewModel.Model.AddTrack(mapModel, Name, out error))
            {
                Close();
            }
            else
            {
                ErrorMessage = error;
            }
        }

        #endregion

        #region Close Command

        public DelegateCommand CloseCommand { get; private set; }

        private void Close()
        {
            // The dialog does not close itself; hiding is left to the parent tracks view model's
            // command.
            m_tracksViewModel.HideTrackCreationDialogCommand.Execute();
        }

        #endregion

        #region NavigateToOpenTab Command

        public DelegateCommand NavigateToOpenTabCommand { get; private set; }

        private void NavigateToOpenTab()
        {
            NavigateToOpenOutingUICommand navigateCommand = m_container.Resolve<NavigateToOpenOutingUICommand>();
            // Always opens the Current outing tab, whatever OutingType is, and then closes the
            // dialog.
            navigateCommand.Execute(OpenOutingType.Current);
            Close();
        }

        #endregion

        #region Event Handlers

        private void m_openOutingsModel_HaveOutingChanged(object sender, EventArgs e)
        {
            // Opening or closing an outing can switch between datum and current, so every value
            // derived from OutingType is refreshed and CanCreate is re-queried.
            RaisePropertyChanged(() => LapDescription);
            RaisePropertyChanged(() => OutingType);
            RaisePropertyChanged(() => HaveOutings);
            CreateCommand.RaiseCanExecuteChanged();
        }

        private void m_openOutingsModel_OutingPropertiesChanged(object sender, EventArgs e)
        {
            // Outing properties can change the region descriptions, so only the lap text is
            // refreshed.
            RaisePropertyChanged(() => LapDescription);
        }

        private void OnSelectedTimeRegionChanged(object sender, EventArgs e)
        {
            // A new selection changes both the lap text and whether more than one lap is selected.
            RaisePropertyChanged(() => LapDescription);
            UpdateMultipleLapsSelected();
        }

        #endregion

        #region Validation

        /// <summary>
        /// Old Name errors are removed first so only the latest message remains. A name that
        /// becomes valid therefore clears the error and can re-enable Create.
        /// </summary>
        private void ValidateFileName(string fileName)
        {
            // Remove any existing validation message
            RemoveErrors("Name");

            // Check for validity
            string errorMessage;
            if (!FileNameValidator.IsValid(fileName, out errorMessage))
            {
                AddError("Name", errorMessage);
            }
        }

        #endregion


        private void UpdateMultipleLapsSelected()
        {
            // There is no default branch, so for any other OutingType the previous
            // MultipleLapsSelected value is kept.
            switch (OutingType)
            {
                case OpenOutingType.Current:
                    // Counts the selected regions; for example, two selected laps give a count of
                    // 2 > 1, so the flag is true.
                    MultipleLapsSelected = m_currentTimeRegionsModel.TimeRegions.Where(t => t.IsSelected).Count() > 1;
                    break;

                case OpenOutingType.Datum:
                    MultipleLapsSelected = m_datumTimeRegionsModel.TimeRegions.Where(t => t.IsSelected).Count() > 1;
                    break;
            }

            // Show the user that they must select a single region
            if (MultipleLapsSelected)
            {
                // Adding the error both shows the message and, through HasErrors, disables Create
                // until only one lap is selected.
                ErrorMessage = Resources.Error_MultipleLapsSelected;
                AddError("MultipleLapsSelected", ErrorMessage);
            }
            else
            {
                // Removes the error only if it was present, so the events fire only on an actual
                // change.
                RemoveErrors("MultipleLapsSelected");
            }
        }

        #region Validation implementation

        /// <summary>
        /// Holds one list of messages per property name. A property's key is removed when it is
        /// cleared, so a key exists only while that property has errors.
        /// </summary>
        private Dictionary<string, List<string>> m_errors = new Dictionary<string, List<string>>();

        protected void AddError(string propertyName, string error)
        {
            // Add the error message list for the specified property
            if (!m_errors.ContainsKey(propertyName))
            {
                m_errors[propertyName] = new List<string>();
            }

            // If the property does not already have the error, then add it
            if (!m_errors[propertyName].Contains(error))
            {
                // Messages go to the front, so the newest comes first. A message already present
                // is ignored and raises no event.
                m_errors[propertyName].Insert(0, error);
                RaiseErrorsChanged(propertyName);
            }
        }

        protected void RemoveErrors(string propertyName)
        {
            if (m_errors.ContainsKey(propertyName))
            {
                m_errors.Remove(propertyName);
                RaiseErrorsChanged(propertyName);
            }
        }

        protected void RaiseErrorsChanged(string propertyName)
        {
            // Raise event
            if (ErrorsChanged != null)
            {
                // The event is raised only when a handler is attached.
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }

            // Raise changes
            RaisePropertyChanged("HasErrors");
            CreateCommand.RaiseCanExecuteChanged();
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName) || !m_errors.ContainsKey(propertyName))
            {
                // Null or empty names return an empty sequence, so no errors are reported for the
                // whole object.
                return Enumerable.Empty<string>();
            }

            return m_errors[propertyName];
        }

        public bool HasErrors
        {
            get
            {
                // Each key is created just before a message is inserted and removed when cleared,
                // so any key means at least one error.
                return m_errors.Any();
            }
        }
        #endregion
    }
}
