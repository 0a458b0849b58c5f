/*
 * Keeps cached lists of code groups and code items, loaded from the group and code storages, and
 * keeps them in step through the storages' change events, which the constructor subscribes to.
 * Validation, ValidationSms and Export only read these caches, each under that list's lock. Catch,
 * Import and the group-delete handler write through to the catch, group or code storages. The
 * caches gain and lose entries only in the constructor and the event handlers, though Import edits
 * a cached group object in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVBEBEX.Template.Arguments;
using EVBEBEX.Template.Interfaces;
using EVBEBEX.Template.Enums;
using System.Runtime.CompilerServices;

namespace EVBEBEX.Template
{
    public class TemplateEngine
    {
        public IStorageGroups StorageGroups { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        public IStorageCodes StorageCodes { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        public IStorageCatches StorageCatches { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        #region Fields
        /// <summary>
        /// Cache of groups, guarded by lockerGroup; codes is the cache of code items, guarded by
        /// lockerCode.
        /// </summary>
        private List<CodeGroup> groups = new List<CodeGroup>();
        private List<CodeItem> codes = new List<CodeItem>();
        #endregion
        #region LockerObjects
        /// <summary>
        /// Every method takes at most one of these two locks at a time and releases it before
        /// taking the other, so the two are never held together.
        /// </summary>
        private object lockerGroup = new object();
        private object lockerCode = new object();
        #endregion
        #region Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TemplateEngine(IStorageGroups st_groups, IStorageCodes st_codes, IStorageCatches st_cathces)
        {
            StorageGroups = st_groups;
            // Handlers are attached before the lists are loaded at the end of the constructor. An
            // event that arrives in between changes the initial empty lists, and the assignments
            // below then replace those lists.
            StorageGroups.ChangeGroup += StorageGroups_ChangeGroup;
            StorageCodes = st_codes;
            StorageCodes.ChangeCode += StorageCodes_ChangeCode;
            StorageCodes.DeleteGroup += StorageCodes_DeleteGroup;
            StorageCatches = st_cathces;
            groups = StorageGroups.Get().ToList();
            codes = StorageCodes.GetAll().ToList();
        }
        /// <summary>
        /// Removes every cached code whose GroupIndex equals the event's integer and leaves the
        /// group cache unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StorageCodes_DeleteGroup(object sender, ChangeTemplateArgs<int> s)
        {
            lock (lockerCode)
            {
                codes.RemoveAll(o => o.GroupIndex == s.Data);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StorageCodes_ChangeCode(object sender, ChangeTemplateArgs<CodeItem> s)
        {
            // Only Add, Edit and Delete change anything here; any other ChangeType value is
            // ignored. Delete removes by Index and leaves catches in place.
            switch (s.Type)
            {
                case ChangeType.Add:
                    {
                        lock (lockerCode)
                        {
                            codes.Add(s.Data);
                        }
                        // Clears any stored catch for the new item's group and code, so a caught
                        // code that later becomes a real code stops being reported as caught.
                        StorageCatches.Delete(s.Data.GroupIndex, s.Data.Code);
                        break;
                    }
                case ChangeType.Edit:
                    {
                        lock (lockerCode)
                        {
                            var finded = codes.Find(o => o.Index == s.Data.Index);
                            // An edit for an Index that is not cached changes no cached item, but
                            // the matching catch is still deleted.
                            if(finded!=null)
                                finded.Copy(s.Data);
                            StorageCatches.Delete(s.Data.GroupIndex, s.Data.Code);
                        }
                        break;
                    }
                case ChangeType.Delete:
                    {
                        lock (lockerCode)
                        {
                            codes.RemoveAll(o => o.Index == s.Data.Index);
                        }
                        break;
                    }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StorageGroups_ChangeGroup(object sender, ChangeTemplateArgs<CodeGroup> s)
        {
            // Only Add and Delete are handled, so a group Edit event leaves the cache unchanged.
            // Import avoids this by copying into the cached object before calling
            // StorageGroups.Edit.
            switch (s.Type)
            {
                case ChangeType.Add:
                    {
                        lock (lockerGroup)
                        {
                            groups.Add(s.Data);
                        }
                        break;
                    }
                case ChangeType.Delete:
                    {
                        lock (lockerGroup)
                        {
                            groups.RemoveAll(o => o.Index == s.Data.Index);
                        }
                        // Deleting a group cascades to the cached codes of that group and to every
                        // stored catch for that group's index.
                        lock (lockerCode)
                        {
                            codes.RemoveAll(o => o.GroupIndex == s.Data.Index);
                        }
                        StorageCatches.DeleteInGroup(s.Data.Index);
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Returns the cached item whose GroupIndex and Code match, using string.Equals, which is
        /// ordinal and case-sensitive. It returns null when the group is not cached or no code
        /// matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CodeItem Validation(int group_ind, string code)
        {
            CodeGroup finded_group = null;
            lock (lockerGroup)
            {
                finded_group = groups.Find(o => o.Index == group_ind);
            }
            if (finded_group != null)
            {
                lock (lockerCode)
                {
                    // If two items share a group and code, the one earlier in the list wins.
                    return codes.Find(o => (o.GroupIndex == group_ind && o.Code.Equals(code)));
                }
            }
            return null;
        }
        /// <summary>
        /// Returns one tuple per space-separated token: the token and its matching item, or null
        /// when there is no match. An unknown group yields an empty list rather than null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Tuple<string, CodeItem>> ValidationSms(int group_ind, string message)
        {
            List<Tuple<string, CodeItem>> finded = new List<Tuple<string, CodeItem>>();
            CodeGroup currentGroup = null;
            lock (lockerGroup)
            {
                currentGroup = groups.Find(o => o.Index == group_ind);
            }
            if (currentGroup != null)
            {
                // Every '+' is removed before splitting on single spaces. For example, "+12 34"
                // becomes "12 34", giving the tokens "12" and "34". Two spaces in a row produce an
                // empty token.
                var split = message.Replace("+", "").Split(' ');
                lock (lockerCode)
                {
                    foreach (string code in split)
                    {
                        // The lookup uses the trimmed token, while the tuple below keeps the
                        // untrimmed one.
                        CodeItem item = codes.Find(o => (o.GroupIndex == group_ind && o.Code.Equals(code.Trim())));
                        finded.Add(new Tuple<string, CodeItem>(code, item));
                    }
                }
            }
            return finded;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Catch(CodeCatch value)
        {
            CodeGroup finded_group = null;
            lock (lockerGroup)
            {
                finded_group = groups.Find(o => o.Index == value.GroupIndex);
            }
            // A catch is stored only for a cached group and only when none exists yet for that
            // group and code, so repeated catches of one code add nothing.
            if (finded_group != null && StorageCatches.Get(value.GroupIndex, value.Code)==null)
                StorageCatches.Add(value);
        }

        /// <summary>
        /// Returns false for a null container or group. User templates are matched to cached groups
        /// by Name; all other templates are matched by GUID, with the version deciding what
        /// happens.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Import(TemplateContainer container)
        {
            if (container != null && container.Group != null)
            {
                if (container.IsUserTemplate())
                {
                    CodeGroup finded = null;
                    lock (lockerGroup)
                    {
                        finded = groups.Find(o => o.Name.Equals(container.Group.Name));
                    }
                    // A user template whose group name already exists is rejected without touching
                    // storage.
                    if (finded != null)
                        return false;
                    finded = StorageGroups.Add(container.Group);
                    // A null result from StorageGroups.Add means no group was created, so no codes
                    // are added.
                    if (finded == null)
                        return false;
                    //добавляем в codes
                    SearchAndReplaceGroup(finded.Index, container.Codes);
                    return true;
                }
                else
                {
                    CodeGroup g = null;
                    lock (lockerGroup)
                    {
                        g = groups.Find(o => o.GUID.Equals(container.Group.GUID));
                    }
                    // A higher version replaces the cached group; an equal or lower one changes
                    // nothing.
                    if (g != null && container.Group.Version > g.Version)
                    {
                        //редактируем groups
                        g.Copy(container.Group);
                        // The update keeps the existing Index. The edited group is saved, the
                        // group's stored codes are deleted, and the container's codes are then
                        // added under that same Index.
                        StorageGroups.Edit(g);
                        //удаляем codes по Index codes
                        StorageCodes.DeleteInGroup(g.Index);
                        //добавляем в codes
                        SearchAndReplaceGroup(g.Index, container.Codes);
                        return true;
                    }
                    if (g != null)
                        return false;
                    // No cached group has this GUID, so the template is added as a new group.
                    g = StorageGroups.Add(container.Group);
                    if (g == null)
                        return false;
                    //добавляем в codes
                    SearchAndReplaceGroup(g.Index, container.Codes);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sets GroupIndex on each item in the caller's list before storing it, so the container's
        /// own CodeItem objects are changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchAndReplaceGroup(int group_index, List<CodeItem> items)
        {
            foreach (CodeItem i in items)
            {
                i.GroupIndex = group_index;
                StorageCodes.Add(i);
            }
        }

        /// <summary>
        /// Returns the cached group object together with a new list from FindAll that holds the
        /// cached code items themselves, or null when the group is not cached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TemplateContainer Export(int group_index)
        {
            CodeGroup finded_group = null;
            lock (lockerGroup)
            {
                finded_group = groups.Find(o => o.Index == group_index);
            }
            if (finded_group != null)
            {
                List<CodeItem> finded_codes = new List<CodeItem>();
                lock (lockerCode)
                {
                    finded_codes = codes.FindAll(o => o.GroupIndex == group_index);
                }
                return new TemplateContainer(finded_group, finded_codes);
            }
            return null;
        }
    }
}
