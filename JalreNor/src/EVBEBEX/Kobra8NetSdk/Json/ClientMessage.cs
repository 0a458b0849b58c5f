using EVBEBEX.Kobra8NetSdk.Enums;
using Newtonsoft.Json;

namespace EVBEBEX.Kobra8NetSdk.Json
{
    
    public partial class ClientMessage
    {
        /// <summary>
        /// Команда
        /// </summary>
        public string command { get; set; }
        /// <summary>
        /// ПУД клиента (state password)
        /// </summary>
        [JsonProperty("pud")]
        public string ServerPud { get; set; }
        /// <summary>
        /// Номер
        /// </summary>
        public string number { get; set; }
        
        /// <summary>
        /// Описание
        /// </summary>
        public string desc { get; set; }
        /// <summary>
        /// Для команды s_ftpserver -режим соединения (всегда должно быть равным "")
        /// </summary>
        public string user { get; set; }

        /// <summary>
        /// типовое сообщение
        /// </summary>
        public ClientMessage()
        {
            // The message defaults to s_writesystem; SetDefaults runs afterwards and can replace
            // it.
            command = PacketCommands.s_writesystem.ToString();
            SetDefaults();
        }
        
        /// <summary>
        /// сообщение с пудом
        /// </summary>
        /// <param name="pud_hash"></param>
        public ClientMessage(string pud_hash)
        {
            command = PacketCommands.s_writesystem.ToString();
            SetDefaults();
            // The pud is assigned last so that SetDefaults cannot replace the value passed in.
            ServerPud = pud_hash;
        }
    }
}
