/*
 * Callback signature for a cleared-call event, receiving a BSTR message, an integer status and the
 * line id.
 */
using System.Runtime.InteropServices;

namespace SIPVoipSDK
{
    [TypeIdentifier("51e1c96f-f16b-4d5a-a790-4c72e219f9ae", "SIPVoipSDK._IAbtoPhoneEvents_OnClearedCallEventHandler")]
    public delegate void _IAbtoPhoneEvents_OnClearedCallEventHandler([In][MarshalAs(UnmanagedType.BStr)] string Msg, [In] int status, [In] int LineId);
}
