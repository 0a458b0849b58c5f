using System.Threading;
using System.Threading.Tasks;

namespace JalreNor.Model.CodeMigrations
{
    /// <summary>
    /// A code migration the Migrator runs once.
    /// </summary>
    public interface IMigrationExecutor : ICodeMigration
    {
        Task ExecuteAsync(CancellationToken cancellationToken);
    }
}
