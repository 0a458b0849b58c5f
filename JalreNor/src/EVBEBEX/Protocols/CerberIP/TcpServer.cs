/*
 * Handles a TCP server's incoming text and sends commands back to connected clients. Each received
 * chunk is split into tokens, and every token is classified. Request tokens refresh the sender's
 * sessions. Main packets are parsed, tied to a session, acknowledged, counted and routed through
 * the receive tracker to one of two receive callbacks. Answer packets are tied to a session and
 * passed on as status data. The public command methods look up the sessions for an object number
 * and send a built command to each session's socket. The NumberIsHEX flag is shared by parsing and
 * outgoing formatting.
 */
using CYSANIX.Sockets;
using CYSANIX.Sockets.Arguments;
using CYSANIX.Sockets.Value;
using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.BaseClasses;
using EVBEBEX.Protocols.Interfaces;
using Relay.Packets;
using Relay.Parsing;
using System;

namespace EVBEBEX.Protocols.CerberIP
{
    public class TcpServer : MainTcpServer, ICommandArm, ICommandOut
    {

        /// <summary>
        /// Both capability flags are fixed at true, matching the ICommandArm and ICommandOut
        /// methods implemented below.
        /// </summary>
        public override bool CommandsArm => true;

        public override bool CommandsOuts => true;

        /// <summary>
        /// Defaults to false, so numbers are parsed and sent unconverted until a caller sets
        /// NumberIsHEX; the flag is read on every parse and every command, so a change applies from
        /// the next message on.
        /// </summary>
        private bool _num_hex = false;
        public override bool NumberIsHEX
        {
            get { return _num_hex; }

            set { _num_hex = value; }
        }

        public override ProtocolType DataType
        {
            get
            {
                return ProtocolType.CerberIP;
            }
        }

        public TcpServer() : base() { }

        public TcpServer(int port) : base(port) { }

