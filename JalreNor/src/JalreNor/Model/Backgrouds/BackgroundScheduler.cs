/*
 * Runs every registered background service on its own loop until a shared cancellation token
 * fires, and restarts any loop that throws after a cooldown. StartAsync starts one main task,
 * which starts one task per service and waits for all of them; StopAsync cancels them. Each
 * service's timing lives in a JobExecutionContext that the scheduler passes back to it. The
 * scheduler asks the service for its next run time, sleeps until then, and runs the service only
 * if the clock lands within one second of that time. StartAsync must come before StopAsync, and
 * after a stop it can be called again.
 */
using JalreNor.Model.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreNor.Model.Backgrouds
{
    public class BackgroundScheduler : IBackgroundScheduler
    {
        /// <summary>
        /// Tolerance on both sides of the requested time: a due time 0.4 s ahead or 0.8 s behind
        /// the clock still counts as due.
        /// </summary>
        private static readonly TimeSpan _isFirstLaunchInterval = TimeSpan.FromSeconds(1);
        private readonly IEnumerable<IBackgroundService> _backgrounds;
        private readonly ILogger<BackgroundScheduler> _logger;

        /// <summary>
        /// Both fields are set only between StartAsync and StopAsync; null means the scheduler is
        /// stopped.
        /// </summary>
        private Task _mainProcessLoop;
        private CancellationTokenSource _linkedCancellationTokenSource;

        public BackgroundScheduler(IEnumerable<IBackgroundService> backgroundServices, ILogger<BackgroundScheduler> logger)
        {
            _backgrounds = backgroundServices;
            _logger = logger;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // run only one main loop in scheduler
            if (_mainProcessLoop != null)
                throw new InvalidOperationException("Background scheduler is already started.");

            // set main loop 
            _linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // Unwrap makes the stored task track the whole async loop rather than only its
            // synchronous start.
            _mainProcessLoop = Task.Factory.StartNew(
                RunMainLoopAsync,
                _linkedCancellationTokenSource.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Current)
                .Unwrap();

            // A cancelled loop, or one that ended with OperationCanceledException, is not logged;
            // only other faults reach LogCritical.
            _mainProcessLoop.ContinueWith(t =>
            {
                var exception = t.Exception?.InnerException;
                if (!t.IsFaulted || exception == null || exception is OperationCanceledException)
                    return;

                _logger.LogCritical(exception, exception.Message, Array.Empty<object>());
            }, cancellationToken);

            // A loop that has already finished is handed back so the caller sees its result;
            // otherwise the caller is not made to wait for the long-running loop.
            if (_mainProcessLoop.IsCompleted)
                return _mainProcessLoop;

            return Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            if (_mainProcessLoop == null)
                throw new InvalidOperationException("Background scheduler is not started.");

            try
            {
                // send stop signal and wait done
                _linkedCancellationTokenSource.Cancel();

                // The wait ends when the loop finishes or when the caller's token cancels the
                // infinite delay; WhenAny does not throw in either case, so a slow loop is left
                // running.
                await Task.WhenAny(_mainProcessLoop, Task.Delay(Timeout.Infinite, cancellationToken));
            }
            finally
            {
                _linkedCancellationTokenSource.Dispose();
                // Clearing both fields lets StartAsync run again, even if the wait above was cut
                // short.
                _mainProcessLoop = null;
                _linkedCancellationTokenSource = null;
            }
        }

        private async Task RunMainLoopAsync()
        {
            await ExecuteAllServicesAsync(_linkedCancellationTokenSource.Token);
        }

        private async Task ExecuteAllServicesAsync(CancellationToken token)
        {
            // Services of the same concrete type share one context, so their schedule data and
            // IsInProgress flag are the same object.
            var backgroundContextMap = new Dictionary<Type, JobExecutionContext>();
            var processes = new List<Task>(_backgrounds.Count());

            // run many background services in main loop
            foreach (var background in _backgrounds)
            {
                var type = background.GetType();
                JobExecutionContext processContext;
                if (!backgroundContextMap.TryGetValue(type, out processContext))
                {
                    processContext = new JobExecutionContext();
                    backgroundContextMap.AddOrUpdate(type, processContext);
                }
                var process = Task.Factory
                    .StartNew(async () => await ExecuteWithRetryAsync(background, processContext, token),
                    token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Current)
                    .Unwrap();

                processes.Add(process);
            }

            // wait all done 
            await Task.WhenAll(processes);
        }

        /// <summary>
        /// Wraps one service's schedule loop. If ExecuteServiceAsync returns normally without the
        /// token being cancelled, the loop simply calls it again with the same context.
        /// </summary>
        private async Task ExecuteWithRetryAsync(IBackgroundService background, JobExecutionContext context, CancellationToken token)
        {
            // Anything escaping ExecuteServiceAsync, such as a failing GetNextExecutionDateTimeUtc,
            // is logged here. The job restarts after a 30-second pause until the token is
            // cancelled; the delay cancelled by a stop ends the job quietly.
            while (!token.IsCancellationRequested)
            {
                Exception exception;
                try
                {
                    await ExecuteServiceAsync(background, context, token);

                    exception = null;
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception err)
                {
                    exception = err;
                }

                // got exception, but keep going, because background service has schedule
                if (exception != null)
                {
                    _logger.LogCritical(exception, $"[ERROR] {nameof(ExecuteWithRetryAsync)} ({background.GetType().Name}): {exception.Message}", Array.Empty<object>());

                    // cooldown before next try
                    await Task.Delay(TimeSpan.FromSeconds(30), token);
                }
            }
        }

        /// <summary>
        /// Each pass reads the stored next time, runs the service if that time is due, and then
        /// asks for a new time in the finally block. On the first pass no time is stored yet, so
        /// `continue` skips the run and the sleep but still runs the finally block. The second pass
        /// then checks the time the service just returned.
        /// </summary>
        private async Task ExecuteServiceAsync(IBackgroundService background, JobExecutionContext processContext, CancellationToken token)
        {
            var type = background.GetType();

            while (!token.IsCancellationRequested)
            {
                // invoke process and glob error
                try
                {
                    var nextExecution = processContext.NextExecutionDateTimeUtc;
                    if (!nextExecution.HasValue)
                        continue;

                    // re-invoke or not 
                    if (DateTimeUtcHasTimeSpecInterval(nextExecution.Value, DateTime.UtcNow, _isFirstLaunchInterval))
                    {
                        _logger.LogDebug($"[INFO] {nameof(ExecuteServiceAsync)} Start {type.Name}", Array.Empty<object>());

                        // The flag stays true during ExecuteAsync, and the finally block clears it
                        // whether the run succeeds, throws or is cancelled.
                        processContext.IsInProgress = true;

                        await background.ExecuteAsync(processContext, token);

                        _logger.LogDebug($"[INFO] {nameof(ExecuteServiceAsync)} End {type.Name}", Array.Empty<object>());

                        // Set only after ExecuteAsync returns without an exception, so
                        // IsFirstLaunch stays true until one run has succeeded.
                        processContext.LastExecutionDateTimeUtc = DateTime.UtcNow;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Any OperationCanceledException ends this loop, even one not caused by this
                    // token. The finally block still asks for a next time with the token, and an
                    // exception thrown there goes to the retry loop.
                    break;
                }
                catch (Exception err)
                {
                    _logger.LogCritical(err, $"[ERROR] {nameof(ExecuteServiceAsync)} ({type.Name}): {err.Message}", Array.Empty<object>());
                }
                finally
                {
                    // send flag it's done
                    processContext.IsInProgress = false;

                    // ask background service calc when will be fired
                    processContext.NextExecutionDateTimeUtc = await background.GetNextExecutionDateTimeUtc(processContext, token);
                }

                // Sleep until the time the job asked for; a time already past gives no wait, so the
                // next pass runs a job that is due. A cancelled token ends the wait with
                // OperationCanceledException, which propagates to the retry loop.
                var dt = processContext.NextExecutionDateTimeUtc - DateTime.UtcNow;
                // Example: a next time of 3 s ago gives −3 s, which becomes zero. The next pass
                // then compares that time with the clock, and the run is skipped because it is
                // more than one second late.
                if (dt < TimeSpan.Zero)
                    dt = TimeSpan.Zero;
                await Task.Delay(dt.Value, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// True when the two times are at most interval apart in either direction. For example,
        /// source 10:00:00.5 against now 10:00:01.2 gives 0.7 s, which is at most 1 s.
        /// </summary>
        private static bool DateTimeUtcHasTimeSpecInterval(DateTime source, DateTime utcNow, TimeSpan interval)
        {
            var ts = (source - utcNow).Duration();
            return Math.Abs(ts.TotalSeconds) <= interval.TotalSeconds;
        }

        /// <summary>
        /// Per-type state handed to the service on every call and kept across its runs and
        /// restarts.
        /// </summary>
        private class JobExecutionContext : IExecutionContext
        {
            private readonly Dictionary<string, object> _data;
            private bool _isInProgress;

            public Dictionary<string, object> Data => _data;

            public bool IsInProgress
            {
                get => _isInProgress;
                set => _isInProgress = value;
            }

            public DateTime? LastExecutionDateTimeUtc
            {
                // Both times are kept in Data under their property names, so a service can read
                // them there too. A missing key reads as null.
                get => Data.TryGetValue(nameof(LastExecutionDateTimeUtc), out var val) ? (DateTime?)val : null;
                set => Data.AddOrUpdate(nameof(LastExecutionDateTimeUtc), value);
            }

            public DateTime? NextExecutionDateTimeUtc
            {
                get => Data.TryGetValue(nameof(NextExecutionDateTimeUtc), out var val) ? (DateTime?)val : null;
                set => Data.AddOrUpdate(nameof(NextExecutionDateTimeUtc), value);
            }

            /// <summary>
            /// True until a run has finished without throwing.
            /// </summary>
            public bool IsFirstLaunch => LastExecutionDateTimeUtc.HasValue == false;

            public JobExecutionContext()
            {
                _data = new Dictionary<string, object>();
            }
        }
    }
}
