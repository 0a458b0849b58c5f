namespace EVBEBEX.Protocols
{
	using System;
	using EVBEBEX.Protocols.Interfaces;
	using EVBEBEX.Protocols.CerberIP;

	/// <summary>
	/// Клас інформація по тимчасовому підключенню для обміну пакетами
	/// </summary>
	public class ItemSession
	{
		private string objnum;
		/// <summary>
		/// Holds the native socket handle of the connection; IntPtr.Zero means no socket is
		/// attached.
		/// </summary>
		private IntPtr socket_id;
		private string ip_address;
		private int remote_port;
		private DateTime time_active;

		/// <summary>
		/// Get or Internal set object number
		/// </summary>
		/// <value>Number object</value>
		public string ObjectNumber
		{
			get { return this.objnum; }
			internal set { this.objnum = value; }
		}

		/// <summary>
		/// Get or Internal unigque idenifier connection
		/// </summary>
		/// <value>Value long</value>
		public IntPtr SocketID
		{
			get { return this.socket_id; }
			internal set { this.socket_id = value; }
		}

		/// <summary>
		/// Get or Internal set remote ip address connection
		/// </summary>
		/// <value>IPAddress</value>
		public string IPAddress
		{
			get { return this.ip_address; }
			internal set { this.ip_address = value; }
		}

		/// <summary>
		/// Get or Internal set remote port connection
		/// </summary>
		/// <value>Value int</value>
		public int RemotePort
		{
			get { return this.remote_port; }
			internal set { this.remote_port = value; }
		}

		/// <summary>
		/// Get or Internal set time create connection
		/// </summary>
		/// <value>DateTime</value>
		public DateTime TimeActive
		{
			get { return this.time_active; }
			internal set { this.time_active = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal ItemSession()
		{
			this.objnum = string.Empty;
			this.socket_id =IntPtr.Zero;
			// The loopback address stands in until a real remote address is assigned.
			this.ip_address = "127.0.0.1";
			this.time_active = DateTime.Now;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal ItemSession(string object_number, IntPtr socket_id, string ip_address, int port)
		{
			// Defaults are set first, so any property the caller does not assign keeps them;
			// TimeActive is always the moment of construction.
			this.objnum = string.Empty;
			this.socket_id = IntPtr.Zero;
			this.ip_address = "127.0.0.1";
			this.time_active = DateTime.Now;
			this.ObjectNumber = object_number;
			this.SocketID = socket_id;
			this.IPAddress = ip_address;
			this.RemotePort = port;
		}

	}

	/// <summary>
	/// Фабрика для роботи з протоколами шлюзу
	/// </summary>
	public static class ProtocolsFactory
	{

		/// <summary>
		/// Визначення та прослуховування TCP порту з протоколом
		/// </summary>
		public static IProtocol TcpListener(EVBEBEX.Protocols.ProtocolType type, int port)
		{
			IProtocol result = null;

			// Protocol types without a case here yield null, so callers must check the result
			// before use.
			switch (type)
			{
				case EVBEBEX.Protocols.ProtocolType.Surgard:
					result = new EVBEBEX.Protocols.Surgard.TcpServer(port);
					break;
				case EVBEBEX.Protocols.ProtocolType.CerberIP:
					result = new EVBEBEX.Protocols.CerberIP.TcpServer(port);
					break;
				case EVBEBEX.Protocols.ProtocolType.Almaz711:
					result = new EVBEBEX.Protocols.Almaz711.TcpServer(port);
					break;
				case EVBEBEX.Protocols.ProtocolType.OkoUkr:
					result = new EVBEBEX.Protocols.OkoUkr.TcpServer(port);
					break;
				default:
					result = null;
					break;
			}

			return result;
		}

		/// <summary>
		/// Ініціалізація для передачі даних протоколами
		/// </summary>
		public static IProtocolClient TcpSender(EVBEBEX.Protocols.ProtocolType type, System.String host, System.Int32 port)
		{
			IProtocolClient result = null;

			// Only Surgard has a sender; every other protocol type returns null.
			switch (type)
			{
				case EVBEBEX.Protocols.ProtocolType.Surgard:
					result = new EVBEBEX.Protocols.Surgard.TcpClient(host, port);
					break;
				default:
					result = null;
					break;
			}

			return result;

		}

		/// <summary>
		/// Визначення та прослуховування TCP порту з протоколом Surgard DC-09
		/// </summary>
		public static IProtocol Surgard(int port) 
		{
			// Each call creates a new server instance for the port; nothing here checks whether
			// the port is already taken.
			return new EVBEBEX.Protocols.Surgard.TcpServer(port);
		}

		/// <summary>
		/// Визначення та прослуховування TCP порту з протоколом CerberIP
		/// </summary>
		public static IProtocol CerberIP(int port) 
		{
			return new EVBEBEX.Protocols.CerberIP.TcpServer(port);
		}

		/// <summary>
		/// Визначення та прослуховування TCP порту з протоколом Альмаз 711
		/// </summary>
		public static IProtocol Almaz711(int port) 
		{
			return new EVBEBEX.Protocols.Almaz711.TcpServer(port);
		}

		/// <summary>
		/// Визначення та прослуховування TCP порту з протоколом ОКО-Українські розробки
		/// </summary>
		public static IProtocol OkoUkr(int port) 
		{
			return new EVBEBEX.Protocols.OkoUkr.TcpServer(port);
		}

	}

}
