/*
 * Provides an abstract TCP client base that wraps a socket client and raises status, data and
 * error events on thread-pool tasks. Connect starts a background connect, marks the client as
 * started and turns on two timers. Every 5 s the watch timer either reconnects a dropped socket or
 * sends one queued packet through SendFromQueue, which does nothing here and is left for
 * overrides. The heartbeat timer sends a single zero byte whenever the outgoing queue is empty.
 * Disconnect clears the started flag, stops both timers and empties the queue.
 */
namespace EVBEBEX.Protocols.BaseClasses
{
	using EVBEBEX.Protocols.Arguments;
	using EVBEBEX.Protocols.Interfaces;
	using CYSANIX.Sockets;
	using CYSANIX.Sockets.Arguments;
	using CYSANIX.Sockets.Tcp;
	using System;
	using System.Threading.Tasks;
	using System.Timers;

    public abstract class MainTcpClient : IProtocolClient, ISettingTcpClient
	{
		public event ClientStatusHandler ClientStatus;
		public event SendStatusHadler SendStatus;
		public event EventHandler<DataErrorArgs> ErrorMessage;
		public event EventHandler<DataStreamArgs> DataStream;

		public virtual ProtocolType DataType
		{
			get { return ProtocolType.None; }
		}
		public ConnectionType SettingType
		{
			get { return ConnectionType.TcpClient; }
		}

		/// <summary>
		/// When false, the watch timer no longer reconnects a dropped socket, but it still sends
		/// queued packets while the socket is connected.
		/// </summary>
		public bool AlwaysConnected { get; set; } = true;
		/// <summary>
		/// This class only resets the value, in Connect(host, port) and Disconnect, and never reads
		/// it.
		/// </summary>
		public int SendingPacket { get; set; } = 0;
		/// <summary>
		/// Set by Connect and cleared by Disconnect. The flag is volatile because timer callbacks
		/// and tasks on other threads read it.
		/// </summary>
		protected volatile bool ClientStart = false;
		protected volatile bool ClientConnected = false;
		/// <summary>
		/// Serializes Connect, Connect(host, port) and Disconnect, so timer and flag changes from
		/// concurrent callers do not interleave.
		/// </summary>
		private object _lockStart;
		protected TcpClient SocketClient;

		#region ISettingTcpClient
		public int Tag { get; set; } = -1;
		public string ServerHost { get; set; } = "127.0.0.1";
		public int ServerPort { get; set; } = 3000;
		public virtual int HeartbeatInterval { get; set; } = 30;
		#endregion
		#region Class Property
		public bool IsClientStart { get { return ClientStart; } }
		public bool IsClientConnected { get { return ClientConnected; } }
		#endregion
		#region Watch
		protected System.Timers.Timer WatchTimer;
		private System.Timers.Timer _HeartbeatTimer;
		#endregion
		#region QueueData
		internal IncomingQueue packetQueue = new IncomingQueue();
		#endregion

