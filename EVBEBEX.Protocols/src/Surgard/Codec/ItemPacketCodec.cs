/*
 * Converts between Surgard text frames and ItemMainPacket objects: SplitRecords cuts incoming text
 * into records, IsValidFrame and ParseItemPacket read fields at fixed positions, and
 * EncodeItemPacket builds the outgoing bytes that TcpClient.SendFromQueue sends. Frame markers and
 * the output template come from resource strings through LookupString, and records are delimited
 * by character code 20 both when splitting and when encoding.
 */
using System;
using System.Linq;
using System.Text;

using EVBEBEX.Protocols;

namespace Surgard.Codec
{
    /// <summary>
    /// Вспомогательный класс
    /// </summary>
    internal static class ItemPacketCodec
    {
        /// <summary>
        /// Разделить данные на отдельные записи
        /// </summary>
        /// <param name="data">Данные</param>
        /// <returns>Записи</returns>
        public static string[] SplitRecords(string data)
        {
            // Empty entries are dropped, so repeated or trailing separators give no blank records,
            // and an empty input gives an empty array.
            return data.Split(new[] { (char)20 }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Проверить, что строка является допустимым пакетом
        /// </summary>
        /// <param name="str">Строка</param>
        /// <returns>Результат проверки</returns>
        public static bool IsValidFrame(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            if (str.Substring(0, 1) != LookupString(60))
            {
                return false;
            }

            // A string shorter than 7 characters makes Substring throw here; inside
            // ParseItemPacket the catch turns that into a null result.
            return str.Substring(5, 2) == LookupString(66) || str.Substring(5, 2) == LookupString(74);
        }

        /// <summary>
        /// Преобразовать строку в Item
        /// </summary>
        /// <param name="str">Строка</param>
        /// <param name="IsHexadecimal">Hex или Decimal</param>
        /// <returns>Результат</returns>
        public static ItemMainPacket ParseItemPacket(string str, bool IsHexadecimal)
        {
            try
            {
                if (!IsValidFrame(str))
                {
                    return null;
                }

                // Frame length widens the account number: 22 characters give a 6-character number,
                // 24 give 8, any other length gives 4. For example, with length 22 the number is
                // at 7–12, code 13–16, section 17–18 and zone 19–21, which exactly fills the
                // frame.
                int count = 0;
                if (str.Length == 22) { count += 2; }
                if (str.Length == 24) { count += 4; }

                string Receiver = str.Substring(1, 2);
                string Line = str.Substring(3, 1);
                string Number = HelpersMain.NullDelete(str.Substring(7, 4 + count));

                if (IsHexadecimal)
                {
                    Tuple<bool, string> ok = HelpersMain.NumIsHex(Number);
                    // The hex conversion is kept only when NumIsHex reports success; otherwise the
                    // number stays as read.
                    if (ok.Item1)
                    {
                        Number = ok.Item2;
                    }
                }

                // Code, section and zone all shift right by the same count as the number.
                string Code = str.Substring(11 + count, 4);
                Code = HelpersMain.AdemcoCodeReplace(Code);
                string Section = HelpersMain.NullDelete(str.Substring(15 + count, 2));
                string Zone = HelpersMain.NullDelete(str.Substring(17 + count, 3));

                return new ItemMainPacket(Line, Receiver, Number, Code, Section, Zone);
            }
            catch { }

            // Invalid frames and any exception, such as a frame too short for these substrings,
            // both end as null.
            return null;
        }

        /// <summary>
        /// Преобразовать Item в байты для отправки
        /// </summary>
        /// <param name="item">Информация</param>
        /// <returns>Результат</returns>
        public static byte[] EncodeItemPacket(ItemMainPacket item)
        {
            string receiver = HelpersMain.NullAdd(item.Receiver, 2);
            string line = HelpersMain.NullAdd(item.Line, 1);
            string number = item.Number;

            // Дополнить номер до ближайшей допустимой длины
            if (number.Length < 8 && number.Length > 6)
            {
                number = HelpersMain.NullAdd(number, 8);
            }
            if (number.Length < 6 && number.Length > 4)
            {
                number = HelpersMain.NullAdd(number, 6);
            }
            if (number.Length < 4 && number.Length > 0)
            {
                number = HelpersMain.NullAdd(number, 4);
            }

            string code = HelpersMain.NullAdd(item.Code, 4);

            // Fields fill the resource template in this order: receiver, line, number, code,
            // section, zone.
            string st = string.Format(LookupString(82),
                receiver, line, number, code,
                HelpersMain.NullAdd(item.Section, 2),
                HelpersMain.NullAdd(item.Zone, 3));

            byte[] data = Encoding.UTF8.GetBytes(st);
            // The trailing byte 20 is the same separator that SplitRecords cuts on.
            byte[] end = new byte[] { 20 };

            return data.Concat(end).ToArray();
        }

        /// <summary>
        /// Получить строку из ресурсов
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Строка</returns>
        private static string LookupString(int index)
        {
            return (string)ResourceLookup.ResourceStrings.usuinDy0ZD(index);
        }
    }
}
