/*
 * Hands out new thread-pool timers behind ITimer, each calling back at a fixed interval until
 * stopped or disposed.
 */
using System;
using System.Threading;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class TimerFactoryWrapper : ITimerFactory
    {
        public ITimer Create() => new TimerWrapper();

        /// <summary>
        /// A thread-pool timer that calls back every interval until it is stopped.
        /// </summary>
        private sealed class TimerWrapper : ITimer
        {
            private Timer m_timer;

            public void Start(TimeSpan interval, Action callback)
            {
                // Stopping first makes a second Start replace the old timer instead of leaving two
                // running.
                Stop();
                // Due time and period are both the interval, so the first callback comes one
                // interval after Start.
                m_timer = new Timer(_ => callback(), null, interval, interval);
            }

            public void Stop()
            {
                m_timer?.Dispose();
                m_timer = null;
            }

            public void Dispose() => Stop();
        }
    }
}
