using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security;

// ReSharper disable InconsistentNaming
namespace DordaVio
{
    /// <summary>
    /// Static class providing a lower-level implementation of the <see cref="DateTime.Now"/> property.
    /// </summary>
    /// <remarks>
    /// Time can be taken from <see cref="DateTime.Now"/>, the multimedia timer or the hardware performance counter,
    /// as selected by <see cref="TimeMode"/>. Registered clients can be notified periodically through a multimedia timer.
    /// </remarks>
    public static class TimeService
    {
        /// <summary>
        /// Defines the timing service implemention mode.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Time is taken from .NET <see cref="System.DateTime.Now"/>.
            /// </summary>
            DateTime = 0,
            /// <summary>
            /// Multimedia timer can get decent time through a P/Invoke call.
            /// </summary>
            Multimedia = 1,
            /// <summary>
            /// PerformanceCounter can get decent time directly from the hardware.
            /// </summary>
            PerformanceCounter = 2,
            /// <summary>
            /// Default timing service mode.
            /// </summary>
            Default = Multimedia
        }

        /// <summary>
        /// Defines the native methods used for accessing synchronization services.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        internal class SafeNativeMethods
        {
            private SafeNativeMethods()
            {
            }

            [Flags]
            internal enum TimerType : int
            {
                OneShot = 0,
                Periodic = 1,
                CallbackFunction = 0,     // The dwCallback parameter is a TimerEventHandler.
                CallbackEventSet = 0x10,  // The dwCallback parameter is an event handle.
                CallbackEventPulse = 0x20,// Calls SetEvent repeatedly.
                KillSynchronous = 0x100
            }

            internal delegate void TimerEventHandler(uint id, uint msg, ref uint userCtx, uint rsv1, uint rsv2);

            [DllImport("winmm.dll")]
            internal static extern uint timeBeginPeriod(uint milliseconds);

            [DllImport("winmm.dll")]
            internal static extern uint timeEndPeriod(uint milliseconds);

            [DllImport("winmm.dll")]
            internal static extern uint timeSetEvent(uint msDelay, uint msResolution, TimerEventHandler handler, ref uint userCtx, uint eventType);

            [DllImport("winmm.dll")]
            internal static extern uint timeKillEvent(uint timerEventId);

            [DllImport("winmm.dll")]
            internal static extern uint timeGetTime();

            [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
            internal static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

            [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
            internal static extern bool QueryPerformanceFrequency(out long lpFrequency);
        }

        private const long m_initialSystemTime = 0;
        private static Mode s_mode = Mode.Default;
        private static readonly DateTime s_initialRealTime = new DateTime(2000, 1, 1, 0, 0, 0, 0);
        private static bool s_hiResMmTimerEnabled;
        private const uint m_timerResolution = 200; // ms
        private const uint m_timerInterval = 1000; // ms
        /// <summary>
        /// 0xFFFF marks that no periodic timer is running; Shutdown and RemoveClient test for it
        /// before calling timeKillEvent and timeEndPeriod.
        /// </summary>
        private static uint s_timerId = 0xFFFF; // Invalid timer ID
        /// <summary>
        /// The delegate is kept in a static field so the garbage collector cannot collect it while
        /// winmm still calls it from native code.
        /// </summary>
        private static SafeNativeMethods.TimerEventHandler s_timerDelegate = null;
        private static long s_pcFrequency;
        private static long s_timeOffset;
        private static uint s_lastTime;
        private static long s_lastPcTime;
        private static readonly ArrayList s_clients = new ArrayList();

        /// <summary>
        /// Any object can serve as the lock; here a boxed integer is used, and it stays the same
        /// object for the life of the process.
        /// </summary>
        private static readonly object s_lockObject = 0;
        private static SynchronizedTimeProvider s_getSynchronizedTime;

        /// <summary>
        /// Initializes the timing service.
        /// </summary>
        public static void Initialize()
        {
            lock (s_lockObject)
            {
                // When the counter frequency cannot be read, the mode falls back to Multimedia and
                // the code below sets up that mode instead.
                if (s_mode == Mode.PerformanceCounter)
                {
                    if (SafeNativeMethods.QueryPerformanceFrequency(out s_pcFrequency))
                    {
                        SafeNativeMethods.QueryPerformanceCounter(out long lastPcTime);
                        // The offset is the millisecond count since the reference date minus the
                        // counter time in milliseconds, so that offset plus a later counter
                        // reading gives milliseconds since that date. For example, a counter of
                        // 50,000,000 at 10,000,000 Hz is 5,000 ms.
                        s_timeOffset = (long)(DateTime.Now - s_initialRealTime).TotalMilliseconds - lastPcTime * 1000 / s_pcFrequency;
                    }
                    else
                    {
                        s_mode = Mode.Multimedia;
                    }
                }

                if (s_mode == Mode.Multimedia)
                {
                    // The flag makes timeBeginPeriod(1) be called only once however often
                    // Initialize runs, so Shutdown needs only one matching timeEndPeriod(1).
                    if (!s_hiResMmTimerEnabled)
                    {
                        SafeNativeMethods.timeBeginPeriod(1);
                        s_hiResMmTimerEnabled = true;
                    }

                    // timeGetTime counts milliseconds since boot, so this offset changes the
                    // reading into milliseconds since the reference date.
                    s_timeOffset = (long)(DateTime.Now - s_initialRealTime).TotalMilliseconds - SafeNativeMethods.timeGetTime();
                }
            }
        }

        /// <summary>
        /// Shuts down the timing service.
        /// </summary>
        public static void Shutdown()
        {
            // A running periodic timer also holds a timeBeginPeriod(m_timerResolution) request,
            // which is released here together with the timer.
            if (s_timerId != 0xFFFF)
            {
                SafeNativeMethods.timeKillEvent(s_timerId);
                SafeNativeMethods.timeEndPeriod(m_timerResolution);
                s_timerId = 0xFFFF;
            }

            if (s_hiResMmTimerEnabled)
            {
                SafeNativeMethods.timeEndPeriod(1);
                s_hiResMmTimerEnabled = false;
            }
        }

        /// <summary>
        /// Gets or sets timer mode.
        /// </summary>
        /// <returns>Timer mode.</returns>
        /// <remarks>
        /// The multimedia timer is used by default. Setting the property reinitializes the timing service by calling
        /// <see cref="Initialize"/>; when the performance counter is not available, the mode falls back to
        /// <see cref="Mode.Multimedia"/>.
        /// </remarks>
        public static Mode TimeMode
        {
            get { return s_mode; }
            set
            {
                // Every assignment reruns Initialize, even when the mode does not change, so the
                // offset is measured again from DateTime.Now.
                s_mode = value;
                Initialize();
            }
        }

        /// <summary>
        /// Gets or sets the Synchronized Time Provider callback that, when set, synchronizes 
        /// the local system time back to an upstream source.
        /// </summary>
        public static SynchronizedTimeProvider SynchronizedTimeProvider
        {
            get
            {
                return s_getSynchronizedTime;
            }
            set
            {
                // Only one provider may be set at a time. Setting null always clears it, and a new
                // provider can be set only after the old one is cleared.
                if (value is object  && s_getSynchronizedTime is object)
                {
                    throw new ArgumentException("Setting time synchronization handler when one is already configured.", "value");
                }

                s_getSynchronizedTime = value;
            }
        }

        /// <summary>
        /// Gets local system time (no attempt is made to synchronize time with an upstream source).
        /// </summary>
        public static long LocalSystemTime
        {
            get
            {
                // The value stays 0 only if s_mode holds a value that no case handles.
                var retVal = m_initialSystemTime;
                
                lock (s_lockObject)
                {
                    switch (s_mode)
                    {
                        case Mode.DateTime:
                            // This gives 100 ns ticks since the reference date. In DateTime mode
                            // the native offsets are not used at all.
                            retVal = (long)((DateTime.Now - s_initialRealTime).TotalMilliseconds * TicksPerMillisecond);
                            break;
                        case Mode.Multimedia:
                            // Uses a native function in winmm.dll (Multimedia library)
                            uint lo = SafeNativeMethods.timeGetTime(); // In milliseconds

                            // timeGetTime is a 32-bit millisecond count that wraps about every
                            // 49.7 days. A reading smaller than the last one means a wrap, so 2^32
                            // ms is added to the offset. This works only if the property is read
                            // at least once in each wrap period.
                            if (s_lastTime > lo)
                                s_timeOffset += 0x100000000;

                            s_lastTime = lo;
                            // lo is widened to long before the addition, so the sum cannot wrap at
                            // 32 bits.
                            retVal = (lo + s_timeOffset) * TicksPerMillisecond;
                            break;
                        case Mode.PerformanceCounter:
                            // Uses a native function in kernel32.dll
                            SafeNativeMethods.QueryPerformanceCounter(out long lastPcTime);

                            // If the counter reading moves backwards, the full 64-bit counter
                            // range is taken to have been passed, and its length in milliseconds
                            // is added to the offset.
                            if (s_lastPcTime > lastPcTime)
                                s_timeOffset += ScaleValue(0x7fffffffffffffff, 1000, s_pcFrequency);

                            s_lastPcTime = lastPcTime;
                            
                            // ScaleValue divides before it multiplies, so the
                            // counter-to-millisecond conversion does not overflow for large
                            // counter values.
                            var counterValue = ScaleValue(lastPcTime, 1000, s_pcFrequency);
                            retVal = (counterValue + s_timeOffset) * TicksPerMillisecond;
                            break;
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Gets the adjusted local system time allowing for active time synchronization.
        /// </summary>
        /// <remarks>
        /// Returns <see cref="LocalSystemTime"/> unless the SynchronizedTimeProvider has been set, in which case the
        /// local time is passed to the synchronized time provider and its adjusted result is returned.
        /// </remarks>
        public static long SystemTime
        {
            get
            {
                long retVal;

                // The provider receives the local time in ticks and returns the adjusted time in
                // the same units.
                if (s_getSynchronizedTime is null)
                {
                    retVal = LocalSystemTime;
                }
                else
                {
                    retVal = s_getSynchronizedTime(LocalSystemTime);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Gets the current time according to the highest resolution implementation of this class.
        /// </summary>
        /// <returns>System time as .NET <see cref="DateTime"/></returns>
        /// <remarks>
        /// This function returns the current high resolution highest precsion time. You can set the
        /// <see cref="Mode"/> value in this class to achieve different levels of precision and performance.
        /// </remarks>
        public static DateTime Now
        {
            get
            {
                DateTime retVal;

                // DateTime mode skips the tick round trip, so the value keeps full DateTime
                // precision instead of being cut to milliseconds.
                if (s_mode == Mode.DateTime)
                {
                    retVal = DateTime.Now;
                }
                else
                {
                    retVal = GetRealTime(SystemTime);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Gets number of system time clock cycles per second.
        /// </summary>
        public static long Frequency
        {
            get
            {
                // This matches the 100 ns DateTime tick, so SystemTime values and TimeSpan ticks
                // use the same units.
                return 10000000; // 10,000,000 ticks per second
            }
        }

        /// <summary>
        /// Gets system time ticks per millisecond.
        /// </summary>
        public static long TicksPerMillisecond
        {
            get
            {
                return TimeSpan.TicksPerMillisecond;
            }
        }

        /// <summary>
        /// Adds specified <paramref name="handler"/> to handlers that get notified after specified number of seconds have passed.
        /// </summary>
        /// <param name="handler"><see cref="TimeServiceEventHandler"/> to be called after specified seconds.</param>
        /// <param name="intervalSeconds">Interval, in seconds, for notification of specified <paramref name="handler"/>.</param>
        public static void AddClient(TimeServiceEventHandler handler, int intervalSeconds)
        {
            // The interval is given in seconds and stored in milliseconds, so values above about
            // 2,147,483 seconds overflow the int.
            var client = new ClientInfo(handler, intervalSeconds * 1000);

            lock (s_clients)
            {
                s_clients.Add(client);

                // The periodic timer is started only when the first client is added; later clients
                // share it.
                if (s_clients.Count == 1)
                {
                    // We get a very accurate timer with a resolution of m_timerResolution ms
                    SafeNativeMethods.timeBeginPeriod(m_timerResolution);
                    // Create a reference for the delegate
                    s_timerDelegate = OnTimer;
                    uint dwUser = default;

                    // KillSynchronous makes timeKillEvent return only after no callback is still
                    // running, so the delegate is not called after the timer is stopped.
                    const uint flags = (uint)(SafeNativeMethods.TimerType.KillSynchronous | SafeNativeMethods.TimerType.Periodic);
                    
                    // The timer fires every 1,000 ms with 200 ms resolution. Each client's own
                    // interval is then checked in UpdateTime.
                    s_timerId = SafeNativeMethods.timeSetEvent(m_timerInterval, m_timerResolution, s_timerDelegate, ref dwUser, flags);
                }
            }
        }

        /// <summary>
        /// Removes <paramref name="handler"/> from list of time service clients.
        /// </summary>
        /// <param name="handler"><see cref="TimeServiceEventHandler"/> to remove from the list of clients.</param>
        public static void RemoveClient(TimeServiceEventHandler handler)
        {
            var timerId = 0xFFFFu;

            lock (s_clients)
            {
                for (var index = 0; index < s_clients.Count; index++)
                {
                    var client = (ClientInfo)s_clients[index];

                    // Only the first matching registration is removed. A handler added twice needs
                    // two calls to be removed fully.
                    if (client.Handler == handler)
                    {
                        s_clients.RemoveAt(index);
                        break;
                    }
                }

                if (s_clients.Count == 0 && s_timerId != 0xFFFF)
                {
                    timerId = s_timerId;
                    s_timerId = 0xFFFF;
                }
            }

            // The timer is stopped outside the lock, since a synchronous kill waits for a running
            // callback, which itself takes the lock.
            if (timerId != 0xFFFF)
            {
                // Stop our timer
                SafeNativeMethods.timeKillEvent(timerId);
                SafeNativeMethods.timeEndPeriod(m_timerResolution);
            }
        }

        private static void OnTimer(uint id, uint msg, ref uint userCtx, uint rsv1, uint rsv2)
        {
            // The callback runs on a winmm thread. Locking s_clients keeps it from running while
            // clients are added or removed.
            lock (s_clients)
            {
                var systemTime = SystemTime;
                
                foreach (ClientInfo client in s_clients)
                {
                    client.UpdateTime(systemTime);
                }
            }
        }

        /// <summary>
        /// This function does a scaling operation on the value given to avoid the overflow that occurs.
        /// </summary>        
        private static long ScaleValue(long value, long multiplier, long divisor)
        {
            // We assume that the divisor and multiplier are always positive, and that we will be safe by scaling
            // value by the greatest possible amount
            var coeff = value / divisor;

            // The best possible accuracy is obtained by scaling the value by as great a number as was used for 
            // actually dividing by, and finally adding the remainder multiplied by the multiplier and divided
            // by the divisor
            return coeff * multiplier + (value - (coeff * divisor)) * multiplier / divisor;
        }

        /// <summary>
        /// Gets <see cref="DateTime"/> representation of the <paramref name="systemTime"/> in whatever
        /// units have been established. The local system time can be discontinuous given that it is synchronized
        /// with an upstream provider.
        /// </summary>
        /// <param name="systemTime">System time in currently established time service units.</param>
        /// <returns>Input from <paramref name="systemTime"/> representated as a <see cref="DateTime"/> type value.</returns>
        public static DateTime GetRealTime(long systemTime)
        {
            // Splitting the ticks into whole seconds plus the leftover milliseconds drops the part
            // below one millisecond. For example, 12,345,678 ticks give 1 s + 234 ms.
            var seconds = systemTime / Frequency;
            var partialmsec = systemTime % Frequency / TicksPerMillisecond;
            var retVal = TimeSpan.FromMilliseconds(seconds * 1000 + partialmsec);

            return s_initialRealTime + retVal;
        }

        /// <summary>
        /// Gets system time in the used <see cref="TimeService"/> time units you get from the 
        /// <see cref="SystemTime"/> property for the specified <paramref name="systemTime"/>.
        /// </summary>
        /// <param name="systemTime">Date time for which to get the current system time.</param>
        /// <returns>System time in <see cref="TimeService"/> units for the specified input <paramref name="systemTime"/>.</returns>
        public static long GetSystemTime(DateTime systemTime)
        {
            // The TotalMilliseconds value is cut to whole milliseconds before it is scaled, so the
            // result is always a multiple of 10,000 ticks.
            return (long)(systemTime - s_initialRealTime).TotalMilliseconds * TicksPerMillisecond;
        }

        private class ClientInfo
        {
            public ClientInfo(TimeServiceEventHandler handler, int msInterval)
            {
                m_handler = handler;
                m_interval = msInterval * TimeService.TicksPerMillisecond;
            }

            public void UpdateTime(long systemTime)
            {
                // A client is notified when the time falls exactly on its interval, or when at
                // least one interval has passed since its last notice. With 1 s timer ticks, the
                // second test is the one that usually fires.
                var remainder = systemTime % m_interval;
                
                if (remainder == 0 || systemTime - m_lastNotificationTime >= m_interval)
                {
                    m_handler(systemTime);
                    m_lastNotificationTime = systemTime;
                }
            }

            public TimeServiceEventHandler Handler
            { 
                get { return m_handler; }
            }

            private readonly TimeServiceEventHandler m_handler;
            private readonly long m_interval;
            private long m_lastNotificationTime;
        }
    }
}
// ReSharper restore InconsistentNaming
