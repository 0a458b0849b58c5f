/*
 * Splits raw text on one control character, and expands a parsed packet into one ItemMainPacket
 * per entry in Codes. Each item copies the packet's StartCode, Kanal and Number, and its last two
 * arguments get the same value from the same lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVBEBEX.Protocols.Almaz711
{
    public class PacketHelper
    {
        public static string[] DataSeparator(string value)
        {
            // Empty pieces are dropped, so "a", 0x10, 0x10, "b" yields two entries rather than
            // three.
            return value.Split(Encoding.ASCII.GetChars(new byte[] { 0x10 }), StringSplitOptions.RemoveEmptyEntries);
        }

        public static List<ItemMainPacket> ParsePacket(PacketStructure value)
        {
            List<ItemMainPacket> list = new List<ItemMainPacket>();

            foreach (string item in value.Codes.ToArray())
            {
                list.Add(new ItemMainPacket(value.StartCode, value.Kanal, value.Number, item, Localization.AssemblyCryptoHelper.DecryptStringAt(2200), Localization.AssemblyCryptoHelper.DecryptStringAt(2200)));
            }

            return list;
        }
    }
}
