using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalreNor.Model.Backgrouds;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalreNor.Tests
{
    public class BackgroundSchedulerTests
    {
        /// <summary>
        /// Records each run with the first-launch flag as it was during the run, since the context
        /// object itself may change afterwards.
        /// </summary>
        private class RecordingJob : IBackgroundService
        {
            public readonly ConcurrentQueue<(DateTime At, IExecutionContext Context, bool FirstLaunch)> Runs = new ConcurrentQueue<(DateTime, IExecutionContext, bool)>();
            public DateTime? FirstDueUtc;
            public IExecutionContext AskedContext;
            public int FailingNextCalls;
            /// <summary>
            /// Hours from now to each due time after the first launch; a negative value puts it in
            /// the past.
            /// </summary>
            public double NextDueHours = 1;

            public Task ExecuteAsync(IExecutionContext context, CancellationToken cancellationToken)
            {
                Runs.Enqueue((DateTime.UtcNow, context, context.IsFirstLaunch));
                return Task.CompletedTask;
            }

            public Task<DateTime?> GetNextExecutionDateTimeUtc(IExecutionContext context, CancellationToken cancellationToken)
            {
                AskedContext = context;
                // Post-decrement: a value of 1 makes only the first call throw; the counter then
                // goes below zero, which still counts as not failing.
                if (FailingNextCalls-- > 0) throw new InvalidOperationException("not ready");
                if (context.IsFirstLaunch)
                    return Task.FromResult<DateTime?>(FirstDueUtc = DateTime.UtcNow.AddMilliseconds(1500));
                return Task.FromResult<DateTime?>(DateTime.UtcNow.AddHours(NextDueHours));
            }
        }

        private class OtherJob : RecordingJob { }

        private static BackgroundScheduler Scheduler(params IBackgroundService[] jobs)
            => new BackgroundScheduler(jobs, NullLogger<BackgroundScheduler>.Instance);

        [Fact]
        public async Task Scheduler_RunsEachJobWhenDue_AndSharesOneContextPerJobType()
        {
            var first = new RecordingJob();
            var second = new RecordingJob();
            var other = new OtherJob();
            var scheduler = Scheduler(first, second, other);

            await scheduler.StartAsync(CancellationToken.None);
            // Waits for either job of the shared type and for exactly one run of the other type.
            TestHelpers.WaitUntil(() => first.Runs.Count + second.Runs.Count > 0 && other.Runs.Count == 1);
            await scheduler.StopAsync(CancellationToken.None);

            // Two jobs of the same type must be asked with one context, and a job of another type
            // with its own.
            Assert.Same(first.AskedContext, second.AskedContext);
            Assert.NotSame(first.AskedContext, other.AskedContext);
            Assert.True(other.Runs.TryPeek(out var run));
            // The run must fall within 1 s of its due time, which was 1.5 s after it was asked.
            Assert.True(Math.Abs((run.At - other.FirstDueUtc.Value).TotalSeconds) <= 1, "ran outside its due window");
            Assert.True(run.FirstLaunch);
            // During the run the context was a first launch; afterwards the same context must no
            // longer say so.
            Assert.False(run.Context.IsFirstLaunch);
        }

        [Fact]
        public async Task Scheduler_StartTwice_Throws_AndStopWithoutStart_Throws()
        {
            var scheduler = Scheduler(new RecordingJob());
            // Stop before any Start is expected to throw, as is a second Start.
            await Assert.ThrowsAsync<InvalidOperationException>(() => scheduler.StopAsync(CancellationToken.None));
            await scheduler.StartAsync(CancellationToken.None);
            await Assert.ThrowsAsync<InvalidOperationException>(() => scheduler.StartAsync(CancellationToken.None));
            await scheduler.StopAsync(CancellationToken.None);
        }

        [Fact]
        public async Task Scheduler_RetriesAJobAfterAFailureOutsideItsRun()
        {
            var job = new RecordingJob { FailingNextCalls = 1 };
            var scheduler = Scheduler(job);
            var started = DateTime.UtcNow;

            await scheduler.StartAsync(CancellationToken.None);
            // 40 s covers the pause of at least 30 s asserted below plus the 1.5 s first delay.
            TestHelpers.WaitUntil(() => job.Runs.Count == 1, 40000);
            await scheduler.StopAsync(CancellationToken.None);

            Assert.True((DateTime.UtcNow - started).TotalSeconds >= 30, "the retry did not wait its pause");
        }

        [Fact]
        public async Task Scheduler_RunsAJobWhoseNextTimeHasJustPassed_AtOnce()
        {
            // Half a second ago, as after a run that took longer than the job's period.
            var job = new RecordingJob { NextDueHours = -0.5 / 3600 };
            var scheduler = Scheduler(job);

            await scheduler.StartAsync(CancellationToken.None);
            // The first run comes about 1.5 s after start; the next due time is then already 0.5 s
            // past, so a second run must follow at once, well inside 5 s.
            TestHelpers.WaitUntil(() => job.Runs.Count >= 2, 5000);
            await scheduler.StopAsync(CancellationToken.None);
        }
    }
}
