// Stand-in for the code protector's runtime (Localization.AssemblyCryptoHelper, Bootstrap.RuntimeInitializer),
// which is not part of this source. It decodes nothing: every hidden string comes back blank, and the
// runtime hook does nothing. The calls in the project stay as they are.
namespace Localization
{
    public static class AssemblyCryptoHelper
    {
        /// <summary>Blank placeholder for the hidden string at the given offset.</summary>
        public static string DecryptStringAt(int offset) => string.Empty;
    }
}

namespace Bootstrap
{
    public static class RuntimeInitializer
    {
        /// <summary>No-op placeholder for the protector's initialisation hook.</summary>
        public static void PMUOY5RzuQDT0() { }
    }
}
