using System.Runtime.CompilerServices;

namespace EVBEBEX.Protocols.Arguments
{
	/// <summary>
	/// The callback engine to deal with the received incorect messages
	/// from the protocol server part (retrieved from application's calling
	/// context or input data to the protocol server exception.
	/// Usually the timeout...)
	/// </summary>
	public class DataErrorArgs : System.EventArgs
	{
		/// <summary>
		/// This constructor.
		/// </summary>
		/// <param name="name">Some customized object name of the exception found. This
		/// is optional and may not always exist!</param>
		/// <param name="trace">The stack trace message of the exceotion.</param>
		/// <param name="msg">The exception message (original text).</param>
		/// <param name="obj">The raw object.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal DataErrorArgs(string name, string trace, string msg, object obj = null)
		{
			// objectname
			ObjectName = name;
			// The name, trace and message are stored as given, so null arguments stay null, unlike
			// the empty defaults.
			StackTrace = trace; // stack trace
			Message = msg; // message
			RawObject = obj; // raw object
		}

		/// <summary>
		/// This constructor.
		/// </summary>
		/// <param name="trace">The stack trace message of the exceotion.</param>
		/// <param name="msg">The exception message text.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal DataErrorArgs(string trace, string msg)
		{
			// ObjectName is left at its empty default and RawObject at null in this overload.
			StackTrace = trace; // stack trace
			Message = msg; // message
		}

		/// <summary>
		/// This constructor.
		/// </summary>
		/// <param name="msg">The exception message text.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal DataErrorArgs(string msg)
		{
			// Only the message is known here, so the name and trace stay empty and the raw object
			// stays null.
			Message = msg; // message
		}

		/// <summary>
		/// This constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal DataErrorArgs()
		{
			// Fields already start empty, so these assignments only restate that an args object
			// with no details reports empty strings, never null.
			ObjectName = string.Empty;
			StackTrace = string.Empty;  // Exception StackTrace
			Message = string.Empty; // Exception Message
		}

		/// <summary>
		/// Gets the name of the duplicated object received from the Core
		/// protocol parsing bytes.
		/// </summary>
		/// <value>The name of the object.</value>
		public string ObjectName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _objectName;
			}
			// Setters are internal so handlers outside the assembly can read the details but not
			// alter them.
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set
			{
				_objectName = value;
			}
		}

		/// <summary>
		/// Gets the stack trace of the received exception.
		/// </summary>
		/// <value>The stack trace.</value>
		public string StackTrace
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _StackTrace;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set
			{
				_StackTrace = value;
			}
		}

		/// <summary>
		/// Gets the exception message raised during the decoding
		/// process. This may be any input warning exceptions like incorrect
		/// format, overflow or duplicated serialized objects not expected to
		/// be in an array.
		/// </summary>
		/// <value>The message.</value>
		public string Message
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _Message;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set
			{
				_Message = value;
			}
		}

		/// <summary>
		/// Gets the raw data original object raw object.
		/// </summary>
		/// <value>The raw object.</value>
		public object RawObject
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _rawObject;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set
			{
				_rawObject = value;
			}
		}
		/// <summary>
		/// Initialised to empty so constructors that skip a field still return an empty string
		/// rather than null, unless a caller passed null explicitly.
		/// </summary>
		private string _objectName = string.Empty;
		private string _StackTrace = string.Empty;
		private string _Message = string.Empty;
		/// <summary>
		/// Stays null unless the four-argument constructor is given an object, so handlers must
		/// check for null before use.
		/// </summary>
		private object _rawObject;
	}
}
