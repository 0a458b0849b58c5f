/*
 * Declares storage for CodeItem records addressed by group index, readable in full, per group, by
 * index, or by group and code together. CopyGroup takes a source group index and a new group
 * index.
 */
using System;
using System.Collections.Generic;
using EVBEBEX.Template.Arguments;

namespace EVBEBEX.Template.Interfaces
{
    public interface IStorageCodes
    {
        event EventHandler<ChangeTemplateArgs<CodeItem>> ChangeCode;
        /// <summary>
        /// The payload is an int rather than a CodeItem, so a change to a whole group is reported
        /// by its group index alone.
        /// </summary>
        event EventHandler<ChangeTemplateArgs<int>> DeleteGroup;

        IEnumerable<CodeItem> GetAll();

        IEnumerable<CodeItem> GetInGroup(int group_index);

        CodeItem Get(int index);

        CodeItem Get(int group_index, string code);

        CodeItem Add(CodeItem value);

        bool CopyGroup(int source_group, int new_group);

        bool Edit(CodeItem value);

        bool Delete(int index);

        bool DeleteInGroup(int group_index);
    }
}
