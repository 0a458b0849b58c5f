/*
 * A TCP server that accepts IPv4 clients on one port, keeps each connection as a ClientSession in
 * a shared list, and reports its activity through events. Start binds the listener and begins an
 * accept loop. Each Accept callback registers the new session, starts its receive loop and re-arms
 * the accept. Receive gathers bytes into a message, and Send or SendToAll start asynchronous
 * writes that SendData completes. All failure paths lead to RemoveClient, which detaches the
 * socket under the list lock so that only one caller closes it. lock_listener serialises Start,
 * Stop and Accept, while the client list has its own lock.
 */
using CYSANIX.Sockets.Arguments;
using CYSANIX.Sockets.Value;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CYSANIX.Sockets.Tcp
{
    public class TcpServer
    {
        #region Variables

        # region Events

        /// <summary>
        /// Every event below is raised on its own Task.Factory.StartNew task, so handlers run on
        /// pool threads and their order relative to each other is not guaranteed.
        /// </summary>
        public event ServerStatusHandler ListenerStatus;
        public event EventHandler<ErrorServerArgs> ServerErrors;
        public event EventHandler<ReceiveServerArgs> ReceiveMessage;
        public event EventHandler<SendServerArgs> SendMessage;
        public event EventHandler<ClientConnectionArgs> ClientConnect;
        public event EventHandler<ClientConnectionArgs> ClientDisconnect;

        #endregion

        /// <summary>
        /// The listening socket. InitServer replaces it on each successful Start, and Stop sets it
        /// to null, so Accept checks it before use.
        /// </summary>
        private Socket Socket { get; set; } = null;
        private int Port { get; set; } = 0;

        public object Tag { get; set; } = null;
        /// <summary>
        /// SizeBuffer sets the per-client receive buffer allocated in Accept and the listener's
        /// socket buffer sizes in InitServer. Only the constructor can change it.
        /// </summary>
        public int SizeBuffer { get; private set; } = 1024;
        public int TimeoutReceive { get; private set; } = 500;
        public int TimeoutSend { get; private set; } = 500;
        public Encoding StringEcncoding { get; private set; } = Encoding.UTF8;

        /// <summary>
        /// Builds a new list under the client-list lock on every read, so callers can iterate it
        /// while clients connect or disconnect.
        /// </summary>
        public List<SocketValue> ConnectionList
        {
            get
            {
                List<SocketValue> connectList = new List<SocketValue>();

                lock (ClientSocketList)
                {
                    ClientSocketList.ForEach(delegate (ClientSession SocketWork)
                    {
                        connectList.Add(SocketWork);
                    });
                }

                return connectList;
            }
        }
        /// <summary>
        /// Reads Count without taking the list lock, so the value may already be stale when the
        /// caller uses it.
        /// </summary>
        public int ClientCount => ClientSocketList.Count;
        public bool IsListen => _work;

        private List<ClientSession> ClientSocketList = new List<ClientSession>();
        /// <summary>
        /// Volatile because IsListen and the Accept callback read it from other threads. It is true
        /// from a successful Start until Stop.
        /// </summary>
        private volatile bool _work;
        private object lock_listener = new object();

        #endregion

        public TcpServer()
        {
        }

        /// <summary>
        /// The parameterless constructor keeps the defaults shown on the properties: UTF-8,
        /// 1024-byte buffers and 500 ms timeouts.
        /// </summary>
        public TcpServer(Encoding encoding, int buffer_size = 1024, int receive_timeout = 500, int send_timeout = 500)
        {
            StringEcncoding = encoding;
            SizeBuffer = buffer_size;
            
            TimeoutReceive = receive_timeout;
            TimeoutSend = send_timeout;
        }

        #region private methods

        /// <summary>
        /// These helpers queue the event on a task, so a slow handler does not hold up the socket
        /// callback that raised it. An exception thrown by a handler stays in that task and does
        /// not reach the server.
        /// </summary>
        private void ErrorRun(ServerErrorType type, string message = "")
        {
            Task.Factory.StartNew(() => ServerErrors?.Invoke(this, new ErrorServerArgs(type, message)));
        }
        private void ServerStatusRun(ServerStatus status)
        {
            Task.Factory.StartNew(() => ListenerStatus?.Invoke(this, status));
        }
        private void ClientConnectRun(ClientSession client)
        {
            Task.Factory.StartNew(() => ClientConnect?.Invoke(this, new ClientConnectionArgs(client.SocketID, client.RemoteIP, client.RemotePort)));
        }
        private void ClientDisconnectRun(ClientSession client)
        {
            Task.Factory.StartNew(() => ClientDisconnect?.Invoke(this, new ClientConnectionArgs(client.SocketID, client.RemoteIP, client.RemotePort)));
        }
        private void ReceiveMessageRun(nint clientId, byte[] value)
        {
            Task.Factory.StartNew(() => ReceiveMessage?.Invoke(this, new ReceiveServerArgs(clientId, value, StringEcncoding)));
        }
        private void SendMessageRun(nint clientId, int size)
        {
            Task.Factory.StartNew(() => SendMessage?.Invoke(this, new SendServerArgs(clientId, size)));
        }

        #endregion

        #region methods

        /// <summary>
        /// Monitor.Enter with the ref flag lets the finally block release the lock only if it was
        /// taken. When InitServer fails, it reports its own specific error, and a second, generic
        /// StartListenError is raised here as well.
        /// </summary>
        public void Start(int port)
        {
            bool Locked = false;
            try
            {
                System.Threading.Monitor.Enter(lock_listener, ref Locked);
                Port = port;
                try
                {
                    if (InitServer())
                    {
                        // BeginAccept runs before _work is set, but Accept must take
                        // lock_listener, which Start still holds. So the callback can only check
                        // _work after it has become true.
                        Socket.BeginAccept(new AsyncCallback(Accept), Socket);
                        _work = true;

                        ServerStatusRun(ServerStatus.Start);
                    }
                    else
                    {
                        ErrorRun(ServerErrorType.StartListenError, "Error initializing the server!");
                    }
                }
                catch (Exception e)
                {
                    ErrorRun(ServerErrorType.StartListenError, e.Message);
                }
            }
            finally
            {
                if (Locked)
                    System.Threading.Monitor.Exit(lock_listener);
            }
        }

        /// <summary>
        /// Closing the listener completes the pending accept. That Accept callback waits on
        /// lock_listener until Stop returns, then sees _work as false and ends the loop without
        /// calling EndAccept.
        /// </summary>
        public void Stop()
        {
            bool Locked = false;
            try
            {
                System.Threading.Monitor.Enter(lock_listener, ref Locked);
                if (Socket != null)
                {
                    if (Socket != null)
                    {
                        Socket.Close();
                        Socket.Dispose();
                    }
                    Socket = null;
                    // The loop runs over an array copy because RemoveClient removes entries from
                    // ClientSocketList while the loop runs.
                    foreach (ClientSession Client in ClientSocketList.ToArray())
                    {
                        try
                        {
                            RemoveClient(Client);
                        }
                        catch (Exception e)
                        {
                            ErrorRun(ServerErrorType.CloseConnection, e.Message);
                        }
                    }
                }
                lock (ClientSocketList)
                {
                    ClientSocketList.Clear();
                }
                // The Stop status is raised only when the server was listening, so a second call
                // to Stop raises nothing.
                if (_work == true)
                {
                    _work = false;
                    ServerStatusRun(ServerStatus.Stop);
                }
            }
            finally
            {
                if (Locked)
                    System.Threading.Monitor.Exit(lock_listener);
            }

        }

        /// <summary>
        /// The string is encoded with StringEcncoding, the same encoding that ReceiveServerArgs
        /// receives for incoming data.
        /// </summary>
        public void SendToAll(string data)
        {
            SendToAll(StringEcncoding.GetBytes(data));
        }

        public void SendToAll(byte[] data)
        {
            // The snapshot is taken under the list's lock, so clients that connect or disconnect
            // meanwhile cannot break the copy.
            ClientSession[] Clients;
            lock (ClientSocketList)
                Clients = ClientSocketList.ToArray();
            for (int i = 0; i < Clients.Length; i++)
            {
                var c = Clients[i];
                // A session whose Socket is null has already been detached by RemoveClient.
                // Calling RemoveClient on it again only finds nothing to remove and nothing to
                // close, so no second disconnect event is raised.
                if (c != null && c.Socket != null)
                {
                    try
                    {
                        // The same data array is handed to every client's send. SendData then
                        // reports the byte count for each client separately.
                        c.Socket.BeginSend(data, 0, data.Length, SocketFlags.None, new AsyncCallback(SendData), c);
                    }
                    catch (SocketException e)
                    {
                        ErrorRun(ServerErrorType.SendDataError, e.Message);
                        RemoveClient(c);
                    }
                    catch (Exception e)
                    {
                        ErrorRun(ServerErrorType.SendDataError, e.Message);
                        RemoveClient(c);
                    }
                }
                else
                    RemoveClient(c);
            }
        }

        public void Send(IntPtr client_id, string data)
        {
            Send(client_id, StringEcncoding.GetBytes(data));
        }

        /// <summary>
        /// Looks up the session by SocketID, the socket handle stored in Accept. If a concurrent
        /// RemoveClient has already cleared Socket, the BeginSend call throws. The general catch
        /// then reports it and calls RemoveClient, which has nothing left to do.
        /// </summary>
        public void Send(IntPtr client_id, byte[] data)
        {           
            ClientSession SocketWork;
            lock (ClientSocketList)
            {
                SocketWork = ClientSocketList.Find(delegate(ClientSession s)
                {
                    return s.SocketID.Equals(client_id);
                });
            }

            if (SocketWork != null)
            {
                try
                {
                    SocketWork.Socket.BeginSend(data, 0, data.Length, SocketFlags.None, new AsyncCallback(SendData), SocketWork);
                }
                catch (SocketException e)
                {
                    ErrorRun(ServerErrorType.SendDataError, e.Message);
                    RemoveClient(SocketWork);
                }
                catch (Exception e)
                {
                    ErrorRun(ServerErrorType.SendDataError, e.Message);
                    RemoveClient(SocketWork);
                }
            }
            else
            {
                // An unknown id is reported through ServerErrors instead of being thrown to the
                // caller.
                ErrorRun(ServerErrorType.EmptyClientError, client_id.ToString() + " - not foundt!");
            }
        }

        /// <summary>
        /// Uses the same lookup as Send, then closes the connection through RemoveClient, which
        /// raises ClientDisconnect. Any exception is reported as an EmptyClientError.
        /// </summary>
        public void Kick(nint client_id)
        {        
            try
            {
                ClientSession SocketWork;
                lock (ClientSocketList)
                {
                    SocketWork = ClientSocketList.Find(delegate(ClientSession s)
                    {
                        return s.SocketID.Equals(client_id);
                    });
                }

                if (SocketWork != null)
                {
                    RemoveClient(SocketWork);
                }
                else
                {
                    ErrorRun(ServerErrorType.EmptyClientError, client_id.ToString() + " - not foundt!");
                }
            }
            catch(Exception ex)
            {
                ErrorRun(ServerErrorType.EmptyClientError, ex.Message);
            }
        }        

        #endregion

        /// <summary>
        /// Returns true only after a successful Bind and Listen. Every failure is reported through
        /// ServerErrors with a type chosen by the exception, and the method returns false. If the
        /// server is already listening, nothing is rebuilt.
        /// </summary>
        private bool InitServer()
        {
            bool Result = false;
            try
            {
                if (!_work)
                {
                    if (Socket != null)
                    {
                        Socket.Dispose();
                        Socket = null;
                    }

                    Socket Item = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    Item.ReceiveTimeout = TimeoutReceive;
                    Item.SendTimeout = TimeoutSend;
                    Item.ReceiveBufferSize = SizeBuffer;
                    Item.SendBufferSize = SizeBuffer;
                    // The socket is stored in the field before Bind. If Bind then fails, it stays
                    // there until the next InitServer disposes it.
                    Socket = Item;

                    // IPAddress.Any listens on every local IPv4 interface at the port given to
                    // Start.
                    IPEndPoint ieplc = new IPEndPoint(IPAddress.Any, this.Port);
                    Socket.Bind(ieplc);
                    Socket.Listen(Int32.MaxValue);
                    Result = true;
                }
                else
                {
                    ErrorRun(ServerErrorType.WasListening, "This server is already listening!");
                }
            }
            catch (SocketException e)
            {
                ErrorRun(ServerErrorType.InitServerError, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                ErrorRun(ServerErrorType.SecurityError, e.Message);
            }
            catch (Exception e)
            {
                ErrorRun(ServerErrorType.Other, e.Message);
            }

            return Result;
        }

        /// <summary>
        /// Runs under lock_listener so it cannot overlap Start or Stop. When _work is false, it
        /// neither ends the accept nor re-arms it, and the accept loop stops there.
        /// </summary>
        private void Accept(IAsyncResult e)
        {       
            lock (lock_listener)
            {
                if (_work == true)
                {
                    ClientSession Client = new ClientSession();
                    try
                    {
                        Client.Socket = Socket.EndAccept(e);

                        // The OS socket handle serves as the client id that Send and Kick use for
                        // lookups and that the events pass on.
                        Client.SocketID = Client.Socket.Handle;
                        Client.Buffer = new byte[SizeBuffer];
                        Client.RemoteIP = ((IPEndPoint)Client.Socket.RemoteEndPoint).Address.ToString();
                        Client.RemotePort = ((IPEndPoint)Client.Socket.RemoteEndPoint).Port;                        

                        // The session is added to the list before the first BeginReceive. A
                        // receive callback that fails at once can then remove it through
                        // RemoveClient.
                        lock (ClientSocketList)
                        {
                            ClientSocketList.Add(Client);
                        }
                        Client.Socket.BeginReceive(Client.Buffer, 0, Client.Buffer.Length, SocketFlags.None, new AsyncCallback(Receive), Client);
                        ClientConnectRun(Client);
                       
                    }
                    catch (SocketException ex)
                    {
                        ErrorRun(ServerErrorType.AcceptError, ex.Message + ex.ToString());
                        // If EndAccept threw, Client.Socket is still null, so RemoveClient only
                        // tries to remove an entry that was never added.
                        RemoveClient(Client);
                    }            
                    catch(Exception ex)
                    {
                        ErrorRun(ServerErrorType.AcceptError, ex.Message + ex.ToString());
                        RemoveClient(Client);
                    }
                    finally
                    {
                        // Re-arming happens in finally, so one failed connection does not stop the
                        // server from accepting later ones.
                        try
                        {
                            if ((Socket != null) && Socket.IsBound)
                            {
                                if (Socket != null)
                                    Socket.BeginAccept(new AsyncCallback(Accept), null);
                            }
                        }
                        catch(Exception ex)
                        {
                            ErrorRun(ServerErrorType.AcceptError, ex.Message + ex.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once for each completed read and re-arms itself until the connection ends. A null
        /// Socket means RemoveClient has already detached the session, so this callback takes the
        /// remove path.
        /// </summary>
        private void Receive(IAsyncResult e)
        {
            ClientSession Client = (ClientSession)e.AsyncState;
            try
            {
                if ((Client.Socket != null) && Client.Socket.Connected)
                {
                    int rlen = Client.Socket.EndReceive(e);
                    // A read of zero bytes means the peer closed the connection, so the session is
                    // removed.
                    if (rlen > 0)
                    {
                        Client.ReceiveBuffer.AppendBytes(Client.Buffer, rlen);
                        // Bytes gather until the socket reports nothing more available, and then
                        // the whole gathered block is raised as one message. For example, with a
                        // 1024-byte buffer and 2500 bytes already arrived, the reads return 1024
                        // (1476 left), 1024 (452 left) and 452 (0 left), giving one 2500-byte
                        // message. How a peer's writes are grouped therefore depends on arrival
                        // timing.
                        if (Client.Socket.Available <= 0)
                        {
                            ReceiveMessageRun(Client.SocketID, Client.ReceiveBuffer.Bytes);
                            Client.ReceiveBuffer.ClearBytes();
                        }
                        Client.Socket.BeginReceive(Client.Buffer, 0, Client.Buffer.Length, SocketFlags.None, new AsyncCallback(Receive), Client);                       
                    }
                    else
                    {
                        RemoveClient(Client);
                    }
                }
                else
                {
                    RemoveClient(Client);
                }
            }
            catch (SocketException ex)
            {
                ErrorRun(ServerErrorType.ReceiveDataError, ex.Message);
                RemoveClient(Client);
            }            
            catch (Exception ex)
            {
                RemoveClient(Client);
                ErrorRun(ServerErrorType.ReceiveDataError, ex.Message);
            }
        }

        /// <summary>
        /// Completes a BeginSend started by Send or SendToAll and reports through SendMessage the
        /// byte count that EndSend returns. A detached or disconnected session is removed instead.
        /// </summary>
        private void SendData(IAsyncResult e)
        {
            ClientSession client = (ClientSession)e.AsyncState;
            try
            {
                if ((client.Socket != null) && client.Socket.Connected)
                {
                    int t = client.Socket.EndSend(e);
                    SendMessageRun(client.SocketID, t);
                }
                else
                {
                    RemoveClient(client);
                }
            }
            catch (SocketException ex)
            {
                ErrorRun(ServerErrorType.SendDataError, ex.Message);
                RemoveClient(client);
            }
            catch (Exception ex)
            {
                ErrorRun(ServerErrorType.SendDataError, ex.Message);
                RemoveClient(client);
            }
        }

        /// <summary>
        /// Callers include Stop, Kick and every failing callback, often for the same session at the
        /// same time. The lock makes sure only one of them gets a non-null socket to close.
        /// </summary>
        private void RemoveClient(ClientSession e)
        {
            if (e != null)
            {
                Socket socket;
                lock (ClientSocketList)
                {
                    ClientSocketList.Remove(e);
                    // Clearing the socket under the lock marks the session closed, so pending
                    // receive and send callbacks see null and take the remove path instead of
                    // using a disposed socket, and only one caller goes on to close it.
                    socket = e.Socket;
                    e.Socket = null;
                }
                if (socket != null)
                {
                    try
                    {
                        // Shutdown is tried only on a connected socket. If it fails, the error is
                        // reported, and the socket is still closed and disposed below.
                        if (socket.Connected)
                            socket.Shutdown(SocketShutdown.Both);
                    }
                    catch(Exception ex) 
                    {
                        ErrorRun(ServerErrorType.CloseConnection, ex.Message);
                    }
                    socket.Close();
                    socket.Dispose();
                    // Raised once per session, after its socket is closed, because only the caller
                    // that took the socket reaches this line.
                    ClientDisconnectRun(e);
                }
            }
        }
    }
}
