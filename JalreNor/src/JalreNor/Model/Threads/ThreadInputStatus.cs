namespace JalreNor.Model.Threads
{
    public enum ThreadInputStatus
    {
        /// <summary>
        /// Reported whenever the listener is not listening, including before start and after stop.
        /// </summary>
        Stopped,
        Listening
    }
}
