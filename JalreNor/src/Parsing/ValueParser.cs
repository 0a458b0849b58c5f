namespace Parsing
{
    internal partial class ValueParser
    {
        public PacketDefinitions.PacketKind Kind
		{
			get { return kind; }
			set { kind = value; }
		}

		public string Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public string Label
		{
			get { return label; }
			set { label = value; }
		}

		/// <summary>
		/// Any exception thrown by the constructor, of any type, yields null, so callers must check
		/// for null rather than catch. This is an instance method, so it needs an existing
		/// ValueParser to call it.
		/// </summary>
		public ValueParser TryCreate(string e)
		{
			try
			{
				return new ValueParser(e);
			}
			catch
			{
				return null;
			}
		}

		internal static PacketDefinitions.PacketKind ToKind(object e)
		{
			return Relay.Parsing.PacketParser.ParseKind(e);
		}

		internal static object SubstringOf(object e, int o, int s)
		{
			// Throws on a non-string argument or when o and s fall outside the string.
			return ((string)e).Substring(o, s);
		}

		internal static object StripNulls(object e)
		{
			return EVBEBEX.Protocols.HelpersMain.NullDelete((string)e);
		}
		private PacketDefinitions.PacketKind kind;
		private string tag;
		private string value;
		private string label;
	}
}
