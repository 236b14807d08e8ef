/*
 * Shows a configurable dash whose pages, overlays, lights, alarms and images come from blobs
 * loaded for the current data selection, and drives them with channel data at the task's cursor
 * time. Selection flows Source → Task → DataSelection; each setter unhooks the old object before
 * hooking the new one, and the data selection setter obtains a loader and starts loading the
 * theme. Once the theme is valid and the control is loaded, the first displayed name is opened as
 * a display blob, and its chassis, pages, channels and alarms are built and bound to the dash
 * controls found in the page grid. Every channel created lands in m_consumedChannels, which cursor
 * updates walk and cleanup disposes. Settings and the chosen dash name round-trip through
 * versioned serialization, and a diagnostic window reports what could not be loaded.
 */
namespace DordaVio.Toolbox.Displays.Dash.Controls {

    #region Using Directives

    using Qualefen.UI;

    using DordaVio.Icd.Controls;
    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox;
    using DordaVio.Toolbox.Controls;
    using DordaVio.Toolbox.Controls.Controls;
    using DordaVio.Toolbox.Controls.Utility;
    using DordaVio.Toolbox.Displays.Dash.ConfigurationPages;
    using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls;
    using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    #endregion // Using Directives

    /// <summary>
    /// Persistence goes through the ISerializable members below, so only the version, the dash name
    /// and the flags are stored. The control template must supply the elements named by
    /// PART_OuterGrid and PART_Pages, which OnApplyTemplate looks up.
    /// </summary>
    [Serializable]
    [Display("Dash", LicenseLevel.Development)]
    [ToolboxBitmap(typeof(DashControl), "DashControl.png")]
    [ConfigurationPageReference(typeof(DashSelectionConfigurationPage))]
    [TemplatePart(Name = PART_Pages, Type = typeof(Canvas))]
    public class DashControl : Display, IDisplay, IDisplayDropTarget, ISingleConfiguration<String>, ISerializable, IDisposable {

        #region Properties

        /// <summary>
        /// Gates cursor and flashing work. While hidden, UpdateCursor only marks an update as
        /// pending, so turning visible runs that pending update at once on this thread. Flashing
        /// controls hold the shared flash provider only while visible and flashing is enabled. The
        /// new state is pushed to every consumed channel. Setting the current value again does
        /// nothing.
        /// </summary>
        public Boolean IsDisplayVisible {
            get { return m_isDisplayVisible; }
            set {
                if (value != m_isDisplayVisible) {
                    m_isDisplayVisible = value;

                    if (m_isDisplayVisible) {
                        if (m_cursorUpdatePending) {
                            DoUpdateCursor();
                        }
                        if (m_enableControlFlashing) {
                            HookupFlashingControls();
                        }
                    }
                    else {
                        if (m_enableControlFlashing) {
                            UnhookFlashingControls();
                        }
                    }

                    foreach (DashChannel channel in m_consumedChannels) {
                        channel.IsDisplayVisible = m_isDisplayVisible;
                    }
                }
            }
        }

        /// <summary>
        /// The old source is unhooked and Task is set to null first, which also clears the data
        /// selection and releases its loader. m_source is assigned before Task is read from it
        /// because the Task setter reads Source.DataSelection. Setting null leaves the control with
        /// no task and no data.
        /// </summary>
        public ISingleDataSelectionSource Source {
            get { return m_source; }
            set {
                if (!ReferenceEquals(value, m_source)) {
                    if (m_source != null) {
                        m_source.DataSelectionChanged -= OnDataSelectionChanged;
                        m_source.TaskChanged -= OnTaskChanged;

                        Task = null;
                    }

                    m_source = value;

                    if (m_source != null) {
                        m_source.DataSelectionChanged += OnDataSelectionChanged;
                        m_source.TaskChanged += OnTaskChanged;

                        Task = m_source.Task;
                    }

                    OnPropertyChanged("Source");
                }
            }
        }

        /// <summary>
        /// These four view models are bound from the template, which works because the constructor
        /// makes the control its own DataContext; CreateLights fills them once a valid display and
        /// chassis are present.
        /// </summary>
        public LightsViewModel ShiftLightsViewModel {
            get { return m_shiftLightsViewModel; }
        }

        public LightsViewModel LeftAlarmLightsViewModel {
            get { return m_leftAlarmLightsViewModel; }
        }

        public LightsViewModel RightAlarmLightsViewModel {
            get { return m_rightAlarmLightsViewModel; }
        }

        public LightsViewModel AdditionalLightsViewModel {
            get { return m_additionalLightsViewModel; }
        }

        /// <summary>
        /// DataSelection is cleared before the handlers are swapped, so nothing built for the old
        /// task survives. A new task takes its data selection from Source, so a non-null task
        /// assumes Source is set. The task's events only schedule cursor updates or, on
        /// termination, clear the task again.
        /// </summary>
        private Task Task {
            get { return m_task; }
            set {
                if (!ReferenceEquals(value, m_task)) {
                    DataSelection = null;

                    if (m_task != null) {
                        m_task.Terminating -= OnTaskTerminating;
                        m_task.AutoMoveChanged -= OnTaskAutoMoveChanged;
                        m_task.CursorTimeChanged -= OnTaskCursorTimeChanged;
                    }

                    m_task = value;

                    if (m_task != null) {
                        m_task.Terminating += OnTaskTerminating;
                        m_task.AutoMoveChanged += OnTaskAutoMoveChanged;
                        m_task.CursorTimeChanged += OnTaskCursorTimeChanged;

                        DataSelection = Source.DataSelection;
                    }
                }
            }
        }

