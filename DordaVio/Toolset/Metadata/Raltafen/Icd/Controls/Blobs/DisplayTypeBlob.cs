namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Provides display type details.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public sealed class DisplayTypeBlob: Blob {

        #region Constants

        /// <summary>
        /// The current version number.
        /// </summary>
        private const int s_currentVersion = 2;

        /// <summary>
        /// The display prefix used for blobs.
        /// </summary>
        private const string s_namePrefix = "DisplayType-";

        #endregion

        #region Fields

        /// <summary>
        /// The color map.
        /// </summary>
        private readonly Dictionary<int, int> m_colorMap = new Dictionary<int, int>();

        /// <summary>
        /// The raw chassis templates.
        /// </summary>
        private IEnumerable<Stream> m_rawChassisTemplates;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayTypeBlob"/> class.
        /// </summary>
        /// <param name="display">
        /// The display.
        /// </param>
        /// <param name="friendlyDisplayName">
        /// The friendly name of the display.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <list type="bullet">
        /// <item><description><paramref name="display"/> is null.</description></item>
        /// <item><description><paramref name="friendlyDisplayName"/> is null or empty.</description></item>
        /// </list>
        /// </exception>
        public DisplayTypeBlob(DisplayIdentifier display, String friendlyDisplayName)
            : base(CreateName(display)) {
            if (String.IsNullOrEmpty(friendlyDisplayName)) {
                throw new ArgumentNullException("friendlyDisplayName");
            }

            DisplayName = friendlyDisplayName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayTypeBlob"/> class.
        /// </summary>
        /// <param name="displayType">
        /// The display type.
        /// </param>
        /// <param name="loader">
        /// The loader.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="displayType"/> is null or empty.
        /// </exception>
        public DisplayTypeBlob(string displayType, BlobLoader loader)
            : base(CreateName(displayType)) {
            Init(loader);
        }

        #endregion

        #region Methods

        private static string CreateName(DisplayIdentifier display) {
            if (display == null) {
                throw new ArgumentNullException("display");
            }

            return CreateName(display.DisplayType);
        }

        private static string CreateName(string displayType) {
            if (String.IsNullOrEmpty(displayType)) {
                throw new ArgumentNullException("displayType");
            }

            // Example: the type "Dash" becomes the blob "DisplayType-Dash".
            return s_namePrefix + displayType;
        }

        /// <summary>
        /// Raises the OnReset event.
        /// </summary>
        protected override void OnReset() {
            DisplayName = String.Empty;
            m_colorMap.Clear();
            // Clearing the template makes a blob whose later load fails have no template.
            ChassisTemplate = null;
        }

        /// <summary>
        /// Raises the OnLoad event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override bool OnLoad(BinaryReader reader) {
            var ok = false;

            var persistedVersion = reader.ReadInt32();
            if (persistedVersion <= s_currentVersion) {
                DisplayName = reader.ReadString();
                var count = reader.ReadInt32();
                for (var index = 0; index < count; ++index) {
                    var fromColor = reader.ReadInt32();
                    var toColor = reader.ReadInt32();
                    // A repeated source colour in the stream throws from Add here.
                    m_colorMap.Add(fromColor, toColor);
                }

                ResourceDictionary template = null;
                try {
                    // Version 2 stores a count of dictionaries, which are merged into one; version
                    // 1 stores a single dictionary.
                    if (persistedVersion > 1) {
                        var mergedDictionary = new ResourceDictionary();
                        var dictionaryCount = reader.ReadInt32();
                        for (var index = 0; index < dictionaryCount; ++index) {
                            var inner = reader.ReadXaml<ResourceDictionary>();
                            mergedDictionary.MergedDictionaries.Add(inner);
                        }
                        // The template is only assigned after every dictionary has loaded, so a
                        // failure partway through leaves it null.
                        template = mergedDictionary;
                    }
                    else {
                        template = reader.ReadXaml<ResourceDictionary>();
                    }
                }
                catch (Exception e) {
                    AddErrorMessage(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            BlobResources.FailedToLoadChassisTemplateX,
                            e.Message));
                }

                if (template != null) {
                    ChassisTemplate = template;
                    ok = true;
                }
                else {
                    // This path is also reached after the catch above, so a single failure
                    // produces two messages.
                    AddErrorMessage(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            BlobResources.FailedToLoadChassisTemplateX,
                            BlobResources.UnknownError));
                }
            }
            else {
                AddErrorMessage(BlobResources.PersistenceVersionTooNew);
            }

            return ok;
        }

        /// <summary>
        /// Raises the OnSave event.
        /// </summary>
        protected override void OnSave(BinaryWriter writer) {
            writer.Write(s_currentVersion);
            writer.Write(DisplayName);
            writer.Write(m_colorMap.Count);
            foreach (var kvp in m_colorMap) {
                writer.Write(kvp.Key);
                writer.Write(kvp.Value);
            }

            // Count() and the loop below each enumerate the sequence, so the sequence must yield
            // the same streams on both passes. Saving throws if SetChassisTemplates was never
            // called.
            writer.Write(m_rawChassisTemplates.Count());
            foreach (var template in m_rawChassisTemplates) {
                writer.WriteXamlStream(template);
            }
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
        /// Gets the chassis template.
        /// </summary>
        /// <value>
        /// The chassis template.
        /// </value>
        public ResourceDictionary ChassisTemplate { get; private set; }

        #endregion

        #region Prefabricator Methods

        /// <summary>
        /// Sets a stream that contains the chassis templates.
        /// </summary>
        /// <param name="streams">
        /// The streams, must not be null or empty.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="streams"/> is null, empty or not a valid Xaml stream.
        /// </exception>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public void SetChassisTemplates(IEnumerable<Stream> streams) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            // Any() and the length check each enumerate the sequence; the sequence itself is
            // stored without being copied.
            if (streams == null || !streams.Any() || streams.Any(stream => stream.Length == 0)) {
                throw new ArgumentNullException("streams");
            }

            m_rawChassisTemplates = streams;
        }

        /// <summary>
        /// Gets the color map.
        /// </summary>
        /// <value>
        /// The color map.
        /// </value>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public IDictionary<int, int> ColorMap {
            get { return new ReadOnlyDictionary<int, int>(m_colorMap); }
        }

        /// <summary>
        /// Adds a color map entry.
        /// </summary>
        /// <param name="fromColor">
        /// From color.
        /// </param>
        /// <param name="toColor">
        /// To color.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="fromColor"/> has already been defined
        /// </exception>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public void AddColorMapEntry(int fromColor, int toColor) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            if (m_colorMap.ContainsKey(fromColor)) {
                throw new ArgumentException(
                    "A mapping for this color has already been defined",
                    "fromColor");
            }

            m_colorMap.Add(fromColor, toColor);
        }

        #endregion
    }
}
