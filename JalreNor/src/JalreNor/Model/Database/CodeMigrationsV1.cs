/*
 * Declares version 1 of the migration set; its attribute lets MigrationProvider's reflection scan
 * find it, and Up runs one script.
 */
using Localization;
using SimpleMigrations;

namespace JalreNor.Model.Database {
    [DatabaseMigration("System.ConnectionString", 1)]
    public class CodeMigrationsV1 : Migration {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Down() {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Up() {
            // The script text is fetched from AssemblyCryptoHelper by index at run time, not
            // written inline.
            Execute(AssemblyCryptoHelper.DecryptStringAt(19288));
        }
    }
}
