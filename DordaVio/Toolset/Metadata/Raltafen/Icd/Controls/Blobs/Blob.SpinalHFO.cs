/*
 * Holds named binary data in one of two modes: a writable mode, where a subclass fills its state
 * and ToStream saves it, and a read-only mode, where Init attaches a BlobLoader, loads the data
 * and reloads it whenever the loader reports a change. A load resets the subclass with OnReset,
 * clears the error list, asks the loader for a reader keyed by Name, and lets OnLoad decide
 * whether the blob is valid. Missing data and exceptions from OnLoad become error messages rather
 * than exceptions. Bursts of change events are merged into one reload queued on the dispatcher.
 */
using DordaVio.Icd.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
    public abstract class Blob : IDisposable
    {
        /// <summary>
        /// True while a reload is queued on the dispatcher, so that further change events add no
        /// second reload.
        /// </summary>
        private bool m_loadPending;
        /// <summary>
        /// The constructor sets this to true, so a writable blob counts as valid until Init
        /// switches it to loading mode.
        /// </summary>
        private bool m_isValid = false;
        private BlobLoader m_loader;
        private readonly List<string> m_errorMessages = new List<string>();

        public static readonly Encoding BlobEncoding = Encoding.UTF8;

        /// <summary>
        /// The limit covers the whole Name including the four-character prefix, which leaves 124
        /// characters for the name passed to the constructor.
        /// </summary>
        private const int s_maxBlobNameLength = 128;
        private const string s_namePrefix = "ICD/";

        protected Blob(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            IsValid = true;
            // For example, the name "Alarms" gives Name "ICD/Alarms", which is also the key passed
            // to the loader.
            Name = s_namePrefix + name;
        }

        protected void Init(BlobLoader loader)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }
            if (m_loader != null)
            {
                throw new InvalidOperationException("Init can only be called once");
            }

            // Must be set before Load, because Load throws unless the blob is read-only; from here
            // on Save refuses this object.
            IsReadOnly = true;
            IsValid = false;
            m_loader = loader;
            m_loader.BlobDataChanged += m_loader_BlobDataChanged;
            Load();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Clearing m_loader also makes any reload already queued on the dispatcher skip its
            // Load.
            if (disposing && m_loader != null)
            {
                m_loader.BlobDataChanged -= m_loader_BlobDataChanged;
                m_loader = null;
            }
        }

        private void Load()
        {
            if (IsReadOnly == false)
            {
                throw new InvalidOperationException();
            }

            // Subclass state and errors are cleared first and listeners are notified, so errors
            // from an earlier load never mix with new ones.
            OnReset();
            m_errorMessages.Clear();
            OnErrorMessageChanged();
            IsValid = false;

            // A null reader means the loader has no data for this Name; this is recorded as an
            // error and IsValid stays false.
            BinaryReader reader = m_loader.GetBlobData(Name);
            if (reader != null)
            {
                try
                {
                    IsValid = OnLoad(reader);
                }
                catch (Exception exception)
                {
                    // The exception is recorded instead of rethrown, and IsValid keeps the false
                    // value set before the read.
                    AddErrorMessage(string.Format(BlobResources.FailedToLoadX,
                                                  exception.Message));
                }
            }
            else
            {
                AddErrorMessage(BlobResources.NoDataAvailable);
            }
        }

        private void Save(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // in case a caller hands in a Blob object we expect it
            // to be non-readonly.  Loaded objects are readonly.
            if (IsReadOnly == true)
            {
                throw new InvalidOperationException();
            }
            // The length is checked only at save time, so a blob with a name that is too long can
            // be built but cannot be saved.
            if (Name.Length > s_maxBlobNameLength)
            {
                throw new NotSupportedException("Generated Blob name is too long");
            }
            OnSave(writer);
        }

        public string Name
        {
            get;
            private set;
        }

        public bool IsReadOnly
        {
            get;
            private set;
        }

        public bool IsValid
        {
            get
            {
                return m_isValid;
            }
            private set
            {
                // IsValidChanged fires only when the value actually changes, not on every
                // assignment.
                if (m_isValid != value)
                {
                    m_isValid = value;
                    OnIsValidChanged();
                }
            }
        }

        public event EventHandler IsValidChanged;
        protected virtual void OnIsValidChanged()
        {
            if (IsValidChanged != null)
            {
                IsValidChanged(this, EventArgs.Empty);
            }
        }

        public string ErrorMessage
        {
            get
            {
                string result = string.Empty;
                if (m_errorMessages.Any())
                {
                    // Duplicate messages appear only once and are joined with CRLF; with no
                    // messages the result is an empty string.
                    result = string.Join("\r\n", m_errorMessages.Distinct());
                }
                return result;
            }
        }

        protected void AddErrorMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }
            m_errorMessages.Add(message);
            OnErrorMessageChanged();
        }

        public event EventHandler ErrorMessageChanged;
        protected virtual void OnErrorMessageChanged()
        {
            if (ErrorMessageChanged != null)
            {
                ErrorMessageChanged(this, EventArgs.Empty);
            }
        }

        public Stream ToStream()
        {
            Stream result = new MemoryStream();
            // The third argument leaves the MemoryStream open when the writer is disposed, so it
            // can be rewound and returned; the caller owns the stream.
            using (BinaryWriter writer = new BinaryWriter(result,
                                                          BlobEncoding,
                                                          true))
            {
                Save(writer);
            }
            result.Position = 0;
            return result;
        }

        protected abstract void OnReset();
        protected abstract bool OnLoad(BinaryReader reader);
        protected abstract void OnSave(BinaryWriter writer);

        private void m_loader_BlobDataChanged(object sender,
                                              EventArgs e)
        {
            if (m_loadPending == false)
            {
                // The first event queues a reload, and later events are ignored until it runs; the
                // flag is cleared at the start of the callback, so an event raised during Load
                // queues a new reload.
                m_loadPending = true;
                // Dispatcher.CurrentDispatcher belongs to the thread that raised the event, so the
                // reload runs later on that thread's queue.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    m_loadPending = false;
                    if (m_loader != null)
                    {
                        Load();
                    }
                }));
            }
        }
    }
}
