using EVBEBEX.Protocols.Interfaces;

namespace EVBEBEX.Protocols.Kondor
{
	using CYSANIX.Sockets.Arguments;
	using EVBEBEX.Protocols.BaseClasses;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;

	//--------------------------------------------------------
	/// <summary>
	/// The TCP/IP server object for the Kondor Protocol main data server.
	/// This class extends the base class which implements those callback function
	/// to communicate with other system component over the Kondor Protocol.
	/// </summary>
	public class TcpServer : MainTcpServer
	{
		/// <summary> This constructor. </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TcpServer() :
			base()
		{
		}

		/// <summary> This constructor. </summary>
		/// <param name="port"> The port. </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TcpServer(int port) :
			base(port)
		{
		}

		/// <summary>
		/// Process the receive message callback function, by handling the rceived
		///  packages and reply a response message based on data and context.
		/// </summary>
		/// <param name="sender"> Source of the event. </param>
		/// <param name="e">      Receive server arguments. </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override internal void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
		{
			// Forwards every received message to the shared server logic unchanged, so Kondor adds
			// no parsing of its own here.
			base.SocketServer_ReceiveMessage(sender, e);
		}

		public override ProtocolType DataType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Callers use this value to tell Kondor servers apart from other protocol servers
				// built on the same base class.
				return ProtocolType.Kondor;
			}
		}

		/// <summary>
		/// Handle the ping event to send a customized heartbeat package.
		/// </summary>
		/// <param name="data"> The data. </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override internal void SendHeartbeat(byte[] data)
		{
			// The incoming payload is always ignored, so every heartbeat sent is exactly the one
			// byte 0x23, whatever the base class passes in.
			base.SendHeartbeat(new byte[] { 0x23 });   // '#'
		}
	}
}
