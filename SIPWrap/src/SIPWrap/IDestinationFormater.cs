namespace SIPWrap
{
    /// <summary>
    /// Форматер, который контролирует для внутреннего кастомного формата в направление
    /// пира
    /// </summary>
    public interface IDestinationFormater
    {
        /// <summary>
        /// Даем данный идентификатор, сгенерить адрес назначения, который будет понятен
        /// для isp sip.
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        CallerIdentifier FromSip(string destination);


        /// <summary>
        /// Мы набираем телефон, в параметр кладем телефон
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        CallerIdentifier FromPhone(string phone);
    }
}
