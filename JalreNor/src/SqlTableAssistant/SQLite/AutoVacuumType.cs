/*
 * String constants naming SQLite's three auto_vacuum modes.
 */
namespace SqlTableAssistant.SQLite
{
    public class AutoVacuumType
    {
        public const string NONE = "NONE";
        public const string FULL = "FULL";
        public const string INCREMENTAL = "INCREMENTAL";
    }
}
