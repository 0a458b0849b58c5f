/*
 * Carries one answer record, with its type, number, section, zone and boolean result, stamped with
 * the local time when it is built; the setters are internal, so code outside the assembly can only
 * read these packets.
 */
using System;

namespace EVBEBEX.Protocols
{
    public class ItemAnswerPacket
    {
        public DateTime PacketTime { get; internal set;}

        public AnswerType Type { get; internal set;}
        public string Number { get; internal set;}
        public string Section { get; internal set;}
        public string Zone { get; internal set;}
        public bool Result { get; internal set;}


        /// <summary>
        /// Type keeps its enum default value and Result stays false, while the strings start empty
        /// rather than null.
        /// </summary>
        internal ItemAnswerPacket()
        {
            PacketTime = DateTime.Now;
            Number = String.Empty;
            Section = String.Empty;
            Zone = String.Empty;
        }

        internal ItemAnswerPacket(AnswerType type, string num, string section, string zone, bool result)
        {
            this.PacketTime = DateTime.Now;
            Type = type;
            Number = num;
            Section = section;
            Zone = zone;
            Result = result;
        }
    }
}
