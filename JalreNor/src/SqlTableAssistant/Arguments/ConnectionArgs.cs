using System;
using SqlTableAssistant.Interface;

namespace SqlTableAssistant.Arguments
{
/// <summary>
/// Arguments for connection event handler
/// </summary>
public class ConnectionArgs : EventArgs
{
	///<summary>
	/// Data base configuration
	/// </summary>
	public ISqlConfig Config { get; private set; }
	///<summary>
	/// Connection update status
	/// </summary>
	public StatusDataBase Status { get; private set; }

	///<summary>
	/// Constructor without arguments
	/// </summary>
	public ConnectionArgs() : base()
	{
	}
	///<summary>
	/// Constructor with arguments
	/// </summary>
	public ConnectionArgs(ISqlConfig config, StatusDataBase status) : base() { Config = config; Status = status; }
}
}
