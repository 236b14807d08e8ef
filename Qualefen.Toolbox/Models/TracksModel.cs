/*
 * Keeps the selected track in step with a TrackManager's track collection. The constructor
 * subscribes to the manager's collection changes and starts an asynchronous refresh. Assigning
 * CurrentTrack raises CurrentTrackChanged and then publishes CurrentTrackSetEvent. AddTrack sets a
 * pending flag so that the next Add notification selects the new track, while Add notifications
 * with the flag clear leave the selection alone. Dispose cancels any refresh still running and
 * unsubscribes from the manager.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using DordaVio;
using Qualefen.Toolbox.Tracks;
using Microsoft.Practices.Prism.Events;
using Qualefen.Toolbox.Events;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.Models
{
    public class TracksModel : IDisposable
    {
        private IEventAggregator m_eventAggregator;
        private TrackManager m_trackManager;

        private CancellationTokenSource m_cancellationTokenSource;
        private Track m_currentTrack;

        private bool m_pendingTrackCreation;

        public TracksModel(IEventAggregator eventAggregator, TrackManager trackManager)
        {
            m_eventAggregator = eventAggregator;

            m_trackManager = trackManager;
            // Subscribing before the refresh starts means collection changes raised by that
            // refresh reach the handler.
            m_trackManager.TracksCollectionChanged += new NotifyCollectionChangedEventHandler(m_trackManager_TracksCollectionChanged);
            RefreshTracks();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear all property values that maybe have been set
                // when the class was instantiated
                m_eventAggregator = null;
                m_currentTrack = null;

                if (m_cancellationTokenSource != null)
                {
                    m_cancellationTokenSource.Cancel();
                }

                if (m_trackManager != null)
                {
                    // A new delegate instance still removes the handler, because delegate equality
                    // compares target and method.
                    m_trackManager.TracksCollectionChanged -= new NotifyCollectionChangedEventHandler(m_trackManager_TracksCollectionChanged);
                    m_trackManager = null;
                }
            }
        }

        public TrackManager TrackManager
        {
            get { return m_trackManager; }
        }

        public Track CurrentTrack
        {
            get { return m_currentTrack; }
            set
            {
                // Assigning the track already held raises no events.
                if (m_currentTrack != value)
                {
                    m_currentTrack = value;
                    OnCurrentTrackChanged(EventArgs.Empty);

                    // After Dispose the aggregator is null, so only the local CurrentTrackChanged
                    // event is raised.
                    if (m_eventAggregator != null)
                    {
                        m_eventAggregator.GetEvent<CurrentTrackSetEvent>().Publish(m_currentTrack);
                    }
                }
            }
        }

        public event EventHandler CurrentTrackChanged;

        /// <summary>
        /// All exceptions are caught inside, so this async void method never lets one escape to the
        /// caller's context.
        /// </summary>
        private async void RefreshTracks()
        {
            m_cancellationTokenSource = new CancellationTokenSource();
            try
            {
                await m_trackManager.Refresh(m_cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                // A failed refresh leaves the tracks as they were.
            }
            finally
            {
                // Clearing the source once the refresh ends means a later Dispose has nothing to
                // cancel.
                m_cancellationTokenSource = null;
            }
        }

        internal bool AddTrack(IMapModel mapModel, string name, out string errorMessage)
        {
            // The flag is raised before the manager is called, so an Add notification raised from
            // inside AddTrack still selects the new track.
            m_pendingTrackCreation = true;
            errorMessage = null;

            CurrentTrack = null;

            var track = mapModel.ToTrack(name);
            // If ToTrack returns null, the manager is never called, the result is false and
            // errorMessage stays null.
            var result = track != null && m_trackManager.AddTrack(track.Name, track, out errorMessage);

            if (result == false)
            {
                // Clearing the flag on failure stops a later refresh-driven Add from being taken
                // as the new track.
                m_pendingTrackCreation = false;
            }

            return result;
        }

        internal bool RemoveTrack(TrackManagerEntry track, out string errorMessage)
        {
            // The selection is cleared here because the Remove notification leaves CurrentTrack
            // untouched.
            if (CurrentTrack == track.Track)
            {
                CurrentTrack = null;
            }

            return m_trackManager.DeleteTrack(track, out errorMessage);
        }

        private void m_trackManager_TracksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    //New tracks are set to current track only if it's a result of create new track instead of being a result of refresh tracks after 
                    //a session downloaded
                    if (m_pendingTrackCreation)
                    {
                        // When several entries arrive in one notification, only the first is
                        // selected.
                        CurrentTrack = e.NewItems.Cast<TrackManagerEntry>().First().Track;
                        m_pendingTrackCreation = false;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // A replacement always becomes the current track, whichever track was selected
                    // before.
                    CurrentTrack = e.NewItems.Cast<TrackManagerEntry>().First().Track;
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset clears the selection.
                    CurrentTrack = null;
                    break;
                default:
                    throw new UnexpectedEnumValueException("e.Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
            }
        }

        protected virtual void OnCurrentTrackChanged(EventArgs args)
        {
            // Copying the handler to a local stops an unsubscribe between the null check and the
            // call from causing a null invocation.
            var handler = CurrentTrackChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
