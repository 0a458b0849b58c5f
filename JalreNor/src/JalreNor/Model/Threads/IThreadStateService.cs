using System.Collections.Generic;

namespace JalreNor.Model.Threads
{
    /// <summary>
    /// States of the input and output threads, for the Web API.
    /// </summary>
    public interface IThreadStateService
    {
        IEnumerable<ThreadInputStateDto> GetInputStates();

        IEnumerable<ThreadOutputStateDto> GetOutputStates();
    }
}
