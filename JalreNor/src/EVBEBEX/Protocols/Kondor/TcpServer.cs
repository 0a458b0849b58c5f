/*
 * Kondor flavour of MainTcpServer: it reports ProtocolType.Kondor, hands received messages
 * straight to the base handler and sends a fixed one-byte heartbeat.
 */
using EVBEBEX.Protocols.BaseClasses;
using CYSANIX.Sockets.Arguments;

namespace EVBEBEX.Protocols.Kondor
{
    public class TcpServer : MainTcpServer
    {
        #region Properties

        #region Public

        public override ProtocolType DataType
        #region
        {
            get { return ProtocolType.Kondor; }
        }
        #endregion
        #endregion
        #endregion

        #region Functions

        #region Public

        public TcpServer()
        #region
        {
        } 
        #endregion

        /// <summary>
        /// The port goes to MainTcpServer; the parameterless constructor leaves the base defaults.
        /// </summary>
        public TcpServer(int port) : base(port)
        #region
        {

        }
        #endregion
        #endregion
        #endregion

        #region Virtual functions

        #region Protected

        protected internal override void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
        #region
        {
            base.SocketServer_ReceiveMessage(sender, e);
        }
        #endregion

        protected internal override void SendHeartbeat(byte[] data)
        {
            // The data argument is ignored; every heartbeat is the single byte 0x23, the same
            // value PacketStructure expects as a frame's first byte.
            base.SendHeartbeat(new byte[] { 0x23 });
        }
        #endregion
        #endregion
    }
}
