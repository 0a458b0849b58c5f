using System;
using System.Text;

namespace PacketProtocol
{
    /// <summary>
    /// Parses fixed-position text packets from alarm devices; every parse method swallows
    /// exceptions and returns a neutral value instead.
    /// </summary>
    internal static class PacketParser
    {
        #region Packets

        public static String[] SplitFields(Object e)
        {
            // Fields are separated by the single ASCII control byte 0x14, and empty fields between
            // repeated separators are dropped.
            Object o = DecodeChars(GetAsciiEncoding(), new Byte[] { 0x14 });
            Object z = SplitString(e, (Char[])o, StringSplitOptions.RemoveEmptyEntries);
            return (String[])z;
        }

        public static CommandKind ClassifyStatusCode(Object e)
        {
            CommandKind kind = CommandKind.None;

            try
            {
                // Only inputs of at most two characters can be an acknowledge; longer inputs skip
                // this check and are compared on their first two characters instead.
                if (GetLength(e) <= 0x2 && EqualsOrdinal(SubstringOf(e, 0x0, 0x1), GetLookupString(836)))
                {
                    kind = CommandKind.Acknowledge;
                }
                else if (EqualsOrdinal(SubstringOf(e, 0x0, 0x2), GetLookupString(842)))
                {
                    kind = CommandKind.Item;
                }
                else if (EqualsOrdinal(SubstringOf(e, 0x0, 0x2), GetLookupString(850)))
                {
                    kind = CommandKind.Answer;
                }
            }
            catch
            {
            }

            // A string shorter than two characters that is not an acknowledge makes Substring
            // throw, which the empty catch turns into None.
            return kind;
        }

        public static EVBEBEX.Protocols.AnswerType ParseAnswerType(Object e)
        {
            try
            {
                if (OperatorEquals(e, GetLookupString(858)))
                {
                    return EVBEBEX.Protocols.AnswerType.CommandArm;
                }

                if (OperatorEquals(e, GetLookupString(866)))
                {
                    return EVBEBEX.Protocols.AnswerType.CommandDisarm;
                }

                if (OperatorEquals(e, GetLookupString(874)))
                {
                    return EVBEBEX.Protocols.AnswerType.CommandOutOn;
                }

                if (OperatorEquals(e, GetLookupString(882)))
                {
                    return EVBEBEX.Protocols.AnswerType.CommandOutOff;
                }
            }
            catch
            {
            }
            // Any text not matching one of the four command codes, including null, yields None.
            return EVBEBEX.Protocols.AnswerType.None;
        }

        /// <summary>
        /// parse provided item string to the EVBEBEX.Protocols.ItemMainPacket class
        /// </summary>
        /// <param name="e">item request packet</param>
        /// <returns>EVBEBEX.Protocols.ItemMainPacket</returns>
        public static EVBEBEX.Protocols.ItemMainPacket ParseItemMainPacket(Object e, Boolean o)
        {
            // Short or malformed packets make Substring throw; the catch turns that into a null
            // result.
            try
            {
                // check if packet command is command
                if (ClassifyResponse(e) == CommandKind.Item)
                {
                    // Offset added to the last two field positions; it is always zero here, so
                    // those fields sit at fixed offsets 17 and 19.
                    Int32 z = 0x0;
                    String aa = (String)SubstringOf(e, 0x2, 0x2);
                    // Device number is the eight characters at offset 5, passed through
                    // NullDelete.
                    String ab = (String)NullIfEmpty(SubstringOf(e, 0x5, 0x8));

                    // When o is true the device number is converted from hex, but only if NumIsHex
                    // reports success; otherwise the raw text is kept.
                    if (o)
                    {
                        // parse data but scan deviceid is hex
                        System.Tuple<Boolean, String> af = EVBEBEX.Protocols.HelpersMain.NumIsHex(ab);

                        if (af.Item1)
                        {
                            ab = af.Item2;
                        }
                    }

                    String ac = (String)SubstringOf(e, 0xD, 0x4);

                    // Only the first character of the four-character field is rewritten by the two
                    // replacements; the remaining three are appended unchanged.
                    ac = (String)ConcatText(ReplaceText(ReplaceText(
                        SubstringOf(ac, 0x0, 0x1),
                        GetLookupString(18),
                        GetLookupString(24)),
                        GetLookupString(30),
                        GetLookupString(36)),
                        SubstringFrom(ac, 0x1));

                    String ad = (String)NullIfEmpty(SubstringOf(e, 0x11 + z, 0x2));

                    String ae = (String)NullIfEmpty(SubstringOf(e, 0x13 + z, 0x3));
                    // The single character at offset 4 is passed first, ahead of the two-character
                    // field read from offset 2.
                    return new EVBEBEX.Protocols.ItemMainPacket(
                        (String)SubstringOf(e, 0x4, 0x1),
                        aa,
                        ab,
                        ac,
                        ad,
                        ae);
                }
            }
            catch
            {
            }

            // Null means the packet was not an item packet or could not be cut into its fields.
            return null;
        }

