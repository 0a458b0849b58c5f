/*
 * Holds one packet's identifying strings (line, receiver, number, code, section, zone) along with
 * a creation time and an index key, and compares two packets by value. EqualsData matches on
 * number, code, section and zone only, while EqualsDataFull also requires line and receiver to
 * match. Neither comparison looks at PacketTime or IndexKey.
 */
namespace EVBEBEX.Protocols
{
    using System;

    public class ItemMainPacket
    {
        /// <summary>
        /// Set to local time when the instance is built, not when it is sent or received.
        /// </summary>
        public DateTime PacketTime { get; set; } = DateTime.Now;

        public int IndexKey { get; set; } = -1;

        public string Line { get; set; } = string.Empty;

        public string Receiver { get; set; } = string.Empty;

        public string Number { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// Section and Zone start as the resource string at index 0 rather than empty, so they keep
        /// that value unless a constructor or setter replaces it.
        /// </summary>
        public string Section { get; set; } = (string)ResolveValue(0);

        public string Zone { get; set; } = (string)ResolveValue(0);

        public ItemMainPacket()
        {
        }

        /// <summary>
        /// Line and Receiver stay empty here, so only EqualsData is meaningful against fully
        /// populated packets.
        /// </summary>
        public ItemMainPacket(string number, string code, string section, string zone)
        {
            this.Number = number;
            this.Code = code;
            this.Section = section;
            this.Zone = zone;
        }

        public ItemMainPacket(string line, string receiver, string number, string code, string section, string zone)
        {
            this.Line = line;
            this.Receiver = receiver;
            this.Number = number;
            this.Code = code;
            this.Section = section;
            this.Zone = zone;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string.Equals, and obj must not be null.
        /// </summary>
        public bool EqualsData(ItemMainPacket obj)
        {
            return this.Number.Equals(obj.Number)
                && this.Code.Equals(obj.Code)
                && this.Section.Equals(obj.Section)
                && this.Zone.Equals(obj.Zone);
        }

        public bool EqualsDataFull(ItemMainPacket obj)
        {
            return this.Line.Equals(obj.Line)
                && this.Receiver.Equals(obj.Receiver)
                && this.Number.Equals(obj.Number)
                && this.Code.Equals(obj.Code)
                && this.Section.Equals(obj.Section)
                && this.Zone.Equals(obj.Zone);
        }

        internal static object ResolveValue(int index) => 
            ResourceLookup.ResourceStrings.usuinDy0ZD(index);
    }
}
