/*
 * Handles OkoUkr TCP messages: the base receive handling runs first, then the message is split
 * with PacketHelper and every record parsed. Records that fail to parse are skipped. Each parsed
 * packet updates the sender's session, increments ReceivePacket and is raised through
 * CallReceiveDataDouble or CallReceiveData, depending on the receive tracker.
 */
using CYSANIX.Sockets.Value;
using CYSANIX.Sockets.Arguments;
using System;
using EVBEBEX.Protocols.BaseClasses;

namespace EVBEBEX.Protocols.OkoUkr
{
    public class TcpServer : MainTcpServer
    {
        public override ProtocolType DataType { get; } = ProtocolType.OkoUkr;

        #region *** Constructor ***
        public TcpServer() : base() { }
        public TcpServer(Int32 port) : base(port) { }
        #endregion

        #region *** Client info ***

        protected internal override void SocketServer_ReceiveMessage(Object sender, ReceiveServerArgs e)
        {
            base.SocketServer_ReceiveMessage(sender, e);
            try
            {
                String[] _packets = PacketHelper.DataSeparator(e.MessageString);
                for (Int32 i = 0; i < _packets.Length; i++)
                {
                    ItemMainPacket packet = PacketHelper.ParsePacket(_packets[i]);
                    if (packet == null)
                        continue;

                    // If the socket is no longer in ConnectionList, the session is left unchanged,
                    // but the packet is still counted and raised.
                    SocketValue client = SocketServer.ConnectionList.Find(x => x.SocketID.Equals(e.ClientID));
                    // When TryAddSession returns false, TouchSession is called for this client and
                    // packet number instead.
                    if (client != null && !SessionsManager.TryAddSession(packet.Number, e.ClientID, client.RemoteIP, 0))
                        SessionsManager.TouchSession(e.ClientID, packet.Number);

                    ReceivePacket++;

                    // A true result from AddOrRefresh, checked with FilterTimeout and
                    // FilterOnlyMain, routes the packet to CallReceiveDataDouble.
                    if (GetReceiveTracker().AddOrRefresh(packet, FilterTimeout, FilterOnlyMain))
                        base.CallReceiveDataDouble(packet);
                    else
                        base.CallReceiveData(packet);
                }
            }
            catch (Exception ex)
            {
                // One try spans the whole loop, so an exception drops the remaining records of
                // this message.
                CallErrorMessage(new Arguments.DataErrorArgs(ex.StackTrace, "Line:" + System.Environment.NewLine + "TcpServer_OnReceiveMessage(object sender, ReceiveServerArgs e)" + ex.Message));
            }

        }
        #endregion
    }
}
