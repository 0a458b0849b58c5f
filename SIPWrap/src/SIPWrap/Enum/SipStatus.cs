/*
 * Phone-level status values; None is the zero default, and initialization and registration have
 * error variants.
 */
using System;

namespace SIPWrap.Enum
{
	public enum SipStatus
	{
		None,
		Initialization,
		Initialized,
		InitializedError,
		Registered,
		RegisteredError
	}
}
