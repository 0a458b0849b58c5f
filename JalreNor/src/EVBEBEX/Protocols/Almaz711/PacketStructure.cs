/*
 * Parses one hex-text packet into header fields and decimal code strings. The constructor reads a
 * two-byte header, then an optional start-code digit that carries an echo flag, then two-character
 * codes; Build turns any parse failure into null.
 */
using Localization;
using System;
using System.Collections;
using System.Collections.Generic;

namespace EVBEBEX.Protocols.Almaz711
{
    public class PacketStructure
    {
        public String RawValue { get; private set; }

        public Boolean IsNewPacket { get; private set; }

        public Boolean Echo { get; private set; }

        public String Kanal { get; private set; }

        public String StartCode { get; private set; } // код начала пакета

        public String Number { get; private set; } // порядковый номер

        public List<String> Codes { get; private set; }

        public PacketStructure(String value)
        {
            RawValue = value;
            // An odd length marks the newer format, which carries an extra single hex digit after
            // the header.
            IsNewPacket = value.Length % 2 != 0;

            Byte[] data = HelpersMain.HextToBytes(value.Substring(0, 4));
            // BitArray numbers bits from the least significant bit of each byte, so bit 7 is the
            // top bit of the first byte. For a header starting 81, Kanal is 1 and that byte
            // becomes 01 before Number is computed from the remaining 15 bits.
            BitArray FirstByte = new BitArray(data);
            Kanal = Convert.ToInt32(FirstByte.Get(7)).ToString();
            FirstByte.Set(7, false);
            FirstByte.CopyTo(data, 0);
            Number = HelpersMain.HexToInt(HelpersMain.BytesToHex(data)).ToString();

            String body;
            if (IsNewPacket)
            {
                Byte[] code = HelpersMain.HextToBytes(AssemblyCryptoHelper.DecryptStringAt(2200) + value.Substring(4, 1));
                BitArray db = new BitArray(code);
                // Bit 3 of the first decoded byte is the echo flag, and it is cleared so that it
                // does not add to StartCode.
                Echo = db.Get(3);
                db.Set(3, false);
                db.CopyTo(code, 0);
                StartCode = HelpersMain.HexToInt(HelpersMain.BytesToHex(code)).ToString();
                body = value.Substring(5);
            }
            else
            {
                Echo = false;
                StartCode = AssemblyCryptoHelper.DecryptStringAt(2838);
                body = value.Substring(4);
            }

            Codes = new List<String>();
            // Codes are read in pairs, and a trailing single character is dropped.
            for (Int32 i = 0; i < body.Length; i += 2)
            {
                if (i + 2 > body.Length)
                    break;

                Codes.Add(HelpersMain.HexToInt(body.Substring(i, 2)).ToString());
            }
        }

        /// <summary>
        /// Returns null on any exception, such as a null value or one shorter than four characters,
        /// so callers must skip null results.
        /// </summary>
        public static PacketStructure Build(String value)
        {
            try
            {
                return new PacketStructure(value);
            }
            catch
            {
                return null;
            }
        }
    }
}
