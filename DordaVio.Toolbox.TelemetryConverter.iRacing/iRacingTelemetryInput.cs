/*
 * Provides an input named "iRacing" that reads telemetry on a worker thread, gated by a feature
 * licence obtained at construction. The constructor creates three manual-reset events and throws
 * NotSupportedException when the feature is missing or unlicensed. OnStart resets the events and
 * launches the worker, and OnPause and OnResume flip the pause and resume events as a pair. OnStop
 * and ReleaseResources set the die event, release any pause and join the thread. Persistence
 * stores and checks only a format version, and Dispose(true) frees the thread, events and licence
 * before disposing the base.
 */
#pragma warning disable
namespace DordaVio.Toolbox.TelemetryConverter.iRacing
{
    using global::DordaVio.Toolbox.TelemetryConverter.Components;
    using global::DordaVio.Toolbox.TelemetryConverter.Input;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.ExceptionServices;
    using global::System.Runtime.InteropServices;
    using global::System.Threading;

    [global::DordaVio.Toolbox.TelemetryConverter.Input.NameAttribute("iRacing")]
    public sealed partial class iRacingTelemetryInput : global::DordaVio.Toolbox.TelemetryConverter.Input.TelemetryInput
    {
        /// <summary>
        /// Set to ask the worker thread to exit; it is reset at each start.
        /// </summary>
        private global::System.Threading.ManualResetEvent m_dieEvent;

        /// <summary>
        /// Signalled while paused; OnResume resets it.
        /// </summary>
        private global::System.Threading.ManualResetEvent m_pauseEvent;

        /// <summary>
        /// Signalled after OnResume; OnPause resets it.
        /// </summary>
        private global::System.Threading.ManualResetEvent m_resumeEvent;

        private global::System.Threading.Thread m_thread;

        private global::DordaVio.Toolbox.TelemetryConverter.Input.OutingProperties m_outingProperties;

        /// <summary>
        /// Emptied when a start attempt ends in the Error state.
        /// </summary>
        private global::System.Collections.Generic.List<global::DordaVio.Toolbox.TelemetryConverter.iRacing.iRacingTelemetryInputChannel> m_channels;

        /// <summary>
        /// Native handle pointer; it starts null in the constructor.
        /// </summary>
        private unsafe global::CiRacingFileHandles* m_pFileHandles;

        private bool m_bCarIsElectric;

        private global::DordaVio.Toolbox.TelemetryConverter.Input.PlaybackTelemetryInputSettings m_playbackSettings;

        private global::DordaVio.Toolbox.TelemetryConverter.Components.IFeature m_license;

        private static string InputName = "iRacing";

        /// <summary>
        /// Persistence format version written by OnWrite; OnRead rejects stored data with a higher
        /// number.
        /// </summary>
        private uint s_currentVersion;

        public unsafe iRacingTelemetryInput()
            : base(global::DordaVio.Toolbox.TelemetryConverter.iRacing.iRacingTelemetryInput.InputName)
        {
            this.m_channels = new global::System.Collections.Generic.List<global::DordaVio.Toolbox.TelemetryConverter.iRacing.iRacingTelemetryInputChannel>(0);
            this.m_pFileHandles = null;
            this.m_bCarIsElectric = false;
            this.s_currentVersion = 1u;
            // These flags record how far construction got, so the finally block and the check
            // after it can dispose the base on either kind of failure.
            bool licensed = false;
            bool constructed = false;
            try
            {
                this.m_dieEvent = new global::System.Threading.ManualResetEvent(false);
                this.m_pauseEvent = new global::System.Threading.ManualResetEvent(false);
                this.m_resumeEvent = new global::System.Threading.ManualResetEvent(false);

                global::DordaVio.Toolbox.TelemetryConverter.Components.IFeature result = global::DordaVio.Toolbox.TelemetryConverter.Components.ComponentManager.Instance.ObtainFeature(107);
                this.m_license = result;
                // A missing feature counts the same as an unlicensed one.
                licensed = result != null && result.IsLicensed;
                if (licensed)
                {
                    global::Module1.bhq();
                    global::System.GC.KeepAlive(this);
                }

                constructed = true;
            }

            finally
            {
                // This runs only when an exception escaped the try block, for example from event
                // creation or the feature lookup; the base is disposed before the exception
                // propagates.
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }

            // An unlicensed construction disposes the base and throws, so the caller never
            // receives an unlicensed instance.
            if (!licensed)
            {
                base.Dispose(true);
                throw new global::System.NotSupportedException("Unlicensed");
            }
        }

