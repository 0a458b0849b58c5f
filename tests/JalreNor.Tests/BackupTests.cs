using System;
using System.IO;
using System.Threading;
using JalreNor.Model.Buckups;
using Xunit;

namespace JalreNor.Tests
{
    public class BackupTests
    {
        private static BackupOptions Options(BackupPeriod period, int retainDays)
        {
            var source = TestHelpers.NewTempDirectory();
            File.WriteAllText(Path.Combine(source, "app.db"), "data");
            return new BackupOptions { Period = period, SourcePath = source, OutputPath = TestHelpers.NewTempDirectory(), RetainDaysTimeLimit = retainDays };
        }

        [Fact]
        public void BackupJob_MakesOneArchivePerPeriod_AndDropsArchivesPastRetention()
        {
            var options = Options(BackupPeriod.EveryDay, 7);
            var old = Path.Combine(options.OutputPath, "jalreNorBackup.old.zip");
            File.WriteAllText(old, "");
            // Eight days old against a seven-day limit, so the run has to remove it.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-8));
            var job = new BackupBackgroundService(new BackupService(options));

            job.ExecuteAsync(null, CancellationToken.None).Wait();
            // The second run starts more than a second after the first, yet within the same day it
            // must still leave only one archive.
            Thread.Sleep(1100);
            job.ExecuteAsync(null, CancellationToken.None).Wait();

            var archives = Directory.GetFiles(options.OutputPath, "*.zip");
            Assert.Single(archives);
            Assert.NotEqual(old, archives[0]);
            // The temp working folder must be gone once the run ends.
            Assert.False(Directory.Exists(Path.Combine(options.OutputPath, "temp")));
        }

        [Theory]
        [InlineData(BackupPeriod.EveryDay, 1, true)]
        [InlineData(BackupPeriod.EveryWeek, 0, false)]
        [InlineData(BackupPeriod.EveryMonth, 0, false)]
        public void CreateBackup_DependsOnTheLastArchiveAndThePeriodStart(BackupPeriod period, int daysBeforePeriodStart, bool expectNew)
        {
            var options = Options(period, 3650);
            var today = DateTime.Today;
            // Monday starts the week: Sunday (0) steps back 6 days and Monday (1) steps back 0. A
            // month starts on day 1, which is today minus (Day - 1).
            var periodStart = period == BackupPeriod.EveryDay ? today
                : period == BackupPeriod.EveryWeek ? today.AddDays(-(((int)today.DayOfWeek + 6) % 7))
                : today.AddDays(1 - today.Day);
            var last = Path.Combine(options.OutputPath, "jalreNorBackup.last.zip");
            File.WriteAllText(last, "");
            // One minute past midnight, daysBeforePeriodStart days before the period start. For
            // EveryDay with 1 that is yesterday 00:01, before today's period, so a new archive is
            // due. With 0 the archive falls inside the current period and none is made.
            File.SetLastWriteTime(last, periodStart.AddDays(-daysBeforePeriodStart).AddMinutes(1));

            new BackupService(options).CreateBackup();

            Assert.Equal(expectNew ? 2 : 1, Directory.GetFiles(options.OutputPath, "*.zip").Length);
        }

        [Fact]
        public void CreateBackup_WithoutSource_Throws()
        {
            var options = new BackupOptions { Period = BackupPeriod.EveryDay, SourcePath = "/nonexistent/jalrenor", OutputPath = TestHelpers.NewTempDirectory() };
            // A missing source must throw rather than produce an empty archive.
            Assert.Throws<DirectoryNotFoundException>(() => new BackupService(options).CreateBackup());
        }
    }
}
