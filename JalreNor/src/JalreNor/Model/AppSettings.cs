using System.Collections.Generic;
using JalreNor.Model.Buckups;
using JalreNor.Model.Threads;

namespace JalreNor.Model
{
    /// <summary>
    /// The service's settings file (JSON).
    /// </summary>
    public class AppSettings
    {
        public string ApiKey { get; set; }

        public int WebApiPort { get; set; }

        public BackupPeriod BackupPeriod { get; set; }

        public int BackupRetainDays { get; set; }

        /// <summary>
        /// Both lists start empty, so enumerating them needs no null check unless null is assigned.
        /// </summary>
        public List<ThreadInputParameters> InputThreads { get; set; } = new List<ThreadInputParameters>();

        public List<ThreadOutputParameters> OutputThreads { get; set; } = new List<ThreadOutputParameters>();
    }
}
