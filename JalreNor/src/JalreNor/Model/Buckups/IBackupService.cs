/*
 * Backup operations: make a snapshot, then prune old archives by age.
 */
namespace JalreNor.Model.Buckups
{
    public interface IBackupService
    {
        void CreateBackup();

        void CleanWithRetention();
    }
}
