/*
 * Runs a TCP server for one alarm-panel protocol. Each received message is split into packets, and
 * each packet is classified and parsed. The sending socket is then linked to the panel number
 * through SessionsManager, and the parsed data is raised through the base class's Call methods.
 * Main packets are acknowledged to the sender, counted and passed through a duplicate filter. The
 * arm, disarm and output methods go the other way: they look up every session registered under a
 * panel number and send each one a formatted command through SendCommand. NumberIsHEX affects both
 * directions, shaping how panel numbers are parsed and written.
 */
using CYSANIX.Sockets.Arguments;
using CYSANIX.Sockets.Value;
using System;
using System.Linq;
using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.BaseClasses;
using EVBEBEX.Protocols.Interfaces;
using PacketProtocol;

namespace EVBEBEX.Protocols.CerberIP
{
   public partial class TcpServer : MainTcpServer, ICommandArm, ICommandOut
   {
      #region Propriedades

      public override bool CommandsArm => true;

      public override bool CommandsOuts => true;

      /// <summary>
      /// Read on every parse and every outgoing command, so changing it takes effect on the next
      /// packet or command.
      /// </summary>
      public override bool NumberIsHEX { get; set; }

      public override ProtocolType DataType => ProtocolType.CerberIP;

      #endregion

      #region Métodos

      #region Controle do Servidor

      /// <summary>
      /// Handles one socket message that may carry several packets, processing them in order.
      /// </summary>
      protected internal override void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
      {
         base.SocketServer_ReceiveMessage(sender, e);

         // The single try wraps the whole loop, so an exception on one packet skips the remaining
         // packets of the same message and is reported once through CallErrorMessage.
         try
         {
            string[] packets = (string[])PacketParser.SplitFields(e.MessageString);

            foreach (string packet in packets)
            {
               #region Pacote Main

               // The classification decides the handling: Main packets are acknowledged and
               // filtered, Status packets update sessions and raise status data, and Unknown
               // packets only refresh the client's sessions.
               CommandKind packetType = PacketParser.ClassifyStatusCode(packet);

               switch (packetType)
               {
                  case CommandKind.Main:

                     ItemMainPacket mainPacket = (ItemMainPacket)PacketParser.ParseItemMainPacket(packet, NumberIsHEX);

                     // A packet that fails to parse is skipped entirely: no acknowledgement, no
                     // session change and no count.
                     if (mainPacket == null)
                     {
                        continue;
                     }

                     // The acknowledgement fields are read from fixed positions: 8 characters from
                     // index 5 and 2 characters from index 22. A packet shorter than 24 characters
                     // therefore throws here and ends up in the catch.
                     string packetId = packet.Substring(5, 8);
                     string packetSequence = packet.Substring(22, 2);

                     // The connection is matched by ClientID. If it is not in ConnectionList, no
                     // session is added or refreshed, but the acknowledgement below is still sent.
                     SocketValue mainSocket = SocketServer.ConnectionList.Find(s => s.SocketID.Equals(e.ClientID));

                     // When AddSession returns false for this panel number and client, the
                     // client's existing sessions are refreshed instead.
                     if (mainSocket != null && SessionsManager.AddSession(mainPacket.Number, e.ClientID, mainSocket.RemoteIP, 0) == false)
                     {
                        SessionsManager.RefreshSocketSessions(e.ClientID);
                     }

                     // The acknowledgement is the packet id followed by its sequence. It is sent
                     // before the duplicate filter runs, so repeated packets are acknowledged as
                     // well.
                     SendCommand(e.ClientID, (string)CommandFormatter.JoinStrings(packetId, packetSequence));

                     // Adiciona o número do pacote
                     ReceivePacket += 1;

                     #region Aplica o Filtro de Pacotes

                     // Packets judged duplicates within FilterTimeout go to CallReceiveDataDouble
                     // instead of CallReceiveData, and FilterOnlyMain is passed through to the
                     // filter unchanged.
                     if (GetPacketFilter().IsDuplicate(mainPacket, FilterTimeout, FilterOnlyMain))
                     {
                        CallReceiveDataDouble(mainPacket);
                     }
                     else
                     {
                        CallReceiveData(mainPacket);
                     }

                     #endregion

                     break;
                  case CommandKind.Status:

                     // Status packets get the same session handling as Main packets, but they get
                     // no acknowledgement, are not counted and do not go through the duplicate
                     // filter.
                     ItemAnswerPacket answerPacket = (ItemAnswerPacket)PacketParser.ParseItemAnswerPacket(packet, NumberIsHEX);

                     if (answerPacket != null)
                     {
                        SocketValue answerSocket = SocketServer.ConnectionList.Find(s => s.SocketID.Equals(e.ClientID));

                        if (answerSocket != null && SessionsManager.AddSession(answerPacket.Number, e.ClientID, answerSocket.RemoteIP, 0) == false)
                        {
                           SessionsManager.RefreshSocketSessions(e.ClientID);
                        }

                        CallStatusData(answerPacket);
                     }

                     break;
                  case CommandKind.Unknown:

                     SessionsManager.RefreshSocketSessions(e.ClientID);

                     break;
               }

               #endregion
            }
         }
         catch (Exception ex)
         {
            // The stack trace and the exception message are reported together.
            CallErrorMessage(new DataErrorArgs(ex.StackTrace, $"Exception! \r\n {ex.Message}"));
         }
      }

