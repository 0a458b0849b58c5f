/*
 * Callback signature for a received tone, giving the tone as an integer plus the connection and
 * line ids.
 */
using System.Runtime.InteropServices;

namespace SIPVoipSDK
{
	[TypeIdentifier("51e1c96f-f16b-4d5a-a790-4c72e219f9ae", "SIPVoipSDK._IAbtoPhoneEvents_OnToneReceivedEventHandler")]
	public delegate void _IAbtoPhoneEvents_OnToneReceivedEventHandler([In] int Tone, [In] int ConnectionId, [In] int LineId);
}
