/*
 * Handles Surgard TCP messages with the same flow as the OkoUkr server. Records come from
 * PacketHelpers.SplitRecords and are parsed with NumberIsHEX. The session update, the
 * ReceivePacket count and the choice of receive event follow the same steps. Unlike the OkoUkr
 * server, it answers every record with a single byte and sends no heartbeat.
 */
using CYSANIX.Sockets.Value;
using CYSANIX.Sockets.Arguments;
using System;
using EVBEBEX.Protocols.BaseClasses;
using PacketDecoding;

namespace EVBEBEX.Protocols.Surgard
{
    public sealed class TcpServer : MainTcpServer
    {
        #region *** Public properties ***
        public override ProtocolType DataType { get; } = ProtocolType.Surgard;
        #endregion

        #region *** Constructor ***
        public TcpServer() : base() { }
        public TcpServer(int port) : base(port) { }
        #endregion

        #region *** Client info ***
        protected internal override void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
        {
            base.SocketServer_ReceiveMessage(sender, e);

            try
            {
                var packets = PacketHelpers.SplitRecords(e.MessageString);
                for (int i = 0; i < packets.Length; i++)
                {
                    // A null result skips the session and event steps but not the reply sent
                    // below.
                    var packet = PacketHelpers.ParseItemPacket(packets[i], NumberIsHEX);
                    if (packet != null)
                    {
                        var client = SocketServer.ConnectionList.Find(x => x.SocketID.Equals(e.ClientID));
                        if (client != null && !SessionsManager.TryAddSession(packet.Number, e.ClientID, client.RemoteIP, 0))
                            SessionsManager.TouchSession(e.ClientID, packet.Number);

                        ReceivePacket++;

                        if (GetReceiveTracker().AddOrRefresh(packet, FilterTimeout, FilterOnlyMain))
                            base.CallReceiveDataDouble(packet);
                        else
                            base.CallReceiveData(packet);
                    }

                    // Byte 6 is the ASCII ACK. It goes out once per record, including records that
                    // failed to parse.
                    Send(e.ClientID, new byte[] { 6 });
                }
            }
            catch (Exception ex)
            {
                // An exception, including one thrown by Send, ends processing of the rest of this
                // message.
                CallErrorMessage(new Arguments.DataErrorArgs(ex.StackTrace, "Line:" + System.Environment.NewLine + "TcpServer_OnReceiveMessage(object sender, ReceiveServerArgs e)" + ex.Message));
            }

        }

        /// <summary>
        /// The empty override means heartbeat data is never sent to Surgard clients.
        /// </summary>
        protected internal override void SendHeartbeat(byte[] data) { }
        #endregion
    }

}
