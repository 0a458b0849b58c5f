/*
 * Turns a raw OkoUkr message into records with DataSeparator, then each record into an
 * ItemMainPacket with ParsePacket, as the OkoUkr TcpServer does per message.
 */
using System;

namespace EVBEBEX.Protocols.OkoUkr
{
    public class PacketHelper
    {
        public static string[] DataSeparator(string value)
        {
            // NUL characters are removed, then the text is split on the literal tokens "<CR>" and
            // "<LF>", dropping empty pieces: "a<CR><LF>b" gives ["a","b"].
            return value.Replace("\0", "").Split(new[] { "<CR>", "<LF>" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static ItemMainPacket ParsePacket(string value)
        {
            try
            {
                var items = value.Split(new[] { "|" }, StringSplitOptions.None);
                // Field 0 keeps only its last 8 characters ("ABCDEFGHIJ" becomes "CDEFGHIJ"). A
                // record with fewer than six fields, or a failing conversion, lands in the catch
                // and yields null.
                return new ItemMainPacket("5614", HelpersMain.HexToInt(items[5]).ToString(),
                    HelpersMain.NullDelete(items[0].Length > 8 ? items[0].Substring(items[0].Length - 8, 8) : items[0]),
                    HelpersMain.HexToInt(items[1]).ToString(),
                    "", "");
            }
            catch
            {
                return null;
            }
        }

    }
}
