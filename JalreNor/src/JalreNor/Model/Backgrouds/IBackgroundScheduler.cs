using System.Threading;
using System.Threading.Tasks;

namespace JalreNor.Model.Backgrouds
{
    /// <summary>
    /// Runs every registered background service on its own schedule until stopped.
    /// </summary>
    public interface IBackgroundScheduler
    {
        Task StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }
}