        protected internal override void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
        {
            // The base handler runs before any token is parsed, so it sees the raw message even
            // when parsing later throws.
            base.SocketServer_ReceiveMessage(sender, e);

            // The try wraps the whole loop, so an exception on one token abandons the remaining
            // tokens of this receive and reports a single error.
            try
            {
                // One receive can carry several packets; each token is handled on its own, and
                // kinds the switch does not list are ignored.
                string[] messages = PacketParser.SplitTokens(e.MessageString);

                for (int j = 0; j < messages.Length; j++)
                {
                    string _message = messages[j];

                    PacketDefinitions.PacketKind kind = PacketParser.ParseKind(_message);

                    switch (kind)
                    {
                        case PacketDefinitions.PacketKind.Reqest:
                            // A request token is not parsed or answered; it only refreshes the
                            // sessions already bound to this socket.
                            SessionsManager.TouchSessionsBySocket(e.ClientID);
                            continue;

                        case PacketDefinitions.PacketKind.Main:
                            {
                                // Con enmascaramiento o en base HEX?
                                ItemMainPacket reg = PacketParser.ParseMainPacket(_message, NumberIsHEX);
                                // An unparseable main packet is dropped silently: no
                                // acknowledgement, no counter increment and no callback.
                                if (reg == null)
                                {
                                    continue;
                                }

                                // Fixed offsets take eight characters from index 5 as the number
                                // and two from index 22 as the event, echoed raw whatever
                                // NumberIsHEX is; a token shorter than 24 characters throws here
                                // and lands in the outer catch.
                                string data_number = _message.Substring(5, 8);
                                string data_event = _message.Substring(22, 2);

                                // The connection supplies the remote IP for a new session; if the
                                // socket is no longer listed, no session is added or touched, but
                                // the acknowledgement is still sent.
                                SocketValue connection = SocketServer.ConnectionList.Find(x => x.SocketID.Equals(e.ClientID));
                                if (connection != null && !SessionsManager.TryAddSession(reg.Number, e.ClientID, connection.RemoteIP, 0))
                                {
                                    SessionsManager.TouchSessionsBySocket(e.ClientID);
                                }

                                // The acknowledgement goes out before dispatch, so it is sent for
                                // every parsed main packet, including those routed to the double
                                // callback.
                                AnswerMessage(e.ClientID, PacketBuilder.BuildAddressedCommand(data_number, data_event));

                                ReceivePacket++;

                                // When AddOrRefresh returns true the packet goes only to
                                // CallReceiveDataDouble; otherwise it goes only to
                                // CallReceiveData.
                                if (GetReceiveTracker().AddOrRefresh(reg, FilterTimeout, FilterOnlyMain))
                                {
                                    CallReceiveDataDouble(reg);
                                    continue;
                                }

                                CallReceiveData(reg);
                                continue;
                            }

                        case PacketDefinitions.PacketKind.Answer:
                            {
                                // Es un mensaje de respuesta
                                ItemAnswerPacket answ = PacketParser.ParseAnswerPacket(_message, NumberIsHEX);
                                // An unparseable answer is skipped without reply.
                                if (answ == null)
                                {
                                    continue;
                                }

                                SocketValue connection = SocketServer.ConnectionList.Find(x => x.SocketID.Equals(e.ClientID));
                                if (connection != null && !SessionsManager.TryAddSession(answ.Number, e.ClientID, connection.RemoteIP, 0))
                                {
                                    SessionsManager.TouchSessionsBySocket(e.ClientID);
                                }

                                // Answers are neither acknowledged nor counted in ReceivePacket.
                                CallStatusData(answ);
                                continue;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace and a prefixed message are reported through CallErrorMessage;
                // the exception is not rethrown.
                CallErrorMessage(new DataErrorArgs(ex.StackTrace, "Error Recibiendo Datos. -- " + ex.Message));
            }
        }

        /// <summary>
        /// Every reply and command passes through PacketBuilder.ToPacketBytes before Send, so
        /// framing happens in one place.
        /// </summary>
        private void AnswerMessage(IntPtr client, string message)
        {
            Send(client, PacketBuilder.ToPacketBytes(message));
        }

        /// <summary>
        /// Envia un mensaje a los armados de las sesiones conectados.
        /// </summary>
        public void CommandToArm(string object_number)
        {
            // Only the outgoing number is converted with IntToHex; the session lookup below still
            // uses object_number as given.
            string obj_number = NumberIsHEX ? object_number.IntToHex() : object_number;

            // ToArray builds an array of the sessions before sending; if no session matches,
            // nothing is sent and no error is raised.
            ItemSession[] sessiones = SessionsManager.GetSessions(object_number).ToArray();
            for (int i = 0; i < sessiones.Length; i++)
            {
                var sesion = sessiones[i];

                AnswerMessage(sesion.SocketID, PacketBuilder.BuildSerialCommand(obj_number, "000"));
            }
        }

        /// <summary>
        /// Envia un mensaje a los usuarios conectados de la sesión.
        /// </summary>
        public void CommandToArm(string object_number, int user)
        {
            string obj_number = NumberIsHEX ? object_number.IntToHex() : object_number;

            // A user outside 0..999 is replaced by 1 rather than clamped: -5 becomes 1 and 1000
            // becomes 1, while 0 and 999 pass unchanged.
            user = user < 0 ? 1 : (user > 999 ? 1 : user);

            ItemSession[] sessiones = SessionsManager.GetSessions(object_number).ToArray();
            for (int i = 0; i < sessiones.Length; i++)
            {
                var sesion = sessiones[i];

                AnswerMessage(sesion.SocketID, PacketBuilder.BuildSerialCommand(obj_number, user.ToString()));
            }
        }

        /// <summary>
        /// Envia un mensaje a los usuarios conectados de la sesión.
        /// </summary>
        public void CommandToArm(string object_number, int section, int user)
        {
            string obj_number = NumberIsHEX ? object_number.IntToHex() : object_number;

            // Only user is range-checked; section is sent as its decimal string whatever its
            // value.
            user = user < 0 ? 1 : (user > 999 ? 1 : user);

            ItemSession[] sessiones = SessionsManager.GetSessions(object_number).ToArray();
            for (int i = 0; i < sessiones.Length; i++)
            {
                var sesion = sessiones[i];

                AnswerMessage(sesion.SocketID, PacketBuilder.FormatThreePartCommand(obj_number, section.ToString(), user.ToString()));
            }
        }

        /// <summary>
        /// Envia un mensaje a los desarmados de las sesiones conectados.
        /// </summary>
        public void CommandToDisarm(string object_number)
        {
            string obj_number = NumberIsHEX ? object_number.IntToHex() : object_number;

            ItemSession[] sessiones = SessionsManager.GetSessions(object_number).ToArray();
            for (int i = 0; i < sessiones.Length; i++)
            {
                var sesion = sessiones[i];

                // With no user given, the fixed "000" string is sent in its place.
                AnswerMessage(sesion.SocketID, PacketBuilder.BuildStatusQuery(obj_number, "000"));
            }
        }

        /// <summary>
        /// Envia un mensaje a los usuarios conectados de la sesión.
        /// </summary>
        public void CommandToDisarm(string object_number, int user)
        {
            string obj_number = NumberIsHEX ? object_number.IntToHex() : object_number;

            // Same replacement as in the other overloads: out-of-range users become 1.
            user = user < 0 ? 1 : (user > 999 ? 1 : user);

            ItemSession[] sessiones = SessionsManager.GetSessions(object_number).ToArray();
            for (int i = 0; i < sessiones.Length; i++)
            {
                var sesion = sessiones[i];

                AnswerMessage(sesion.SocketID, PacketBuilder.BuildStatusQuery(obj_number, user.ToString()));
            }
        }


        /// <summary>
        /// Envia un mensaje a los usuarios conectados de la sesión.
        /// </summary>
        public void CommandToDisarm(string object_number, int section, int user)
        {
            string obj_number = NumberIsHEX ? object_number.IntToHex() : object_number;

            // Only user is range-checked here too; section, including negative values, is sent as
            // given.
            user = user < 0 ? 1 : (user > 999 ? 1 : user);

            ItemSession[] sessiones = SessionsManager.GetSessions(object_number).ToArray();
            for (int i = 0; i < sessiones.Length; i++)
            {
                var sesion = sessiones[i];

                AnswerMessage(sesion.SocketID, PacketBuilder.FormatTripleRequest(obj_number, section.ToString(), user.ToString()));
            }
        }

        /// <summary>
        /// Envía un mensaje para encender la salida digital.
        /// </summary>
        public void CommandOutOn(string object_number, int out_number)
        {
            string obj_number = NumberIsHEX ? object_number.IntToHex() : object_number;

            // An out-of-range output number returns silently before any session lookup, so nothing
            // is sent; 0 and 999 are accepted.
            if (out_number < 0 || out_number > 999)
            {
                return;
            }

            ItemSession[] sessiones = SessionsManager.GetSessions(object_number).ToArray();
            for (int i = 0; i < sessiones.Length; i++)
            {
                var sesion = sessiones[i];

                AnswerMessage(sesion.SocketID, PacketBuilder.BuildPairRequest(obj_number, out_number.ToString()));
            }
        }

        /// <summary>
        /// Envía un mensaje para apagar la salida digital.
        /// </summary>
        public void CommandOutOff(string object_number, int out_number)
        {
            string obj_number = NumberIsHEX ? object_number.IntToHex() : object_number;

            // Same bounds as CommandOutOn; only the builder used for the command differs.
            if (out_number < 0 || out_number > 999)
            {
                return;
            }

            ItemSession[] sessiones = SessionsManager.GetSessions(object_number).ToArray();
            for (int i = 0; i < sessiones.Length; i++)
            {
                var sesion = sessiones[i];

                AnswerMessage(sesion.SocketID, PacketBuilder.BuildAckRequest(obj_number, out_number.ToString()));
            }
        }
    }
}
