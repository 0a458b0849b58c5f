using System.Threading.Tasks;

namespace JalreNor.Model.CodeMigrations
{
    /// <summary>
    /// History of the code migrations that have run.
    /// </summary>
    public interface IHistoricalMigrationRepository
    {
        Task<HistoricalCodeMigration> AddItemAsync(string handlerName, string description);

        Task<HistoricalCodeMigration> TryGetByNameAsync(string handlerName);
    }
}
