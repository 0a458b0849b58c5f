/*
 * Records and looks up executed code migrations by handler name. Each record holds the name, the
 * description and the UTC time of execution, and is stored and queried through the insert and
 * first-match helpers inherited from DatabaseContext.
 */
using JalreNor.Model.Database;
using Microsoft.Extensions.Logging;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalreNor.Model.CodeMigrations

{

    public class HistoricalMigrationRepository : DatabaseContext<HistoricalCodeMigration>, IHistoricalMigrationRepository
    {
        public HistoricalMigrationRepository(ILogger logger, DbParameters parameters) : base(logger, parameters) { }

        public async Task<HistoricalCodeMigration> AddItemAsync( string handlerName, string description)
        {
            var value = new HistoricalCodeMigration
            {
                Name = handlerName,
                Description = description,
                TimeExecuted = DateTime.UtcNow
            };
            // The timestamp is set before the insert, so the object returned to the caller holds
            // the same values that were passed to InsertAsync.
            await InsertAsync(value);
            return value;
        }

        public async Task<HistoricalCodeMigration> TryGetByNameAsync(string handlerName)
        {
            var query = TryGetFirstAsync(o => o.Name == handlerName);
            return await query;
        }
    }

}
