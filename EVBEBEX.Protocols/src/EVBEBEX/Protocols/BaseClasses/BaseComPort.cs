/*
 * Base for serial-port protocols: it configures a SerialPort from its own settings, opens it on
 * Start, and passes each chunk of received bytes to the derived class's ParseData after appending
 * it to ByteBuff. While listening, a watch timer (5000 ms) reopens the port if it is closed, and a
 * heartbeat timer writes through SendHeartbeat. Start, Stop, the watch timer and the buffer
 * methods all share one lock object. The port is not opened and no data flows until Start is
 * called. Status, error, traffic and packet notifications are raised on thread pool tasks, not on
 * the calling thread.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.Interfaces;
using System.Timers;

namespace EVBEBEX.Protocols.BaseClasses
{
    /// <summary>
    /// A derived class supplies ParseData and may override the virtual settings, DataType and
    /// SendHeartbeat.
    /// </summary>
    public abstract class BaseComPort : IProtocol, ISettingCom
    {
        public event ReceiveEventHadler ReceiveData;

        public event ReceiveEventHadler ReceiveDataDouble;

        public event CommandStatusHadler StatusData;

        public event ServerStatusHandler ServerStatus;

        public event EventHandler<DataErrorArgs> ErrorMessage;

        public event EventHandler<DataStreamArgs> DataStream;

        public event ComStatusHandler ComStatus;

        public virtual ProtocolType DataType
        {
            get
            {
                return ProtocolType.None;
            }
        }

        public ConnectionType SettingType
        {
            get
            {
                return ConnectionType.COM;
            }
        }

        /// <summary>
        /// Set to 0 by Start() and Stop() but left unchanged by Start(string, int).
        /// </summary>
        public int ReceivePacket
        {
            get; protected set;
        }

        public bool CommandsArm
        {
            get
            {
                return false;
            }
        }

        public bool CommandsOuts
        {
            get
            {
                return false;
            }
        }

        public virtual int FilterTimeout { get; set; } = 3;

        public virtual bool FilterOnlyMain { get; set; } = true;

        public virtual bool NumberIsHEX { get; set; }

        /// <summary>
        /// Value in seconds, read once by Setup during construction: 30 gives a 30000 ms timer.
        /// Later changes do not reach the timer in this class.
        /// </summary>
        public virtual int HeartbeatInterval { get; set; } = 30;

        public int Tag { get; set; } = -1;

        public int ReadTimeout { get; set; } = 300;

        public int WriteTimeout { get; set; } = 300;

        public bool IsListening
        {
            get
            {
                return ComListening;
            }
        }

        /// <summary>
        /// Marked volatile because IsListening and the watch timer read it from threads other than
        /// the one that calls Start or Stop.
        /// </summary>
        protected volatile bool ComListening = false;

        public virtual string ComPort { get; set; } = "COM1";

        public virtual int ComSpeed { get; set; } = 9600;

        public virtual Parity Parity { get; set; } = Parity.None;

        public virtual int DataBits { get; set; } = 8;

        public virtual Handshake Handshake { get; set; } = Handshake.None;

        public virtual StopBits StopBits { get; set; } = StopBits.One;

        public virtual int BufferInput { get; set; } = 1024;

        public virtual int BufferOutput { get; set; } = 1024;

        public virtual bool DtrEnable { get; set; }

        internal PacketFilter GetReceiveTracker()
        {
            return receiveTracker;
        }

        internal void SetReceiveTracker(PacketFilter value)
        {
            receiveTracker = value;
        }

        private PacketFilter receiveTracker = new PacketFilter();
        protected SerialPort serialPort = new SerialPort();
        /// <summary>
        /// These are System.Timers timers, so Elapsed runs on thread pool threads and can overlap
        /// with Start, Stop and the receive handler.
        /// </summary>
        protected Timer WatchTimer = new Timer();
        protected Timer HeartbeatTimer = new Timer();

        /// <summary>
        /// Each add or clear replaces the whole array rather than changing it, so a reference a
        /// reader already holds never changes under it.
        /// </summary>
        public byte[] ByteBuff { get; private set; } = new byte[0];

        public BaseComPort()
        {
            this.Setup();
        }

        public BaseComPort(string port, int speed)
        {
            this.ComPort = port;
            this.ComSpeed = speed;
            this.Setup();
        }

        /// <summary>
        /// Handlers are attached once per instance. Both timers stay disabled until Start.
        /// </summary>
        private void Setup()
        {
            this.WatchTimer.Interval = 5000.0;
            this.WatchTimer.Enabled = false;
            this.WatchTimer.Elapsed += new ElapsedEventHandler(this.BaseComPort_Elapsed);
            this.HeartbeatTimer.Interval = (double)(this.HeartbeatInterval * 1000);
            this.HeartbeatTimer.Enabled = false;
            this.HeartbeatTimer.Elapsed += new ElapsedEventHandler(this.HeartbeatTimer_Elapsed);
            this.serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.SerialPort_ErrorReceived);
            this.serialPort.DataReceived += new SerialDataReceivedEventHandler(this.SerialPort_DataReceived);
        }

        /// <summary>
        /// Runs inside Start before each Open, so changes to the port settings take effect only at
        /// the next Start.
        /// </summary>
        private void SetupSerialPort()
        {
            this.serialPort.PortName = this.ComPort;
            this.serialPort.BaudRate = this.ComSpeed;
            this.serialPort.Parity = this.Parity;
            this.serialPort.DataBits = this.DataBits;
            this.serialPort.DtrEnable = this.DtrEnable;
            this.serialPort.ReadTimeout = this.ReadTimeout;
            this.serialPort.WriteTimeout = this.WriteTimeout;
            this.serialPort.ReadBufferSize = this.BufferInput;
            this.serialPort.WriteBufferSize = this.BufferOutput;
            this.serialPort.Handshake = this.Handshake;
            this.serialPort.StopBits = this.StopBits;
        }

        /// <summary>
        /// Отправка данных в порт.
        /// </summary>
        /// <param name="data">Массив байт.</param>
        public void Send(byte[] data)
        {
            // The Write notification is raised before the IsOpen check, so subscribers see it even
            // when the port is closed and nothing is written.
            this.CallDataStream(new DataStreamArgs(data, DataStreamType.Write));
            try
            {
                if (this.serialPort.IsOpen)
                {
                    this.serialPort.Write(data, 0, data.Length);
                }
            }
            catch (TimeoutException ex)
            {
                this.CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
                this.CallComStatus(EVBEBEX.Protocols.ComStatus.Timeout);
                // After a write timeout, Start() closes and reopens the port and clears the
                // buffer, the tracker and ReceivePacket. Exceptions other than TimeoutException
                // reach the caller.
                this.Start();
            }
        }

        private void BaseComPort_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Reconnects only after Start and before Stop, and only when the port has dropped or
            // failed to open. The check is made under Stop's lock.
            lock (this.lockObject)
            {
                if (this.ComListening && !this.serialPort.IsOpen)
                {
                    // Start(string, int) takes the same lock, which the same thread may re-enter.
                    // Passing the current port and speed means only the reopen happens.
                    this.Start(this.ComPort, this.ComSpeed);
                }
            }
        }

        private void HeartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Writes a single zero byte, through the overridable SendHeartbeat.
            this.SendHeartbeat(new byte[1]);
        }

        protected void CallReceiveData(ItemMainPacket packet)
        {
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a null call. Each notification runs as its own task, so the
            // order in which subscribers see different events is not guaranteed.
            Task.Factory.StartNew(() =>
            {
                ReceiveEventHadler receiveData = this.ReceiveData;
                if (receiveData == null)
                {
                    return;
                }
                receiveData(this, packet);
            });
        }

        protected void CallReceiveDataDouble(ItemMainPacket packet)
        {
            Task.Factory.StartNew(() =>
             {
                 ReceiveEventHadler receiveDataDouble = this.ReceiveDataDouble;
                 if (receiveDataDouble == null)
                 {
                     return;
                 }
                 receiveDataDouble(this, packet);
             });
        }

        protected void CallComStatus(ComStatus status)
        {
            Task.Factory.StartNew(() =>
             {
                 ComStatusHandler comStatus = this.ComStatus;
                 if (comStatus == null)
                 {
                     return;
                 }
                 comStatus(this, status);
             });
        }

        protected void CallErrorMessage(DataErrorArgs value)
        {
            Task.Factory.StartNew(() =>
            {
                EventHandler<DataErrorArgs> errorMessage = this.ErrorMessage;
                errorMessage?.Invoke(this, value);
            });
        }

        protected void CallDataStream(DataStreamArgs value)
        {
            Task.Factory.StartNew(() =>
            {
                EventHandler<DataStreamArgs> dataStream = this.DataStream;
                dataStream?.Invoke(this, value);
            });
        }

        protected void ByteBuffAdd(byte[] value)
        {
            lock (this.lockObject)
            {
                // Each call allocates a new array of the combined length: a 10-byte buffer plus a
                // 4-byte chunk gives a new 14-byte array. The buffer grows until something calls
                // ByteBuffClear.
                this.ByteBuff = this.ByteBuff.Concat(value).ToArray<byte>();
            }
        }

        protected void ByteBuffClear()
        {
            lock (this.lockObject)
            {
                this.ByteBuff = new byte[0];
            }
        }

        protected internal virtual void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            this.CallErrorMessage(new DataErrorArgs(e.EventType.ToString()));
        }

        protected internal virtual void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // BytesToRead is sampled before the read. Read may return fewer bytes than that, so
            // the array is trimmed to the count actually read.
            SerialPort serialPort = (SerialPort)sender;
            int bytesToRead = serialPort.BytesToRead;
            try
            {
                byte[] data = new byte[bytesToRead];
                // Only the bytes actually read are passed on.
                Array.Resize(ref data, serialPort.Read(data, 0, bytesToRead));
                this.ByteBuffAdd(data);
                this.CallDataStream(new DataStreamArgs(data, DataStreamType.Read));
                // ParseData runs on the serial port's event thread, after the bytes are already in
                // ByteBuff. Exceptions it throws are caught below and reported as ErrorMessage.
                this.ParseData(data);
            }
            catch (Exception ex)
            {
                this.CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// Guards the open and close sequence, the watch check and every ByteBuff replacement.
        /// </summary>
        private object lockObject = new object(); // Локальная блокировка (для lock).

        /// <summary>
        /// Receives only the chunk just read. ByteBuff holds every byte since the last clear.
        /// </summary>
        internal abstract void ParseData(byte[] data);

        /// <summary>
        /// Запускает прием данных.
        /// </summary>
        public void Start()
        {
            object lockObject = this.lockObject;
            lock (lockObject)
            {
                // An open port is closed first so that the current settings are applied on reopen.
                // The watch timer is paused so it cannot reopen the port mid-close.
                if (this.serialPort.IsOpen)
                {
                    this.WatchTimer.Enabled = false;
                    try
                    {
                        this.serialPort.Close();
                        this.CallComStatus(EVBEBEX.Protocols.ComStatus.Disconnect);
                    }
                    catch (Exception exServer)
                    {
                        this.CallErrorMessage(new DataErrorArgs(exServer.StackTrace, exServer.Message));
                        this.CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                    }
                }
                this.GetReceiveTracker().ClearPackets();
                this.ReceivePacket = 0;
                // Listening and both timers are switched on before Open is attempted. If Open
                // fails, the watch timer keeps retrying every interval until Stop.
                ComListening = true;
                this.WatchTimer.Enabled = true;
                this.HeartbeatTimer.Enabled = true;
                this.ByteBuffClear();
                try
                {
                    this.SetupSerialPort();
                    // Open throws when the port name is absent or the port is busy. That is
                    // reported as Error and left to the watch timer.
                    this.serialPort.Open();
                    this.CallComStatus(EVBEBEX.Protocols.ComStatus.Connect);
                }
                catch (Exception exServer)
                {
                    this.CallErrorMessage(new DataErrorArgs(exServer.StackTrace, exServer.Message));
                    this.CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                }
            }
        }

        public void Start(string port, int speed)
        {
            object lockObject = this.lockObject;
            lock (lockObject)
            {
                // The new port and speed are stored before the close and reopen, so
                // SetupSerialPort applies them.
                if (this.ComSpeed != speed)
                {
                    this.ComSpeed = speed;
                }
                if (!this.ComPort.Equals(port))
                {
                    this.ComPort = port;
                }
                if (this.serialPort.IsOpen)
                {
                    this.WatchTimer.Enabled = false;
                    try
                    {
                        this.serialPort.Close();
                        this.CallComStatus(EVBEBEX.Protocols.ComStatus.Disconnect);
                    }
                    catch (Exception exServer)
                    {
                        this.CallErrorMessage(new DataErrorArgs(exServer.StackTrace, exServer.Message));
                        this.CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                    }
                }
                // Unlike Start(), ReceivePacket is not reset here.
                this.GetReceiveTracker().ClearPackets();
                this.ComListening = true;
                this.WatchTimer.Enabled = true;
                this.HeartbeatTimer.Enabled = true;
                this.ByteBuffClear();
                try
                {
                    this.SetupSerialPort();
                    this.serialPort.Open();
                    this.CallComStatus(EVBEBEX.Protocols.ComStatus.Connect);
                }
                catch (Exception exServer)
                {
                    this.CallErrorMessage(new DataErrorArgs(exServer.StackTrace, exServer.Message));
                    this.CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                }
            }
        }

        /// <summary>
        /// Останавливает прием данных.
        /// </summary>
        public void Stop()
        {
            object lockObject = this.lockObject;
            lock (lockObject)
            {
                // Clearing the flag first, under the lock, stops the watch timer from reopening
                // the port after it is closed.
                this.ComListening = false;
                this.WatchTimer.Enabled = false;
                this.HeartbeatTimer.Enabled = false;
                this.ByteBuffClear();
                try
                {
                    // There is no IsOpen check here, unlike Start, so Disconnect is reported
                    // whenever Close returns without throwing.
                    this.serialPort.Close();
                    this.CallComStatus(EVBEBEX.Protocols.ComStatus.Disconnect);
                }
                catch (Exception exServer)
                {
                    this.CallErrorMessage(new DataErrorArgs(exServer.StackTrace, exServer.Message));
                    this.CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                }
                // The tracker and counter are cleared after the close, so data arriving before the
                // close is discarded too.
                this.GetReceiveTracker().ClearPackets();
                this.ReceivePacket = 0;
            }
        }

        /// <summary>
        /// The heartbeat goes through Send, so it raises a Write notification and can trigger the
        /// timeout restart.
        /// </summary>
        protected internal virtual void SendHeartbeat(byte[] data)
        {
            this.Send(data);
        }
    }
}
