/*
 * Splits incoming text into packet strings and turns one parsed PacketStructure into a list of
 * ItemMainPacket entries, one for each of its codes.
 */
using EVBEBEX.Sockets;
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
            // Splits on the single character 0x10 and discards empty pieces, such as those from
            // adjacent separators.
            return value.Split(Encoding.ASCII.GetChars([0x10]), StringSplitOptions.RemoveEmptyEntries);
        }
        public static List<ItemMainPacket> ParsePacket(PacketStructure value) 
        {
            List<ItemMainPacket> items = [];
            foreach (var code in value.Codes.ToArray()) 
            {
                // Every item repeats the packet's StartCode, Kanal and Number, and the last two
                // arguments are always "0".
                items.Add(new ItemMainPacket(value.StartCode,
                    value.Kanal,
                    value.Number,
                    code,
                    "0",
                    "0"));
            }
            return items;
        }
    }
}
