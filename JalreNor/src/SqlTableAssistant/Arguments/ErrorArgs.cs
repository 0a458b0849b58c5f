using System;

namespace SqlTableAssistant.Arguments
{
/// <summary>
/// Arguments for error event handler
/// </summary>
public class ErrorArgs : EventArgs
{
	///<summary>
	/// Error message
	/// </summary>
	public string Message { get; private set; } = string.Empty;
	///<summary>
	/// Error stack trace
	/// </summary>
	public string StackTrace { get; private set; } = string.Empty;

	///<summary>
	/// Constructor without arguments
	/// </summary>
	public ErrorArgs() : base()
	{
	}
	///<summary>
	/// Constructor with arguments
	/// </summary>
	public ErrorArgs(string message, string stackerror = "") : base() { Message = message; StackTrace = stackerror; }
	///<summary>
	/// Creates and returns a string representation of the current object.
	/// </summary>
	public override string ToString()
	{
		// Message and StackTrace go on separate lines joined by CRLF; StackTrace stays empty
		// unless a second constructor argument was given.
		return $"Message: {Message}\r\nStackTrace: {StackTrace}";
	}
}
}