      /// <summary>
      /// Every outgoing command passes through here, converted to bytes by CommandFormatter.ToBytes
      /// before being sent to the given socket.
      /// </summary>
      private void SendCommand(IntPtr socketID, string message)
      {
         Send(socketID, (byte[])CommandFormatter.ToBytes(message));
      }

      #endregion

      #region Envios ao Arme

      /// <summary>
      /// Envia comando de Arme total
      /// </summary>
      /// <param name="object_number">Número da Central</param>
      public void CommandToArm(string object_number)
      {
         // The converted number is used only in the command text. Sessions are still looked up by
         // the original object_number.
         string numHex = NumberIsHEX ? HelpersMain.IntToHex(object_number) : object_number;

         // ToArray builds an array from the sessions for this number. If there are none, the loop
         // does nothing and no error is raised.
         ItemSession[] conectados = SessionsManager.GetSessions(object_number).ToArray();

         foreach (ItemSession item in conectados)
         {
            // The total arm sends the fixed parameter "00000000" in place of a user number.
            SendCommand(item.SocketID, (string)CommandFormatter.AppendParameter(numHex, "00000000"));
         }
      }

      /// <summary>
      /// Envia comando de Arme por usuário
      /// </summary>
      /// <param name="object_number">Número da Central</param>
      /// <param name="user">Número do Usuário</param>
      public void CommandToArm(string object_number, int user)
      {
         string numHex = NumberIsHEX ? HelpersMain.IntToHex(object_number) : object_number;

         ItemSession[] conectados = SessionsManager.GetSessions(object_number).ToArray();

         // A user number above 999 or below 0 is replaced by 1 rather than rejected. For example,
         // 1500 becomes 1, -3 becomes 1, and 0 or 999 stay unchanged.
         if (user > 999)
         {
            user = 1;
         }

         if (user < 0)
         {
            user = 1;
         }

         foreach (ItemSession item in conectados)
         {
            SendCommand(item.SocketID, (string)CommandFormatter.AppendParameter(numHex, user.ToString()));
         }
      }

      /// <summary>
      /// Envia comando de Arme por usuário e setor
      /// </summary>
      /// <param name="object_number">Número da Central</param>
      /// <param name="section">Número do Setor</param>
      /// <param name="user">Número do Usuário</param>
      public void CommandToArm(string object_number, int section, int user)
      {
         string numHex = NumberIsHEX ? HelpersMain.IntToHex(object_number) : object_number;

         ItemSession[] conectados = SessionsManager.GetSessions(object_number).ToArray();

         if (user > 999)
         {
            user = 1;
         }

         if (user < 0)
         {
            user = 1;
         }

         foreach (ItemSession item in conectados)
         {
            // Section is formatted as given, with no range check, unlike user.
            SendCommand(item.SocketID, (string)CommandFormatter.AppendSectionAndUserOn(numHex, section.ToString(), user.ToString()));
         }
      }

