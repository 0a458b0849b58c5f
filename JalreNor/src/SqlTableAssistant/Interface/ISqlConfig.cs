namespace SqlTableAssistant.Interface
{
    /// <summary>
    /// Data base configuration
    /// </summary>
    public interface ISqlConfig
    {
    }
}
