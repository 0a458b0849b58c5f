/*
 * Builds the migration list by scanning this assembly for types carrying
 * DatabaseMigrationAttribute whose tag equals the parameters' tag. The constructor validates
 * parameters first, so LoadMigrations can rely on them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Localization;
using SimpleMigrations;

namespace JalreNor.Model.Database {
  public class MigrationProvider : IMigrationProvider {
    private DbParameters _parameters;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public MigrationProvider(DbParameters parameters) {
      _parameters = parameters ?? throw new System.ArgumentNullException(AssemblyCryptoHelper.DecryptStringAt(19060));
      _parameters.ThrowIfInvalid();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public IEnumerable<MigrationData> LoadMigrations() {
      IEnumerable<TypeInfo> definedTypes;
      try {
        definedTypes = GetType().Assembly.DefinedTypes;
      } catch (ReflectionTypeLoadException ex) {
        // When some types fail to load, the loadable ones are still scanned; failed entries appear
        // as nulls.
        definedTypes = ex.Types.Where(x => x != null).Select(x => x.GetTypeInfo());
      }

      var migrations = definedTypes
           .Select(x => new {
             type = x,
             attribute = x.GetCustomAttribute<DatabaseMigrationAttribute>()
           })
           .Where(x => x.attribute != null && x.attribute.Tag == _parameters.Tag)
           .Select(x => new MigrationData(x.attribute.Version, x.attribute.Description, x.type))
      ;

      // The query is lazy: Any runs the scan, and each later enumeration by the caller repeats it.
      if (!migrations.Any())
        throw new MigrationException(AssemblyCryptoHelper.DecryptStringAt(19084));
      return migrations;
    }
  }
}
