/*
 * Receives Surgard SIA DC-09 traffic over TCP: each incoming message is split into records, and
 * each parsed packet updates the session table for its number and client, increments ReceivePacket
 * and is dispatched according to the filter. Every record is acknowledged, and SendHeartbeat sends
 * nothing.
 */
using CYSANIX.Sockets.Arguments;
using CYSANIX.Sockets.Value;
using EVBEBEX.Protocols.Arguments;
using Surgard.Codec;
using System;
using System.Runtime.CompilerServices;

namespace EVBEBEX.Protocols.Surgard;

public sealed class TcpServer : BaseClasses.MainTcpServer
{
    private readonly ProtocolType dataType = ProtocolType.Surgard_SIA_DC09;

    public override ProtocolType DataType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => dataType;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected internal override void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
    {
        base.SocketServer_ReceiveMessage(sender, e);
        try
        {
            string[] records = ItemPacketCodec.SplitRecords(e.MessageString);
            for (int i = 0; i < records.Length; i++)
            {
                ItemMainPacket itemMainPacket = ItemPacketCodec.ParseItemPacket(records[i], NumberIsHEX);
                if (itemMainPacket != null)
                {
                    SocketValue socketValue = SocketServer.ConnectionList.Find(value => value.SocketID == e.ClientID);
                    // When AddSession returns false, the sessions matching this client and number
                    // are refreshed instead; if the client is no longer in the connection list,
                    // session tracking is skipped but the packet is still delivered.
                    if (socketValue != null && !SessionsManager.AddSession(itemMainPacket.Number, e.ClientID, socketValue.RemoteIP, 0))
                    {
                        SessionsManager.RefreshMatchingSessions(e.ClientID, itemMainPacket.Number);
                    }
                    ReceivePacket++;
                    // Packets that pass TestFilter go to CallReceiveDataDouble and all others to
                    // CallReceiveData.
                    if (Filter.TestFilter(itemMainPacket, FilterTimeout, FilterOnlyMain))
                    {
                        CallReceiveDataDouble(itemMainPacket);
                    }
                    else
                    {
                        CallReceiveData(itemMainPacket);
                    }
                }
                // Byte 6 (ASCII ACK) goes out for every record, parsed or not, so a message with
                // three records gets three ACKs.
                Send(e.ClientID, new byte[1] { 6 });
            }
        }
        catch (Exception ex)
        {
            // An exception ends the loop, so the remaining records of this message are neither
            // parsed nor acknowledged.
            CallErrorMessage(new DataErrorArgs(ex.StackTrace, Strings.at_SurgardTcpServer_cs_Line_ + ex.Message));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected internal override void SendHeartbeat(byte[] data)
    {
    }
}
