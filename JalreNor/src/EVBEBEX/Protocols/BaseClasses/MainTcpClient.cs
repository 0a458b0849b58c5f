/*
 * Wraps a socket client in an abstract base for protocol clients that connect, reconnect, queue
 * outgoing packets and send heartbeats. Connect starts a watch timer and a heartbeat timer and
 * opens the socket on a background task, and Disconnect stops them. Every five seconds the watch
 * timer either reconnects a dropped connection or passes the next queued packet to SendFromQueue,
 * which derived classes override. Socket callbacks update the volatile connection flags and are
 * passed on as the public events. Each event is raised on its own pool task, so handlers never run
 * on the socket or timer thread.
 */
using CYSANIX.Sockets.Arguments;
using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.Interfaces;
using Localization;
using PacketQueueing;
using System;
using System.Threading.Tasks;
using System.Timers;
using TcpClient = CYSANIX.Sockets.Tcp.TcpClient;

namespace EVBEBEX.Protocols.BaseClasses
{
    /// <summary>
    /// The base constructor calls InitializeClient, which reads the virtual HeartbeatInterval, so
    /// an override of that property runs before the derived constructor body.
    /// </summary>
    public abstract class MainTcpClient : IProtocolClient, ISettingTcpClient
    {
        /// <summary>
        /// Событие о текущем статусе клиента
        /// </summary>
        public event ClientStatusHandler ClientStatus;
        /// <summary>
        /// Событие об отправки пакета
        /// </summary>
        public event SendStatusHadler SendStatus;
        /// <summary>
        /// Событие возникновения ошибки со стороны клиента
        /// </summary>
        public event EventHandler<DataErrorArgs> ErrorMessage;
        /// <summary>
        /// Событие о передачи и приеме данных
        /// </summary>
        public event EventHandler<DataStreamArgs> DataStream;

        /// <summary>
        /// Тип протокола
        /// </summary>
        public virtual ProtocolType DataType
        {
            get
            {
                return ProtocolType.None;
            }
        }

        /// <summary>
        /// Тип клиента
        /// </summary>
        public ConnectionType SettingType
        {
            get
            {
                return ConnectionType.TcpClient;
            }
        }

        /// <summary>
        /// When false, the watch timer does not reconnect after the socket drops, and the client
        /// stays started but unconnected until Connect is called again.
        /// </summary>
        private bool alwaysConnected = true;
		public bool AlwaysConnected
		{
			get
			{
				return alwaysConnected;
			}
			set
			{
				alwaysConnected = value;
			}
		}

        /// <summary>
        /// Within this class the value is only ever reset to zero, by Disconnect and by
        /// Connect(host, port).
        /// </summary>
        private int sendingPacket;
		/// <summary>
		/// Пакетов в очереди на отправку
		/// </summary>
		public int SendingPacket
		{
			get
			{
				return sendingPacket;
			}
			set
			{
				sendingPacket = value;
			}
		}

        private int tag = -1;
		/// <summary>
		/// Тэг
		/// </summary>
		public int Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

        private string serverHost = (string)AssemblyCryptoHelper.DecryptStringAt(4120);
		/// <summary>
		/// Хост сервера
		/// </summary>
		public string ServerHost
		{
			get
			{
				return serverHost;
			}
			set
			{
				serverHost = value;
			}
		}

        private int serverPort = 3000;
		/// <summary>
		/// Порт сервера
		/// </summary>
		public int ServerPort
		{
			get
			{
				return serverPort;
			}
			set
			{
				serverPort = value;
			}
		}

        /// <summary>
        /// ClientStart stays true after an unexpected drop and becomes false only in Disconnect,
        /// which is what lets the watch timer tell a lost connection from a deliberate stop.
        /// </summary>
        protected volatile bool ClientStart;
		/// <summary>
		/// Статус клиента
		/// </summary>
		public bool IsClientStart
		{
			get
			{
				return ClientStart;
			}
		}

        /// <summary>
        /// Both flags are volatile because timer ticks and socket callbacks read and write them
        /// from pool threads.
        /// </summary>
        protected volatile bool ClientConnected;
		/// <summary>
		/// Статус соединения
		/// </summary>
		public bool IsClientConnected
		{
			get
			{
				return ClientConnected;
			}
		}

        /// <summary>
        /// The timer interval is computed from this once, during construction, so a later change to
        /// the value does not alter the running heartbeat period.
        /// </summary>
        private int heartbeatInterval = 30;
		/// <summary>
        /// Интервал сердцебиения в секундах
        /// </summary>
		public virtual int HeartbeatInterval
		{
			get
			{
				return heartbeatInterval;
			}
			set
			{
				heartbeatInterval = value;
			}
		}

