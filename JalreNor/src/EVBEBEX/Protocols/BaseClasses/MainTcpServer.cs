namespace EVBEBEX.Protocols.BaseClasses
{
    using Arguments;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using CYSANIX.Sockets.Arguments;
    using CYSANIX.Sockets.Tcp;
    using Interfaces;

    /// <summary>
    /// Базовый класс TCP-сервера.
    /// </summary>
    public abstract class MainTcpServer : IProtocol, ISettingTcpServer
    {
        #region Переменные

        /// <summary> Событие на подключение клиента. </summary>
        /// <param name="sender"> Объект реализующий данный класс. </param>
        /// <param name="socket_id"> Id сокета, соединения с клиентом. </param>
        public event ConnectionStatusHandler ClientConnected;

        /// <summary> Событие на отключение клиента. </summary>
        /// <param name="sender"> Объект реализующий данный класс. </param>
        /// <param name="socket_id"> Id сокета, соединения с клиентом. </param>
        public event ConnectionStatusHandler ClientDisconnected;

        /// <summary> Событие получения данных. </summary>
        /// <param name="sender"> Объект реализующий данный класс. </param>
        /// <param name="packet"> Полученный пакет. </param>
        public event ReceiveEventHadler ReceiveData;

        /// <summary> Событие получения данных. Дублирует событие <see cref="ReceiveData"/>, применяется для совместимости с предыдущим API. </summary>
        /// <param name="sender"> Объект реализующий данный класс. </param>
        /// <param name="packet"> Полученный пакет. </param>
        public event ReceiveEventHadler ReceiveDataDouble;

        /// <summary> Событие на изменения состояния сервера. </summary>
        /// <param name="sender"> Объект реализующий данный класс. </param>
        /// <param name="status"> Состояние сервера. </param>
        public event ServerStatusHandler ServerStatus;

        /// <summary> Событие обратного вызова команды. </summary>
        /// <param name="sender"> Объект реализующий данный класс. </param>
        /// <param name="answer"> Состояние пакета. </param>
        public event CommandStatusHadler StatusData;

        /// <summary> Событие, срабатывающее при любой ошибке. </summary>
        public event EventHandler<DataErrorArgs> ErrorMessage;

        /// <summary> Событие, срабатывающее при любом обмене данными между сервером и клиентом. </summary>
        public event EventHandler<DataStreamArgs> DataStream;

        /// <summary> Текущее число клиентов. </summary>
        public int ClientsCount => SocketServer.ClientCount;

        /// <summary> Поддерживаются ли команды постановки на охрану. </summary>
        public virtual bool CommandsArm => false;

        /// <summary> Поддерживаются ли команды управления выходами. </summary>
        public virtual bool CommandsOuts => false;

        /// <summary>
        /// Флаг, запущено ли поддержание связи. Да, если запущено. 
        /// </summary>
        protected volatile bool ServerStart = false;

        /// <summary>
        /// Флаг, активно ли ожидание клиентов. Да, если активно.
        /// </summary>
        protected volatile bool ServerListening = false;

        /// <summary>
        /// Таймер ожидания в миллисекундах, после которого сервер вновь открывается.
        /// </summary>
        protected System.Timers.Timer WatchTimer = null;

        /// <summary>
        /// Таймер отправки сигнала поддержания связи.
        /// </summary>
        private System.Timers.Timer HeartbeatTimer = null;

        /// <summary>
        /// Объект TCP-сервера для поддержки соединения.
        /// </summary>
        protected TcpServer SocketServer = null;

        /// <summary> Получаемый пакет. </summary>
        public int ReceivePacket { get; protected set; }

        /// <summary>
        /// Serialises Start, Start(int) and Stop, including restarts from the watch timer.
        /// </summary>
        object sync_object = new();

        private SessionManager sessions_manager = new SessionManager();

        private PacketCleanup.PacketExpiryService expiry_service = new PacketCleanup.PacketExpiryService();

        private int PortValue;

        private int HeartbeatIntervalValue;

        /// <summary> Управление сессиями. </summary>
        public SessionManager SessionsManager { get => sessions_manager; private set => sessions_manager = value; }

        /// <summary>
        /// Gives access to the packet expiry service that Start and Stop clear.
        /// </summary>
        internal PacketCleanup.PacketExpiryService GetReceiveTracker()
        {
            return expiry_service;
        }

        /// <summary>
        /// The service set here is the one cleared by the following Start or Stop.
        /// </summary>
        internal void SetReceiveTracker(PacketCleanup.PacketExpiryService value)
        {
            expiry_service = value;
        }

        /// <summary> Тип протокола. </summary>
        public virtual ProtocolType DataType => ProtocolType.None;

        /// <summary> Тип конфигурации соединения. </summary>
        public ConnectionType SettingType => ConnectionType.TcpServer;

        /// <summary> Флаг, заполнившего обратного вызова пакетом. Да, если заполнился. </summary>
        public virtual bool FilterOnlyMain { get; set; } = true;

        /// <summary> Флаг, указывающий на считывание номеров в виде 16-ного счисления. Да, если в 16-ном счислении. </summary>
        public virtual bool NumberIsHEX { get; set; } = false;

        /// <summary> Время таймаута отсутствия ответа от устройства (сек.). </summary>
        public virtual int FilterTimeout { get; set; } = 3;

        /// <summary> Интервал отправки сигнала поддержания связи с клиентами (сек.). </summary>
        public virtual int HeartbeatInterval
        {
            get => HeartbeatIntervalValue;
            set
            {
                HeartbeatIntervalValue = value;
                HeartbeatTimer.Interval = value * 1000;
            }
        }

        public virtual int ServerPort
        {
            get
            {
                return PortValue;
            }
            set
            {
                PortValue = value;
            }
        }

        public bool IsServerStart => this.ServerStart;

        public bool IsListening => this.ServerListening;

        /// <summary> Пользовательские данные. </summary>
        public int Tag { get; set; } = -1;

        #endregion

        /// <summary> Создаёт TCP-сервер. </summary>
        public MainTcpServer()
        {
            this.SocketServer = CYSANIX.Sockets.SocketsFactory.TcpServer();
            this.WatchTimer = new System.Timers.Timer();
            // Default port is 15000 and default heartbeat is 30 s. Both are set before
            // InitializeEvents, which reads the heartbeat value.
            this.PortValue = 15000;
            this.HeartbeatIntervalValue = 30;
            this.HeartbeatTimer = new System.Timers.Timer();

            this.InitializeEvents();
        }

        /// <param name="port"> Порт подключения TCP-сервера. </param>
        /// <inheritdoc cref="MainTcpServer()"/>
        public MainTcpServer(int port)
        {
            this.SocketServer = CYSANIX.Sockets.SocketsFactory.TcpServer();
            this.WatchTimer = new System.Timers.Timer();
            this.PortValue = 15000;
            this.HeartbeatIntervalValue = 30;
            this.HeartbeatTimer = new System.Timers.Timer();
            // The port goes through the virtual setter after the default has been set. A derived
            // override of ServerPort runs here, before the derived constructor body.
            this.ServerPort = port;

            this.InitializeEvents();
        }

        private void InitializeEvents()
        {
            SocketServer.ListenerStatus += this.SocketServer_ServerStatus;

            // Both timers stay off until Start, so nothing is reopened or pinged before the server
            // is started.
            WatchTimer.Enabled = false;
            WatchTimer.Elapsed += WatchTimer_Elapsed;

            SocketServer.ClientDisconnect += this.SocketServer_CloseClientConnection;

            HeartbeatTimer.Elapsed += HeartbeatTimer_Elapsed;

            // Every 5000 ms the watch timer checks whether the listener has to be reopened.
            WatchTimer.Interval = 5000;
            SocketServer.ReceiveMessage += this.SocketServer_ReceiveMessage;

            // The interval starts here: 30 s gives 30 * 1000 = 30000 ms. Later assignments to
            // HeartbeatInterval set the timer too.
            HeartbeatTimer.Interval = this.HeartbeatInterval * 1000;
            SocketServer.ServerErrors += this.SocketServer_ServerErrors;

            HeartbeatTimer.Enabled = false;
            SocketServer.ClientConnect += this.SocketServer_OpenClientConnection;
        }

        #region Вызовы событий

        /// <summary> Вызов события «<see cref="ClientConnected"/> ». </summary>
        /// <param name="socket_id"> Id сокета, соединения с клиентом. </param>
        protected void CallClientConnected(nint socket_id)
        {
            // Each event is raised on a thread pool task. Handlers run asynchronously and in no
            // fixed order relative to other events, and their exceptions do not reach the caller.
            Task.Factory.StartNew(() =>
            {
                this.ClientConnected?.Invoke(this, socket_id);
            });
        }

        /// <summary> Вызов события «<see cref="ClientDisconnected"/> ». </summary>
        /// <param name="socket_id"> Id сокета, соединения с клиентом. </param>
        protected void CallClientDisonnected(nint socket_id)
        {
            Task.Factory.StartNew(() =>
            {
                this.ClientDisconnected?.Invoke(this, socket_id);
            });
        }

        /// <summary> Вызов события «<see cref="ReceiveData"/> ». </summary>
        /// <param name="packet"> Полученный пакет. </param>
        protected void CallReceiveData(ItemMainPacket packet)
        {
            Task.Factory.StartNew(() =>
            {
                this.ReceiveData?.Invoke(this, packet);
            });
        }

        /// <summary> Вызов события «<see cref="ReceiveDataDouble"/> ». </summary>
        /// <param name="packet"> Полученный пакет. </param>
        protected void CallReceiveDataDouble(ItemMainPacket packet)
        {
            Task.Factory.StartNew(() =>
            {
                this.ReceiveDataDouble?.Invoke(this, packet);
            });
        }

        /// <summary> Вызов события «<see cref="ServerStatus"/> ». </summary>
        /// <param name="status"> Состояние сервера. </param>
        protected void CallServerStatus(ServerStatus status)
        {
            Task.Factory.StartNew(() =>
            {
                this.ServerStatus?.Invoke(this, status);
            });
        }

        /// <summary> Вызов события «<see cref="StatusData"/> ». </summary>
        /// <param name="packet"> Состояние команды. </param>
        protected void CallStatusData(ItemAnswerPacket packet)
        {
            Task.Factory.StartNew(() =>
            {
                this.StatusData?.Invoke(this, packet);
            });
        }

        protected void CallErrorMessage(DataErrorArgs value)
        {
            Task.Factory.StartNew(() =>
            {
                this.ErrorMessage?.Invoke(this, value);
            });
        }

        /// <summary> Вызов события «<see cref="DataStream"/> ». </summary>
        /// <param name="value"> Данные обмена. </param>
        protected void CallDataStream(DataStreamArgs value)
        {
            Task.Factory.StartNew(() =>
            {
                this.DataStream?.Invoke(this, value);
            });
        }
        #endregion

        /// <summary> Событие срабатывания таймера приостановки. </summary>
        /// <param name="sender"> Объект таймера. </param>
        /// <param name="e"> Значение времени таймера приостановки. </param>
        private void WatchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The port is reopened only while the server is meant to be running. A port dropped
            // after Stop stays closed: the check is made under the lock that Stop holds.
            lock (sync_object)
            {
                if (ServerStart)
                {
                    if (!SocketServer.IsListen)
                    {
                        // Reopens on the current ServerPort. Start(int) takes the same lock that
                        // Start and Stop hold, so a reopen cannot interleave with them.
                        Start(ServerPort);
                    }
                }
            }
        }

        /// <summary> Обмен с устройством через таймер. </summary>
        private void HeartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The heartbeat is one byte with value zero, sent to every connected client.
            this.SendHeartbeat(new byte[1]);
        }

        /// <summary> Событие закрытия соединения с клиентом. </summary>
        protected internal virtual void SocketServer_CloseClientConnection(object sender, ClientConnectionArgs e)
        {
            // The session is removed before the disconnect event is raised, so handlers no longer
            // find it in SessionsManager.
            this.SessionsManager.RemoveBySocketId(e.ClientID);
            CallClientDisonnected(e.ClientID);
        }

        /// <summary> Событие установки нового соединения с клиентом. </summary>
        protected internal virtual void SocketServer_OpenClientConnection(object sender, ClientConnectionArgs e)
        {
            CallClientConnected(e.ClientID);
        }

        /// <summary> Событие об ошибке сервера. </summary>
        protected internal virtual void SocketServer_ServerErrors(object sender, ErrorServerArgs e)
        {
            // Every server error is reported as text made of the error type followed by the
            // message.
            CallErrorMessage(new DataErrorArgs(e.Type.ToString() + "  " + e.Message));

            switch (e.Type)
            {
                case CYSANIX.Sockets.ServerErrorType.InitServerError:
                    // This raises ServerStatus synchronously on the socket library's thread,
                    // unlike CallServerStatus. Only init and listen failures are reported as
                    // Error. Other error types only produce ErrorMessage.
                    this.ServerStatus?.Invoke(this, EVBEBEX.Protocols.ServerStatus.Error);
                    return;
                case CYSANIX.Sockets.ServerErrorType.StartListenError:
                    this.ServerStatus?.Invoke(this, EVBEBEX.Protocols.ServerStatus.Error);
                    return;
            }
        }

        /// <summary> Событие об изменении состояния сервера. </summary>
        protected internal virtual void SocketServer_ServerStatus(object sender, CYSANIX.Sockets.ServerStatus e)
        {
            switch (e)
            {
                case CYSANIX.Sockets.ServerStatus.Start:
                    // ServerListening follows the listener state reported by the socket library,
                    // not the Start and Stop calls.
                    this.ServerListening = true;
                    CallServerStatus(EVBEBEX.Protocols.ServerStatus.Listen);
                    break;

                case CYSANIX.Sockets.ServerStatus.Stop:
                    this.ServerListening = false;
                    CallServerStatus(EVBEBEX.Protocols.ServerStatus.Stop);
                    break;
            }
        }

        /// <summary> Событие об отправке команды серверу. </summary>
        protected internal virtual void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
        {
            // Every received message is reported as Read traffic. Parsing is left to derived
            // classes.
            CallDataStream(new DataStreamArgs(e.MessageBytes, DataStreamType.Read));
        }

        /// <summary> Отключает определенный клиент. </summary>
        /// <param name="socket_id"> Сокет соединения с клиентом. </param>
        public void Kick(nint socket_id)
        {
            // The socket library closes the connection. The disconnect event and session removal
            // follow from its ClientDisconnect callback.
            this.SocketServer.Kick(socket_id);
        }

        /// <summary> Отправить сообщение подключенному клиенту. </summary>
        /// <param name="socket_id"> Сокет соединения с клиентом. </param>
        /// <param name="data"> Данные сообщения. </param>
        public void Send(nint socket_id, byte[] data)
        {
            // DataStream is raised before the send, so it reports the bytes even if the send then
            // fails.
            this.CallDataStream(new DataStreamArgs(data, DataStreamType.Write));
            this.SocketServer.Send(socket_id, data);
        }

        /// <summary> Запустить TCP-сервер. </summary>
        public void Start()
        {
            lock (sync_object)
            {
                if (this.SocketServer.IsListen)
                {
                    // The watch timer is turned off before the listener stops, so it does not see
                    // a closed port and restart it in the middle of this call. It is turned back
                    // on below.
                    this.WatchTimer.Enabled = false;
                    this.SocketServer.Stop();
                }

                // Packets still held from the previous run are dropped before listening starts
                // again.
                this.expiry_service.ClearPackets();

                this.ReceivePacket = 0;
                this.ServerStart = true;
                this.WatchTimer.Enabled = true;
                this.HeartbeatTimer.Enabled = true;
                this.SocketServer.Start(this.ServerPort);
            }
        }

        /// <summary> Запустить TCP-сервер. </summary>
        /// <param name="port"> Порт подключения устройства. </param>
        public void Start(int port)
        {
            lock (sync_object)
            {
                // A zero or negative port is ignored and the last ServerPort is kept. This is how
                // the watch timer restarts without changing the port.
                if (port > 0)
                    this.ServerPort = port;

                if (this.SocketServer.IsListen)
                {
                    this.WatchTimer.Enabled = false;
                    this.SocketServer.Stop();
                }

                this.expiry_service.ClearPackets();

                // Unlike Start(), this overload leaves ReceivePacket as it is.
                this.ServerStart = true;
                this.WatchTimer.Enabled = true;
                this.HeartbeatTimer.Enabled = true;
                this.SocketServer.Start(this.ServerPort);
            }
        }

        /// <summary> Остановить TCP-сервер. </summary>
        public void Stop()
        {
            lock (sync_object)
            {
                // ServerStart is cleared first, so a WatchTimer tick that is already running finds
                // it false and does not reopen the port.
                this.ServerStart = false;
                this.WatchTimer.Enabled = false;
                this.HeartbeatTimer.Enabled = false;
                this.SocketServer.Stop();

                // Held packets are dropped after the listener is stopped, so no packet from this
                // run remains for the next Start.
                this.expiry_service.ClearPackets();

                this.ReceivePacket = 0;
            }
        }

        /// <summary> Отправление однобайтового значения для поддержания соединения с клиентом. </summary>
        /// <param name="data"> Данные сообщения. </param>
        protected internal virtual void SendHeartbeat(byte[] data)
        {
            // ToArray takes a snapshot, so clients that connect or disconnect during the loop do
            // not change the collection being enumerated.
            foreach (var item in this.SocketServer.ConnectionList.ToArray())
            {
                this.Send(item.SocketID, data);
            }
        }
    }
}
