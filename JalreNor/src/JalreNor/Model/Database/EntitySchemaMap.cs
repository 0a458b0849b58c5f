namespace JalreNor.Model.Database
{
    /// <summary>
    /// Base of the schema maps; TableMapper never registers it itself.
    /// </summary>
    public abstract class EntitySchemaMap
    {
    }
}