        protected TcpClient SocketClient = new TcpClient();
        protected System.Timers.Timer WatchTimer = new System.Timers.Timer();
        private System.Timers.Timer heartbeatTimer = new System.Timers.Timer();
        /// <summary>
        /// Connect, Disconnect, Send and both timer handlers all use this queue, and the timers
        /// touch it from pool threads.
        /// </summary>
        internal PacketQueue SendQueue = new PacketQueue();
        private object syncRoot = new object();

        private object SyncRoot
        {
            get
            {
                return syncRoot;
            }
            set
            {
                syncRoot = value;
            }
        }

        internal MainTcpClient()
        {
            InitializeClient();
        }

        internal MainTcpClient(string host, int port)
        {
            ServerHost = host;
            ServerPort = port;
            InitializeClient();
        }

        private void InitializeClient()
        {
            // Five thousand milliseconds fixes how often reconnects are attempted and how quickly
            // queued packets after the first are sent.
            WatchTimer.Interval = 5000.0;
            WatchTimer.Enabled = false;
            WatchTimer.Elapsed += WatchTimer_Elapsed;
            // With the default of 30 seconds this gives 30000 milliseconds.
            heartbeatTimer.Interval = HeartbeatInterval * 1000;
            heartbeatTimer.Enabled = false;
            heartbeatTimer.Elapsed += HeartbeatTimer_Elapsed;
            SocketClient.ClientErrors += SocketClient_ClientErrors;
            SocketClient.Connected += SocketClient_Connected;
            SocketClient.Disconnected += SocketClient_Disconnected;
            SocketClient.ReceiveMessage += SocketClient_ReceiveMessage;
        }

        /// <summary>
        /// Дополнительный метод вызова события статуса клиента
        /// </summary>
        protected void CallClientStatus(ClientStatus value)
        {
            // Because each call starts its own task, two events raised in quick succession, for
            // example Connect and then Disconnect, may reach handlers in either order.
            Task.Factory.StartNew(delegate
            {
                ClientStatus?.Invoke(this, value);
            });
        }

        /// <summary>
        /// Дополнительный метод вызова события отправленного пакета
        /// </summary>
        protected void CallSendStatus(ItemMainPacket value)
        {
            Task.Factory.StartNew(delegate
            {
                SendStatus?.Invoke(this, value);
            });
        }

        /// <summary>
        /// Дополнительный метод вызова события возвращения ошибки со стороны клиента
        /// </summary>
        protected void CallErrorMessage(DataErrorArgs value)
        {
            Task.Factory.StartNew(delegate
            {
                ErrorMessage?.Invoke(this, value);
            });
        }

        /// <summary>
        /// Дополнительный метод вызова события передачи и приема данных
        /// </summary>
        protected void CallDataStream(DataStreamArgs value)
        {
            Task.Factory.StartNew(delegate
            {
                DataStream?.Invoke(this, value);
            });
        }

        private void HeartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A heartbeat goes out only while nothing is queued, so real traffic takes the place
            // of the keep-alive; the payload is a single zero byte.
            if (SendQueue.PacketCount() == 0)
            {
                SendHeartbeat(new byte[1]);
            }
        }

