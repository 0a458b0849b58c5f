/*
 * Internal partial helper whose instance constructor passes the new instance to
 * jBlpigEy0Gy9lqwYNR7; NoInlining keeps each method a separate call.
 */
using System.Runtime.CompilerServices;

namespace SIPWrap.Runtime
{
	internal partial class RuntimeHelper
	{
		private static bool initialized;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RuntimeHelper()
		{
			jBlpigEy0Gy9lqwYNR7(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static RuntimeHelper()
		{
		}
	}
}
