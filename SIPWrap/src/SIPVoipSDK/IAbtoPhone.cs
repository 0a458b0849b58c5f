/*
 * Declares the phone object's COM interface so managed code can call it. Each member forwards to
 * the native object. Strings cross as BSTRs, and the Config getter returns a CConfig interface
 * pointer. Several operations come both without and with a LineId parameter, such as answering,
 * transferring and playback, and SetCurrentLine selects a line.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SIPVoipSDK
{
	/// <summary>
	/// The Guid together with TypeIdentifier and ComImport makes this an equivalent type matched by
	/// that GUID, so the value must stay identical to the native interface's identifier.
	/// </summary>
	[Guid("F9EE5EB0-F289-45FA-836E-6F381A306FC5")]
	[TypeIdentifier]
	[ComImport]
	public interface IAbtoPhone
	{
		/// <summary>
		/// Under the default dual layout, declaration order fixes the vtable slot each call
		/// reaches, so reordering or inserting members redirects calls; DispIds serve late-bound
		/// dispatch.
		/// </summary>
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Initialize();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void SetCurrentLine([In] int LineId);

		[DispId(7)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AnswerCall();

		[DispId(9)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void TransferCall([In][MarshalAs(UnmanagedType.BStr)] string Destination);

		[DispId(13)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int PlayFile([In][MarshalAs(UnmanagedType.BStr)] string FilePath);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		void StopPlayback();

		[DispId(21)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ApplyConfig();

		[DispId(200)]
		CConfig Config
		{
			[DispId(200)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(23)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int IsLineOccupied([In] int LineId);

		[DispId(27)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		string SDKPath();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(38)]
		void HoldRetrieveCall([In] int LineId);

		[DispId(43)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int PlayFileLine([In][MarshalAs(UnmanagedType.BStr)] string FilePath, [In] int LineId);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(46)]
		void StopPlaybackLine([In] int LineId);

		[DispId(63)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int StartCallExLine([In] int LineId, [In][MarshalAs(UnmanagedType.BStr)] string Destination, [In][MarshalAs(UnmanagedType.BStr)] string FromDisplName);

		[DispId(65)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AnswerCallLine([In] int LineId);

		[DispId(66)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void RejectCallLine([In] int LineId);

		[DispId(74)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void HangUpCallLine([In] int LineId);

		[DispId(82)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void TransferCallLine([In] int LineId, [In][MarshalAs(UnmanagedType.BStr)] string Destination);

		[DispId(118)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void HoldCall([In] int LineId);
	}
}
