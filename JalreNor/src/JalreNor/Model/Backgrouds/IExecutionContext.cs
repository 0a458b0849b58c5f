using System;
using System.Collections.Generic;

namespace JalreNor.Model.Backgrouds
{
    /// <summary>
    /// State the scheduler keeps for one job type between its runs.
    /// </summary>
    public interface IExecutionContext
    {
        Dictionary<string, object> Data { get; }

        bool IsInProgress { get; }

        DateTime? LastExecutionDateTimeUtc { get; }

        DateTime? NextExecutionDateTimeUtc { get; }

        bool IsFirstLaunch { get; }
    }
}
