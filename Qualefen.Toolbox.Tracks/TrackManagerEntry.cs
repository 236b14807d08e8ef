using System;
using System.IO;
using Qualefen.Infrastructure;

namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// One track file of the user or official library. Its track is read after the entry is listed,
    /// on a worker thread, so StateChanged and TrackChanged can be raised on any thread.
    /// </summary>
    public sealed class TrackManagerEntry
    {
        private TrackManagerEntryState m_state;
        private Track m_track;

        internal TrackManagerEntry(string filePath, bool isUserTrack, bool isInRootOfUserLibrary, GeographicalInfo geographicalInfo)
        {
            FilePath = filePath;
            Name = Path.GetFileNameWithoutExtension(filePath);
            IsUserTrack = isUserTrack;
            IsInRootOfUserLibrary = isInRootOfUserLibrary;
            GeographicalInfo = geographicalInfo;
        }

        public string Name { get; private set; }

        internal string FilePath { get; private set; }

        public bool IsUserTrack { get; private set; }

        public bool IsInRootOfUserLibrary { get; private set; }

        /// <summary>
        /// The region of the library folder holding the file; null for a file in a library's root.
        /// </summary>
        public GeographicalInfo GeographicalInfo { get; private set; }

        /// <summary>
        /// Null until the file has been read.
        /// </summary>
        public Track Track
        {
            get { return m_track; }
            internal set
            {
                if (m_track != value)
                {
                    m_track = value;
                    Raise(TrackChanged);
                }
            }
        }

        public TrackManagerEntryState State
        {
            get { return m_state; }
            internal set
            {
                if (m_state != value)
                {
                    m_state = value;
                    Raise(StateChanged);
                }
            }
        }

        public event EventHandler StateChanged;

        public event EventHandler TrackChanged;

        /// <summary>
        /// Reads the track file; a file that is not a valid track leaves the entry Unavailable.
        /// </summary>
        internal void Load()
        {
            try
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    Track = GpxTrack.Parse(Name, stream);
                }
                State = TrackManagerEntryState.Available;
            }
            catch (IOException)
            {
                State = TrackManagerEntryState.Unavailable;
            }
            catch (UnauthorizedAccessException)
            {
                State = TrackManagerEntryState.Unavailable;
            }
            catch (FormatException)
            {
                State = TrackManagerEntryState.Unavailable;
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
