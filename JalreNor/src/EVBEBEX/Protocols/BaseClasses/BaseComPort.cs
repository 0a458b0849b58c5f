/*
 * Wraps a System.IO.Ports.SerialPort as an abstract protocol base: derived classes supply
 * ProcessData, and this class opens, closes and reopens the port and passes received bytes on.
 * Incoming data flows from the SerialPort DataReceived handler into a DataStream event, then into
 * the shared ByteBuff, then into ProcessData. Start copies the setting properties to the port and
 * opens it, and Stop closes it. A 5 s watch timer reopens the port while ComListening is true, and
 * a heartbeat timer writes through Send. Start, Stop, the watch check and buffer changes all lock
 * the same syncRoot, and each event is raised on a separate task rather than on the calling
 * thread.
 */
using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.Interfaces;
using PacketCleanup;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace EVBEBEX.Protocols.BaseClasses
{
    /// <summary>
    /// Derived classes must override ProcessData and can override DataType and the setting
    /// properties; setting changes reach the port only at the next Start, when ApplyPortSettings
    /// copies them.
    /// </summary>
    public abstract class BaseComPort : IProtocol, ISettingCom
    {
		public virtual ProtocolType DataType => ProtocolType.None;

        public ConnectionType SettingType => ConnectionType.COM;

		public event ReceiveEventHadler ReceiveData;
		public event ReceiveEventHadler ReceiveDataDouble;
		public event CommandStatusHadler StatusData;
		public event ServerStatusHandler ServerStatus;
		public event EventHandler<DataErrorArgs> ErrorMessage;
		public event EventHandler<DataStreamArgs> DataStream;
		public event ComStatusHandler ComStatus;

        public int ReceivePacket { get; protected set; } = 0;

        /// <summary>
        /// Both command flags are fixed at false for every protocol built on this base.
        /// </summary>
        public bool CommandsArm => false;
        public bool CommandsOuts => false;

		public virtual int FilterTimeout { get; set; } = 3;
		public virtual bool FilterOnlyMain { get; set; } = true;
		public virtual bool NumberIsHEX { get; set; } = false;

		/// <summary>
		/// Seconds between heartbeats; read only in InitializeHandlers, during construction.
		/// </summary>
		public virtual int HeartbeatInterval { get; set; } = 30;
		public int Tag { get; set; } = -1;
		/// <summary>
		/// Milliseconds, handed to the SerialPort by ApplyPortSettings; a write that exceeds
		/// WriteTimeout ends in the TimeoutException branch of Send.
		/// </summary>
		public int ReadTimeout { get; set; } = 300;
		public int WriteTimeout { get; set; } = 300;
		public bool IsListening => ComListening;

		public virtual string ComPort { get; set; } = "COM1";
		public virtual int ComSpeed { get; set; } = 9600;
		public virtual System.IO.Ports.Parity Parity { get; set; } = Parity.None;
		public virtual int DataBits { get; set; } = 8;
		public virtual System.IO.Ports.Handshake Handshake { get; set; } = Handshake.None;
		public virtual System.IO.Ports.StopBits StopBits { get; set; } = StopBits.One;
		public virtual int BufferInput { get; set; } = 1024;
		public virtual int BufferOutput { get; set; } = 1024;

		public virtual bool DtrEnable { get; set; } = false;

        /// <summary>
        /// Cleared by each Start and by Stop; SetReceiveTracker can replace it, after which those
        /// calls clear the new instance.
        /// </summary>
        private PacketExpiryService receiveTracker = new PacketExpiryService();

        protected System.IO.Ports.SerialPort serialPort;
        protected Timer WatchTimer;
        protected Timer HeartbeatTimer;
        /// <summary>
        /// Written under syncRoot by Start and Stop but read without the lock by IsListening, so
        /// volatile makes each read see the latest value across threads.
        /// </summary>
        protected volatile bool ComListening;

		/// <summary>
		/// Buffer receiving data
		/// </summary>
		public byte[] ByteBuff { get; private set; } = new byte[0];
		/// <summary>
		/// Guards ByteBuff and serialises both Start overloads, Stop and the watch check; Monitor
		/// locks are re-entrant, so the watch timer calling Start while holding this lock does not
		/// block itself.
		/// </summary>
		private object syncRoot = new object();

		/// <summary>
		/// Processing of the received data by the protocol
		/// </summary>
		/// <param name="data"></param>
		internal abstract void ProcessData(byte[] data);

		/// <summary>
		/// New protocol instance
		/// </summary>
		public BaseComPort()
        {
            // The port is only built here; it is not opened until Start.
            serialPort = new System.IO.Ports.SerialPort();
            WatchTimer = new Timer();
            HeartbeatTimer = new Timer();

            InitializeHandlers();
        }
        /// <summary>
        /// New protocol instance
        /// </summary>
        /// <param name="port">COM port</param>
        /// <param name="speed">COM speed</param>
        public BaseComPort(string port, int speed)
		{
            // Only stores the values; the port receives them in ApplyPortSettings during Start.
            ComPort = port;
            ComSpeed = speed;

            serialPort = new System.IO.Ports.SerialPort();
            WatchTimer = new Timer();
            HeartbeatTimer = new Timer();

            InitializeHandlers();
        }

        private void InitializeHandlers()
        {
            // Both timers start disabled and are enabled by Start, so a freshly built instance
            // neither reopens the port nor sends heartbeats.
            WatchTimer.Interval = 5000.0;
            WatchTimer.Enabled = false;
            WatchTimer.Elapsed += new ElapsedEventHandler(WatchTimer_Elapsed);
            // The default of 30 gives 30000 ms; changing HeartbeatInterval later leaves this
            // interval as it is.
            HeartbeatTimer.Interval = HeartbeatInterval * 1000;
            HeartbeatTimer.Enabled = false;
            HeartbeatTimer.Elapsed += new ElapsedEventHandler(HeartbeatTimer_Elapsed);
            // DataReceived and ErrorReceived fire on a SerialPort worker thread, not on the thread
            // that called Start.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
            serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(SerialPort_ErrorReceived);
        }

        /// <summary>
        /// Set protocol options
        /// </summary>
        private void ApplyPortSettings()
        {
            // Runs inside Start while the port is closed; SerialPort rejects a PortName change on
            // an open port, which is why both Start overloads close first.
            serialPort.PortName = ComPort;
            serialPort.BaudRate = ComSpeed;
            serialPort.Parity = Parity;
            serialPort.DataBits = DataBits;
            serialPort.Handshake = Handshake;
            serialPort.StopBits = StopBits;
            serialPort.DtrEnable = DtrEnable;
            serialPort.ReadTimeout = ReadTimeout;
            serialPort.WriteTimeout = WriteTimeout;
            serialPort.ReadBufferSize = BufferInput;
            serialPort.WriteBufferSize = BufferOutput;
        }

        /// <summary>
        /// Test com port
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WatchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // This runs every 5 s. While listening it reopens a port that has closed; after Stop
            // the flag is false and nothing is reopened. The check is made under Stop's lock.
            lock (syncRoot)
            {
                // If Open failed in Start, ComListening is still true and the port closed, so each
                // tick calls Start(ComPort, ComSpeed) again until Open succeeds.
                if (ComListening && !serialPort.IsOpen)
                    Start(ComPort, ComSpeed);
            }
        }

        /// <summary>
        /// Timeout - heartbeat
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A one-element array holds a single zero byte; derived classes can override
            // SendHeartbeat to send their own frame.
            SendHeartbeat(new byte[1]);
        }

        /// <summary>
        /// Call ReceiveData event
        /// </summary>
        /// <param name="packet"></param>
        protected void CallReceiveData(ItemMainPacket packet)
        {
            // StartNew runs the handler on a thread pool task, so the caller does not wait for
            // subscribers, events from separate calls may reach handlers in any order, and a
            // handler's exception stays inside its task.
            Task.Factory.StartNew(() => ReceiveData?.Invoke(this, packet));
        }

        /// <summary>
        /// Call ReceiveDataDouble event
        /// </summary>
        /// <param name="packet"></param>
        protected void CallReceiveDataDouble(ItemMainPacket packet)
        {
            Task.Factory.StartNew(() => ReceiveDataDouble?.Invoke(this, packet));
        }

        /// <summary>
        /// Call ComStatus event
        /// </summary>
        /// <param name="status"></param>
        protected void CallComStatus(ComStatus status)
        {
            Task.Factory.StartNew(() => ComStatus?.Invoke(this, status));
        }

		/// <summary>
		/// Call ErrorMessage event
		/// </summary>
		/// <param name="value"></param>
		protected void CallErrorMessage(DataErrorArgs value)
        {
            Task.Factory.StartNew(() => ErrorMessage?.Invoke(this, value));
        }

		/// <summary>
		/// Call DataStream event
		/// </summary>
		/// <param name="value"></param>
		protected void CallDataStream(DataStreamArgs value)
        {
            Task.Factory.StartNew(() => DataStream?.Invoke(this, value));
        }

		/// <summary>
		/// Add Bytes in to Byte Buffer
		/// </summary>
		/// <param name="value"></param>
		protected void ByteBuffAdd(byte[] value)
        {
            // Concat plus ToArray builds a new array, so every add copies the whole buffer: 10
            // stored bytes plus a 4-byte chunk yield a fresh 14-byte array.
            lock (syncRoot)
            {
                // Add bytes in byte buffer
                ByteBuff = ByteBuff.Concat(value).ToArray();
            }
        }

		/// <summary>
		/// Clear Byte Buffer
		/// </summary>
		protected void ByteBuffClear()
        {
            // A new array is assigned rather than the old one emptied, so a caller that read
            // ByteBuff earlier keeps its old contents.
            lock (syncRoot)
            {
                // Clear byte buffer
                ByteBuff = new byte[0];
            }
        }

		/// <summary>
		/// Handler Serial port error
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected internal virtual void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // The message text is the SerialError name, such as Frame or Overrun.
            CallErrorMessage(new DataErrorArgs(e.EventType.ToString()));
        }

		/// <summary>
		/// Handler Serial port interrupt for receive data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected internal virtual void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // sender is the SerialPort that raised the event, the same object as serialPort.
            var port = (System.IO.Ports.SerialPort)sender;

            int n = port.BytesToRead; // Number of bytes in the input buffer

            try
            {
                // Read may return fewer bytes than BytesToRead reported: with n = 8 and 5 bytes
                // read, the array is cut to 5.
                byte[] buff = new byte[n];

                // Only the bytes actually read are passed on.
                Array.Resize(ref buff, port.Read(buff, 0, n));

                // The raw chunk is reported first, then appended to ByteBuff, then passed to
                // ProcessData, which therefore finds it already included in ByteBuff.
                CallDataStream(new DataStreamArgs(buff, DataStreamType.Read));

                ByteBuffAdd(buff);

                ProcessData(buff);
            }
            catch (Exception ex)
            {
                // A failure in Read or in a derived ProcessData is reported as an error event, and
                // the handler returns without rethrowing on the SerialPort thread.
                CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// Send data
        /// </summary>
        /// <param name="data"></param>
        public void Send(byte[] data)
        {
            // The Write stream event is raised before, and regardless of, the write, so it also
            // fires when the port is closed and nothing is sent.
            CallDataStream(new DataStreamArgs(data, DataStreamType.Write));

            try
            {
                // A closed port makes Send do nothing; only a TimeoutException is caught here, and
                // any other write error reaches the caller.
                if (serialPort.IsOpen)
                    serialPort.Write(data, 0, data.Length);
            }
            catch (TimeoutException ex)
            {
                CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
                CallComStatus(EVBEBEX.Protocols.ComStatus.Timeout);
                // After a write timeout the port is closed and reopened with the current settings,
                // which also clears ByteBuff, the tracker and ReceivePacket.
                Start();
            }
        }

		/// <summary>
		/// Activate the server
		/// </summary>
		public void Start()
        {
            // The watch timer is paused only while the open port is being closed and is re-enabled
            // below.
            lock (syncRoot)
            {
                // Disconnect before connecting
                if (serialPort.IsOpen)
                {
                    WatchTimer.Enabled = false;

                    try
                    {
                        serialPort.Close();

                        CallComStatus(EVBEBEX.Protocols.ComStatus.Disconnect);
                    }
                    catch (Exception ex)
                    {
                        CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
                        CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                    }
                }

                // The received-packet history and count are reset so that a new session starts
                // from zero.
                GetReceiveTracker().ClearPackets();
                ReceivePacket = 0;

                /* Reset */
                ComListening = true;
                // Listening is set before Open, so if Open throws, the watch timer keeps retrying
                // every 5 s.
                WatchTimer.Enabled = true;
                HeartbeatTimer.Enabled = true;
                ByteBuffClear();

                try
                {
                    // Settings are copied right before Open, so property changes made since the
                    // last Start take effect now.
                    ApplyPortSettings();

                    serialPort.Open();

                    // Connect is reported only when Open returns normally; otherwise Error is
                    // reported and the port stays closed.
                    CallComStatus(EVBEBEX.Protocols.ComStatus.Connect);
                }
                catch (Exception ex)
                {
                    CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
                    CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                }
            }
        }

		/// <summary>
		/// Run the server
		/// </summary>
		/// <param name="port">COM port</param>
		/// <param name="speed">COM speed</param>
		public void Start(string port, int speed)
        {
            // Same sequence as Start(), except that the port name and speed are first taken from
            // the arguments and ReceivePacket keeps its value.
            lock (syncRoot)
            {
                // If parameters change - create again
                if (ComSpeed != speed)
                    ComSpeed = speed;

                if (!ComPort.Equals(port))
                    ComPort = port;

                // If is open — disconnect
                if (serialPort.IsOpen)
                {
                    WatchTimer.Enabled = false;

                    try
                    {
                        serialPort.Close();

                        CallComStatus(EVBEBEX.Protocols.ComStatus.Disconnect);
                    }
                    catch (Exception ex)
                    {
                        CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
                        CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                    }
                }

                GetReceiveTracker().ClearPackets();

                /* Reset */
                ComListening = true;
                WatchTimer.Enabled = true;
                HeartbeatTimer.Enabled = true;
                ByteBuffClear();

                try
                {
                    ApplyPortSettings();

                    serialPort.Open();

                    CallComStatus(EVBEBEX.Protocols.ComStatus.Connect);
                }
                catch (Exception ex)
                {
                    CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
                    CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                }
            }
        }

		/// <summary>
		/// Stop the server
		/// </summary>
		public void Stop()
        {
            // ComListening is cleared under the lock before the port closes, so a watch tick
            // waiting on the lock then sees false and does not reopen the port.
            lock (syncRoot)
            {
                ComListening = false;
                WatchTimer.Enabled = false;
                HeartbeatTimer.Enabled = false;
                ByteBuffClear();

                try
                {
                    serialPort.Close();

                    CallComStatus(EVBEBEX.Protocols.ComStatus.Disconnect);
                }
                catch (Exception ex)
                {
                    CallErrorMessage(new DataErrorArgs(ex.StackTrace, ex.Message));
                    CallComStatus(EVBEBEX.Protocols.ComStatus.Error);
                }

                GetReceiveTracker().ClearPackets();
                ReceivePacket = 0;
            }
        }

		/// <summary>
		/// Called by the system to send Heartbeat
		/// </summary>
		/// <param name="data"></param>
		protected internal virtual void SendHeartbeat(byte[] data)
        {
            // Heartbeats go through Send, so they raise a Write DataStream event, and a timeout
            // restarts the port as with any other write.
            Send(data);
        }

        internal PacketExpiryService GetReceiveTracker()
        {
            return receiveTracker;
        }

        /// <summary>
        /// Replaces the tracker that Start and Stop clear; the field begins as a new
        /// PacketExpiryService.
        /// </summary>
        internal void SetReceiveTracker(PacketExpiryService value)
        {
            receiveTracker = value;
        }
    }
}