        /// <summary>
        /// Teardown runs in this order: blobs (display contents, display, theme), then the loader
        /// is released, then the selection's events are unhooked. For a new selection the loader
        /// comes from DashDisplayBlobLoader.Get for that selection, and LoadBlobs then starts the
        /// theme and display chain.
        /// </summary>
        private DataSelection DataSelection {
            get { return m_dataSelection; }
            set {
                if (!ReferenceEquals(value, m_dataSelection)) {
                    if (m_dataSelection != null) {

                        CleanupBlobs();

                        if (m_loader != null) {
                            m_loader.Release();
                            m_loader = null;
                        }

                        m_dataSelection.Terminating -= OnDataSelectionTerminating;
                        m_dataSelection.TimesChanged -= OnDataSelectionTimesChanged;

                        m_dataSelection = null;
                    }

                    m_dataSelection = value;

                    if (m_dataSelection != null) {
                        m_dataSelection.Terminating += OnDataSelectionTerminating;
                        m_dataSelection.TimesChanged += OnDataSelectionTimesChanged;

                        m_loader = DashDisplayBlobLoader.Get(m_dataSelection);

                        LoadBlobs();
                    }
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor to run OnShowDiagnostic.
        /// </summary>
        public ICommand ShowDiagnosticCommand { get; private set; }

        /// <summary>
        /// ShowChassis, ShowShiftLights and ShowAlarmLights only store a flag and raise change
        /// notification; apart from serialization nothing in this class reads them, so their effect
        /// comes from bindings.
        /// </summary>
        public Boolean ShowChassis {
            get { return m_showChassis; }
            set { 
                if (value != m_showChassis) {
                    m_showChassis = value;
                    OnPropertyChanged(ShowChassisPropertyName);
                }
            }
        }

        public Boolean ShowShiftLights {
            get { return m_showShiftLights; }
            set {
                if (value != m_showShiftLights) { 
                    m_showShiftLights = value;
                    OnPropertyChanged(ShowShiftLightsPropertyName);
                }
            }
        }

        public Boolean ShowAlarmLights {
            get { return m_showAlarmLights; }
            set {
                if (value != m_showAlarmLights) { 
                    m_showAlarmLights = value;
                    OnPropertyChanged(ShowAlarmLightsPropertyName);
                }
            }
        }

        /// <summary>
        /// Reads false whenever the current display has no additional LEDs, whatever the stored
        /// flag says; the stored flag is what gets serialized.
        /// </summary>
        public Boolean ShowAdditionalLights {
            get { return HaveAdditionalLights && m_showAdditionalLights; }
            set {
                if (value != m_showAdditionalLights) {
                    m_showAdditionalLights = value;
                    OnPropertyChanged(ShowAdditionalLightsPropertyName);
                }
            }
        }

        /// <summary>
        /// Raises the ShowAdditionalLights notification as well, because that getter depends on
        /// this value. UpdateDisplayContents sets it from the display's additional LEDs and
        /// CleanupDisplayContents resets it to false.
        /// </summary>
        public Boolean HaveAdditionalLights {
            get { return m_haveAdditionalLights; }
            private set {
                if (value != m_haveAdditionalLights) {
                    m_haveAdditionalLights = value;
                    OnPropertyChanged("HaveAdditionalLights");
                    OnPropertyChanged(ShowAdditionalLightsPropertyName);
                }
            }
        }

        /// <summary>
        /// Overlays are not hidden directly: the flag is pushed as IsEnabled to every overlays
        /// channel, and channels created later in UpdateDisplayContents start from m_showOverlays.
        /// </summary>
        public Boolean ShowOverlays {
            get { return m_showOverlays; }
            set {
                if (value != m_showOverlays) { 
                    m_showOverlays = value;
                    foreach (PageChannel channel in m_overlaysChannels) {
                        channel.IsEnabled = m_showOverlays;
                    }
                    OnPropertyChanged(ShowOverlaysPropertyName);
                }
            }
        }

        /// <summary>
        /// Unhooking first means turning the flag off strips the provider from every current dash
        /// control; IsDisplayVisible going false later unhooks again.
        /// </summary>
        public Boolean EnableControlFlashing {
            get { return m_enableControlFlashing; }
            set {
                if (value != m_enableControlFlashing) {
                    UnhookFlashingControls();

                    m_enableControlFlashing = value;
                    OnPropertyChanged(EnableControlFlashingPropertyName);

                    // Hookup regardless of visibility
                    if (m_enableControlFlashing) {
                        HookupFlashingControls();
                    }
                }
            }
        }

        #endregion // Properties

        #region ISingleConfiguration

        /// <summary>
        /// These ISingleConfiguration members forward to m_singleConfiguration, which holds the
        /// chosen dash names; LoadDisplay opens only the first displayed name.
        /// </summary>
        public String Active {
            get { return m_singleConfiguration.Active; }
        }

        public event EventHandler ActiveNameChanged {
            add { m_singleConfiguration.ActiveNameChanged += value; }
            remove { m_singleConfiguration.ActiveNameChanged -= value; }
        }

        public bool IsDisplayed(String key) {
            return m_singleConfiguration.IsDisplayed(key);
        }

        public int Limit {
            get { return m_singleConfiguration.Limit; }
        }

        public IList<String> Names {
            get { return m_singleConfiguration.Names; }
        }

        internal IList<String> DisplayedNames {
            get { return m_singleConfiguration.DisplayedNames; }
        }

        public event EventHandler NamesChanged {
            add { m_singleConfiguration.NamesChanged += value; }
            remove { m_singleConfiguration.NamesChanged -= value; }
        }

        #region ISerializable

        /// <summary>
        /// Chains to the default constructor so styles, handlers and the command exist before
        /// fields are read. A version above s_currentVersion throws; version 1 reads the name and
        /// four flags, version 2 adds overlays and version 3 adds additional lights. Values missing
        /// from older data keep their field initializers, so version 2 data leaves
        /// m_showAdditionalLights true. Backing fields are set directly, so no notifications or
        /// flashing hookup happen here.
        /// </summary>
        private DashControl(SerializationInfo info, StreamingContext context) : this() {

            Int32 version = info.GetInt32(s_persistenceVersionName);

            if (version > s_currentVersion) {
                throw new PersistenceVersionTooNewException();
            }

            if (version >= 1) {
                String displayName = info.GetString(s_persistenceSelectedDashName);

                // An empty stored name means no dash was chosen, so nothing is added.
                if (!String.IsNullOrEmpty(displayName)) {
                    m_singleConfiguration.Names.Add(displayName);
                }

                m_showChassis = info.GetBoolean(ShowChassisPropertyName);
                m_showShiftLights = info.GetBoolean(ShowShiftLightsPropertyName);
                m_showAlarmLights = info.GetBoolean(ShowAlarmLightsPropertyName);
                m_enableControlFlashing = info.GetBoolean(EnableControlFlashingPropertyName);

                if (version > 1) {
                    m_showOverlays = info.GetBoolean(ShowOverlaysPropertyName);

                    if (version > 2) {
                        m_showAdditionalLights = info.GetBoolean(ShowAdditionalLightsPropertyName);
                    }
                }
            }
        }

        /// <summary>
        /// Always writes the current version and every field. With no name chosen an empty string
        /// is written, which the deserialization constructor skips on read.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }

            info.AddValue(s_persistenceVersionName, s_currentVersion);
            info.AddValue(s_persistenceSelectedDashName, m_singleConfiguration.Names.FirstOrDefault() ?? String.Empty);
            info.AddValue(ShowChassisPropertyName, m_showChassis);
            info.AddValue(ShowShiftLightsPropertyName, m_showShiftLights);
            info.AddValue(ShowAlarmLightsPropertyName, m_showAlarmLights);
            info.AddValue(EnableControlFlashingPropertyName, m_enableControlFlashing);
            info.AddValue(ShowOverlaysPropertyName, m_showOverlays);
            info.AddValue(ShowAdditionalLightsPropertyName, m_showAdditionalLights);
        }
        #endregion // ISerializable
        #endregion // ISingleConfiguration

        #region IDisposable

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work: it removes the two handlers hooked in the constructor
        /// and sets Source to null, which cascades through Task and DataSelection to tear down the
        /// display and release the loader.
        /// </summary>
        protected virtual void Dispose(Boolean disposing) {
            if (disposing) {
                this.Loaded -= DashControl_Loaded;
                m_singleConfiguration.NamesChanged -= OnSingleConfigurationNamesChanged;
                Source = null;
            }
        }

        #endregion // IDisposable

        #region Methods

        /// <summary>
        /// m_pageGrid stays null until the template is applied. CleanupDisplayContents guards
        /// against that, but UpdateDisplayContents adds to the grid directly, so contents can only
        /// be built after this has run.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            ScalingElement = (Grid)Template.FindName(PART_OuterGrid, this);
            m_pageGrid = (Grid)Template.FindName(PART_Pages, this);
        }

        #endregion // Methods

        #region Dash Opening

        /// <summary>
        /// The theme's IsValidChanged handler lets a theme that becomes valid later still merge its
        /// resources and load the display; the direct call handles a theme that is already valid.
        /// </summary>
        private void LoadBlobs() {
            CleanupBlobs();

            if (m_loader != null) {
                m_theme = m_loader.Theme;
                m_theme.IsValidChanged += OnThemeIsValidChanged;

                UpdateThemeResources();
            }
        }

        /// <summary>
        /// Clears the display before dropping the theme. m_themeResources is not removed here; the
        /// next valid theme replaces it in UpdateThemeResources.
        /// </summary>
        private void CleanupBlobs() {
            CleanupDisplay();

            if (m_theme != null) {
                m_theme.IsValidChanged -= OnThemeIsValidChanged;
                m_theme = null;
            }
        }

        /// <summary>
        /// The new dictionary is added to the application resources before the old one is removed.
        /// When the valid theme carries no dictionary the previous one stays. LoadDisplay runs
        /// either way, and m_themeResources is what LoadDisplay checks before building a display
        /// with pages.
        /// </summary>
        private void UpdateThemeResources() {
            if (m_theme != null && m_theme.IsValid) {
                if (m_theme.Theme != null) {
                    ResourceDictionary oldTheme = m_themeResources;
                    m_themeResources = m_theme.Theme;
                    Application.Current.Resources.MergedDictionaries.Add(m_themeResources);

                    if (oldTheme != null) {
                        Application.Current.Resources.MergedDictionaries.Remove(oldTheme);
                    }
                }

                LoadDisplay();
            }
        }

        /// <summary>
        /// LoadDisplay does nothing until IsLoaded is true, so this is the retry once the control
        /// is in the visual tree.
        /// </summary>
        private void DashControl_Loaded(Object sender, RoutedEventArgs e) {
            LoadDisplay();
        }

        /// <summary>
        /// Example: names ["A"], display A has three pages and no theme dictionary has been merged
        /// yet. The display blob is fetched and its IsValidChanged hooked, but contents are not
        /// built; when the theme turns valid, UpdateThemeResources calls this again and builds
        /// them. A display with no pages is built at once. Each call first throws away the previous
        /// display.
        /// </summary>
        private void LoadDisplay() {
            if (IsLoaded) {
                CleanupDisplay();

                if (m_dataSelection != null && m_singleConfiguration.DisplayedNames.Any()) {
                    m_display = m_loader.GetDisplay(DisplayedNames.First());

                    m_display.IsValidChanged += OnDisplayIsValidChanged;

                    // Need to wait for the theme when the display has pages because of the styling it
                    // is going to provide.
                    if (!m_display.Pages.Any() || m_themeResources != null) {
                        UpdateDisplayContents();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds everything from scratch. Order matters: the chassis goes first because its
        /// resources trigger CreateLights; pages and overlays enter the grid before dash controls
        /// are searched; images, channels and alarms are created before the hookups that look names
        /// up in m_images, m_channels and m_alarms; alarms come after channels because they look up
        /// their display channel there. An invalid display leaves the control emptied.
        /// </summary>
        private void UpdateDisplayContents() {
            CleanupDisplayContents();

            if (m_display.IsValid) {
                // NOTE: The display may not be loaded yet if it could not be found.  "CleanupDisplay" is responsible for unhooking
                // the IsValidChanged event.

                m_chassis = m_loader.GetDisplayType(m_display.DisplayType);
                m_chassis.IsValidChanged += OnChassisIsValidChanged;

                UpdateChassisResources();

                // m_pagesByName and m_overlaysByName use Dictionary.Add, so a repeated page or
                // overlay name throws ArgumentException.
                foreach (KeyValuePair<String, FrameworkElement> pageWithName in m_display.Pages) {
                    m_pages.Add(pageWithName.Value);
                    m_pagesByName.Add(pageWithName.Key, pageWithName.Value);

                    m_pageGrid.Children.Add(pageWithName.Value);
                }

                foreach (KeyValuePair<String, FrameworkElement> overlayWithName in m_display.Overlays) {
                    m_overlays.Add(overlayWithName.Value);
                    m_overlaysByName.Add(overlayWithName.Key, overlayWithName.Value);
                }

                // Stack up the overlays at the top of the dash.  We add them in reverse order so that the first one
                // is on top when rendered.  We add them all to the grid, but handle visibility of the overlays using
                // a channel.
                foreach (FrameworkElement overlay in m_overlays.Reverse<FrameworkElement>()) {
                    m_pageGrid.Children.Add(overlay);
                }

                // When we start looking up visual children we need to make sure the pages are actually in the visual tree
                // and properly sized so that any descendant controls get loaded.  We make the grid transparent and force
                // an update with UpdateLayout.  We don't want to display the pages yet either, so they are collapsed
                // afterwards.
                m_pageGrid.Opacity = 0;
                m_pageGrid.UpdateLayout();

                // Only IDashControl descendants found here receive channels, alarms, images and
                // the flash provider.
                m_dashControls.AddRange(m_pageGrid.FindVisualChildren<IDashControl>());

                CreateImages();
                HookupImageControls();

                CreateChannels();
                HookupChannelConsumers();

                CreateAlarms();
                HookupAlarmControls();

                // Every page and overlay starts collapsed; nothing in this method shows one again.
                // The PageChannel objects created below are handed the page and overlay lists.
                foreach (FrameworkElement element in m_pageGrid.Children) {
                    element.Visibility = Visibility.Collapsed;
                }
                m_pageGrid.Opacity = 1;

                // Create the page and overlays channels
                if (!String.IsNullOrEmpty(m_display.PageChannel)) {
                    // We add it to the consumed channels even though there is no UI.  This way we handle it with the data selection.
                    m_consumedChannels.Add(new PageChannel(m_pages, m_display.PageChannel, true) {
                        Channel = m_dataSelection.GetChannel(new QuantifiedName(m_display.PageChannel, Quantity.Unknown))
                    });
                }

                // Each overlays channel gets the next block of s_maxOverlaysPerOverlaysChannel
                // overlays in display order. Example: 40 overlays and two channels give indices 0
                // to 30 to the first and 31 to 39 to the second; a third channel would get an
                // empty list.
                Int32 overlaysIndex = 0;
                foreach (String overlaysChannel in m_display.OverlaysChannels) {
                    PageChannel channel = new PageChannel(m_overlays.Skip(overlaysIndex).Take(s_maxOverlaysPerOverlaysChannel).ToList(), overlaysChannel, false) {
                        // Handle visibility through the channel so there is a single place for visibility logic
                        IsEnabled = m_showOverlays,
                        Channel = m_dataSelection.GetChannel(new QuantifiedName(overlaysChannel, Quantity.Unknown))
                    };
                    m_overlaysChannels.Add(channel);
                    // We add it to the consumed channels even though there is no UI.  This way we handle it with the
                    // data selection.
                    m_consumedChannels.Add(channel);
                    overlaysIndex += s_maxOverlaysPerOverlaysChannel;
                }

                // True only when the display defines additional lights with at least one LED.
                HaveAdditionalLights =
                    m_display.AdditionalLights != null && m_display.AdditionalLights.Leds.Any();

                // Hooked whenever flashing is enabled, whatever IsDisplayVisible is at this point.
                if (m_enableControlFlashing) {
                    HookupFlashingControls();
                }

                // Gives the freshly created channels their first values at the current cursor.
                UpdateCursor();
            }
        }

        /// <summary>
        /// Contents are cleaned first so nothing still references the display blob when it is
        /// disposed.
        /// </summary>
        private void CleanupDisplay() {
            CleanupDisplayContents();

            if (m_display != null) {
                m_display.IsValidChanged -= OnDisplayIsValidChanged;
                m_display.Dispose();
                m_display = null;
            }
        }

        /// <summary>
        /// Flashing is unhooked first, while m_dashControls still lists the controls. The chassis,
        /// lights, alarms and channels cleanups dispose and remove their own entries from
        /// m_consumedChannels before CleanupConsumedChannels disposes what remains, such as page
        /// and overlays channels. Consumers are then detached before the control list is cleared.
        /// </summary>
        private void CleanupDisplayContents() {
            UnhookFlashingControls();

            CleanupChassis();
            CleanupLights();
            CleanupAlarms();
            CleanupChannels();
            CleanupImages();
            CleanupConsumedChannels();

            foreach (var dash in m_dashControls) {
                foreach (IChannelConsumer consumer in dash.ChannelConsumers) {
                    UnhookChannelConsumer(consumer);
                }
            }

            m_dashControls.Clear();

            m_pages.Clear();
            m_pagesByName.Clear();
            m_overlays.Clear();
            m_overlaysByName.Clear();
            if (m_pageGrid != null) {
                m_pageGrid.Children.Clear();
            }

            HaveAdditionalLights = false;

            UpdateLayout();
        }

        private void CleanupChassis() {
            if (m_chassis != null) {
                CleanupChassisResources();
                m_chassis.IsValidChanged -= OnChassisIsValidChanged;
                m_chassis = null;
            }
        }

        /// <summary>
        /// Chassis resources live in this control's own Resources, unlike theme resources, which
        /// are merged application-wide.
        /// </summary>
        private void CleanupChassisResources() {
            if (m_chassisResources != null) {
                Resources.MergedDictionaries.Remove(m_chassisResources);
                m_chassisResources = null;
            }
        }

        /// <summary>
        /// Needs both a valid display and a valid chassis, since the chassis supplies the colour
        /// map. The shift lights and the custom alarm pattern each get an optional pattern channel,
        /// registered as consumed before the lights are configured.
        /// </summary>
        private void CreateLights() {
            CleanupLights();

            if (m_display != null && m_display.IsValid &&
                m_chassis != null && m_chassis.IsValid) {

                LightPatternChannel shiftLightsChannel = null;
                if (!String.IsNullOrEmpty(m_display.ShiftLightsChannel)) {
                    shiftLightsChannel = new LightPatternChannel(m_display.ShiftLightsChannel);
                    AddConsumedChannel(shiftLightsChannel);
                }
                m_shiftLightsViewModel.Lights.Configure(m_display.ShiftLights, shiftLightsChannel, 0, m_chassis.ColorMap);

                // LEDConfig mode configures both sides without a pattern channel. Custom mode
                // shares one pattern channel between both sides, offsetting the right side by the
                // left LED count: with 8 left LEDs the right side starts at offset 8.
                switch (m_display.AlarmLightsMode) {
                    case AlarmLightsMode.LEDConfig: {
                            var alarmLights = (LedConfigAlarmLights)m_display.AlarmLights;

                            m_leftAlarmLightsViewModel.Lights.Configure(alarmLights.LeftLeds, m_chassis.ColorMap);
                            m_rightAlarmLightsViewModel.Lights.Configure(alarmLights.RightLeds, m_chassis.ColorMap);
                        }
                        break;
                    case AlarmLightsMode.Custom: {
                            var alarmLights = (CustomPatternAlarmLights)m_display.AlarmLights;

                            LightPatternChannel channelPatternChannel = null;
                            if (!String.IsNullOrEmpty(alarmLights.PatternChannel)) {
                                channelPatternChannel = new LightPatternChannel(alarmLights.PatternChannel);
                                AddConsumedChannel(channelPatternChannel);
                            }

                            m_leftAlarmLightsViewModel.Lights.Configure(alarmLights.LeftLeds, channelPatternChannel, 0, m_chassis.ColorMap);
                            m_rightAlarmLightsViewModel.Lights.Configure(alarmLights.RightLeds, channelPatternChannel, alarmLights.LeftLeds.Count, m_chassis.ColorMap);
                        }
                        break;
                    // Any other mode throws, so a new AlarmLightsMode value needs its own case
                    // here.
                    default:
                        throw new UnexpectedEnumValueException("m_display.AlarmLightsMode",
                                                               (Int32)m_display.AlarmLightsMode,
                                                               typeof(AlarmLightsMode));
                }

                // Register channels with the data selection.
                foreach (LightChannel shiftLightsLightChannel in from light in m_shiftLightsViewModel.Lights.Items
                                                                 where !String.IsNullOrEmpty(light.ChannelName)
                                                                 select light) {
                    // Only lights with a channel name are registered with the data selection; the
                    // others get no data channel.
                    AddConsumedChannel(shiftLightsLightChannel);
                }
                foreach (LightChannel leftAlarmLightChannel in from light in m_leftAlarmLightsViewModel.Lights.Items
                                                               where !String.IsNullOrEmpty(light.ChannelName)
                                                               select light) {
                    AddConsumedChannel(leftAlarmLightChannel);
                }
                foreach (LightChannel rightAlarmLightChannel in from light in m_rightAlarmLightsViewModel.Lights.Items
                                                                where !String.IsNullOrEmpty(light.ChannelName)
                                                                select light) {
                    AddConsumedChannel(rightAlarmLightChannel);
                }

                // Same condition as HaveAdditionalLights in UpdateDisplayContents.
                if (m_display.AdditionalLights != null && m_display.AdditionalLights.Leds.Any()) {
                    m_additionalLightsViewModel.Lights.Configure(
                        m_display.AdditionalLights.Leds, m_chassis.ColorMap);

                    foreach (LightChannel additionalLightsChannel in from light in m_additionalLightsViewModel.Lights.Items
                                                                     where !String.IsNullOrEmpty(light.ChannelName)
                                                                     select light) {
                        AddConsumedChannel(additionalLightsChannel);
                    }
                }
            }
        }

        /// <summary>
        /// The ToList snapshot lets entries be removed from m_consumedChannels while iterating.
        /// Each removed light channel is disposed first.
        /// </summary>
        private void CleanupLights() {
            m_shiftLightsViewModel.Lights.Clear();
            m_leftAlarmLightsViewModel.Lights.Clear();
            m_rightAlarmLightsViewModel.Lights.Clear();

            foreach (LightChannel consumedChannel in m_consumedChannels.OfType<LightChannel>().ToList()) {
                consumedChannel.Dispose();
                m_consumedChannels.Remove(consumedChannel);
            }
        }

        /// <summary>
        /// Wraps each display channel and keys it by its name in m_channels, which consumers and
        /// alarms look up; a repeated name throws ArgumentException.
        /// </summary>
        private void CreateChannels() {
            CleanupChannels();

            if (m_display != null && m_display.IsValid) {
                foreach (DisplayChannel channel in m_display.Channels.Values) {

                    DashControlChannel icdChannel = new DashControlChannel(channel);
                    m_channels.Add(channel.Name, icdChannel);
                    AddConsumedChannel(icdChannel);
                }
            }
        }

        /// <summary>
        /// Binds every consumer of every found dash control, then the tick colour sources, which
        /// find their channel in m_channels the same way.
        /// </summary>
        private void HookupChannelConsumers() {
            foreach (IDashControl dashControl in m_dashControls) {
                foreach (IChannelConsumer consumer in dashControl.ChannelConsumers) {
                    HookupChannelConsumer(consumer);
                }
            }

            // The tick colour sources of the dash channels consume channels on the dash as well.
            foreach (DashControlChannel tickColorActiveChannel in m_channels.Values)
            {
                HookupChannelConsumer(tickColorActiveChannel.IcdChannel.TickColorSource);
            }
        }

        /// <summary>
        /// A consumer is bound only when it names a channel, that channel is in m_channels and its
        /// quantity is valid in the units database; otherwise ActiveChannel is left as it was,
        /// which is null after cleanup.
        /// </summary>
        private void HookupChannelConsumer(IChannelConsumer consumer) {
            DashControlChannel consumedChannel;
            if (!String.IsNullOrEmpty(consumer.ConsumedChannelName) &&
                m_channels.TryGetValue(consumer.ConsumedChannelName, out consumedChannel) &&
                s_unitsDatabase.IsValidQuantity(consumedChannel.Quantity)) {

                consumer.ActiveChannel = consumedChannel.IcdChannel;
            }
        }

        private void UnhookChannelConsumer(IChannelConsumer consumer) {
            consumer.ActiveChannel = null;
        }

        /// <summary>
        /// Each tick colour source is detached before its channel is removed from the consumed list
        /// and disposed.
        /// </summary>
        private void CleanupChannels() {
            foreach (DashControlChannel dashControlChannel in m_channels.Values) {

                UnhookChannelConsumer(dashControlChannel.IcdChannel.TickColorSource);

                m_consumedChannels.Remove(dashControlChannel);
                dashControlChannel.Dispose();
            }
            m_channels.Clear();
        }

        /// <summary>
        /// An alarm whose display channel is missing or unnamed is still created, with a null
        /// display channel.
        /// </summary>
        private void CreateAlarms() {
            CleanupAlarms();

            if (m_display != null && m_display.IsValid) {
                foreach (DisplayAlarm alarm in m_display.Alarms.Values) {

                    IChannel displayChannel = null;
                    DashControlChannel dashControlChannel;
                    if (!String.IsNullOrEmpty(alarm.DisplayChannel) && m_channels.TryGetValue(alarm.DisplayChannel, out dashControlChannel)) {
                        displayChannel = dashControlChannel.IcdChannel;
                    }

                    AlarmChannel alarmChannel = new AlarmChannel(alarm, displayChannel);
                    m_alarms.Add(alarm.Name, alarmChannel);
                    AddConsumedChannel(alarmChannel);
                }
            }
        }

        /// <summary>
        /// Alarm lists are comma-separated and trimmed, so "A, B ,C" gives A, B and C. Unknown
        /// names are skipped silently, and controls with an empty list are left untouched.
        /// </summary>
        private void HookupAlarmControls() {
            foreach (AlarmControl alarmControl in m_dashControls.OfType<AlarmControl>()) {

                if (alarmControl.Alarms.Any()) {
                    List<IAlarm> activeAlarms = new List<IAlarm>();

                    foreach (var includedAlarmName in
                        alarmControl.Alarms.Split(new[] { ',' }).Select(n => n.Trim())) {
                        AlarmChannel alarmChannel;
                        if (m_alarms.TryGetValue(includedAlarmName, out alarmChannel)) {
                            activeAlarms.Add(alarmChannel);
                        }
                    }

                    alarmControl.ActiveAlarms = activeAlarms;
                }
            }
        }

        /// <summary>
        /// Disposes and removes only alarm channels, leaving other consumed channels in place.
        /// </summary>
        private void CleanupAlarms() {
            foreach (AlarmChannel alarm in m_alarms.Values) {
                alarm.Dispose();
                m_consumedChannels.Remove(alarm);
            }

            m_alarms.Clear();
        }

        #endregion // Dash Opening

        #region Event Handlers

        private void OnThemeIsValidChanged(Object sender, EventArgs e) {
            UpdateThemeResources();
        }

        /// <summary>
        /// Rebuilds contents directly, without the theme wait that LoadDisplay applies to displays
        /// with pages.
        /// </summary>
        private void OnDisplayIsValidChanged(Object sender, EventArgs e) {
            UpdateDisplayContents();
        }

        /// <summary>
        /// Refreshes the chassis dictionary and, when valid, the lights; pages and channels are
        /// left as they are.
        /// </summary>
        private void OnChassisIsValidChanged(Object sender, EventArgs e) {
            UpdateChassisResources();
        }

        private void UpdateChassisResources() {
            CleanupChassisResources();

            if (m_chassis != null && m_chassis.IsValid) {
                m_chassisResources = m_chassis.ChassisTemplate;
                Resources.MergedDictionaries.Add(m_chassisResources);

                CreateLights();
            }
        }

        /// <summary>
        /// A change in the chosen names reopens the display for the first displayed name.
        /// </summary>
        private void OnSingleConfigurationNamesChanged(Object sender, EventArgs e) {
            OnPropertyChanged("Names");

            LoadDisplay();
        }

        /// <summary>
        /// Both source handlers re-read the source, and the setters ignore the same reference.
        /// </summary>
        private void OnTaskChanged(Object sender, EventArgs e) {
            Task = m_source.Task;
        }

        private void OnDataSelectionChanged(Object sender, EventArgs e) {
            DataSelection = m_source.DataSelection;
        }

        /// <summary>
        /// Clearing the task also clears the data selection through the Task setter.
        /// </summary>
        private void OnTaskTerminating(Object sender, EventArgs e) {
            Task = null;
        }

        /// <summary>
        /// The task handlers and the times handler only schedule a cursor update; UpdateCursor
        /// merges them.
        /// </summary>
        private void OnTaskAutoMoveChanged(Object sender, EventArgs e) {
            UpdateCursor();
        }

        private void OnTaskCursorTimeChanged(Object sender, EventArgs e) {
            UpdateCursor();
        }

        private void OnDataSelectionTerminating(Object sender, EventArgs e) {
            DataSelection = null;
        }

        private void OnDataSelectionTimesChanged(Object sender, EventArgs e) {
            UpdateCursor();
        }

        #endregion // Event Handlers

        #region Image Handling

        /// <summary>
        /// Keys the theme's images by name for HookupImageControls; with no valid theme the map
        /// stays empty.
        /// </summary>
        private void CreateImages() {
            CleanupImages();

            // The theme may be present but not valid.
            if (m_theme != null && m_theme.IsValid) {
                foreach (ImageData imageData in m_theme.Images.Values) {
                    m_images.Add(imageData.Name, imageData.Image);
                }
            }
        }

        /// <summary>
        /// Each listed name maps to its theme image or, when unknown, an empty BitmapImage, so the
        /// list holds one entry per name in the listed order.
        /// </summary>
        private void HookupImageControls() {
            foreach (DynamicImageControl imageControl in m_dashControls.OfType<DynamicImageControl>()) {
                if (!String.IsNullOrEmpty(imageControl.Images)) {
                    List<ImageSource> images = new List<ImageSource>();

                    foreach (var includedImageNames in imageControl.Images.Split(new[] { ',' }).Select(n => n.Trim())) {
                        BitmapImage dashImage = null;
                        if (!m_images.TryGetValue(includedImageNames, out dashImage)) {
                            dashImage = new BitmapImage();
                        }
                        images.Add(dashImage);
                    }

                    imageControl.ToolsetImages = images;
                }
            }
        }

        private void CleanupImages() {
            m_images.Clear();
        }

        #endregion // Image Handling

        #region Channel Handling

        /// <summary>
        /// The data channel is fetched only with a data selection and a valid quantity, but the
        /// channel is recorded as consumed either way, so it still gets cursor updates and appears
        /// in the diagnostic.
        /// </summary>
        private void AddConsumedChannel(DashChannel channel) {
            if (m_dataSelection != null && s_unitsDatabase.IsValidQuantity(channel.Quantity)) {
                channel.Channel = m_dataSelection.GetChannel(
                    new QuantifiedName(channel.ChannelName, channel.Quantity));
            }

            m_consumedChannels.Add(channel);
        }

        /// <summary>
        /// Also clears m_overlaysChannels, whose entries are among the consumed channels just
        /// disposed.
        /// </summary>
        private void CleanupConsumedChannels() {
            foreach (DashChannel channel in m_consumedChannels) {
                channel.Dispose();
            }

            m_consumedChannels.Clear();
            m_overlaysChannels.Clear();
        }

        #endregion // Channel Handling

        #region Cursor Updating

        /// <summary>
        /// Merges bursts of events into one dispatcher call: three cursor changes before the
        /// dispatcher runs give a single DoUpdateCursor. While hidden, the flag alone is set and
        /// IsDisplayVisible performs the update later.
        /// </summary>
        private void UpdateCursor() {
            if (IsDisplayVisible) {
                if (!m_cursorUpdatePending) {
                    m_cursorUpdatePending = true;

                    Dispatcher.InvokeAsync(() => DoUpdateCursor());
                }
            }
            else {
                m_cursorUpdatePending = true;
            }
        }

        /// <summary>
        /// Picks one target time for all consumed channels. Real-time data with auto-move gives
        /// Int64.MaxValue; otherwise it is the selection start plus the task cursor, so a start of
        /// 1000 and cursor of 250 give 1250. Without a task or data selection Int64.MinValue is
        /// used. Clearing the pending flag last lets later events schedule again.
        /// </summary>
        private void DoUpdateCursor() {
            Int64 targetTime;
            if (m_task != null && m_dataSelection != null) {
                if (m_dataSelection.RealTime && m_task.AutoMove) {
                    targetTime = Int64.MaxValue;
                }
                else {
                    targetTime = m_dataSelection.StartTime + m_task.Cursor;
                }
            }
            else {
                targetTime = Int64.MinValue;
            }

            foreach (DashChannel channel in m_consumedChannels) {
                channel.Update(targetTime);
            }

            m_cursorUpdatePending = false;
        }
        #endregion // Cursor Updating

        #region Flashing

        /// <summary>
        /// All dash controls, in every instance of this control, share the one static provider.
        /// </summary>
        private void HookupFlashingControls() {
            foreach (IFlashingControl flashingControl in m_dashControls.OfType<IFlashingControl>()) {
                flashingControl.FlashProvider = s_flashProvider;
            }
        }

        private void UnhookFlashingControls() {
            foreach (IFlashingControl flashingControl in m_dashControls.OfType<IFlashingControl>()) {
                flashingControl.FlashProvider = null;
            }
        }

        #endregion // Flashing

        #region Diagnostic

        /// <summary>
        /// Builds the message in stages: available displays, then theme, chassis and display
        /// details when a name is chosen, or a no-display line when displays exist but none is
        /// chosen. Without a loader the message depends only on whether a task exists. A display
        /// blob adds a version compatibility check, and the result is shown in a modal window.
        /// </summary>
        private async void OnShowDiagnostic() {
            String diagnosticMessage;

            if (m_loader != null) {
                diagnosticMessage = GetAvailableDisplaysDiagnostic();

                if (m_singleConfiguration.DisplayedNames.Any()) {
                    diagnosticMessage += GetThemeDiagnostic();
                    diagnosticMessage += GetChassisDiagnostic();
                    diagnosticMessage += GetDisplayDiagnostic();
                }
                else if (m_loader.ConfiguredDisplays != null && m_loader.ConfiguredDisplays.IsValid && 
                        m_loader.ConfiguredDisplays.Displays.Any()) {
                    diagnosticMessage = diagnosticMessage + DordaVio.Toolbox.Displays.Dash.Properties.Resources.DisplayPrefix + DordaVio.Toolbox.Displays.Dash.Properties.Resources.None;
                }
            }
            else if (m_task != null) {
                diagnosticMessage = DordaVio.Toolbox.Displays.Dash.Properties.Resources.NoOuting;
            }
            else {
                diagnosticMessage = DordaVio.Toolbox.Displays.Dash.Properties.Resources.NoTask;
            }

            if (m_display != null) {
                // Validate display toolbox dependencies.
                var supportValidator = new ICDVersionSupportValidator();
                // Compares this assembly's version with the display's IcdLibsVersion; a validator
                // message is appended only when validation fails and the message is non-empty.
                if (!await supportValidator.ValidateSupportedVersions(Assembly.GetExecutingAssembly().GetName().Version,
                                                                m_display.IcdLibsVersion)) {
                    if (!String.IsNullOrEmpty(supportValidator.Message)) {
                        diagnosticMessage += s_diagnosticNewLine + supportValidator.Message;
                    }
                }
            }

            // The window is owned by the host window handle of this control, so the modal dialog
            // stays above it.
            DiagnosticWindow window = new DiagnosticWindow(diagnosticMessage);
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
            WindowInteropHelper helper = new WindowInteropHelper(window);
            helper.Owner = source.Handle;
            window.ShowDialog();
        }

        /// <summary>
        /// A valid configured-displays blob yields null from GetBlobDiagnostic, so the sorted
        /// display names are listed one per indented line.
        /// </summary>
        private String GetAvailableDisplaysDiagnostic() {
            String diagnostic = GetBlobDiagnostic(DordaVio.Toolbox.Displays.Dash.Properties.Resources.AvailableDashesPrefix, m_loader.ConfiguredDisplays);

            if (String.IsNullOrEmpty(diagnostic)) {
                diagnostic =
                    diagnostic +
                    DordaVio.Toolbox.Displays.Dash.Properties.Resources.AvailableDashesPrefix + s_diagnosticTabbedNewLine;

                if (m_loader.ConfiguredDisplays.Displays.Any()) {
                    diagnostic = 
                        diagnostic +
                        String.Join(s_diagnosticTabbedNewLine,
                                    m_loader.ConfiguredDisplays.Displays.Select(
                                        d => d.DisplayName).OrderBy(s => s)) + s_diagnosticNewLine;
                }
                else {
                    diagnostic = diagnostic + DordaVio.Toolbox.Displays.Dash.Properties.Resources.None + s_diagnosticNewLine;
                }
            }

            return diagnostic;
        }

        /// <summary>
        /// A valid theme reports whether it actually carries a resource dictionary.
        /// </summary>
        private String GetThemeDiagnostic() {
            String diagnostic = GetBlobDiagnostic(DordaVio.Toolbox.Displays.Dash.Properties.Resources.ThemePrefix, m_theme);

            if (String.IsNullOrEmpty(diagnostic)) {
                if (m_theme.Theme != null) {
                    diagnostic = DordaVio.Toolbox.Displays.Dash.Properties.Resources.ThemePrefix + DordaVio.Toolbox.Displays.Dash.Properties.Resources.Loaded + s_diagnosticNewLine;
                }
                else {
                    diagnostic = DordaVio.Toolbox.Displays.Dash.Properties.Resources.ThemePrefix + DordaVio.Toolbox.Displays.Dash.Properties.Resources.None + s_diagnosticNewLine;
                }
            }

            return diagnostic;
        }

        private String GetChassisDiagnostic() {
            String diagnostic = GetBlobDiagnostic(DordaVio.Toolbox.Displays.Dash.Properties.Resources.ChassisPrefix, m_chassis);

            if (String.IsNullOrEmpty(diagnostic)) {
                diagnostic = DordaVio.Toolbox.Displays.Dash.Properties.Resources.ChassisPrefix + m_chassis.DisplayName + s_diagnosticNewLine;
            }

            return diagnostic;
        }

        /// <summary>
        /// For a valid display, lists page and overlay names in dictionary order, labels overlays
        /// as hidden when ShowOverlays is off, then appends the channel report.
        /// </summary>
        private String GetDisplayDiagnostic() {
            String diagnostic = GetBlobDiagnostic(DordaVio.Toolbox.Displays.Dash.Properties.Resources.DisplayPrefix, m_display);

            if (String.IsNullOrEmpty(diagnostic)) {
                diagnostic = DordaVio.Toolbox.Displays.Dash.Properties.Resources.DisplayPrefix + m_display.DisplayName + s_diagnosticNewLine;

                diagnostic =
                    diagnostic +
                    DordaVio.Toolbox.Displays.Dash.Properties.Resources.PagesPrefix + s_diagnosticTabbedNewLine;

                if (m_pagesByName.Any()) {
                    diagnostic =
                        diagnostic +
                        String.Join(s_diagnosticTabbedNewLine, m_pagesByName.Keys) + s_diagnosticNewLine;
                }
                else {
                    diagnostic = diagnostic + DordaVio.Toolbox.Displays.Dash.Properties.Resources.None + s_diagnosticNewLine;
                }

                // Overlays
                diagnostic = diagnostic + (m_showOverlays ? DordaVio.Toolbox.Displays.Dash.Properties.Resources.OverlaysPrefix : DordaVio.Toolbox.Displays.Dash.Properties.Resources.HiddenOverlaysPrefix) + s_diagnosticTabbedNewLine;
                if (m_overlaysByName.Any()) {
                    diagnostic =
                        diagnostic +
                        String.Join(s_diagnosticTabbedNewLine, m_overlaysByName.Keys) + s_diagnosticNewLine;
                }
                else {
                    diagnostic = diagnostic + DordaVio.Toolbox.Displays.Dash.Properties.Resources.None + s_diagnosticNewLine;
                }

                diagnostic += GetChannelsDiagnostic();
            }

            return diagnostic;
        }

        /// <summary>
        /// A channel counts as unavailable when it has no data channel or its state is not Valid.
        /// Names with an invalid quantity get the unknown-quantity suffix, then duplicates are
        /// removed and the names sorted.
        /// </summary>
        private String GetChannelsDiagnostic() {
            String diagnostic;

            if (m_consumedChannels.Any()) {
                List<DashChannel> channels = m_consumedChannels.Where(c => 
                    c.Channel == null || c.Channel.State != DataState.Valid).ToList();

                if (channels.Any()) {
                    diagnostic = DordaVio.Toolbox.Displays.Dash.Properties.Resources.UnavailableChannelsPrefix + s_diagnosticTabbedNewLine;

                    diagnostic +=
                        String.Join(s_diagnosticTabbedNewLine,
                                    channels.Select(
                                        c => s_unitsDatabase.IsValidQuantity(c.Quantity) ?
                                                c.ChannelName : c.ChannelName + DordaVio.Toolbox.Displays.Dash.Properties.Resources.UnknownQuantity).Distinct().OrderBy(s => s));
                }
                else {
                    diagnostic = DordaVio.Toolbox.Displays.Dash.Properties.Resources.ChannelsPrefix + DordaVio.Toolbox.Displays.Dash.Properties.Resources.AllAvailable + s_diagnosticNewLine;
                }
            }
            else {
                diagnostic = DordaVio.Toolbox.Displays.Dash.Properties.Resources.ChannelsPrefix + DordaVio.Toolbox.Displays.Dash.Properties.Resources.None + s_diagnosticNewLine;
            }

            return diagnostic;
        }

        /// <summary>
        /// Returns null for a valid blob, which callers detect with IsNullOrEmpty before writing
        /// their own details. An invalid blob reports missing from the data selection first, then
        /// its error message, then not loaded; a null blob reports unknown.
        /// </summary>
        private String GetBlobDiagnostic(String prefix, DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs.Blob blob) {
            String diagnostic = null;
            if (blob != null) {
                if (!blob.IsValid) {
                    if (m_dataSelection != null && !m_dataSelection.BlobNames.Contains(blob.Name)) {
                        diagnostic = prefix + DordaVio.Toolbox.Displays.Dash.Properties.Resources.Unavailable + s_diagnosticNewLine;
                    }
                    else if (!String.IsNullOrEmpty(blob.ErrorMessage)) {
                        diagnostic = prefix + blob.ErrorMessage + s_diagnosticNewLine;
                    }
                    else {
                        diagnostic = prefix + DordaVio.Toolbox.Displays.Dash.Properties.Resources.NotLoaded + s_diagnosticNewLine;
                    }
                }
            }
            else {
                diagnostic = prefix + DordaVio.Toolbox.Displays.Dash.Properties.Resources.Unknown + s_diagnosticNewLine;
            }

            return diagnostic;
        }

        #endregion // Diagnostic

        #region IDisplayDropTarget

        /// <summary>
        /// Only data carrying the "Tbx_DragDashes" format is accepted, as a copy; the effect is
        /// remembered so DragOver can repeat it.
        /// </summary>
        void IDisplayDropTarget.DragEnter(System.Windows.Forms.DragEventArgs e) {
            m_dragEffect = e.Data.GetDataPresent("Tbx_DragDashes") ?
                System.Windows.Forms.DragDropEffects.Copy : System.Windows.Forms.DragDropEffects.None;

            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragOver(System.Windows.Forms.DragEventArgs e) {
            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragLeave() {
            m_dragEffect = System.Windows.Forms.DragDropEffects.None;
        }

        /// <summary>
        /// Names are read from the dropped stream and added one by one to the configuration, whose
        /// NamesChanged handler reopens the display.
        /// </summary>
        void IDisplayDropTarget.Drop(System.Windows.Forms.DragEventArgs e) {
            foreach (String name in ControlDragDrop.GetNames(e.Data.GetData("Tbx_DragDashes") as Stream)) {
                m_singleConfiguration.Names.Add(name);
            }
        }
        #endregion // IDisplayDropTarget

        #region Private Data

        /// <summary>
        /// Holds the chosen dash names; every ISingleConfiguration member above forwards here.
        /// </summary>
        private readonly SingleConfiguration<String> m_singleConfiguration = new SingleConfiguration<string>(1);
        private ISingleDataSelectionSource m_source;
        private Task m_task;
        private DataSelection m_dataSelection;

        private System.Windows.Forms.DragDropEffects m_dragEffect;
        /// <summary>
        /// Built once in the static constructor and merged into each instance's resources.
        /// </summary>
        private static ResourceDictionary s_dashControlStyles;

        private ResourceDictionary m_themeResources;
        private Grid m_pageGrid;
        private DashDisplayBlobLoader m_loader;
        private ThemeBlob m_theme;
        private DisplayBlob m_display;
        private DisplayTypeBlob m_chassis;
        private ResourceDictionary m_chassisResources;

        private readonly List<FrameworkElement> m_pages = new List<FrameworkElement>();
        private readonly Dictionary<String, FrameworkElement> m_pagesByName = new Dictionary<string, FrameworkElement>();
        private readonly List<FrameworkElement> m_overlays = new List<FrameworkElement>();
        private readonly Dictionary<String, FrameworkElement> m_overlaysByName = new Dictionary<String, FrameworkElement>();
        private readonly List<IDashControl> m_dashControls = new List<IDashControl>();

        private readonly LightsViewModel m_leftAlarmLightsViewModel = new LightsViewModel();
        private readonly LightsViewModel m_rightAlarmLightsViewModel = new LightsViewModel();
        private readonly LightsViewModel m_shiftLightsViewModel = new LightsViewModel();
        private readonly LightsViewModel m_additionalLightsViewModel = new LightsViewModel();
        private Boolean m_haveAdditionalLights;

        /// <summary>
        /// Every channel the dash consumes, whatever its kind; cursor updates, visibility changes
        /// and the channel diagnostic all walk this list.
        /// </summary>
        private readonly List<DashChannel> m_consumedChannels = new List<DashChannel>();
        private readonly Dictionary<String, BitmapImage> m_images = new Dictionary<string, BitmapImage>();
        private readonly Dictionary<String, DashControlChannel> m_channels = new Dictionary<String, DashControlChannel>();
        private readonly Dictionary<String, AlarmChannel> m_alarms = new Dictionary<string, AlarmChannel>();
        /// <summary>
        /// Subset of m_consumedChannels that ShowOverlays toggles.
        /// </summary>
        private readonly List<PageChannel> m_overlaysChannels = new List<PageChannel>();

        /// <summary>
        /// These defaults also apply to flags missing from older serialized versions.
        /// </summary>
        private Boolean m_showAdditionalLights = true;
        private Boolean m_showAlarmLights = true;
        private Boolean m_showChassis = true;
        private Boolean m_showOverlays = true;
        private Boolean m_showShiftLights = true;
        private Boolean m_enableControlFlashing = true;

        private Boolean m_isDisplayVisible = true;
        /// <summary>
        /// Set while a cursor update is queued on the dispatcher or deferred until the display is
        /// visible.
        /// </summary>
        private Boolean m_cursorUpdatePending;
        #endregion // Private Data

        #region Construction
        /// <summary>
        /// Points the default style key at this type and loads the shared styles once for all
        /// instances.
        /// </summary>
        static DashControl() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DashControl), new FrameworkPropertyMetadata(typeof(DashControl)));

            s_dashControlStyles = new ResourceDictionary { Source = new Uri("/DordaVio.Toolbox.Displays.Dash;component/Styles/DashControlStyles.xaml", UriKind.RelativeOrAbsolute) };
        }

        /// <summary>
        /// Making the control its own DataContext lets template bindings reach the view models,
        /// flags and diagnostic command; Dispose removes the two handlers hooked here.
        /// </summary>
        public DashControl() : base(true) {
            Resources.MergedDictionaries.Add(s_dashControlStyles);

            this.DataContext = this;
            ShowDiagnosticCommand = new SimpleCommand(OnShowDiagnostic);

            this.Loaded += DashControl_Loaded;
            m_singleConfiguration.NamesChanged += OnSingleConfigurationNamesChanged;
        }
        #endregion // Construction

        #region Private Constants

        private static readonly UnitsDatabase s_unitsDatabase = UnitsDatabase.Instance;

        private static readonly FlashProvider s_flashProvider = new FlashProvider();

        /// <summary>
        /// Bump with each new serialized field and read it conditionally in the deserialization
        /// constructor.
        /// </summary>
        private const Int32 s_currentVersion = 3;
        private const String s_persistenceVersionName = "DashControlVersion";

        private const String s_persistenceSelectedDashName = "Dash";

        private const String EnableControlFlashingPropertyName = "EnableControlFlashing";
        private const String ShowAlarmLightsPropertyName = "ShowAlarmLights";
        private const String ShowChassisPropertyName = "ShowChassis";
        private const String ShowOverlaysPropertyName = "ShowOverlays";
        private const String ShowShiftLightsPropertyName = "ShowShiftLights";
        private const String ShowAdditionalLightsPropertyName = "ShowAdditionalLights";

        private const String PART_Pages = "PART_Pages";
        private const String PART_OuterGrid = "PART_OuterGrid";

        /// <summary>
        /// The first separator leaves a blank line between sections; the second starts a new line
        /// indented by four spaces for list items.
        /// </summary>
        private const String s_diagnosticNewLine = "\r\n\r\n";
        private const String s_diagnosticTabbedNewLine = "\r\n    ";

        /// <summary>
        /// Block size used to split m_overlays across overlays channels in UpdateDisplayContents.
        /// </summary>
        private const int s_maxOverlaysPerOverlaysChannel = 31;
        #endregion // Private Constants
    }
}
