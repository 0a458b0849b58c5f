using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EasySocketNet.Arguments;
using EasySocketNet.Data;

namespace EasySocketNet
{
    /// <summary>        
    /// <para en="EasySocketNet TCP server.">EasySocketNet TCP server.</para>
    /// <para tr="EasySocketNet TCP sunucusu.">EasySocketNet TCP sunucusu.</para>
    /// </summary>
    public class TcpServer : ITcpServer, IDisposable
    {
        /// <summary>        
        /// <para en="Event that occurs when the server state changes.">Event that occurs when the server state changes.</para>
        /// <para tr="Sunucu durumu değiştiğinde gerçekleşen olay">Sunucu durumu değiştiğinde gerçekleşen olay</para>
        /// </summary>
        public event EventHandler<ServerStatusArgs> OnChangeStatus;

        /// <summary>        
        /// <para en="Event that occurs when data is received.">Event that occurs when data is received.</para>
        /// <para tr="Veri alındığında gerçekleşen olay.">Veri alındığında gerçekleşen olay.</para>
        /// </summary>
        public event EventHandler<ReceivedArgs> OnReceive;

        /// <summary>        
        /// <para en="Event that occurs when a client connects.">Event that occurs when a client connects.</para>
        /// <para tr="Bir istemci bağlandığında gerçekleşen olay.">Bir istemci bağlandığında gerçekleşen olay.</para>
        /// </summary>
        public event EventHandler<ConnectionArgs> OnClientConnect;

        /// <summary>        
        /// <para en="Event that occurs when the client is disconnected.">Event that occurs when the client is disconnected.</para>
        /// <para tr="İstemci bağlantısı kesildiğinde gerçekleşen olay.">İstemci bağlantısı kesildiğinde gerçekleşen olay.</para>
        /// </summary>
        public event EventHandler<ConnectionArgs> OnClientDisconnect;

        /// <summary>        
        /// <para en="Additional object.">Additional object.</para>
        /// <para tr="Ek nesne.">Ek nesne.</para>
        /// </summary>
        public object Tag { get; set; }

        /// <summary>        
        /// <para en="Number of connected clients.">Number of connected clients.</para>
        /// <para tr="Bağlanan istemci sayısı.">Bağlanan istemci sayısı.</para>
        /// </summary>
        public int Online => this.mClients.Count;

        /// <summary>        
        /// <para en="Server working status.">Server working status.</para>
        /// <para tr="Sunucu çalışma durumu.">Sunucu çalışma durumu.</para>
        /// </summary>
        public ServerStatusType Status => this.mStatus;
        
        /// <summary>        
        /// <para en="Set default buffer size for receive.">Set default buffer size for receive.</para>
        /// <para tr="Alma için varsayılan tampon boyutunu ayarlayın.">Alma için varsayılan tampon boyutunu ayarlayın.</para>
        /// </summary>
        public int DefaultReceiveBufferSize { get; set; }

        /// <summary>        
        /// <para en="Set default buffer size for send.">Set default buffer size for send.</para>
        /// <para tr="Gönderme için varsayılan tampon boyutunu ayarlayın.">Gönderme için varsayılan tampon boyutunu ayarlayın.</para>
        /// </summary>
        public int DefaultSendBufferSize { get; set; }

        /// <summary>        
        /// <para en="Set default receive timeout value.">Set default receive timeout value.</para>
        /// <para tr="Varsayılan alma zaman aşımı değerini ayarlayın.">Varsayılan alma zaman aşımı değerini ayarlayın.</para>
        /// </summary>
        public int DefaultReceiveTimeout { get; set; }

        /// <summary>        
        /// <para en="Set default send timeout value.">Set default send timeout value.</para>
        /// <para tr="Varsayılan zaman aşımı değerini ayarlayın.">Varsayılan zaman aşımı değerini ayarlayın.</para>
        /// </summary>
        public int DefaultSendTimeout { get; set; }
        
        private bool mIsExit;

