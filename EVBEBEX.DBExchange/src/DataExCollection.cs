/*
 * Groups five flat lists of exchange records by the object they belong to. BuildDataList makes one
 * DataExCollectionItem per entry of ListObject and gathers the sections, zones, keys and users
 * that match it. TryGetFirst does the same grouping for the first object only and reports failure
 * instead of throwing. Both read the same public lists, which callers fill before either is
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using EVBEBEX.DBExchange.Data;

namespace EVBEBEX.DBExchange
{
    public class DataExCollection
    {
        public List<ExObject> ListObject { get; set; }
        public List<ExSection> ListSection { get; set; }
        public List<ExZone> ListZone { get; set; }
        public List<ExKey> ListKey { get; set; }
        public List<ExUser> ListUser { get; set; }

        /// <summary>
        /// All five lists start empty, so on a fresh instance BuildDataList returns an empty list
        /// and TryGetFirst returns false.
        /// </summary>
        public DataExCollection()
        {
            ListObject = new List<ExObject>();
            ListSection = new List<ExSection>();
            ListZone = new List<ExZone>();
            ListKey = new List<ExKey>();
            ListUser = new List<ExUser>();
        }

        /// <summary>
        /// One item per entry of ListObject, in list order, so duplicate objects give duplicate
        /// items. Each loop runs over an array copy of its list, not the live list.
        /// </summary>
        public List<DataExCollectionItem> BuildDataList()
        {
            var result = new List<DataExCollectionItem>();

            foreach (var obj in ListObject.ToArray())
            {
                var item = new DataExCollectionItem
                {
                    MainObject = obj
                };

                foreach (var section in ListSection.ToArray())
                {
                    // A record matches if either its ObjectID equals the object's Id or its
                    // ObjectNumber equals its Number. One record can therefore land under two
                    // objects: a section with ObjectID 5 and ObjectNumber 12 goes under the object
                    // with Id 5 and also under another object whose Number is 12.
                    if (section.ObjectID == obj.Id || section.ObjectNumber.Equals(obj.Number))
                    {
                        item.ListSection.Add(section);
                    }

                }

                foreach (var zone in ListZone.ToArray())
                {
                    if (zone.ObjectID == obj.Id || zone.ObjectNumber.Equals(obj.Number))
                    {
                        item.ListZone.Add(zone);
                    }
                }
                
                foreach (var key in ListKey.ToArray())
                {
                    if (key.ObjectID == obj.Id || key.ObjectNumber.Equals(obj.Number))
                    {
                        item.ListKey.Add(key);
                    }
                }
                
                foreach (var user in ListUser.ToArray())
                {
                    if (user.ObjectID == obj.Id || user.ObjectNumber.Equals(obj.Number))
                    {
                        item.ListUser.Add(user);
                    }
                }

                result.Add(item);

            }
            
            return result;
        }

        /// <summary>
        /// Builds only ListObject[0], with the same matching rule as BuildDataList.
        /// </summary>
        public bool TryGetFirst(out DataExCollectionItem item)
        {
            if (ListObject.Count > 0)
            {
                // Any exception thrown while matching is swallowed, and control falls through to
                // the false result below.
                try
                {
                    DataExCollectionItem result = null;
                    var obj = ListObject[0];

                    result = new DataExCollectionItem
                    {
                        MainObject = obj
                    };

                    var lsec = ListSection.ToArray();
                    foreach (var section in lsec)
                    {
                        if (section.ObjectID == obj.Id || section.ObjectNumber.Equals(obj.Number))
                        {
                            result.ListSection.Add(section);
                        }

                    }
                    
                    var lzones = ListZone.ToArray();
                    foreach (var zone in lzones)
                    {
                        if (zone.ObjectID == obj.Id || zone.ObjectNumber.Equals(obj.Number))
                        {
                            result.ListZone.Add(zone);
                        }
                    }

                    var lkeys = ListKey.ToArray();
                    foreach (var key in lkeys)
                    {
                        if (key.ObjectID == obj.Id || key.ObjectNumber.Equals(obj.Number))
                        {
                            result.ListKey.Add(key);
                        }
                    }

                    var lusers = ListUser.ToArray();
                    foreach (var user in lusers)
                    {
                        if (user.ObjectID == obj.Id || user.ObjectNumber.Equals(obj.Number))
                        {
                            result.ListUser.Add(user);
                        }
                    }

                    item = result;
                    return true;

                }
                catch
                {

                }
            }

            // Reached when ListObject is empty or grouping threw; item is then null.
            item = null;
            return false;
        }

    }
}
