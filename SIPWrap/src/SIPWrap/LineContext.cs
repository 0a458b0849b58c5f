/*
 * Holds the per-line state of a call: id, state, caller, sound, collected DTMF tones and a bag of
 * arbitrary keyed data. SetIncoming and SetDial move a line into the Incoming or Dial state with
 * its caller, and SetDial also merges in extra data. Reset returns the line to Free and drops
 * everything else, including a full clear of the DTMF buffer and its filter. IsCaller lets a line
 * be found by a destination string. The setters are internal, so outside code reads the state but
 * changes only the data bag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SIPWrap
{
    public class LineContext
    {
        private int id;
        private Dictionary<string, object> data;
        private LineStateType state;
        private DtmfBuffer dtmf;
        private CallerIdentifier caller;
        private SoundMetadata sound;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LineContext()
        {
            this.data = new Dictionary<string, object>();
            this.dtmf = new DtmfBuffer();
        }

        public int Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.id;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Returns the live dictionary typed as a sequence, so callers see later changes but can
        /// add or change entries only through SetData.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> Data
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.data;
            }
        }
        
        public LineStateType State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.state;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                this.state = value;
            }
        }

        public DtmfBuffer Dtmf
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.dtmf;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                this.dtmf = value;
            }
        }

        public CallerIdentifier Caller
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.caller;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                this.caller = value;
            }
        }

        public SoundMetadata Sound
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.sound;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                this.sound = value;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetData(string key, out object value)
        {
            return this.data.TryGetValue(key, out value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetData<T>(string key, out T value)
        {
            // A stored null fails the type test, so it reports false and default(T) just like a
            // missing key. No conversion is done: an int stored under "n" and read as long also
            // returns false.
            if(this.data.TryGetValue(key, out object stored) && stored is T t)
            {
                value = t;
                return true;
            }

            value = default(T);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetData(string key, object value)
        {
            // Adds or overwrites, so setting an existing key never throws.
            if (this.data.ContainsKey(key))
            {
                this.data[key] = value;
                return;
            }

            this.data.Add(key, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetIncoming(CallerIdentifier caller)
        {
            this.State = LineStateType.Incoming;
            this.Caller = caller;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetDial(CallerIdentifier caller, IDictionary<string, object> data = null)
        {
            this.State = LineStateType.Dial;
            this.Caller = caller;

            if (data != null)
            {
                // Keys already on the line that are not in data are kept, and matching keys take
                // the new value.
                foreach (var item in data)
                {
                    this.SetData(item.Key, item.Value);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Reset()
        {
            // The dictionary is cleared in place, so a sequence obtained earlier from Data stays
            // the same object and shows it empty.
            this.data.Clear();
            this.State = LineStateType.Free;
            this.Dtmf.Clear(true);
            this.Caller = null;
            this.Sound = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsCaller(string destination)
        {
            // Phone is compared case-insensitively using the invariant culture, and Value with
            // exact ordinal equality. The destination is used as given, so a raw "8-916-..."
            // string matches only through Value unless it is already in the normalised form held
            // in Phone.
            return this.Caller != null
                && (this.Caller.Phone.Equals(destination, StringComparison.InvariantCultureIgnoreCase)
                || this.Caller.Value.Equals(destination));
        }
    }
}
