/*
 * Turns incoming byte messages into call-in notifications and raises them on background tasks.
 * ProcessMessage converts the bytes to text and splits it on a separator string fetched by index.
 * If the message is a single part equal to another looked-up string, it raises the event with a
 * default CallIn. Otherwise it builds a CallIn from the second part and raises it through a
 * CallInState that holds the call and its owner. Subscribers live in one delegate field, which the
 * event accessors update with lock-free compare-and-swap loops.
 */
#region Using Directives

using System;
using System.Threading;
using System.Threading.Tasks;
using CYSANIX.GSM;
using CYSANIX.GSM.Calls;
using Bootstrap;

using System.Runtime.CompilerServices;
using Telephony.Parsing;
using Localization;

#endregion

namespace CallInHandling
{
    partial class CallInProcessor
    {
        ///<summary>Deklaracija događaja sa CallInHandler (delegat)</summary>
        private CallInHandler callInReceived;
        
        ///<summary>Događaj se poziva kada je primljen dolazni poziv.</summary>
        public event CallInHandler CallInReceived
        {
// Each pass combines onto a snapshot and swaps it in only if the field still holds that snapshot.
// CompareExchange returns the value it found, so the loop repeats until no other thread changed
// the field in between.
[MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                CallInHandler current = callInReceived;
                CallInHandler previous;
                do
                {
                    previous = current;
                    // Delegate.Combine returns a new delegate and leaves previous unchanged, so a
                    // failed swap can simply retry from the fresh value.
                    CallInHandler combined = (CallInHandler)CombineDelegates(previous, value);
                    current = System.Threading.
                        Interlocked.CompareExchange<CallInHandler>(ref callInReceived, combined, previous);
                }
                while ((object)current != (object)previous);
            }

// Uses the same compare-and-swap loop as add. Delegate.Remove returns null once the last handler
// is gone, so raises see an empty field as null.
[MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                CallInHandler current = callInReceived;
                CallInHandler previous;
                do
                {
                    previous = current;
                    CallInHandler remaining = (CallInHandler)RemoveDelegate(previous, value);
                    current = System
                        .Threading.Interlocked.CompareExchange<CallInHandler>(ref callInReceived, remaining, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        ///<summary>Konstruktor</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CallInProcessor()
        {
            InitializeComponents();
            mWPcIZFmhShQ2dmXbCK(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessMessage(byte[] message)
        {
            // RemoveEmptyEntries drops blank pieces, so "A<sep><sep>B" yields ["A","B"], and
            // doubled or leading separators never shift the payload index.
            String[] parts = (String[])SplitString(BytesToText(message), new String[] { (String)LookupString(1428) }, StringSplitOptions.RemoveEmptyEntries);

            // Exactly one part that matches the looked-up marker means a call with no parsed data,
            // which is raised as a default CallIn.
            if (parts.Length == 1 && StringEquals(parts[0], (String)LookupString(2944)))
            {
                StartTask(GetTaskFactory(),
                    new Action(RaiseEmptyCallIn));
                return;
            }

            // Empty text, text made only of separators, or a single non-matching part is ignored
            // without raising anything.
            if (parts.Length <= 1) { return; }

            CallInState state = new CallInState();
            state.Owner = this;
            // Only parts[1] is used, and any later parts are ignored. It is passed through
            // ConvertArgument before CallIn.build.
            state.Call = (CallIn)BuildCallIn(ConvertArgument(parts[1]));

            // A null build result ends processing silently.
            if (state.Call == null) { return; }

            // The returned task is not kept, so ProcessMessage returns without waiting for
            // handlers.
            StartTask(GetTaskFactory(),
                new Action(state.RaiseForOwner));
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void RaiseEmptyCallIn()
        {
            // Reading the field once into a local means a concurrent remove cannot null it between
            // the check and the call.
            CallInHandler handler = callInReceived;

            if (handler == null) { return; }
            InvokeHandler(handler, this, new CallIn());
        }


        /// <summary>
        /// These helpers wrap framework calls behind Object-typed parameters, and callers cast the
        /// results back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object CombineDelegates(Object first, Object second)
        {
            return Delegate.Combine((Delegate)first, (Delegate)second);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object RemoveDelegate(Object source, Object value)
        {
            return Delegate.Remove((Delegate)source, (Delegate)value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeComponents()
        { RuntimeInitializer.PMUOY5RzuQDT0(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object BytesToText(Object data)
        {
            return CallerIdParser.ExtractCallerNumber(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object LookupString(int index)
        {
            // Supplies both the separator and the marker that ProcessMessage compares against.
            return AssemblyCryptoHelper.DecryptStringAt(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object SplitString(Object text, Object separators, StringSplitOptions options)
        {
            return ((String)text).Split(
                (String[])separators, options);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringEquals(Object text, Object other)
        {
            // String.Equals(string) is ordinal and case-sensitive, so the marker must match
            // exactly.
            return ((String)text).Equals(
                (String)other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object GetTaskFactory() { return Task.Factory; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object StartTask(Object factory, Object action)
        {
            // Queues the action and returns the started Task.
            return ((TaskFactory)factory).StartNew(
                (Action)action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object ConvertArgument(Object text)
        {
            return CallerIdParser.StripLeadingTag(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object BuildCallIn(Object text)
        {
            return CallIn.build((String)text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeHandler(Object handler, Object sender, Object call)
        {
            ((CallInHandler)handler).Invoke(sender, (CallIn)call);
        }
        private sealed partial class CallInState
        {
            /// <summary>
            /// Set by ProcessMessage before the task starts and read only by RaiseForOwner.
            /// </summary>
            public CallIn Call;

            public CallInProcessor Owner;


            [MethodImpl(MethodImplOptions.NoInlining)] public CallInState()
            {
                InitializeLibrary();
                IEYtdeRu8x7NdokvmZK(this);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RaiseForOwner()
            {
                // The owner's field is read when the task runs, so handlers added after
                // ProcessMessage returned but before the task starts are still called.
                CallInHandler
                    handler = Owner.callInReceived;
                if (handler == null) { return; }
                // The sender is the owning processor, not this state object.
                InvokeHandler(handler, Owner, Call);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InitializeLibrary() { RuntimeInitializer.PMUOY5RzuQDT0(); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InvokeHandler(Object handler, Object sender, Object call)
            {
                ((CallInHandler)handler).Invoke(sender, (CallIn)call);
            }
        }
    }
}
