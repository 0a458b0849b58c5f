using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Buffers;
using CYSANIX.GSM.Calls;
using CYSANIX.GSM.Data;
using CYSANIX.GSM.Messages;
using CallInHandling;
using Codec;
using JobCallbacks;
using JobPhases;
using JobScheduling;
using Localization;
using Messaging;
using PacketTypes;
using QueuedMessages;
using Telephony.Parsing;

namespace CYSANIX.GSM
{
    //
    // Terminal reader logic:
    // Port_DataReceived collects bytes in the buffer and classifies them.
    // Message lists and incoming calls are handled directly,
    // other answers go to the job scheduler.
    //

    /// <summary>
    /// SMS Terminal holder
    /// </summary>
    public class Terminal
    {

        /// <summary>
        /// Serial data handler
        /// </summary>
        public event SerialDataHandler SerialData;

        /// <summary>
        /// Connection status update hadnler
        /// </summary>
        public event ConnectedHandler TerminalConnectionStatus;

        /// <summary>
        /// Terminal information
        /// </summary>
        public event TerminalInfoHandler TerminalInformation;

        /// <summary>
        /// Message send status handler
        /// </summary>
        public event MessageSendStatusHandler MessageStatus;

        /// <summary>
        /// Message received
        /// </summary>
        public event MessageReceiveHandler MessageReceive;

        /// <summary>
        /// Receive incoming call
        /// </summary>
        public event CallInHandler IncomingCall;

        /// <summary>
        /// Modem detailed Info
        /// </summary>
        public ModemInfo Information { get; internal set; } = new ModemInfo();

        /// <summary>
        /// Outgoing message queue
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private MessageHub smsQueue = new MessageHub();

        /// <summary>
        /// Command scheduler
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private JobScheduler reciever = new JobScheduler();

        /// <summary>
        /// Incoming call processor
        /// </summary>
        private CallInProcessor callProcessor = new CallInProcessor();

        /// <summary>
        /// Received bytes
        /// </summary>
        private ByteBuffer buffer = new ByteBuffer();

        /// <summary>
        /// Com port
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private SerialPort port;

        /// <summary>
        /// Check port timeout
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private System.Timers.Timer PortTimer = new System.Timers.Timer();

        /// <summary>
        /// Command send timer
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private System.Timers.Timer FindTimer = new System.Timers.Timer();

        /// <summary>
        /// Internal usage
        /// </summary>
        private ushort findtries;

        /// <summary>
        /// COM port opened
        /// </summary>
        public bool ComStatus { get; private set; }

        /// <summary>
        /// Terminal connected
        /// </summary>
        public bool TerminalStatus { get; private set; }

        /// <summary>
        /// Sleep connection
        /// </summary>
        public bool SleepThread { get; set; }

        /// <summary>
        /// Last connection status
        /// </summary>
        public ConnectionStatus LastStatus { get; private set; } = ConnectionStatus.ComClosed;

        /// <summary>
        /// COM Port name
        /// </summary>
        public string COMName { get; private set; } = "COM1";

        /// <summary>
        /// COM, Terminal Speed
        /// </summary>
        public int COMSpeed { get; private set; } = 9600;

        /// <summary>
        /// Autorecive RING
        /// </summary>
        public bool RingEndAuto { get; set; } = true;

        /// <summary>
        /// Handler to be used from program
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Terminal()
        {
            COMName = "COM1";
            COMSpeed = 9600;
            port = new SerialPort();
            SubscribeHandlers();
            SetupPort();
            InitTimer();
        }

        /// <summary>
        /// Terminal start with speciffic settings
        /// </summary>
        /// <param name="com"></param>
        /// <param name="speed"></param>
        public Terminal(string com, int speed)
        {
            // COMName and COMSpeed must be set before SetupPort, which copies them into the port.
            COMName = com;
            COMSpeed = speed;
            port = new SerialPort();
            SubscribeHandlers();
            SetupPort();
            InitTimer();
        }

        /// <summary>
        /// Read available communications ports
        /// </summary>
        /// <returns>non-busy COM port list</returns>
        public static List<string> GetSerialPort()
        {
            List<string> ports = new List<string>();

            try
            {
                ports.AddRange(SerialPort.GetPortNames());
                // A port that throws on Open is treated as busy and removed. If GetPortNames
                // throws, the outer catch returns whatever was collected, possibly an empty list.
                SerialPort temp = new SerialPort();
                //Check if any port is closed.
                foreach (string item in ports.ToArray())
                {
                    try
                    {
                        temp.PortName = item;
                        temp.Open();
                        temp.Close();
                    }
                    catch
                    {
                        ports.Remove(item);
                    }
                }
            }
            catch
            {
                //ignore
            }

            return ports;
        }

