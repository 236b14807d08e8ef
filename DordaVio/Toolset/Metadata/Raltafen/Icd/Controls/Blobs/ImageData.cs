namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// A single image entry.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public sealed class ImageData {

        #region Constants

        /// <summary>
        /// The current version number.
        /// </summary>
        private const int s_currentVersion = 1;

        #endregion

        #region Fields

        /// <summary>
        /// The image.
        /// </summary>
        private BitmapImage m_image;

        /// <summary>
        /// The source templates.
        /// </summary>
        private List<Guid> m_sourceTemplates = new List<Guid>();

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageData"/> class.
        /// </summary>
        internal ImageData() {
        }

        /// <summary>
        /// Loads the image entry from the specified reader and makes it read only.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool Load(BinaryReader reader, bool isUsed, Action<string> addErrorMessage) {
            var ok = false;

            var persistedVersion = reader.ReadInt32();
            if(persistedVersion <= s_currentVersion) {
                // IsUsed comes from the owning blob and is not read from the stream.
                IsUsed = isUsed;
                Name = reader.ReadString();
                var templateCount = reader.ReadInt32();
                for (var index = 0; index < templateCount; ++index) {
                    m_sourceTemplates.Add(reader.ReadGuid());
                }


                try {
                    // An exception from the read is reported and leaves DataStream null, which
                    // turns into the false result below.
                    DataStream = reader.ReadImageStream();
                }
                catch (Exception e) {
                    addErrorMessage(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            BlobResources.FailedToLoadImageXY,
                            Name,
                            e.Message));
                }

                ok = DataStream != null;            
            }
            else {
                addErrorMessage(BlobResources.PersistenceVersionTooNew);
            }

            // The entry is made read-only whether or not the load succeeded, so a loaded entry can
            // never be changed.
            IsReadOnly = true;
            return ok;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageData"/> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="dataStream">
        /// The data stream.
        /// </param>
        /// <threadsafety static="true" instance="true"/>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="name"/> is null or empty.or<br/>
        /// <paramref name="dataStream"/> is null or empty or not a valid image file.
        /// </exception>
        public ImageData(String name, Stream dataStream) {
            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            if (dataStream == null || dataStream.Length == 0) {
                throw new ArgumentNullException("dataStream");
            }

            Name = name;
            // The caller's stream is kept, not copied; Image later rewinds it and reads it.
            DataStream = dataStream;
        }

        /// <summary>
        /// Saves the image entry to the specified writer.
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        /// <threadsafety static="true" instance="true"/>
        public void Save(BinaryWriter writer) {
            writer.Write(s_currentVersion);
            writer.Write(Name);
            writer.Write(m_sourceTemplates.Count);
            foreach (var sourceTemplate in m_sourceTemplates) {
                writer.Write(sourceTemplate);
            }
            writer.WriteImageStream(DataStream);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public String Name { get; private set; }

        /// <summary>
        /// Gets the source state(s). This is the state in the template.
        /// </summary>
        /// <value>
        /// The source state(s).
        /// </value>
        public IEnumerable<Guid> SourceTemplates {
            get { return m_sourceTemplates; }
        }

        /// <summary>
        /// Gets the stream to load image data from.
        /// </summary>
        /// <value>
        /// The stream to load image data from.
        /// </value>
        public Stream DataStream { get; private set; }

        /// <summary>
        /// Gets the data as an image.
        /// </summary>
        /// <value>
        /// The data as an image.
        /// </value>
        public BitmapImage Image {
            get {
                if (m_image == null) {
                    // The data is copied into a separate memory stream so that the bitmap does not
                    // depend on the position of the shared DataStream.
                    var stream = new MemoryStream((int)DataStream.Length);
                    // Rewinding is needed because an earlier read or save may have left the
                    // position at the end of the stream.
                    DataStream.Position = 0;
                    DataStream.CopyTo(stream);
                    stream.Position = 0;

                    var image = new BitmapImage();
                    // Without a cache option, BitmapImage may decode lazily from this private
                    // stream; that stream is never shared or closed.
                    image.BeginInit();
                    image.StreamSource = stream;
                    image.EndInit();

                    m_image = image;
                }

                return m_image;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is used.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is used; otherwise, <c>false</c>.
        /// </value>
        public bool IsUsed { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly { get; private set; }

        #endregion

        #region Methods.
        
        /// <summary>
        /// Adds an additional source template.
        /// </summary>
        /// <param name="sourceTemplate">
        /// The source template.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob this instance is a part of is read only.</description></item>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="sourceTemplate"/> is the empty Guid.
        /// </exception>
        /// <threadsafety static="true" instance="true"/>
        public void AddSourceTemplate(Guid sourceTemplate) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            if (sourceTemplate == Guid.Empty) {
                throw new ArgumentNullException("sourceTemplate");
            }

            // A repeated GUID is ignored without error, so the list never holds duplicates.
            if (!m_sourceTemplates.Contains(sourceTemplate)) {
                m_sourceTemplates.Add(sourceTemplate);
            }
        }

        /// <summary>
        /// Sets the IsUsed flag to true.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob this instance is a part of is read only.</description></item>
        /// </list>
        /// </exception>
        /// <threadsafety static="true" instance="true"/>
        public void SetIsUsed() {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            IsUsed = true;
        }
        #endregion
    }
}
