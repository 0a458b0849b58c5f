using System.Text;
using CYSANIX.Sockets.Tcp;
using CYSANIX.Sockets.Udp;

namespace CYSANIX.Sockets
{
/// <summary>
/// Sockets controls factory class
/// </summary>
public class SocketsFactory
{
	///<summary>
	/// Create TCP client
	///</summary>
	public static TcpClient TcpClient() => new TcpClient();
	///<summary>
	/// Create TCP client
	///</summary>
	public static TcpClient TcpClient(Encoding encoding, int buffre_size = 1024, int receive_timeout = 500, int send_timeout = 500) => new TcpClient(encoding, buffre_size, receive_timeout, send_timeout);
	///<summary>
	/// Create TCP server
	///</summary>
	public static TcpServer TcpServer() => new TcpServer();
	///<summary>
	/// Create TCP server
	///</summary>
	public static TcpServer TcpServer(Encoding encoding, int buffre_size = 1024, int receive_timeout = 500, int send_timeout = 500) => new TcpServer(encoding, buffre_size, receive_timeout, send_timeout);
	///<summary>
	/// Create UDP client
	///</summary>
	public static UdpClient UdpClient() => new UdpClient();
	///<summary>
	/// Create UDP client
	///</summary>
	public static UdpClient UdpClient(Encoding encoding, int buffre_size = 1024, int receive_timeout = 500, int send_timeout = 500) => new UdpClient(encoding, buffre_size, receive_timeout, send_timeout);
	///<summary>
	/// Create UDP server
	///</summary>
	public static UdpServer UdpServer() => new UdpServer();
	///<summary>
	/// Create UDP server
	///</summary>
	public static UdpServer UdpServer(Encoding encoding, int buffre_size = 1024, int receive_timeout = 500, int send_timeout = 500) => new UdpServer(encoding, buffre_size, receive_timeout, send_timeout);
}
}
