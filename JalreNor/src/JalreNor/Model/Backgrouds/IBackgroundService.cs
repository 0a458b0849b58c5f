using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalreNor.Model.Backgrouds
{
    /// <summary>
    /// A job of the background scheduler: it runs when due and tells when it is due next.
    /// </summary>
    public interface IBackgroundService
    {
        Task ExecuteAsync(IExecutionContext context, CancellationToken cancellationToken);

        Task<DateTime?> GetNextExecutionDateTimeUtc(IExecutionContext context, CancellationToken cancellationToken);
    }
}
