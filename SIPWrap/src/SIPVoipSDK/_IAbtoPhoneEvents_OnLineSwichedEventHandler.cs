/*
 * Callback signature for the line-switched event; its single argument is the line id.
 */
using System.Runtime.InteropServices;

namespace SIPVoipSDK
{
    [TypeIdentifier("51e1c96f-f16b-4d5a-a790-4c72e219f9ae", "SIPVoipSDK._IAbtoPhoneEvents_OnLineSwichedEventHandler")]
    public delegate void _IAbtoPhoneEvents_OnLineSwichedEventHandler([In] int LineId);
}