        /// <summary>
        /// Init event subscriptions
        /// </summary>
        private void SubscribeHandlers()
        {
            reciever.AddCallback(new JobCallback(OnJobResponse));
            smsQueue.AddSendStatusHandler(new MessageSendStatusHandler(Messages_MessageStatus));
            smsQueue.AddReceiveHandler(new MessageReceiveHandler(Messages_MessageReceive));
            callProcessor.AddCallInHandler(new CallInHandler(CallProcessor_CallIn));
        }

        /// <summary>
        /// Setup COMPort object
        /// </summary>
        private void SetupPort()
        {
            port.DataBits = 8;
            port.StopBits = StopBits.One;
            port.Parity = Parity.None;
            port.Handshake = Handshake.None;
            port.PortName = COMName;
            port.Encoding = Encoding.ASCII;
            port.DataReceived += Port_DataReceived;
            port.BaudRate = COMSpeed;
            port.WriteTimeout = 500;
            port.ReadTimeout = 500;
            port.DtrEnable = true;
        }

        /// <summary>
        /// Init timer modes
        /// </summary>
        public void InitTimer()
        {
            PortTimer.Interval = TimeSpan.FromSeconds(10).TotalMilliseconds;
            PortTimer.Elapsed += PortTimer_Elapsed;

            FindTimer.Interval = 500;
            FindTimer.Elapsed += FindTimer_Elapsed;
        }

        /// <summary>
        /// Send next queued command
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">th e</param>
        private void FindTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Sends one queued command per 500 ms tick. Nothing is sent while an SMS send is in
            // progress.
            if (!smsQueue.GetPaused())
            {
                SendDataCommand();
            }
        }

        /// <summary>
        /// Syncing and loading Terminal
        /// </summary>
        /// <param name="sender">to load</param>
        /// <param name="e">status</param>
        private void PortTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Checks run in a fixed order and each one ends the tick: port closed, then terminal
            // not yet identified, then silence, then pending messages. Only an idle, healthy
            // terminal reaches the polling below.
            if (!ComStatus)
            {
                Stop(true);
                Start();
                return;
            }

            if (!TerminalStatus)
            {
                OnConnectionStatus(ConnectionStatus.TerminalNo, "Terminal not found");
                RestartTerminal(true);
                return;
            }

            // Port_DataReceived restarts this clock on every read, so this measures seconds since
            // the modem last sent anything. With a 10 second tick, a silent modem is restarted on
            // the third check at the latest.
            if (reciever.SecondsSinceStart() > 25)
            {
                OnConnectionStatus(ConnectionStatus.TerminalNoAnswer, "Terminal not answering");
                RestartTerminal(true);
                return;
            }

            // While messages wait and sending is not paused, the queue gets the tick. While
            // paused, a send is already in progress and polling is skipped.
            if (smsQueue.GetMessages().Count > 0 && !smsQueue.GetPaused())
            {
                QueueProcessing();
                return;
            }

            if (smsQueue.GetMessages().Count != 0)
            {
                return;
            }

            // At one tick every 10 seconds, 120 idle ticks is about 20 minutes without a restart.
            // Stop resets the counter to 0.
            if (findtries >= 120)
            {
                RestartTerminal(false);
                return;
            }

            // Extra jobs are seeded on every second idle tick (0, 2, 4...), while the default job
            // is queued on every tick.
            if (findtries % 2 == 0)
            {
                reciever.SeedMoreJobs();
            }

