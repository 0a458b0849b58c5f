using System.Runtime.CompilerServices;
using EVBEBEX.Template;

namespace EVBEBEX.TemplateSerializer
{
	/// <summary>
	/// Template serializer factory
	/// </summary>
	public class Factory
	{
		/// <summary>
		/// <para>Returns a new XML template serializer</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ITemplateSerializer Xml()
		{
			// Each call builds a fresh serializer, so callers never share an instance and need not
			// coordinate use across threads.
			return new XmlTemplateSerializer();
		}

		/// <summary>
		/// <para>Returns a new JSON template serializer</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ITemplateSerializer Json()
		{
			return new JsonTemplateSerializer();
		}
	}
}
