// Stand-in for the TinyFactory package (not served by NuGet): the two contracts FirstLoaderExecuter runs.
using System.Threading;
using System.Threading.Tasks;

namespace TinyFactory.Background
{
    /// <summary>A handler run once when the program starts.</summary>
    public interface IFirstLoaderHandler
    {
        void Execute();
    }

    /// <summary>A service started once when the program starts and stopped with it.</summary>
    public interface IHostedService
    {
        Task StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }
}
