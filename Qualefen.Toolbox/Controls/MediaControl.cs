/*
 * Hosts video playback for one named media channel of a task's data selection inside a WPF
 * control, with template buttons, a time scrubber, and mouse and keyboard shortcuts. Setting
 * Source starts a chain of hookups: source events lead to the task and its playback controller,
 * then to the data selection (datum or current side for comparison sources), then to the media
 * channel, and last to a renderer placed in the template's presenter. Each Hookup method first
 * calls its Cleanup counterpart, and each Cleanup tears down the levels below it, so one level can
 * be rebuilt alone when its input changes. Playback actions are queued on the dispatcher after the
 * task's active selection is aligned, and a shared flag keeps scrubber moves and cursor updates
 * from feeding back into each other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Qualefen.Toolbox.Infrastructure;
using DordaVio;
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Integration;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// Every template part is optional: each FindName result is null-checked, so a template may
    /// leave out any button, the scrubber or the renderer host and the remaining parts still work.
    /// </summary>
    [TemplatePart(Name = PART_RendererHost, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = PART_PlayButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_PauseButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_StepForwardButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_StepBackwardButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_JumpStartButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_JumpFinishButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_ExpandRestoreButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_Scrubber, Type = typeof(Slider))]
    public class MediaControl : Control
    {
        #region Constants

        /// <summary>
        /// Names the template looks up in OnApplyTemplate; a template element must carry exactly
        /// one of these names and the matching type to be wired up.
        /// </summary>
        private const string PART_RendererHost = "PART_RendererHost";
        private const string PART_PlayButton = "PART_PlayButton";
        private const string PART_PauseButton = "PART_PauseButton";
        private const string PART_StepForwardButton = "PART_StepForwardButton";
        private const string PART_StepBackwardButton = "PART_StepBackwardButton";
        private const string PART_JumpStartButton = "PART_JumpStartButton";
        private const string PART_JumpFinishButton = "PART_JumpFinishButton";
        private const string PART_ExpandRestoreButton = "PART_ExpandRestoreButton";
        private const string PART_Scrubber = "PART_Scrubber";

        #endregion

        #region Properties

        /// <summary>
        /// Setting this runs HandleSourceChanged, which detaches from the previous source and
        /// attaches to the task, selections and distance mode of the new one.
        /// </summary>
        public ITaskSource Source
        {
            get { return (ITaskSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool UseDatum
        {
            get { return (bool)GetValue(UseDatumProperty); }
            set { SetValue(UseDatumProperty, value); }
        }

        public string MediaChannel
        {
            get { return (string)GetValue(MediaChannelProperty); }
            set { SetValue(MediaChannelProperty, value); }
        }

        /// <summary>
        /// Read-only to callers; only the controller's StateChanged handler and the task hookup and
        /// cleanup set it through the private key.
        /// </summary>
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

        public bool CanExpand
        {
            get { return (bool)GetValue(CanExpandProperty); }
            set { SetValue(CanExpandProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            private set { SetValue(IsExpandedPropertyKey, value); }
        }

        /// <summary>
        /// True only while a data selection is hooked up and that selection has an Outing; changes
        /// raise HasDataChanged.
        /// </summary>
        public bool HasData
        {
            get { return (bool)GetValue(HasDataProperty); }
            private set { SetValue(HasDataPropertyKey, value); }
        }

        #endregion

        #region "Source" Dependency Property

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(ITaskSource),
            typeof(MediaControl),
            new FrameworkPropertyMetadata(OnSourceChanged));

        /// <summary>
        /// Only the old value is passed on, because HandleSourceChanged reads the new value back
        /// from the Source property itself.
        /// </summary>
        private static void OnSourceChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var taskSource = (e.OldValue as ITaskSource);
            var control = (MediaControl)d;

            control.HandleSourceChanged(taskSource);
        }

        #endregion

        #region "UseDatum" Dependency Property

        public static readonly DependencyProperty UseDatumProperty = DependencyProperty.Register(
            "UseDatum",
            typeof(bool),
            typeof(MediaControl),
            new FrameworkPropertyMetadata(OnUseDatumChanged));

        /// <summary>
        /// Switching between datum and current side means a different data selection, so the whole
        /// selection, media channel and renderer chain is rebuilt.
        /// </summary>
        private static void OnUseDatumChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            MediaControl control = (MediaControl)d;
            control.HookupDataSelection();
        }
        #endregion

        #region "MediaChannel" Dependency Property

        /// <summary>
        /// The string is the channel name passed to DataSelection.GetMediaChannel; changing it
        /// rebuilds only the media channel and renderer, not the selection.
        /// </summary>
        public static readonly DependencyProperty MediaChannelProperty =
            DependencyProperty.Register(
            "MediaChannel",
            typeof(string),
            typeof(MediaControl),
            new FrameworkPropertyMetadata(OnMediaChannelNameChanged));

        private static void OnMediaChannelNameChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            MediaControl control = (MediaControl)d;
            control.HookupMediaChannel();
        }

        #endregion

        #region "IsPlaying" Dependency Property

        /// <summary>
        /// Registered read-only so outside code can bind to and read IsPlaying but cannot set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsPlayingPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "IsPlaying",
            typeof(bool),
            typeof(MediaControl),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsPlayingProperty =
            IsPlayingPropertyKey.DependencyProperty;

        #endregion

        #region "ShowPlaybackControls" Dependency Property

        public static readonly DependencyProperty ShowPlaybackControlsProperty =
            DependencyProperty.Register(
            "ShowPlaybackControls",
            typeof(bool),
            typeof(MediaControl),
            new PropertyMetadata(true));

        #endregion

        #region "CanExpand" Dependency Property

        public static readonly DependencyProperty CanExpandProperty =
            DependencyProperty.Register(
            "CanExpand",
            typeof(bool),
            typeof(MediaControl));

        #endregion

        #region "IsExpanded" Dependency Property

        /// <summary>
        /// The change callback raises IsExpandedChanged; both the expand button and F11 flip the
        /// value, and an Outing change forces it back to false.
        /// </summary>
        private static readonly DependencyPropertyKey IsExpandedPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "IsExpanded",
            typeof(bool),
            typeof(MediaControl),
            new PropertyMetadata(false, OnIsExpandedPropertyChanged));

        public static readonly DependencyProperty IsExpandedProperty =
            IsExpandedPropertyKey.DependencyProperty;

        private static void OnIsExpandedPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            MediaControl control = (MediaControl)d;
            control.OnIsExpandedChanged();
        }
        #endregion

        #region "HasData" Dependency Property

        /// <summary>
        /// WPF calls this callback only when the value actually changes, so HasDataChanged fires on
        /// transitions, not on every UpdateHasData call.
        /// </summary>
        private static readonly DependencyPropertyKey HasDataPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "HasData",
            typeof(bool),
            typeof(MediaControl),
            new PropertyMetadata(false, OnHasDataPropertyChanged));

        public static readonly DependencyProperty HasDataProperty =
            HasDataPropertyKey.DependencyProperty;

        private static void OnHasDataPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            MediaControl control = (MediaControl)d;
            control.OnHasDataChanged();
        }
        #endregion

        #region Events

        /// <summary>
        /// Both events are raised from the dependency property change callbacks, so they carry no
        /// payload; handlers read IsExpanded or HasData directly.
        /// </summary>
        public event EventHandler IsExpandedChanged;
        public event EventHandler HasDataChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Points the default style key at this type so the theme's style and template for
        /// MediaControl are applied.
        /// </summary>
        static MediaControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MediaControl),
                new FrameworkPropertyMetadata(typeof(MediaControl)));
        }

        /// <summary>
        /// Rendering depends on being loaded and visible, so these three events drive renderer
        /// hookup and teardown alongside the data chain.
        /// </summary>
        public MediaControl()
        {
            Loaded += MediaControl_Loaded;
            Unloaded += MediaControl_Unloaded;
            IsVisibleChanged += MediaControl_IsVisibleChanged;
        }

        #endregion

        #region Source Task Source Access

        /// <summary>
        /// Set on Loaded and cleared on Unloaded; while false, scrubber updates and renderer hookup
        /// do nothing.
        /// </summary>
        private bool m_loaded;

        /// <summary>
        /// At most one of the single and comparison sources is set; when Source implements both
        /// interfaces, the comparison view wins.
        /// </summary>
        private ISingleTaskSource m_singleTaskSource;
        private IComparisonTaskSource m_comparisonTaskSource;
        private IDistanceModeManager m_distanceModeManager;

        #endregion Source Task Source Access

        #region Media Channel Hookup

        /// <summary>
        /// The template's renderer host; its Content is the current renderer, or null when nothing
        /// can be shown.
        /// </summary>
        private ContentPresenter m_presenter;

        private Slider m_scrubber;

        /// <summary>
        /// Re-entrancy guard shared by the scrubber handler and UpdateScrubberFromCursor: writing
        /// the scrubber from the cursor would otherwise raise ValueChanged and seek back, and a
        /// seek moves the cursor again.
        /// </summary>
        private bool m_processingCursorUpdate;

        private Task m_task;

        /// <summary>
        /// Either the datum or the current selection of a comparison source, or the single source's
        /// selection, chosen in HookupDataSelection.
        /// </summary>
        private DataSelection m_dataSelection;

        private MediaChannel m_mediaChannel;

        private PlaybackController m_controller;

        private Direct3DVideoRenderer m_renderer;

        /// <summary>
        /// Shared by all MediaControl instances, keyed by channel, so several controls showing the
        /// same channel reuse one renderer; entries are disposed and removed only when their
        /// channel terminates, not when a control lets go of one.
        /// </summary>
        private static Dictionary<MediaChannel, Direct3DVideoRenderer> s_rendererCache = new Dictionary<MediaChannel, Direct3DVideoRenderer>();

        #endregion Media Channel Hookup

        #region Template Handling

        /// <summary>
        /// Wires the template parts; it can run before or after a Source is set, so it finishes by
        /// trying the renderer hookup in case a media channel is already waiting.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_presenter = Template.FindName(PART_RendererHost, this) as ContentPresenter;

            // Play and Pause both toggle, so a template can show either or both and the click acts
            // on the controller's current state.
            ConnectControllerButton(PART_PlayButton, delegate { TogglePlayback(); });
            ConnectControllerButton(PART_PauseButton, delegate { TogglePlayback(); });

            ConnectControllerButton(PART_StepForwardButton, delegate { Step(1); });
            ConnectControllerButton(PART_StepBackwardButton, delegate { Step(-1); });

            // Seek 0 is the start of the controller's time range and TimeRange its end; TimeRange
            // is read only when clicked, after the null check in ConnectControllerButton.
            ConnectControllerButton(PART_JumpStartButton, delegate { Seek(0); });
            ConnectControllerButton(PART_JumpFinishButton, delegate { Seek(m_controller.TimeRange); });

            // Clicking this flips IsExpanded without checking CanExpand, whereas the F11 shortcut
            // does check it.
            ButtonBase expandButton = Template.FindName(PART_ExpandRestoreButton, this) as ButtonBase;
            if (expandButton != null)
                expandButton.Click += delegate { this.IsExpanded = !this.IsExpanded; };

            // The scrubber works in seconds: its Value times TimeService.Frequency gives
            // controller ticks, and ticks divided by Frequency give Value.
            m_scrubber = Template.FindName(PART_Scrubber, this) as Slider;
            if (m_scrubber != null)
            {
                // Set up scrubber min/max/step values
                m_scrubber.Minimum = 0;
                // With a real range, a selection spanning 60 * Frequency ticks sets Maximum to 60,
                // and an arrow key press then moves SmallChange, 5 seconds.
                m_scrubber.Maximum = 1; // Will be set to a proper range once we have data
                m_scrubber.SmallChange = 5; // 5 secs makes for a useful small-change
                m_scrubber.LargeChange = 10; // 10 secs gives the expected auto-repeat behaviour for scrubber
                m_scrubber.IsMoveToPointEnabled = true;
                m_scrubber.ValueChanged += m_scrubber_ValueChanged;

                UpdateScrubberTimeRange();
                UpdateScrubberFromCursor();
            }

            // Hookup rendering early if we can, then media hook (and scrubber setup) will be a no-op
            if (m_renderer == null)
                HookupRenderer();
        }

        /// <summary>
        /// Moves keyboard focus inside the control on any click so the arrow, Space and F11
        /// shortcuts in OnPreviewKeyDown reach it; the scrubber is preferred because it is a
        /// focusable child.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // If focus is already somewhere inside, it is left where it is, so clicking does not
            // pull focus off a focused button or the scrubber.
            if (!this.IsKeyboardFocusWithin)
            {
                if (m_scrubber != null)
                    Keyboard.Focus(m_scrubber);
                else
                    Keyboard.Focus(this);
            }
        }

        /// <summary>
        /// A click on the video area toggles playback; clicks the template's buttons already mark
        /// as handled do not.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (!e.Handled)
                TogglePlayback();
        }

        /// <summary>
        /// Runs in the preview phase so these keys are acted on before the scrubber and buttons can
        /// consume them; each handled key sets Handled so children do not also react.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        // Workaround because Space is eaten by scrubber in the visual tree.
                        // We want it for playback
                        TogglePlayback();
                        e.Handled = true;
                        break;
                    // Left and Right step one frame; they are taken before the scrubber, whose own
                    // arrow behaviour would move by SmallChange instead.
                    case Key.Right:
                        Step(1);
                        e.Handled = true;
                        break;
                    case Key.Left:
                        Step(-1);
                        e.Handled = true;
                        break;
                    // F11 is left unhandled when CanExpand is false, so it can still reach other
                    // handlers.
                    case Key.F11:
                        if (CanExpand)
                        {
                            IsExpanded = !IsExpanded;
                            e.Handled = true;
                        }
                        break;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        #endregion Template Handling

        #region Layout and Visibility Handlers

        /// <summary>
        /// Clears the presenter and renderer reference but leaves the cached renderer alive for
        /// other controls or a later Loaded.
        /// </summary>
        void MediaControl_Unloaded(
            object sender,
            RoutedEventArgs e)
        {
            m_loaded = false;
            CleanupRenderer();
        }

        /// <summary>
        /// Sets m_loaded first because the scrubber updates and renderer hookup below all return
        /// early while it is false.
        /// </summary>
        void MediaControl_Loaded(
            object sender,
            RoutedEventArgs e)
        {
            m_loaded = true;
            UpdateScrubberTimeRange();
            UpdateScrubberFromCursor();
            HookupRenderer();
        }

        /// <summary>
        /// Runs on both show and hide: on hide the cleanup inside HookupRenderer empties the
        /// presenter and the visibility check stops a new renderer being set.
        /// </summary>
        void MediaControl_IsVisibleChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            HookupRenderer();
        }

        #endregion Layout and Visibility Handlers

        #region Control Actions

        /// <summary>
        /// A missing part is skipped; the handler checks m_controller at click time, so buttons in
        /// a template with no task do nothing.
        /// </summary>
        private void ConnectControllerButton(
            string partName,
            Action action)
        {
            ButtonBase button = Template.FindName(partName, this) as ButtonBase;
            if (button != null)
            {
                button.Click += delegate
                {
                    // We can create a control template which has these controls, but have no Task to work with,
                    // so need to be robust - ignore them if nothing to do.
                    if (m_controller != null)
                        action();
                };
            }
        }

        /// <summary>
        /// The user moved the scrubber: convert its seconds to ticks and seek; the guard stops this
        /// when the change came from UpdateScrubberFromCursor.
        /// </summary>
        private void m_scrubber_ValueChanged(
            object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_processingCursorUpdate)
            {
                m_processingCursorUpdate = true;
                // For example, Value 12.5 seeks to 12.5 * Frequency ticks, truncated to a long;
                // the seek itself runs later on the dispatcher, after the guard is reset.
                Seek((long)(m_scrubber.Value * TimeService.Frequency));
                m_processingCursorUpdate = false;
            }
        }

        /// <summary>
        /// Has an effect only for comparison sources, where the task's one ActiveDataSelection must
        /// be switched to the side this control shows before it acts.
        /// </summary>
        private void UpdateActiveDataSelection()
        {
            // When playing back a comparison, the ActiveDataSelection doesn't track with DistanceMode. This means when we
            // play next to a datum distance-mode chart, the next chart is not synchronized properly until playback has
            // started.
            // We therefore put in the dataselection change assuming the correct side is about to play back (the direction
            // of the A/B change has already been determined by this point), so that after the change the data is playing
            // with the correct syncpoint.
            // The Step/Seek calls through here are unaffected, because the data is actually playing when they are called, so
            // all will could back from the right syncpoint.

            if (m_comparisonTaskSource != null)
            {
                ITaskSource taskSource = m_comparisonTaskSource;
                // The side this control displays: datum when UseDatum is true, otherwise current.
                DataSelection currentSelection = UseDatum ? m_comparisonTaskSource.DatumDataSelection : m_comparisonTaskSource.CurrentDataSelection;
                if (taskSource.Task.ActiveDataSelection != currentSelection)
                {
                    // Outside distance mode the task's own cursor is kept; in distance mode the
                    // side's own cursor time is used instead.
                    long time = taskSource.Task.Cursor;

                    // We're about to play (we checked this prior to calling this method), so don't need to think about
                    // datum mode.
                    if (m_distanceModeManager.IsDistanceMode)
                        time = UseDatum ? m_comparisonTaskSource.DatumCursorTime : m_comparisonTaskSource.CurrentCursorTime;

                    // Setting ActiveDataSelection will change cursor time, so do this first
                    taskSource.Task.ActiveDataSelection = currentSelection;
                    // Restores the saved time, because assigning ActiveDataSelection just above
                    // changes the cursor.
                    taskSource.Task.Cursor = time;
                }
            }
        }

        #endregion Control Actions

        #region Source Task Source Access

        /// <summary>
        /// Detaches everything held for the old source, then the whole task chain, then attaches to
        /// the new Source; this order means no handler stays subscribed to a source the control no
        /// longer shows.
        /// </summary>
        private void HandleSourceChanged(
            ITaskSource oldSource)
        {
            // The cached interface fields were taken from the old source, so they are unsubscribed
            // and cleared only when there was an old source.
            if (oldSource != null)
            {
                oldSource.TaskChanged -= Source_TaskChanged;

                if (m_distanceModeManager != null)
                {
                    m_distanceModeManager.IsDistanceModeChanged -= m_distanceModeManager_IsDistanceModeChanged;
                    m_distanceModeManager = null;
                }

                if (m_comparisonTaskSource != null)
                {
                    m_comparisonTaskSource.CurrentDataSelectionChanged -= m_comparisonTaskSource_CurrentDataSelectionChanged;
                    m_comparisonTaskSource.DatumDataSelectionChanged -= m_comparisonTaskSource_DatumDataSelectionChanged;
                    m_comparisonTaskSource = null;
                }

                if (m_singleTaskSource != null)
                {
                    m_singleTaskSource.DataSelectionChanged -= m_singleTaskSource_DataSelectionChanged;
                    m_singleTaskSource = null;
                }
            }

            // Runs even when there was no old source, so a stale task from earlier is always
            // released before the new one is hooked.
            CleanupTask();

            if (Source != null)
            {
                // TaskChanged rebuilds the task chain later when the source swaps its task without
                // Source itself changing.
                Source.TaskChanged += Source_TaskChanged;

                // Determine the data selection source
                m_comparisonTaskSource = Source as IComparisonTaskSource;
                if (m_comparisonTaskSource != null)
                {
                    m_comparisonTaskSource.CurrentDataSelectionChanged += m_comparisonTaskSource_CurrentDataSelectionChanged;
                    m_comparisonTaskSource.DatumDataSelectionChanged += m_comparisonTaskSource_DatumDataSelectionChanged;
                }
                else
                {
                    m_singleTaskSource = Source as ISingleTaskSource;
                    if (m_singleTaskSource != null)
                        m_singleTaskSource.DataSelectionChanged += m_singleTaskSource_DataSelectionChanged;
                }

                // Distance mode
                m_distanceModeManager = Source as IDistanceModeManager;
                // Distance mode is looked up independently of the selection interfaces, so a
                // single or comparison source may also provide it.
                if (m_distanceModeManager != null)
                    m_distanceModeManager.IsDistanceModeChanged += m_distanceModeManager_IsDistanceModeChanged;

                // Brings in the source's current task now rather than waiting for the first
                // TaskChanged.
                HookupTask();
            }
        }

        /// <summary>
        /// Keeps the renderer's distance mode in step and refreshes the scrubber, since comparison
        /// cursor times depend on the mode.
        /// </summary>
        private void m_distanceModeManager_IsDistanceModeChanged(
            object sender,
            EventArgs e)
        {
            if (m_renderer != null)
                m_renderer.DistanceMode = m_distanceModeManager.IsDistanceMode;

            UpdateScrubberFromCursor();
        }

        void m_singleTaskSource_DataSelectionChanged(
            object sender,
            EventArgs e)
        {
            HookupDataSelection();
        }

        /// <summary>
        /// Each side's change event only matters when this control shows that side, so the other
        /// side's changes are ignored.
        /// </summary>
        void m_comparisonTaskSource_DatumDataSelectionChanged(
            object sender,
            EventArgs e)
        {
            if (UseDatum)
                HookupDataSelection();
        }

        void m_comparisonTaskSource_CurrentDataSelectionChanged(
            object sender,
            EventArgs e)
        {
            if (!UseDatum)
                HookupDataSelection();
        }

        private void Source_TaskChanged(
            object sender,
            EventArgs e)
        {
            HookupTask();
        }

        /// <summary>
        /// Cleans up first so repeated TaskChanged events never stack duplicate handlers on the
        /// task or controller.
        /// </summary>
        private void HookupTask()
        {
            CleanupTask();

            // A null task leaves the control with no controller, so all playback actions become
            // no-ops.
            m_task = Source != null ? Source.Task : null;
            if (m_task != null)
            {
                m_task.Terminating += m_task_Terminating;
                m_task.CursorTimeChanged += m_task_CursorTimeChanged;

                m_controller = m_task.PlaybackController;
                m_controller.StateChanged += m_controller_StateChanged;
                // Syncs IsPlaying immediately, because StateChanged only reports later changes.
                IsPlaying = m_controller.State == PlaybackState.Playing;

                HookupDataSelection();
            }
        }

        /// <summary>
        /// The data selection chain is torn down before the task itself because the selection is
        /// used through this task's playback.
        /// </summary>
        private void CleanupTask()
        {
            CleanupDataSelection();

            if (m_task != null)
            {
                if (m_controller != null)
                {
                    m_controller.StateChanged -= m_controller_StateChanged;
                    m_controller = null;
                }

                m_task.Terminating -= m_task_Terminating;
                m_task.CursorTimeChanged -= m_task_CursorTimeChanged;
                m_task = null;
                IsPlaying = false;
            }
        }

        void m_task_CursorTimeChanged(
            object sender,
            EventArgs e)
        {
            UpdateScrubberFromCursor();
        }

        /// <summary>
        /// The task is going away, so everything below it is released; the control stays attached
        /// to Source and waits for its next TaskChanged.
        /// </summary>
        private void m_task_Terminating(
            object sender,
            EventArgs e)
        {
            CleanupTask();
        }

        /// <summary>
        /// Rechecks m_controller because the event can arrive while the task chain is being torn
        /// down.
        /// </summary>
        void m_controller_StateChanged(
            object sender,
            EventArgs e)
        {
            IsPlaying = m_controller != null && m_controller.State == PlaybackState.Playing;
        }

        /// <summary>
        /// Rebuilds the selection, channel and renderer chain, then refreshes the scrubber range,
        /// position and HasData; if no selection is found, HasData still becomes false through the
        /// cleanup.
        /// </summary>
        private void HookupDataSelection()
        {
            CleanupDataSelection();

            // Comparison sources offer two selections and UseDatum picks one; single sources offer
            // just one.
            if (m_comparisonTaskSource != null)
                m_dataSelection = UseDatum ? m_comparisonTaskSource.DatumDataSelection : m_comparisonTaskSource.CurrentDataSelection;
            else if (m_singleTaskSource != null)
                m_dataSelection = m_singleTaskSource.DataSelection;

            if (m_dataSelection != null)
            {
                m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;
                m_dataSelection.Terminating += m_dataSelection_Terminating;
                m_dataSelection.OutingChanged += m_dataSelection_OutingChanged;

                HookupMediaChannel();
                UpdateScrubberTimeRange();
                UpdateScrubberFromCursor();
                UpdateHasData();
            }
        }

        /// <summary>
        /// Media channel and renderer go first since they came from this selection; HasData is
        /// recalculated even when there was no selection.
        /// </summary>
        private void CleanupDataSelection()
        {
            CleanupMediaChannel();

            if (m_dataSelection != null)
            {
                m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
                m_dataSelection.Terminating -= m_dataSelection_Terminating;
                m_dataSelection.OutingChanged -= m_dataSelection_OutingChanged;
                m_dataSelection = null;
            }

            UpdateHasData();
        }

        private void m_dataSelection_TimesChanged(
            object sender,
            EventArgs e)
        {
            UpdateScrubberTimeRange();
            UpdateScrubberFromCursor();
        }

        private void m_dataSelection_Terminating(
            object sender,
            EventArgs e)
        {
            CleanupDataSelection();
        }

        /// <summary>
        /// A new Outing collapses any expanded view and recalculates HasData, which goes false if
        /// the Outing is now null.
        /// </summary>
        private void m_dataSelection_OutingChanged(
            object sender,
            EventArgs e)
        {
            IsExpanded = false;
            UpdateHasData();
        }

        void UpdateHasData()
        {
            HasData = m_dataSelection != null && m_dataSelection.Outing != null;
        }

        /// <summary>
        /// Looks up the channel named by the MediaChannel property; if the selection has no channel
        /// of that name, nothing is rendered.
        /// </summary>
        private void HookupMediaChannel()
        {
            CleanupMediaChannel();

            if (m_dataSelection != null)
            {
                // Passes the property's value, which may be null if MediaChannel was never set.
                m_mediaChannel = m_dataSelection.GetMediaChannel(MediaChannel);
                if (m_mediaChannel != null)
                {
                    m_mediaChannel.Terminating += m_mediaChannel_Terminating;
                    m_mediaChannel.DataChanged += m_mediaChannel_DataChanged;
                    HookupRenderer();
                }
            }
        }

        /// <summary>
        /// New media data: the presenter is emptied and refilled so the same renderer instance is
        /// shown again.
        /// </summary>
        void m_mediaChannel_DataChanged(
            object sender,
            DataChangedEventArgs e)
        {
            // Only the presenter's content changes here; the renderer and cache entry stay as they
            // are.
            if (m_presenter != null)
            {
                // Force a refresh
                m_presenter.Content = null;
                m_presenter.Content = m_renderer;
            }
        }

        /// <summary>
        /// Clears only this control's view and handlers; the renderer in the shared cache is
        /// disposed separately by its own channel Terminating handler.
        /// </summary>
        private void CleanupMediaChannel()
        {
            CleanupRenderer();

            if (m_mediaChannel != null)
            {
                m_mediaChannel.Terminating -= m_mediaChannel_Terminating;
                m_mediaChannel.DataChanged -= m_mediaChannel_DataChanged;
                m_mediaChannel = null;
            }
        }

        private void m_mediaChannel_Terminating(
            object sender,
            EventArgs e)
        {
            CleanupMediaChannel();
        }

        /// <summary>
        /// Runs from several places, so every prerequisite is checked each time: loaded, a
        /// presenter from the template, visible, and a hooked media channel.
        /// </summary>
        private void HookupRenderer()
        {
            CleanupRenderer();

            // If any condition fails, the cleanup above has already left the presenter empty.
            if (m_loaded && m_presenter != null && IsVisible && m_mediaChannel != null)
            {
                m_renderer = GetRenderer(m_mediaChannel);
                if (m_distanceModeManager != null)
                    m_renderer.DistanceMode = m_distanceModeManager.IsDistanceMode;

                m_presenter.Content = m_renderer;
            }
        }

        /// <summary>
        /// Returns the cached renderer for the channel or creates and caches one; the static
        /// Terminating handler is attached only on creation, so each channel has exactly one such
        /// subscription.
        /// </summary>
        private static Direct3DVideoRenderer GetRenderer(
            MediaChannel mediaChannel)
        {
            Direct3DVideoRenderer renderer = null;
            if (!s_rendererCache.TryGetValue(mediaChannel, out renderer))
            {
                renderer = new Direct3DVideoRenderer(mediaChannel);
                mediaChannel.Terminating += mediaChannel_Terminating;
                s_rendererCache.Add(mediaChannel, renderer);
            }

            return renderer;
        }

        /// <summary>
        /// Static counterpart of the cache: disposes the channel's renderer, drops its entry and
        /// unsubscribes, so every control showing that channel loses the same renderer at once.
        /// </summary>
        private static void mediaChannel_Terminating(
            object sender,
            EventArgs e)
        {
            MediaChannel mc = sender as MediaChannel;
            Direct3DVideoRenderer renderer;
            if (s_rendererCache.TryGetValue(mc, out renderer))
            {
                renderer.Dispose();
                s_rendererCache.Remove(mc);
            }
            mc.Terminating -= mediaChannel_Terminating;
        }

        /// <summary>
        /// Does not dispose the renderer, since other controls may still be showing the same cached
        /// instance.
        /// </summary>
        private void CleanupRenderer()
        {
            if (m_presenter != null)
                m_presenter.Content = null;

            m_renderer = null;
        }

        /// <summary>
        /// Hides the scrubber when there is no selection or its span is zero or negative, and
        /// otherwise sets Maximum to the span in seconds.
        /// </summary>
        private void UpdateScrubberTimeRange()
        {
            if (m_loaded && m_scrubber != null)
            {
                if (m_dataSelection != null)
                {
                    long startTime = m_dataSelection.StartTime;
                    long endTime = m_dataSelection.EndTime;

                    if (endTime > startTime)
                    {
                        m_scrubber.Visibility = Visibility.Visible;
                        // For example, StartTime 100 * Frequency and EndTime 160 * Frequency give
                        // Maximum 60; the value is assigned only when it differs, so unchanged
                        // ranges raise no change.
                        double maximum = (double)(endTime - startTime) / (double)TimeService.Frequency;
                        if (m_scrubber.Maximum != maximum)
                            m_scrubber.Maximum = maximum;
                    }
                    else
                        m_scrubber.Visibility = Visibility.Collapsed;
                }
                else
                    m_scrubber.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Moves the scrubber to the cursor; the guard stays set during the write so the resulting
        /// ValueChanged does not seek.
        /// </summary>
        private void UpdateScrubberFromCursor()
        {
            if (m_loaded && !m_processingCursorUpdate)
            {
                m_processingCursorUpdate = true;

                // Needs a visible scrubber, so it must run after UpdateScrubberTimeRange has
                // decided visibility, and a cursor to read from.
                if (m_scrubber != null && m_scrubber.Visibility == Visibility.Visible && (m_comparisonTaskSource != null || m_task != null))
                {
                    long cursorTime;

                    // Comparison sources keep a separate cursor per side, so the side shown is
                    // read; otherwise the task's own cursor is used.
                    if (m_comparisonTaskSource != null)
                        cursorTime = UseDatum ? m_comparisonTaskSource.DatumCursorTime : m_comparisonTaskSource.CurrentCursorTime;
                    else
                        cursorTime = m_task.Cursor;

                    // Ticks to seconds: a cursor of 45 * Frequency puts the scrubber at 45.
                    m_scrubber.Value = (double)cursorTime / (double)TimeService.Frequency;
                }

                m_processingCursorUpdate = false;
            }
        }

        private void OnIsExpandedChanged()
        {
            if (IsExpandedChanged != null)
                IsExpandedChanged(this, EventArgs.Empty);
        }

        private void OnHasDataChanged()
        {
            if (HasDataChanged != null)
                HasDataChanged(this, EventArgs.Empty);
        }

        #endregion Media Channel Hookup

        #region Playback Actions

        /// <summary>
        /// Captures the state now and aligns the active selection synchronously, then lets the
        /// actual toggle run later on the dispatcher.
        /// </summary>
        void TogglePlayback()
        {
            if (m_controller == null)
                return;
            PlaybackState stateWhenCalled = m_controller.State;
            UpdateActiveDataSelection();
            Dispatcher.InvokeAsync(() =>  DoTogglePlayback(stateWhenCalled));
        }

        /// <summary>
        /// Acts only if the state still matches the captured one, so two quick toggles queued
        /// together cannot both start or both pause playback.
        /// </summary>
        void DoTogglePlayback
            (PlaybackState stateWhenCalled)
        {
            // It's possible that state is changed by the time this is invoked, due to prioritisation - a second
            // call of this comes in, in between this being invoked from the dispatcher and even getting processed.
            // If that is so, we don't want to play twice - so check its state is still what it was when we were called.
            if (m_controller != null && m_controller.State == stateWhenCalled)
            {
                if (m_controller.State == PlaybackState.Playing)
                    m_controller.Pause();
                else
                {
                    // Playing from the very end would stop at once, so a finished playback
                    // restarts from the beginning.
                    if (m_controller.SeekTime == m_controller.TimeRange)
                        m_controller.Seek(0);
                    m_controller.Play();
                }
            }
        }

        /// <summary>
        /// The step count is frames, positive forward and negative back; the controller is checked
        /// again when the queued call runs, since the task may have gone by then.
        /// </summary>
        void Step(
            int numberOfFrames)
        {
            UpdateActiveDataSelection();
            Dispatcher.InvokeAsync(() => DoStep(numberOfFrames));
        }

        void DoStep(
            int numberOfFrames)
        {
            if (m_controller != null)
                m_controller.Step(numberOfFrames);
        }

        /// <summary>
        /// The time is in ticks on the controller's scale, from 0 to TimeRange.
        /// </summary>
        void Seek(
            long seekTime)
        {
            UpdateActiveDataSelection();
            Dispatcher.InvokeAsync(() => DoSeek(seekTime));
        }

        void DoSeek(
            long seekTime)
        {
            if (m_controller != null)
            {
                // A comparison side maps the requested time through its own cursor conversion,
                // datum or current, before the controller seeks to it.
                if (m_comparisonTaskSource != null)
                    seekTime = UseDatum ? m_comparisonTaskSource.GetDatumCursorTime(seekTime) : m_comparisonTaskSource.GetCurrentCursorTime(seekTime);

                m_controller.Seek(seekTime);
            }
        }

        #endregion Playback Actions
    }
}
