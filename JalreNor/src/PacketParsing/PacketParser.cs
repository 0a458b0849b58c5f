using EVBEBEX.Protocols;
using ItemRecords;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PacketParsing
{
    /// <summary>
    /// Splits raw device frames into ItemRecord lists; every method takes a byte array or record
    /// boxed as object and casts it.
    /// </summary>
    internal class PacketParser
    {
        public static bool IsValidFrame(object e)
        {
            int lastFFpos = -1;
            bool flag = false;
            for (int i = 0; i < ((byte[])e).Length; i++)
            {
                int nFFpos = Array.IndexOf((byte[])e, (byte)0XAA, i);
                if (nFFpos == -1)
                {
                    break;
                }
                // A gap of 12 counts the previous 0xAA as position 11 of a 12-byte frame, so one
                // frame of that exact length is enough for true.
                if (nFFpos >= 0 && (nFFpos - lastFFpos + 1) == 12) { flag = true; }
                i = nFFpos;
                lastFFpos = nFFpos;
            }
            if (flag == true)
                return true;
            else
                return false;
        }

        public static bool HasRecordMarkers(object e)
        {
            return (((byte[])e)[0].Equals((byte)'R') && ((byte[])e)[((byte[])e).Length - 1].Equals((byte)(char)10));
        }

        public static List<ItemRecord> ParseMarkedRecords(object e)
        {
            List<ItemRecord> lmodelcrgrtemp = new List<ItemRecord>();

            try
            {
                int lastFFpos = -1;
                for (int i = 0; i < ((byte[])e).Length; i++)
                {
                    int nFFpos = Array.IndexOf((byte[])e, (byte)0XAA, i);
                    if (nFFpos == -1)
                    {
                        break;
                    }
                    // Same 12-byte spacing test as IsValidFrame; only gaps of that size yield a
                    // record, others just move the cursor.
                    if (nFFpos >= 0 && (nFFpos - lastFFpos + 1) == 12)
                    {
                        // Each slice starts at the previous 0xAA; the first frame has none, so a
                        // blank byte stands in for it. Twelve bytes give 24 hex characters.
                        string stra = EVBEBEX.Protocols.HelpersMain.BytesToHex(new byte[1].Concat((byte[])e).Skip(lastFFpos + 1).Take(12).ToArray());
                        ItemRecord modelcrgrtemp1 = new ItemRecord();
                        // Offsets count hex characters, so Substring(8, 5) takes the digits from
                        // byte 4 up to the high digit of byte 6.
                        modelcrgrtemp1.Number = stra.Substring(8, 5);
                        modelcrgrtemp1.SetPrimaryCode(HelpersMain.NullDelete(stra.Substring(13, 2)));
                        modelcrgrtemp1.SetSecondaryCode(HelpersMain.NullDelete(stra.Substring(16, 2)));
                        modelcrgrtemp1.SetTertiaryCode(HelpersMain.NullDelete(stra.Substring(18, 2)));
                        lmodelcrgrtemp.Add(modelcrgrtemp1);
                    }
                    i = nFFpos;
                    lastFFpos = nFFpos;
                }
            }
            catch { };
            return lmodelcrgrtemp;
        }

        public static List<ItemRecord> ParseFixedRecords(object e)
        {
            List<ItemRecord> lmodelcrgrtemp = new List<ItemRecord>();

            try
            {
                int step = 15;
                // Each text block is 15 bytes; a short tail throws on Substring and is dropped by
                // the catch.
                for (int i = 0; i < ((byte[])e).Length; i += step)
                {
                    string str = Encoding.Default.GetString(((byte[])e).Skip(i == 0 ? 0 : i).Take(15).ToArray());
                    ItemRecord modelcrgrtemp1 = new ItemRecord();
                    modelcrgrtemp1.Number = str.Substring(6, 5);
                    modelcrgrtemp1.SetPrimaryCode(HelpersMain.NullDelete(str.Substring(11, 2)));
                    // The secondary code is a single character and, unlike the others, is kept
                    // without NullDelete.
                    modelcrgrtemp1.SetSecondaryCode(str.Substring(3, 1));
                    modelcrgrtemp1.SetTertiaryCode(HelpersMain.NullDelete(str.Substring(4, 2)));
                    lmodelcrgrtemp.Add(modelcrgrtemp1);
                }
            }
            catch { };
            return lmodelcrgrtemp;
        }

        public static ItemMainPacket BuildMainPacket(object e)
        {
            try
            {
                // Argument order differs from the getters' names: tertiary, secondary, number,
                // primary, then two fixed "1320" values. A non-ItemRecord argument returns null.
                return new ItemMainPacket((string)((ItemRecord)e).GetTertiaryCode(), (string)((ItemRecord)e).GetSecondaryCode(), (string)((ItemRecord)e).Number, (string)((ItemRecord)e).GetPrimaryCode(), "1320", "1320");
            }
            catch
            {
                return null;
            }
        }

    }

}
