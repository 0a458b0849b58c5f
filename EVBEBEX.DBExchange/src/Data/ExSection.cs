/*
 * Plain data holder for a section record that points to an object by both its ID and its number.
 */
namespace EVBEBEX.DBExchange.Data
{
    public class ExSection
    {
        public int Id { get; set; }
        public int ObjectID { get; set; }
        public string ObjectNumber { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Unset numbers start at -1 and text at empty, so no field is null until it is assigned.
        /// </summary>
        public ExSection()
        {
            Id = -1;
            ObjectID = -1;
            ObjectNumber = string.Empty;
            Number = -1;
            Name = string.Empty;
        }
    }
}
