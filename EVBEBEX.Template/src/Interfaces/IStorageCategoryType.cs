/*
 * Declares storage for СategoryItem records, looked up by index or by CategoryType value, with a
 * change event carrying ChangeTemplateArgs<СategoryItem>; it declares no delete.
 */
using System;
using System.Collections.Generic;
using EVBEBEX.Template.Arguments;
using EVBEBEX.Template.Enums;

namespace EVBEBEX.Template.Interfaces
{
    public interface IStorageСategoryType
    {
        event EventHandler<ChangeTemplateArgs<СategoryItem>> ChangeEventType;

        IEnumerable<СategoryItem> GetAll();

        СategoryItem Get(int index);

        СategoryItem Get(CategoryType category_type);

        СategoryItem Add(СategoryItem value);

        bool Edit(СategoryItem value);
    }
}