        private void ReleaseResources()
        {
            if (this.m_thread != null)
            {
                // The die event is set before resuming, so a worker waiting on the pause state
                // wakes up, sees the exit request and returns; Join then waits for it to finish.
                this.m_dieEvent.Set();
                this.OnResume();
                this.m_thread.Join();
                this.m_thread = null;
            }

            // The events are disposed only after the thread has been joined.
            global::System.Threading.ManualResetEvent dieEvent = this.m_dieEvent;
            if (dieEvent != null)
            {
                dieEvent.Dispose();
            }

            global::System.Threading.ManualResetEvent pauseEvent = this.m_pauseEvent;
            if (pauseEvent != null)
            {
                pauseEvent.Dispose();
            }

            global::System.Threading.ManualResetEvent resumeEvent = this.m_resumeEvent;
            if (resumeEvent != null)
            {
                resumeEvent.Dispose();
            }

            global::DordaVio.Toolbox.TelemetryConverter.Components.IFeature license = this.m_license;
            if (license != null)
            {
                ((global::System.IDisposable)license).Dispose();
            }

            global::System.GC.KeepAlive(this);
        }

        public override string Name
        {
            get
            {
                return iRacingTelemetryInput.InputName;
            }
        }

        public override global::System.Windows.Controls.Control View
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Byte order is reported as little-endian in every case.
        /// </summary>
        public override bool IsLittleEndian
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return true;
            }
        }

        protected sealed override void OnWrite(global::System.IO.BinaryWriter writer)
        {
            // Only the format version is persisted; this input writes no other settings.
            writer.Write(this.s_currentVersion);
            global::System.GC.KeepAlive(this);
        }

        protected sealed override void OnRead(global::System.IO.BinaryReader reader)
        {
            // Equal or older versions are accepted: with the current version 1, a stored 1 passes
            // and a stored 2 throws.
            if (reader.ReadUInt32() > this.s_currentVersion)
            {
                throw new global::DordaVio.Toolbox.TelemetryConverter.Input.PersistenceVersionTooNewException();
            }
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        protected sealed override bool OnStart()
        {
            bool result = false;
            // All three events are reset, so a die signal left over from an earlier stop does not
            // make the new thread exit at once.
            this.m_dieEvent.Reset();
            this.m_pauseEvent.Reset();
            this.m_resumeEvent.Reset();
            // The licence is checked again on every start, not only at construction.
            if (this.m_license.IsLicensed)
            {
                try
                {
                    global::System.Threading.Thread thread = new global::System.Threading.Thread(new global::System.Threading.ThreadStart(this.ThreadProc));
                    this.m_thread = thread;
                    thread.Start();
                    result = true;
                }
                catch (global::System.Exception ex)
                {
                    // A failure to create or start the thread is recorded as an error state rather
                    // than thrown.
                    base.SetErrorState("Failed to initialize", ex);
                }
            }
            else
            {
                base.SetErrorState("Unlicensed");
            }

            // The returned value follows the base state: any state other than Error reports
            // success, and an Error state clears the channel list.
            if (base.State != global::DordaVio.Toolbox.TelemetryConverter.Input.TelemetryInputState.Error)
            {
                result = true;
            }
            else
            {
                this.m_channels.Clear();
            }

            global::System.GC.KeepAlive(this);
            return result;
        }

        protected sealed override void OnPause()
        {
            // Resume is reset before pause is set, keeping the two events in opposite states.
            this.m_resumeEvent.Reset();
            this.m_pauseEvent.Set();
            global::System.GC.KeepAlive(this);
        }

        protected sealed override void OnResume()
        {
            // Pause is reset before resume is set, mirroring OnPause.
            this.m_pauseEvent.Reset();
            this.m_resumeEvent.Set();
            global::System.GC.KeepAlive(this);
        }

        protected sealed override void OnStop()
        {
            if (this.m_thread != null)
            {
                this.m_dieEvent.Set();
                this.OnResume();
                this.m_thread.Join();
                this.m_thread = null;
            }

            // Reset runs only after any worker thread has been joined.
            this.Reset();
        }

        /// <summary>
        /// The base is disposed in a finally block, so it still happens when ReleaseResources
        /// throws; the finalizer path disposes only the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected sealed override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.ReleaseResources();
                }

                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
