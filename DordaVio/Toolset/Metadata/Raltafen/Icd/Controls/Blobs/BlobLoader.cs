namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs {
    using System;
    using System.IO;

    /// <summary>
    /// Supplies the persisted data of blobs.
    /// </summary>
    public abstract class BlobLoader {

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobLoader"/> class.
        /// </summary>
        protected BlobLoader() {
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the blob data has changed.
        /// </summary>
        public event EventHandler BlobDataChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Gets a reader for the data of the named blob.
        /// </summary>
        /// <param name="name">
        /// The name of the blob.
        /// </param>
        /// <returns>
        /// The reader for the blob data.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="name"/> is null or empty.
        /// </exception>
        internal BinaryReader GetBlobData(string name) {
            // An empty name is rejected here too, so every subclass override can rely on a
            // non-empty name.
            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            return OnGetBlobData(name);
        }

        /// <summary>
        /// Gets a reader for the data of the named blob.
        /// </summary>
        /// <param name="name">
        /// The name of the blob.
        /// </param>
        /// <returns>
        /// The reader for the blob data.
        /// </returns>
        protected abstract BinaryReader OnGetBlobData(string name);

        /// <summary>
        /// Raises the <see cref="BlobDataChanged"/> event.
        /// </summary>
        protected virtual void RaiseBlobDataChanged() {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = BlobDataChanged;
            if (handler != null) {
                // Subscribers receive the loader as sender and no event data.
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
