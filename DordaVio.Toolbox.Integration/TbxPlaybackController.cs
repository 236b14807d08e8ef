namespace DordaVio.Toolbox.Integration
{
    using System;
    using System.Collections.Generic;

    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox.Integration.Native;

    /// <summary>
    /// A class which represents a Playback Controller.
    /// </summary>
    /// <remarks>
    /// This class is based upon the Toolbox's ITbxPlaybackController interface.
    /// </remarks>
    internal sealed class TbxPlaybackController : PlaybackController, ITbxPlaybackControllerNotifications
    {
        #region Fields

        /// <summary>
        /// The native playback controller COM interface.
        /// </summary>
        private ITbxPlaybackController m_nativeController;

        /// <summary>
        /// The number of subscribed connections to <see cref="m_nativeController"/>.
        /// </summary>
        private int m_connectionCount;

        /// <summary>
        /// The native connection cookie associated with the Playback Controller object.
        /// </summary>
        private int m_connectionCookie;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the TbxPlaybackController class.
        /// </summary>
        /// <param name="nativeController">The native Playback Controller object.</param>
        internal TbxPlaybackController(ITbxPlaybackController nativeController)
        {
            // Null is rejected here, so after construction a null field can only mean the object
            // has been disposed.
            if (nativeController == null)
            {
                throw new ArgumentNullException("nativeController");
            }

            m_nativeController = nativeController;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">
        /// True when called by managed code; false when called by native code.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The COM reference is released only when disposing is true.
            if (disposing)
            {
                if (m_nativeController != null)
                {
                    using (new PreventReentrancy())
                    {
                        if (System.Runtime.InteropServices.Marshal.IsComObject(m_nativeController))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_nativeController);
                        }
                    }

                    // With the field null, every member below throws ObjectDisposedException and a
                    // second Dispose does nothing.
                    m_nativeController = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region PlaybackController Members

        /// <summary>
        /// Pauses playback.
        /// </summary>
        /// <returns>
        /// true if the playback was successfully paused; otherwise, false.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        public override bool Pause()
        {
            if (m_nativeController == null)
            {
                throw new ObjectDisposedException("m_nativeController");
            }

            bool paused = false;

            using (new PreventReentrancy())
            {
                // The commands Pause, Play, Seek and Step report a failed HRESULT as false. The
                // property getters throw InvalidOperationException instead.
                paused = HResults.Succeeded(m_nativeController.Pause());
            }

            return paused;
        }

        /// <summary>
        /// Starts playback. 
        /// </summary>
        /// <returns>
        /// true if the playback was started successfully; otherwise, false.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        public override bool Play()
        {
            if (m_nativeController == null)
            {
                throw new ObjectDisposedException("m_nativeController");
            }

            bool started = false;

            using (new PreventReentrancy())
            {
                started = HResults.Succeeded(m_nativeController.Play());
            }

            return started;
        }

        /// <summary>
        /// Provides switching of system to the specific time.
        /// </summary>
        /// <param name="time">The time to switch to.</param>
        /// <returns>
        /// true if the seek succeeded; otherwise, false.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        public override bool Seek(long time)
        {
            if (m_nativeController == null)
            {
                throw new ObjectDisposedException("m_nativeController");
            }

            bool seeked = false;

            using (new PreventReentrancy())
            {
                // The time is passed through with no check against TimeRange; the Toolbox's
                // HRESULT alone decides the result.
                seeked = HResults.Succeeded(m_nativeController.Seek(time));
            }

            return seeked;
        }

        /// <summary>
        /// Steps frame-by-frame through the dataset.
        /// </summary>
        /// <param name="framesToStep">
        /// How many frames need to step. 
        /// A positive value - number of frames to step forward. 
        /// A negative value - number of frames to step backward.
        /// </param>
        /// <returns>
        /// true if the step succeeded; otherwise, false.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        public override bool Step(int framesToStep)
        {
            if (m_nativeController == null)
            {
                throw new ObjectDisposedException("m_nativeController");
            }

            bool stepped = false;

            using (new PreventReentrancy())
            {
                // The sign gives the direction. Zero is passed through unchanged.
                stepped = HResults.Succeeded(m_nativeController.Step(framesToStep));
            }

            return stepped;
        }

        /// <summary>
        /// Gets a value indicating whether the Playback Controller is supported by the current hardware.
        /// </summary>
        /// <value>
        /// true if hardware supports the Playback Controller; otherwise, false.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// The Toolbox was unable to determine the state.
        /// </exception>
        public override bool Enabled
        {
            get
            {
                if (m_nativeController == null)
                {
                    throw new ObjectDisposedException("m_nativeController");
                }

                bool enabled = false;

                using (new PreventReentrancy())
                {
                    // A failed read throws, so false from this property always means the Toolbox
                    // reported the controller as disabled.
                    if (HResults.Failed(m_nativeController.get_Enabled(out enabled)))
                    {
                        throw new InvalidOperationException();
                    }
                }

                return enabled;
            }
        }

        /// <summary>
        /// Gets or sets the rate at which the playback has to be done.
        /// </summary>
        /// <value>
        /// A <see cref="DataAnalysis.PlaybackRate"/> enumeration representing the playback rate.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// The Toolbox was unable to determine the playback state.
        /// -or-
        /// The Toolbox was unable to set the playback rate.
        /// </exception>
        public override DataAnalysis.PlaybackRate Rate
        {
            get
            {
                if (m_nativeController == null)
                {
                    throw new ObjectDisposedException("m_nativeController");
                }

                Native.PlaybackRate rate;

                using (new PreventReentrancy())
                {
                    if (HResults.Failed(m_nativeController.get_Rate(out rate)))
                    {
                        throw new InvalidOperationException();
                    }
                }

                // The cast maps by underlying number. Native.PlaybackRate and
                // DataAnalysis.PlaybackRate must keep identical numeric members, or a rate maps to
                // the wrong member, or an undefined one, without any error.
                return (DataAnalysis.PlaybackRate)rate;
            }
            set
            {
                if (m_nativeController == null)
                {
                    throw new ObjectDisposedException("m_nativeController");
                }

                using (new PreventReentrancy())
                {
                    // The same numeric mapping in reverse. A DataAnalysis value with no native
                    // counterpart reaches the Toolbox as a raw number.
                    if (HResults.Failed(m_nativeController.put_Rate((Native.PlaybackRate)value)))
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value representing the value to which the Toolbox will seek
        /// on completion of a seek operation.
        /// </summary>
        /// <value>
        /// The time in milliseconds to which the toolbox will seek.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// The Toolbox was unable to determine the seek time.
        /// </exception>
        public override long SeekTime
        {
            get
            {
                if (m_nativeController == null)
                {
                    throw new ObjectDisposedException("m_nativeController");
                }

                long seekTime = 0;

                using (new PreventReentrancy())
                {
                    if (HResults.Failed(m_nativeController.GetSeekTime(out seekTime)))
                    {
                        throw new InvalidOperationException();
                    }
                }

                return seekTime;
            }
        }

        /// <summary>
        /// Gets a value indicating the current playback state.
        /// </summary>
        /// <value>
        /// A <see cref="DataAnalysis.PlaybackState"/> enumeration value representing the 
        /// current playback state.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// The Toolbox was unable to determine the state.
        /// </exception>
        public override DataAnalysis.PlaybackState State
        {
            get
            {
                if (m_nativeController == null)
                {
                    throw new ObjectDisposedException("m_nativeController");
                }

                // The initial value is never returned: a failed read throws.
                Native.PlaybackState state = Native.PlaybackState.psStopped;

                using (new PreventReentrancy())
                {
                    if (HResults.Failed(m_nativeController.get_State(out state)))
                    {
                        throw new InvalidOperationException();
                    }
                }

                // Relies on the same numeric correspondence between the two PlaybackState enums as
                // Rate does.
                return (DataAnalysis.PlaybackState)state;
            }
        }

        /// <summary>
        /// Gets the collection of supported playback rates.
        /// </summary>
        /// <value>
        /// An <see cref="IEnumerable{T}"/> containing the supported playback rates.
        /// </value>
        public override IEnumerable<DataAnalysis.PlaybackRate> SupportedRates
        {
            get
            {
                if (m_nativeController == null)
                {
                    throw new ObjectDisposedException("m_nativeController");
                }

                List<DataAnalysis.PlaybackRate> rates = new List<DataAnalysis.PlaybackRate>();

                using (new PreventReentrancy())
                {
                    ITbxPlaybackRates nativeRates;

                    // If the Toolbox cannot supply the rate collection, an empty list is returned
                    // rather than an exception. The same happens when get_Count fails.
                    if (HResults.Succeeded(m_nativeController.get_SupportedRates(out nativeRates)))
                    {
                        try
                        {
                            int count;

                            if (HResults.Succeeded(nativeRates.get_Count(out count)))
                            {
                                // The native collection is 1-based. For a count of 3, items 1, 2
                                // and 3 are read.
                                for (int index = 1; index <= count; index++)
                                {
                                    Native.PlaybackRate rate;

                                    if (HResults.Succeeded(nativeRates.Item(index, out rate)))
                                    {
                                        rates.Add((DataAnalysis.PlaybackRate)rate);
                                    }
                                    else
                                    {
                                        // One failed item read discards the whole list by
                                        // throwing. The finally below still runs.
                                        throw new InvalidOperationException();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The collection's COM reference is dropped on both the normal and the
                            // exception path.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(nativeRates);
                        }
                    }
                }

                // A new list is built on every read, so callers get a snapshot that later rate
                // changes do not alter.
                return rates;
            }
        }

        /// <summary>
        /// Gets a value indicating the time range, in milliseconds, between the beginning 
        /// and the end of playback.
        /// </summary>
        /// <value>
        /// The time range in milliseconds.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// The object has already been disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// The Toolbox was unable to determine the time range.
        /// </exception>
        public override long TimeRange
        {
            get
            {
                if (m_nativeController == null)
                {
                    throw new ObjectDisposedException("m_nativeController");
                }

                long timeRange = 0;

                using (new PreventReentrancy())
                {
                    if (HResults.Failed(m_nativeController.GetTimeRange(out timeRange)))
                    {
                        throw new InvalidOperationException();
                    }
                }

                return timeRange;
            }
        }

        /// <summary>
        /// Subscribes to any events that this object is interested in.
        /// </summary>
        protected override void Subscribe()
        {
            // Subscriptions are reference-counted. Only the first subscriber opens the native
            // connection, and the cookie is kept so the last Unsubscribe can close it.
            if (m_connectionCount == 0)
            {
                NotificationHelper.SubscribeToObject(
                    m_nativeController,
                    this,
                    typeof(ITbxPlaybackControllerNotifications),
                    ref m_connectionCookie);
            }

            m_connectionCount++;
        }

        /// <summary>
        /// Unsubscribes from any events that this object is interested in.
        /// </summary>
        protected override void Unsubscribe()
        {
            // Calls must pair one-to-one with Subscribe. The connection closes only when the count
            // returns to exactly zero.
            m_connectionCount--;

            if (m_connectionCount == 0)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeController, ref m_connectionCookie);
            }
        }

        #endregion

        #region ITbxPlaybackControllerNotifications Members

        /// <summary>
        /// Gets called when the state of the playback is changed.
        /// </summary>
        /// <param name="caller">The controller that called the notification.</param>
        /// <returns>HResult code - S_OK.</returns>
        public uint PlaybackStateChanged(ITbxPlaybackController caller)
        {
            // The caller reference is released in the finally, so an exception from an event
            // handler does not keep it alive.
            try
            {
                // Compared by reference. Only notifications whose caller is the wrapper held here
                // raise an event; others are still released.
                if (caller == m_nativeController)
                {
                    OnStateChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                    }
                }
            }
            // S_OK is reached only when the handler completes. An exception leaves through the
            // finally and reaches the native caller as a failure HRESULT.
            return (HResults.S_OK);
        }

        /// <summary>
        /// Gets called when the playback time range changes.
        /// </summary>
        /// <param name="caller">The controller which called the notification.</param>
        /// <param name="tRange">The new playback time range.</param>
        /// <returns>HResult code - S_OK.</returns>
        public uint TimeRangeChanged(ITbxPlaybackController caller, long tRange)
        {
            try
            {
                if (caller == m_nativeController)
                {
                    // tRange is not forwarded. Listeners read the TimeRange property to get the
                    // new value.
                    OnTimeRangeChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                    }
                }
            }

            return (HResults.S_OK);
        }

        /// <summary>
        /// Gets called when the playback rate changed.
        /// </summary>
        /// <param name="caller">The controller which called the notification.</param>
        /// <param name="eNewCurrentRate">The new playback rate.</param>
        /// <returns>HResult code - S_OK.</returns>
        public uint CurrentRateChanged(ITbxPlaybackController caller, Native.PlaybackRate eNewCurrentRate)
        {
            try
            {
                if (caller == m_nativeController)
                {
                    // eNewCurrentRate is not forwarded. Listeners read the Rate property to get
                    // the new value.
                    OnRateChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                    }
                }
            }

            return (HResults.S_OK);
        }
        /// <summary>
        /// Raised when the set of supported rates changes. Only caller is released here, and
        /// listeners read SupportedRates to get the new set.
        /// </summary>
        public uint SupportedRatesChanged(ITbxPlaybackController caller, ITbxPlaybackRates pNewSupportedRates)
        {
            try
            {
                if (caller == m_nativeController)
                {
                    OnSupportedRatesChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                    }
                }
            }

            return (HResults.S_OK);
        }

        /// <summary>
        /// Raised when the enabled state changes. vbEnabled is not forwarded, and listeners read
        /// the Enabled property to get the new value.
        /// </summary>
        public uint EnabledStateChanged(ITbxPlaybackController caller, bool vbEnabled)
        {
            try
            {
                if (caller == m_nativeController)
                {
                    OnEnabledChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                    }
                }
            }

            return (HResults.S_OK);
        }

        #endregion
    }
}
