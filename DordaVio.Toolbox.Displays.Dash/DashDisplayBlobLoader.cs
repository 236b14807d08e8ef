/*
 * Supplies blob data to Dash displays, with one loader shared per DataSelection and
 * reference-counted through Get and Release. OnGetBlobData fetches a named blob from the selection
 * on first request, caches it, subscribes to its events and returns a BinaryReader over its bytes.
 * Changes to the selection's blob set, or a blob's data, state or termination, are reported
 * through RaiseBlobDataChanged so readers can reload. Replacing or clearing DataSelection unhooks
 * every cached blob but keeps the names, so a new selection is fetched for the same set. Theme,
 * ConfiguredDisplays and display types are created lazily on top of this loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs;
using Blob = DordaVio.DataAnalysis.Blob;

namespace DordaVio.Toolbox.Displays.Dash
{
	/// <summary>
	/// Provides blob data for a Dash display.
	/// </summary>
    internal sealed class DashDisplayBlobLoader : BlobLoader, IDisposable
    {
        #region Static Fields

        // NOTE: We want to share these objects so that a display is only loaded once; multiple
        //       displays might be present in the workspace and render the same data.
        private static Dictionary<DataSelection, DashDisplayBlobLoader> s_instances = 
            new Dictionary<DataSelection, DashDisplayBlobLoader>();

        #endregion Static Fields

        #region Instance Fields

        /// <summary>
        /// Starts at one because Get hands the new instance straight to its first caller without
        /// calling AddRef.
        /// </summary>
        private int m_refCount = 1;
        private DataSelection m_dataSelection;
        private ConfiguredDisplaysBlob m_configuredDisplays;
        private ThemeBlob m_theme;

        // Contains our references to all blobs in the selection
        private Dictionary<string, Blob> m_blobs = new Dictionary<string, Blob>();

        // Containers all of our references to DisplayType blobs
        private Dictionary<string, DisplayTypeBlob> m_displayTypes = new Dictionary<string, DisplayTypeBlob>();

        // Is true when the blob loader is requesting a set of blobs from the data selection
        // (so we can ignore BlobsChanged events)
        private bool m_requestingBlobs = false;

        #endregion Instance Fields

        #region Constructors

        /// <summary>
        /// Private so instances are created only through Get, which registers them in s_instances.
        /// </summary>
        private DashDisplayBlobLoader(DataSelection dataSelection)
        {
            DataSelection = dataSelection;
        }

        #endregion Constructors

        #region Methods

        // The blob loader is shared between all observers of a given data selection; call Release() when
        // this instance is no longer needed so it can be properly cleaned up when no observers remain.
        public void Release()
        {
            // Example: two displays call Get on one selection, giving a count of 2; the first
            // Release leaves 1, and the second reaches 0, removes the entry and disposes.
            m_refCount--;
            if (m_refCount == 0)
            {
                // The entry is found by value, since DataSelection may already be null after the
                // selection terminated.
                foreach (var pair in s_instances.Where(p => p.Value == this).ToArray())
                    s_instances.Remove(pair.Key);
                Dispose();
            }
        }

        private void AddRef()
        {
            m_refCount++;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing clears DataSelection, which unhooks the selection and all cached blobs but
        /// does not remove the s_instances entry; only Release does that.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataSelection = null;
            }
        }

        /// <summary>
        /// Names that the selection does not contain are still recorded with a null blob, so a
        /// later BlobsChanged can tell when they appear; a null entry is fetched again on the next
        /// request.
        /// </summary>
        protected override System.IO.BinaryReader OnGetBlobData(string name)
        {
            BinaryReader reader = null;
            if (m_dataSelection != null)
            {
                Blob blob;
                if (!m_blobs.TryGetValue(name, out blob) || blob == null)
                {
                    // GetBlob may raise BlobsChanged on the selection; the flag makes that handler
                    // ignore it while this lookup runs.
                    m_requestingBlobs = true;
                    blob = m_dataSelection.GetBlob(name);
                    if (blob != null)
                    {
                        blob.Terminating += blob_Terminating;
                        blob.DataChanged += blob_DataChanged;
                        blob.StateChanged += blob_StateChanged;
                    }
                    m_requestingBlobs = false;
                    m_blobs[name] = blob;
                }

                // Returns null when there is no selection, no such blob, or the blob has no data
                // yet; each call wraps the bytes in a new stream and reader.
                if (blob != null && blob.Data != null)
                    reader = new BinaryReader(new MemoryStream(blob.Data), DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs.Blob.BlobEncoding);
            }
            return reader;
        }

        /// <summary>
        /// Lookup and insertion happen without locking.
        /// </summary>
        public static DashDisplayBlobLoader Get(DataSelection dataSelection)
        {
            DashDisplayBlobLoader instance = null;
            if (s_instances.TryGetValue(dataSelection, out instance))
            {
                instance.AddRef();
            }
            else
            {
                instance = new DashDisplayBlobLoader(dataSelection);
                s_instances.Add(dataSelection, instance);
            }

            return instance;
        }

        #region Event Handlers

        /// <summary>
        /// Dropping the selection here leaves this loader registered under it in s_instances until
        /// it is released.
        /// </summary>
        private void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            DataSelection = null;
        }

        private void m_dataSelection_BlobsChanged(object sender, EventArgs e)
        {
            // Update the set of available blobs if necessary
            if (!m_requestingBlobs)
            {
                // True when a name recorded as missing now exists, or a cached blob's name has
                // gone. Example: entries A with a blob and B null, with BlobNames holding only B:
                // A matches, so the update runs.
                if (m_blobs.Any(b => (b.Value == null) == m_dataSelection.BlobNames.Contains(b.Key)))
                {
                    foreach (var item in m_blobs.ToArray())
                    {
                        // Only vanished names are cleared here; newly present names stay null and
                        // are fetched lazily by OnGetBlobData.
                        if (!m_dataSelection.BlobNames.Contains(item.Key))
                        {
                            m_blobs[item.Key] = null;
                            Blob blob = item.Value;
                            if (blob != null)
                            {
                                blob.Terminating -= blob_Terminating;
                                blob.DataChanged -= blob_DataChanged;
                                blob.StateChanged -= blob_StateChanged;
                            }
                        }
                    }

                    RaiseBlobDataChanged();
                }
            }
        }

        private void blob_Terminating(object sender, EventArgs e)
        {
            Blob blob = (Blob)sender;
            // The key is kept with a null value so the name can be fetched again later.
            m_blobs[blob.Name] = null;
            blob.Terminating -= blob_Terminating;
            blob.DataChanged -= blob_DataChanged;
            blob.StateChanged -= blob_StateChanged;
            RaiseBlobDataChanged();
        }

        private void blob_DataChanged(object sender, DataChangedEventArgs e)
        {
            RaiseBlobDataChanged();
        }

        private void blob_StateChanged(object sender, StateChangedEventArgs e)
        {
            RaiseBlobDataChanged();
        }

        #endregion

        #endregion Methods

        #region Properties

        public DataSelection DataSelection
        {
            get { return m_dataSelection; }
            // Setting the same selection again does nothing, including raising no change
            // notification.
            private set
            {
                if (value != m_dataSelection)
                {
                    if (m_dataSelection != null)
                    {
                        foreach (var item in m_blobs.ToArray())
                        {
                            Blob blob = item.Value;
                            if (blob != null)
                            {
                                blob.Terminating -= blob_Terminating;
                                blob.DataChanged -= blob_DataChanged;
                                blob.StateChanged -= blob_StateChanged;
                                // Entries are nulled rather than removed so the list of wanted
                                // names survives the switch.
                                m_blobs[item.Key] = null;
                            }
                        }

                        m_dataSelection.Terminating -= m_dataSelection_Terminating;
                        m_dataSelection.BlobsChanged -= m_dataSelection_BlobsChanged;
                    }
                    m_dataSelection = value;
                    if (m_dataSelection != null)
                    {
                        m_dataSelection.Terminating += m_dataSelection_Terminating;
                        m_dataSelection.BlobsChanged += m_dataSelection_BlobsChanged;

                        // Set so BlobsChanged events raised while each remembered name is fetched
                        // from the new selection are ignored.
                        m_requestingBlobs = true;
                        foreach (var name in m_blobs.Keys.ToArray())
                        {
                            Blob blob = m_dataSelection.GetBlob(name);
                            blob.Terminating += blob_Terminating;
                            blob.DataChanged += blob_DataChanged;
                            blob.StateChanged += blob_StateChanged;
                            m_blobs[name] = blob;
                        }
                        m_requestingBlobs = false;
                    }

                    // Raised for every real change, including switching to null, so consumers
                    // reread whatever is now available.
                    RaiseBlobDataChanged();
                }
            }
        }

        /// <summary>
        /// Created on first use and reused afterwards; it reads through this loader.
        /// </summary>
        public ThemeBlob Theme
        {
            get
            {
                if (m_theme == null)
                    m_theme = new ThemeBlob(this);
                return m_theme;
            }
        }

        public ConfiguredDisplaysBlob ConfiguredDisplays
        {
            get
            {
                if (m_configuredDisplays == null)
                    m_configuredDisplays = new ConfiguredDisplaysBlob(this);
                return m_configuredDisplays;
            }
        }

        /// <summary>
        /// Unlike GetDisplayType, each call creates a new DisplayBlob.
        /// </summary>
        public DisplayBlob GetDisplay(string name)
        {
            return new DisplayBlob(name, this);
        }

        /// <summary>
        /// Display types are cached by name, so repeated calls with the same name return the same
        /// object.
        /// </summary>
        public DisplayTypeBlob GetDisplayType(string name)
        {
            DisplayTypeBlob displayType = null;
            if (!m_displayTypes.TryGetValue(name, out displayType))
            {
                displayType = new DisplayTypeBlob(name, this);
                m_displayTypes.Add(name, displayType);
            }
            return displayType;
        }

        #endregion Properties
    }
}
