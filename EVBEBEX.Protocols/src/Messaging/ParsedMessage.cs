using System;
using System.Text;

namespace Messaging
{
    /// <summary>
    /// Holds the status of a message and its device number, converted from hex where possible.
    /// </summary>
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
        public ParsedMessage(String e)
        {
            // Classification throws nothing itself; any input it cannot sort comes back as None.
            CommandKind o = ClassifyStatus(e);
            String z;

            // An acknowledge passes this check but leaves Value empty, since neither branch below
            // applies.
            if (o == CommandKind.None)
            {
                // Unclassifiable input is rejected here, so a constructed instance never has a
                // None kind.
                throw new ArgumentException((String)GetResourceString(0x37A));
            }

            if (o == CommandKind.Answer)
            {
                // As in the packet parser, an answer's device number is read from offset 2; hex
                // conversion is always tried.
                z = (String)NullIfEmpty(SubstringOf(e, 0x2, 0x8));
                var aa = EVBEBEX.Protocols.HelpersMain.NumIsHex(z);
                this.Value = aa.Item1 ? aa.Item2 : z;
            }
            else if (o == CommandKind.Item)
            {
                z = (String)NullIfEmpty(SubstringOf(e, 0x5, 0x8));
                var aa = EVBEBEX.Protocols.HelpersMain.NumIsHex(z);
                this.Value = aa.Item1 ? aa.Item2 : z;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ParsedMessage TryCreate(String e)
        {
            try
            {
                return new ParsedMessage(e);
            }
            catch
            {
                return null;
            }
        }


        internal static CommandKind ClassifyStatus(Object e)
        {
            return PacketProtocol.PacketParser.ClassifyStatusCode(e);
        }

        internal static Object GetResourceString(int e)
        {
            return ResourceLookup.ResourceStrings.GetString(e);
        }

        internal static Object SubstringOf(Object e, int o, int z)
        {
            return ((System.String)e).Substring(o, z);
        }

        internal static Object NullIfEmpty(Object e)
        {
            return EVBEBEX.Protocols.HelpersMain.NullDelete((String)e);
        }
    }
}
