/*
 * Validates and holds the data that describes one code migration: its type, which must implement
 * ICodeMigration, a name, and a description that defaults to empty.
 */
using System;
using System.Linq;

namespace JalreNor.Model.CodeMigrations
{
    public class MigrationParameters
    {
        public Type Type { get; }
        public string Name { get; }
        public string Description { get; }

        public MigrationParameters(Type type, string name, string description = null)
        {
            if (type == null)
                throw new NullReferenceException(nameof(type));

            // GetInterfaces also returns inherited interfaces, so a type counts when any base
            // class implements ICodeMigration.
            if (type.GetInterfaces().Any(o => o == typeof(ICodeMigration)))
            {
                Type = type;
            }
            else
            {
                throw new InvalidOperationException($"{type.Name} has now parent: {nameof(ICodeMigration)}!");
            }

            Name = name;
            // A null or omitted description is stored as string.Empty, so Description is never
            // null.
            Description = description ?? string.Empty;

        }
    }
}
