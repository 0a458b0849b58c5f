using System.Threading;
using System.Threading.Tasks;

namespace EVBEBEX.Service1c.Client
{
    /// <summary>
    /// Client of the 1C HTTP service that hands out the processed accounts.
    /// </summary>
    public interface IService1cClient
    {
        Task<LoadDataResponse> LoadData(CancellationToken cancellationToken = default);
    }
}
