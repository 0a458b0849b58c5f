using System.Collections.Generic;
using System.Threading.Tasks;


namespace SIPWrap
{
    /// <summary>
    /// Представляет клиент протокола sip, регистрации в bvoip 
    /// </summary>
    public interface ISipClient : System.IDisposable
    {
        /// <summary>
        /// Доступ к настройкам клиента
        /// </summary>
        SipClientOptions Options { get; }

        /// <summary>
        /// Отражает состояние текущего клиента
        /// </summary>        
        SipStateType State { get; }

        
        /// <summary>
        /// Линии, так как у нас логически лини не зависят друг от друга, то
        /// состояние рассчитывается есть данн все линии в одном статусе     
        /// </summary>
        ICollection<LineContext> Lines { get; }

        /// <summary>
        /// Стартует работу клиента SIP
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        Task Start(SipClientOptions options);

        /// <summary>
        /// Делает выход из учетной записи
        /// </summary>
        /// <returns></returns>
        Task Stop();


        /// <summary>
        /// Совершить вызов
        /// </summary>
        /// <param name="identifier"></param>        
        /// <param name="data">Передаваемые данные</param>
        void Call(CallerIdentifier identifier, IDictionary<string,object> data = null);

        /// <summary>
        /// Принять входящий вызов
        /// </summary>
        /// <param name="lineId"></param>
        void Answer(int lineId);

     
        /// <summary>
        /// Отключить звонок
        /// </summary>
        /// <param name="lineId"></param>
        void Handup(int lineId);

        /// <summary>
        /// Трансфер звонка
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="lineId"></param>
        void Transfer(string destination, int lineId);

        /// <summary>
        /// Проверить, что номер обслуживается провайдером
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        bool IsPhoneServed(string phone);

        /// <summary>
        /// Начать воспроизведение файла
        /// </summary>
        /// <param name="sound">Файл для воспроизведения (wav 16000)</param>
        void PlayStart(SoundMetadata sound, int lineId);

        /// <summary>
        /// Остановить воспроизведение файла
        /// </summary>
        void PlayStop(int lineId);
    }
}
