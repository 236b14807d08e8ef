using System;
using Qualefen.Toolbox.Properties;
using Microsoft.Practices.Prism.ViewModel;

namespace Qualefen.Toolbox.ViewModels
{
    using System.Collections.ObjectModel;
    using Infrastructure;

    /// <summary>
    /// View model for the Settings.
    /// </summary>
    public class SettingsViewModel : NotificationObject, IDisposable
    {
        //==========================================================================================
        // Constructor & destructor
        //==========================================================================================

        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        /// <param name="unitSchemeManager">The unit scheme manager.</param>
        /// <param name="tracks">The tracks.</param>
        public SettingsViewModel(IUnitSchemeManager unitSchemeManager, TracksViewModel tracks)
        {
            m_unitSchemeManager = unitSchemeManager;
            m_tracks = tracks;
        }

        //==========================================================================================
        // IDisposable Members
        //==========================================================================================

        /// <summary>
        /// Releases the unmanaged and - optionally - the managed resources used by the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged and - optionally - the managed resources used by the object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the manager is released. The tracks reference stays, so Tracks and Regions
                // still answer after disposal.
                m_unitSchemeManager = null;
            }
        }

        //==========================================================================================
        // Properties
        //==========================================================================================

        /// <summary>
        /// Unit scheme.
        /// </summary>
        public UnitScheme UnitScheme
        {
            // The stored preference, read from user settings on each get. It can differ from
            // ActiveUnitScheme, which comes from the manager.
            get { return Settings.Default.UnitScheme; }
            set
            {
                // Equal values are ignored, so setting the same scheme again neither saves the
                // settings nor raises a change.
                if (value != Settings.Default.UnitScheme)
                {
                    Settings.Default.UnitScheme = value;
                    // Saved immediately so the choice survives a restart.
                    Settings.Default.Save();

                    RaisePropertyChanged(() => UnitScheme);
                }
            }
        }

        /// <summary>
        /// The active unit scheme.
        /// </summary>
        public UnitScheme ActiveUnitScheme
        {
            // Valid only before Dispose, which clears the manager reference. After that this
            // getter throws a NullReferenceException.
            get { return m_unitSchemeManager.UnitScheme; }
        }

        /// <summary>
        /// Track regions.
        /// </summary>
        public ObservableCollection<TrackRegionViewModel> Regions
        {
            // Forwards to the tracks view model on each read, and nothing is cached here.
            get { return m_tracks.Regions; }
        }

        /// <summary>
        /// Tracks.
        /// </summary>
        public TracksViewModel Tracks
        {
            get { return m_tracks; }
        }

        //==========================================================================================
        // Member Data
        //==========================================================================================

        /// <summary>
        /// Unit scheme manager.
        /// </summary>
        private IUnitSchemeManager m_unitSchemeManager;

        /// <summary>
        /// Tracks.
        /// </summary>
        private TracksViewModel m_tracks;
    }
}
