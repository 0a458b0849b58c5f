/*
 * Classifies and decodes fixed-position text packets. ClassifyStatusCode compares the first one or
 * two characters with resource lookup strings to tell an acknowledgement, an item packet or an
 * answer apart. The two packet parsers use that result as a gate, then slice fields at fixed
 * offsets into ItemMainPacket and ItemAnswerPacket objects. The classifiers and both packet
 * parsers catch every exception and fall back to None or null. The helpers in the Other region
 * each wrap a single framework call and take and return Object.
 */
using System;
using System.Text;

namespace PacketProtocol
{
    internal static class PacketParser
    {
        #region Packets

        public static String[] SplitFields(Object message)
        {
            // The separator set is the single ASCII byte 0x14 decoded to one char. Because
            // RemoveEmptyEntries is used, text made of A, two separators and B splits into just A
            // and B. This method has no catch, so a null message throws.
            Object separators = DecodeChars(GetAsciiEncoding(), new Byte[] { 0x14 });
            Object fields = SplitString(message, (Char[])separators, StringSplitOptions.RemoveEmptyEntries);
            return (String[])fields;
        }

        public static CommandKind ClassifyStatusCode(Object status)
        {
            CommandKind kind = CommandKind.None;

            try
            {
                // The acknowledgement test runs first, and only for text of at most two
                // characters, comparing just its first character. Longer text, such as a full
                // packet, always goes to the two-character comparisons. One-character text that
                // fails the first test makes Substring(0, 2) throw, and the empty catch turns that
                // into None.
                if (GetLength(status) <= 0x2 && EqualsOrdinal(SubstringOf(status, 0x0, 0x1), GetLookupString(836)))
                {
                    kind = CommandKind.Acknowledge;
                }
                else if (EqualsOrdinal(SubstringOf(status, 0x0, 0x2), GetLookupString(842)))
                {
                    kind = CommandKind.Item;
                }
                else if (EqualsOrdinal(SubstringOf(status, 0x0, 0x2), GetLookupString(850)))
                {
                    kind = CommandKind.Answer;
                }
            }
            catch
            {
            }

            return kind;
        }

        public static EVBEBEX.Protocols.AnswerType ParseAnswerType(Object code)
        {
            try
            {
                // Codes are compared with the string == operator, so a null code matches nothing
                // and yields None. The first of the four matches in order wins.
                if (OperatorEquals(code, GetLookupString(858)))
                {
                    return EVBEBEX.Protocols.AnswerType.CommandArm;
                }

                if (OperatorEquals(code, GetLookupString(866)))
                {
                    return EVBEBEX.Protocols.AnswerType.CommandDisarm;
                }

                if (OperatorEquals(code, GetLookupString(874)))
                {
                    return EVBEBEX.Protocols.AnswerType.CommandOutOn;
                }

                if (OperatorEquals(code, GetLookupString(882)))
                {
                    return EVBEBEX.Protocols.AnswerType.CommandOutOff;
                }
            }
            catch
            {
            }
            return EVBEBEX.Protocols.AnswerType.None;
        }

