namespace EVBEBEX.Protocols
{
    /// <summary>
    /// Protocol spoken by a receiver or a sender.
    /// </summary>
    public enum ProtocolType
    {
        None,
        Surgard,
        CerberIP,
        Almaz711,
        OkoUkr,
        Kondor,
        DCSp6
    }

    public enum ConnectionType
    {
        TcpServer,
        TcpClient,
        COM
    }

    public enum ServerStatus
    {
        Stop,
        Listen,
        Error
    }

    public enum ClientStatus
    {
        Disconnect,
        Connection,
        Connect
    }

    public enum ComStatus
    {
        Disconnect,
        Connect,
        Error,
        Timeout
    }

    public enum DataStreamType
    {
        Read,
        Write
    }

    /// <summary>
    /// Command a panel answered.
    /// </summary>
    public enum AnswerType
    {
        None,
        CommandArm,
        CommandDisarm,
        CommandOutOn,
        CommandOutOff
    }

    public static class PacketDefinitions
    {
        /// <summary>
        /// Kind of a relay packet, from its first characters.
        /// </summary>
        public enum PacketKind
        {
            None,
            Reqest,
            Main,
            Answer
        }
    }

    /// <summary>
    /// One delegate serves both ReceiveData and ReceiveDataDouble, so a handler learns whether an
    /// event is new only from the event it is subscribed to.
    /// </summary>
    public delegate void ReceiveEventHadler(object sender, ItemMainPacket packet);

    public delegate void CommandStatusHadler(object sender, ItemAnswerPacket answer);

    public delegate void ServerStatusHandler(object sender, ServerStatus status);

    /// <summary>
    /// The socket id has the same type as the IntPtr keys in SessionManager, so it can be used to
    /// look up sessions directly.
    /// </summary>
    public delegate void ConnectionStatusHandler(object sender, nint socket_id);

    public delegate void ClientStatusHandler(object sender, ClientStatus status);

    public delegate void SendStatusHadler(object sender, ItemMainPacket packet);

    public delegate void ComStatusHandler(object sender, ComStatus status);
}
