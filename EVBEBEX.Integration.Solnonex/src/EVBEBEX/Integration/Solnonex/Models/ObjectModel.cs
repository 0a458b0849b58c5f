/*
 * Converts one object record, read from JSON through the Newtonsoft property names, into the
 * integration models. MapModel builds the object itself, and MapModelParts, MapModelZone and
 * MapModelUsers each build a flat collection tagged with the object's Index so each item can be
 * linked back to it. Sections come from the areas list, and zones are nested inside those
 * sections. Users come from a second JSON document stored as a string in the responsive field. The
 * three collection mappers return an empty array rather than null when there is nothing to map,
 * and they drop items whose own mapping returns null.
 */
using System.Collections.Generic;
using System.Linq;

using EVBEBEX.Integration.Models;

using Newtonsoft.Json;

namespace EVBEBEX.Integration.Solnonex.Models
{
    /// <summary>
    /// Модель объекта
    /// </summary>
    public class ObjectModel
    {
        /// <summary>
        /// Id объекта
        /// </summary>
        [JsonProperty("id")]
        public int Index { get; set; }
        /// <summary>
        /// Номер объекта
        /// </summary>
        [JsonProperty("extId")]
        public int Number { get; set; }
        /// <summary>
        /// Имя
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Регион
        /// </summary>
        [JsonProperty("region")]
        public string Region { get; set; }
        /// <summary>
        /// Город
        /// </summary>
        [JsonProperty("city")]
        public string City { get; set; }
        /// <summary>
        /// Адрес
        /// </summary>
        [JsonProperty("addressShort")]
        public string Adds { get; set; }
        /// <summary>
        /// Телефон
        /// </summary>
        [JsonProperty("ownersPhone1")]
        public string Phone { get; set; }
        /// <summary>
        /// Список секций
        /// </summary>
        [JsonProperty("areas")]
        public List<PartModel> Parts { get; set; }
        /// <summary>
        /// Json пользователей объекта
        /// </summary>
        [JsonProperty("responsive")]
        public string JsonOfUsers { get; set; }
        /// <summary>
        /// Состояние объекта
        /// </summary>
        [JsonProperty("objStatus")]
        public int Status { get; set; }

        /// <summary>
        /// Маппинг объекта в модель интеграции
        /// </summary>
        public IntegrationObject MapModel()
        {
            try
            {
                // An object is accepted only with a non-blank name and a positive number;
                // otherwise, or if building the model throws, control falls through to null.
                if (!string.IsNullOrWhiteSpace(Name) && Number > 0)
                {
                    // Number is stored as its decimal string, so 42 becomes "42". Status is not
                    // copied, and sections, zones and users come only from the separate mappers.
                    return new IntegrationObject
                    {
                        Id = Index,
                        Number = $"{Number}",
                        Name = Name,
                        City = City,
                        Adds = Adds,
                        Region = Region,
                        Phone = Phone,
                    };
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Маппинг списка секций объекта в модель интеграции
        /// </summary>
        public IEnumerable<IntegrationPart> MapModelParts()
        {
            if (Parts != null && Parts.Count > 0)
            {
                // The capacity is Parts.Count because each section produces at most one model.
                var parts = new List<IntegrationPart>(Parts.Count);
                foreach (var section in Parts)
                {
                    // The object's Index is passed so each section refers back to its owner;
                    // sections whose mapping returns null are skipped.
                    var model = section.MapModel(Index);
                    if (model != null)
                        parts.Add(model);
                }
                return parts;
            }
            return new IntegrationPart[0];
        }

        /// <summary>
        /// Маппинг списка шлейфов объекта в модель интеграции
        /// </summary>
        public IEnumerable<IntegrationZone> MapModelZone()
        {
            if (Parts != null && Parts.Count > 0)
            {
                // No capacity is set because the total zone count across sections is not known in
                // advance.
                var lines = new List<IntegrationZone>();
                foreach (var part in Parts)
                {
                    if (part.Zones != null && part.Zones.Count > 0)
                    {
                        foreach (var zone in part.Zones)
                        {
                            // Each zone receives the object Index plus its section's Index and
                            // Number; for example, three sections with two zones each flatten into
                            // one list of up to six zones.
                            var model = zone.MapModel(Index, part.Index, part.Number);
                            if (model != null)
                                lines.Add(model);
                        }
                    }
                }
                return lines;
            }
            return new IntegrationZone[0];
        }

        /// <summary>
        /// Маппинг пользователей объекта в модель интеграции
        /// </summary>
        public IEnumerable<IntegrationUser> MapModelUsers()
        {
            if (!string.IsNullOrWhiteSpace(JsonOfUsers))
            {
                try
                {
                    // The users list arrives as a JSON string inside the object's JSON, so it is
                    // parsed a second time here; malformed text reaches the catch and yields an
                    // empty array.
                    var raw = JsonConvert.DeserializeObject<UserListResponse>(JsonOfUsers);

                    if (raw.acars != null && raw.acars.Count > 0)
                    {
                        // ToArray runs the deferred Select inside the try, so exceptions from user
                        // mapping are caught here instead of escaping to the caller during later
                        // enumeration.
                        return raw.acars
                            .Select(u => u.MapModel(Index))
                            .Where(u => u != null)
                            .ToArray();
                    }
                }
                catch
                {
                    return new IntegrationUser[0];
                }
            }
            return new IntegrationUser[0];
        }
    }
}
