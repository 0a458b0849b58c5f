/*
 * Implements a TCP client for the Surgard protocol on top of MainTcpClient, driving its SendQueue
 * from one-byte replies. Each incoming message first goes to the base handler. A reply of byte 6
 * reports the current queued packet as sent, removes it and sends the next one. A reply of byte 21
 * only removes the current packet. Outgoing packets are encoded by PacketHelpers.EncodePacketBytes
 * and written only while the socket is connected. The static helpers below each cast an object
 * argument and forward to one call.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using EVBEBEX.Protocols;
using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.Surgard;

namespace EVBEBEX.Protocols.Surgard
{
#pragma warning disable CS1591, CS1573, CS0419, CS0465
	/// <summary>
	/// Реализация - Провод для Surgard
	/// </summary>
	public class TcpClient : EVBEBEX.Protocols.BaseClasses.MainTcpClient
	{
		/// <summary>
		/// Вид протокола
		/// </summary>
		public override ProtocolType DataType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return ProtocolType.Surgard; }
		}

		/// <summary>
		/// Реализация - Провод для Surgard
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TcpClient()
		{
			InitializeProtocol();
		}

		/// <summary>
		/// Реализация - Провод для Surgard
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TcpClient(string host, int port) : base(host, port)
		{
			// Both constructors run the same static InitializeProtocol call; this one first passes
			// host and port to the base constructor.
			InitializeProtocol();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal override void SocketClient_ReceiveMessage(object sender, CYSANIX.Sockets.Arguments.ReceiveClientArgs e)
		{
			// The base handler runs first on every message, whatever its length, so this override
			// only adds queue handling on top of it.
			base.SocketClient_ReceiveMessage(sender, e);
			try
			{
				// Only replies exactly one byte long are treated as answers to a sent packet; any
				// other length leaves the queue untouched.
				if (((System.Array)GetMessageBytes(e)).Length == 1)
				{
					byte answer = ((byte[])GetMessageBytes(e))[0];
					if (answer == 6)
					{
						// Nothing happens when the queue has no current packet, so a stray byte 6
						// with an empty queue is ignored.
						if (DequeueItem(SendQueue) != null)
						{
							// The current packet is fetched again here and passed to
							// CallSendStatus before CompleteItem runs, so the status event still
							// sees it.
							CallSendStatus((ItemMainPacket)DequeueItem(SendQueue));
							CompleteItem(SendQueue);
							// The next packet may be null; SendFromQueue then sends nothing, which
							// ends the chain until another packet is sent.
							SendQueuedPacket(this, GetQueuedData(SendQueue));
						}
					}
					else if (answer == 21)
					{
						// Byte 21 removes the current packet without a status report and without
						// sending the next one.
						CompleteItem(SendQueue);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure while handling the reply is reported through CallErrorMessage with
				// the stack trace and a looked-up prefix joined to the exception message, and is
				// not rethrown.
				CallErrorMessage(new DataErrorArgs((string)GetStackTrace(ex), (string)ConcatStrings(LookupString(3130), GetMessage(ex))));
			}
		}

		/// <summary>
		/// Отправка сообщения
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal override void SendFromQueue(ItemMainPacket packet)
		{
			// A null packet or a disconnected socket makes this a silent no-op; the packet is not
			// requeued here.
			if (IsSocketConnected(SocketClient) && packet != null)
			{
				Send((byte[])EncodePacketBytes(packet));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeProtocol()
		{
			Bootstrap.RuntimeInitializer.PMUOY5RzuQDT0();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetMessageBytes(object args)
		{
			return ((CYSANIX.Sockets.Arguments.ReceiveClientArgs)args).MessageBytes;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DequeueItem(object queue)
		{
			return ((PacketQueueing.PacketQueue)queue).GetCurrentPacket();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void CompleteItem(object queue)
		{
			((PacketQueueing.PacketQueue)queue).RemoveCurrent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetQueuedData(object queue)
		{
			return ((PacketQueueing.PacketQueue)queue).TakeNextPacket();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SendQueuedPacket(object client, object packet)
		{
			((EVBEBEX.Protocols.BaseClasses.MainTcpClient)client).SendFromQueue((ItemMainPacket)packet);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetStackTrace(object exception)
		{
			return ((System.Exception)exception).StackTrace;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object LookupString(int index)
		{
			return Localization.AssemblyCryptoHelper.DecryptStringAt(index);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetMessage(object exception)
		{
			return ((System.Exception)exception).Message;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object first, object second)
		{
			return string.Concat((string)first, (string)second);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSocketConnected(object socketClient)
		{
			return ((CYSANIX.Sockets.Tcp.TcpClient)socketClient).IsConnected;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object EncodePacketBytes(object packet)
		{
			return PacketDecoding.PacketHelpers.EncodeItemPacket(packet);
		}
	}
}
