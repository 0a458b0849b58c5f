/*
 * Regroups exchange records kept in five flat lists (objects, sections, zones, keys, users) into
 * one bundle per object. A section, zone, key or user joins an object's bundle when its ObjectID
 * equals the object's Id or its ObjectNumber equals the object's Number. BuildDataList does this
 * for every object, and TryGetFirst does it only for the first one. The list properties can be
 * replaced at any time, so whatever they hold when a build method runs is what gets matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVBEBEX.DBExchange
{
    public class DataExCollection
    {
        private List<EVBEBEX.DBExchange.Data.ExObject> _listObject;
        private List<EVBEBEX.DBExchange.Data.ExSection> _listSection;
        private List<EVBEBEX.DBExchange.Data.ExZone> _listZone;
        private List<EVBEBEX.DBExchange.Data.ExKey> _listKey;
        private List<EVBEBEX.DBExchange.Data.ExUser> _listUser;

        public List<EVBEBEX.DBExchange.Data.ExObject> ListObject { get => _listObject; set => _listObject = value; }
        public List<EVBEBEX.DBExchange.Data.ExSection> ListSection { get => _listSection; set => _listSection = value; }
        public List<EVBEBEX.DBExchange.Data.ExZone> ListZone { get => _listZone; set => _listZone = value; }
        public List<EVBEBEX.DBExchange.Data.ExKey> ListKey { get => _listKey; set => _listKey = value; }
        public List<EVBEBEX.DBExchange.Data.ExUser> ListUser { get => _listUser; set => _listUser = value; }

        /// <summary>
        /// Starting all five lists empty lets both build methods run without null checks, unless a
        /// setter later assigns null.
        /// </summary>
        public DataExCollection()
        {
            _listUser = new List<Data.ExUser>();
            _listZone = new List<Data.ExZone>();
            _listSection = new List<Data.ExSection>();
            _listKey = new List<Data.ExKey>();
            _listObject = new List<Data.ExObject>();
        }

        /// <summary>
        /// Returns one item per object, in ListObject order, and drops records that match no
        /// object. A record can land in several items. With objects A (Id 1, Number "10") and B (Id
        /// 2, Number "20"), a zone with ObjectID 2 and ObjectNumber "10" is added to both A and B.
        /// </summary>
        public List<DataExCollectionItem> BuildDataList()
        {
            List<DataExCollectionItem> ret = new List<DataExCollectionItem>();

            foreach (Data.ExObject obj in ListObject.ToArray())
            {
                DataExCollectionItem item = new DataExCollectionItem
                {
                    MainObject = obj
                };

                // Either test alone is enough, so a record whose ID points elsewhere still joins
                // through a matching number.
                foreach (Data.ExSection section in ListSection.ToArray())
                    if (section.ObjectID == obj.Id || section.ObjectNumber.Equals(obj.Number))
                        item.ListSection.Add(section);

                foreach (Data.ExZone zone in ListZone.ToArray())
                    if (zone.ObjectID == obj.Id || zone.ObjectNumber.Equals(obj.Number))
                        item.ListZone.Add(zone);

                foreach (Data.ExKey Key in ListKey.ToArray())
                    if (Key.ObjectID == obj.Id || Key.ObjectNumber.Equals(obj.Number))
                        item.ListKey.Add(Key);

                foreach (Data.ExUser User in ListUser.ToArray())
                    if (User.ObjectID == obj.Id || User.ObjectNumber.Equals(obj.Number))
                        item.ListUser.Add(User);

                ret.Add(item);
            }

            return ret;
        }

        /// <summary>
        /// An empty ListObject returns false with a null item before any matching takes place.
        /// </summary>
        public bool TryGetFirst(out DataExCollectionItem item)
        {
            if (ListObject.Count <= 0)
            {
                item = null;
                return false;
            }

            try
            {
                DataExCollectionItem ret = new DataExCollectionItem();

                // Only index 0 is bundled, and the remaining objects are ignored.
                Data.ExObject obj = ListObject[0];
                ret.MainObject = obj;

                foreach (Data.ExSection section in ListSection.ToArray())
                    if (section.ObjectID == obj.Id || section.ObjectNumber.Equals(obj.Number))
                        ret.ListSection.Add(section);

                foreach (Data.ExZone zone in ListZone.ToArray())
                    if (zone.ObjectID == obj.Id || zone.ObjectNumber.Equals(obj.Number))
                        ret.ListZone.Add(zone);

                foreach (Data.ExKey Key in ListKey.ToArray())
                    if (Key.ObjectID == obj.Id || Key.ObjectNumber.Equals(obj.Number))
                        ret.ListKey.Add(Key);

                foreach (Data.ExUser User in ListUser.ToArray())
                    if (User.ObjectID == obj.Id || User.ObjectNumber.Equals(obj.Number))
                        ret.ListUser.Add(User);

                item = ret;
                return true;
            }
            catch
            {
                // Any exception thrown during matching also yields false and a null item, so the
                // caller cannot tell a failure from an empty object list.
                item = null;
                return false;
            }
        }
    }
}
