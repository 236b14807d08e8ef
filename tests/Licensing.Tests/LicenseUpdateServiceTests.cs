/*
 * Runs LicenseUpdateService against a fake machine that supplies timers, network and session
 * events and update helpers, so that retries and schedules can be driven by hand. Each helper run
 * takes the next queued result, and the tests fire timer callbacks, network changes and the end of
 * the session themselves. The service is expected to retry a failed run on the 60-minute timer, to
 * switch to the 1440-minute daily timer after a success, to retry at once when the network changes
 * after a connection error, and to complete its session task when the session ends or the token is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing;
using Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.SubscriptionService;
using Xunit;

namespace Licensing.Tests
{
    public class LicenseUpdateServiceTests
    {
        sealed class Logger : ILicenseUpdateLogger
        {
            public void LogDebug(string source, string message) { }
            public void LogInformation(string source, string message) { }
            public void LogWarning(string source, string message) { }
            public void LogError(string source, string message) { }
        }

        sealed class Timer : ITimer
        {
            /// <summary>
            /// Start records both values, so tests can find a timer by its interval and fire
            /// Callback themselves.
            /// </summary>
            public TimeSpan Interval;
            public Action Callback;
            public bool Stopped;
            public void Start(TimeSpan interval, Action callback) { Interval = interval; Callback = callback; }
            /// <summary>
            /// Stop only marks the timer; stopped timers stay in Timers.
            /// </summary>
            public void Stop() => Stopped = true;
            public void Dispose() { }
        }

        sealed class Machine : ITimerFactory, INetworkChecker, ISessionEventsProvider, IAutomaticLicenseUpdateHelperFactory
        {
            public readonly List<Timer> Timers = new List<Timer>();
            /// <summary>
            /// One entry per expected run, dequeued in order; a run with the queue empty throws.
            /// </summary>
            public readonly Queue<Func<bool>> Results = new Queue<Func<bool>>();
            /// <summary>
            /// Plain delegate fields, so tests can invoke them directly and check that they are
            /// null once every handler is unsubscribed.
            /// </summary>
            public EventHandler NetworkChanged;
            public EventHandler SessionEnded;
            public int Runs;

            public ITimer Create()
            {
                var timer = new Timer();
                Timers.Add(timer);
                return timer;
            }

            /// <summary>
            /// Each call creates a new helper that shares this machine's queue and run count.
            /// </summary>
            IAutomaticLicenseUpdateHelper IAutomaticLicenseUpdateHelperFactory.Create() => new Helper(this);

            public bool IsConnectedToInternet() => true;
            public void SubscribeNetworkChange(EventHandler handler) => NetworkChanged += handler;
            public void UnsubscribeNetworkChange(EventHandler handler) => NetworkChanged -= handler;
            public void SubscribeSessionEnded(EventHandler handler) => SessionEnded += handler;
            public void UnsubscribeSessionEnded(EventHandler handler) => SessionEnded -= handler;

            /// <summary>
            /// Returns the single live timer with that interval, or null; two live ones with the
            /// same interval would throw.
            /// </summary>
            public Timer Running(int minutes) => Timers.SingleOrDefault(timer => !timer.Stopped && timer.Interval == TimeSpan.FromMinutes(minutes));

            sealed class Helper : IAutomaticLicenseUpdateHelper
            {
                readonly Machine m_machine;
                public Helper(Machine machine) { m_machine = machine; }
                public event EventHandler<LogMessageEventArgs> LogMessage;
                public event EventHandler<ErrorMessageEventArgs> ErrorMessage;
                public Task<bool> UpdateLicenses(CancellationToken cancellationToken = default)
                {
                    m_machine.Runs++;
                    // The delegate runs before Task.FromResult, so a throwing entry surfaces as an
                    // exception from UpdateLicenses itself rather than as a faulted task.
                    return Task.FromResult(m_machine.Results.Dequeue()());
                }
                public void Dispose() { }
            }
        }

        static LicenseUpdateService Periodic(Machine machine) =>
            new LicenseUpdateService(new Logger(), machine, machine, machine, machine, 60, 1440);

        [Fact]
        public async Task SingleRunFindsNoUpdateAgainstTheRefusingLicenceRuntime()
        {
            var logger = new Logger();
            var upload = new C2VUploadService(new SubscriptionServiceClientFactory(new HttpClientFactory(logger), logger), logger);

            // With zero intervals and the library's own collaborators, the single run finds no
            // update and the session task completes with true.
            using (var service = new LicenseUpdateService(0, 0, upload))
            {
                Assert.True(await service.StartLicenseUpdateProcess());
            }
        }

        [Fact]
        public async Task PeriodicRunRetriesAfterAFailureThenChecksDailyUntilTheSessionEnds()
        {
            var machine = new Machine();
            machine.Results.Enqueue(() => false);
            machine.Results.Enqueue(() => true);
            var service = Periodic(machine);

            // The first run happens during this call; its false result starts the retry timer and
            // keeps the session open.
            var session = service.StartLicenseUpdateProcess();

            Assert.False(session.IsCompleted);
            var retry = machine.Running(60);
            Assert.NotNull(retry);

            // Firing the retry by hand runs the helper again; its true result stops the retry and
            // starts the daily check.
            retry.Callback();

            Assert.Equal(2, machine.Runs);
            Assert.True(retry.Stopped);
            Assert.NotNull(machine.Running(1440));

            // Ending the session completes the session task with the last result, true, and stops
            // every timer.
            machine.SessionEnded(this, EventArgs.Empty);

            Assert.True(await session);
            Assert.All(machine.Timers, timer => Assert.True(timer.Stopped));
            service.Dispose();
            // Dispose must unsubscribe both handlers, which leaves the delegate fields null.
            Assert.Null(machine.NetworkChanged);
            Assert.Null(machine.SessionEnded);
        }

        [Fact]
        public async Task ReconnectingRetriesAConnectionFailureAtOnce()
        {
            var machine = new Machine();
            // The HttpRequestException counts as a connection failure, which makes a network
            // change retry at once.
            machine.Results.Enqueue(() => throw new HttpRequestException("offline"));
            machine.Results.Enqueue(() => true);
            var service = Periodic(machine);
            var session = service.StartLicenseUpdateProcess();
            Assert.NotNull(machine.Running(60));

            machine.NetworkChanged(this, EventArgs.Empty);

            // The retry after a network change runs asynchronously, so the test polls up to 100
            // times at 20 ms, about two seconds, for the daily timer to appear.
            for (int i = 0; i < 100 && machine.Running(1440) == null; i++)
            {
                await Task.Delay(20);
            }
            Assert.Equal(2, machine.Runs);
            Assert.NotNull(machine.Running(1440));
            Assert.Null(machine.Running(60));
            service.Dispose();
        }

        [Fact]
        public async Task CancellationEndsTheSessionWithTheLastResult()
        {
            var machine = new Machine();
            machine.Results.Enqueue(() => true);
            using (var cancellation = new CancellationTokenSource())
            {
                var service = new LicenseUpdateService(new Logger(), machine, machine, machine, machine, 60, 1440, cancellation.Token);
                var session = service.StartLicenseUpdateProcess();
                Assert.False(session.IsCompleted);

                // Cancelling the token given to the constructor ends the session with the only
                // result so far, true.
                cancellation.Cancel();

                Assert.True(await session);
                service.Dispose();
            }
        }
    }
}
