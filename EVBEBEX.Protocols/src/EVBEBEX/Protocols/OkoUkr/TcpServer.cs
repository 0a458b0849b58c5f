/*
 * Handles text received by the OkoUkr TCP server by splitting it into packet strings and parsing
 * each one. Each parsed packet updates the sender's session and is counted. The packet filter then
 * decides whether it goes to the duplicate callback or the normal receive callback. Exceptions are
 * reported through the error callback rather than thrown to the caller.
 */
using EVBEBEX.Protocols.BaseClasses;
using System;
using System.Text;

namespace EVBEBEX.Protocols.OkoUkr
{
    /// <summary>
    /// Tcp Server Class
    /// </summary>
    public class TcpServer : MainTcpServer
    {
        /// <summary>
        /// Tcp Server Object Type
        /// </summary>
        public override ProtocolType DataType => ProtocolType.OkoUkr;
        /// <summary>
        /// Tcp Server Class Constructor
        /// </summary>
        public TcpServer() : base() { }
        /// <summary>
        /// Tcp Server Class Constructor
        /// </summary>
        /// <param name="port">Server Class Listen Port</param>
        public TcpServer(int port) : base(port) { }

        /// <summary>
        /// TCP Server Library Receive Function
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Received Data Class</param>
        protected override internal void SocketServer_ReceiveMessage(object sender, CYSANIX.Sockets.Arguments.ReceiveServerArgs e)
        {
            base.SocketServer_ReceiveMessage(sender, e);

            try
            {
                string[] dataRaw = PacketHelper.DataSeparator(e.MessageString);
                for (int index = 0; index < dataRaw.Length; index++)
                {
                    ItemMainPacket item = PacketHelper.ParsePacket(dataRaw[index]);
                    // Fragments that fail to parse are skipped, so they are neither counted nor
                    // tied to a session.
                    if (item == null) { continue; }

                    CYSANIX.Sockets.Value.SocketValue clienth = SocketServer.ConnectionList.Find(w => w.SocketID.Equals(e.ClientID));
                    // Session bookkeeping happens only while the client ID is still in the
                    // connection list; otherwise the packet is still counted and delivered.
                    if (clienth != null)
                    {
                        // When AddSession returns false, the existing sessions for this client and
                        // unit number are refreshed instead.
                        if (!SessionsManager.AddSession(item.Number, e.ClientID, clienth.RemoteIP, 0))
                        {
                            SessionsManager.RefreshMatchingSessions(e.ClientID, item.Number);
                        }
                    }
                    ReceivePacket++;

                    // Packets the filter flags go only to the duplicate callback and skip the
                    // normal one.
                    if (GetPacketFilter().FilterMessage(item, FilterTimeout, FilterOnlyMain))
                    {
                        CallReceiveDataDouble(item); continue;
                    }
                    CallReceiveData(item);
                }
            }
            catch (Exception Err)
            {
                // One exception stops processing of every remaining fragment in this message.
                CallErrorMessage(new Arguments.DataErrorArgs(Err.StackTrace, ResourceLookup.ResourceStrings.GetString(302) + Err.Message));
            }
        }
    }
}
