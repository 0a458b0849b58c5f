/*
 * Holds the ordered queue of migrations that Migrator consumes by dequeuing.
 */
using System.Collections.Generic;

namespace JalreNor.Model.CodeMigrations;

public class MigratorOptions
{
    public Queue<MigrationParameters> MigrationParameters { get; set; }
}
