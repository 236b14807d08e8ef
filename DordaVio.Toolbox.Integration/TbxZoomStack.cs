/*
 * Wraps a native COM zoom stack so that it can be used through the managed ZoomStack base class.
 * Each property and command checks that the native reference is still held and then forwards the
 * call to it inside a PreventReentrancy scope. When the reference is null, getters return a
 * default and setters and commands do nothing. Subscribe and Unsubscribe count their calls, so
 * only one notification connection to the native object exists however many times they are called.
 * The ITbxZoomStackNotifications3 callbacks raise the base class change events only when the
 * caller is the wrapped object, and they always release the caller reference they were handed.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    internal sealed class TbxZoomStack : ZoomStack, ITbxZoomStackNotifications3
    {
        /// <summary>
        /// Owning task returned by the Task property; it is cleared only on managed disposal.
        /// </summary>
        private DordaVio.DataAnalysis.Task m_task;
        /// <summary>
        /// Held through ITbxZoomStack6 for the whole lifetime of the wrapper; it becomes null after
        /// disposal, and every member tests it for null before calling into it.
        /// </summary>
        private ITbxZoomStack6 m_nativeZoomStack;
        /// <summary>
        /// Number of Subscribe calls not yet matched by Unsubscribe; the native connection is made
        /// when this goes from 0 to 1 and removed when it returns to 0.
        /// </summary>
        private int m_nConnections;
        /// <summary>
        /// Connection cookie filled by NotificationHelper.SubscribeToObject and handed back, by
        /// reference, to UnsubscribeFromObject.
        /// </summary>
        private int m_nCookie;

        internal TbxZoomStack(DordaVio.DataAnalysis.Task task, ITbxZoomStack native)
        {
            this.m_task = task;
            using (new PreventReentrancy())
            {
                // A COM object that does not support ITbxZoomStack6 makes this cast throw
                // InvalidCastException, so construction fails instead of producing a wrapper with
                // a null reference.
                this.m_nativeZoomStack = (ITbxZoomStack6)native;
            }
        }

        // non-deterministic finalizer required to ensure native COM object is properly released
        ~TbxZoomStack()
        {
            // Passes false so that only the native reference is released; m_task is left untouched
            // when Dispose was never called.
            this.Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The task reference is cleared only on an explicit Dispose, never from the finalizer.
            if (disposing)
            {
                m_task = null;
            }
            if (this.m_nativeZoomStack != null)
            {
                using (new PreventReentrancy())
                {
                    // Marshal.ReleaseComObject throws for objects that are not COM objects, so a
                    // managed implementation of the interface is simply dropped.
                    if (Marshal.IsComObject(this.m_nativeZoomStack))
                    {
                        Marshal.ReleaseComObject(this.m_nativeZoomStack);
                    }
                }
                // Setting the field to null makes later calls fall back to their defaults and
                // keeps a second Dispose from releasing the object again.
                this.m_nativeZoomStack = null;
            }
        }

        public override DordaVio.DataAnalysis.Task Task
        {
            get { return m_task; }
        }

        public override bool IsZoomed
        {
            get
            {
                // Reported as false once the wrapper has been disposed.
                bool fIsZoomed = false;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_IsZoomed(out fIsZoomed);
                    }
                }
                return fIsZoomed;
            }
        }

        public override bool CanZoom
        {
            get
            {
                bool fCanZoom = false;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_CanZoom(out fCanZoom);
                    }
                }
                return fCanZoom;
            }
        }

        public override bool AlwaysAllowZooming
        {
            get
            {
                bool fAlwaysAllowZooming = false;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_AlwaysAllowZooming(out fAlwaysAllowZooming);
                    }
                }
                return fAlwaysAllowZooming;
            }
            set
            {
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.put_AlwaysAllowZooming(value);
                    }
                }
            }
        }

        public override bool IsCursorLocked
        {
            get
            {
                bool fIsCursorLocked = false;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_LockCursor(out fIsCursorLocked);
                    }
                }
                return fIsCursorLocked;
            }
            set
            {
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.put_LockCursor(value);
                    }
                }
            }
        }

        public override long ZoomStartTime
        {
            get
            {
                // The time and distance getters that follow all report 0 once the native stack is
                // gone.
                long startTime = 0;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_TimeZoomStart(out startTime);
                    }
                }
                return startTime;
            }
        }

        public override long ZoomEndTime
        {
            get
            {
                long endTime = 0;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_TimeZoomEnd(out endTime);
                    }
                }
                return endTime;
            }
        }

        public override long ZoomDuration
        {
            get
            {
                long zoomDuration = 0;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_TimeSpan(out zoomDuration);
                    }
                }
                return zoomDuration;
            }
        }

        public override double ZoomStartDistance
        {
            get
            {
                double startDistance = 0;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_DistanceZoomStart(out startDistance);
                    }
                }
                return startDistance;
            }
        }

        public override double ZoomEndDistance
        {
            get
            {
                double endDistance = 0;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_DistanceZoomEnd(out endDistance);
                    }
                }
                return endDistance;
            }
        }

        public override double ZoomLength
        {
            get
            {
                double zoomLength = 0;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_DistanceSpan(out zoomLength);
                    }
                }
                return zoomLength;
            }
        }

        public override DordaVio.DataAnalysis.ZoomType ZoomType
        {
            get
            {
                // Starts as tbxTimeZoom, so a disposed wrapper reports ZoomType.Time.
                DordaVio.Toolbox.Integration.Native.ZoomType zoomType = DordaVio.Toolbox.Integration.Native.ZoomType.tbxTimeZoom;
                if (m_nativeZoomStack != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeZoomStack.get_ZoomType(out zoomType);
                    }
                }
                // Any native value other than tbxTimeZoom maps to Distance.
                if (zoomType == DordaVio.Toolbox.Integration.Native.ZoomType.tbxTimeZoom)
                {
                    return DordaVio.DataAnalysis.ZoomType.Time;
                }
                else
                {
                    return DordaVio.DataAnalysis.ZoomType.Distance;
                }
            }
        }

        public override void Push(long startTime, long endTime)
        {
            if (m_nativeZoomStack != null)
            {
                using (new PreventReentrancy())
                {
                    // Makes the same native call as SetCurrentTimeZoom, so Push(long, long) and
                    // SetCurrentTimeZoom behave identically on the native side.
                    this.m_nativeZoomStack.SetCurrentTimeZoom(startTime, endTime);
                }
            }
        }

        public override void Push(double startDistance, double endDistance)
        {
            if (m_nativeZoomStack != null)
            {
                using (new PreventReentrancy())
                {
                    // Makes the same native call as SetCurrentDistanceZoom.
                    this.m_nativeZoomStack.SetCurrentDistanceZoom(startDistance, endDistance);
                }
            }
        }

        public override void Pop()
        {
            if (m_nativeZoomStack != null)
            {
                using (new PreventReentrancy())
                {
                    // Removes one zoom level on the native stack.
                    this.m_nativeZoomStack.PopZoom();
                }
            }
        }

        public override void Clear()
        {
            if (m_nativeZoomStack != null)
            {
                using (new PreventReentrancy())
                {
                    // Clear pops every zoom level, not just the current one.
                    this.m_nativeZoomStack.PopAllZooms();
                }
            }
        }

        public override void SetCurrentTimeZoom(long timeStart, long timeEnd)
        {
            if (m_nativeZoomStack != null)
            {
                using (new PreventReentrancy())
                {
                    this.m_nativeZoomStack.SetCurrentTimeZoom(timeStart, timeEnd);
                }
            }
        }

        public override void SetCurrentDistanceZoom(double distanceStart, double distanceEnd)
        {
            if (m_nativeZoomStack != null)
            {
                using (new PreventReentrancy())
                {
                    this.m_nativeZoomStack.SetCurrentDistanceZoom(distanceStart, distanceEnd);
                }
            }
        }

        protected override void Subscribe()
        {
            // Only the first subscriber opens the connection. For example, two Subscribe calls
            // connect once and leave the count at 2; two Unsubscribe calls then take it to 1
            // (still connected) and to 0 (disconnected).
            if (m_nConnections == 0)
            {
                NotificationHelper.SubscribeToObject(m_nativeZoomStack, this, typeof(ITbxZoomStackNotifications3), ref m_nCookie);
            }
            ++m_nConnections;
        }

        protected override void Unsubscribe()
        {
            // The count is decremented before the test, so the connection is removed by the call
            // that matches the first Subscribe.
            --m_nConnections;
            if (m_nConnections == 0)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeZoomStack, ref m_nCookie);
            }
        }

        uint DordaVio.Toolbox.Integration.Native.ITbxZoomStackNotifications3.CanZoomChanged(DordaVio.Toolbox.Integration.Native.ITbxZoomStack2 caller)
        {
            try
            {
                // Compares the caller with the wrapped reference and raises the event only on a
                // match, so notifications that name another zoom stack are ignored.
                if (caller == m_nativeZoomStack)
                {
                    OnCanZoomChanged(EventArgs.Empty);
                }
            }
            finally
            {
                // The caller reference is released whether or not it matched and even if an event
                // handler throws; the callback always returns S_OK.
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                        Marshal.ReleaseComObject(caller);
                }
            }
            return HResults.S_OK;
        }

        uint DordaVio.Toolbox.Integration.Native.ITbxZoomStackNotifications3.LockCursorChanged(DordaVio.Toolbox.Integration.Native.ITbxZoomStack4 caller)
        {
            try
            {
                // Raised when the native stack reports a change to its cursor lock.
                if (caller == m_nativeZoomStack)
                {
                    OnIsCursorLockedChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                        Marshal.ReleaseComObject(caller);
                }
            }
            return HResults.S_OK;
        }

        uint DordaVio.Toolbox.Integration.Native.ITbxZoomStackNotifications3.ZoomTimesChanged(DordaVio.Toolbox.Integration.Native.ITbxZoomStack caller)
        {
            try
            {
                // A single notification carries only the caller, so every time, distance, type and
                // zoomed-state event is raised, and OnZoomChanged is raised last.
                if (caller == m_nativeZoomStack)
                {
                    OnIsZoomedChanged(EventArgs.Empty);
                    OnZoomStartTimeChanged(EventArgs.Empty);
                    OnZoomEndTimeChanged(EventArgs.Empty);
                    OnZoomDurationChanged(EventArgs.Empty);
                    OnZoomStartDistanceChanged(EventArgs.Empty);
                    OnZoomEndDistanceChanged(EventArgs.Empty);
                    OnZoomLengthChanged(EventArgs.Empty);
                    OnZoomTypeChanged(EventArgs.Empty);
                    OnZoomChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                        Marshal.ReleaseComObject(caller);
                }
            }
            return HResults.S_OK;
        }

        uint DordaVio.Toolbox.Integration.Native.ITbxZoomStackNotifications3.Terminating(DordaVio.Toolbox.Integration.Native.ITbxZoomStack caller)
        {
            try
            {
                // When the wrapped native stack announces that it is terminating, the wrapper
                // disposes itself; the caller reference is still released afterwards in the
                // finally block.
                if (caller == m_nativeZoomStack)
                {
                    base.Dispose();
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                        Marshal.ReleaseComObject(caller);
                }
            }
            return HResults.S_OK;
        }
    }
}
