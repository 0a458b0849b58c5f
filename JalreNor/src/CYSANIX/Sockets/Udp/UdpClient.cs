#region

using ByteBuffers;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CYSANIX.Sockets.Arguments;

#endregion

namespace CYSANIX.Sockets.Udp
{
    /// <summary>
    ///     Class is for starting UDP client and communication with server in any .NET application
    /// </summary>
    public class UdpClient
    {
        /// <summary>
        ///     Handler on connection is established
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        ///     Handler on the event when connection has died
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        ///     Handler on error on client side
        /// </summary>
        public event EventHandler<ErrorClientArgs> ClientErrors;

        /// <summary>
        ///     Handler on income message from server
        /// </summary>
        public event EventHandler<ReceiveClientArgs> ReceiveMessage;

        /// <summary>
        ///     Handler on sencing message to server
        /// </summary>
        public event EventHandler<SendClientArgs> SendMessage;

        /// <summary>
        ///     Tag property of UDP client
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        ///     The time out in millisecond for receiving data
        /// </summary>
        public int TimeoutReceive { get; internal set; }

        /// <summary>
        ///     The time out in millisecond for sending data
        /// </summary>
        public int TimeoutSend { get; internal set; }

        /// <summary>
        ///     Specific string encoding for sending and receiving string messages
        /// </summary>
        public Encoding StringEcncoding { get; internal set; }

        /// <summary>
        ///     Status of connection
        /// </summary>
        public bool ConnectedStatus { get; internal set; }

        private Socket udpClientSocket;

        /// <summary>
        ///     UDP client socket
        /// </summary>
        internal Socket GetSocket()
        {
            return udpClientSocket;
        }

        internal void SetSocket(Socket value)
        {
            udpClientSocket = value;
        }

        /// <summary>
        ///     The size of data buffer for sending and receiving data
        /// </summary>
        public int SizeBuffer { get; internal set; }

        private byte[] buffer;

        /// <summary>
        ///     Data buffer for receiving data
        /// </summary>
        internal byte[] GetBuffer()
        {
            return buffer;
        }

        internal void SetBuffer(byte[] value)
        {
            buffer = value;
        }

        private ReceiveBuffer receiveBuffer;

        internal ReceiveBuffer GetReceiveBuffer()
        {
            return receiveBuffer;
        }

        internal void SetReceiveBuffer(ReceiveBuffer value)
        {
            receiveBuffer = value;
        }

        internal EndPoint remoteEndPoint;
        private object threadlock = new object();

        /// <summary>
        ///     Constructor for the class
        /// </summary>
        public UdpClient()
        {
            StringEcncoding = Encoding.UTF8;
            SizeBuffer = 1024;
            SetBuffer(new byte[1024]);
            TimeoutReceive = 500;
            TimeoutSend = 500;
            SetReceiveBuffer(new ReceiveBuffer());
            threadlock = new object();
        }

        /// <summary>
        ///     Additional constructor with arguments for setting startup parameters
        /// </summary>
        /// <param name="encoding">Specific string encoding for sending and receiving string messages</param>
        /// <param name="buffre_size">The size of data buffer for sending and receiving data</param>
        /// <param name="receive_timeout">The time out in millisecond for receiving data</param>
        /// <param name="send_timeout">The time out in millisecond for sending data</param>
        public UdpClient(Encoding encoding, int buffre_size = 1024, int receive_timeout = 500, int send_timeout = 500)
        {
            threadlock = new object();
            StringEcncoding = encoding;
            TimeoutReceive = receive_timeout;
            TimeoutSend = send_timeout;
            SizeBuffer = buffre_size;
            SetBuffer(new byte[1024]);
            SetReceiveBuffer(new ReceiveBuffer());
        }

        #region Mandatory Events

        /// <summary>
        /// Every event is raised on a thread-pool task. Handlers run asynchronously, possibly
        /// concurrently and in no guaranteed order relative to each other, and exceptions thrown by
        /// handlers are not seen by the caller.
        /// </summary>
        internal void RaiseClientError(ClientErrorType errortype, string statustext)
        {
            Task.Factory.StartNew(() =>
            {
                ClientErrors?.Invoke(this, new ErrorClientArgs(errortype, statustext));
            });
        }

        internal void OnDataReceived(byte[] data)
        {
            // data is the array returned by the receive buffer, passed as is, together with the
            // current string encoding.
            Task.Factory.StartNew(() => { ReceiveMessage?.Invoke(this, new ReceiveClientArgs(data, StringEcncoding)); });
        }

