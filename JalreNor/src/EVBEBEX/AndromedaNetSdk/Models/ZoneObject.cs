/*
 * Plain settable record with no logic, where a nullable ZoneNumber keeps a missing number null
 * rather than 0.
 */
namespace EVBEBEX.AndromedaNetSdk.Models
{
    public class ZoneObject
    {
        public string Id { get; set; }
        public int? ZoneNumber { get; set; }
        public string ZoneDesc { get; set; }
        public string ZoneEquip { get; set; }

        public ZoneObject() { }
    }
}
