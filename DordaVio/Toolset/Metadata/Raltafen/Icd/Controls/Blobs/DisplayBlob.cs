namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Markup;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Details of a display.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public sealed class DisplayBlob: Blob {

        #region Constants

        /// <summary>
        /// The current version number.
        /// </summary>
        private const int s_currentVersion = 4;

        /// <summary>
        /// The display prefix used for blobs.
        /// </summary>
        private const string s_namePrefix = "Display-";

        #endregion

        #region Fields

        /// <summary>
        /// The shiftlights.
        /// </summary>
        private readonly List<Led> m_shiftlights = new List<Led>();

        /// <summary>
        /// The alarms.
        /// </summary>
        private readonly Dictionary<string, DisplayAlarm> m_alarms =
            new Dictionary<string, DisplayAlarm>();

        /// <summary>
        /// The channels.
        /// </summary>
        private readonly Dictionary<string, DisplayChannel> m_channels =
            new Dictionary<string, DisplayChannel>();

        /// <summary>
        /// The raw pages.
        /// </summary>
        private readonly Dictionary<string, Stream> m_rawPages;

        /// <summary>
        /// The raw overlays.
        /// </summary>
        private readonly Dictionary<string, Stream> m_rawOverlays;

        /// <summary>
        /// The pages.
        /// </summary>
        private readonly Dictionary<string, FrameworkElement> m_pages;

        /// <summary>
        /// The overlays.
        /// </summary>
        private readonly Dictionary<string, FrameworkElement> m_overlays;

        /// <summary>
        /// The page channel.
        /// </summary>
        private string m_pageChannel = String.Empty;

        /// <summary>
        /// The overlays channels.
        /// </summary>
        private readonly List<string> m_overlaysChannels = new List<string>();

        /// <summary>
        /// The shift lights channel.
        /// </summary>
        private string m_shiftLightsChannel = String.Empty;

        /// <summary>
        /// The icd libs version.
        /// </summary>
        private Version m_icdLibsVersion;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayBlob"/> class.
        /// </summary>
        /// <param name="display">
        /// The name of the display.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="display"/> is null.
        /// </exception>
        public DisplayBlob(DisplayIdentifier display)
            : base(CreateName(display)) {
            // Unreachable for null, because the base constructor argument CreateName(display) has
            // already thrown; kept so the documented exception stays explicit.
            if (display == null) {
                throw new ArgumentNullException("display");
            }

            DisplayName = display.DisplayName;
            DisplayType = display.DisplayType;
            // A newly built blob records the version of the assembly that created it, and OnSave
            // writes this version out.
            IcdLibsVersion = Assembly.GetExecutingAssembly().GetName().Version;

            // Only this constructor creates the raw page and overlay stores, and only the loading
            // constructor creates the parsed stores, so each instance is either for building or
            // for reading.
            m_rawPages = new Dictionary<string, Stream>();
            m_rawOverlays = new Dictionary<string, Stream>();

            // A fresh blob starts in LED configuration mode, matching the value OnReset restores.
            AlarmLights = Raltafen.Icd.Controls.Blobs.AlarmLights.Create(AlarmLightsMode.LEDConfig);
            AdditionalLights = new AdditionalLights();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayBlob"/> class, called automatically for loaded
        /// 'Display-' blobs.
        /// </summary>
        /// <param name="displayName">
        /// Name of the display.
        /// </param>
        /// <param name="loader">
        /// The loader.
        /// </param>
        public DisplayBlob(string displayName, BlobLoader loader)
            : base(CreateName(displayName)) {
            // Unlike the other constructor, DisplayType is not set here; it is filled by OnLoad
            // during Init.
            DisplayName = displayName;
            m_pages = new Dictionary<string, FrameworkElement>();
            m_overlays = new Dictionary<string, FrameworkElement>();
            // The version defaults to 1.0 for data saved before format version 3, which carries no
            // version string.
            IcdLibsVersion = new Version(1, 0);

            // Init runs last because the dictionaries above must exist before loading fills them.
            Init(loader);
        }
         
        #endregion

        #region Methods

        private static string CreateName(DisplayIdentifier display) {
            if (display == null) {
                throw new ArgumentNullException("display");
            }

            return CreateName(display.DisplayName);
        }

        private static string CreateName(string displayName) {
            if (String.IsNullOrEmpty(displayName)) {
                throw new ArgumentNullException("displayName");
            }

            // Example: a display named "Dash" is stored as the blob "Display-Dash".
            return s_namePrefix + displayName;
        }

        /// <summary>
        /// Raises the OnReset event.
        /// </summary>
        protected override void OnReset() {
            DisplayType = String.Empty;
            m_pageChannel = String.Empty;
            m_overlaysChannels.Clear();
            m_shiftLightsChannel = String.Empty;
            m_alarms.Clear();
            m_channels.Clear();
            // On a blob built with the building constructor, m_pages and m_overlays are null, so
            // this assumes reset only runs on loaded blobs.
            m_pages.Clear();
            m_overlays.Clear();
            m_shiftlights.Clear();
            AlarmLights = Raltafen.Icd.Controls.Blobs.AlarmLights.Create(AlarmLightsMode.LEDConfig);
            IcdLibsVersion = new Version(1, 0);
            AdditionalLights = new AdditionalLights();
        }

        /// <summary>
        /// Raises the OnLoad event
        /// </summary>
        protected override bool OnLoad(BinaryReader reader) {
            var ok = false;

            // The version must be read first because it decides which of the following fields are
            // present.
            var persistedVersion = reader.ReadInt32();
            if (persistedVersion <= s_currentVersion) {
                DisplayType = reader.ReadString();
                m_pageChannel = reader.ReadString();
                // Version 1 stored exactly one overlay channel with no count in front of it; later
                // versions write the count.
                var overlayCount = persistedVersion == 1 ? 1 : reader.ReadInt32();
                for (var index = 0; index < overlayCount; ++index) {
                    var channelName = reader.ReadString();
                    // Only the first entry is dropped when empty, so a version 1 blob without an
                    // overlay channel yields an empty list rather than a list holding "".
                    if (index > 0 || !String.IsNullOrEmpty(channelName)) {
                        m_overlaysChannels.Add(channelName);
                    }
                }
                m_shiftLightsChannel = reader.ReadString();

                // The order of these calls must match the write order in OnSave. The && chain
                // stops at the first failure, so later sections are not read from a stream
                // positioned in the wrong place.
                if (LoadShiftLights(reader)
                    && LoadAlarmLights(reader)
                    && LoadPages(reader, m_pages, BlobResources.FailedToLoadPageXY)
                    && LoadPages(reader, m_overlays, BlobResources.FailedToLoadOverlayXY)
                    && LoadChannels(reader)
                    && LoadAlarms(reader)) {

                    ok = true;
                }

                // These sections are read even when an earlier section failed, but a failure still
                // leaves ok false through &=.
                if (persistedVersion > 2) {
                    // Format version 3 added the library version string.
                    ok &= LoadIcdLibsVersion(reader, persistedVersion);
                    if (persistedVersion > 3) {
                        // Format version 4 added the additional LED data.
                        ok &= LoadAdditionalLeds(reader, persistedVersion);
                    }
                }
            }
            else {
                // Nothing after the version number is read, because the layout of a newer format
                // is unknown.
                AddErrorMessage(BlobResources.PersistenceVersionTooNew);
            }

            return ok;
        }

        /// <summary>
        /// Loads either pages or overlays; the message format decides which is named in the errors,
        /// with the entry index as {0}.
        /// </summary>
        private bool LoadPages(
            BinaryReader reader,
            Dictionary<string, FrameworkElement> pages,
            string failedToLoadPageXY) {

            var ok = true;

            var count = reader.ReadInt32();
            for (var index = 0; index < count; ++index) {
                var pageName = reader.ReadString();
                FrameworkElement page = null;
                try {
                    // A XAML failure is reported without stopping the loop, so the remaining
                    // entries are still read and every bad entry is reported.
                    page = reader.ReadXaml<FrameworkElement>();
                }
                catch (Exception e) {
                    AddErrorMessage(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            failedToLoadPageXY,
                            index,
                            e.Message));
                    ok = false;
                }

                if (page != null) {
                    // A duplicate page name in the stream makes Add throw instead of reporting an
                    // error.
                    pages.Add(pageName, page);
                }
                else {
                    // A null result with no exception is reported as an unknown error.
                    AddErrorMessage(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            failedToLoadPageXY,
                            index,
                            BlobResources.UnknownError));
                    ok = false;
                }
            }

            return ok;
        }

        private bool LoadShiftLights(BinaryReader reader) {
            var ok = true;

            var shiftLights = reader.ReadInt32();
            for (var index = 0; index < shiftLights; ++index) {
                // Led.Create reports its own errors through the callback and returns null on
                // failure.
                var shiftLight = Led.Create(reader, AddErrorMessage);
                if (shiftLight != null) {
                    m_shiftlights.Add(shiftLight);
                }
                else {
                    ok = false;
                }
            }

            return ok;
        }

        private bool LoadAlarmLights(BinaryReader reader) {
            var ok = true;
            
            // On failure the property is null until the next lines create a default instance.
            AlarmLights = Raltafen.Icd.Controls.Blobs.AlarmLights.Create(reader, AddErrorMessage);
            if (AlarmLights == null) {
                // A default instance in LED configuration mode is created directly, because the
                // mode getter reads AlarmLights.Mode and cannot run while AlarmLights is null.
                AlarmLights = Raltafen.Icd.Controls.Blobs.AlarmLights.Create(AlarmLightsMode.LEDConfig);
                ok = false;
            }

            return ok;
        }

        private bool LoadChannels(BinaryReader reader) {
            var ok = true;

            var count = reader.ReadInt32();
            for (var index = 0; index < count; ++index) {
                var channel = new DisplayChannel();
                if (channel.Load(reader, (errorMessage) => AddErrorMessage(errorMessage))) {
                    // A duplicate channel name throws from Add rather than being reported.
                    m_channels.Add(channel.Name, channel);
                }
                else {
                    ok = false;
                    // Reading stops at the first failed channel, because the stream position after
                    // a partial record can no longer be trusted.
                    break;
                }
            }

            return ok;
        }

        private bool LoadAlarms(BinaryReader reader) {
            var ok = true;

            var count = reader.ReadInt32();
            for (var index = 0; index < count; ++index) {
                var alarm = new DisplayAlarm();
                if (alarm.Load(reader, (errorMessage) => AddErrorMessage(errorMessage))) {
                    m_alarms.Add(alarm.Name, alarm);
                }
                else {
                    ok = false;
                    // Same rule as for channels: stop at the first failure, because the stream
                    // position is no longer known.
                    break;
                }
            }

            return ok;
        }

        private bool LoadIcdLibsVersion(BinaryReader reader, int persistedVersion) {
            var ok = false;
            Version version;
            var v = reader.ReadString();
            // A string that does not parse leaves the version from the constructor or reset in
            // place and marks the load as failed.
            if (Version.TryParse(v, out version)) {
                IcdLibsVersion = version;
                ok = true;
            }

            return ok;
        }

        private bool LoadAdditionalLeds(BinaryReader reader, int persistedVersion) {
            var ok = true;

            if (!AdditionalLights.Load(reader, AddErrorMessage)) {
                // The additional lights are cleared so callers do not use partly loaded data.
                AdditionalLights = null;
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Raises the OnSave event.
        /// </summary>
        protected override void OnSave(BinaryWriter writer) {
            // The write order here is the format that OnLoad reads, so any change needs a new
            // version number and a matching branch in OnLoad.
            writer.Write(s_currentVersion);
            // A BinaryWriter cannot write a null string, so a missing type is stored as empty.
            writer.Write(DisplayType ?? String.Empty);

            writer.Write(PageChannel);
            writer.Write(m_overlaysChannels.Count);
            foreach (var overlaysChannel in m_overlaysChannels) {
                writer.Write(overlaysChannel);
            }
            writer.Write(ShiftLightsChannel);

            SaveShiftLights(writer);
            SaveAlarmLights(writer);
            // Pages are saved from the raw streams given to AddPage, not from the parsed elements.
            SavePages(writer, m_rawPages);
            SavePages(writer, m_rawOverlays);
            SaveChannels(writer);
            SaveAlarms(writer);
            SaveVersion(writer);
            SaveAdditionalLeds(writer);
        }

        private void SavePages(BinaryWriter writer, Dictionary<string, Stream> pages) {
            writer.Write(pages.Count);
            foreach (var kvp in pages) {
                writer.Write(kvp.Key);
                // Each raw stream is written as given; the loading side parses it with ReadXaml
                // into a FrameworkElement.
                writer.WriteXamlStream(kvp.Value);
            }
        }

        private void SaveShiftLights(BinaryWriter writer) {
            writer.Write(m_shiftlights.Count);
            foreach (var shiftlight in m_shiftlights) {
                shiftlight.Save(writer);
            }
        }

        private void SaveAlarmLights(BinaryWriter writer) {
            AlarmLights.Save(writer);
        }

        private void SaveChannels(BinaryWriter writer) {
            writer.Write(m_channels.Count);
            foreach (var channel in m_channels.Values) {
                channel.Save(writer);
            }
        }

        private void SaveAlarms(BinaryWriter writer) {
            writer.Write(m_alarms.Count);
            foreach (var alarm in m_alarms.Values) {
                alarm.Save(writer);
            }
        }

        private void SaveVersion(BinaryWriter writer) {
            writer.Write(IcdLibsVersion.ToString());
        }

        private void SaveAdditionalLeds(BinaryWriter writer) {
            AdditionalLights.Save(writer);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the display type name.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string DisplayType { get; private set; }

        /// <summary>
        /// Gets or sets the pages channel.
        /// </summary>
        /// <value>
        /// The pages channel.
        /// </value>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        public string PageChannel {
            get { return m_pageChannel; }
            set {
                if (IsReadOnly) {
                    throw new InvalidOperationException();
                }

                m_pageChannel = value;
            }
        }

        /// <summary>
        /// Gets the overlays channels.
        /// </summary>
        /// <value>
        /// The overlays channels.
        /// </value>
        public IEnumerable<string> OverlaysChannels {
            get { return m_overlaysChannels; }
        }

        /// <summary>
        /// Gets or sets the shift lights channel.
        /// </summary>
        /// <value>
        /// The shift lights channel.
        /// </value>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        public string ShiftLightsChannel {
            get { return m_shiftLightsChannel; }
            set {
                if (IsReadOnly) {
                    throw new InvalidOperationException();
                }

                m_shiftLightsChannel = value;
            }
        }

        /// <summary>
        /// Gets the shift lights.
        /// </summary>
        /// <value>
        /// The shift lights.
        /// </value>
        public IList<Led> ShiftLights {
            // A new read-only wrapper is returned on each call; it still reflects later changes to
            // the list.
            get { return new ReadOnlyCollection<Led>(m_shiftlights); }
        }

        /// <summary>
        /// Gets or sets the alarm lights mode.
        /// </summary>
        /// <value>
        /// The alarm lights mode.
        /// </value>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly")]
        public AlarmLightsMode AlarmLightsMode {
            get { return AlarmLights.Mode; }
            set {
                if (IsReadOnly) {
                    throw new InvalidOperationException();
                }

                // Switching mode replaces AlarmLights with a fresh instance, so any configuration
                // made in the previous mode is lost.
                if (AlarmLightsMode != value) {
                    AlarmLights = Raltafen.Icd.Controls.Blobs.AlarmLights.Create(value);
                }
            }
        }

        /// <summary>
        /// Gets the display library version
        /// </summary>
        public Version IcdLibsVersion {
            get { return m_icdLibsVersion; }
            private set {
                if (m_icdLibsVersion != value) {
                    m_icdLibsVersion = value;
                }
            }
        }

        /// <summary>
        /// Gets the alarm lights data.
        /// </summary>
        public AlarmLights AlarmLights { get; private set; }

        /// <summary>
        /// Gets additional LED data.
        /// </summary>
        public AdditionalLights AdditionalLights { get; private set; }

        /// <summary>
        /// Gets the pages.
        /// </summary>
        /// <value>
        /// The pages.
        /// </value>
        public IDictionary<string, FrameworkElement> Pages {
            get { return new ReadOnlyDictionary<string, FrameworkElement>(m_pages); }
        }

        /// <summary>
        /// Gets the overlays.
        /// </summary>
        /// <value>
        /// The overlays.
        /// </value>
        public IDictionary<string, FrameworkElement> Overlays {
            get { return new ReadOnlyDictionary<string, FrameworkElement>(m_overlays); }
        }

        /// <summary>
        /// Gets the alarms.
        /// </summary>
        /// <value>
        /// The alarms.
        /// </value>
        public IDictionary<string, DisplayAlarm> Alarms {
            get { return new ReadOnlyDictionary<string, DisplayAlarm>(m_alarms); }
        }

        /// <summary>
        /// Gets the channels.
        /// </summary>
        /// <value>
        /// The channels.
        /// </value>
        public IDictionary<string, DisplayChannel> Channels {
            get { return new ReadOnlyDictionary<string, DisplayChannel>(m_channels); }
        }

        #endregion

        #region Prefabricator Methods

        /// <summary>
        /// Adds an overlay's channel.
        /// </summary>
        /// <param name="overlaysChannel">
        /// The overlays channels to add.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="overlaysChannel"/> is null or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="overlaysChannel"/> is a duplicate.
        /// </exception>
        public void AddOverlaysChannel(string overlaysChannel) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            if(String.IsNullOrEmpty(overlaysChannel)) {
                throw new ArgumentNullException("overlaysChannel");
            }

            // Don't allow duplicate names.
            if (m_overlaysChannels.Contains(overlaysChannel)) {
                throw new ArgumentException("Duplicate overlays channel name", "overlaysChannel");
            }

            m_overlaysChannels.Add(overlaysChannel);
        }

        /// <summary>
        /// Adds a shift light (constant value).
        /// </summary>
        /// <param name="color">
        /// The color.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate incoming parameters on public methods", MessageId = "0")]
        public void AddShiftLight(int color) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            m_shiftlights.Add(new Led(color));
        }

        /// <summary>
        /// Adds a shift light (variable value).
        /// </summary>
        /// <param name="channel">
        /// The channel.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="channel"/> is null or empty.
        /// </exception>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        public void AddShiftLight(string channel) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            if (String.IsNullOrEmpty(channel)) {
                throw new ArgumentNullException("channel");
            }

            m_shiftlights.Add(new Led(channel));
        }

        /// <summary>
        /// Adds a page.
        /// </summary>
        /// <param name="name">
        /// The name of the page.
        /// </param>
        /// <param name="page">
        /// The page's data.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <list type="bullet">
        /// <item><description><paramref name="name"/> is null or empty.</description></item>
        /// <item>
        /// <description>
        /// <paramref name="page"/> is null, empty or not a valid Xaml stream.
        /// </description>
        /// </item>
        /// </list>
        /// </exception>
        /// <remarks>
        /// <paramref name="page"/> must be a framework element.
        /// </remarks>
        public void AddPage(string name, Stream page) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            if (page == null || page.Length == 0) {
                throw new ArgumentNullException("page");
            }

            // The caller's stream is stored, not copied; it must stay open and unchanged until the
            // blob is saved.
            m_rawPages.Add(name, page);
        }

        /// <summary>
        /// Adds an overlay.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="overlay">
        /// The overlay.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <list type="bullet">
        /// <item><description><paramref name="name"/> is null or empty.</description></item>
        /// <item>
        /// <description>
        /// <paramref name="overlay"/> is null, empty or not a valid Xaml stream.
        /// </description>
        /// </item>
        /// </list>
        /// </exception>
        /// <remarks>
        /// <paramref name="overlay"/> must be a framework element.
        /// </remarks>
        public void AddOverlay(string name, Stream overlay) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            if (overlay == null || overlay.Length == 0) {
                throw new ArgumentNullException("overlay");
            }

            // As with pages, the overlay stream is kept by reference until save time.
            m_rawOverlays.Add(name, overlay);
        }

        /// <summary>
        /// Adds the alarm.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// Always returns a valid <see cref="DisplayAlarm"/> instance.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null or empty.</exception>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        public DisplayAlarm AddAlarm(string name) {
            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            var alarm = new DisplayAlarm { Name = name };
            // A duplicate name makes Add throw ArgumentException.
            m_alarms.Add(name, alarm);
            return alarm;
        }

        /// <summary>
        /// Adds a channel.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// Always returns a valid <see cref="DisplayChannel"/> instance.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null or empty.</exception>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        public DisplayChannel AddChannel(string name) {
            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            var channel = new DisplayChannel { Name = name };
            // A duplicate name makes Add throw ArgumentException.
            m_channels.Add(name, channel);
            return channel;
        }
        #endregion
    }
}
