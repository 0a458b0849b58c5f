/*
 * Callback signature for registration results: the RegistrationEvent outcome, a numeric status
 * code, a BSTR status text and the account id concerned.
 */
using System.Runtime.InteropServices;

namespace SIPVoipSDK
{
    [TypeIdentifier("51e1c96f-f16b-4d5a-a790-4c72e219f9ae", "SIPVoipSDK._IAbtoPhoneEvents_OnRegistered2EventHandler")]
    public delegate void _IAbtoPhoneEvents_OnRegistered2EventHandler([In] RegistrationEvent @event, [In] int statusCode, [In][MarshalAs(UnmanagedType.BStr)] string StatusText, [In] int AccountId);
}
