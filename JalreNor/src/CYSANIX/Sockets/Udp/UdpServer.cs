/*
 * Listens for UDP datagrams on one port on all IPv4 addresses, sends datagrams to given endpoints,
 * and reports everything through events. Start binds a new socket through InitUdpServer and arms
 * one asynchronous receive. ReceiveCallBack copies each datagram out of the shared buffer, raises
 * ReceiveMessage and arms the next receive, so receives form a chain of one pending call at a
 * time. Send starts asynchronous sends whose completion SendCallBack reports. Every event is
 * raised on its own task, so handlers run off the socket thread and may see events out of order.
 * Stop closes the socket under its lock and clears isListen, which ends the receive chain.
 */
using CYSANIX.Sockets.Arguments;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CYSANIX.Sockets.Udp
{
    public class UdpServer
    {
        public event ServerStatusHandler ListenerStatus;
        public event EventHandler<ErrorServerArgs> ServerErrors;
        public event EventHandler<ReceiveServerArgs> ReceiveMessage;
        public event EventHandler<SendServerArgs> SendMessage;

        /// <summary>
        /// Shared by Start, Send, Stop and both callbacks; Stop sets it to null, so Send
        /// null-checks it and ReceiveCallBack copies it to a local first.
        /// </summary>
        private Socket udpSocket;
        private int port = 0;

        public object Tag { get; set; }
        public int SizeBuffer { get; private set; }
        public int TimeoutReceive { get; private set; }
        public int TimeoutSend { get; private set; }
        public Encoding StringEcncoding { get; private set; }
        public bool IsListen { get { return isListen; } }

        /// <summary>
        /// Volatile so that when Stop clears the flag, callbacks running on I/O threads see the
        /// change without taking a lock.
        /// </summary>
        private volatile bool isListen = false;
        /// <summary>
        /// Empty until Start, then reallocated with SizeBuffer bytes before each receive is armed.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// Defaults are a 1024-byte buffer, 500 ms send and receive timeouts, and UTF-8.
        /// </summary>
        public UdpServer()
        {
            SizeBuffer = 1024;
            TimeoutReceive = 500;
            TimeoutSend = 500;
            StringEcncoding = Encoding.UTF8;
            buffer = new Byte[0];
        }

        /// <summary>
        /// buffer_size also sets the socket's send and receive buffer sizes in InitUdpServer, and
        /// it limits how many bytes one receive can read.
        /// </summary>
        public UdpServer(Encoding encoding, int buffer_size = 1024, int receive_timeout = 500, int send_timeout = 500)
        {
            SizeBuffer = buffer_size;
            TimeoutReceive = receive_timeout;
            TimeoutSend = send_timeout;
            StringEcncoding = encoding;
            buffer = new Byte[0];
        }

        /// <summary>
        /// Handlers run on a new task, so a slow or throwing handler never blocks or breaks the
        /// socket code that raised the event.
        /// </summary>
        private void ServerSendErrors(ServerErrorType type, string message = "")
        {
            Task.Factory.StartNew(() => ServerErrors?.Invoke(this, new ErrorServerArgs(type, message)));
        }

        private void ServerListenerStatus(ServerStatus param)
        {
            Task.Factory.StartNew(() => ListenerStatus?.Invoke(this, param));
        }

        private void ServerReceiveMessage(EndPoint ip, byte[] data)
        {
            Task.Factory.StartNew(() => ReceiveMessage?.Invoke(this, new ReceiveServerArgs(ip, data, StringEcncoding)));
        }

        private void ServerSendMessage(EndPoint ip, int count)
        {
            Task.Factory.StartNew(() => SendMessage?.Invoke(this, new SendServerArgs(ip, count)));
        }

        public void Start(int port)
        {
            // Stored before the socket is set up because InitUdpServer and every re-armed receive
            // read this.port.
            this.port = port;

            try
            {
                if (InitUdpServer())
                {
                    // Set before the first receive is armed, because ReceiveCallBack calls Stop
                    // when it finds this flag false.
                    isListen = true;
                    ServerListenerStatus(ServerStatus.Start);

                    buffer = new byte[SizeBuffer];
                    EndPoint ep = new IPEndPoint(IPAddress.Any, this.port);
                    // ep is passed as the state, so ReceiveCallBack can give it to EndReceiveFrom,
                    // which fills in the sender's address.
                    udpSocket.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref ep, new AsyncCallback(ReceiveCallBack), ep);
                }
                else
                {
                    ServerSendErrors(ServerErrorType.StartListenError, "Can't initialize UDP listener");
                }
            }
            catch (Exception e)
            {
                ServerSendErrors(ServerErrorType.StartListenError, e.Message);
            }
        }

        /// <summary>
        /// Also works when never started: with no socket and isListen false, it only clears the
        /// flag.
        /// </summary>
        public void Stop()
        {
            if (udpSocket != null)
            {
                lock (udpSocket)
                {
                    // A failing Shutdown is only reported, and the socket is still closed and
                    // disposed below.
                    try { udpSocket.Shutdown(SocketShutdown.Both); }
                    catch (Exception e) { ServerSendErrors(ServerErrorType.CloseConnection, e.Message); }

                    udpSocket.Close();
                    udpSocket.Dispose();
                    udpSocket = null;
                }
            }

            // The Stop status is raised only on a change away from listening, so a second Stop
            // call raises none.
            if (isListen)
            {
                ServerListenerStatus(ServerStatus.Stop);
            }

            isListen = false;
        }

        public void Send(EndPoint client_point, string data)
        {
            // Encodes with the same encoding that ReceiveServerArgs gets for decoding received
            // data.
            Send(client_point, StringEcncoding.GetBytes(data));
        }

        public void Send(EndPoint client_point, byte[] data)
        {
            try
            {
                // When not listening, the data is dropped without any error event.
                if (udpSocket != null && isListen)
                {
                    udpSocket.BeginSendTo(data, 0, data.Length, SocketFlags.None, client_point, new AsyncCallback(SendCallBack), client_point);
                }
            }
            catch (SocketException e)
            {
                ServerSendErrors(ServerErrorType.SendDataError, e.Message);
            }
            catch (Exception e)
            {
                ServerSendErrors(ServerErrorType.SendDataError, e.Message);
            }
        }

        private bool InitUdpServer()
        {
            bool is_success = false;

            try
            {
                // A second Start while listening is refused. Any socket left by an earlier failed
                // start is disposed before the new bind.
                if (!isListen)
                {
                    if (udpSocket != null)
                    {
                        udpSocket.Dispose();
                        udpSocket = null;
                    }

                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
                    {
                        ReceiveTimeout = TimeoutReceive,
                        SendTimeout = TimeoutSend,
                        ReceiveBufferSize = SizeBuffer,
                        SendBufferSize = SizeBuffer,
                    };

                    udpSocket = socket;

                    EndPoint ep = new IPEndPoint(IPAddress.Any, this.port);
                    udpSocket.Bind(ep);

                    is_success = true;
                }
                else
                {
                    ServerSendErrors(ServerErrorType.WasListening, "The module was listening already");
                }
            }
            catch (SocketException e)
            {
                ServerSendErrors(ServerErrorType.InitServerError, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                ServerSendErrors(ServerErrorType.SecurityError, e.Message);
            }
            catch (Exception e)
            {
                ServerSendErrors(ServerErrorType.Other, e.Message);
            }

            return is_success;
        }

        private void ReceiveCallBack(IAsyncResult ar)
        {
            // Taken once so that Stop setting the field to null mid-callback cannot affect this
            // call; the lock below uses the same local.
            Socket socket = udpSocket;
            if (socket != null && isListen)
            {
                try
                {
                    EndPoint ep = (EndPoint)ar.AsyncState;
                    int len = socket.EndReceiveFrom(ar, ref ep);

                    // A zero-length datagram gives len 0 and raises no event.
                    if (len > 0)
                    {
                        var data = new byte[len];
                        Array.Copy(buffer, data, len);
                        ServerReceiveMessage(ep, data);
                    }
                }
                catch (Exception e)
                {
                    ServerSendErrors(ServerErrorType.ReceiveDataError, e.Message);
                }
                finally
                {
                    // Runs in finally, so a failed receive still re-arms the chain while the
                    // server listens.
                    buffer = new byte[SizeBuffer];

                    EndPoint ep = new IPEndPoint(IPAddress.Any, this.port);
                    // Stop closes and clears the socket under its lock, so the receive is
                    // re-armed only while the server still listens on the socket it took.
                    lock (socket)
                    {
                        if (isListen && udpSocket == socket)
                        {
                            socket.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref ep, new AsyncCallback(ReceiveCallBack), ep);
                        }
                    }
                }
            }
            else
            {
                // Reached after Stop has cleared the socket or the flag. Calling Stop again makes
                // the socket and the flag agree; if both are already cleared, it only clears the
                // flag.
                Stop();
            }
        }

        private void SendCallBack(IAsyncResult ar)
        {
            // The endpoint given to BeginSendTo as the state, used to report where the bytes went.
            EndPoint ep = (EndPoint)ar.AsyncState;

            try
            {
                int count = udpSocket.EndSend(ar);
                // count is the number of bytes the completed send reported.
                ServerSendMessage(ep, count);
            }
            catch (Exception e)
            {
                ServerSendErrors(ServerErrorType.SendDataError, e.Message);
            }
        }
    }
}
