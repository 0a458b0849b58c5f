using EVBEBEX.Protocols;

namespace JalreNor.Model.Threads
{
    /// <summary>
    /// Thread input parameters: a receiver listening on a TCP port.
    /// </summary>
    public class ThreadInputParameters
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public ProtocolType Protocol { get; set; }

        public int Port { get; set; }
    }
}
