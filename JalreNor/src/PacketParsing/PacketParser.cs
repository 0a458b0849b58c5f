/*
 * Turns raw device frames into ItemRecord lists and builds ItemMainPacket objects from records.
 * IsValidFrame and ParseMarkedRecords share one scan for 0xAA bytes that lie 11 positions after
 * the previous one, or at index 10 for the first. HasRecordMarkers tests a frame's first and last
 * bytes. ParseFixedRecords cuts the frame into fixed 15-byte text chunks, and BuildMainPacket maps
 * one record. Both parsers swallow exceptions and return the records collected so far.
 */
using EVBEBEX.Protocols;
using ItemRecords;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PacketParsing
{
    /// <summary>
    /// Splits raw device frames into ItemRecord lists.
    /// </summary>
    internal class PacketParser
    {
        public static bool IsValidFrame(byte[] frame)
        {
            // The test nFFpos - lastFFpos + 1 == 12 means two positions 11 apart, e.g. 0xAA at 3
            // and 14. An empty frame, or one with no 0xAA, returns false.
            int lastFFpos = -1;
            bool found = false;
            for (int i = 0; i < frame.Length; i++)
            {
                int nFFpos = Array.IndexOf(frame, (byte)0XAA, i);
                if (nFFpos == -1)
                {
                    break;
                }
                if (nFFpos >= 0 && (nFFpos - lastFFpos + 1) == 12) { found = true; }
                // Setting i to the match lets the loop's i++ resume the search just after it.
                i = nFFpos;
                lastFFpos = nFFpos;
            }
            return found;
        }

        public static bool HasRecordMarkers(byte[] frame)
        {
            // An empty frame throws IndexOutOfRangeException on frame[0].
            return frame[0].Equals((byte)'R') && frame[frame.Length - 1].Equals((byte)'\n');
        }

        public static List<ItemRecord> ParseMarkedRecords(byte[] frame)
        {
            List<ItemRecord> records = new List<ItemRecord>();

            try
            {
                int lastFFpos = -1;
                for (int i = 0; i < frame.Length; i++)
                {
                    int nFFpos = Array.IndexOf(frame, (byte)0XAA, i);
                    if (nFFpos == -1)
                    {
                        break;
                    }
                    if (nFFpos >= 0 && (nFFpos - lastFFpos + 1) == 12)
                    {
                        // Each slice starts at the previous 0xAA; the first frame has none, so a
                        // blank byte stands in for it. Twelve bytes give 24 hex characters.
                        string hex = EVBEBEX.Protocols.HelpersMain.BytesToHex(new byte[1].Concat(frame).Skip(lastFFpos + 1).Take(12).ToArray());
                        ItemRecord record = new ItemRecord();
                        // Fields sit at fixed character offsets in the hex text: Number at 8 to
                        // 12, then codes at 13 to 14, 16 to 17 and 18 to 19. Offset 15 is not
                        // read.
                        record.Number = hex.Substring(8, 5);
                        record.SetPrimaryCode(HelpersMain.NullDelete(hex.Substring(13, 2)));
                        record.SetSecondaryCode(HelpersMain.NullDelete(hex.Substring(16, 2)));
                        record.SetTertiaryCode(HelpersMain.NullDelete(hex.Substring(18, 2)));
                        records.Add(record);
                    }
                    i = nFFpos;
                    lastFFpos = nFFpos;
                }
            }
            catch { };
            return records;
        }

        public static List<ItemRecord> ParseFixedRecords(byte[] frame)
        {
            List<ItemRecord> records = new List<ItemRecord>();

            try
            {
                int step = 15;
                // With one character per byte, a 40-byte frame gives chunks at 0, 15 and 30. The
                // last chunk holds 10 characters, so Substring(6, 5) throws and two records are
                // returned.
                for (int i = 0; i < frame.Length; i += step)
                {
                    string str = Encoding.Default.GetString(frame.Skip(i).Take(step).ToArray());
                    ItemRecord record = new ItemRecord();
                    record.Number = str.Substring(6, 5);
                    record.SetPrimaryCode(HelpersMain.NullDelete(str.Substring(11, 2)));
                    // The secondary code is a single character taken without NullDelete.
                    record.SetSecondaryCode(str.Substring(3, 1));
                    record.SetTertiaryCode(HelpersMain.NullDelete(str.Substring(4, 2)));
                    records.Add(record);
                }
            }
            catch { };
            return records;
        }

        public static ItemMainPacket BuildMainPacket(ItemRecord record)
        {
            try
            {
                // Argument order differs from the getters' names: tertiary, secondary, number,
                // primary, then two fixed "1320" values. A null record returns null.
                return new ItemMainPacket(record.GetTertiaryCode(), record.GetSecondaryCode(), record.Number, record.GetPrimaryCode(), "1320", "1320");
            }
            catch
            {
                // Exceptions from the getters or from the ItemMainPacket constructor also end
                // here.
                return null;
            }
        }

    }

}
