namespace JalreNor.Model.CodeMigrations
{
    /// <summary>
    /// Marks a type as a code migration that MigrationParameters accepts.
    /// </summary>
    public interface ICodeMigration
    {
    }
}
