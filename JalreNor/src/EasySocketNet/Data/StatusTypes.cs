namespace EasySocketNet.Data
{
    /// <summary>
    /// 客戶端狀態
    /// </summary>
    public enum ClientStatusType
    {
        Disconnected,
        Connection,
        Connected,
        Disconnection
    }

    /// <summary>
    /// 伺服器狀態
    /// </summary>
    public enum ServerStatusType
    {
        /// <summary>
        /// None is both the state before Start and the state after Stop.
        /// </summary>
        None,
        Listening,
        /// <summary>
        /// Set when bind or listen fails; Start refuses to run again until Stop resets it.
        /// </summary>
        PortError
    }
}