        /// <summary>
        /// parse provided item string to the EVBEBEX.Protocols.ItemAnswerPacket class
        /// </summary>
        /// <param name="e">item request packet</param>
        /// <returns>EVBEBEX.Protocols.ItemAnswerPacket</returns>
        public static EVBEBEX.Protocols.ItemAnswerPacket ParseItemAnswerPacket(Object e, Boolean o)
        {
            try
            {
                if (ClassifyResponse(e) == CommandKind.Answer)
                {
                    // parse data 
                    String z = (String)NullIfEmpty(SubstringOf(e, 0x2, 0x8));

                    if (o)
                    {
                        System.Tuple<Boolean, String> ad = EVBEBEX.Protocols.HelpersMain.NumIsHex(z);

                        if (ad.Item1)
                        {
                            z = ad.Item2;
                        }
                    }

                    return new EVBEBEX.Protocols.ItemAnswerPacket(
                        ToAnswerType(SubstringOf(e, 0xA, 0x2)),
                        z,
                        (String)SubstringOf(e, 0xC, 0x2),
                        (String)SubstringOf(e, 0xE, 0x3),
                        EqualsOrdinal(SubstringOf(e, 0x11, 0x1), GetLookupString(18)));
                }
            }
            catch
            {
            }

            // Null means the packet was not an answer packet or was too short for its fields.
            return null;
        }
        #endregion

        #region Other
        
        internal static Object GetAsciiEncoding()
        {
            return System.Text.Encoding.ASCII;
        }
        
        internal static Object DecodeChars(Object e, Object o)
        {
            return ((System.Text.Encoding)e).GetChars((Byte[])o);
        }
        
        internal static Object SplitString(Object e, Object o, StringSplitOptions z)
        {
            return ((System.String)e).Split((Char[])o, z);
        }
        
        internal static int GetLength(Object e)
        {
            return ((String)e).Length;
        }
        
        internal static Object SubstringOf(Object e, int o, int z)
        {
            return ((System.String)e).Substring(o, z);
        }
        
        internal static Object GetLookupString(int e)
        {
            return ResourceLookup.ResourceStrings.GetString(e);
        }
        
        internal static bool EqualsOrdinal(Object e, Object o)
        {
            return ((String)e).Equals((System.String)o);
        }
        
        internal static bool OperatorEquals(Object e, Object o)
        {
            return (System.String)e == (System.String)o;
        }
        
        internal static CommandKind ClassifyResponse(Object e)
        {
            return ClassifyStatusCode(e);
        }
        
        internal static Object NullIfEmpty(Object e)
        {
            return EVBEBEX.Protocols.HelpersMain.NullDelete((String)e);
        }
        
        internal static Object ReplaceText(Object e, Object o, Object z)
        {
            return ((String)e).Replace((System.String)o, (System.String)z);
        }
        
        internal static Object SubstringFrom(Object e, int o)
        {
            return ((System.String)e).Substring(o);
        }
        
        internal static Object ConcatText(Object e, Object o)
        {
            return String.Concat((String)e, (String)o);
        }
        
        internal static EVBEBEX.Protocols.AnswerType ToAnswerType(Object e)
        {
            return ParseAnswerType(e);
        }
        #endregion Other
    }
}
