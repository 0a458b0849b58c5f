using System;
using System.Net;
using System.Text;

namespace CYSANIX.Sockets.Arguments
{
    /// <summary>
    /// Only one of ClientID and RemoteEndPoint is filled, depending on the constructor used. The
    /// other keeps its default: zero for ClientID, null for RemoteEndPoint.
    /// </summary>
    public class ReceiveServerArgs : EventArgs
    {
        public nint ClientID { get; }
        public EndPoint RemoteEndPoint { get; }
        public byte[] MessageBytes { get; }
        /// <summary>
        /// The text is decoded again on every read, using the encoding given at construction. A
        /// null MessageBytes makes this getter throw.
        /// </summary>
        public string MessageString => MessageEncoding.GetString(MessageBytes);
        private Encoding MessageEncoding { get; }

        internal ReceiveServerArgs(nint clientId, byte[] value, Encoding encoding)
        {
            ClientID = clientId;
            MessageBytes = value;
            MessageEncoding = encoding;
        }

        internal ReceiveServerArgs(EndPoint remote, byte[] value, Encoding encoding)
        {
            RemoteEndPoint = remote;
            MessageBytes = value;
            MessageEncoding = encoding;
        }
    }

    /// <summary>
    /// As with ReceiveServerArgs, the constructor decides whether ClientID or RemoteEndPoint is
    /// set. The other stays zero or null.
    /// </summary>
    public class SendServerArgs : EventArgs
    {
        public nint ClientID { get; }
        public EndPoint RemoteEndPoint { get; }
        public int TotalBytes { get; }

        internal SendServerArgs(nint clientId, int size)
        {
            ClientID = clientId;
            TotalBytes = size;
        }

        internal SendServerArgs(EndPoint remote, int size)
        {
            RemoteEndPoint = remote;
            TotalBytes = size;
        }
    }

    public class ClientConnectionArgs : EventArgs
    {
        public nint ClientID { get; }
        public string RemoteIP { get; }
        public int RemotePort { get; }

        internal ClientConnectionArgs(nint clientId, string remoteIp, int remotePort)
        {
            ClientID = clientId;
            RemoteIP = remoteIp;
            RemotePort = remotePort;
        }
    }
}
