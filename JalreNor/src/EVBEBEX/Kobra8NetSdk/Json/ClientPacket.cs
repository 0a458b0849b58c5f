using EVBEBEX.Kobra8NetSdk.Enums;
using Newtonsoft.Json;

namespace EVBEBEX.Kobra8NetSdk.Json
{
    
    public partial class ClientPacket
    {
        /// <summary>
        /// Команда от клиента
        /// </summary>
        public string command { get; set; }
        /// <summary>
        /// Уд подразделения
        /// </summary>
        [JsonProperty("pud")]
        public string ServerPud { get; set; }
        /// <summary>
        /// Данные запроса
        /// </summary>
        public object query { get; set; }
        
        /// <summary>
        /// Типовой конструктор, пустой
        /// </summary>
        public ClientPacket()
        {
            // Only SetDefaults fills the properties here, so command and query keep whatever it
            // leaves.
            SetDefaults();
        }
        
        
        /// <summary>
        /// типовой конструктор
        /// </summary>
        public ClientPacket(PacketCommands type_command, string server_pud, object client_query)
        {
            // Defaults are applied first and the arguments after them, so the caller's command,
            // pud and query always win.
            SetDefaults();
            command = type_command.ToString();
            ServerPud = server_pud;
            query = client_query;
        }
    }
}
