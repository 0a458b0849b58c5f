namespace EVBEBEX.AndromedaNetSdk.Models
{
  /// <summary>
  /// Ответ на запуск тестового сигнала тревоги.
  /// </summary>
  public class CheckPanicStartResult
  {
    /// <summary>
    /// Конструктор экземпляра.
    /// </summary>
    public CheckPanicStartResult()
    {
      // Status starts at 200, so an instance nobody fills reads as a success; a caller that builds
      // one by hand to report a failure has to set the code itself.
      Status = 200;
    }

    /// <summary>
    /// Статус ответа.
    /// 200 - обработано успешно.
    /// 400 - ошибка синтаксиса запроса.
    /// 403 - клиент не зарегистрирован в БД, или нет лицензии.
    /// 404 - объект в базе данных охранного предприятия не найден.
    /// 409 - отсутствует основание для проведения тестового сигнала тревоги.
    /// 429 - запросы слишком часты.
    /// </summary>
    public int Status { get; set; }

    /// <summary>
    /// Описание статуса.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// ID запуска.
    /// </summary>
    public string CheckPanicId { get; set; }
  }
}
