/*
 * Holds one GSM integration record as string properties on a DictonaryBuilder subclass, with a
 * static factory that fills only the phone, number and system code fields.
 */
namespace EVBEBEX.Kobra8NetSdk.DataElements
{
    public class GsmIntegration : DictonaryBuilder
    {
        public string n_abs { get; set; }
        public string ParamData { get; set; }
        public string Checksum { get; set; }
        public string ReceivedTime { get; set; }
        public string Destination { get; set; }
        public string UserName { get; set; }
        public string numtel { get; set; }
        public string number { get; set; }
        public string SystemCode { get; set; }
        public string Imei { get; set; }
        public string numtel2 { get; set; }
        public string imea2 { get; set; }
        public string SystemCode2 { get; set; }
        public string Address { get; set; }
        public string shablun { get; set; }
        public string Operator { get; set; }
        
        /// <summary>
        /// Sets numtel from phone, number from num and SystemCode to the fixed "gsm"; every other
        /// property stays null, so Add("123", "7") yields numtel "123", number "7", SystemCode
        /// "gsm".
        /// </summary>
        public static GsmIntegration Add(string phone, string num)
        {
            return new GsmIntegration 
            { 
                numtel = phone,
                number = num,
                SystemCode = "gsm",
            };
        }
    }
}