        private void WatchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Reconnecting takes priority; a tick that reconnects sends nothing from the queue.
            // While a connect attempt is still pending the socket is set, so no second attempt
            // starts on top of it.
            if (ClientStart && !SocketClient.IsConnected && SocketClient.Socket == null && AlwaysConnected)
            {
                Connect();
                return;
            }
            // Only one packet is taken per tick, so a backlog of ten packets needs about ten
            // ticks, roughly fifty seconds, unless a derived class sends faster.
            if (ClientStart && SocketClient.IsConnected && SendQueue.HasPendingPacket())
            {
                SendFromQueue(SendQueue.TakeNextPacket());
            }
        }

        /// <summary>
        /// Обработка получения данных
        /// </summary>
        protected internal virtual void SocketClient_ReceiveMessage(object sender, ReceiveClientArgs e)
        {
            CallDataStream(new DataStreamArgs(e.MessageBytes, DataStreamType.Read));
        }

        /// <summary>
        /// Обработка обрыва соединения
        /// </summary>
        protected internal virtual void SocketClient_Disconnected(object sender, EventArgs e)
        {
            // Only the connection flag changes here, and ClientStart stays set, so the next watch
            // tick reconnects if AlwaysConnected is true.
            ClientConnected = false;
            CallClientStatus(EVBEBEX.Protocols.ClientStatus.Disconnect);
        }

        /// <summary>
        /// Обработка если соединение установлено
        /// </summary>
        protected internal virtual void SocketClient_Connected(object sender, EventArgs e)
        {
            ClientConnected = true;
            CallClientStatus(EVBEBEX.Protocols.ClientStatus.Connect);
        }

        /// <summary>
        /// Обработка возникающих ошибок
        /// </summary>
        protected internal virtual void SocketClient_ClientErrors(object sender, ErrorClientArgs e)
        {
            // The error text is the error type, then a string returned by DecryptStringAt, then
            // the socket message.
            CallErrorMessage(new DataErrorArgs(e.Type.ToString() + AssemblyCryptoHelper.DecryptStringAt(4142) + e.Message));
        }

        /// <summary>
        /// Соединение с сервером
        /// </summary>
        public void Connect()
        {
            // The lock serializes Connect and Disconnect, including the Connect that the watch
            // timer makes when reconnecting.
            lock (SyncRoot)
            {
                if (SocketClient.IsConnected)
                {
                    // The watch timer is stopped before the socket is closed so that a tick during
                    // the disconnect does not start its own reconnect.
                    WatchTimer.Enabled = false;
                    SocketClient.Disconnect();
                }
                // The queue is emptied on every call, so packets still pending when the watch
                // timer reconnects are dropped.
                SendQueue.ClearPackets();
                // ClientStart is set before the timers are enabled so their first ticks see the
                // client as started.
                ClientStart = true;
                WatchTimer.Enabled = true;
                heartbeatTimer.Enabled = true;
                CallClientStatus(EVBEBEX.Protocols.ClientStatus.Connection);
                // The socket connect runs on a pool task, so the method returns while the lock is
                // still held, before the connection exists; the Connected callback reports success
                // later.
                Task.Factory.StartNew(delegate
                {
                    SocketClient.Connect(ServerHost, ServerPort);
                });
            }
        }

        /// <summary>
        /// Соединение с сервером
        /// </summary>
        /// <param name="host">Хост сервера</param>
        /// <param name="port">Порт сервера</param>
        public void Connect(string host, int port)
        {
            // Unlike the parameterless overload, this one also resets SendingPacket to zero.
            lock (SyncRoot)
            {
                ServerHost = host;
                ServerPort = port;
                if (SocketClient.IsConnected)
                {
                    WatchTimer.Enabled = false;
                    SocketClient.Disconnect();
                }
                SendQueue.ClearPackets();
                SendingPacket = 0;
                ClientStart = true;
                WatchTimer.Enabled = true;
                heartbeatTimer.Enabled = true;
                CallClientStatus(EVBEBEX.Protocols.ClientStatus.Connection);
                Task.Factory.StartNew(delegate
                {
                    SocketClient.Connect(ServerHost, ServerPort);
                });
            }
        }

        /// <summary>
        /// Разорвать соединение с сервером
        /// </summary>
        public void Disconnect()
        {
            lock (SyncRoot)
            {
                // ClientStart is cleared first so that a watch tick already running does not
                // reconnect behind this call.
                ClientStart = false;
                WatchTimer.Enabled = false;
                heartbeatTimer.Enabled = false;
                SendingPacket = 0;
                SendQueue.ClearPackets();
                SocketClient.Disconnect();
                CallClientStatus(EVBEBEX.Protocols.ClientStatus.Disconnect);
            }
        }

        /// <summary>
        /// Отправка данных
        /// </summary>
        /// <param name="data">Пакет отправки</param>
        public void Send(ItemMainPacket data)
        {
            // The packet is handed to SendFromQueue right away only when the queue reports no
            // current packet and a count of exactly one; any other packet waits for a watch tick.
            SendQueue.AddIfAbsent(data);
            if (SendQueue.GetCurrentPacket() == null && SendQueue.PacketCount() == 1)
            {
                SendFromQueue(SendQueue.TakeNextPacket());
            }
        }

        /// <summary>
        /// Raw bytes skip the queue and the connection check: the Write event is raised and the
        /// bytes are passed straight to the socket.
        /// </summary>
        public void Send(byte[] data)
        {
            CallDataStream(new DataStreamArgs(data, DataStreamType.Write));
            SocketClient.Send(data);
        }

        /// <summary>
        /// Отправка данных из очереди
        /// </summary>
        /// <param name="packet">Пакет отправки</param>
        protected internal virtual void SendFromQueue(ItemMainPacket packet)
        {
        }

        /// <summary>
        /// Отправка данных сердцебиения
        /// </summary>
        /// <param name="data">Пакет отправки</param>
        protected internal virtual void SendHeartbeat(byte[] data)
        {
            // The connection check means a heartbeat tick while the socket is down sends nothing
            // and raises no Write event.
            if (SocketClient.IsConnected)
            {
                Send(data);
            }
        }
    }
}
