/*
 * Declares storage for CodeCatch records, addressed either by a single index or by a group index
 * together with a code string; mutating calls return bool.
 */
using System;
using System.Collections.Generic;

namespace EVBEBEX.Template.Interfaces
{
    public interface IStorageCatches
    {
        IEnumerable<CodeCatch> Get();

        CodeCatch Get(int index);

        CodeCatch Get(int group_index, string code);

        CodeCatch Add(CodeCatch value);

        bool Edit(CodeCatch value);

        bool DeleteAll();

        bool Delete(int index);

        bool Delete(int index_group, String code);

        bool DeleteInGroup(int group_index);
    }
}
