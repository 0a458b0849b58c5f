namespace JalreNor.Model.Buckups
{
    /// <summary>
    /// How often a new backup archive is made.
    /// </summary>
    public enum BackupPeriod
    {
        EveryDay,
        EveryWeek,
        EveryMonth
    }
}