      /// <summary>
      /// Envia comando de Desarme total
      /// </summary>
      /// <param name="object_number">Número da Central</param>
      public void CommandToDisarm(string object_number)
      {
         string numHex = NumberIsHEX ? HelpersMain.IntToHex(object_number) : object_number;
         ItemSession[] conectados = SessionsManager.GetSessions(object_number).ToArray();

         foreach (ItemSession item in conectados)
         {
            // The total disarm uses the same formatter as the per-user disarm, with the fixed
            // string "00000000" in the user position.
            SendCommand(item.SocketID, (string)CommandFormatter.AppendUserNumber(numHex, "00000000"));
         }
      }

      /// <summary>
      /// Envia comando de Desarme por Usuário
      /// </summary>
      /// <param name="object_number">Número da Central</param>
      /// <param name="user">Número do Usuário</param>
      public void CommandToDisarm(string object_number, int user)
      {
         string numHex = NumberIsHEX ? HelpersMain.IntToHex(object_number) : object_number;

         ItemSession[] conectados = SessionsManager.GetSessions(object_number).ToArray();

         if (user > 999)
         {
            user = 1;
         }

         if (user < 0)
         {
            user = 1;
         }

         foreach (ItemSession item in conectados)
         {
            SendCommand(item.SocketID, (string)CommandFormatter.AppendUserNumber(numHex, user.ToString()));
         }
      }

      /// <summary>
      /// Envia comando de Desarme por Usuário e Setor
      /// </summary>
      /// <param name="object_number">Número da Central</param>
      /// <param name="section">Número do Setor</param>
      /// <param name="user">Número do Usuário</param>
      public void CommandToDisarm(string object_number, int section, int user)
      {
         string numHex = NumberIsHEX ? HelpersMain.IntToHex(object_number) : object_number;
         ItemSession[] conectados = SessionsManager.GetSessions(object_number).ToArray();

         if (user > 999)
         {
            user = 1;
         }

         if (user < 0)
         {
            user = 1;
         }

         foreach (ItemSession item in conectados)
         {
            // Uses the section-and-user formatter of the "Off" kind, mirroring
            // AppendSectionAndUserOn in the matching arm overload.
            SendCommand(item.SocketID, (string)CommandFormatter.AppendSectionAndUserOff(numHex, section.ToString(), user.ToString()));
         }
      }

      #endregion

      #region Envios de Saídas

      /// <summary>
      /// Envia comando para ativar a saída configurada na Central
      /// </summary>
      public void CommandOutOn(string object_number, int out_number)
      {
         string numHex = NumberIsHEX ? HelpersMain.IntToHex(object_number) : object_number;

         // An output number outside 0 to 999 makes the method return silently without sending,
         // unlike user numbers, which are replaced by 1. For example, 1000 sends nothing, while
         // 999 is sent.
         if (out_number > 999)
         {
            return;
         }

         if (out_number < 0)
         {
            return;
         }

         ItemSession[] conectados = SessionsManager.GetSessions(object_number).ToArray();

         foreach (ItemSession item in conectados)
         {
            // The output number is sent in decimal text even when NumberIsHEX converts the panel
            // number.
            SendCommand(item.SocketID, (string)CommandFormatter.AppendOutOn(numHex, out_number.ToString()));
         }
      }

      /// <summary>
      /// Envia comando para desativar a saída configurada na Central
      /// </summary>
      public void CommandOutOff(string object_number, int out_number)
      {
         string numHex = NumberIsHEX ? HelpersMain.IntToHex(object_number) : object_number;

         // Same bounds as CommandOutOn: output numbers below 0 or above 999 send nothing.
         if (out_number > 999)
         {
            return;
         }

         if (out_number < 0)
         {
            return;
         }

         ItemSession[] conectados = SessionsManager.GetSessions(object_number).ToArray();

         foreach (ItemSession item in conectados)
         {
            // Each session registered for the panel number receives the same off command.
            SendCommand(item.SocketID, (string)CommandFormatter.AppendOutOff(numHex, out_number.ToString()));
         }
      }

      #endregion

      #endregion
   }
}
