/*
 * Plain data holder for a zone record that points to an object and a section, where, unlike in
 * ExSection, its own Number is a string.
 */
namespace EVBEBEX.DBExchange.Data
{
    public class ExZone
    {
        public int Id { get; set; }
        public int ObjectID { get; set; }
        public string ObjectNumber { get; set; }
        public string SectionNumber { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Integer IDs default to -1 and all text to empty.
        /// </summary>
        public ExZone()
        {
            Id = -1;
            ObjectID = -1;
            ObjectNumber = string.Empty;
            SectionNumber = string.Empty;
            Number = string.Empty;
            Name = string.Empty;
        }
    }
}
