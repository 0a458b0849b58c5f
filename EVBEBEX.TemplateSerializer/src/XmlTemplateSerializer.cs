using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using EVBEBEX.Template;

namespace EVBEBEX.TemplateSerializer
{
	public class XmlTemplateSerializer : ITemplateSerializer
	{
		/// <summary>
		/// <para>Deserializes a <see cref="TemplateContainer"/> from the specified XML</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TemplateContainer Deserialize (string value)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(TemplateContainer));

			// The text is turned back into UTF-8 bytes so the reader sees the same encoding the
			// UTF-8 XML declaration claims.
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
			{
				// A root of another type yields null through the as cast rather than an exception;
				// malformed XML still throws.
				return serializer.Deserialize(stream) as TemplateContainer;
			}
		}
		
		/// <summary>
		/// <para>Deserializes the specified file into a <see cref="TemplateContainer"/></para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TemplateContainer DeserializeFile(string path)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(TemplateContainer));
			using (TextReader reader = new StreamReader(path))
			{
				return serializer.Deserialize(reader) as TemplateContainer;
			}
		}
		
		/// <summary>
		/// <para>Serializes the given <see cref="TemplateContainer"/> into an XML string</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Serialize (TemplateContainer container)
		{
			// A new serializer per call; the typeof constructor is cached by the framework, so
			// repeat cost stays small.
			XmlSerializer serializer = new XmlSerializer(typeof(TemplateContainer));
			using (MemoryStream stream = new MemoryStream())
			{
				serializer.Serialize(stream, container);
				// The stream holds UTF-8 bytes, possibly with a byte order mark, which then
				// appears as a leading character in the returned string.
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// <para>Serializes the given <see cref="TemplateContainer"/>
		/// to the specified XML file</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SerializeFile(TemplateContainer container, string path)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(TemplateContainer));
			using (TextWriter writer = new StreamWriter(path))
			{
				serializer.Serialize(writer, container);
			}
		}
	}
}
