/*
 * Decodes a packet string of hex characters into fields. The first four characters hold Kanal and
 * Number, an optional fifth character holds Echo and StartCode, and the rest is read in
 * two-character codes. Build returns null instead of throwing.
 */
using EVBEBEX.Sockets;
using System;
using System.Collections;
using System.Collections.Generic;

namespace EVBEBEX.Protocols.Almaz711
{
    public class PacketStructure
    {

        public string RawValue { get; private set; }
        public bool IsNewPacket { get; private set; }
        public bool Echo { get; private set; }
        public string Kanal { get; private set; }
        public string StartCode { get; private set; }
        public string Number { get; private set; }
        public List<string> Codes { get; private set; }


        public PacketStructure(string value)
        {
            RawValue = value;
            // An even length means the string has the extra Echo/StartCode character; an odd
            // length uses a fixed StartCode instead.
            IsNewPacket = value.Length % 2 == 0;

            byte[] diff = value.Substring(0, 4).HextToBytes();

            BitArray bitDiff = new(diff);

            // BitArray index 7 is the top bit of the first byte, so a leading 0x8A gives Kanal
            // "1", and clearing that bit leaves 0x0A for Number.
            Kanal = Convert.ToInt32(bitDiff.Get(7)).ToString();

            bitDiff.Set(7, false);

            bitDiff.CopyTo(diff, 0);

            Number = diff.BytesToHex().HexToInt().ToString();

            string xdes;
            if (IsNewPacket)
            {
                byte[] byteDes = ("0" + value.Substring(4, 1)).HextToBytes();

                BitArray bitDes = new(byteDes);

                // After the "0" padding, bit 3 is the nibble's 8-bit. For example, digit "B"
                // (0x0B) gives Echo true and StartCode from 0x03.
                Echo = bitDes.Get(3);

                bitDes.Set(3, false);

                bitDes.CopyTo(byteDes, 0);

                StartCode = byteDes.BytesToHex().HexToInt().ToString();

                xdes = value.Substring(5);
            }
            else 
            {
                Echo = false;
                StartCode = ResourceLookup.ResourceStrings.usuinDy0ZD(18);

                xdes = value.Substring(4);
            }


            Codes = [];
            // Both branches leave an odd-length remainder, so the final character never forms a
            // pair and is not added to Codes.
            for (int i = 0; i < xdes.Length;)
            {
                if (i + 2 > xdes.Length)
                {
                    break;
                }

                Codes.Add(xdes.Substring(i, 2).HexToInt().ToString());

                i += 2;
            }
        }

        public static PacketStructure Build(string value)
        {
            try
            {
                return new PacketStructure(value);
            }
            catch 
            {
                // Any exception, such as a null string or one shorter than four characters,
                // becomes null.
                return null;
            }
        }
    }
}
