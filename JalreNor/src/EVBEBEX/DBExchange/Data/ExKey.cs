/*
 * Holds one key record tied to an object through ObjectID and ObjectNumber; the constructor sets
 * both ids to -1, the other strings to empty and Number from a resource.
 */
using System;

namespace EVBEBEX.DBExchange.Data
{
    public class ExKey
    {
        public int Id { get; set; }

        public int ObjectID { get; set; }

        public string ObjectNumber { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public ExKey()
        {
            Id = -1;

            ObjectID = -1;

            ObjectNumber = String.Empty;

            Number = GlobalResource._;

            Name = String.Empty;
        }
    }
}