        /// <summary>
        /// parse provided item string to the EVBEBEX.Protocols.ItemMainPacket class
        /// </summary>
        /// <param name="packet">item request packet</param>
        /// <returns>EVBEBEX.Protocols.ItemMainPacket</returns>
        public static EVBEBEX.Protocols.ItemMainPacket ParseItemMainPacket(Object packet, Boolean isHex)
        {
            try
            {
                // check if packet command is command
                if (ClassifyResponse(packet) == CommandKind.Item)
                {
                    Int32 offset = 0x0;
                    // Character layout: 2-3 product, 4 a single character passed first to the
                    // constructor, 5-12 device number, 13-16 label, 17-18 status, 19-21 force.
                    // Since offset is zero, the packet needs at least 22 characters, or a
                    // Substring throws and null is returned.
                    String product = (String)SubstringOf(packet, 0x2, 0x2);
                    String serialNum = (String)NullIfEmpty(SubstringOf(packet, 0x5, 0x8));

                    // When isHex is true the device number is converted from hex, but only if
                    // NumIsHex reports success; otherwise the raw text is kept.
                    if (isHex)
                    {
                        // parse data but scan deviceid is hex
                        System.Tuple<Boolean, String> hexSerial = EVBEBEX.Protocols.HelpersMain.NumIsHex(serialNum);

                        if (hexSerial.Item1)
                        {
                            serialNum = hexSerial.Item2;
                        }
                    }

                    String label = (String)SubstringOf(packet, 0xD, 0x4);

                    // Only the label's first character goes through the two replacements. They are
                    // chained, so the second acts on the output of the first. The other three
                    // characters are appended unchanged, and a longer replacement makes the label
                    // grow past four.
                    label = (String)ConcatText(ReplaceText(ReplaceText(
                        SubstringOf(label, 0x0, 0x1),
                        GetLookupString(18),
                        GetLookupString(24)),
                        GetLookupString(30),
                        GetLookupString(36)),
                        SubstringFrom(label, 0x1));

                    String devicesStatus = (String)NullIfEmpty(SubstringOf(packet, 0x11 + offset, 0x2));

                    String devicesForce = (String)NullIfEmpty(SubstringOf(packet, 0x13 + offset, 0x3));
                    return new EVBEBEX.Protocols.ItemMainPacket(
                        (String)SubstringOf(packet, 0x4, 0x1),
                        product,
                        serialNum,
                        label,
                        devicesStatus,
                        devicesForce);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// parse provided item string to the EVBEBEX.Protocols.ItemAnswerPacket class
        /// </summary>
        /// <param name="packet">item request packet</param>
        /// <returns>EVBEBEX.Protocols.ItemAnswerPacket</returns>
        public static EVBEBEX.Protocols.ItemAnswerPacket ParseItemAnswerPacket(Object packet, Boolean isHex)
        {
            try
            {
                // Text that does not classify as Answer skips this block and returns null without
                // throwing.
                if (ClassifyResponse(packet) == CommandKind.Answer)
                {
                    // parse data 
                    String serialNumber = (String)NullIfEmpty(SubstringOf(packet, 0x2, 0x8));

                    if (isHex)
                    {
                        System.Tuple<Boolean, String> hexSerial = EVBEBEX.Protocols.HelpersMain.NumIsHex(serialNumber);

                        if (hexSerial.Item1)
                        {
                            serialNumber = hexSerial.Item2;
                        }
                    }

                    // Answer layout: 2-9 device number, 10-11 answer type, 12-13 and 14-16 raw
                    // slices, and 17 compared with the lookup string also used for the label
                    // replacement, giving a Boolean. So at least 18 characters are needed. An
                    // unknown type code becomes AnswerType.None and does not fail the parse.
                    return new EVBEBEX.Protocols.ItemAnswerPacket(
                        ToAnswerType(SubstringOf(packet, 0xA, 0x2)),
                        serialNumber,
                        (String)SubstringOf(packet, 0xC, 0x2),
                        (String)SubstringOf(packet, 0xE, 0x3),
                        EqualsOrdinal(SubstringOf(packet, 0x11, 0x1), GetLookupString(18)));
                }
            }
            catch
            {
            }

            return null;
        }
        #endregion

        #region Other
        
        internal static Object GetAsciiEncoding()
        {
            return System.Text.Encoding.ASCII;
        }
        
        internal static Object DecodeChars(Object encoding, Object bytes)
        {
            return ((System.Text.Encoding)encoding).GetChars((Byte[])bytes);
        }
        
        internal static Object SplitString(Object text, Object separators, StringSplitOptions options)
        {
            return ((System.String)text).Split((Char[])separators, options);
        }
        
        internal static int GetLength(Object text)
        {
            return ((String)text).Length;
        }
        
        internal static Object SubstringOf(Object text, int startIndex, int length)
        {
            return ((System.String)text).Substring(startIndex, length);
        }
        
        internal static Object GetLookupString(int index)
        {
            return ResourceLookup.ResourceStrings.GetString(index);
        }
        
        internal static bool EqualsOrdinal(Object left, Object right)
        {
            // String.Equals(string) compares ordinally and throws NullReferenceException when left
            // is null; the callers' catch blocks absorb this.
            return ((String)left).Equals((System.String)right);
        }
        
        internal static bool OperatorEquals(Object left, Object right)
        {
            return (System.String)left == (System.String)right;
        }
        
        internal static CommandKind ClassifyResponse(Object packet)
        {
            // Packets are classified like bare status codes, so for text longer than two
            // characters only the first two are compared.
            return ClassifyStatusCode(packet);
        }
        
        internal static Object NullIfEmpty(Object text)
        {
            return EVBEBEX.Protocols.HelpersMain.NullDelete((String)text);
        }
        
        internal static Object ReplaceText(Object text, Object oldValue, Object newValue)
        {
            return ((String)text).Replace((System.String)oldValue, (System.String)newValue);
        }
        
        internal static Object SubstringFrom(Object text, int startIndex)
        {
            return ((System.String)text).Substring(startIndex);
        }
        
        internal static Object ConcatText(Object first, Object second)
        {
            return String.Concat((String)first, (String)second);
        }
        
        internal static EVBEBEX.Protocols.AnswerType ToAnswerType(Object code)
        {
            return ParseAnswerType(code);
        }
        #endregion Other
    }
}
