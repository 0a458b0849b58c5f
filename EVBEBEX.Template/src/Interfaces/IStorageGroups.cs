/*
 * Declares storage for CodeGroup records, looked up by integer index or by a guid string, with a
 * ChangeGroup event; Edit and Delete return bool.
 */
using System;
using System.Collections.Generic;
using EVBEBEX.Template.Arguments;

namespace EVBEBEX.Template.Interfaces
{
    public interface IStorageGroups
    {
        event EventHandler<ChangeTemplateArgs<CodeGroup>> ChangeGroup;

        IEnumerable<CodeGroup> Get();

        CodeGroup Get(int index);

        CodeGroup Get(String guid);

        CodeGroup Add(CodeGroup value);

        bool Edit(CodeGroup value);

        bool Delete(int index);
    }
}
