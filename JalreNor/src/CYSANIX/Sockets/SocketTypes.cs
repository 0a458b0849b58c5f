using System.Net.Sockets;
using ByteBuffers;
using CYSANIX.Sockets.Value;

namespace CYSANIX.Sockets
{
    /// <summary>
    /// Listener state reported by the TCP and UDP servers.
    /// </summary>
    public enum ServerStatus
    {
        Start,
        Stop
    }

    public delegate void ServerStatusHandler(object sender, ServerStatus status);

    public enum ServerErrorType
    {
        Other,
        InitServerError,
        StartListenError,
        WasListening,
        SecurityError,
        AcceptError,
        ReceiveDataError,
        SendDataError,
        CloseConnection,
        EmptyClientError
    }

    public enum ClientErrorType
    {
        InitSocketError,
        ConnectSocketError,
        ServerIsNotAvailable,
        SocketIsConnected,
        SoccketIsNotConnected,
        SendDataError,
        ReceiveDataError,
        CloseConnection
    }

    /// <summary>
    /// A client connected to the TCP server: its socket, read buffer and the bytes gathered so far.
    /// </summary>
    internal class ClientSession : SocketValue
    {
        public Socket Socket { get; set; }

        public byte[] Buffer { get; set; }

        public ReceiveBuffer ReceiveBuffer { get; } = new ReceiveBuffer();
    }
}
