/*
 * Declares the client contract: a caller-owned Tag object, events for received data and status
 * changes, and methods to connect, send bytes and disconnect, with disposal through IDisposable.
 */
using System;
using EasySocketNet.Arguments;
using EasySocketNet.Data;

namespace EasySocketNet
{
    /// <summary>
    /// 客戶端行為
    /// </summary>
    /// <remarks>
    /// close流程
    /// 發出FIN
    /// 等待，所有傳輸完畢
    /// ACK，再發出FIN
    /// 收到ACK，流程結束
    /// </remarks>
    public interface ITcpClient : IDisposable
    {
        object Tag { get; set; }

        event EventHandler<ReceivedArgs> OnReceive;
        event EventHandler<ClientStatusArgs> OnChangeStatus;
        void Send(byte[] value);
        void Connect(string host, int port);

        void Disconnect();

    }
}
