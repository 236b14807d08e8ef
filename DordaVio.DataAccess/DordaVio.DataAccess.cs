/*
 * Declares the data-access surface: four identical wrapper classes that keep a managed delegate
 * alive while native code calls it through a function pointer, plus enums, event delegate types
 * and interfaces for decoding offloaded logger data and for writing and editing channel, event and
 * marker data. Each wrapper allocates a GCHandle and obtains the native pointer in its
 * constructor, and frees the handle when disposed. Its lifetime must therefore span every native
 * call made through that pointer. The interfaces only declare contracts. The DataType enum lists
 * the same eight sample widths that the array overloads of IPdsDataWriter accept, from 8-bit
 * integers to 64-bit doubles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DordaVio;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Holds a normal, non-pinned GCHandle to the delegate. The handle stops the garbage collector
    /// from reclaiming the delegate, and that keeps the native thunk behind m_functionPointer
    /// valid. Create the wrapper before handing the pointer to native code, and dispose it only
    /// after native code can no longer call it.
    /// </summary>
    internal sealed class DelegateThunk : IDisposable
    {
        /// <summary>
        /// Normal-type handle from GCHandle.Alloc; it is released by a single call to Free.
        /// </summary>
        private GCHandle m_handle;
        private IntPtr m_functionPointer;
        public DelegateThunk(Delegate del)
        {
            m_handle = GCHandle.Alloc(del);
            // The returned pointer stays callable only while the delegate is alive, which the
            // handle allocated on the line above ensures.
            m_functionPointer = Marshal.GetFunctionPointerForDelegate(del);
        }
        private void ReleaseHandle() => m_handle.Free();
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the public Dispose passes true, so the handle is freed on that path. A second
            // Dispose would call Free on a handle already released, which GCHandle rejects with
            // InvalidOperationException.
            if (disposing)
            {
                m_handle.Free();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run finalization for this instance, since the handle has
            // already been released.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Same pattern as DelegateThunk: the constructor roots the delegate and fetches its native
    /// pointer, and Dispose frees the root.
    /// </summary>
    internal sealed class DelegateHandle : IDisposable
    {
        private GCHandle m_handle;
        private IntPtr m_functionPointer;
        public DelegateHandle(Delegate del)
        {
            m_handle = GCHandle.Alloc(del);
            m_functionPointer = Marshal.GetFunctionPointerForDelegate(del);
        }
        private void ReleaseHandle() => m_handle.Free();
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                m_handle.Free();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Despite the name, GCHandle.Alloc without a type argument gives a normal handle, so the
    /// delegate is kept alive but not pinned in memory.
    /// </summary>
    internal sealed class DelegatePinner : IDisposable
    {
        private GCHandle m_handle;
        private IntPtr m_functionPointer;
        public DelegatePinner(Delegate del)
        {
            m_handle = GCHandle.Alloc(del);
            m_functionPointer = Marshal.GetFunctionPointerForDelegate(del);
        }
        private void ReleaseHandle() => m_handle.Free();
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                m_handle.Free();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Same root-then-release pattern as the three classes above, with the same single-Dispose
    /// rule.
    /// </summary>
    internal sealed class DelegateThunk2 : IDisposable
    {
        private GCHandle m_handle;
        private IntPtr m_functionPointer;
        public DelegateThunk2(Delegate del)
        {
            m_handle = GCHandle.Alloc(del);
            m_functionPointer = Marshal.GetFunctionPointerForDelegate(del);
        }
        private void ReleaseHandle() => m_handle.Free();
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                m_handle.Free();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Values are given explicitly, so each integer code stays the same even if members are
    /// reordered.
    /// </summary>
    public enum AudioCompression : int
    {
        MP3 = 0,
        AutoDetect = 1,
    }

    public delegate void AvailableSourcesChangedHandler(object sender, GenericEventArgs<IList<string>>
    e);

    public delegate void ChannelDataChangedHandler(object sender, ChannelDataChangedArgs e);

    public delegate void ChannelDataHandler(object sender, GenericEventArgs<IList<ChannelUpdate>> e);

    public delegate void ChannelsChangeHandler(object sender, EventArgs e);

    /// <summary>
    /// One member per sample width. AddBasicChannel and AddNormalizedChannel take it to set the
    /// stored type, and the writer's array overloads offer a matching element type for each, for
    /// example S8 with sbyte, U16 with ushort and F64 with double.
    /// </summary>
    public enum DataType : int
    {
        S8 = 0,
        U8 = 1,
        S16 = 2,
        U16 = 3,
        S32 = 4,
        U32 = 5,
        F32 = 6,
        F64 = 7,
    }

    public delegate void ErrorMsgHandler(object sender, GenericEventArgs<string> e);

    public delegate void EventsChangeHandler(object sender, GenericEventArgs<IList<EventChange>> e);

    public delegate void HasErrorChangedHandler(object sender, EventArgs e);

    /// <summary>
    /// Decoding contract for raw byte blocks tagged with an integer logger index. Channel mapping,
    /// synchronisation data and trim regions are supplied through separate setter calls rather than
    /// through the decode methods.
    /// </summary>
    public interface IOffloadDecoder
    {
        void DecodeRateTable(int logger, byte[] rateTable);
        /// <summary>
        /// This overload also reports a start and an end time through out parameters; the overload
        /// below takes the same inputs without them.
        /// </summary>
        void DecodeChannelData(int logger, byte[] data, out long startTime, out long endTime);
        void DecodeChannelData(int logger, byte[] data);
        void DecodeChannelDataWithCrcs(int logger, byte[] data, out long startTime, out long endTime);
        void DecodeEventsData(byte[] eventsData);
        void AddEventInfo(int id, string name, string eventMessage);
        void SetChannelMapping(IDictionary<int, string> deviceIdsToNames);
        void SetSynchronisationData(SynchronisationData[] syncData);
        void SetTrimRegions(TimeRegion[] trimRegions);
    }

    /// <summary>
    /// Generic over the channel identifier type T, so an implementation chooses whether channels
    /// are keyed by name, number or another id.
    /// </summary>
    public interface IPdsDataWriter<T>
    {
        /// <summary>
        /// Periodic form: timing is given as a startTime and a single interval instead of
        /// per-sample times. MarshalAs U1 marshals continuous as a one-byte boolean when the call
        /// crosses into native code.
        /// </summary>
        void AddChannelData(T channelId, long startTime, long interval, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, byte[] data);
        void AddChannelData(T channelId, long startTime, long interval, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, sbyte[] data);
        void AddChannelData(T channelId, long startTime, long interval, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, ushort[] data);
        void AddChannelData(T channelId, long startTime, long interval, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, short[] data);
        void AddChannelData(T channelId, long startTime, long interval, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, uint[] data);
        void AddChannelData(T channelId, long startTime, long interval, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, int[] data);
        void AddChannelData(T channelId, long startTime, long interval, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, float[] data);
        void AddChannelData(T channelId, long startTime, long interval, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, double[] data);
        /// <summary>
        /// Aperiodic form: aperiodicTimes supplies timestamps directly in place of a start time and
        /// interval.
        /// </summary>
        void AddChannelData(T channelId, [MarshalAs(UnmanagedType.U1)]
        bool continuous, long[] aperiodicTimes, byte[] data);
        void AddChannelData(T channelId, [MarshalAs(UnmanagedType.U1)]
        bool continuous, long[] aperiodicTimes, sbyte[] data);
        void AddChannelData(T channelId, [MarshalAs(UnmanagedType.U1)]
        bool continuous, long[] aperiodicTimes, ushort[] data);
        void AddChannelData(T channelId, [MarshalAs(UnmanagedType.U1)]
        bool continuous, long[] aperiodicTimes, short[] data);
        void AddChannelData(T channelId, [MarshalAs(UnmanagedType.U1)]
        bool continuous, long[] aperiodicTimes, uint[] data);
        void AddChannelData(T channelId, [MarshalAs(UnmanagedType.U1)]
        bool continuous, long[] aperiodicTimes, int[] data);
        void AddChannelData(T channelId, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, long[] aperiodicTimes, float[] data);
        void AddChannelData(T channelId, [MarshalAs(UnmanagedType.U1)
        ]
        bool continuous, long[] aperiodicTimes, double[] data);
        /// <summary>
        /// Events are written separately from channel data. Priority is a plain int, and the
        /// information and data parts are passed as raw byte arrays.
        /// </summary>
        void AddEvent(string name, long time, string message, string source, int eventPriority, byte[] eventInformation, byte[] eventData);
    }

    /// <summary>
    /// Editing contract layered on IPdsStringDataWriter. It adds and removes channels, events,
    /// split and region markers, blobs and constants, and declares a change event for channels,
    /// events, blobs, constants and channel data.
    /// </summary>
    public interface IPdsModify : IPdsStringDataWriter
    {
        /// <summary>
        /// The four AddBasicChannel overloads cover the unit given as a Quantity or as a plain
        /// string, each with or without group names.
        /// </summary>
        void AddBasicChannel(string name, DataType dataType, Quantity quantity, ChannelDisplayProperties properties, IEnumerable<string> groups);
        void AddBasicChannel(string name, DataType dataType, string unit, ChannelDisplayProperties properties, IEnumerable<string> groups);
        void AddBasicChannel(string name, DataType dataType, Quantity quantity, ChannelDisplayProperties properties);
        void AddBasicChannel(string name, DataType dataType, string unit, ChannelDisplayProperties properties);
        /// <summary>
        /// A normalized channel takes both a raw type and a returned type, together with a gain and
        /// an offset. How these are combined is left to the implementation.
        /// </summary>
        void AddNormalizedChannel(string name, DataType rawDataType, DataType returnedDataType, Quantity quantity, double gain, double offset,
            ChannelDisplayProperties properties, IEnumerable<string> groups);
        void AddNormalizedChannel(string name, DataType rawDataType, DataType returnedDataType, string unit, double gain, double offset, ChannelDisplayProperties properties,
            IEnumerable<string> groups);
        void AddNormalizedChannel(string name, DataType rawDataType, DataType returnedDataType, Quantity quantity, double gain, double offset,
            ChannelDisplayProperties properties);
        void AddNormalizedChannel(string name, DataType rawDataType, DataType returnedDataType, string unit, double gain, double offset,
            ChannelDisplayProperties properties);
        void AddEvent(string name, int priority, string comment, IEnumerable<string> groups);
        /// <summary>
        /// Split markers are identified by time: the second overload omits beaconCode, and
        /// RemoveSplitMarker takes only the time.
        /// </summary>
        void AddSplitMarker(long time, int beaconCode);
        void AddSplitMarker(long time);
        void RemoveSplitMarker(long time);
        void ResetSplitMarkers();
        void RemoveChannel(string name);
        void RemoveChannelData(string name, long startTime, long endTime);
        void SetOutingInformation(OutingInformation outingInformation);
        void SetOutingInformation(PdsOutingInformation outingInformation);
        void RemoveRegionMarker(long time);
        void ResetRegionMarkers();
        void SetFirstRegionNumber(int regionNumber);
        void RemoveEvent(string name, long time);
        void RemoveEvents(string name, long from, long to);
        void RemoveEvents(string name);
        void RemoveBlob(string name);
        /// <summary>
        /// The category is typed as ValueType, so any boxed enum or struct value fits the
        /// signature.
        /// </summary>
        void RemoveBlobs(ValueType category);
        void ChangeConstant(string name, double value);
        void RemoveConstant(string name);

        event EventHandler ChannelsChanged;
        event EventHandler EventsChanged;
        event EventHandler BlobsChanged;
        event EventHandler ConstantsChanged;
        /// <summary>
        /// Only this event uses a dedicated argument type; the other four use plain EventHandler.
        /// </summary>
        event ChannelDataChangedHandler ChannelDataChanged;
    }
}
