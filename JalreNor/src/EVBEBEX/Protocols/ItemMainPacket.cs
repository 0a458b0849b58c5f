/*
 * Holds one main record of line, receiver, number, code, section and zone text, stamped with the
 * local time at construction. Each constructor sets IndexKey to -1 and fills any string it is not
 * given with empty text, so the comparison methods can call Equals on every field of this
 * instance. EqualsData and EqualsDataFull compare content only and never look at PacketTime or
 * IndexKey.
 */
using System;

namespace EVBEBEX.Protocols
{
    public class ItemMainPacket
    {
        public DateTime PacketTime { get; set; }

        public int IndexKey { get; set; }
        public string Line { get; set; }
        public string Receiver { get; set; }
        public string Number { get; set; }
        public string Code { get; set; }
        public string Section { get; set; }
        public string Zone { get; set; }

        public ItemMainPacket()
        {
            PacketTime = DateTime.Now;
            IndexKey = -1;
            Line = String.Empty;
            Receiver = String.Empty;
            Number = String.Empty;
            Code = String.Empty;
            Section = String.Empty;
            Zone = String.Empty;
        }

        /// <summary>
        /// Line and Receiver stay empty here, so EqualsDataFull matches another packet only if that
        /// packet's Line and Receiver are also empty.
        /// </summary>
        public ItemMainPacket(string number, string code, string section, string zone)
        {
            PacketTime = DateTime.Now;
            IndexKey = -1;
            Line = String.Empty;
            Receiver = String.Empty;
            Number = number;
            Code = code;
            Section = section;
            Zone = zone;
        }

        public ItemMainPacket(string line, string receiver, string number, string code, string section, string zone)
        {
            PacketTime = DateTime.Now;
            IndexKey = -1;
            Line = line;
            Receiver = receiver;
            Number = number;
            Code = code;
            Section = section;
            Zone = zone;
        }

        /// <summary>
        /// Ordinal, case-sensitive match on four fields, so two packets with a different Line or
        /// Receiver can still be equal. A null obj, or a null field on this packet set through the
        /// public setters, throws NullReferenceException.
        /// </summary>
        public bool EqualsData(ItemMainPacket obj)
        {
            return Number.Equals(obj.Number)
                && Code.Equals(obj.Code)
                && Section.Equals(obj.Section)
                && Zone.Equals(obj.Zone);
        }

        /// <summary>
        /// Applies the same test as EqualsData, with Line and Receiver added.
        /// </summary>
        public bool EqualsDataFull(ItemMainPacket obj)
        {
            return Line.Equals(obj.Line)
                && Receiver.Equals(obj.Receiver)
                && Number.Equals(obj.Number)
                && Code.Equals(obj.Code)
                && Section.Equals(obj.Section)
                && Zone.Equals(obj.Zone);
        }
    }
}
