using System;

namespace EVBEBEX.AndromedaNetSdk.Models
{
  /// <summary>
  /// Параметры для перевода на охрану объекта/раздела на охрану.
  /// </summary>
  public class ObjectDisableParam
  {
    /// <summary>
    /// Конструктор экземпляра.
    /// </summary>
    public ObjectDisableParam()
    {
      // Both flags start false, so a fresh instance asks for event processing to stay on, with no
      // automatic re-enable.
      Disabled = false;
      AutoEnable = false;
      // DateTime.MinValue is only the placeholder until a caller sets it; the Now() default named
      // in the property comment is not applied here. The date matters only when AutoEnable is
      // true.
      AutoEnableDate = DateTime.MinValue;
    }

    /// <summary>
    /// Event.Disabled
    /// Разрешает/запрещает обработку событий объекта полиграфом и производит гашение объекта на недельный тест: 
    ///     true – запрещает, 
    ///     false – разрешает, 
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// Event.AutoEnable 
    /// Автоматическое включение объекта в обработку:
    ///     true – выполнить, 
    ///     false – не выполнять. 
    /// При Event.AutoEnable = True, Event.AutoEnableDate - контролирует дату включения. 
    /// </summary>
    public bool AutoEnable { get; set; }

    /// <summary>
    /// Event.AutoEnableDate, datetime, 
    /// Когда значение даты больше значений, получаемых из сервера, автоматическое включение объекта в обработку срабатывает;
    /// default: Now()
    /// </summary>
    public DateTime AutoEnableDate { get; set; }
  }
}
