namespace SqlTableAssistant
{
    /// <summary>
    /// Data base connection status
    /// </summary>
    public enum StatusDataBase
    {
        Disconnected,
        Connected
    }
}
