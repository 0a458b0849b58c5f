using System;
using System.Threading;
using System.Threading.Tasks;
using JalreNor.Model.Backgrouds;

namespace JalreNor.Model.Buckups
{
    /// <summary>
    /// Background job that makes the backup of the period, when it is missing, and removes the
    /// archives past the retention. It runs at start and then every hour.
    /// </summary>
    public class BackupBackgroundService : IBackgroundService
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(1);

        private readonly IBackupService _backupService;

        public BackupBackgroundService(IBackupService backupService)
        {
            _backupService = backupService;
        }

        public Task ExecuteAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            _backupService.CreateBackup();
            _backupService.CleanWithRetention();
            return Task.CompletedTask;
        }

        public Task<DateTime?> GetNextExecutionDateTimeUtc(IExecutionContext context, CancellationToken cancellationToken)
        {
            var next = context.IsFirstLaunch ? DateTime.UtcNow.AddSeconds(1) : DateTime.UtcNow.Add(CheckInterval);
            return Task.FromResult<DateTime?>(next);
        }
    }
}
