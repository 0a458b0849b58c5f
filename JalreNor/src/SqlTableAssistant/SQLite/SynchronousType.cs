namespace SqlTableAssistant.SQLite
{
/// <summary>
/// Specifies how often changes are written to the database
/// </summary>
public class SynchronousType
{
	/// <summary>
	/// No changes are saved (faster, but risk of corruption)
	/// </summary>
	public const string OFF = "OFF";
	/// <summary>
	/// All changes are saved along the way (slower, but safe)
	/// </summary>
	public const string NORMAL = "NORMAL";
	/// <summary>
	/// All changes are saved along the way and the directory containing the database file also gets changes updated (even safer and slower)
	/// </summary>
	public const string FULL = "FULL";
	/// <summary>
	/// Does not use the recommended pattern of synchronizations to ensure all transactions are durable in event of a system crash
	/// </summary>
	public const string EXTRA = "EXTRA";
}
}
