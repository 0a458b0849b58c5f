/*
 * Plain data holder for one record's identifier, name, description and execution time, with no
 * behaviour.
 */
namespace JalreNor.Model.CodeMigrations
{
    using System;

    public class HistoricalCodeMigration
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime TimeExecuted { get; set; }
    }
}
