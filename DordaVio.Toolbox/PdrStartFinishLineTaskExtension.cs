/*
 * Wraps a native COM start/finish-line task extension, exposing its mode, track type and GPS line
 * coordinates as managed properties and configure methods, and raising managed events when the
 * native object reports changes. A static constructor registers CreateExtension as a factory,
 * which builds a wrapper only when the native object implements the version-2 interface. Once
 * disposed, getters return defaults (zero enum, NaN or null), while setters and configure methods
 * throw ObjectDisposedException. All three events share one connection count, so the native
 * notification sink is attached on the first handler added and detached when the count returns to
 * zero.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// Values are cast directly to and from the native mode enum, so the order of these members
    /// decides which native value each one maps to.
    /// </summary>
    public enum StartFinishLineMode
    {
        NotShared, FromDatum, Explicit
    }

    /// <summary>
    /// Cast directly to and from the native track type, so member order must line up with the
    /// native values.
    /// </summary>
    public enum TrackType
    {
        Closed, Open
    }

    /// <summary>
    /// Endpoints A and B of one line, filled straight from native out parameters in the order
    /// latitude A, longitude A, latitude B, longitude B.
    /// </summary>
    public struct GpsLine
    {
        public double LatitudeA;
        public double LongitudeA;
        public double LatitudeB;
        public double LongitudeB;
    }

    /// <summary>
    /// Holds the separate start and finish lines read by StartFinishLines and written by
    /// ConfigureOpenTrack; a closed track uses the single line of StartFinishLine instead.
    /// </summary>
    public struct OpenTrackDefinition
    {
        public GpsLine StartLine;
        public GpsLine FinishLine;
    }

    public sealed class PdrStartFinishLineTaskExtension : TaskExtension, ITbxPdrStartFinishLineTaskExtensionNotifications2
    {
        #region Construction      
        /// <summary>
        /// The runtime runs this once, the first time the type is touched, so the factory is not
        /// registered until then.
        /// </summary>
        static PdrStartFinishLineTaskExtension()
        {
            TbxTaskExtensions.RegisterExtension(CreateExtension);
        }

        /// <summary>
        /// Private, so instances come only from the CreateExtension factory.
        /// </summary>
        private PdrStartFinishLineTaskExtension(string name, TbxTask task,
            ITbxPdrStartFinishLineTaskExtension2 extension)
        {
            m_name = name;
            m_task = task;
            m_nativeExtension = extension;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// The task reference is dropped only on the disposing path, but the COM release runs on
        /// both paths; clearing m_nativeExtension is what the getters and setters test to detect
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_task = null;
            }
            try
            {
                // ReleaseComObject throws for objects that are not runtime-callable wrappers, so a
                // managed implementation of the interface is skipped.
                if (Marshal.IsComObject(m_nativeExtension))
                    Marshal.ReleaseComObject(m_nativeExtension);

                m_nativeExtension = null;
            }
            finally
            {
                // In finally so base cleanup still runs if the COM release throws.
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Backing delegates for the custom event accessors below, which also drive the native
        /// subscription count.
        /// </summary>
        private event EventHandler m_modeChanged;
        private event EventHandler m_trackTypeChanged;
        private event EventHandler m_startFinishLineCoordinatesChanged;
        #endregion

        #region TaskExtension
        public override string Name
        {
            get { return m_name; }
        }

        public override DordaVio.DataAnalysis.Task Task
        {
            get { return m_task; }
        }
        #endregion

        #region Public Properties
        public StartFinishLineMode Mode
        {
            get
            {
                // After disposal this zero default is cast and returned, so Mode reads as the
                // first StartFinishLineMode member.
                PdrStartFinishLineMode mode = default(PdrStartFinishLineMode);
                if (m_nativeExtension != null)
                {
                    m_nativeExtension.get_Mode(out mode);
                }
                return (StartFinishLineMode)mode;
            }
            set
            {
                if (m_nativeExtension == null)
                    throw new ObjectDisposedException("PdrStartFinishLineTaskExtension");

                // Any failing HRESULT from the native setter is reported as
                // ArgumentOutOfRangeException for value.
                if (HResults.Failed(m_nativeExtension.put_Mode((PdrStartFinishLineMode)value)))
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        public TrackType TrackType
        {
            get
            {
                PdrTrackType type = default(PdrTrackType);
                if (m_nativeExtension != null)
                {
                    m_nativeExtension.get_TrackType(out type);
                }
                return (TrackType)type;
            }
            set
            {
                if (m_nativeExtension == null)
                    throw new ObjectDisposedException("PdrStartFinishLineTaskExtension");

                // Same pattern as Mode, with the failure reported under the name trackType.
                if (HResults.Failed(m_nativeExtension.put_TrackType((PdrTrackType)value)))
                    throw new ArgumentOutOfRangeException("trackType");
            }
        }

        /// <summary>
        /// Marked obsolete as an error, so any compiled reference to these four coordinate getters
        /// fails; each returns NaN after disposal.
        /// </summary>
        [Obsolete("Use StartFinishLine or StartFinishLines property instead.", true)]
        public double StartFinishLongitudeA
        {
            get
            {
                double longitude = double.NaN;
                if (m_nativeExtension != null)
                {
                    m_nativeExtension.get_StartFinishLongitudeA(out longitude);
                }
                return longitude;
            }
        }

        [Obsolete("Use StartFinishLine or StartFinishLines property instead.", true)]
        public double StartFinishLatitudeA
        {
            get
            {
                double latitude = double.NaN;
                if (m_nativeExtension != null)
                {
                    m_nativeExtension.get_StartFinishLatitudeA(out latitude);
                }
                return latitude;
            }
        }

        [Obsolete("Use StartFinishLine or StartFinishLines property instead.", true)]
        public double StartFinishLongitudeB
        {
            get
            {
                double longitude = double.NaN;
                if (m_nativeExtension != null)
                {
                    m_nativeExtension.get_StartFinishLongitudeB(out longitude);
                }
                return longitude;
            }
        }

        [Obsolete("Use StartFinishLine or StartFinishLines property instead.", true)]
        public double StartFinishLatitudeB
        {
            get
            {
                double latitude = double.NaN;
                if (m_nativeExtension != null)
                {
                    m_nativeExtension.get_StartFinishLatitudeB(out latitude);
                }
                return latitude;
            }
        }

        /// <summary>
        /// Null only after disposal; otherwise a line holding whatever the native getter wrote.
        /// </summary>
        public GpsLine? StartFinishLine
        {
            get
            {
                GpsLine? gpsLine = default(GpsLine?);
                if (m_nativeExtension != null)
                {
                    // Fields of a local struct are variables, so they can be passed as out
                    // arguments and filled in place.
                    GpsLine line = default(GpsLine);
                    m_nativeExtension.get_StartFinishLine(out line.LatitudeA, out line.LongitudeA,
                        out line.LatitudeB, out line.LongitudeB);
                    gpsLine = line;
                }
                return gpsLine;
            }
        }

        public OpenTrackDefinition? StartFinishLines
        {
            get
            {
                OpenTrackDefinition? gpsLines = default(OpenTrackDefinition?);
                if (m_nativeExtension != null)
                {
                    OpenTrackDefinition lines = default(OpenTrackDefinition);
                    // Eight out parameters: the four start-line values first, then the four
                    // finish-line values, each in A-then-B order.
                    m_nativeExtension.get_StartFinishLines(out lines.StartLine.LatitudeA,
                        out lines.StartLine.LongitudeA, out lines.StartLine.LatitudeB,
                        out lines.StartLine.LongitudeB, out lines.FinishLine.LatitudeA,
                        out lines.FinishLine.LongitudeA, out lines.FinishLine.LatitudeB,
                        out lines.FinishLine.LongitudeB);
                    gpsLines = lines;
                }
                return gpsLines;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Every add increments the shared count, even a duplicate handler. A remove decrements
        /// only if the delegate instance changed: add h twice gives count 2, removing h twice
        /// brings it to 0 and detaches the sink, and a third remove of h changes nothing and skips
        /// Unsubscribe.
        /// </summary>
        public event EventHandler ModeChanged
        {
            add
            {
                m_modeChanged += value;
                Subscribe();
            }
            remove
            {
                var before = m_modeChanged;
                m_modeChanged -= value;
                if (!ReferenceEquals(before, m_modeChanged)) Unsubscribe();
            }
        }

        private void OnModeChanged(EventArgs args)
        {
            // Copied to a local so a concurrent remove between the null test and the call cannot
            // leave a null delegate to invoke.
            var temp = m_modeChanged;
            if (temp != null) temp(this, args);
        }

        public event EventHandler TrackTypeChanged
        {
            add
            {
                this.m_trackTypeChanged += value;
                Subscribe();
            }
            remove
            {
                var before = this.m_trackTypeChanged;
                this.m_trackTypeChanged -= value;
                if (!ReferenceEquals(before, this.m_trackTypeChanged)) Unsubscribe();
            }
        }

        private void OnTrackTypeChanged(EventArgs args)
        {
            var temp = m_trackTypeChanged;
            if (temp != null) temp(this, args);
        }

        public event EventHandler StartFinishLineCoordinatesChanged
        {
            add
            {
                this.m_startFinishLineCoordinatesChanged += value;
                Subscribe();
            }
            remove
            {
                var before = this.m_startFinishLineCoordinatesChanged;
                this.m_startFinishLineCoordinatesChanged -= value;
                if (!ReferenceEquals(before, this.m_startFinishLineCoordinatesChanged)) Unsubscribe();
            }
        }

        private void OnStartFinishLineCoordinatesChanged(EventArgs args)
        {
            var temp = m_startFinishLineCoordinatesChanged;
            if (temp != null) temp(this, args);
        }

        /// <summary>
        /// Forwards to ConfigureClosedTrack; obsolete as an error, so it can no longer be called
        /// from compiled code.
        /// </summary>
        [Obsolete("Use ConfigureClosedTrack instead.", true)]
        public bool ConfigureExplicit(double latitudeA, double longitudeA, double latitudeB, double longitudeB)
        {
            return ConfigureClosedTrack(latitudeA, longitudeA, latitudeB, longitudeB);
        }

        /// <summary>
        /// Only NaN is rejected, with the first NaN argument named; infinities and out-of-range
        /// degrees are passed to the native call. Unlike the property setters, a native failure
        /// returns false rather than throwing.
        /// </summary>
        public bool ConfigureClosedTrack(double latitudeA, double longitudeA, double latitudeB, double longitudeB)
        {
            if (m_nativeExtension == null)
                throw new ObjectDisposedException("PdrStartFinishLineTaskExtension");
            if (double.IsNaN(latitudeA))
                throw new ArgumentOutOfRangeException("latitudeA");
            if (double.IsNaN(longitudeA))
                throw new ArgumentOutOfRangeException("longitudeA");
            if (double.IsNaN(latitudeB))
                throw new ArgumentOutOfRangeException("latitudeB");
            if (double.IsNaN(longitudeB))
                throw new ArgumentOutOfRangeException("longitudeB");
            // A closed track is configured through the native ConfigureExplicit call, using one
            // line for both start and finish.
            return HResults.Succeeded(m_nativeExtension.ConfigureExplicit(latitudeA, longitudeA, latitudeB, longitudeB));
        }

        /// <summary>
        /// Same checks as ConfigureClosedTrack applied to all eight coordinates in parameter order;
        /// native failure is returned as false.
        /// </summary>
        public bool ConfigureOpenTrack(double startLatitudeA, double startLongitudeA, double startLatitudeB,
            double startLongitudeB, double finishLatitudeA, double finishLongitudeA, double finishLatitudeB,
            double finishLongitudeB)
        {
            if (m_nativeExtension == null)
                throw new ObjectDisposedException("PdrStartFinishLineTaskExtension");
            if (double.IsNaN(startLatitudeA))
                throw new ArgumentOutOfRangeException("startLatitudeA");
            if (double.IsNaN(startLongitudeA))
                throw new ArgumentOutOfRangeException("startLongitudeA");
            if (double.IsNaN(startLatitudeB))
                throw new ArgumentOutOfRangeException("startLatitudeB");
            if (double.IsNaN(startLongitudeB))
                throw new ArgumentOutOfRangeException("startLongitudeB");
            if (double.IsNaN(finishLatitudeA))
                throw new ArgumentOutOfRangeException("finishLatitudeA");
            if (double.IsNaN(finishLongitudeA))
                throw new ArgumentOutOfRangeException("finishLongitudeA");
            if (double.IsNaN(finishLatitudeB))
                throw new ArgumentOutOfRangeException("finishLatitudeB");
            if (double.IsNaN(finishLongitudeB))
                throw new ArgumentOutOfRangeException("finishLongitudeB");

            return
                HResults.Succeeded(m_nativeExtension.ConfigureOpenTrack(startLatitudeA, startLongitudeA, startLatitudeB,
                    startLongitudeB, finishLatitudeA, finishLongitudeA, finishLatitudeB, finishLongitudeB));
        }
        #endregion

        #region Registry
        /// <summary>
        /// Returns null when the native object lacks the version-2 interface, so no wrapper is made
        /// for it.
        /// </summary>
        internal static TaskExtension CreateExtension(string name, TbxTask task, ITbxTaskExtension nativeExtension)
        {
            TaskExtension extension = null;
            var pdrExtension = nativeExtension as ITbxPdrStartFinishLineTaskExtension2;
            if (pdrExtension != null)
            {
                extension = new PdrStartFinishLineTaskExtension(name, task, pdrExtension);
            }
            return extension;
        }
        #endregion

        #region ReferenceCounter
        protected override void Subscribe()
        {
            // Only the first connection attaches this object as the notification sink, storing the
            // cookie that Unsubscribe later needs.
            if (m_connections == 0)
            {
                NotificationHelper.SubscribeToObject(m_nativeExtension, this,
                    typeof(ITbxPdrStartFinishLineTaskExtensionNotifications2), ref m_cookie);
            }
            ++m_connections;
        }

        protected override void Unsubscribe()
        {
            // Called only for removes that actually took a handler off an event, so the count
            // stays balanced with the add calls it matches.
            --m_connections;
            // The sink is detached once the last counted handler across all three events is gone.
            if (m_connections == 0)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeExtension, ref m_cookie);
            }
        }
        #endregion

        #region ITbxPdrStartFinishLineTaskExtensionNotifications2 Members

        /// <summary>
        /// Notifications from any native object other than the wrapped one are ignored; the caller
        /// is compared as object references because its interface type differs from the field's.
        /// </summary>
        uint ITbxPdrStartFinishLineTaskExtensionNotifications2.ModeChanged(
            ITbxPdrStartFinishLineTaskExtension caller)
        {
            try
            {
                if ((object)m_nativeExtension == (object)caller)
                {
                    OnModeChanged(EventArgs.Empty);
                }
            }
            finally
            {
                // The caller's COM reference is released in finally, so it is dropped even when a
                // handler throws or the caller is not the wrapped object.
                if (Marshal.IsComObject(caller))
                    Marshal.ReleaseComObject(caller);
            }
            // Returns 0, the COM success code, regardless of what the handlers did.
            return 0;
        }

        uint ITbxPdrStartFinishLineTaskExtensionNotifications2.StartFinishLineCoordinatesChanged(
            ITbxPdrStartFinishLineTaskExtension caller)
        {
            try
            {
                if ((object)m_nativeExtension == (object)caller)
                {
                    OnStartFinishLineCoordinatesChanged(EventArgs.Empty);
                }
            }
            finally
            {
                if (Marshal.IsComObject(caller))
                    Marshal.ReleaseComObject(caller);
            }
            return 0;
        }

        uint ITbxPdrStartFinishLineTaskExtensionNotifications2.TrackTypeChanged(
            ITbxPdrStartFinishLineTaskExtension2 caller)
        {
            try
            {
                // Both sides have the same interface type here, so the reference comparison needs
                // no cast.
                if (m_nativeExtension == caller)
                {
                    OnTrackTypeChanged(EventArgs.Empty);
                }
            }
            finally
            {
                if (Marshal.IsComObject(caller))
                    Marshal.ReleaseComObject(caller);
            }
            return 0;
        }

        #endregion

        #region Private Members
        private string m_name;
        private TbxTask m_task;
        private ITbxPdrStartFinishLineTaskExtension2 m_nativeExtension;
        /// <summary>
        /// Connection cookie written by SubscribeToObject and consumed by UnsubscribeFromObject.
        /// </summary>
        private int m_cookie;
        /// <summary>
        /// Shared by all three events; counts handler adds not yet matched by an effective remove.
        /// </summary>
        private int m_connections = 0;
        #endregion
    }
}
