/*
 * Callback signature for a cleared connection, receiving connection id, line id and status as
 * integers, in that order.
 */
using System.Runtime.InteropServices;

namespace SIPVoipSDK
{
	[TypeIdentifier("51e1c96f-f16b-4d5a-a790-4c72e219f9ae", "SIPVoipSDK._IAbtoPhoneEvents_OnClearedConnection2EventHandler")]
	public delegate void _IAbtoPhoneEvents_OnClearedConnection2EventHandler([In] int ConnectionId, [In] int LineId, [In] int status);
}
