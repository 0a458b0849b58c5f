/*
 * Converts between Surgard text frames and ItemMainPacket objects. Incoming text is cut into
 * records by SplitRecords. IsValidFrame checks each record, and ParseItemPacket reads it by fixed
 * character positions. For sending, EncodeItemPacket pads each field, fills a looked-up format
 * string and returns the bytes that TcpClient.SendFromQueue sends. Fixed frame parts, such as the
 * start character, the accepted markers at positions 5 and 6 and the output format, come from
 * LookupString rather than literals. Most of the small wrappers at the end cast object arguments
 * and forward to a single framework or HelpersMain call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EVBEBEX;
using EVBEBEX.Protocols;
using EVBEBEX.Protocols.Surgard;

namespace PacketDecoding
{
#pragma warning disable CS1591, CS1573, CS0419, CS0465
    /// <summary>
    /// SURGARD - Работа с протоколом
    /// </summary>
    static internal class PacketHelpers
    {
        /// <summary>
        /// Протокол - Разделить сообщения
        /// </summary>
        /// <param name="message">Сообщение</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] SplitRecords(object message)
        {
            // The separator is byte 0x14 decoded as ASCII, the same byte EncodeItemPacket appends,
            // so records built there split back out here.
            char[] separators = (char[])DecodeChars(GetAsciiEncoding(), new byte[] { 0x14 });
            // Empty pieces are dropped; for example "A" + 0x14 + 0x14 + "B" + 0x14 yields just "A"
            // and "B".
            return (string[])SplitString(message, separators, System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Проверка пакета
        /// </summary>
        /// <param name="packet">Строка содержащая пакет</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidFrame(object packet)
        {
            if (IsNullOrEmptyString(packet))
            {
                return false;
            }
            // The first character must equal looked-up string 3060; any other start rejects the
            // frame before its length is relied on further.
            if (NotEquals(SubstringOf(packet, 0, 1), LookupString(3060)))
            {
                return false;
            }
            // Characters 5 and 6 must match one of two looked-up markers. A frame shorter than 7
            // characters makes Substring throw here, and this method does not catch it.
            if (!NotEquals(SubstringOf(packet, 5, 2), LookupString(3066)))
            {
                return true;
            }
            // Reached only when the first marker did not match, so the result is whether the
            // second marker matches.
            return !NotEquals(SubstringOf(packet, 5, 2), LookupString(3074));
        }

        /// <summary>
        /// Разбор входящего сообщения
        /// </summary>
        /// <param name="message">Строка содержащая пакет</param>
        /// <param name="isHexFormat">Флаг означающий строка должана быть в шестнадцатеричном формате</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EVBEBEX.Protocols.ItemMainPacket ParseItemPacket(object message, bool isHexFormat)
        {
            EVBEBEX.Protocols.ItemMainPacket result = default(EVBEBEX.Protocols.ItemMainPacket);
            try
            {
                // An invalid frame returns null. A short frame that makes IsValidFrame throw is
                // also turned into null by the catch below.
                if (!CheckFrame(message))
                {
                    return null;
                }
                int offset = 0;
                // Frame length selects how wide the account number is. For 20 characters the
                // offset stays 0 and the number has 4 characters. For 22 it is 6 characters, and
                // for 24 it is 8. Any other length keeps offset 0.
                if (StringLength(message) == 22)
                {
                    offset += 2;
                }
                if (StringLength(message) == 24)
                {
                    offset += 4;
                }
                // Receiver is characters 1 and 2 and line is character 3; character 4 is not read,
                // and characters 5 and 6 were checked as the marker.
                string receiver = (string)SubstringOf(message, 1, 2);
                object line = SubstringOf(message, 3, 1);
                // For a 24-character frame the offset is 4, so the number is Substring(7, 8),
                // covering characters 7 to 14.
                string number = (string)NullDeleteField(SubstringOf(message, 7, 4 + offset));
                if (isHexFormat)
                {
                    // The hex conversion is applied only when NumIsHex reports success; otherwise
                    // the number is kept as read.
                    System.Tuple<bool, string> hexNumber = EVBEBEX.Protocols.HelpersMain.NumIsHex(number);
                    if (hexNumber.Item1)
                    {
                        number = hexNumber.Item2;
                    }
                }
                // All later fields shift by the offset: at offset 4 the code is characters 15 to
                // 18, the section 19 and 20, and the zone 21 to 23.
                string code = (string)SubstringOf(message, 11 + offset, 4);
                // The raw four-character code is passed through AdemcoCodeReplace before it is
                // stored.
                code = (string)ReplaceAdemcoCode(code);
                string section = (string)NullDeleteField(SubstringOf(message, 15 + offset, 2));
                string zone = (string)NullDeleteField(SubstringOf(message, 17 + offset, 3));
                result = new EVBEBEX.Protocols.ItemMainPacket((string)line, receiver, number, code, section, zone);
            }
            catch
            {
                // Any exception, such as Substring running past the end of a frame at least 7
                // characters long but under 20, makes the result null instead of propagating.
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Собрать пакет
        /// </summary>
        /// <param name="item">Элемент с данными пакета</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] EncodeItemPacket(object item)
        {
            // Each field is brought to a fixed width through NullAdd: 2 for the receiver, 1 for
            // the line, 4 for the code, 2 for the section and 3 for the zone.
            string receiver = (string)NullAdd(GetReceiver(item), 2);
            string line = (string)NullAdd(GetLine(item), 1);
            string number = (string)GetNumber(item);
            // Number widths are raised to the next even size: 7 becomes 8, 5 becomes 6, and 1 to 3
            // become 4. Lengths 0, 4, 6 and over 7 are passed through unchanged.
            if (StringLength(number) == 7)
            {
                number = (string)NullAdd(number, 8);
            }
            else if (StringLength(number) == 5)
            {
                number = (string)NullAdd(number, 6);
            }
            else if (StringLength(number) > 0 && StringLength(number) < 4)
            {
                number = (string)NullAdd(number, 4);
            }
            string code = (string)NullAdd(GetCode(item), 4);
            // The six padded values fill format string 3082 in the order receiver, line, number,
            // code, section, zone.
            string text = (string)FormatString(LookupString(3082), new object[] { receiver, line, number, code, NullAdd(GetSection(item), 2), NullAdd(GetZone(item), 3) });
            // The text is encoded as UTF-8, while SplitRecords decodes its separator as ASCII;
            // only the terminator byte must agree between them.
            byte[] body = (byte[])GetBytes(GetUtf8Encoding(), text);
            byte[] terminator = new byte[] { 0x14 };
            // Byte 0x14 is appended after the body as the record terminator that SplitRecords
            // splits on.
            return body.Concat(terminator).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAsciiEncoding() { return System.Text.Encoding.ASCII; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object DecodeChars(object encoding, object bytes) { return ((System.Text.Encoding)encoding).GetChars((byte[])bytes); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SplitString(object text, object separators, System.StringSplitOptions options) { return ((string)text).Split((char[])separators, options); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsNullOrEmptyString(object text) { return string.IsNullOrEmpty((string)text); }

        /// <summary>
        /// Substring throws when startIndex plus length exceeds the text; the parsing code above
        /// relies on that for short frames.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SubstringOf(object text, int startIndex, int length) { return ((string)text).Substring(startIndex, length); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupString(int index) { return Localization.AssemblyCryptoHelper.DecryptStringAt(index); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool NotEquals(object left, object right) { return (string)left != (string)right; }

        /// <summary>
        /// ParseItemPacket calls IsValidFrame through this wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckFrame(object packet) { return IsValidFrame(packet); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int StringLength(object text) { return ((string)text).Length; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object NullDeleteField(object text) { return EVBEBEX.Protocols.HelpersMain.NullDelete((string)text); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReplaceAdemcoCode(object code) { return EVBEBEX.Protocols.HelpersMain.AdemcoCodeReplace((string)code); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetReceiver(object item) { return ((EVBEBEX.Protocols.ItemMainPacket)item).Receiver; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object NullAdd(object text, int len) { return EVBEBEX.Protocols.HelpersMain.NullAdd((string)text, len); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLine(object item) { return ((EVBEBEX.Protocols.ItemMainPacket)item).Line; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetNumber(object item) { return ((EVBEBEX.Protocols.ItemMainPacket)item).Number; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCode(object item) { return ((EVBEBEX.Protocols.ItemMainPacket)item).Code; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSection(object item) { return ((EVBEBEX.Protocols.ItemMainPacket)item).Section; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetZone(object item) { return ((EVBEBEX.Protocols.ItemMainPacket)item).Zone; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatString(object format, object args) { return string.Format((string)format, (object[])args); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUtf8Encoding() { return System.Text.Encoding.UTF8; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBytes(object encoding, object text) { return ((System.Text.Encoding)encoding).GetBytes((string)text); }
    }
}
