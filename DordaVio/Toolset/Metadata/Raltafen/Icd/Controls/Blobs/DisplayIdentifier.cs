/*
 * Holds a display's name and type and persists them as an Int32 version followed by the type
 * string and then the name string, the exact order the reader constructor reads them back.
 */
namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs {
    using System;
    using System.IO;

    /// <summary>
    /// Identifies a display
    /// </summary>
    public sealed class DisplayIdentifier {
        /// <summary>
        /// Written first by Save; the reader constructor rejects any persisted version above this
        /// with an IOException.
        /// </summary>
        private const int s_currentVersion = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The display name.</param>
        /// <param name="type">The display type.</param>
        public DisplayIdentifier(string name, string type) {
            DisplayName = name;
            DisplayType = type;
        }

        #region Construction

        internal DisplayIdentifier(BinaryReader reader) {
            if(reader == null) {
                throw new ArgumentNullException("reader");
            }

            var persistedVersion = reader.ReadInt32();
            // A number above 1 marks a newer format, so loading stops before any string is read.
            if (persistedVersion > s_currentVersion) {
                throw new IOException(BlobResources.PersistenceVersionTooNew);
            }

            // Type comes before name, matching Save; changing the order on one side only would
            // swap the two values on reload.
            DisplayType = reader.ReadString();
            DisplayName = reader.ReadString();
        }
        #endregion

        #region Methods

        internal void Save(BinaryWriter writer) {
            if(writer == null) {
                throw new ArgumentNullException("writer");
            }

            writer.Write(s_currentVersion);
            writer.Write(DisplayType);
            writer.Write(DisplayName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the display name
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the display type
        /// </summary>
        public string DisplayType { get; private set; }

        #endregion
    }
}