            reciever.EnqueueDefault();
            findtries++;
        }

        /// <summary>
        /// Incomming call hadler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">the e</param>
        private void CallProcessor_CallIn(object sender, CallIn e)
        {
            OnIncomming(e);
        }

        /// <summary>
        /// Message receive handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">the e</param>
        private void Messages_MessageReceive(object sender, MessageIn e)
        {
            OnMessageReceive(e);
            // The event is raised first. The follow-up command built from the message buffer is
            // then queued for the scheduler.
            reciever.Enqueue(Message.CreateKind23(e.GetBuffer()));
        }

        /// <summary>
        /// Message send status
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">the e</param>
        private void Messages_MessageStatus(object sender, SendStatusArg e)
        {
            OnMessageStatus(e.Status, e.MessageID);
        }

        /// <summary>
        /// Handle AT+ commands after Termial config
        /// </summary>
        /// <param name="e"></param>
        private void OnJobResponse(Message e)
        {
            switch (e.Kind)
            {
                case JobPhase.IPR:
                    Information.Name = e.Value.ToString();
                    CheckTerminalReady();
                    break;
                case JobPhase.Info:
                    Information.HardVersion = e.Value.ToString();
                    CheckTerminalReady();
                    break;
                case JobPhase.SN:
                    Information.SoftVersion = e.Value.ToString();
                    CheckTerminalReady();
                    break;
                case JobPhase.IMEI:
                    Information.IMEI = e.Value.ToString();
                    CheckTerminalReady();
                    break;
                case JobPhase.RSSI:
                    Information.Signal = (int)e.Value;
                    CheckTerminalReady();
                    break;
                case JobPhase.Reg:
                    Information.RegistrationStatus = (RegistrationType)e.Value;
                    CheckTerminalReady();
                    break;
                case JobPhase.Oper:
                    Information.OperatorName = e.Value.ToString();
                    CheckTerminalReady();
                    break;
                case JobPhase.WSCONT:
                    // A true WSCONT answer starts reading every stored message.
                    if ((bool)e.Value)
                    {
                        SmsReadAll();
                    }
                    break;
            }
        }

        /// <summary>
        /// Store and report connection status
        /// </summary>
        /// <param name="status">new status</param>
        /// <param name="message">status text</param>
        private void OnConnectionStatus(ConnectionStatus status, string message)
        {
            LastStatus = status;
            ConnectedHandler handler = TerminalConnectionStatus;
            if (handler != null)
            {
                handler(this, new StatusArg(status, message));
            }
        }

        /// <summary>
        /// Report modem info and mark terminal as connected once initialized
        /// </summary>
        private void CheckTerminalReady()
        {
            // The info event is raised on every single field update, not only once.
            TerminalInfoHandler handler = TerminalInformation;
            if (handler != null)
            {
                handler(this, Information);
            }

            if (!Information.IsInit)
            {
                return;
            }

            // Once connected, later updates do not raise TerminalConnected again. Only
            // SetStatus(false, false) in Stop clears it.
            if (TerminalStatus)
            {
                return;
            }

            SetStatus(true, true);
            OnConnectionStatus(ConnectionStatus.TerminalConnected, "Terminal connected");
        }

        /// <summary>
        /// Raise message status event
        /// </summary>
        private void OnMessageStatus(MessageSendStatus status, int index = -1)
        {
            MessageSendStatusHandler handler = MessageStatus;
            if (handler == null)
            {
                return;
            }
            handler(this, new SendStatusArg(status, index));
        }

        /// <summary>
        /// Raise message received event
        /// </summary>
        private void OnMessageReceive(MessageIn message)
        {
            MessageReceiveHandler handler = MessageReceive;
            if (handler == null)
            {
                return;
            }
            handler(this, message);
        }

        /// <summary>
        /// Raise incoming call event
        /// </summary>
        private void OnIncomming(CallIn call)
        {
            CallInHandler handler = IncomingCall;
            if (handler == null)
            {
                return;
            }
            handler(this, call);
        }

        /// <summary>
        /// Raise serial data event with text
        /// </summary>
        private void OnSerialData(DataThreadType type, string data)
        {
            SerialDataHandler handler = SerialData;
            if (handler == null)
            {
                return;
            }
            handler(this, new SerialDataArg(type, data));
        }

        /// <summary>
        /// Raise serial data event with bytes
        /// </summary>
        private void OnSerialData(DataThreadType type, byte[] data)
        {
            SerialDataHandler handler = SerialData;
            if (handler == null)
            {
                return;
            }
            handler(this, new SerialDataArg(type, data));
        }

        /// <summary>
        /// Change port settings
        /// </summary>
        /// <param name="com_name">port name</param>
        /// <param name="com_speed">port speed</param>
        /// <param name="start">open port afterwards</param>
        public void Setting(string com_name, int com_speed, bool start = false)
        {
            // The port must be closed before PortName and BaudRate change. Stop(false) raises no
            // event.
            Stop(false);
            COMName = com_name;
            COMSpeed = com_speed;
            port.PortName = COMName;
            port.BaudRate = COMSpeed;
            if (start)
            {
                Start();
            }
        }

        /// <summary>
        /// Port open action
        /// </summary>
        public void Start()
        {
            string[] ports;
            try
            {
                // Stop(false) resets state and timers without raising a ComClosed event before the
                // new attempt.
                Stop(false);
                ports = SerialPort.GetPortNames();
                // Port names are compared with string.Equals, which is case sensitive, so the
                // configured name must match the listed name exactly.
                if (!ports.Any(IsCurrentPort))
                {
                    Stop(true);
                    OnConnectionStatus(ConnectionStatus.ComError, string.Empty);
                    return;
                }

                port.Open();
                SetStatus(true, false);
                OnConnectionStatus(ConnectionStatus.ComConnected, "Terminal connected");
                // The scheduler clock is restarted on open, so the 25 second silence check starts
                // from the open time.
                reciever.Restart();
                reciever.SeedJobs();
                // Sends the first queued command on the next 500 ms tick.
                FindTimer.Enabled = true;
            }
            catch (Exception e)
            {
                Stop(true);
                OnConnectionStatus(ConnectionStatus.ComError, e.Message);
            }
            finally
            {
                // The check timer is enabled even when opening fails, so a missing or busy port is
                // retried every 10 seconds through PortTimer_Elapsed.
                PortTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Port close action
        /// </summary>
        public void Stop(bool withmsg = true)
        {
            // Order matters: the port is closed before the timers stop and the jobs are cleared,
            // so no new command is written.
            port.Close();
            PortTimer.Enabled = false;
            FindTimer.Enabled = false;
            SetStatus(false, false);
            buffer.ClearData();
            findtries = 0;
            reciever.ClearJobs();
            // Information is reset, and the event in CheckTerminalReady then reports the empty
            // info. TerminalStatus is already false here, so connection is reported again only
            // after a full re-init.
            Information.Reset();
            // This raises TerminalInformation with the reset modem info.
            CheckTerminalReady();
            if (withmsg)
            {
                OnConnectionStatus(ConnectionStatus.ComClosed, "Terminal disconnected");
            }
        }

        /// <summary>
        /// Internal state status
        /// </summary>
        /// <param name="comOpen">com open</param>
        /// <param name="terminalConnected">terminal connected</param>
        private void SetStatus(bool comOpen = false, bool terminalConnected = false)
        {
            ComStatus = comOpen;
            TerminalStatus = terminalConnected;
        }

        /// <summary>
        /// Async modem reset and port reopen
        /// </summary>
        /// <param name="flag">reset mode</param>
        private void RestartTerminal(bool flag = true)
        {
            // Runs on the thread pool so the timer thread that calls it is not blocked by about
            // 7.5 seconds of sleeps (1000 + 5 × 500 + 4000 ms) before the port is reopened.
            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.Sleep(1000);
                // Pending outgoing messages are dropped and command mode is restored before the
                // reset sequence is written.
                smsQueue.ClearMessages();
                ResumeCommands();
                // Each write is followed by a 500 ms pause so the modem can take one command
                // before the next.
                SendData(new byte[] { 27 });
                Thread.Sleep(500);
                SendData(Message.CreateKind27().Body);
                Thread.Sleep(500);
                SendData(Message.CreateKind28(LoadString(2200)).Body);
                Thread.Sleep(500);
                SendData(Message.CreateKind7().Body);
                Thread.Sleep(500);
                // flag is passed on here. PortTimer passes true when the terminal is missing or
                // silent, and false after the idle retry limit.
                SendData(Message.CreateKind9(1, flag).Body);
                Thread.Sleep(500);
                // Stop(true) disables both timers. Start below enables them again.
                Stop(true);
                Thread.Sleep(4000);
                Start();
            });
        }

        /// <summary>
        /// Terminal answer handler
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">Data</param>
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort spL;
            int n;
            byte[] data;

            // Restarting the scheduler clock here is what keeps the 25 second check in
            // PortTimer_Elapsed from firing while the modem talks.
            reciever.Restart();
            spL = (SerialPort)sender;
            n = spL.BytesToRead;
            data = new byte[n];
            try
            {
                spL.Read(data, 0, n);
            }
            catch
            {
                //ignore
            }

            OnSerialData(DataThreadType.DataRead, data);
            buffer.AppendData(data);

            // Until the buffered bytes form a complete line, the method returns without clearing
            // them, so partial answers add up across several DataReceived events.
            if (!CallerIdParser.IsCallerLine(buffer.GetData()))
            {
                return;
            }

            // Paused means an SMS send is in progress. Answers are then read as the send handshake
            // rather than as scheduled command replies.
            if (!smsQueue.GetPaused())
            {
                JobPhase cmdType = CallerIdParser.ParseCallStatus(buffer.GetData());
                if (cmdType == JobPhase.Msg)
                {
                    smsQueue.ParseIncomingMessages(buffer.GetData());
                }
                else if (cmdType == JobPhase.Ring)
                {
                    // An incoming ring drops every pending job, so the call handling commands are
                    // the next ones sent.
                    reciever.ClearJobs();
                    reciever.Enqueue(Message.CreateKind27());
                    if (RingEndAuto)
                    {
                        reciever.Enqueue(Message.CreateKind28(LoadString(2200)));
                    }

                    callProcessor.ProcessMessage(buffer.GetData());
                }
                else
                {
                    Message cmd = reciever.TakeNextJob();
                    // Only a job already sent by SendDataCommand (IsRequired set there) and not
                    // archived gets the payload. Unsolicited lines are dropped.
                    if (cmd != null && cmd.IsRequired && !cmd.IsArchived)
                    {
                        reciever.ProcessPayload(buffer.GetData());
                    }
                }
            }
            else
            {
                switch (CallerIdParser.ClassifyLine(buffer.GetData()))
                {
                    // Prompt, then OK or ERROR, drive the send. Prompt sends the body, OK confirms
                    // and moves on, ERROR counts a retry.
                    case PacketType.Prompt:
                        SendMessageBody();
                        break;
                    case PacketType.Ok:
                        DispatchAndProcess();
                        break;
                    case PacketType.Error:
                        HandleSendError();
                        break;
                }
            }

            // The buffer is cleared only after a complete line has been handled.
            buffer.ClearData();
        }

        /// <summary>
        /// Run queue processing in background
        /// </summary>
        private void QueueProcessing()
        {
            ThreadPool.QueueUserWorkItem(ProcessQueue);
        }

        /// <summary>
        /// Confirm sent message and continue
        /// </summary>
        private void DispatchAndProcess()
        {
            smsQueue.DispatchPendingSend();
            QueueProcessing();
        }

        /// <summary>
        /// Send sms header after prompt
        /// </summary>
        private void SendMessageBody()
        {
            QueuedMessage command = smsQueue.PeekFirstMessage();
            SendData(LoadString(2206) + command.GetCommandArgument(true));
        }

        /// <summary>
        /// Count failed attempt and give up after too many
        /// </summary>
        private void HandleSendError()
        {
            // The count is kept in the queue and goes up by one on each ERROR. The ninth ERROR
            // (count 9 > 8) fails the pending send. The queue is processed again either way.
            int retries = smsQueue.GetRevision() + 1;
            smsQueue.SetRevision(retries);
            if (retries > 8)
            {
                smsQueue.FailPendingSend();
            }

            QueueProcessing();
        }

        /// <summary>
        /// Return to command mode
        /// </summary>
        private void ResumeCommands()
        {
            FindTimer.Enabled = true;
            smsQueue.SetPaused(false);
            reciever.ClearJobs();
            reciever.Enqueue(Message.CreateKind4(1));
            SendDataCommand();
        }

        /// <summary>
        /// Get command queue count
        /// </summary>
        /// <returns>queue size</returns>
        public int GetSmsQueueCount()
        {
            return smsQueue.GetMessageCount();
        }

        /// <summary>
        /// Send message via modem
        /// </summary>
        /// <param name="phone">phone number</param>
        /// <param name="message">text of message</param>
        /// <param name="index">identify message</param>
        public void SendMessage(string phone, string message, int index = -1)
        {
            SegmentBuilder sm = new SegmentBuilder(phone, message, index);
            // Longer texts are split into several queued segments by SegmentBuilder. A single page
            // goes in as one packet.
            if (sm.PageCount() > 1)
            {
                smsQueue.AddMessages(sm.BuildSegments());
                return;
            }

            smsQueue.AddMessage(sm.CreateSinglePacket());
        }

        /// <summary>
        /// Read all sms from modem
        /// </summary>
        public bool SmsReadAll()
        {
            // Returns false and queues nothing while a send is in progress.
            if (smsQueue.GetPaused())
            {
                return false;
            }

            reciever.ClearJobs();
            reciever.Enqueue(Message.CreateKind4(1));
            reciever.Enqueue(Message.CreateForReadType(MessageReadType.ALL));
            SendDataCommand();
            return true;
        }

        /// <summary>
        /// Send next scheduled AT command.
        /// </summary>
        public void SendDataCommand()
        {
            if (!port.IsOpen)
            {
                return;
            }

            // Only one job is sent per call. IsRequired is set after writing, and
            // Port_DataReceived checks it before passing the answer on.
            Message cmd = reciever.TakeNextJob();
            if (cmd == null)
            {
                return;
            }

            SendData(cmd.Body);
            cmd.IsRequired = true;
        }

        /// <summary>
        /// Push AT command to modem with \r\n
        /// </summary>
        /// <param name="value"></param>
        public void SendData(string value)
        {
            try
            {
                if (port != null)
                {
                    if (port.IsOpen)
                    {
                        try
                        {
                            string temp;
                            if (SleepThread)
                            {
                                Thread.Sleep(400);
                            }
                            // Unlike the byte overload, the \r\n here is written to the port as
                            // well as reported.
                            temp = value + "\r\n";

                            port.Write(temp);
                            OnSerialData(DataThreadType.DataWrite, temp);
                        }
                        catch
                        {
                            //ignore
                        }
                    }
                }
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Push raw bytes; the reported data ends with \r\n
        /// </summary>
        /// <param name="value">Data Bytes</param>
        public void SendData(byte[] value)
        {
            try
            {
                if (port != null)
                {
                    if (port.IsOpen)
                    {
                        try
                        {
                            byte[] endl = Encoding.ASCII.GetBytes("\r\n");

                            // This loop always ends after one pass, so it sleeps 400 ms at most
                            // once.
                            while (SleepThread)
                            {
                                Thread.Sleep(400);
                                break;
                            }

                            // Only value is written to the port. The \r\n is added to the copy
                            // passed to SerialData, not to the written bytes.
                            port.Write(value, 0, value.Length);
                            value = value.Concat(endl).ToArray();
                            OnSerialData(DataThreadType.DataWrite, value);
                        }
                        catch
                        {
                            //ignore
                        }
                    }
                }
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Check if port name is the configured one
        /// </summary>
        /// <param name="portName">checking string</param>
        /// <returns>if names match</returns>
        private bool IsCurrentPort(string portName)
        {
            return portName.Equals(port.PortName);
        }

        /// <summary>
        /// Process outgoing sms queue
        /// </summary>
        private void ProcessQueue(object state)
        {
            // An empty queue ends send mode. ResumeCommands unpauses and restarts polling.
            if (smsQueue.GetMessageCount() <= 0)
            {
                ResumeCommands();
                return;
            }

            // Pending poll jobs are dropped so they cannot interleave with the send handshake.
            reciever.ClearJobs();
            // The mode switch command is sent only on the first pass. Later passes, made after
            // each OK or ERROR, find the queue already paused.
            if (!smsQueue.GetPaused())
            {
                // Polling stops here so FindTimer does not send commands during the send.
                FindTimer.Enabled = false;
                reciever.Enqueue(Message.CreateKind4(0));
                SendDataCommand();
                Thread.Sleep(500);
            }

            // Paused stays set until ResumeCommands. Port_DataReceived uses it to read answers as
            // the send handshake.
            smsQueue.SetPaused(true);
            // The message is only peeked. It leaves the queue through DispatchPendingSend on OK or
            // FailPendingSend after too many errors.
            QueuedMessage message = smsQueue.PeekFirstMessage();
            if (message == null)
            {
                return;
            }

            // Waits 2.5 seconds before the send command. On the first pass this comes after the
            // 500 ms mode switch wait, so 3 seconds in all.
            Thread.Sleep(2500);
            Message command = Message.CreateKind18(message.GetPdu());
            SendData(command.Body);
        }

        /// <summary>
        /// Read stored string
        /// </summary>
        private static string LoadString(int id)
        {
            return (string)AssemblyCryptoHelper.DecryptStringAt(id);
        }
    }
}
