namespace EVBEBEX.AndromedaNetSdk.Models
{
  /// <summary>
  /// Объект клиента.
  /// </summary>
  public class CustomerObject
  {
    /// <summary>
    /// Конструктор экземпляра.
    /// </summary>
    public CustomerObject()
    {
      // Id and the two name fields start as empty strings rather than null, so callers can compare
      // or format them without a null check. The phone, address and PIN fields are not initialized
      // and stay null until set.
      Id = string.Empty;
      // The nullable numbers and flags keep null as a meaning of their own (for example, no
      // licence or no request made), so an empty string here should not be read as the same kind
      // of marker.
      ObjCustName = string.Empty;
      ObjCustTitle = string.Empty;
    }

    /// <summary>
    /// Уникальный идентификатор объекта. 
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Номер объекта по договору с КПН.
    /// </summary>
    public int? OrderNumber { get; set; }

    /// <summary>
    /// Учетный номер клиента по данному объекту.
    /// </summary>
    public int? UserNumber { get; set; }

    /// <summary>
    /// Имя плательщика.
    /// </summary>
    public string ObjCustName { get; set; }

    /// <summary>
    /// Наименование объекта.
    /// </summary>
    public string ObjCustTitle { get; set; }

    /// <summary>
    /// Номер телефона 1.
    /// </summary>
    public string ObjCustPhone1 { get; set; }

    /// <summary>
    /// Номер телефона 2.
    /// </summary>
    public string ObjCustPhone2 { get; set; }

    /// <summary>
    /// Номер телефона 3.
    /// </summary>
    public string ObjCustPhone3 { get; set; }

    /// <summary>
    /// Номер телефона 4.
    /// </summary>
    public string ObjCustPhone4 { get; set; }

    /// <summary>
    /// Номер телефона 5.
    /// </summary>
    public string ObjCustPhone5 { get; set; }

    /// <summary>
    /// Адрес объекта.
    /// </summary>
    public string ObjCustAddress { get; set; }

    /// <summary>
    /// Видимость объекта клиентом (Андромеда-Кабинет клиента).   
    /// false: не видим/ true: видим/ null: объект не вошел в лицензию ЗдравСтатус.
    /// </summary>
    public bool? IsVisibleInCabinet { get; set; }

    /// <summary>
    /// Запрос на передачу кодов переподключения (Fort/Bereg).
    /// false: не видим/ true: видим/ null: запрос не формировался.
    /// </summary>
    public bool? ReclosingRequest { get; set; }

    /// <summary>
    /// Отказ в передаче кодов переподключения (Fort/Bereg). 
    /// false: все хорошо/ true: отказ/ null: отказ не формировался.
    /// </summary>
    public bool? ReclosingFailure { get; set; }

    /// <summary>
    /// ПИН код доступа объекта.
    /// </summary>
    public string PINCode { get; set; }
  }
}
