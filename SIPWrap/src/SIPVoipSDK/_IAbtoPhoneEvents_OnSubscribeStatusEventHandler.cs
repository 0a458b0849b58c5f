/*
 * Callback signature for subscription status updates, giving the subscription id, a numeric status
 * code and a BSTR status message.
 */
using System.Runtime.InteropServices;

namespace SIPVoipSDK
{
	[TypeIdentifier("51e1c96f-f16b-4d5a-a790-4c72e219f9ae", "SIPVoipSDK._IAbtoPhoneEvents_OnSubscribeStatusEventHandler")]
	public delegate void _IAbtoPhoneEvents_OnSubscribeStatusEventHandler([In] int subscriptionId, [In] int statusCode, [In][MarshalAs(UnmanagedType.BStr)] string statusMsg);
}
