/*
 * Declares storage for EventTypeItem records, looked up by index or by EventType value, with a
 * change event carrying ChangeTemplateArgs<EventTypeItem>; it declares no delete.
 */
using System;
using System.Collections.Generic;
using EVBEBEX.Template.Arguments;
using EVBEBEX.Template.Enums;

namespace EVBEBEX.Template.Interfaces
{
    public interface IStorageEventType
    {
        event EventHandler<ChangeTemplateArgs<EventTypeItem>> ChangeEventType;

        IEnumerable<EventTypeItem> GetAll();

        EventTypeItem Get(int index);

        EventTypeItem Get(EventType event_type);

        EventTypeItem Add(EventTypeItem value);

        bool Edit(EventTypeItem value);
    }
}
