/*
 * A list box of map segment view models that watches the segment collections of a current, a datum
 * and a track map, plus map settings. Assigning a map moves the CollectionChanged subscription to
 * that map's Segments and schedules a rebuild on the dispatcher, and a pending flag per source
 * folds a burst of changes into one rebuild. Current and track rebuilds replace
 * SelectableCollection with view models of the segments, then a Loaded-priority pass hides
 * straight segments unless all segments are to be shown. The rebuild hooks are virtual so
 * subclasses can change what is built; the datum hook does nothing here.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI.Controls;

namespace Qualefen.Toolbox.Controls
{
    public class MapSegmentsListBox : SelectableCollectionListBox<MapSegmentViewModel>
    {
        #region MapSettings

        public static readonly DependencyProperty MapSettingsProperty =
            DependencyProperty.Register("MapSettings",
            typeof(IMapSettings),
            typeof(MapSegmentsListBox),
            new UIPropertyMetadata(OnMapSettingsChanged));

        public IMapSettings MapSettings
        {
            get { return (IMapSettings)GetValue(MapSettingsProperty); }
            set { SetValue(MapSettingsProperty, value); }
        }

        private static void OnMapSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapSegmentsListBox sender = (MapSegmentsListBox)d;

            sender.OnMapSettingsChanged();
        }

        /// <summary>
        /// Keeps the settings object that was subscribed, so the handler can be detached from it
        /// later; by the time the change callback runs, MapSettings already returns the new value.
        /// </summary>
        private IMapSettings m_mapSettings;

        /// <summary>
        /// The old settings are unsubscribed before the field is replaced; otherwise their
        /// ShowAllSegmentsChanged events would keep triggering visibility updates on this control
        /// after they are no longer assigned.
        /// </summary>
        private void OnMapSettingsChanged()
        {
            if (m_mapSettings != null)
                m_mapSettings.ShowAllSegmentsChanged -= m_mapSettings_ShowAllSegmentsChanged;
            m_mapSettings = MapSettings;
            if (m_mapSettings != null)
                m_mapSettings.ShowAllSegmentsChanged += m_mapSettings_ShowAllSegmentsChanged;

            UpdateItemVisibility();
        }

        /// <summary>
        /// With no settings object assigned, all segments count as shown and any assignment is
        /// dropped.
        /// </summary>
        public bool ShowAllSegments
        {
            get { return MapSettings != null ? MapSettings.ShowAllSegments : true; }
            set { if (MapSettings != null) MapSettings.ShowAllSegments = value; }
        }

        #endregion

        #region CurrentMap

        public static readonly DependencyProperty CurrentMapProperty =
            DependencyProperty.Register("CurrentMap",
                typeof(ICurrentMapModel),
                typeof(MapSegmentsListBox),
                new FrameworkPropertyMetadata(OnCurrentMapChanged));

        public ICurrentMapModel CurrentMap
        {
            get { return (ICurrentMapModel)GetValue(CurrentMapProperty); }
            set { SetValue(CurrentMapProperty, value); }
        }

        private static void OnCurrentMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapSegmentsListBox sender = d as MapSegmentsListBox;

            sender.OnCurrentMapChanged();
        }

        /// <summary>
        /// Segments collection of the current map that holds this control's CollectionChanged
        /// handler; it is stored so the handler can be removed when CurrentMap changes.
        /// </summary>
        private ObservableCollection<MapSegmentModel> m_currentMapSegments;
        /// <summary>
        /// True from the moment a rebuild is queued until it starts; change notifications arriving
        /// in that window queue nothing further.
        /// </summary>
        private bool m_currentMapUpdatePending;

        private void OnCurrentMapChanged()
        {
            if (m_currentMapSegments != null)
            {
                m_currentMapSegments.CollectionChanged -= m_currentMapSegments_CollectionChanged;
            }

            // A null CurrentMap leaves nothing subscribed; a rebuild is still queued, and the base
            // hook then leaves SelectableCollection as it was.
            m_currentMapSegments = CurrentMap != null ? CurrentMap.Segments : null;

            if (m_currentMapSegments != null)
            {
                m_currentMapSegments.CollectionChanged += m_currentMapSegments_CollectionChanged;
            }

            UpdateCurrentMapSegments();
        }

        #endregion

        #region DatumMap

        public static readonly DependencyProperty DatumMapProperty =
            DependencyProperty.Register("DatumMap",
                typeof(IDatumMapModel),
                typeof(MapSegmentsListBox),
                new FrameworkPropertyMetadata(OnDatumMapChanged));

        public IDatumMapModel DatumMap
        {
            get { return (IDatumMapModel)GetValue(DatumMapProperty); }
            set { SetValue(DatumMapProperty, value); }
        }

        private static void OnDatumMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapSegmentsListBox sender = d as MapSegmentsListBox;

            sender.OnDatumMapChanged();
        }

        /// <summary>
        /// Same roles as the current-map pair: the subscribed datum Segments collection and its
        /// rebuild-pending flag.
        /// </summary>
        private ObservableCollection<MapSegmentModel> m_datumMapSegments;
        private bool m_datumMapUpdatePending;

        private void OnDatumMapChanged()
        {
            if (m_datumMapSegments != null)
            {
                m_datumMapSegments.CollectionChanged -= m_datumMapSegments_CollectionChanged;
            }

            m_datumMapSegments = DatumMap != null ? DatumMap.Segments : null;

            if (m_datumMapSegments != null)
            {
                m_datumMapSegments.CollectionChanged += m_datumMapSegments_CollectionChanged;
            }

            UpdateDatumMapSegments();
        }

        #endregion

        #region TrackMap

        public static readonly DependencyProperty TrackMapProperty =
            DependencyProperty.Register("TrackMap",
                typeof(ITrackMapModel),
                typeof(MapSegmentsListBox),
                new FrameworkPropertyMetadata(OnTrackMapChanged));

        public ITrackMapModel TrackMap
        {
            get { return (ITrackMapModel)GetValue(TrackMapProperty); }
            set { SetValue(TrackMapProperty, value); }
        }

        private static void OnTrackMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapSegmentsListBox sender = d as MapSegmentsListBox;

            sender.OnTrackMapChanged();
        }

        /// <summary>
        /// Same roles as the current-map pair: the subscribed track Segments collection and its
        /// rebuild-pending flag.
        /// </summary>
        private ObservableCollection<MapSegmentModel> m_trackMapSegments;
        private bool m_trackMapUpdatePending;

        private void OnTrackMapChanged()
        {
            if (m_trackMapSegments != null)
            {
                m_trackMapSegments.CollectionChanged -= m_trackMapSegments_CollectionChanged;
            }

            m_trackMapSegments = TrackMap != null ? TrackMap.Segments : null;

            if (m_trackMapSegments != null)
            {
                m_trackMapSegments.CollectionChanged += m_trackMapSegments_CollectionChanged;
            }

            UpdateTrackMapSegments();
        }

        #endregion

        #region MapSegments

        /// <summary>
        /// Return the subscribed collections for subclasses; each is null when its map, or that
        /// map's Segments, is null.
        /// </summary>
        protected ObservableCollection<MapSegmentModel> CurrentMapSegments { get { return m_currentMapSegments; } }
        protected ObservableCollection<MapSegmentModel> DatumMapSegments { get { return m_datumMapSegments; } }
        protected ObservableCollection<MapSegmentModel> TrackMapSegments { get { return m_trackMapSegments; } }

        #endregion

        /// <summary>
        /// Makes the control look up a default style keyed on its own type rather than on its base
        /// type.
        /// </summary>
        static MapSegmentsListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MapSegmentsListBox),
                new FrameworkPropertyMetadata(typeof(MapSegmentsListBox)));
        }

        /// <summary>
        /// Marking boundary feedback handled stops touch panning past the end of the list from
        /// shifting the containing window.
        /// </summary>
        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
            base.OnManipulationBoundaryFeedback(e);
        }

        private void m_mapSettings_ShowAllSegmentsChanged(object sender, EventArgs e)
        {
            UpdateItemVisibility();
        }

        private void UpdateItemVisibility()
        {
            // A list with exactly one entry always shows it, even when straights are hidden.
            // Example: with hiding on, entries [corner, straight] leave the straight collapsed,
            // while a single straight entry stays visible.
            bool showAllSegments = ShowAllSegments || ListBoxItems.Count() == 1;

            foreach (ListBoxItem item in ListBoxItems)
            {
                // Null entries from ListBoxItems are skipped; every other entry's DataContext is
                // assumed to be a MapSegmentViewModel, and corners are always visible.
                if (item != null)
                {
                    item.Visibility = showAllSegments || !((MapSegmentViewModel)item.DataContext).IsStraight ?
                        Visibility.Visible :
                        Visibility.Collapsed;
                }
            }
        }

        private void UpdateCurrentMapSegments()
        {
            if (!m_currentMapUpdatePending)
            {
                // The flag is set before queuing and cleared inside the queued action before the
                // rebuild runs, so a change raised during the rebuild queues a fresh one instead
                // of being lost.
                m_currentMapUpdatePending = true;
                Dispatcher.BeginInvoke((Action)(() =>
                    {
                        m_currentMapUpdatePending = false;
                        OnUpdateCurrentMapSegments();
                        // Loaded priority is below Normal and Render, so this pass runs after
                        // pending layout work, when containers for the new items can exist to be
                        // shown or hidden.
                        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)UpdateItemVisibility);
                    }));
            }
        }

        protected virtual void OnUpdateCurrentMapSegments()
        {
            if (CurrentMapSegments != null)
            {
                // The default rebuild wraps each segment in a MapSegmentViewModel and passes
                // CurrentMap along; a null collection leaves the previous SelectableCollection in
                // place.
                SelectableCollection = new MapSegmentViewModelCollection(
                    from seg in CurrentMapSegments
                    select new MapSegmentViewModel(seg),
                    CurrentMap);
            }
        }

        private void m_currentMapSegments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCurrentMapSegments();
        }

        /// <summary>
        /// Datum rebuilds queue no visibility pass, since the base hook changes no list items.
        /// </summary>
        private void UpdateDatumMapSegments()
        {
            if (!m_datumMapUpdatePending)
            {
                m_datumMapUpdatePending = true;
                Dispatcher.BeginInvoke((Action)(() =>
                    {
                        m_datumMapUpdatePending = false;
                        OnUpdateDatumMapSegments();
                    }));
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to react to datum segment changes.
        /// </summary>
        protected virtual void OnUpdateDatumMapSegments() {}

        private void m_datumMapSegments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateDatumMapSegments();
        }

        /// <summary>
        /// Follows the same coalescing pattern as the current-map update, including the follow-up
        /// visibility pass.
        /// </summary>
        private void UpdateTrackMapSegments()
        {
            if (!m_trackMapUpdatePending)
            {
                m_trackMapUpdatePending = true;
                Dispatcher.BeginInvoke((Action)(() =>
                    {
                        m_trackMapUpdatePending = false;
                        OnUpdateTrackMapSegments();
                        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)UpdateItemVisibility);
                    }));
            }
        }

        protected virtual void OnUpdateTrackMapSegments()
        {
            if (TrackMapSegments != null)
            {
                // Current and track rebuilds both assign SelectableCollection, so whichever runs
                // last decides which map's segments the list shows.
                SelectableCollection = new MapSegmentViewModelCollection(
                    from seg in TrackMapSegments
                    select new MapSegmentViewModel(seg),
                    TrackMap);
            }
        }

        private void m_trackMapSegments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTrackMapSegments();
        }
    }
}
