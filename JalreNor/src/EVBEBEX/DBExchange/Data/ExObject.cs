/*
 * Holds one object's descriptive fields as strings, with every string starting empty and Id at -1.
 */
using System;

namespace EVBEBEX.DBExchange.Data
{
    public class ExObject
    {
        public int Id { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string City { get; set; }

        public string Region { get; set; }

        public string Adds { get; set; }

        public string Number { get; set; }

        /// <summary>
        /// Parses Number as an int and falls back to 0 when it is empty, null or not an integer, so
        /// "12" gives 12 while "12a" gives 0.
        /// </summary>
        public int GetNumberInt()
        {
            if (!Int32.TryParse(Number, out int value))
                return 0;

            return value;
        }

        public ExObject()
        {
            Id = -1;

            Type = String.Empty;

            Name = String.Empty;

            City = String.Empty;

            Region = String.Empty;

            Adds = String.Empty;

            Number = String.Empty;
        }
    }
}
