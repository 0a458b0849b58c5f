/*
 * Plain settings for one output thread: its id, whether it is enabled, target server, port and
 * name.
 */
namespace JalreNor.Model.Threads
{ /// <summary>
  /// Thread output parameters
  /// </summary>
    public class ThreadOutputParameters
    {
        public int Id { get; set; }

        public bool Enabled { get; set; }

        public string Server { get; set; }

        public int Port { get; set; }

        public string Name { get; set; }
    }
}