        private Socket mSocket;
        private bool mIsDispose;
        private volatile ServerStatusType mStatus;
        private List<ClientContainer> mClients;
        private object mClientLock;

        /// <summary>        
        /// <para en="Create an EasySocketNet server.">Create an EasySocketNet server.</para>
        /// <para tr="Bir EasySocketNet sunucusu oluşturun.">Bir EasySocketNet sunucusu oluşturun.</para>
        /// </summary>
        public TcpServer()
        {
            mClientLock = new object();
            // A default of 4096 bytes is used for the socket buffers and for each client's receive
            // buffer.
            DefaultReceiveBufferSize = 1024 * 4;
            DefaultSendBufferSize = 1024 * 4;
            // Socket timeouts are in milliseconds, so 10 here means 10 ms.
            DefaultReceiveTimeout = 10;
            DefaultSendTimeout = 10;
            // The shown code only sets this field.
            mIsExit = true;
            mClients = new List<ClientContainer>();
        }

        /// <summary>        
        /// <para en="A message to the client connection event.">A message to the client connection event.</para>
        /// <para tr="İstemci bağlantı olayına bir mesaj.">İstemci bağlantı olayına bir mesaj.</para>
        /// </summary>
        private void InvokeOnClientConnect(int clientId)
        {
            // Exceptions thrown by subscriber handlers are swallowed here and in the other Invoke
            // methods, so a faulty handler cannot break the accept, read or send loops.
            try
            {
                this.OnClientConnect?.Invoke(this, new ConnectionArgs(clientId));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>        
        /// <para en="A message to the client disconnection event.">A message to the client disconnection event.</para>
        /// <para tr="İstemci bağlantı kesme olayına mesaj.">İstemci bağlantı kesme olayına mesaj.</para>
        /// </summary>
        private void InvokeOnClientDisconnect(int clientId)
        {
            try
            {
                this.OnClientDisconnect?.Invoke(this, new ConnectionArgs(clientId));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>        
        /// <para en="A message to the data received event.">A message to the data received event.</para>
        /// <para tr="Veri alındığında etkinliğe bir mesaj.">Veri alındığında etkinliğe bir mesaj.</para>
        /// </summary>
        private void InvokeOnReceive(ClientContainer container, byte[] data)
        {
            try
            {
                this.OnReceive?.Invoke(this, new ReceivedArgs(container.ClientId, container.RemoteEndPoint, data));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>        
        /// <para en="A message to the change status event.">A message to the change status event.</para>
        /// <para tr="Mesajı hatırlat etkinliğini değiştir.">Mesajı hatırlat etkinliğini değiştir.</para>
        /// </summary>
        private void InvokeOnChangeStatus()
        {
            try
            {
                this.OnChangeStatus?.Invoke(this, new ServerStatusArgs(this.mStatus));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>        
        /// <para en="Start the EasySocketNet server.">Start the EasySocketNet server.</para>
        /// <para tr="EasySocketNet sunucusunu başlatın.">EasySocketNet sunucusunu başlatın.</para>
        /// </summary>
        public void Start(int port)
        {
            if (port < 1) throw new ArgumentOutOfRangeException("Address must be greater than 10000.");
            if (port > 65535) throw new ArgumentOutOfRangeException("Port must be less than 65535.");

            // Start does nothing unless the status is None; after a PortError the status stays
            // PortError until Stop resets it, so Stop must be called before retrying.
            if (Status != ServerStatusType.None) return;

            try
            {
                // Any listener left over from an earlier run is released before a new one is made,
                // and a failure while disposing it is ignored.
                this.mSocket?.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                this.mSocket = null;
            }

            this.mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // These defaults are read once at Start; changing them later affects only clients
            // accepted after the change.
            this.mSocket.ReceiveTimeout = this.DefaultReceiveTimeout;
            this.mSocket.SendTimeout = this.DefaultSendTimeout;
            this.mSocket.ReceiveBufferSize = this.DefaultReceiveBufferSize;
            this.mSocket.SendBufferSize = this.DefaultSendBufferSize;

            try
            {
                var endpoint = new IPEndPoint(IPAddress.Any, port);
                this.mSocket.Bind(endpoint);
                // A backlog of int.MaxValue asks for the largest queue of pending connections the
                // system will allow.
                this.mSocket.Listen(int.MaxValue);
                // The status becomes Listening before BeginAccept is queued, because HandleAccept
                // checks this status and would drop an accept that completes at once.
                this.mStatus = ServerStatusType.Listening;
                this.mSocket.BeginAccept(new AsyncCallback(HandleAccept), null);
            }
            catch (Exception)
            {
                // Any bind or listen failure, such as a port already in use, is reported as
                // PortError and never thrown to the caller.
                this.mStatus = ServerStatusType.PortError;
            }
            finally
            {
                // OnChangeStatus fires on both the success and the failure path, so subscribers
                // always learn the outcome of Start.
                this.InvokeOnChangeStatus();
            }
        }

        /// <summary>        
        /// <para en="Shut down the EasySocketNet server.">Shut down the EasySocketNet server.</para>
        /// <para tr="EasySocketNet sunucusunu kapatın.">EasySocketNet sunucusunu kapatın.</para>
        /// </summary>
        public void Stop()
        {
            if (Status == ServerStatusType.None) return;

            if (this.mSocket != null)
            {
                try
                {
                    this.mSocket.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The client list is copied first because CloseClient removes entries from it
                    // while this loop runs.
                    foreach (var client in this.mClients.ToArray())
                    {
                        CloseClient(client);
                    }
                }
            }

            // Clearing the list, disposing the listener and raising OnChangeStatus with None
            // happen here, after every client has been closed.
            ResetServer();
        }

        /// <summary>        
        /// <para en="It sends to the client that has the client Id.">It sends to the client that has the client Id.</para>
        /// <para tr="Client Kimliği olan istemciye gönderir.">Client Kimliği olan istemciye gönderir.</para>
        /// </summary>
        public void Send(int clientId, byte[] value)
        {
            var container = GetClient(clientId) as ClientContainer;
            // Sending to an unknown id does nothing and raises no error.
            if (container == null) return;

            try
            {
                var client = container.GetSocket();
                // BeginSend is only queued and reports nothing back; a failure to queue it closes
                // the client.
                if (client != null && client.Connected)
                {
                    client.BeginSend(value, 0, value.Length, SocketFlags.None, new AsyncCallback(HandleSend), container);
                }
            }
            catch (Exception)
            {
                this.CloseClient(container);
            }
        }

        /// <summary>        
        /// <para en="Drop the client that has Client Id.">Drop the client that has Client Id.</para>
        /// <para tr="Client ID'si olan istemciyi bırakın.">Client ID'si olan istemciyi bırakın.</para>
        /// </summary>
        public void Kick(int clientId)
        {
            DisconnectClient(clientId);
        }

        /// <summary>        
        /// <para en="Gets a client interface which has client Id.">Gets a client interface which has client Id.</para>
        /// <para tr="İstemci Kimliği olan bir istemci arayüzü alır.">İstemci Kimliği olan bir istemci arayüzü alır.</para>
        /// </summary>
        public IClient GetClient(int clientId)
        {
            lock (mClientLock)
            {
                // Returns null when no client has this id.
                return this.mClients.FirstOrDefault(x => x.ClientId == clientId);
            }
        }

        /// <summary>        
        /// <para en="Gets an client listt.">Gets an client listt.</para>
        /// <para tr="Bir istemci döndürür.">Bir istemci döndürür.</para>
        /// </summary>
        public IEnumerable<IClient> GetClients()
        {
            lock (mClientLock)
            {
                // A copied array is returned, so callers can enumerate it while clients connect or
                // leave.
                return this.mClients.ToArray();
            }
        }

        /// <summary>        
        /// <para en="It clears all clients and closes the server socket.">It clears all clients and closes the server socket.</para>
        /// <para tr="Tüm istemcileri temizler ve sunucu soketini kapatır.">Tüm istemcileri temizler ve sunucu soketini kapatır.</para>
        /// </summary>
        internal void ResetServer()
        {
            lock (mClientLock)
            {
                this.mClients.Clear();
            }

            try
            {
                this.mSocket?.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                this.mSocket = null;

                // OnChangeStatus fires only when the status actually changes to None, so calling
                // ResetServer again does not raise a second event.
                if (Status != ServerStatusType.None)
                {
                    this.mStatus = ServerStatusType.None;
                    InvokeOnChangeStatus();
                }
            }
        }

        /// <summary>        
        /// <para en="Disconnect the client that has client Id internally.">Disconnect the client that has client Id internally.</para>
        /// <para tr="Client Kimliği dahili olan istemcinin bağlantısını kesin.">Client Kimliği dahili olan istemcinin bağlantısını kesin.</para>
        /// </summary>
        internal void DisconnectClient(int clientId)
        {
            var client = GetClient(clientId);
            if (client == null) return;

            CloseClient((ClientContainer)client);
        }

        /// <summary>        
        /// <para en="Disconnect the client that has ClientContainer.">Disconnect the client that has ClientContainer.</para>
        /// <para tr="Bağlantıyı kesen istemci var.">Bağlantıyı kesen istemci var.</para>
        /// </summary>
        internal void CloseClient(ClientContainer container)
        {
            if (container == null) return;

            // Removal comes first, so any callback for this client that runs afterwards fails its
            // GetClient check and returns early.
            lock (mClientLock)
            {
                this.mClients.Remove(container);
            }

            var socket = container.GetSocket();

            if (socket != null)
            {
                // A one-second linger lets queued outgoing bytes drain on Close; it is applied
                // before the Connected check and outside the try, so it also runs on sockets that
                // are already disconnected.
                socket.LingerState = new LingerOption(true, 1);

                try
                {
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                    }
                }
                catch (Exception)
                {
                }
            }

            // OnClientDisconnect is raised only for positive client ids.
            if (container.ClientId > 0)
            {
                InvokeOnClientDisconnect(container.ClientId);
            }

            container.Dispose();
        }

        /// <summary>        
        /// <para en="Accept incoming connections.">Accept incoming connections.</para>
        /// <para tr="Gelen bağlantıları kabul edin.">Gelen bağlantıları kabul edin.</para>
        /// </summary>
        private void HandleAccept(IAsyncResult ar)
        {
            // Accept callbacks that complete after Stop or a failed Start are ignored; Stop closes
            // the listener, which completes the pending accept.
            if (this.Status != ServerStatusType.Listening) return;

            var container = new ClientContainer();

            try
            {
                // Fetch client socket
                var client = this.mSocket.EndAccept(ar);

                // Set socket settings
                client.ReceiveTimeout = this.DefaultReceiveTimeout;
                client.SendTimeout = this.DefaultSendTimeout;

                client.ReceiveBufferSize = this.DefaultReceiveBufferSize;
                client.SendBufferSize = this.DefaultSendBufferSize;

                // Attach the client
                container.AttachSocket(client).AllocateBuffer(this.DefaultReceiveBufferSize);

                // Add client to client list
                lock (mClientLock)
                {
                    this.mClients.Add(container);
                }

                // Wait for client's data
                client.BeginReceive(container.GetBuffer(), 0, container.GetBuffer().Length, SocketFlags.None, new AsyncCallback(HandleRead), container);

                // Call OnClientConnect event
                InvokeOnClientConnect(container.ClientId);
            }
            catch (Exception)
            {
                this.CloseClient(container);
            }
            finally
            {
                // The next accept is queued whether this one succeeded or not, so a single failed
                // client does not stop the server from accepting others.
                try
                {
                    if (this.mSocket != null)
                    {
                        // Once the listener has been closed, no new accept is queued and the loop
                        // ends.
                        if (this.mSocket.IsBound)
                        {
                            this.mSocket.BeginAccept(new AsyncCallback(HandleAccept), null);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>        
        /// <para en="Read incoming data.">Read incoming data.</para>
        /// <para tr="Gelen verileri okuyun.">Gelen verileri okuyun.</para>
        /// </summary>
        private void HandleRead(IAsyncResult ar)
        {
            ClientContainer client = null;
            Socket socket = null;
            var byteCount = 0;

            client = ar.AsyncState as ClientContainer;
            if (client == null) return;

            // A callback can still complete after CloseClient has removed this container, for
            // example when a socket is closed during Stop; without this check the same client
            // would be closed twice and OnClientDisconnect raised again.
            if (GetClient(client.ClientId) == null) return;

            socket = client.GetSocket();
            if (socket == null || socket.Connected == false)
            {
                CloseClient(client);
                return;
            }

            try
            {
                byteCount = socket.EndReceive(ar);
                if (byteCount > 0)
                {
                    client.TryAddToBuffer(byteCount);

                    // OnReceive fires only once the socket reports no more pending bytes, so
                    // several reads can be gathered into one payload; if bytes keep arriving, each
                    // chunk goes to the collector and the event waits until Available reaches
                    // zero.
                    if (socket.Available <= 0)
                    {
                        InvokeOnReceive(client, client.GetData());
                        // The collector is cleared after each OnReceive, so every event carries
                        // only the bytes gathered since the previous one.
                        client.ResetCollector();
                    }

                    // Each completed read queues the next one on the same buffer; when the peer
                    // closes, EndReceive returns zero and the client is closed instead.
                    socket.BeginReceive(client.GetBuffer(), 0, client.GetBuffer().Length, SocketFlags.None, new AsyncCallback(HandleRead), client);
                }
                else
                {
                    CloseClient(client);
                }
            }
            catch (Exception)
            {
                CloseClient(client);
            }
        }

        /// <summary>        
        /// <para en="It finalizes the previous send operation.">It finalizes the previous send operation.</para>
        /// <para tr="Önceki gönderme işlemini sonlandırır.">Önceki gönderme işlemini sonlandırır.</para>
        /// </summary>
        private void HandleSend(IAsyncResult ar)
        {
            ClientContainer container = null;
            Socket client = null;

            container = ar.AsyncState as ClientContainer;
            if (container == null) return;

            // Sends that complete after the client was removed are ignored, so a late completion
            // cannot raise a second disconnect.
            if (GetClient(container.ClientId) == null) return;

            client = container.GetSocket();

            try
            {
                if (client != null && client.Connected)
                {
                    client.EndSend(ar);
                }
                else
                {
                    CloseClient(container);
                }
            }
            catch (Exception)
            {
                CloseClient(container);
            }
        }

        /// <summary>        
        /// <para en="Dispose managed resources.">Dispose managed resources.</para>
        /// <para tr="Yönetilen kaynakları imha edin.">Yönetilen kaynakları imha edin.</para>
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here and do nothing.
            if (this.mIsDispose) return;

            if (disposing)
            {
                this.Tag = null;
                this.mStatus = ServerStatusType.None;
            }

            // The client list is copied before each container is disposed; the clients are not
            // closed one by one, so OnClientDisconnect is not raised during Dispose.
            ClientContainer[] arry = this.mClients.ToArray();

            for (var i = 0; i < arry.Length; i++)
            {
                arry[i].Dispose();
            }

            this.mClients.Clear();

            try
            {
                this.mSocket?.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                this.mSocket = null;
                // All subscribers are cleared so the disposed server keeps no handler objects
                // alive.
                this.OnChangeStatus = null;
                this.OnClientConnect = null;
                this.OnClientDisconnect = null;
                this.OnReceive = null;
            }

            mIsDispose = true;
        }

        /// <summary>
        /// <para en="It releases all resources used by this server.">It releases all resources used by this server.</para>
        /// <para tr="Bu sunucu tarafından kullanılan tüm kaynakları serbest bırakır.">Bu sunucu tarafından kullanılan tüm kaynakları serbest bırakır.</para>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
