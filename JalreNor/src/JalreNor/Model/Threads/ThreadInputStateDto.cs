using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalreNor.Model.Threads
{
    /// <summary>
    /// The thread input DTO
    /// </summary>
    public class ThreadInputStateDto
    {
        /// <summary>
        /// Serialized as "id", because the formatter uses camel-case names.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Thread name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Thread port
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Current thread status
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ThreadInputStatus Status { get; set; }

        /// <summary>
        /// Sessions count
        /// </summary>
        public int Sessions { get; set; }
    }
}