        internal void OnDataSent(int sendbytes)
        {
            Task.Factory.StartNew(() => { SendMessage?.Invoke(this, new SendClientArgs(sendbytes)); });
        }

        internal void RaiseConnected()
        {
            Task.Factory.StartNew(() => { Connected?.Invoke(this, EventArgs.Empty); });
        }

        internal void RaiseDisconnected()
        {
            Task.Factory.StartNew(() => { Disconnected?.Invoke(this, EventArgs.Empty); });
        }

        #endregion

        #region User Methods

        /// <summary>
        ///     Establish UDP client and start listenting on the specific server IP endpoint
        /// </summary>
        /// <param name="server_host">Specific server host to listening on for receiving data</param>
        /// <param name="server_port">Specific server port to listening on for receiving data</param>
        /// <remarks>Udp protocol by default</remarks>
        public void Connect(string server_host, int server_port)
        {
            // The lock only serializes Connect calls. Send, Disconnect and the receive callback do
            // not take it.
            lock (threadlock)
            {
                if (!ConnectedStatus)
                {
                    try
                    {
                        // A socket left over from an earlier attempt is released before a new one
                        // is created.
                        if (GetSocket() != null)
                        {
                            GetSocket().Dispose();
                            SetSocket(null);
                        }

                        // Only the first IPv4 address is used, to match the InterNetwork socket.
                        // If the host resolves to IPv6 addresses only, Find returns null and the
                        // IPEndPoint constructor throws. That lands in the generic catch as
                        // ConnectSocketError.
                        var ipadress =
                                Array.Find(Dns.GetHostAddresses(server_host),
                                        x => x.AddressFamily == AddressFamily.InterNetwork);

                        var serveripep = new IPEndPoint(ipadress, server_port);
                        var udpclient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        udpclient.ReceiveTimeout = TimeoutReceive;
                        udpclient.SendTimeout = TimeoutSend;
                        SetSocket(udpclient);

                        // The connect runs on a background task, so Connect returns before
                        // ConnectedStatus becomes true. Callers should wait for the Connected or
                        // ClientErrors event before sending.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // Connecting a datagram socket sends nothing. It only fixes the
                                // default peer and filters incoming datagrams to that peer, so
                                // reachability problems usually appear later as send or receive
                                // errors.
                                GetSocket().Connect(serveripep);
                                remoteEndPoint = GetSocket().RemoteEndPoint;

                                // The buffer is reallocated here with SizeBuffer, because both
                                // constructors allocate 1024 bytes regardless of buffre_size.
                                // Datagrams longer than SizeBuffer cannot be received in full.
                                SetBuffer(new byte[SizeBuffer]);
                                // Status is set before the first receive is posted so that
                                // ReceiveCallBack and Send see the client as connected.
                                ConnectedStatus = true;
                                RaiseConnected();

                                GetSocket().BeginReceiveFrom(GetBuffer(), 0, GetBuffer().Length,
                                        SocketFlags.None,
                                        ref remoteEndPoint, new AsyncCallback(ReceiveCallBack), null);
                            }
                            catch (SocketException e)
                            {
                                RaiseClientError(ClientErrorType.ServerIsNotAvailable,
                                        e.Message + e.StackTrace);
                                // Disconnect raises Disconnected only when ConnectedStatus was
                                // true, so a failed connect attempt produces ClientErrors without
                                // Disconnected.
                                Disconnect();
                            }
                            catch (Exception ex)
                            {
                                RaiseClientError(ClientErrorType.ConnectSocketError, ex.Message);
                                Disconnect();
                            }
                        });
                    }
                    catch (SocketException e)
                    {
                        RaiseClientError(ClientErrorType.ServerIsNotAvailable,
                                e.Message + e.StackTrace);
                        Disconnect();
                    }
                    catch (Exception ex)
                    {
                        RaiseClientError(ClientErrorType.ConnectSocketError, ex.Message);
                        Disconnect();
                    }
                }
                else
                {
                    // A second Connect while connected is reported as an error instead of
                    // reconnecting. Call Disconnect first.
                    RaiseClientError(ClientErrorType.SocketIsConnected, "Socket is already connected");
                }
            }
        }

        /// <summary>
        ///     Sending data to server by the client with string argument
        /// </summary>
        /// <param name="value">String data to send to server</param>
        public void Send(string value)
        {
            // The string is encoded with StringEcncoding; the receive side decodes with the same
            // encoding.
            Send(StringEcncoding.GetBytes(value));
        }

        /// <summary>
        ///     Sending data to server by the client with byte array type argument
        /// </summary>
        /// <param name="value">Byte array data to send to server</param>
        public void Send(byte[] value)
        {
            // The status check happens on the caller's thread, but the actual send runs later on a
            // task. A Disconnect in between makes GetSocket() return null, which is reported as
            // SendDataError.
            if (ConnectedStatus)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        OnDataSent(GetSocket().SendTo(value, remoteEndPoint));
                    }
                    catch (SocketException e)
                    {
                        RaiseClientError(ClientErrorType.SendDataError, e.Message);
                        Disconnect();
                    }
                    catch (Exception ex)
                    {
                        RaiseClientError(ClientErrorType.SendDataError, ex.Message);
                        Disconnect();
                    }
                });
            }
            else
            {
                RaiseClientError(ClientErrorType.SoccketIsNotConnected, "Socket is not connected");
            }
        }

        /// <summary>
        ///     Disconnect from server
        /// </summary>
        public void Disconnect()
        {
            // Disconnect can run from several threads: the user, the send tasks and the receive
            // callback. The socket field is read once, so another thread clearing it meanwhile
            // does not matter.
            var socket = GetSocket();
            if (socket != null)
            {
                lock (socket)
                {
                    try
                    {
                        // Shutdown failures, for example on a socket that never connected, are
                        // reported but do not stop the close and dispose that follow.
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception ex)
                    {
                        RaiseClientError(ClientErrorType.CloseConnection, "Close socket connetion error -" + ex.Message);
                    }
                }

                // The receive callback that the close completes may clear the field meanwhile, so
                // the socket taken above is the one closed.
                socket.Close();
                socket.Dispose();

                SetSocket(null);
            }

            // Disconnected is raised only on a transition from connected, so repeated Disconnect
            // calls raise it at most once per session.
            if (ConnectedStatus)
            {
                RaiseDisconnected();
            }

            ConnectedStatus = false;

        }

        #endregion

        #region CallBacks

        private void ReceiveCallBack(IAsyncResult ar)
        {
            try
            {
                Socket s = GetSocket();
                if (s != null)
                {
                    if (s.Connected)
                    {
                        var recivebyte = s.EndReceiveFrom(ar, ref remoteEndPoint);
                        // A zero-byte result is treated like a closed connection and ends the
                        // session, so an empty datagram from the server also disconnects the
                        // client.
                        if (recivebyte > 0)
                        {
                            var reader = GetReceiveBuffer();

                            // Appends this datagram's bytes to the receive buffer. When nothing
                            // more is waiting on the socket, the accumulated bytes are raised as
                            // one ReceiveMessage and the buffer is reset. A burst of back-to-back
                            // datagrams can therefore arrive as a single event.
                            reader.AppendBytes(GetBuffer(), recivebyte);
                            // Available only counts bytes still queued in the socket. If it is
                            // zero, no further datagram is pending yet, so the data gathered so
                            // far is treated as complete.
                            if (s.Available <= 0)
                            {
                                OnDataReceived(reader.Bytes);
                                reader.ClearBytes();
                            }

                            // Re-arms the receive only after the data has been handed off. Each
                            // callback posts exactly one new receive, so only one BeginReceiveFrom
                            // is outstanding at a time and the shared buffer is not overwritten
                            // mid-read.
                            GetSocket().BeginReceiveFrom(GetBuffer(), 0, GetBuffer().Length,
                                    SocketFlags.None,
                                    ref remoteEndPoint, new AsyncCallback(ReceiveCallBack), null);
                        }
                        else
                        {
                            // Any path that stops receiving also disconnects, so the client never
                            // stays marked connected without a pending receive.
                            Disconnect();
                        }
                    }
                    else
                    {
                        Disconnect();
                    }
                }
                else
                {
                    Disconnect();
                }
            }
            catch (SocketException ex)
            {
                // Receive timeouts and ICMP port-unreachable replies from the peer both surface
                // here as SocketException and end the session.
                RaiseClientError(ClientErrorType.ReceiveDataError, ex.Message);
                Disconnect();
            }
            catch (Exception ex)
            {
                RaiseClientError(ClientErrorType.ReceiveDataError, ex.Message);
                Disconnect();
            }
        }

        #endregion
    }
}
