using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter.Output
{
    /// <summary>
    /// Base class for outputs that perform all their work on a worker thread.
    /// </summary>
    public abstract class WorkerThreadTelemetryOutput : TelemetryOutput
    {
        /// <summary>
        /// Not null while the worker runs. OnStop clears it after Join, so stopping twice is
        /// harmless.
        /// </summary>
        private Thread m_thread;
        /// <summary>
        /// Replaced as a whole by UpdateProperties. The worker reads whatever copy is current when
        /// it handles the signal, so two quick updates may be seen as only the latest one.
        /// </summary>
        private Dictionary<string, string> m_properties;
        /// <summary>
        /// Manual reset, so the stop request stays set until OnStop resets it after Join. This lets
        /// a stop be noticed even if the worker is busy when it is set.
        /// </summary>
        private readonly ManualResetEvent m_dieEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set by the worker once its start callback has finished, whether it succeeded or threw,
        /// so OnStart never waits forever.
        /// </summary>
        private readonly ManualResetEvent m_runningEvent = new ManualResetEvent(false);
        /// <summary>
        /// Result of the start callback, written by the worker before it sets m_runningEvent.
        /// </summary>
        private volatile bool m_workerStarted;
        private readonly AutoResetEvent m_updatePropertiesEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent m_outingNumberChangedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent m_eventAddedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent m_endOfLapEventAddedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent m_channelDataEvent = new AutoResetEvent(false);
        private readonly ConcurrentQueue<ITelemetryEvent> m_events = new ConcurrentQueue<ITelemetryEvent>();
        private readonly ConcurrentQueue<IEndOfLapEvent> m_endOfLapEvents = new ConcurrentQueue<IEndOfLapEvent>();
        private readonly string m_source;

        /// <summary>
        /// Initialize a new <see cref="WorkerThreadTelemetryOutput"/> instance.
        /// </summary>
        /// <param name="source">The log source name.</param>
        protected WorkerThreadTelemetryOutput(string source) : base(source)
        {
            // The log source is also used as the worker thread's name.
            m_source = source + ".WorkerThreadTelemetryOutput";
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        /// <param name="disposing">True to dispose.</param>
        protected override void Dispose(bool disposing)
        {
            // The wait handles are disposed here with no stop or Join. The output is expected to
            // be stopped first, otherwise the worker may wait on handles that have already been
            // disposed.
            if (disposing)
            {
                m_dieEvent.Dispose();
                m_runningEvent.Dispose();
                m_updatePropertiesEvent.Dispose();
                m_outingNumberChangedEvent.Dispose();
                m_eventAddedEvent.Dispose();
                m_endOfLapEventAddedEvent.Dispose();
                m_channelDataEvent.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when the output is starting.
        /// </summary>
        protected override bool OnStart()
        {
            Log.Add(Severity.Information, m_source, "Starting...");            
            m_thread = new Thread(ThreadProc) { Name = m_source };
            // The worker runs in a single-threaded apartment, for output code that uses COM or WPF
            // objects on this thread.
            m_thread.SetApartmentState(ApartmentState.STA);
            m_runningEvent.Reset();
            m_thread.Start();
            // Blocks until the worker has finished OnWorkerThreadStart, so State reflects the
            // result of initialization.
            m_runningEvent.WaitOne();
            // Success needs both a true return from OnWorkerThreadStart and a State other than
            // Error.
            bool result = m_workerStarted && State != TelemetryOutputState.Error;
            if (!result)
            {
                // Joins the worker, which exits promptly after a failed start, and resets the stop
                // event so a later start can run.
                OnStop();
            }
            return result;            
        }

        /// <summary>
        /// Called when the output is stopping.
        /// </summary>
        protected override void OnStop()
        {
            Log.Add(Severity.Information, m_source, "Stopping...");
            if (m_thread != null)
            {
                // Buffered channels are flushed before the stop request. Their data reaches the
                // queues first, and the final drain in ThreadProc then writes it.
                foreach (IBufferedTelemetryOutputChannel i in Channels.OfType<IBufferedTelemetryOutputChannel>())
                {
                    i.FlushBuffer();
                }
                m_dieEvent.Set();
                m_thread.Join();
                m_thread = null;
            }
            // Reset even when no thread was running, so the next OnStart begins with the stop
            // event cleared.
            m_dieEvent.Reset();
            Log.Add(Severity.Information, m_source, "Stopped");
        }

        /// <summary>
        /// Called when the output is about to reset (the session or outing number has changed).
        /// </summary>
        protected override void OnReset()
        {
        }

        /// <summary>
        /// Called when a metadata/information event has been raised and is added to the telemetry stream.
        /// </summary>
        /// <param name="telemetryEvent">The telemetry event, describing various information about the stream.</param>
        protected sealed override void OnAddEvent(ITelemetryEvent telemetryEvent)
        {
            m_events.Enqueue(telemetryEvent);
            m_eventAddedEvent.Set();
        }

        /// <summary>
        /// Called when an event indicating the crossing of the lap line has been injected into the stream.
        /// </summary>
        /// <param name="endOfLapEvent">The end of lap event.</param>
        protected sealed override void OnAddEndOfLapEvent(IEndOfLapEvent endOfLapEvent)
        {
            // The channel buffers are flushed before the lap marker is queued, so the data from
            // before the lap line is signalled first.
            foreach (IBufferedTelemetryOutputChannel i in Channels.OfType<IBufferedTelemetryOutputChannel>())
            {
                i.FlushBuffer();
            }
            m_endOfLapEvents.Enqueue(endOfLapEvent);
            m_endOfLapEventAddedEvent.Set();
        }

        /// <summary>
        /// The user has changed the session properties/metadata.
        /// </summary>
        /// <param name="properties">The updated session properties.</param>
        public sealed override void UpdateProperties(Dictionary<string, string> properties)
        {
            // A copy is stored, so later changes to the caller's dictionary do not reach the
            // worker.
            m_properties = new Dictionary<string, string>(properties);
            m_updatePropertiesEvent.Set();            
        }

        /// <summary>
        /// Called when the Outing Number has changed.
        /// </summary>
        protected sealed override void OnOutingNumberChanged()
        {
            m_outingNumberChangedEvent.Set();
        }

        private void ThreadProc()
        {
            Log.Add(Severity.Information, m_source, "Worker thread initializing...");
            bool started = false;
            // The finally block releases OnStart even if the start callback throws. The exception
            // is logged and counts as a failed start.
            try
            {
                started = OnWorkerThreadStart();
            }
            catch (Exception ex)
            {
                Log.Add(Severity.Error, m_source, ex.Message);
                started = false;
            }
            finally
            {
                m_workerStarted = started;
                m_runningEvent.Set();
            }                     
            if(started)
            {
                Log.Add(Severity.Information, m_source, "Worker thread started");
                int reason = 0;
                do
                {
                    // The array order sets both the case numbers below and the priority. WaitAny
                    // returns the lowest signalled index, so a stop wins over pending work. The
                    // 1000 ms timeout drives OnWorkerThreadTimeout when nothing else is signalled.
                    reason = WaitHandle.WaitAny(new WaitHandle[]
                    {
                        m_dieEvent,
                        m_updatePropertiesEvent,
                        m_outingNumberChangedEvent,
                        m_eventAddedEvent,
                        m_endOfLapEventAddedEvent,
                        m_channelDataEvent
                    }, 1000);
                    switch (reason)
                    {
                        case 0:
                            Log.Add(Severity.Information, m_source, "Stop signalled");
                            break;
                        case 1:
                            OnWorkerThreadUpdateProperties(m_properties);
                            break;
                        case 2:
                            OnWorkerThreadOutingNumberChanged();
                            break;
                        case 3:
                            // Each wake-up drains the whole queue, because several enqueues may
                            // have merged into one auto-reset signal.
                            while (m_events.TryDequeue(out ITelemetryEvent telemetryEvent))
                            {
                                OnWorkerThreadAddEvent(telemetryEvent);
                            }
                            break;
                        case 4:
                            // Channel data flushed before the lap line is written ahead of the
                            // lap marker.
                            if (m_channelDataEvent.WaitOne(0))
                            {
                                OnWorkerThreadAddChannelData();
                            }
                            while (m_endOfLapEvents.TryDequeue(out IEndOfLapEvent endOfLapEvent))
                            {
                                OnWorkerThreadAddEndOfLapEvent(endOfLapEvent);
                            }
                            break;
                        case 5:
                            OnWorkerThreadAddChannelData();
                            break;
                        case WaitHandle.WaitTimeout:
                            OnWorkerThreadTimeout();
                            break;
                    }
                }
                while (reason != 0);

                Log.Add(Severity.Information, m_source, "Writing any remaining data...");
                // A zero timeout checks for, and clears, any signal still pending when the stop
                // arrived, without blocking. It is the same idea for the channel data check below.
                if (m_updatePropertiesEvent.WaitOne(0))
                {
                    OnWorkerThreadUpdateProperties(m_properties);
                }
                // Queues are drained in a fixed order on stop: properties, events, channel data,
                // then lap markers, so the data from before a lap line is written ahead of its
                // marker, as while running.
                while (m_events.TryDequeue(out ITelemetryEvent telemetryEvent))
                {
                    OnWorkerThreadAddEvent(telemetryEvent);
                }
                if (m_channelDataEvent.WaitOne(0))
                {
                    OnWorkerThreadAddChannelData();
                }
                while (m_endOfLapEvents.TryDequeue(out IEndOfLapEvent endOfLapEvent))
                {
                    OnWorkerThreadAddEndOfLapEvent(endOfLapEvent);
                }
                Log.Add(Severity.Information, m_source, "Stopping worker thread...");
                // Called only after a successful start, and after all remaining queued work has
                // been written.
                OnWorkerThreadStop();
            }
            else
            {
                Log.Add(Severity.Error, m_source, "Worker thread failed to initialize");
            }
            Log.Add(Severity.Information, m_source, "Worker thread stopped");
        }

        /// <summary>
        /// Called when the output is starting to initialize the worker thread.  This should do any initialization required to create any files or write any headers.
        /// </summary>
        /// <returns>True if successful.</returns>
        protected abstract bool OnWorkerThreadStart();

        /// <summary>
        /// Called when the output is starting to close down the worker thread.  This should flush any I/O and clean up any files.
        /// </summary>
        protected abstract void OnWorkerThreadStop();

        /// <summary>
        /// Called when channel data has been added to any of the <see cref="BufferedTelemetryOutputChannel"/> instances per <see cref="IBufferedTelemetryOutputChannel"/> that must be written to the output.
        /// </summary>
        protected abstract void OnWorkerThreadAddChannelData();

        /// <summary>
        /// Called when no other events have been signalled; should be used for deferred work.
        /// </summary>
        protected abstract void OnWorkerThreadTimeout();

        /// <summary>
        /// Called when the worker thread has seen an event raised and the event must be logged to the output.
        /// </summary>
        /// <param name="telemetryEvent">The event.</param>
        protected abstract void OnWorkerThreadAddEvent(ITelemetryEvent telemetryEvent);

        /// <summary>
        /// The worker thread has seen an event that indicates the vehicle has passed the lap line and the event must be logged to the output.
        /// </summary>
        /// <param name="endOfLapEvent">The event.</param>
        protected abstract void OnWorkerThreadAddEndOfLapEvent(IEndOfLapEvent endOfLapEvent);

        /// <summary>
        /// Called when the outing number has changed per <see cref="TelemetryOutput.OnOutingNumberChanged"/>.
        /// </summary>
        protected abstract void OnWorkerThreadOutingNumberChanged();

        /// <summary>
        /// Called when the session properties have been changed by the user.
        /// </summary>
        /// <param name="properties">The updated properties.</param>
        protected abstract void OnWorkerThreadUpdateProperties(Dictionary<string, string> properties);

        /// <summary>
        /// Called by buffered event channels when they have data and they want to defer the work to the worker thread.
        /// </summary>
        public void SignalChannelData()
        {
            // Auto-reset, so any number of calls before the worker wakes cause only one
            // OnWorkerThreadAddChannelData call.
            m_channelDataEvent.Set();
        }
    }
}
