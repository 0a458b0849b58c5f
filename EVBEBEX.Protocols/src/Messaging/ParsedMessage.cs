/*
 * Builds a message object from raw text by classifying its leading characters with the packet
 * parser's status-code classifier and, for answer and item messages, taking an eight-character
 * device number into Value. The constructor throws for text it cannot classify. TryCreate wraps it
 * and returns null instead. The static helpers forward to the packet parser, the resource strings,
 * string slicing and HelpersMain.
 */
using System;
using System.Text;

namespace Messaging
{
    internal class ParsedMessage
    {
        private CommandKind status;

        private String value = String.Empty;

        private String label = String.Empty;

        private String suffix = String.Empty;


        public CommandKind Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        public String Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public String Label
        {
            get { return this.label; }
            set { this.label = value; }
        }

        public String Suffix
        {
            get { return this.suffix; }
            set { this.suffix = value; }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ParsedMessage(String message)
        {
            // Classification never throws: null or too-short text comes back as None and takes the
            // throw path below.
            CommandKind kind = ClassifyStatus(message);
            String number;

            if (kind == CommandKind.None)
            {
                throw new ArgumentException((String)GetResourceString(0x37A));
            }

            // An Acknowledge message passes the None check but matches neither branch, so Value
            // keeps its String.Empty default.
            if (kind == CommandKind.Answer)
            {
                // As in the packet parser, an answer's device number is read from offset 2; hex
                // conversion is always tried.
                number = (String)NullIfEmpty(SubstringOf(message, 0x2, 0x8));
                var hexNumber = EVBEBEX.Protocols.HelpersMain.NumIsHex(number);
                this.Value = hexNumber.Item1 ? hexNumber.Item2 : number;
            }
            else if (kind == CommandKind.Item)
            {
                // Item messages carry the device number at characters 5 to 12. A message shorter
                // than 13 characters makes Substring throw ArgumentOutOfRangeException out of the
                // constructor; answers need at least 10.
                number = (String)NullIfEmpty(SubstringOf(message, 0x5, 0x8));
                var hexNumber = EVBEBEX.Protocols.HelpersMain.NumIsHex(number);
                this.Value = hexNumber.Item1 ? hexNumber.Item2 : number;
            }
        }

        /// <summary>
        /// Because this is an instance method, it needs an existing ParsedMessage to call it. Any
        /// exception from the constructor becomes a null result, whether it is the
        /// ArgumentException for an unclassified message or a Substring range error.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ParsedMessage TryCreate(String message)
        {
            try
            {
                return new ParsedMessage(message);
            }
            catch
            {
                return null;
            }
        }


        internal static CommandKind ClassifyStatus(Object message)
        {
            return PacketProtocol.PacketParser.ClassifyStatusCode(message);
        }

        internal static Object GetResourceString(int index)
        {
            return ResourceLookup.ResourceStrings.GetString(index);
        }

        internal static Object SubstringOf(Object text, int startIndex, int length)
        {
            return ((System.String)text).Substring(startIndex, length);
        }

        internal static Object NullIfEmpty(Object text)
        {
            return EVBEBEX.Protocols.HelpersMain.NullDelete((String)text);
        }
    }
}
