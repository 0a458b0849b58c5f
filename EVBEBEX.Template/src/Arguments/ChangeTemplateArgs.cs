/*
 * Carries event data for a change: a ChangeType paired with a payload of any type T, both fixed by
 * the constructor.
 */
using EVBEBEX.Template.Enums;
using System;
using System.Runtime.CompilerServices;

namespace EVBEBEX.Template.Arguments {
    public class ChangeTemplateArgs<T>: EventArgs {
        private ChangeType changeType;
        private T data;
        /// <summary>
        /// The setters are private, so outside code can read Type and Data but only the constructor
        /// assigns them.
        /// </summary>
        public ChangeType Type { [MethodImpl(MethodImplOptions.NoInlining)] get { return changeType; } [MethodImpl(MethodImplOptions.NoInlining)] private set { changeType = value; } }
        public T Data { [MethodImpl(MethodImplOptions.NoInlining)] get { return data; } [MethodImpl(MethodImplOptions.NoInlining)] private set { data = value; } }
        public ChangeTemplateArgs(ChangeType type, T value) {
            Type = type;
            Data = value;
        }
    }
}
