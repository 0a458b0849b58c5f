// The code protector's per-class hooks of the event-args classes, whose halves are not part of this
// source (the protector's runtime is not either): every hook here does nothing.
namespace SIPWrap.Arguments
{
    internal static class mkdRdOyO0OMFHT0ChH
    {
        internal static class GZkgHpDInKpMOZ01My
        {
            internal static void sgUxlj0zQECw6() { }
        }
    }

    public partial class CallStatusArgs
    {
        private static void Dt7VdOCQtliuhWE9F6U(CallStatusArgs args) { }
    }

    public partial class PlayStatusArgs
    {
        private static void aWlVRpCE7tajEhBHM92(PlayStatusArgs args) { }
    }

    public partial class SipStatusArgs
    {
        private static void Xsh8BuCd2HKDgI30hiJ(SipStatusArgs args) { }
    }

    public partial class ToneReceiveArgs
    {
        private static void YuGHSPCul743JExYAOp(ToneReceiveArgs args) { }
    }
}
