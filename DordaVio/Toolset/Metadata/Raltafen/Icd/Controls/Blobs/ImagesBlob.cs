namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.IO;

    /// <summary>
    /// Provides access to image data.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public abstract class ImagesBlob: Blob {

        #region Constants

        /// <summary>
        /// The current version number.
        /// </summary>
        private const int s_currentVersion = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Whether or not this blob is in use.
        /// </summary>
        private readonly bool m_inUse;

        /// <summary>
        /// The images.
        /// </summary>
        private readonly Dictionary<string, ImageData> m_images = new Dictionary<string, ImageData>();

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagesBlob"/> class.
        /// </summary>
        protected ImagesBlob(string name, bool inUse)
            : base(name) {
            // The flag is passed to every ImageData that this blob loads.
            m_inUse = inUse;
        }
            
        #endregion

        #region Methods

        /// <summary>
        /// Resets the images.
        /// </summary>
        protected void ResetImages() {
            m_images.Clear();
        }

        /// <summary>
        /// Raises the OnLoad event
        /// </summary>
        protected override bool OnLoad(BinaryReader reader) {
            var ok = true;
            // Unlike DisplayBlob, this load starts out successful and fails only on a bad version
            // or a bad image.
            if (reader.ReadInt32() <= s_currentVersion) {
                var imageCount = reader.ReadInt32();
                for (var index = 0; index < imageCount; ++index) {
                    var imageData = new ImageData();
                    if (imageData.Load(reader, m_inUse, AddErrorMessage)) {
                        // A duplicate image name in the stream throws from Add.
                        m_images.Add(imageData.Name, imageData);
                    }
                    else {
                        ok = false;
                        // Reading stops at the first bad image, because the stream position after
                        // it is unknown.
                        break;
                    }
                }
            }
            else {
                AddErrorMessage(BlobResources.PersistenceVersionTooNew);
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Raises the OnSave event.
        /// </summary>
        protected override void OnSave(BinaryWriter writer) {
            writer.Write(s_currentVersion);
            writer.Write(m_images.Count);
            foreach (var image in m_images.Values) {
                image.Save(writer);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the images.
        /// </summary>
        /// <value>
        /// The images.
        /// </value>
        public IDictionary<string, ImageData> Images {
            get { return new ReadOnlyDictionary<string, ImageData>(m_images); }
        }

        #endregion

        #region Prefabricator Methods

        /// <summary>
        /// Adds an image to the overlay.
        /// </summary>
        /// <param name="imageData">
        /// The image data to add..
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <list type="bullet">
        /// <item><description>The blob is read only.</description></item>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="imageData"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="imageData"/> has already been defined.
        /// </exception>
        public void AddImage(ImageData imageData) {
            if (IsReadOnly) {
                throw new InvalidOperationException();
            }

            if (imageData == null) {
                throw new ArgumentNullException("imageData");
            }

            // Don't allow multiple images with the same name.
            if (m_images.ContainsKey(imageData.Name)) {
                throw new ArgumentException("An image with this name has already been defined", "Name");
            }

            // Don't allow null data.
            if (imageData.DataStream == null || imageData.DataStream.Length == 0) {
                throw new ArgumentNullException("DataStream");
            }

            m_images.Add(imageData.Name, imageData);
        }

        #endregion
    }
}
