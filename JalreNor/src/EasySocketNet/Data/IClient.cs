using System.Net;

namespace EasySocketNet.Data
{
    /// <summary>
    /// 伺服器端的客戶端連線
    /// </summary>
    public interface IClient
    {
        /// <summary>
        /// The id that Send, Kick and GetClient on the server take.
        /// </summary>
        int ClientId { get; }

        EndPoint RemoteEndPoint { get; }
    }
}
