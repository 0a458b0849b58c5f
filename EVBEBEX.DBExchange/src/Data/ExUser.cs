/*
 * Plain data holder for a user record tied to an object, with a role, a key number, three phone
 * numbers, extra text and a push flag.
 */
namespace EVBEBEX.DBExchange.Data
{
    public class ExUser
    {
        public int Id { get; set; }
        public int ObjectID { get; set; }
        public string ObjectNumber { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
        public string KeyNumber { get; set; }
        public string PhoneMobile { get; set; }
        public string PhoneWork { get; set; }
        public string PhoneHome { get; set; }
        public string Adds { get; set; }
        public bool Push { get; set; }

        /// <summary>
        /// Numbers start at -1 and strings at empty, so a fresh instance has no null text, while
        /// Push keeps the bool default of false.
        /// </summary>
        public ExUser()
        {
            Id = -1;
            ObjectID = -1;
            ObjectNumber = string.Empty;
            Name = string.Empty;
            Role = string.Empty;
            KeyNumber = string.Empty;
            PhoneMobile = string.Empty;
            PhoneWork = string.Empty;
            PhoneHome = string.Empty;
            Adds = string.Empty;
        }
    }
}
