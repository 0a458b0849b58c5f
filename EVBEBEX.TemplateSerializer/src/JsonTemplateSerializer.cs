using EVBEBEX.Template;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;
using System.Runtime.CompilerServices;

namespace EVBEBEX.TemplateSerializer
{
	/// <summary>
	/// JSON form of the template format: enums travel as names and output is indented, so reading
	/// and writing must share the same converter.
	/// </summary>
	public class JsonTemplateSerializer : ITemplateSerializer
	{
		/// <summary>
		/// <para>Deserializes a <see cref="TemplateContainer"/> from the specified JSON</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TemplateContainer Deserialize(string value)
		{
			// The string enum converter must match the one used when writing, or name-valued enums
			// in the text will not bind.
			return JsonConvert.DeserializeObject<TemplateContainer>(value, new StringEnumConverter());
		}

		/// <summary>
		/// <para>Deserializes the specified file into a <see cref="TemplateContainer"/></para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TemplateContainer DeserializeFile(string path)
		{
			// StreamReader detects a byte order mark and otherwise reads UTF-8; a missing file
			// throws before any parsing.
			using (TextReader reader = new StreamReader(path))
			{
				return Deserialize(reader.ReadToEnd());
			}
		}

		/// <summary>
		/// <para>Serializes the given <see cref="TemplateContainer"/> into a JSON string</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Serialize(TemplateContainer container)
		{
			return JsonConvert.SerializeObject(container, Formatting.Indented, new StringEnumConverter());
		}

		/// <summary>
		/// <para>Serializes the given <see cref="TemplateContainer"/>
		/// to the specified JSON file</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SerializeFile(TemplateContainer container, string path)
		{
			// StreamWriter creates or overwrites the file and writes UTF-8 without a byte order
			// mark.
			using (TextWriter writer = new StreamWriter(path))
			{
				writer.Write(Serialize(container));
			}
		}
	}
}
