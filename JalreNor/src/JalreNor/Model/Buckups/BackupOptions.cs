/*
 * Settings for a backup: period, source and output paths, and a day limit.
 */
namespace JalreNor.Model.Buckups;

public class BackupOptions
{
    public BackupPeriod Period { get; set; }
    public string SourcePath { get; set; }
    public string OutputPath { get; set; }

    public int RetainDaysTimeLimit { get; set; }
}
