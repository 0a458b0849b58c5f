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
		public ValueParser TryCreate(string value)
		{
			try
			{
				return new ValueParser(value);
			}
			catch
			{
				return null;
			}
		}

		internal static PacketDefinitions.PacketKind ToKind(object text)
		{
			return Relay.Parsing.PacketParser.ParseKind(text);
		}

		internal static object SubstringOf(object text, int startIndex, int length)
		{
			// Throws on a non-string argument or when startIndex and length fall outside the
			// string.
			return ((string)text).Substring(startIndex, length);
		}

		internal static object StripNulls(object text)
		{
			return EVBEBEX.Protocols.HelpersMain.NullDelete((string)text);
		}
		private PacketDefinitions.PacketKind kind;
		private string tag;
		private string value;
		private string label;
	}
}
