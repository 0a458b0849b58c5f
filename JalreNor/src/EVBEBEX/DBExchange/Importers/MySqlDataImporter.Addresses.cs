/*
 * Builds one-line, comma-separated address strings from separate address parts, leaving out any
 * part that is null, empty or whitespace. Each helper appends every present part followed by ", ",
 * then trims commas and spaces from both ends. The result has no trailing separator, and all-blank
 * input gives an empty string.
 */
using System;
using System.Text;

namespace EVBEBEX.DBExchange.Importers
{
    public partial class MySqlDataImporter  
    {
        private string GetFullAddress(string street, string building, string block, string flat, string index)
        {
            StringBuilder _adress = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(street))
            {
                _adress.Append($"{street}, ");
            }
            // Building and block are joined by a space when both are present; otherwise whichever
            // one exists is used alone. For example, building "12" with block "A" appends "12 A,
            // ".
            if (!string.IsNullOrWhiteSpace(building) && !string.IsNullOrWhiteSpace(block))
            {
                _adress.Append($"{building} {block}, ");
            }
            else if (!string.IsNullOrWhiteSpace(building))
            {
                _adress.Append($"{building}, ");
            }
            else if (!string.IsNullOrWhiteSpace(block))
            {
                _adress.Append($"{block}, ");
            }
            if (!string.IsNullOrWhiteSpace(flat))
            {
                _adress.Append($"{flat}, ");
            }
            if (!string.IsNullOrWhiteSpace(index))
            {
                _adress.Append($"{index}, ");
            }
            // Trimming removes the last ", " (street "Main", flat "5" gives "Main, 5, " and then
            // "Main, 5"). It also strips commas or spaces at the outer edges of the first and last
            // parts themselves.
            return _adress.ToString().Trim(',', ' ');
        }

        /// <summary>
        /// Same joining rule as GetFullAddress, but city comes first and there is no block part.
        /// </summary>
        private string GetUserAddress(string city, string street, string building, string flat, string index)
        {
            StringBuilder _adress = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(city))
            {
                _adress.Append($"{city}, ");
            }
            if (!string.IsNullOrWhiteSpace(street))
            {
                _adress.Append($"{street}, ");
            }
            if (!string.IsNullOrWhiteSpace(building))
            {
                _adress.Append($"{building}, ");
            }
            if (!string.IsNullOrWhiteSpace(flat))
            {
                _adress.Append($"{flat}, ");
            }
            if (!string.IsNullOrWhiteSpace(index))
            {
                _adress.Append($"{index}, ");
            }
            return _adress.ToString().Trim(',', ' ');
        }
    }
}
