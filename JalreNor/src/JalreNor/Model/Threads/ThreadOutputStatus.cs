namespace JalreNor.Model.Threads
{
    public enum ThreadOutputStatus
    {
        /// <summary>
        /// Reported for any client that is not connected, including disabled outputs that never
        /// connect.
        /// </summary>
        Disconnected,
        Connected
    }
}
