using System.Threading;

namespace SIPWrap
{
    /// <summary>
    /// Обрабтчик событий, по умолчанию логгирует события
    /// </summary>
    public interface ISipClientEventHandler
    {
        /// <summary>
        /// Called with the owning client before any event is raised, so the handler can reach its
        /// lines and options.
        /// </summary>
        void Initialize(ISipClient client);

        /// <summary>
        /// Изменение статуса SIP клиента
        /// </summary>
        /// <param name="status"></param>
        /// <param name="message"></param>
        void OnChangeState(SipStateType status, string message);


        /// <summary>
        /// Имеем входящий вызов
        /// </summary>
        /// <param name="line"></param>
        void OnIncomingCall(LineContext line, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Повдляется исходящий вызов
        /// </summary>
        /// <param name="line"></param>
        void OnOutgoingCall(LineContext line, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Вызов стартовал
        /// </summary>
        /// <param name="line"></param>
        void OnCallStart(LineContext line, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Повесили трубку
        /// </summary>
        /// <param name="line"></param>
        /// <param name="destination"></param>
        void OnCallEnd(LineContext line, CallerIdentifier destination, System.Threading.CancellationToken cancellationToken);


        /// <summary>
        /// При парсинге звонка, мы можем встретить сигнал о приеме DTMF
        /// </summary>
        /// <param name="line"></param>
        void OnReceiveTone(LineContext line, System.Threading.CancellationToken cancellationToken);


        /// <summary>
        /// Воспроизведение звука
        /// </summary>
        /// <param name="line"></param>
        void OnPlayStart(LineContext line, SoundMetadata sound, System.Threading.CancellationToken cancellationToken);


        /// <summary>
        /// Raised when playback on a line ends, with the same sound metadata that was passed to the
        /// start event.
        /// </summary>
        void OnPlayStop(LineContext line, SoundMetadata sound, CancellationToken cancellationToken);


        /// <summary>
        /// Raised after a call on the line has been handed to another destination, which is given
        /// as a caller identifier.
        /// </summary>
        void OnCallTransferred(LineContext line, CallerIdentifier destination, CancellationToken cancellationToken);
    }

    
}
