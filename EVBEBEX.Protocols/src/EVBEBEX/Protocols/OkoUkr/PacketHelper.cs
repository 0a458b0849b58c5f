/*
 * Splits raw text into non-empty lines and parses one tab-separated line into an ItemMainPacket,
 * reading the number from field 0, a hex code from field 1 and a hex login from field 5.
 */
using System;
using System.Runtime.CompilerServices;

namespace EVBEBEX.Protocols.OkoUkr;

public class PacketHelper
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string[] DataSeparator(string value)
    {
        // Carriage returns are removed before splitting, so "a\r\n\r\nb" yields {"a", "b"}.
        return value.Replace("\r", "").Split(new string[2] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ItemMainPacket ParsePacket(string value)
    {
        try
        {
            string[] fields = value.Split(new string[1] { "\t" }, StringSplitOptions.None);
            string recipient = Strings.OkoUkrRecipient;
            string login = HelpersMain.HexToInt(fields[5]).ToString();
            // Keeps only the last eight characters, so "0012345678" becomes "12345678"; shorter
            // values pass whole.
            string number = HelpersMain.NullDelete((fields[0].Length > 8) ? fields[0].Substring(fields[0].Length - 8, 8) : fields[0]);
            int code = HelpersMain.HexToInt(fields[1]);
            string eventDate = Strings.at_OkoUkrTcpServer_Packet_cs_Line_12;
            string eventTime = Strings.at_OkoUkrTcpServer_Packet_cs_Line_12;
            return new ItemMainPacket(recipient, login, number, code.ToString(), eventDate, eventTime);
        }
        catch
        {
            // Any exception, such as a line with fewer than six tab fields, gives null instead of
            // a packet.
            return null;
        }
    }
}
