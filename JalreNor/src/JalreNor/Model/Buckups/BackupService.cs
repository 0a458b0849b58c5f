/*
 * Makes zip snapshots of the files directly inside a source folder and prunes old ones.
 * CreateBackup acts only when the newest .zip in the output folder was created before the start of
 * the current day, week or month. It then copies the files into a temp subfolder, zips that into a
 * timestamped archive beside it and removes the temp folder. CleanWithRetention deletes archives
 * by creation date, and both steps find archives through GetBackups.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace JalreNor.Model.Buckups
{
    public class BackupService : IBackupService
    {
        private const string TempDirectoryName = "temp";

        private readonly BackupOptions _options;

        public BackupService(BackupOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public void CreateBackup()
        {
            if (!NeedCreateBackup()) return;

            var tempBackupPath = Path.Combine(_options.OutputPath, TempDirectoryName);
            // Cleared first so files left from an interrupted run are not packed into the new
            // archive.
            if (Directory.Exists(tempBackupPath))
                Directory.Delete(tempBackupPath, true);

            Copy(_options.SourcePath, tempBackupPath);

            var zipFileName = GetZipFileNameByCurrentTime();
            var zipFullPath = Path.Combine(_options.OutputPath, zipFileName);

            // The archive is written to the output folder, outside the temp folder being zipped,
            // and its .zip extension makes it count for later checks and cleanup.
            ZipFile.CreateFromDirectory(tempBackupPath, zipFullPath);

            if (Directory.Exists(tempBackupPath))
                Directory.Delete(tempBackupPath, true);
        }

        public void CleanWithRetention()
        {
            var currentDateRentention = DateTime.Now.Subtract(TimeSpan.FromDays(_options.RetainDaysTimeLimit));

            // Only dates are compared: with a 7-day limit, a run on the 10th deletes archives
            // created on the 2nd or earlier and keeps those from the 3rd.
            var filteredBackups = GetBackups().Where(file => file.CreationTime.Date < currentDateRentention.Date);

            foreach (var file in filteredBackups)
                file.Delete();
        }

        private string GetZipFileNameByCurrentTime()
        {
            var now = DateTime.Now;

            return string.Concat("jalreNorBackup.", now.ToString("yyyyMMdd"), ".", now.ToString("HHmmss"),
                ".zip");
        }

        private bool NeedCreateBackup()
        {
            var lastDateEditBackup = GetLastDateEditBackup();
            var dateFromClean = GetDateFromClean(DateTime.Now);

            if (!lastDateEditBackup.HasValue)
                return true;

            // For a weekly period run on a Wednesday, an archive from the previous Sunday is
            // before that Monday, so a new backup is made.
            return lastDateEditBackup.Value < dateFromClean;
        }

        private DateTime? GetLastDateEditBackup()
        {
            var editedDateList = GetBackups().Select(file => file.CreationTime).ToArray();

            if (editedDateList.Any())
                return editedDateList.Max();

            return null;
        }

        private FileInfo[] GetBackups()
        {
            return new DirectoryInfo(_options.OutputPath).GetFiles("*.zip");
        }

        private void Copy(string sourceDirectory, string targetDirectory)
        {
            var sourceInfo = new DirectoryInfo(sourceDirectory);
            if (!sourceInfo.Exists)
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: " + sourceDirectory);

            if (!Directory.Exists(targetDirectory))
                Directory.CreateDirectory(targetDirectory);

            // Only files directly in the source folder are taken, and subfolders are not copied.
            var files = sourceInfo.GetFiles();
            for (var i = 0; i < files.Length; i++)
            {
                var file = files[i];
                file.CopyTo(Path.Combine(targetDirectory, file.Name), true);
            }
        }

        private DateTime GetDateFromClean(DateTime date)
        {
            DateTime result;
            switch (_options.Period)
            {
                case BackupPeriod.EveryDay:
                    result = date.Date;
                    break;
                case BackupPeriod.EveryWeek:
                    // DayOfWeek counts from Sunday as 0, so a Wednesday (3) moves back 2 days and
                    // a Sunday 6 days, to Monday.
                    result = date.AddDays(-(((int) date.DayOfWeek + 6) % 7)).Date;
                    break;
                case BackupPeriod.EveryMonth:
                    var resultDate = date.Date;
                    // Day 17 moves back 16 days to the 1st.
                    result = resultDate.AddDays(1 - resultDate.Day);
                    break;
                default:
                    // Any period value other than the three handled throws.
                    throw new InvalidOperationException();
            }

            return result;
        }
    }
}
