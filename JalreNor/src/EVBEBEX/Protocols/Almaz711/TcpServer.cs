/*
 * Handles incoming text for the Almaz711 protocol type. Each message is split into parts, each
 * part is parsed into a packet and then into items, and each item updates the client's session,
 * the receive counter and one of two receive callbacks. Packets with the echo flag are answered
 * with their raw text plus a suffix, encoded as ASCII.
 */
using CYSANIX.Sockets.Arguments;
using CYSANIX.Sockets.Value;
using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.BaseClasses;
using Localization;
using System;
using System.Text;

namespace EVBEBEX.Protocols.Almaz711
{
    public class TcpServer : MainTcpServer
    {
        public override ProtocolType DataType => ProtocolType.Almaz711;

        public TcpServer()
        {
        }

        public TcpServer(int port) : base(port)
        {
        }

        protected internal override void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
        {
            try
            {
                String[] dataParts = PacketHelper.DataSeparator(e.MessageString);
                for (Int32 i = 0; i < dataParts.Length; i++)
                {
                    PacketStructure packet = PacketStructure.Build(dataParts[i]);
                    if (packet == null)
                        continue;

                    ItemMainPacket[] itemArray = PacketHelper.ParsePacket(packet).ToArray();
                    for (Int32 j = 0; j < itemArray.Length; j++)
                    {
                        ItemMainPacket item = itemArray[j];
                        if (item == null)
                            continue;

                        // The client is looked up for each item, and if it is no longer in the
                        // connection list, no session is added or touched.
                        SocketValue client = SocketServer.ConnectionList.Find((SocketValue s) => s.SocketID.Equals(e.ClientID));
                        if (client != null && !SessionsManager.TryAddSession(item.Number, e.ClientID, client.RemoteIP, 0))
                            SessionsManager.TouchSession(e.ClientID, item.Number);

                        // Counts every non-null item, including items routed as duplicates.
                        ReceivePacket = ReceivePacket + 1;

                        // A true result from the tracker sends the item to CallReceiveDataDouble
                        // instead of CallReceiveData.
                        if (GetReceiveTracker().AddOrRefresh(item, FilterTimeout, FilterOnlyMain))
                            CallReceiveDataDouble(item);
                        else
                            CallReceiveData(item);
                    }

                    // The echo is sent once per packet, after all of its items are handled.
                    if (packet.Echo)
                        Send(e.ClientID, Encoding.ASCII.GetBytes(packet.RawValue + AssemblyCryptoHelper.DecryptStringAt(2288)));
                }
            }
            catch (Exception ex)
            {
                // An exception stops processing of the remaining parts of this message.
                CallErrorMessage(new DataErrorArgs(ex.StackTrace, AssemblyCryptoHelper.DecryptStringAt(4152) + ex.Message));
            }
        }

        protected internal override void SendHeartbeat(byte[] data)
        {
            // The data argument is ignored, and the heartbeat is always the single byte 16.
            base.SendHeartbeat(new byte[1] { 16 });
        }
    }
}
