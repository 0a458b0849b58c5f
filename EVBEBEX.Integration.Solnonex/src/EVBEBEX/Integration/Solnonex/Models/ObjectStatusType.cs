/*
 * Names five object statuses, implicitly numbered 0 to 4 in declaration order.
 */
namespace EVBEBEX.Integration.Solnonex.Models
{
  public enum ObjectStatusType
  {
    /// <summary>
    /// As value 0, this is what an unset ObjectStatusType defaults to.
    /// </summary>
    NotServiced,
    Serviced,
    Service,
    Disabled,
    Control
  }
}
