namespace CYSANIX.Sockets.Value
{
    /// <summary>
    /// A connection as the server lists it: its id and remote address.
    /// </summary>
    public class SocketValue
    {
        public nint SocketID { get; internal set; }

        public string RemoteIP { get; internal set; }

        public int RemotePort { get; internal set; }
    }
}
