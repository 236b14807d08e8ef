/*
 * Backs the settings view for a PDS log telemetry input and keeps the UI and the input's settings
 * in step. Source and DistanceChannel write straight through to Input.Settings. A change of Source
 * empties the cached list of length channels and re-checks whether the refresh command is enabled.
 * Refreshing opens the file and collects the channels whose quantity is Length. Lap-marker changes
 * on the input are merged into one rebuild on the dispatcher captured at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Qualefen.UI;
using DordaVio.DataAccess;
using Microsoft.Win32;
using DordaVio.Toolbox.TelemetryConverter.Input;
using System.Collections.Specialized;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.PdsLog
{
    internal class PdsLogTelemetryInputViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// OpenFileDialog filter in "display text|pattern" form.
        /// </summary>
        private const string s_fileFilter = "Pi Datasets|*.pds";

        /// <summary>
        /// Fixed option lists offered for binding.
        /// </summary>
        public IEnumerable<int> SupportedUpdateIntervals { get; } = new[] { 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 };
        public IEnumerable<double> SupportedPlaybackRates { get; } = new[] { 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100 };

        /// <summary>
        /// Filled only by OnRefreshLengthChannels and emptied whenever Source changes, because the
        /// names belong to the previously selected file.
        /// </summary>
        private readonly List<string> m_lengthChannels = new List<string>();
        /// <summary>
        /// Captured on the constructing thread, so lap-marker rebuilds run on whichever dispatcher
        /// created this object, normally the UI thread.
        /// </summary>
        private Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
        private bool m_updatingDistanceChannel;
        private bool m_lapMarkerRefreshPending;

        internal PdsLogTelemetryInputViewModel(PdsLogTelemetryInput input)
        {
            // Set input
            Input = input;

            // Wire up events
            Input.LapMarkers.CollectionChanged += LapMarkers_CollectionChanged;

            // Setup commands
            BrowseFilePathCommand = new SimpleCommand(OnBrowseFilePath);
            RefreshLengthChannels = new SimpleCommand(OnRefreshLengthChannels, OnCanRefreshLengthChannels);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribing here stops Input.LapMarkers from keeping this view model alive. With
        /// disposing false, nothing is done.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Input.LapMarkers.CollectionChanged -= LapMarkers_CollectionChanged;
            }
        }

        public PdsLogTelemetryInput Input { get; }

        public string Source
        {
            get => Input.Settings.Source;
            set
            {
                if (value != Source)
                {
                    // Apply value
                    Input.Settings.Source = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Source)));
                    // Clear Length Channels
                    m_lengthChannels.Clear();
                    // Notify that the length channels have changed
                    OnLengthChannelsChanged();
                    // Re-check if button should be enabled
                    RefreshLengthChannels.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Lazy iterator that yields the cached names, then the current distance channel if the
        /// cache lacks it. For example, with an empty cache and DistanceChannel "X", it yields only
        /// "X", so a bound selector still shows the saved choice.
        /// </summary>
        public IEnumerable<string> LengthChannels
        {
            get
            {
                foreach (var channelName in m_lengthChannels)
                    yield return channelName;

                // In case the contents of m_lengthChannels have been cleared, ensure the current distance channel still shows up in the collection
                if (!string.IsNullOrEmpty(DistanceChannel) && !m_lengthChannels.Contains(DistanceChannel))
                    yield return DistanceChannel;
            }
        }

        private void OnLengthChannelsChanged()
        {
            // Prevent the distance channel from being changed while the event is being raised
            m_updatingDistanceChannel = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LengthChannels)));
            m_updatingDistanceChannel = false;
        }

        public string DistanceChannel
        {
            get => Input.Settings.DistanceChannel;
            set
            {
                if (m_updatingDistanceChannel || value == DistanceChannel)
                    return;

                Input.Settings.DistanceChannel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DistanceChannel)));
                // LengthChannels is raised again because the iterator's last element depends on
                // DistanceChannel.
                OnLengthChannelsChanged();
            }
        }

        public SimpleCommand BrowseFilePathCommand { get; }        

        public SimpleCommand RefreshLengthChannels { get; }

        /// <summary>
        /// Stays null until the first lap-marker change has been processed.
        /// </summary>
        public DoubleCollection LapMarkers { get; private set; }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        private void OnBrowseFilePath()
        {
            var dlg = new OpenFileDialog
            {
                AddExtension = true,
                Filter = s_fileFilter,
                FileName = !string.IsNullOrEmpty(Input.Settings.Source) ? Path.GetFileName(Input.Settings.Source) : string.Empty,
                InitialDirectory = !string.IsNullOrEmpty(Input.Settings.Source) ? Path.GetDirectoryName(Input.Settings.Source) : string.Empty,
            };

            // ShowDialog returns a nullable bool, and cancel or null leaves Source untouched.
            // Assigning through the property triggers the cache clearing and notifications.
            if (dlg.ShowDialog().GetValueOrDefault())
                Source = dlg.FileName;
        }

        private bool OnCanRefreshLengthChannels()
        {
            // Only checks that a path is set, not that the file exists.
            return !string.IsNullOrEmpty(Input.Settings.Source);
        }

        private void OnRefreshLengthChannels()
        {
            // Cleared before opening, so a failed read leaves an empty list rather than names from
            // the old file.
            m_lengthChannels.Clear();

            using (var reader = new PdsFileReader())
            {
                // Any open or read exception is swallowed, leaving whatever names were added
                // before the failure.
                try
                {
                    reader.Open(Input.Settings.Source);
                    m_lengthChannels.AddRange(reader.Reader.GetAllChannelDescriptions()
                                                   .Where(cd => cd.Quantity == Quantity.Length)
                                                   .Select(cd => cd.Name));
                }
                catch
                {
                }
            }

            OnLengthChannelsChanged();
        }

        #endregion

        private void LapMarkers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This event gets fired loads of times in quick succession so ensure display refresh is only actioned once
            if (m_lapMarkerRefreshPending)
                return;

            m_lapMarkerRefreshPending = true;

            // BeginInvoke queues the rebuild without waiting, so a burst of changes produces one
            // rebuild.
            m_dispatcher.BeginInvoke(new Action(() =>
            {
                // Create new DoubleCollection (doesn't support notifications) to force the UI to refresh itself
                if (Input.LapMarkers.Any())
                    LapMarkers = new DoubleCollection(Input.LapMarkers.Select(l => (double)l.Time));
                else
                    LapMarkers = new DoubleCollection(new double[] { Input.StartTime, Input.EndTime });

                // With no markers, the two entries StartTime and EndTime are used instead.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LapMarkers)));
                // Reset only after notifying, so the next change schedules a fresh rebuild.
                m_lapMarkerRefreshPending = false;
            }));
        }
    }
}
