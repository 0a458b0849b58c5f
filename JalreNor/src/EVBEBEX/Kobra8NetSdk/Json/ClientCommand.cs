using EVBEBEX.Kobra8NetSdk.Enums;
using Newtonsoft.Json;

namespace EVBEBEX.Kobra8NetSdk.Json
{
    
    public partial class ClientCommand
    {
        /// <summary>
        /// Команда
        /// </summary>
        public string command { get; set; }
        /// <summary>
        /// ПУД клиента
        /// </summary>
        [JsonProperty("pud")]
        public string ServerPud { get; set; }
        /// <summary>
        /// Номер клиента
        /// </summary>
        public string number { get; set; }
        /// <summary>
        /// Время, формата utc
        /// </summary>
        public string time { get; set; }
        /// <summary>
        /// Владелец
        /// </summary>
        public string who { get; set; }
        /// <summary>
        /// Активная причина
        /// </summary>
        public string cause { get; set; }
        /// <summary>
        /// Тип оператора
        /// </summary>
        public string typeo { get; set; }
        /// <summary>
        /// Тип пользователя
        /// </summary>
        public string user { get; set; }
        
        // Типовой конструктор
        /// <summary>
        /// типовой конструктор
        /// </summary>
        public ClientCommand()
        {
            // The parameterless packet defaults to d_setobsl with the program operator type;
            // SetDefaults runs after these two assignments, so whatever it sets can replace them.
            command = PacketCommands.d_setobsl.ToString();
            typeo = StaticDefaults.OperTypeProgram;
            SetDefaults();
        }
        
        /// <summary>
        /// типовой конструктор с отправкой пуд
        /// </summary>
        /// <param name="server_pud"></param>
        public ClientCommand(string server_pud)
        {
            // The same defaults as the parameterless constructor are applied first.
            command = PacketCommands.d_setobsl.ToString();
            typeo = StaticDefaults.OperTypeProgram;
            SetDefaults();
            // The pud is assigned after SetDefaults, so the caller's value is kept even if
            // SetDefaults also sets ServerPud.
            ServerPud = server_pud;
        }
    }
}
