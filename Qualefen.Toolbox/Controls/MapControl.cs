/*
 * Shows track, current and datum map models on a map from the WPF map control, and wires the
 * optional template buttons and the arrow keys to panning, zooming, resetting and playback.
 * Setting a map model property calls HookupMap, which subscribes to that model's change events and
 * refits the view. ZoomAndCenterMap picks the locations to show (current map before datum map
 * before track map), and UpdateZoom fits them with a margin. Controls that share a
 * SynchronizedViewGroup name share a center and zoom level through static dictionaries: when one
 * control's view change ends, it stores its view and pushes it to the other members. A click moves
 * the cursor of the current or datum map to the nearest hit-tested location, and the task from
 * Source supplies the playback controller that drives IsPlaying. The constructor's subscription to
 * MapConfigurationChecker is removed only in Dispose.
 */
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Maps.MapControl.WPF.Core;
using Microsoft.Maps.MapControl.WPF.Overlays;
using Microsoft.Practices.Unity;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// The template must provide PART_Map, because OnApplyTemplate uses it without a null check.
    /// The button parts are optional: ConnectButton skips any part that is missing or is not a
    /// ButtonBase.
    /// </summary>
    [TemplatePart(Name = PART_Map, Type = typeof(Map))]
    [TemplatePart(Name = PART_PanUpButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_PanDownButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_PanLeftButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_PanRightButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_PanResetButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_ZoomInButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_ZoomOutButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_PlayButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_PauseButton, Type = typeof(ButtonBase))]
    public class MapControl : Control, IDisposable
    {
        #region Types

        /// <summary>
        /// Each value moves the target center by the visible span divided by PanIncrements, and Pan
        /// throws for any value outside these four.
        /// </summary>
        private enum PanDirection
        {
            Up,
            Down,
            Left,
            Right
        }

        /// <summary>
        /// Zoom steps by ZoomIncrement, clamped between MinimumZoom and MaximumZoom.
        /// </summary>
        private enum ZoomDirection
        {
            In,
            Out
        }

        /// <summary>
        /// Selection fits the selected locations of the first model that has any, and All fits
        /// every location of the first model that has any.
        /// </summary>
        private enum ZoomRegion
        {
            Selection,
            All
        }

        #endregion

        #region Constants

        /// <summary>
        /// These names are looked up in the applied template, so they must match the element names
        /// in the control's style.
        /// </summary>
        private const string PART_Map = "PART_Map";
        private const string PART_PanUpButton = "PART_PanUpButton";
        private const string PART_PanDownButton = "PART_PanDownButton";
        private const string PART_PanLeftButton = "PART_PanLeftButton";
        private const string PART_PanRightButton = "PART_PanRightButton";
        private const string PART_PanResetButton = "PART_PanResetButton";
        private const string PART_ZoomInButton = "PART_ZoomInButton";
        private const string PART_ZoomOutButton = "PART_ZoomOutButton";
        private const string PART_PlayButton = "PART_PlayButton";
        private const string PART_PauseButton = "PART_PauseButton";
        /// <summary>
        /// OnApplyTemplate passes this to ApplicationIdCredentialsProvider. A
        /// CredentialsInvalidException reported through LoadingError starts the credentials timer.
        /// </summary>
        private const string CredentialsProviderId = "YOUR_BING_MAPS_KEY";
        /// <summary>
        /// The default margin is a fraction of the control size on each side. On a 400 by 300
        /// control, UpdateZoom leaves 60 pixels at the left and right and 45 at the top and bottom.
        /// </summary>
        private const double DefaultMarginProportion = 0.15;
        /// <summary>
        /// The default fraction of the mean visible span, in degrees, that HitTestThreshold uses as
        /// the hit-test radius.
        /// </summary>
        private const double DefaultHitTestProportion = 0.05;
        /// <summary>
        /// The default divisor for each pan step: 5 moves the center by a fifth of the visible
        /// height or width.
        /// </summary>
        private const double DefaultPanIncrements = 5;
        /// <summary>
        /// These limits bound only the zoom buttons. Automatic fitting is capped by
        /// MaximumAutoZoom, one level below MaximumZoom.
        /// </summary>
        private const double MinimumZoom = 0.75;
        private const double MaximumZoom = 21;
        /// <summary>
        /// Each zoom button press changes ZoomLevel by half a level. For example, 20.8 zoomed in
        /// becomes min(21.3, 21) = 21.
        /// </summary>
        private const double ZoomIncrement = 0.5;
        private const double MaximumAutoZoom = 20;
        /// <summary>
        /// The name of the text block in the map's visual tree that m_map_LayoutUpdated looks for
        /// in order to hide it.
        /// </summary>
        private const string ErrorMessageTextBlock = "ErrorMessage";

        #endregion

        #region Fields

        public static readonly DependencyProperty MapSettingsProperty =
            DependencyProperty.Register("MapSettings", typeof(IMapSettings), typeof(MapControl), new FrameworkPropertyMetadata());

        /// <summary>
        /// The track editor used by the mouse capture and move overrides. When it is null, dragging
        /// a handle starts and ends no edit.
        /// </summary>
        public static readonly DependencyProperty EditorProperty =
            DependencyProperty.Register("Editor", typeof(TrackEditorViewModel), typeof(MapControl), new FrameworkPropertyMetadata());

        /// <summary>
        /// Each of the three map model properties calls HookupMap on change, which moves the event
        /// subscriptions from the old model to the new one and forces a refit.
        /// </summary>
        public static readonly DependencyProperty TrackMapProperty =
            DependencyProperty.Register("TrackMap", typeof(ITrackMapModel), typeof(MapControl), new FrameworkPropertyMetadata(OnTrackMapChanged));

        public static readonly DependencyProperty CurrentMapProperty =
            DependencyProperty.Register("CurrentMap", typeof(ICurrentMapModel), typeof(MapControl), new FrameworkPropertyMetadata(OnCurrentMapChanged));

        public static readonly DependencyProperty DatumMapProperty =
            DependencyProperty.Register("DatumMap", typeof(IDatumMapModel), typeof(MapControl), new FrameworkPropertyMetadata(OnDatumMapChanged));

        /// <summary>
        /// Read-only from outside. Only m_map_MouseMove and m_map_MouseLeave set it, to the
        /// current-map location under the pointer or to null.
        /// </summary>
        public static readonly DependencyPropertyKey ClosestLocationPropertyKey =
            DependencyProperty.RegisterReadOnly("ClosestLocation", typeof(MapLocationModel), typeof(MapControl), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ClosestLocationProperty =
            ClosestLocationPropertyKey.DependencyProperty;

        /// <summary>
        /// OnMarginProportionChanged calls UpdateZoom(false), so a new margin moves the view only
        /// before the first fit or when a zoom location is out of view.
        /// </summary>
        public static readonly DependencyProperty MarginProportionProperty =
            DependencyProperty.Register("MarginProportion", typeof(double), typeof(MapControl), new FrameworkPropertyMetadata(DefaultMarginProportion, new PropertyChangedCallback(OnMarginProportionChanged)));

        /// <summary>
        /// Scales HitTestThreshold, which is used for pointer hover, clicks and snapping segment
        /// ends.
        /// </summary>
        public static readonly DependencyProperty HitTestProportionProperty =
            DependencyProperty.Register("HitTestProportion", typeof(double), typeof(MapControl), new FrameworkPropertyMetadata(DefaultHitTestProportion));

        /// <summary>
        /// Pan divides the visible height or width by this value to get one step.
        /// </summary>
        public static readonly DependencyProperty PanIncrementsProperty = 
            DependencyProperty.Register("PanIncrements", typeof(double), typeof(MapControl), new FrameworkPropertyMetadata(DefaultPanIncrements));

        /// <summary>
        /// Chooses the default ZoomRegion for ZoomAndCenterMap(bool). When false,
        /// CenterMapAroundCursor does nothing.
        /// </summary>
        public static readonly DependencyProperty ZoomFollowsSelectedLocationsProperty = 
            DependencyProperty.Register("ZoomFollowsSelectedLocations", typeof(bool), typeof(MapControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Read by OnRenderSizeChanged after the first fit. None keeps the view, ZoomInAndOut
        /// forces a refit, and any other value refits only when a zoom location has left the view.
        /// </summary>
        public static readonly DependencyProperty ZoomOnResizeModeProperty = 
            DependencyProperty.Register("ZoomOnResizeMode", typeof(MapZoomOnResizeMode), typeof(MapControl), new FrameworkPropertyMetadata(MapZoomOnResizeMode.ZoomOut));

        /// <summary>
        /// Starts true and is then refreshed from MapConfigurationChecker. The private setter also
        /// decides the map mode and, when false, stops credential retries.
        /// </summary>
        public static readonly DependencyPropertyKey DataConnectionAvailablePropertyKey =
            DependencyProperty.RegisterReadOnly("DataConnectionAvailable", typeof(bool), typeof(MapControl), new FrameworkPropertyMetadata(true)); 

        public static readonly DependencyProperty DataConnectionAvailableProperty = 
            DataConnectionAvailablePropertyKey.DependencyProperty;

        /// <summary>
        /// OnSourceChanged moves the TaskChanged subscription to the new source and rehooks its
        /// task.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(IComparisonTaskSource), typeof(MapControl), new FrameworkPropertyMetadata(OnSourceChanged));

        public static readonly DependencyProperty ShowPlaybackControlsProperty = 
            DependencyProperty.Register("ShowPlaybackControls", typeof(bool), typeof(MapControl), new PropertyMetadata(true));

        /// <summary>
        /// A change rebuilds the aerial mode with matching labels. While there is no data
        /// connection, the map stays in Mercator mode and the value is ignored.
        /// </summary>
        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register("ShowLabels", typeof(bool), typeof(MapControl), new FrameworkPropertyMetadata(OnShowLabelsChanged));

        /// <summary>
        /// The key is private, so only HookupTask, CleanupTask and the controller state handler can
        /// set IsPlaying.
        /// </summary>
        private static readonly DependencyPropertyKey IsPlayingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsPlaying", typeof(bool), typeof(MapControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPlayingProperty =
            IsPlayingPropertyKey.DependencyProperty;

        /// <summary>
        /// Set in OnApplyTemplate and cleared by Dispose. Most methods return early while it is
        /// null.
        /// </summary>
        private Map m_map;
        /// <summary>
        /// Becomes true once the scale's distance unit has been set, so later Loaded events skip
        /// the work. It stays false when no scale, container or unit scheme manager is found, which
        /// lets the next load try again.
        /// </summary>
        private bool m_updatedMapUnitScheme;
        /// <summary>
        /// Exists only while credentials are being retried. StartCredentialsTimer and
        /// StopCredentialsTimer create and release it.
        /// </summary>
        private DispatcherTimer m_credentialsTimer;
        /// <summary>
        /// The models hooked last, kept so HookupMap can unsubscribe from the old model when its
        /// dependency property changes.
        /// </summary>
        private IMapModel m_trackMap;
        private IMapModel m_currentMap;
        private IMapModel m_datumMap;
        /// <summary>
        /// The task from Source and its playback controller. HookupTask sets both, and CleanupTask
        /// clears both along with their subscriptions.
        /// </summary>
        private Task m_task;
        private PlaybackController m_controller;
        /// <summary>
        /// The distinct locations last chosen by ZoomAndCenterMap, which resize and margin changes
        /// refit. It is a deferred LINQ query, so every Any, Count or First enumerates the source
        /// collection again.
        /// </summary>
        private IEnumerable<MapLocationModel> m_zoomLocations;
        /// <summary>
        /// False until the first SetView in UpdateZoom succeeds. Until then, every resize does a
        /// forced fit and UpdateZoom always refits.
        /// </summary>
        private bool m_setSize;
        /// <summary>
        /// The press point, used to tell a click from a drag. A drag starts once the pointer moves
        /// the system drag distance from here while the map holds the mouse.
        /// </summary>
        private Point m_mouseDownPoint;
        private bool m_dragging;
        /// <summary>
        /// This flag is static, so while SetCursorLocation writes a cursor position it silences
        /// map_SelectedLocationsChanged in every MapControl, not just this one.
        /// </summary>
        private static bool s_updatingCursorPosition;

        /// <summary>
        /// Membership is kept in s_synchronizedViewGroup. A null or whitespace name means the
        /// control is in no group.
        /// </summary>
        public static readonly DependencyProperty SynchronizedViewGroupProperty =
            DependencyProperty.Register("SynchronizedViewGroup", typeof(string), typeof(MapControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSynchronizedViewGroupChanged)));

        /// <summary>
        /// The last center and zoom level stored for each group name, shared by all instances.
        /// map_SegmentsChanged clears every group's entry.
        /// </summary>
        private static readonly Dictionary<string, MapViewProperties> s_sharedViewProperties =
            new Dictionary<string, MapViewProperties>();

        /// <summary>
        /// The member controls of each group. A group's entry is removed when its last member
        /// leaves.
        /// </summary>
        private static readonly Dictionary<string, IList<MapControl>> s_synchronizedViewGroup =
            new Dictionary<string, IList<MapControl>>();

        /// <summary>
        /// The interval between credentials provider resets while the map keeps showing its loading
        /// error.
        /// </summary>
        private static readonly TimeSpan CredentialsTimerInterval = TimeSpan.FromSeconds(5);

        #endregion

        #region Constructors

        /// <summary>
        /// Points the default style key at this type, so the control's template comes from the
        /// theme style registered for MapControl.
        /// </summary>
        static MapControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MapControl),
                new FrameworkPropertyMetadata(typeof(MapControl)));
        }

        /// <summary>
        /// Runs before any template exists, so the UpdateMapMode call inside the
        /// DataConnectionAvailable setter does nothing until m_map is set.
        /// </summary>
        public MapControl()
        {
            MapConfigurationChecker.HaveConfigurationChanged += MapConfigurationCheck_HaveConfigurationChanged;
            DataConnectionAvailable = MapConfigurationChecker.HaveConfiguration;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removes the configuration subscription, releases the task and controller, stops the
        /// timer and detaches every map handler. It then drops the map reference so later calls
        /// find no map.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                MapConfigurationChecker.HaveConfigurationChanged -= MapConfigurationCheck_HaveConfigurationChanged;

                CleanupTask();

                StopCredentialsTimer();

                if (m_map != null)
                {
                    m_map.IsVisibleChanged -= m_map_IsVisibleChanged;
                    m_map.LayoutUpdated -= m_map_LayoutUpdated;
                    m_map.Loaded -= m_map_Loaded;
                    m_map.LoadingError -= m_map_LoadingError;
                    m_map.LostKeyboardFocus -= m_map_LostKeyboardFocus;

                    m_map.MouseLeftButtonDown -= m_map_MouseLeftButtonDown;
                    m_map.MouseLeftButtonUp -= m_map_MouseLeftButtonUp;
                    m_map.MouseMove -= m_map_MouseMove;
                    m_map.MouseLeave -= m_map_MouseLeave;
                    m_map.ViewChangeEnd -= m_map_ViewChangeEnd;

                    m_map = null;
                }
            }
        }

        /// <summary>
        /// The map's data context is this control, so bindings on the map inside the template read
        /// the control's properties.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // PART_Map is required: the lines that follow use it without a null check.
            m_map = (Map)Template.FindName(PART_Map, this);
            m_map.DataContext = this;
            m_map.CredentialsProvider = new ApplicationIdCredentialsProvider(CredentialsProviderId);

            m_map.IsVisibleChanged += m_map_IsVisibleChanged;
            m_map.LayoutUpdated += m_map_LayoutUpdated;
            m_map.Loaded += m_map_Loaded;
            m_map.LoadingError += m_map_LoadingError;
            m_map.LostKeyboardFocus += m_map_LostKeyboardFocus;

            m_map.MouseLeftButtonDown += m_map_MouseLeftButtonDown;
            m_map.MouseLeftButtonUp += m_map_MouseLeftButtonUp;
            m_map.MouseMove += m_map_MouseMove;
            m_map.MouseLeave += m_map_MouseLeave;
            m_map.ViewChangeEnd += m_map_ViewChangeEnd;

            // Applies the mode for the current connection state and any view already stored for
            // this control's group before the buttons are wired.
            UpdateMapMode();
            UpdateViewFromSharedProperties();

            ConnectButton(PART_PanUpButton, () => Pan(PanDirection.Up));
            ConnectButton(PART_PanDownButton, () => Pan(PanDirection.Down));
            ConnectButton(PART_PanLeftButton, () => Pan(PanDirection.Left));
            ConnectButton(PART_PanRightButton, () => Pan(PanDirection.Right));
            ConnectButton(PART_PanResetButton, () => ZoomAndCenterMap(true, ZoomRegion.All));
            ConnectButton(PART_ZoomInButton, () => Zoom(ZoomDirection.In));
            ConnectButton(PART_ZoomOutButton, () => Zoom(ZoomDirection.Out));
            // When SeekTime has reached TimeRange, Play first seeks to 0 so playback starts from
            // the beginning.
            ConnectControllerButton(PART_PlayButton, () =>
            {
                if (m_controller.SeekTime == m_controller.TimeRange)
                    m_controller.Seek(0);

                m_controller.Play();
            });
            ConnectControllerButton(PART_PauseButton, () => m_controller.Pause());
        }

        /// <summary>
        /// A view stored for the group takes priority over local fitting. Otherwise, the first size
        /// change does a forced fit and later ones follow ZoomOnResizeMode.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            MapViewProperties mvp;
            if (IsSynchronizedViewGroupActive && s_sharedViewProperties.TryGetValue(SynchronizedViewGroup, out mvp))
                UpdateViewFromSharedProperties();
            else if (!m_setSize)
                ZoomAndCenterMap(true);
            else
            {
                if (ZoomOnResizeMode != MapZoomOnResizeMode.None)
                    UpdateZoom(ZoomOnResizeMode == MapZoomOnResizeMode.ZoomInAndOut);
            }
        }

        /// <summary>
        /// Moves keyboard focus to the map for arrow-key panning, unless the press lands on or
        /// inside an IDraggable element, which keeps its own focus.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (m_map != null && !IsIDraggable(e.OriginalSource as DependencyObject))
                Keyboard.Focus(m_map);
        }

        /// <summary>
        /// Arrow keys that no child has already handled pan one step and are then marked handled,
        /// so they do not bubble further.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (!e.Handled)
            {
                switch (e.Key)
                {
                    case Key.Up:
                        Pan(PanDirection.Up);
                        e.Handled = true;
                        break;
                    case Key.Down:
                        Pan(PanDirection.Down);
                        e.Handled = true;
                        break;
                    case Key.Left:
                        Pan(PanDirection.Left);
                        e.Handled = true;
                        break;
                    case Key.Right:
                        Pan(PanDirection.Right);
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// A handle of the track editor starts its edit when it takes the mouse: the end of the
        /// selected segment edits the segments, the end of a marker edits that marker unless
        /// another marker is being edited.
        /// </summary>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            DraggableSegmentEndPushpin pushpin = e.OriginalSource as DraggableSegmentEndPushpin;
            if (Editor != null && pushpin != null)
            {
                if (pushpin.DataContext is MapSegmentModel)
                    Editor.BeginEditingSegments();
                else if (!Editor.IsEditingMarkers)
                    Editor.BeginEditingMarker((MapMarkerModel)pushpin.DataContext);
            }
        }

        /// <summary>
        /// The dragged segment end moves to the track location under the pointer where the track
        /// map allows it; the dragged marker end follows the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            DraggableSegmentEndPushpin pushpin = e.OriginalSource as DraggableSegmentEndPushpin;
            if (Editor != null && pushpin != null && pushpin.IsDragging)
            {
                Location location = m_map.ViewportPointToLocation(e.GetPosition(m_map));

                if (pushpin.DataContext is MapSegmentModel)
                    TrackMap.UpdateSegmentEnd((MapSegmentModel)pushpin.DataContext, TrackMap.HitTest(location, HitTestThreshold));
                else if (pushpin.DataContext == Editor.EditingMarker)
                {
                    // The pushpin holds the marker's own start or end location.
                    pushpin.Location.Latitude = location.Latitude;
                    pushpin.Location.Longitude = location.Longitude;
                    Redraw();
                }
            }
        }

        /// <summary>
        /// Releasing a handle ends its edit. A marker the editor refuses stays the edited one, so
        /// resuming needs nothing more than dragging its ends again.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            DraggableSegmentEndPushpin pushpin = e.OriginalSource as DraggableSegmentEndPushpin;
            if (Editor != null && pushpin != null)
            {
                if (pushpin.DataContext is MapSegmentModel)
                    Editor.EndEditingSegments();
                else if (pushpin.DataContext == Editor.EditingMarker)
                    Editor.EndEditingMarker(Editor.EditingMarker, () => { });
            }
        }

        /// <summary>
        /// Missing or non-button parts are skipped silently. Each click invokes the captured
        /// action.
        /// </summary>
        private void ConnectButton(string partName, Action action)
        {
            ButtonBase button = Template.FindName(partName, this) as ButtonBase;

            if (button != null)
                button.Click += (sender, e) => action();
        }

        /// <summary>
        /// Checks m_controller at click time rather than when the button is wired, because the task
        /// and controller can change after the template is applied.
        /// </summary>
        private void ConnectControllerButton(string partName, Action action)
        {
            ConnectButton(partName, () =>
            {
                if (m_controller != null)
                    action();
            });
        }

        /// <summary>
        /// Marker changes do not refit the view; they only force the map to redraw its content.
        /// </summary>
        private void map_MarkersChanged(object sender, EventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// New segments clear the stored view of every group, not only this control's. The refit is
        /// not forced, so the view moves only if no fit has happened yet or a location lies outside
        /// it.
        /// </summary>
        private void map_SegmentsChanged(object sender, EventArgs e)
        {
            s_sharedViewProperties.Clear();

            ZoomAndCenterMap(false);
        }

        /// <summary>
        /// Ignored while SetCursorLocation writes a cursor or an IDraggable has keyboard focus, so
        /// clicks and handle drags do not refit. A change caused by the task cursor only recenters,
        /// and any other change forces a fit.
        /// </summary>
        private void map_SelectedLocationsChanged(object sender, SelectedLocationsChangedEventArgs e)
        {
            if (!s_updatingCursorPosition && !(Keyboard.FocusedElement is IDraggable))
            {
                if (e.InResponseToTaskCursorChange)
                    CenterMapAroundCursor();
                else
                    ZoomAndCenterMap(true);
            }
        }

        #endregion

        #region Map Properties and Events

        public Map Map
        {
            get { return m_map; }
        }

        public IMapSettings MapSettings
        {
            get { return (IMapSettings)GetValue(MapSettingsProperty); }
            set { SetValue(MapSettingsProperty, value); }
        }

        public TrackEditorViewModel Editor
        {
            get { return (TrackEditorViewModel)GetValue(EditorProperty); }
            set { SetValue(EditorProperty, value); }
        }

        public ITrackMapModel TrackMap
        {
            get { return (ITrackMapModel)GetValue(TrackMapProperty); }
            set { SetValue(TrackMapProperty, value); }
        }
        
        /// <summary>
        /// The static callbacks cast the sender to MapControl and forward to an instance method
        /// that hooks the matching backing field.
        /// </summary>
        private static void OnTrackMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapControl mapControl = (MapControl)d;
            mapControl.OnTrackMapChanged();
        }

        private void OnTrackMapChanged()
        {
            HookupMap(TrackMap, ref m_trackMap);
        }

        public ICurrentMapModel CurrentMap
        {
            get { return (ICurrentMapModel)GetValue(CurrentMapProperty); }
            set { SetValue(CurrentMapProperty, value); }
        }

        private static void OnCurrentMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapControl mapControl = (MapControl)d;
            mapControl.OnCurrentMapChanged();
        }

        private void OnCurrentMapChanged()
        {
            HookupMap(CurrentMap, ref m_currentMap);
        }

        public IDatumMapModel DatumMap
        {
            get { return (IDatumMapModel)GetValue(DatumMapProperty); }
            set { SetValue(DatumMapProperty, value); }
        }
    
        private static void OnDatumMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapControl mapControl = (MapControl)d;
            mapControl.OnDatumMapChanged();
        }

        private void OnDatumMapChanged()
        {
            HookupMap(DatumMap, ref m_datumMap);
        }

        public MapLocationModel ClosestLocation
        {
            get { return (MapLocationModel)GetValue(ClosestLocationProperty); }
            private set { SetValue(ClosestLocationPropertyKey, value); }
        }

        /// <summary>
        /// The hit-test radius in degrees: the mean of the visible width and height times
        /// HitTestProportion. A view 2 degrees wide and 1 high with 0.05 gives (2 + 1) / 2 * 0.05 =
        /// 0.075. It is 0 before a template is applied.
        /// </summary>
        public double HitTestThreshold
        {
            get { return m_map == null ? 0 : (m_map.BoundingRectangle.Width + m_map.BoundingRectangle.Height) / 2 * HitTestProportion; }
        }

        public double MarginProportion
        {
            get { return (double)GetValue(MarginProportionProperty); }
            set { SetValue(MarginProportionProperty, value); }
        }

        private static void OnMarginProportionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapControl mapControl = (MapControl)d;
            mapControl.OnMarginProportionChanged();
        }

        private void OnMarginProportionChanged()
        {
            UpdateZoom(false);
        }

        public double HitTestProportion
        {
            get { return (double)GetValue(HitTestProportionProperty); }
            set { SetValue(HitTestProportionProperty, value); }
        }

        public double PanIncrements
        {
            get { return (double)GetValue(PanIncrementsProperty); }
            set { SetValue(PanIncrementsProperty, value); }
        }

        public bool ZoomFollowsSelectedLocations
        {
            get { return (bool)GetValue(ZoomFollowsSelectedLocationsProperty); }
            set { SetValue(ZoomFollowsSelectedLocationsProperty, value); }
        }

        public MapZoomOnResizeMode ZoomOnResizeMode
        {
            get { return (MapZoomOnResizeMode)GetValue(ZoomOnResizeModeProperty); }
            set { SetValue(ZoomOnResizeModeProperty, value); }
        }

        /// <summary>
        /// The setter stores the value first, stops credential retries when there is no connection,
        /// and then switches between Mercator and aerial mode to match.
        /// </summary>
        public bool DataConnectionAvailable
        {
            get { return (bool)GetValue(DataConnectionAvailableProperty); }
            private set
            {
                SetValue(DataConnectionAvailablePropertyKey, value);

                if (!value)
                    StopCredentialsTimer();

                UpdateMapMode();
            }
        }

        public IComparisonTaskSource Source
        {
            get { return (IComparisonTaskSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// The old value is passed on because the property already holds the new source by the time
        /// the instance method runs.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IComparisonTaskSource oldSource = e.OldValue as IComparisonTaskSource;
            ((MapControl)d).OnSourceChanged(oldSource);
        }

        /// <summary>
        /// Unsubscribes from the old source before releasing the old task, then hooks the new
        /// source's current task, if there is one.
        /// </summary>
        private void OnSourceChanged(IComparisonTaskSource oldSource)
        {
            if (oldSource != null)
                oldSource.TaskChanged -= Source_TaskChanged;

            CleanupTask();

            if (Source != null)
            {
                Source.TaskChanged += Source_TaskChanged;
                HookupTask();
            }
        }

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            private set { SetValue(IsPlayingPropertyKey, value); }
        }

        public bool ShowPlaybackControls
        {
            get { return (bool)GetValue(ShowPlaybackControlsProperty); }
            set { SetValue(ShowPlaybackControlsProperty, value); }
        }

        public bool ShowLabels
        {
            get { return (bool)GetValue(ShowLabelsProperty); }
            set { SetValue(ShowLabelsProperty, value); }
        }

        private static void OnShowLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapControl mapControl = (MapControl)d;
            mapControl.UpdateMapMode();
        }

        public string SynchronizedViewGroup
        {
            get { return (string)GetValue(SynchronizedViewGroupProperty); }
            set { SetValue(SynchronizedViewGroupProperty, value); }
        }

        /// <summary>
        /// Leaving the old group removes its entry once it is empty. Joining a group adds the
        /// control and applies the group's stored view, if any, to its map.
        /// </summary>
        private static void OnSynchronizedViewGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapControl mapControl = (MapControl)d;

            string oldSynchronizedViewGroup = (string)e.OldValue;
            if (!string.IsNullOrWhiteSpace(oldSynchronizedViewGroup)
                && s_synchronizedViewGroup.ContainsKey(oldSynchronizedViewGroup))
            {
                s_synchronizedViewGroup[oldSynchronizedViewGroup].Remove(mapControl);

                if (!s_synchronizedViewGroup[oldSynchronizedViewGroup].Any())
                    s_synchronizedViewGroup.Remove(oldSynchronizedViewGroup);
            }

            string newSynchronizedViewGroup = (string)e.NewValue;
            if (!string.IsNullOrWhiteSpace(newSynchronizedViewGroup))
            {
                if (!s_synchronizedViewGroup.ContainsKey(newSynchronizedViewGroup))
                    s_synchronizedViewGroup.Add(newSynchronizedViewGroup, new List<MapControl>());

                s_synchronizedViewGroup[newSynchronizedViewGroup].Add(mapControl);
                mapControl.UpdateViewFromSharedProperties();
            }
        }

        /// <summary>
        /// True when the control belongs to a group, which means its view changes are stored and
        /// shared.
        /// </summary>
        private bool IsSynchronizedViewGroupActive
        {
            get { return !string.IsNullOrWhiteSpace(SynchronizedViewGroup); }
        }

        /// <summary>
        /// The ref parameter lets all three model properties share this code, each with its own
        /// backing field. The forced refit also runs when the new model is null, so the remaining
        /// models decide the view.
        /// </summary>
        private void HookupMap(IMapModel source, ref IMapModel map)
        {
            if (map != null)
            {
                map.MarkersChanged -= map_MarkersChanged;
                map.SegmentsChanged -= map_SegmentsChanged;
                map.SelectedLocationsChanged -= map_SelectedLocationsChanged;
            }

            map = source;

            if (map != null)
            {
                map.MarkersChanged += map_MarkersChanged;
                map.SegmentsChanged += map_SegmentsChanged;
                map.SelectedLocationsChanged += map_SelectedLocationsChanged;
            }

            ZoomAndCenterMap(true);
        }

        /// <summary>
        /// Uses the selection region while ZoomFollowsSelectedLocations is true, and the whole
        /// region otherwise.
        /// </summary>
        private void ZoomAndCenterMap(bool force)
        {
            ZoomAndCenterMap(force, ZoomFollowsSelectedLocations ? ZoomRegion.Selection : ZoomRegion.All);
        }

        /// <summary>
        /// UpdateLayout runs first so the map's size and bounding rectangle are current. If the
        /// current map has no selection but the datum map has two selected locations, those two are
        /// fitted. LocationEqualityComparer removes repeated locations, so one location repeated
        /// counts as one.
        /// </summary>
        private void ZoomAndCenterMap(bool force, ZoomRegion region)
        {
            if (m_map != null)
            {
                m_map.UpdateLayout();

                IEnumerable<Location> locations = null;

                if (region == ZoomRegion.Selection)
                {
                    if (m_currentMap != null && m_currentMap.SelectedLocations.Any())
                        locations = m_currentMap.SelectedLocations;
                    else if (m_datumMap != null && m_datumMap.SelectedLocations.Any())
                        locations = m_datumMap.SelectedLocations;
                    else if (m_trackMap != null && m_trackMap.SelectedLocations.Any())
                        locations = m_trackMap.SelectedLocations;
                }
                else
                {
                    if (m_currentMap != null && m_currentMap.Locations.Any())
                        locations = m_currentMap.Locations;
                    else if (m_datumMap != null && m_datumMap.Locations.Any())
                        locations = m_datumMap.Locations;
                    else if (m_trackMap != null && m_trackMap.Locations.Any())
                        locations = m_trackMap.Locations;
                }

                // The Cast expects every chosen location to be a MapLocationModel. An empty or
                // missing set clears m_zoomLocations, and UpdateZoom then does nothing.
                if (locations != null && locations.Any())
                    m_zoomLocations = locations.Distinct(LocationEqualityComparer.Instance).Cast<MapLocationModel>();
                else
                    m_zoomLocations = null;

                UpdateZoom(force);
            }
        }

        /// <summary>
        /// Refits when no fit has happened yet, when forced, or when a zoom location is out of
        /// view; otherwise it only redraws. If SetView throws InvalidOperationException, the view
        /// is left unchanged and m_setSize keeps its value.
        /// </summary>
        private void UpdateZoom(bool force)
        {
            if (m_zoomLocations != null && m_zoomLocations.Any())
            {
                if (!m_setSize || force || !AllLocationsVisible(m_zoomLocations))
                {
                    try
                    {
                        // Two or more locations use the margin overload with heading 0 and
                        // MaximumAutoZoom as the zoom cap. A single location is centered at
                        // MaximumAutoZoom.
                        if (m_zoomLocations.Count() > 1)
                            m_map.SetView(m_zoomLocations, new System.Windows.Thickness(ActualWidth * MarginProportion, ActualHeight * MarginProportion, ActualWidth * MarginProportion, ActualHeight * MarginProportion), 0, MaximumAutoZoom);
                        else
                            m_map.SetView(m_zoomLocations.First(), MaximumAutoZoom, 0);

                        m_setSize = true;
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                else
                {
                    Redraw();
                }
            }
        }

        /// <summary>
        /// Only a model with a cursor location qualifies, checked in the order current, then datum.
        /// If all its locations are visible, nothing moves. Otherwise, at the same target zoom, the
        /// map centers on the bounding box of all locations when that box fits in the view, and on
        /// the cursor when it does not.
        /// </summary>
        private void CenterMapAroundCursor()
        {
            if (m_map != null && ZoomFollowsSelectedLocations)
            {
                IMapModel map = null;

                if (m_currentMap != null && m_currentMap.CursorPosition != null && m_currentMap.CursorPosition.Location != null)
                    map = m_currentMap;
                else if (m_datumMap != null && m_datumMap.CursorPosition != null && m_datumMap.CursorPosition.Location != null)
                    map = m_datumMap;
                
                if (map != null && !AllLocationsVisible(map.Locations))
                {
                    LocationRect rect = new LocationRect(map.Locations.Cast<Location>().ToList());

                    LocationRect boundingRectangle = m_map.BoundingRectangle;

                    if (boundingRectangle.Width >= rect.Width && boundingRectangle.Height >= rect.Height)
                        m_map.SetView(rect.Center, m_map.TargetZoomLevel, 0);
                    else
                        m_map.SetView(map.CursorPosition.Location, m_map.TargetZoomLevel, 0);
                }
            }
        }

        /// <summary>
        /// The comparisons are strict, so a location exactly on an edge counts as not visible. The
        /// result is true when there is no map, and also for an empty sequence.
        /// </summary>
        private bool AllLocationsVisible(IEnumerable<MapLocationModel> locations)
        {
            bool allVisible = true;

            if (m_map != null)
            {
                LocationRect visibleRegion = m_map.BoundingRectangle;

                allVisible = locations.All(location => location.Latitude > visibleRegion.South
                                                    && location.Latitude < visibleRegion.North
                                                    && location.Longitude > visibleRegion.West
                                                    && location.Longitude < visibleRegion.East);
            }

            return allVisible;
        }

        /// <summary>
        /// Starts from the target center and zoom level, the values the view is heading toward. For
        /// example, with a view 2 degrees high and PanIncrements 5, Up adds 0.4 to the latitude.
        /// </summary>
        private void Pan(PanDirection panDirection)
        {
            if (m_map != null)
            {
                Location center = m_map.TargetCenter;
                double zoomLevel = m_map.TargetZoomLevel;

                switch (panDirection)
                {
                    case PanDirection.Up:
                        center.Latitude += m_map.BoundingRectangle.Height / PanIncrements;
                        break;
                    case PanDirection.Down:
                        center.Latitude -= m_map.BoundingRectangle.Height / PanIncrements;
                        break;
                    case PanDirection.Left:
                        center.Longitude -= m_map.BoundingRectangle.Width / PanIncrements;
                        break;
                    case PanDirection.Right:
                        center.Longitude += m_map.BoundingRectangle.Width / PanIncrements;
                        break;
                    default:
                        throw new UnexpectedEnumValueException("panDirection", (int)panDirection, typeof(PanDirection));
                }

                m_map.SetView(center, zoomLevel, 0);
            }
        }

        /// <summary>
        /// Sets ZoomLevel directly rather than calling SetView, and clamps the result to the manual
        /// zoom range.
        /// </summary>
        private void Zoom(ZoomDirection zoomDirection)
        {
            if (m_map != null)
            {
                switch (zoomDirection)
                {
                    case ZoomDirection.In:
                        m_map.ZoomLevel = Math.Min(m_map.ZoomLevel + ZoomIncrement, MaximumZoom);
                        break;
                    case ZoomDirection.Out:
                        m_map.ZoomLevel = Math.Max(m_map.ZoomLevel - ZoomIncrement, MinimumZoom);
                        break;
                    default:
                        throw new UnexpectedEnumValueException("zoomDirection", (int)zoomDirection, typeof(ZoomDirection));
                }
            }
        }

        /// <summary>
        /// Moves the target center 1e-5 degrees north and back at the same zoom, so the map goes
        /// through a view change and ends where it started. UpdateLayout runs first so the
        /// positions it reads are current.
        /// </summary>
        internal void Redraw()
        {
            if (m_map != null)
            {
                m_map.UpdateLayout();

                Location oldCenter = m_map.TargetCenter;
                Location newCenter = new Location(oldCenter.Latitude + 1e-5, oldCenter.Longitude);

                m_map.SetView(newCenter, m_map.TargetZoomLevel, 0);
                m_map.SetView(oldCenter, m_map.TargetZoomLevel, 0);
            }
        }

        /// <summary>
        /// Redraws whenever the map is shown or hidden.
        /// </summary>
        private void m_map_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// Runs after every layout pass. While the map shows its named error text block, the
        /// surrounding Border is collapsed; once no such block exists, any credentials retry timer
        /// is stopped.
        /// </summary>
        private void m_map_LayoutUpdated(object sender, EventArgs e)
        {
            TextBlock message = m_map.FindChildren<TextBlock>().SingleOrDefault(tb => tb.Name == ErrorMessageTextBlock);

            if (message != null)
            {
                Border border = message.Parent as Border;

                if (border != null)
                    border.Visibility = Visibility.Collapsed;
            }
            else
                StopCredentialsTimer();
        }

        /// <summary>
        /// The scale element exists only after loading, so the unit scheme is applied here and
        /// retried on later loads until it succeeds.
        /// </summary>
        private void m_map_Loaded(object sender, RoutedEventArgs e)
        {
            if (!m_updatedMapUnitScheme)
                UpdateMapUnitScheme();
        }

        /// <summary>
        /// Only invalid-credentials errors that occur while a data connection is available start
        /// retrying; all other loading errors are ignored.
        /// </summary>
        private void m_map_LoadingError(object sender, LoadingErrorEventArgs e)
        {
            if (e.LoadingException is CredentialsInvalidException && DataConnectionAvailable)
                StartCredentialsTimer();
        }

        /// <summary>
        /// A timer that is already running is kept, so repeated errors never stack timers.
        /// </summary>
        private void StartCredentialsTimer()
        {
            if (m_credentialsTimer == null)
            {
                m_credentialsTimer = new DispatcherTimer()
                {
                    Interval = CredentialsTimerInterval
                };

                m_credentialsTimer.Tick += m_credentialsTimer_Tick;
                m_credentialsTimer.Start();
            }
        }

        /// <summary>
        /// Unhooks the tick and drops the timer, so a later error can create a new one.
        /// </summary>
        private void StopCredentialsTimer()
        {
            if (m_credentialsTimer != null)
            {
                m_credentialsTimer.Stop();
                m_credentialsTimer.Tick -= m_credentialsTimer_Tick;
                m_credentialsTimer = null;
            }
        }

        /// <summary>
        /// Clearing and restoring the same provider makes the map see a provider change. This
        /// repeats every five seconds until LayoutUpdated finds no error block or the connection is
        /// lost.
        /// </summary>
        private void m_credentialsTimer_Tick(object sender, EventArgs e)
        {
            // Give the map a fresh start.
            CredentialsProvider credentialsProvider = m_map.CredentialsProvider;
            m_map.CredentialsProvider = null;
            m_map.CredentialsProvider = credentialsProvider;
        }

        /// <summary>
        /// When focus moves to another element inside this control that is not an IDraggable, focus
        /// is returned to the map. The call is queued on the dispatcher so it runs after the
        /// current focus change has finished.
        /// </summary>
        private void m_map_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsKeyboardFocusWithin && m_map != null && e.NewFocus != m_map && !IsIDraggable(e.NewFocus as DependencyObject))
                Dispatcher.BeginInvoke((Action)(() => Keyboard.Focus(m_map)));
        }

        private void m_map_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_map != null)
                m_mouseDownPoint = e.GetPosition(m_map);
        }

        /// <summary>
        /// A release that ended no drag is treated as a click, which sets a cursor on the current
        /// map first. SetCursorLocation returns true whenever that model has locations and a
        /// cursor, even if the hit test finds nothing, so the datum map is tried only when the
        /// current map cannot take a cursor at all.
        /// </summary>
        private void m_map_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_map != null)
            {
                Point upPoint = e.GetPosition(m_map);

                if (!m_dragging)
                {
                    Location clickLocation = m_map.ViewportPointToLocation(upPoint);

                    if (!SetCursorLocation(m_currentMap, clickLocation))
                        SetCursorLocation(m_datumMap, clickLocation);
                }
                else
                    m_dragging = false;
            }
        }

        /// <summary>
        /// A drag starts once the map holds capture and the pointer has moved the system minimum
        /// along either axis. With a minimum of 4, moving from (10,10) to (13,14) starts a drag on
        /// the vertical axis. While dragging, ClosestLocation is null and the cursor shows a move
        /// shape.
        /// </summary>
        private void m_map_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_map != null)
            {
                Point movePoint = e.GetPosition(m_map);

                if (!m_dragging && m_map.IsMouseCaptured)
                {
                    if (Math.Abs(movePoint.X - m_mouseDownPoint.X) >= SystemParameters.MinimumHorizontalDragDistance
                        || Math.Abs(movePoint.Y - m_mouseDownPoint.Y) >= SystemParameters.MinimumVerticalDragDistance)
                        m_dragging = true;
                }

                MapLocationModel closestLocation = null;

                if (m_dragging)
                {
                    m_map.Cursor = Cursors.SizeAll;
                }
                else
                {
                    if (m_currentMap != null)
                        closestLocation = m_currentMap.HitTest(m_map.ViewportPointToLocation(e.GetPosition(m_map)), HitTestThreshold);

                    if (closestLocation != null)
                        m_map.Cursor = Cursors.Hand;
                    else
                        m_map.Cursor = Cursors.Arrow;
                }

                ClosestLocation = closestLocation;
            }
        }

        /// <summary>
        /// Does nothing when the control belongs to no group. Otherwise it replaces the group's
        /// stored view with this one.
        /// </summary>
        private void UpdateSharedViewProperties(Location location, double zoomLevel)
        {
            if (IsSynchronizedViewGroupActive)
                s_sharedViewProperties[SynchronizedViewGroup] = new MapViewProperties(location, zoomLevel);
        }

        /// <summary>
        /// Skips this control, which already shows the view. Every other member of the group
        /// rereads the stored view and applies it to its own map.
        /// </summary>
        private void UpdateAllViewsFromSharedProperties()
        {
            IList<MapControl> mapControls;

            if (IsSynchronizedViewGroupActive && s_synchronizedViewGroup.TryGetValue(SynchronizedViewGroup, out mapControls))
            {
                foreach (MapControl mapControl in mapControls.Where(mc => !object.ReferenceEquals(mc, this)))
                    mapControl.UpdateViewFromSharedProperties();
            }
        }

        /// <summary>
        /// Applies the group's stored center and zoom level, if there is one. It does nothing
        /// before a template is applied or when the control is in no group.
        /// </summary>
        private void UpdateViewFromSharedProperties()
        {
            MapViewProperties mapViewProperties;

            if (m_map != null && IsSynchronizedViewGroupActive && s_sharedViewProperties.TryGetValue(SynchronizedViewGroup, out mapViewProperties))
                m_map.SetView(mapViewProperties.Location, mapViewProperties.ZoomLevel);
        }

        private void m_map_MouseLeave(object sender, MouseEventArgs e)
        {
            ClosestLocation = null;
        }

        /// <summary>
        /// Every finished view change, whether from a pan, a zoom, a drag or a fit, becomes the
        /// group's view and is pushed to the other members.
        /// </summary>
        private void m_map_ViewChangeEnd(object sender, MapEventArgs e)
        {
            UpdateSharedViewProperties(m_map.Center, m_map.ZoomLevel);
            UpdateAllViewsFromSharedProperties();
        }

        /// <summary>
        /// The return value means the model could take a cursor, not that a location was hit. The
        /// flag around the write keeps the resulting selection change from refitting any
        /// MapControl.
        /// </summary>
        private bool SetCursorLocation(IMapModel map, Location clickLocation)
        {
            bool foundPair = false;

            if (map != null && map.Locations.Any() && map.CursorPosition != null)
            {
                foundPair = true;

                MapLocationModel closestLocation = map.HitTest(clickLocation, HitTestThreshold);

                if (closestLocation != null)
                {
                    s_updatingCursorPosition = true;
                    map.CursorPosition.Location = closestLocation;
                    s_updatingCursorPosition = false;
                }
            }

            return foundPair;
        }

        /// <summary>
        /// Metric selects kilometers and meters, and both imperial schemes select miles and feet.
        /// Any other scheme throws UnexpectedEnumValueException, and in that case
        /// m_updatedMapUnitScheme stays false.
        /// </summary>
        private void UpdateMapUnitScheme()
        {
            Scale scale = m_map.FindChildren<Scale>().FirstOrDefault();

            if (scale != null)
            {
                IUnityContainer container = PrismUnityContainer.Instance;
                if (container != null)
                {
                    IUnitSchemeManager unitSchemeManager = container.Resolve<IUnitSchemeManager>();

                    if (unitSchemeManager != null)
                    {
                        switch (unitSchemeManager.UnitScheme)
                        {
                            case UnitScheme.Metric:
                                scale.DistanceUnit = DistanceUnit.KilometersMeters;
                                break;
                            case UnitScheme.Imperial:
                            case UnitScheme.ImperialAlternative:
                                scale.DistanceUnit = DistanceUnit.MilesFeet;
                                break;
                            default:
                                throw new UnexpectedEnumValueException("unitSchemeManager.UnitScheme", (int)unitSchemeManager.UnitScheme, typeof(UnitScheme));
                        }

                        m_updatedMapUnitScheme = true;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the checker's current state into the property, whose setter updates the mode and
        /// the timer.
        /// </summary>
        private void MapConfigurationCheck_HaveConfigurationChanged(object sender, EventArgs e)
        {
            DataConnectionAvailable = MapConfigurationChecker.HaveConfiguration;
        }

        /// <summary>
        /// A new mode object is created only when the type or the label setting differs, so
        /// repeated calls keep the existing mode.
        /// </summary>
        private void UpdateMapMode()
        {
            if (m_map != null)
            {
                if (!DataConnectionAvailable)
                {
                    if (!(m_map.Mode is MercatorMode))
                        m_map.Mode = new MercatorMode();
                }
                else
                {
                    AerialMode mode = m_map.Mode as AerialMode;
                    if (mode == null || mode.Labels != ShowLabels)
                        m_map.Mode = new AerialMode() { Labels = ShowLabels };
                }
            }
        }

        /// <summary>
        /// A new task on the same source replaces the hooked one.
        /// </summary>
        private void Source_TaskChanged(object sender, EventArgs e)
        {
            HookupTask();
        }

        /// <summary>
        /// Always releases the previous task first. The task's PlaybackController is subscribed
        /// without a null check, and IsPlaying starts from its current state.
        /// </summary>
        private void HookupTask()
        {
            CleanupTask();

            m_task = Source?.Task;

            if (m_task != null)
            {
                m_task.Terminating += m_task_Terminating;
                m_controller = m_task.PlaybackController;
                m_controller.StateChanged += m_controller_StateChanged;

                IsPlaying = m_controller.State == PlaybackState.Running;
            }
        }

        /// <summary>
        /// Does nothing when no task is hooked. Otherwise it drops the controller subscription,
        /// then the task subscription, and clears IsPlaying.
        /// </summary>
        private void CleanupTask()
        {
            if (m_task != null)
            {
                if (m_controller != null)
                {
                    m_controller.StateChanged -= m_controller_StateChanged;
                    m_controller = null;
                }

                m_task.Terminating -= m_task_Terminating;
                m_task = null;

                IsPlaying = false;
            }
        }

        /// <summary>
        /// A terminating task releases itself, so the Play and Pause buttons find no controller
        /// afterwards.
        /// </summary>
        private void m_task_Terminating(object sender, EventArgs e)
        {
            CleanupTask();
        }

        /// <summary>
        /// Checks m_controller for null, because the state handler can run after CleanupTask has
        /// released the controller.
        /// </summary>
        private void m_controller_StateChanged(object sender, EventArgs e)
        {
            IsPlaying = m_controller != null && m_controller.State == PlaybackState.Running;
        }

        /// <summary>
        /// Walks up the visual parents, so an element nested anywhere inside an IDraggable also
        /// counts. Null input returns false.
        /// </summary>
        private static bool IsIDraggable(DependencyObject control)
        {
            while (control != null && !(control is IDraggable))
            {
                control = VisualTreeHelper.GetParent(control);
            }

            return control is IDraggable;
        }

        #endregion
    }
}
