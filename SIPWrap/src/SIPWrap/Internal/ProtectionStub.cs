/*
 * Internal partial class whose constructor hands each new instance to pHFRsICacZHAbL2Bxe2, while
 * Initialize and the static constructor have empty bodies here.
 */
using System.Runtime.CompilerServices;

namespace SIPWrap.Internal {
    internal partial class ProtectionStub {
        private static bool initialized;

        /// <summary>
        /// NoInlining keeps this empty method a real call rather than letting the JIT inline it
        /// away.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProtectionStub()
        {
            pHFRsICacZHAbL2Bxe2(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProtectionStub()
        {
        }
    }
}
