using System;
using System.Collections.Generic;
using EasySocketNet.Arguments;
using EasySocketNet.Data;

namespace EasySocketNet
{
    /// <summary>
    /// 伺服器行為
    /// </summary>
    public interface ITcpServer
    {
        object Tag { get; set; }
        int Online { get; }
        ServerStatusType Status { get; }

        /// <summary>
        /// Raised after every Start, whether it succeeded or failed, and when Stop brings the
        /// status back to None.
        /// </summary>
        event EventHandler<ServerStatusArgs> OnChangeStatus;
        event EventHandler<ReceivedArgs> OnReceive;
        event EventHandler<ConnectionArgs> OnClientConnect;
        event EventHandler<ConnectionArgs> OnClientDisconnect;

        void Start(int port);
        void Stop();
        void Send(int clientId, byte[] value);
        void Kick(int clientId);
        /// <summary>
        /// Returns null for an id that is not connected.
        /// </summary>
        IClient GetClient(int clientId);
        IEnumerable<IClient> GetClients();
    }
}
