namespace EVBEBEX.AndromedaNetSdk.Models
{
  /// <summary>
  /// Объект - раздел расчетов клиента.
  /// </summary>
  public class PartObject
  {
    /// <summary>
    /// Конструктор экземпляра.
    /// </summary>
    public PartObject()
    {
      // Id, PartDesc and PartEquip start empty, never null, until set; PartNumber and ObjectNumber
      // stay null when no number is known.
      Id = string.Empty;
      PartDesc = string.Empty;
      // PartEquip is kept as one formatted string; the example given in the property comment shows
      // controller and sensor types separated by a semicolon.
      PartEquip = string.Empty;
    }

    /// <summary>
    /// Уникальный идентификатор раздела расчетов клиента. 
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Номер раздела.
    /// </summary>
    public int? PartNumber { get; set; }

    /// <summary>
    /// Номер объекта: 
    /// [0..999999] – родительский объект; 
    /// [1 000 000..9 999 999] – сателлит. 
    /// </summary>
    public int? ObjectNumber { get; set; }

    /// <summary>
    /// Адрес обьекта.
    /// </summary>
    public string PartDesc { get; set; }

    /// <summary>
    /// Состав оборудования: 
    ///      Формат: (SN:C;D)/Фикс. частот/Назначенный радиоканал 
    ///      C - тип контроллера, 
    ///      D - тип основного датчика. 
    ///      base: SSSS1-01-GT3;DC330N6
    /// </summary>
    public string PartEquip { get; set; }
  }
}
