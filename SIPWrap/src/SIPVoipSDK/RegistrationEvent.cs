/*
 * Registration outcomes passed to OnRegistered2 handlers, keeping the numeric values 10, 20 and
 * 30.
 */
using System.Runtime.InteropServices;

namespace SIPVoipSDK
{
	[TypeIdentifier("51e1c96f-f16b-4d5a-a790-4c72e219f9ae", "SIPVoipSDK.RegistrationEvent")]
	public enum RegistrationEvent
	{
		eRegSuccess = 10,
		eRegFailed = 20,
		eRegRemoved = 30
	}
}