		#region MainTcpClient
		internal MainTcpClient()
		{
			_lockStart = new object();
			ServerHost = "127.0.0.1";
			ServerPort = 3000;
			SocketClient = new TcpClient();
			WatchTimer = new System.Timers.Timer();
			_HeartbeatTimer = new System.Timers.Timer();
			AlwaysConnected = true;
			Tag = -1;

			SettingClientEvent();
		}
		internal MainTcpClient(string host, int port)
		{
			_lockStart = new object();
			ServerHost = host;
			ServerPort = port;
			SocketClient = new TcpClient();
			WatchTimer = new System.Timers.Timer();
			_HeartbeatTimer = new System.Timers.Timer();
			AlwaysConnected = true;
			Tag = -1;

			SettingClientEvent();
		}
		private void SettingClientEvent()
		{
			#region SocketClient
			SocketClient.Connected += SocketClient_Connected;
			SocketClient.Disconnected += SocketClient_Disconnected;
			SocketClient.ClientErrors += SocketClient_ClientErrors;
			SocketClient.ReceiveMessage += SocketClient_ReceiveMessage;
			#endregion
			WatchTimer.Interval = 5000;
			WatchTimer.Enabled = false;
			WatchTimer.Elapsed += WatchTimer_Elapsed;
			// HeartbeatInterval is read only once, here, in the constructor. With the default of
			// 30 the timer fires every 30000 ms, and later changes to the property do not change
			// the interval.
			_HeartbeatTimer.Interval = HeartbeatInterval * 1000;
			_HeartbeatTimer.Enabled = false;
			_HeartbeatTimer.Elapsed += _HeartbeatTimer_Elapsed;
		}
		protected void CallClientStatus(ClientStatus value)
		{
			// Handlers run on the thread pool, so the caller never blocks on them, and events
			// raised close together may reach handlers out of order.
			Task.Factory.StartNew(() =>
			{
				// Copying the delegate first means a handler removed after the null check cannot
				// cause a null invocation.
				var ev = ClientStatus;
				if (ev == null)
					return;

				ev(this, value);
			});
		}
		protected void CallSendStatus(ItemMainPacket value)
		{
			Task.Factory.StartNew(() =>
			{
				var ev = SendStatus;
				if (ev == null)
					return;
				ev(this, value);
			});
		}
		protected void CallErrorMessage(DataErrorArgs value)
		{
			Task.Factory.StartNew(() =>
			{
				var ev = ErrorMessage;
				if (ev == null)
					return;
				ev(this, value);
			});
		}
		protected void CallDataStream(DataStreamArgs value)
		{
			Task.Factory.StartNew(() =>
			{
				var ev = DataStream;
				if (ev == null)
					return;
				ev(this, value);
			});
		}
		private void _HeartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// A heartbeat is skipped while any packet is queued, so queued traffic is not mixed
			// with heartbeats.
			if (this.packetQueue.Count() == 0)
			{
				this.SendHeartbeat(new byte[] { 0 });
			}
		}
		private void WatchTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Reconnecting takes priority, and the return means no packet is sent on the same
			// tick. Connect also clears the queue, so packets queued before the drop are
			// discarded.
			if ((ClientStart) && (!SocketClient.IsConnected) && (AlwaysConnected))
			{
				Connect();
				return;
			}
			if ((ClientStart) && (SocketClient.IsConnected) && (this.packetQueue.HasPacket()))
			{
				SendFromQueue(this.packetQueue.Dequeue());
			}
		}

		protected internal virtual void SocketClient_ReceiveMessage(object sender, ReceiveClientArgs e)
		{
			// The base passes the received bytes through unchanged as Read data. Overrides can
			// replace this.
			CallDataStream(new DataStreamArgs(e.MessageBytes, DataStreamType.Read));
		}
		protected internal virtual void SocketClient_Disconnected(object sender, EventArgs e)
		{
			ClientConnected = false;
			CallClientStatus(EVBEBEX.Protocols.ClientStatus.Disconnect);
		}
		protected internal virtual void SocketClient_Connected(object sender, EventArgs e)
		{
			ClientConnected = true;
			CallClientStatus(EVBEBEX.Protocols.ClientStatus.Connect);
		}
		protected internal virtual void SocketClient_ClientErrors(object sender, ErrorClientArgs e)
		{
			CallErrorMessage(new DataErrorArgs(e.Type.ToString() + ":" + e.Message));
		}
		#endregion

		#region Method
		public void Connect()
		{
			lock (_lockStart)
			{
				// An open socket is closed first, with the watch timer paused, so the timer cannot
				// start a second reconnect meanwhile.
				if (SocketClient.IsConnected)
				{
					this.WatchTimer.Enabled = false;
					SocketClient.Disconnect();
				}
				this.packetQueue.Clear();
				this.ClientStart = true;
				this.WatchTimer.Enabled = true;
				this._HeartbeatTimer.Enabled = true;
				CallClientStatus(EVBEBEX.Protocols.ClientStatus.Connection);
				// The connect runs on a task, so this returns before the socket is up.
				// ClientConnected turns true only when the Connected event fires.
				Task.Factory.StartNew(ConnectWorker);
			}
		}
		public void Connect(string host, int port)
		{
			lock (_lockStart)
			{
				this.ServerHost = host;
				this.ServerPort = port;
				if (this.SocketClient.IsConnected)
				{
					this.WatchTimer.Enabled = false;
					this.SocketClient.Disconnect();
				}
				this.packetQueue.Clear();
				this.SendingPacket = 0;
				this.ClientStart = true;
				this.WatchTimer.Enabled = true;
				this._HeartbeatTimer.Enabled = true;
				CallClientStatus(EVBEBEX.Protocols.ClientStatus.Connection);
				Task.Factory.StartNew(ConnectHostWorker);
			}
		}
		public void Disconnect()
		{
			lock (_lockStart)
			{
                // The started flag is cleared first, so a watch tick that checks it afterwards
                // does not reconnect.
                this.ClientStart = false;
				this.WatchTimer.Stop();
                this._HeartbeatTimer.Stop();
                this.SendingPacket = 0;
                this.packetQueue.Clear();
                this.SocketClient.Disconnect();
				CallClientStatus(EVBEBEX.Protocols.ClientStatus.Disconnect);
			}
		}

		public void Send(ItemMainPacket data)
		{
			this.packetQueue.Enqueue(data);
			// Sends at once only when this is the sole queued item and no packet waits for its
			// acknowledgement; otherwise the packet waits for the watch timer, which dequeues one
			// packet per 5 s tick.
			if ((packetQueue.Count() == 1) && (this.packetQueue.DequeuePacket() == null))
			{
				SendFromQueue(this.packetQueue.Dequeue());
			}
		}
		public void Send(byte[] data)
		{
			// Raw sends skip the queue, and observers see the Write bytes before the socket sends
			// them.
			CallDataStream(new DataStreamArgs(data, DataStreamType.Write));
			SocketClient.Send(data);
		}
		#endregion

		protected internal virtual void SendFromQueue(ItemMainPacket packet) { }
		protected internal virtual void SendHeartbeat(byte[] data)
		{
			if (this.SocketClient.IsConnected)
			{
				this.Send(data);
			}
		}

		#region private	
		private void ConnectWorker()
		{
			SocketClient.Connect(this.ServerHost, this.ServerPort);
		}

		/// <summary>
		/// ServerHost and ServerPort were assigned under the lock before this task was started.
		/// </summary>
		private void ConnectHostWorker()
		{
			SocketClient.Connect(this.ServerHost, this.ServerPort);
		}
		#endregion
	}
}
