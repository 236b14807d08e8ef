namespace Qualefen.Toolbox.ViewModels
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Practices.Unity;

    using Qualefen;
    using Qualefen.Toolbox.Assets;
    using Qualefen.Toolbox.Commands;
    using Qualefen.Toolbox.Events;
    using Qualefen.Toolbox.Infrastructure;
    using Qualefen.Toolbox.Properties;
    using Qualefen.Toolbox.Tracks;

    using DordaVio;
    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox;
    using DordaVio.Toolbox.Displays;

    #endregion // Using Directives

    /// <summary>
    /// This view-model is used to provide the data for the main view of the Qualefen Toolbox.  The Qualefen Toolbox consists of 
    /// many sub editors that plug into this parent editor.  However, this main viwe's primary role is to display outing 
    /// management controls and navigate commands to those sub-editors.
    /// </summary>
    public class MainViewModel : NotificationObject, IMainViewNavigation, IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Null until the container can resolve IComparisonTaskSource; GetComparisonTaskSource
        /// fills it once and caches it.
        /// </summary>
        private readonly IUnityContainer m_container;
        private IDistanceModeManager m_distanceModeManager;
        private IComparisonModeManager m_comparisonModeManager;
        /// <summary>
        /// The outing management bar starts visible; only OnToggleOutingManagement flips it.
        /// </summary>
        private bool m_isOutingManagementVisible = true;
        private Uri m_companyUri;
        private Track m_track;
        private IComparisonTaskSource m_comparisonTaskSource;
        private NavigateToOpenOutingUICommand m_navigateToOpenOutingUICommand;
        private NavigateToTrackManagementUICommand m_navigateToTrackManagement;

        #endregion // Member Variables

        /// <summary>
        /// Constructs an instance of the <see cref="MainViewModel"/> type.
        /// </summary>
        public MainViewModel(IUnityContainer container, IEventAggregator eventAggregator, IMemoryManager memoryManager)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            if (memoryManager == null)
            {
                throw new ArgumentNullException("memoryManager");
            }

            this.m_container = container;
            this.ConfirmationDialogViewModel = container.Resolve<ConfirmationDialogViewModel>();
            this.ErrorDialogViewModel = container.Resolve<ErrorDialogViewModel>();

            this.m_distanceModeManager = m_container.Resolve<IDistanceModeManager>();
            // Dispose removes this handler and nulls the manager, so IsDistanceMode and
            // ComparisonMode must not be read after disposal.
            this.m_distanceModeManager.IsDistanceModeChanged += m_distanceModeManager_IsDistanceModeChanged;

            this.m_comparisonModeManager = m_container.Resolve<IComparisonModeManager>();
            this.m_comparisonModeManager.ComparisonModeChanged += m_comparisonModeManager_ComparisonModeChanged;

            // CanExecute follows CanShowMainView and is refreshed whenever either data selection
            // changes outing.
            this.ToggleOutingManagement = new DelegateCommand(this.OnToggleOutingManagement, this.CanToggleOutingManagement);
            this.NavigateToCompanyUriCommand = new DelegateCommand(this.ExecuteNavigateToCompanyUriCommand, this.CanExecuteNavigateToCompanyUriCommand);

            eventAggregator.GetEvent<CurrentTrackSetEvent>().Subscribe(OnTrackSet);
            memoryManager.RegisterForDisposal(this);

            // Deferred at Background priority so the resolve and the data-selection subscriptions
            // run after construction, when IComparisonTaskSource may be registered. The return
            // value is discarded; the call matters only for its caching side effect.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Func<IComparisonTaskSource>(this.GetComparisonTaskSource), DispatcherPriority.Background);
            // Also deferred, at the default priority. The company command stays disabled until
            // this runs and finds a provider.
            Dispatcher.CurrentDispatcher.InvokeAsync(UpdateCompanyUri);
        }

        /// <summary>
        /// Called when the object is being disposed.
        /// </summary>
        /// <param name="disposing">Indicates whether both managed and unmanaged resources are being disposed or only
        /// unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // UnHookTrack also nulls m_track, so TrackName returns null afterwards.
                this.UnHookTrack();

                // If the source was never resolved, nothing was subscribed and there is nothing to
                // detach.
                if (m_comparisonTaskSource != null)
                {
                    if (m_comparisonTaskSource.CurrentDataSelection != null)
                    {
                        this.UnsubscribeFromDataSelectionEvents(m_comparisonTaskSource.CurrentDataSelection);
                    }

                    if (m_comparisonTaskSource.DatumDataSelection != null)
                    {
                        this.UnsubscribeFromDataSelectionEvents(m_comparisonTaskSource.DatumDataSelection);
                    }
                }

                if (m_distanceModeManager != null)
                {
                    this.m_distanceModeManager.IsDistanceModeChanged -= m_distanceModeManager_IsDistanceModeChanged;
                    this.m_distanceModeManager = null;
                }

                if (m_comparisonModeManager != null)
                {
                    this.m_comparisonModeManager.ComparisonModeChanged -= m_comparisonModeManager_ComparisonModeChanged;
                    this.m_comparisonModeManager = null;
                }
            }
        }

        #region IMainViewNavigation - String WindowCaption

        /// <summary>
        /// Gets the caption to be displayed by this application's window chrome.
        /// </summary>
        public string WindowCaption
        {
            get
            {
                string msg = string.Empty;
                // The first read may resolve the task source and subscribe to its selections as a
                // side effect.
                IComparisonTaskSource comparisonTaskSource = this.GetComparisonTaskSource();

                if (comparisonTaskSource != null && comparisonTaskSource.CurrentDataSelection != null)
                {
                    object outingDate;
                    if (comparisonTaskSource.CurrentDataSelection.OutingProperties.TryGetValue(StandardOutingProperty.DateTime, out outingDate))
                    {
                        // The cast throws InvalidCastException if the stored property is not a
                        // DateTime.
                        DateTime date = (DateTime)outingDate;
                        // "f" is the full date with short time in the current culture. The caption
                        // stays empty when there is no source, no current selection or no date
                        // property.
                        msg = string.Format(CultureInfo.CurrentCulture, "{0:f}", date);
                    }
                }

                return msg;
            }
        }

        #endregion // IMainViewNavigation - String WindowCaption

        #region IMainViewNavigation - Boolean CanShowMainView

        /// <summary>
        /// Gets a <see cref="Boolean"/> value indicating whether the app can show its main view.
        /// </summary>
        public bool CanShowMainView
        {
            get
            {
                IComparisonTaskSource comparisonTaskSource = GetComparisonTaskSource();

                if (comparisonTaskSource == null)
                {
                    // False until the container can supply the task source.
                    return false;
                }

                return (comparisonTaskSource.CurrentDataSelection.Outing != null);
            }
        }

        #endregion // IMainViewNavigation - Boolean CanShowMainView

        #region IsOutingManagementVisible

        /// <summary>
        /// Gets a <see cref="Boolean"/> value indicating whether the outing management UI is visible.
        /// </summary>
        public bool IsOutingManagementVisible
        {
            get
            {
                return m_isOutingManagementVisible;
            }
            private set
            {
                m_isOutingManagementVisible = value;
                // No equality check, so PropertyChanged is raised on every assignment.
                this.RaisePropertyChanged(() => this.IsOutingManagementVisible);
            }
        }

        #endregion // IsOutingManagementVisible

        #region IsTimeRegionSelectionVisible

        /// <summary>
        /// Gets a <see cref="Boolean"/> value indicating whether the time-region selection editor is visible.
        /// </summary>
        public bool IsTimeRegionSelectionVisible
        {
            get
            {
                return Settings.Default.IsTimeRegionSelectionVisible;
            }

            set
            {
                // The settings file is written only when the value actually changes.
                if (Settings.Default.IsTimeRegionSelectionVisible != value)
                {
                    Settings.Default.IsTimeRegionSelectionVisible = value;
                    Settings.Default.Save();
                }
            }
        }

        #endregion // IsTimeRegionSelectionVisible

        #region IsDistanceMode

        /// <summary>
        /// Gets or sets which mode, distance or time, the Toolbox UI should use to display track/racing-line data.
        /// </summary>
        public bool IsDistanceMode
        {
            get
            {
                // Delegates to the shared manager. Change notification arrives through
                // m_distanceModeManager_IsDistanceModeChanged, so the setter raises nothing
                // itself.
                return this.m_distanceModeManager.IsDistanceMode;
            }

            set
            {
                this.m_distanceModeManager.IsDistanceMode = value;
            }
        }

        #endregion // IsDistanceMode

        #region ComparisonMode

        /// <summary>
        /// Gets or sets the comparison mode, best or datum.
        /// </summary>
        public ComparisonMode ComparisonMode
        {
            get
            {
                return this.m_comparisonModeManager.ComparisonMode;
            }

            set
            {
                this.m_comparisonModeManager.ComparisonMode = value;
            }
        }

        #endregion // ComparisonMode

        #region TrackName

        /// <summary>
        /// Gets the track name.
        /// </summary>
        public string TrackName
        {
            get
            {
                if (m_track == null)
                {
                    return null;
                }

                return m_track.Name;
            }
        }

        #endregion // TrackName

        #region ConfirmationDialogViewModel

        /// <summary>
        /// Gets the <see cref="ConfirmationDialogViewModel"/> for the confirmation dialog used by this application.
        /// </summary>
        public ConfirmationDialogViewModel ConfirmationDialogViewModel { get; private set; }

        #endregion // ConfirmationDialogViewModel

        #region ErrorDialogViewModel

        /// <summary>
        /// Gets the <see cref="ErrorDialogViewModel"/> for the error dialog used by this application.
        /// </summary>
        public ErrorDialogViewModel ErrorDialogViewModel { get; private set; }

        #endregion // ErrorDialogViewModel

        #region NavigateToOpenOutingUICommand

        /// <summary>
        /// Gets the command that causes the application to navigate to the open outing UI.
        /// </summary>
        public NavigateToOpenOutingUICommand NavigateToOpenOutingUICommand
        {
            get
            {
                // Resolved on first access and cached, so every later read returns the same
                // instance.
                if (this.m_navigateToOpenOutingUICommand == null)
                {
                    this.m_navigateToOpenOutingUICommand = this.m_container.Resolve<NavigateToOpenOutingUICommand>();
                }

                return this.m_navigateToOpenOutingUICommand;
            }
        }

        #endregion // NavigateToOpenOutingUICommand

        #region ToggleOutingManagement

        /// <summary>
        /// Gets the delegate command used to toggle the outing management bar.
        /// </summary>
        public DelegateCommand ToggleOutingManagement { get; private set; }

        private void OnToggleOutingManagement()
        {
            // Re-checked here because DataSelection_OutingChanged calls Execute directly, which
            // bypasses the command's CanExecute.
            if (CanToggleOutingManagement())
            {
                this.IsOutingManagementVisible = !IsOutingManagementVisible;
            }
        }

        private bool CanToggleOutingManagement()
        {
            return CanShowMainView;
        }

        #endregion

        #region NavigateToCompanyUriCommand

        /// <summary>
        /// Gets the command that instructs the view to connect to the company website in a browser window.
        /// </summary>
        public DelegateCommand NavigateToCompanyUriCommand { get; private set; }

        private void UpdateCompanyUri()
        {
            // Resolved at most once. If no provider is registered when this runs, the URI stays
            // null and the command stays disabled, because nothing else calls this method.
            if (this.m_companyUri == null && m_container.IsRegistered<IUriProvider>())
            {
                m_companyUri = m_container.Resolve<IUriProvider>().CompanyUri;
                this.NavigateToCompanyUriCommand.RaiseCanExecuteChanged();
            }
        }

        private bool CanExecuteNavigateToCompanyUriCommand()
        {
            return m_companyUri != null;
        }

        private void ExecuteNavigateToCompanyUriCommand()
        {
            // Process.Start hands the URI string to the shell's default handler. It is reachable
            // only through the command, whose CanExecute requires a non-null URI.
            Process.Start(m_companyUri.ToString());
        }

        #endregion // NavigateToCompanyUriCommand

        #region NavigateToTrackManagement

        /// <summary>
        /// Gets the command for navigating to the track management UI.
        /// </summary>
        public NavigateToTrackManagementUICommand NavigateToTrackManagement
        {
            get
            {
                if (this.m_navigateToTrackManagement == null)
                {
                    this.m_navigateToTrackManagement = m_container.Resolve<NavigateToTrackManagementUICommand>();
                }

                return this.m_navigateToTrackManagement;
            }
        }

        #endregion // NavigateToTrackManagement

        #region Helpers

        private IComparisonTaskSource GetComparisonTaskSource()
        {
            // Cached after the first successful resolve, so both selections are subscribed exactly
            // once. Both selections must be non-null here because the subscribe helper
            // dereferences its argument.
            if (m_comparisonTaskSource == null && m_container.IsRegistered<IComparisonTaskSource>())
            {
                m_comparisonTaskSource = m_container.Resolve<IComparisonTaskSource>();
                SubscribeToDataSelectionEvents(m_comparisonTaskSource.CurrentDataSelection);
                SubscribeToDataSelectionEvents(m_comparisonTaskSource.DatumDataSelection);
            }

            return m_comparisonTaskSource;
        }

        /// <summary>
        /// Fires for both the current and the datum selection. When the sender now has an outing,
        /// visibility flips, but only if the current selection has an outing, as CanShowMainView
        /// requires.
        /// </summary>
        private void DataSelection_OutingChanged(object sender, EventArgs e)
        {
            ToggleOutingManagement.RaiseCanExecuteChanged();
            this.RaisePropertyChanged(() => CanShowMainView);

            DataSelection dataSelection = sender as DataSelection;
            if (dataSelection != null && dataSelection.Outing != null)
            {
                ToggleOutingManagement.Execute();
            }
        }

        private void DataSelection_Terminating(object sender, EventArgs e)
        {
            // Removing a handler that is not attached is a no-op, so Dispose repeating this for an
            // already terminated selection has no effect.
            DataSelection dataSelection = sender as DataSelection;
            if (dataSelection != null)
            {
                this.UnsubscribeFromDataSelectionEvents(dataSelection);
            }
        }

        private void SubscribeToDataSelectionEvents(DataSelection dataSelection)
        {
            dataSelection.OutingProperties.PropertiesChanged += OutingProperties_PropertiesChanged;
            dataSelection.OutingChanged += DataSelection_OutingChanged;
            dataSelection.Terminating += DataSelection_Terminating;
        }

        private void OutingProperties_PropertiesChanged(object sender, EventArgs e)
        {
            // The caption derives from the outing date property, so any property change re-raises
            // it.
            this.RaisePropertyChanged(() => this.WindowCaption);
        }

        private void UnsubscribeFromDataSelectionEvents(DataSelection dataSelection)
        {
            dataSelection.OutingProperties.PropertiesChanged -= OutingProperties_PropertiesChanged;
            dataSelection.OutingChanged -= DataSelection_OutingChanged;
            dataSelection.Terminating -= DataSelection_Terminating;
        }

        private void m_distanceModeManager_IsDistanceModeChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => IsDistanceMode);
        }

        private void m_comparisonModeManager_ComparisonModeChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => ComparisonMode);
        }
                
        /// <summary>
        /// Called when the track has been set since the last time the outing was set.
        /// </summary>
        /// <param name="track">The track that has been set.</param>
        private void OnTrackSet(Track track)
        {
            // Must run before the assignment: UnHookTrack reads and nulls m_track, so the old
            // track stops calling m_track_NameChanged. A null track leaves nothing hooked and
            // TrackName returns null.
            this.UnHookTrack();
            this.m_track = track;
            this.HookupTrack();

            this.RaisePropertyChanged(() => TrackName);
        }

        /// <summary>
        /// Hooks up the events from track.
        /// </summary>
        private void HookupTrack()
        {
            if (m_track != null)
            {
                m_track.NameChanged += m_track_NameChanged;
            }
        }

        /// <summary>
        /// Unhooks events from the previously set track.
        /// </summary>
        private void UnHookTrack()
        {
            if (m_track != null)
            {
                m_track.NameChanged -= m_track_NameChanged;
                m_track = null;
            }
        }

        private void m_track_NameChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => this.TrackName);
        }

        #region IDisposable implementation

        /// <summary>
        /// Releases this object's resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable implementation

        #endregion // Helpers
    }
}
