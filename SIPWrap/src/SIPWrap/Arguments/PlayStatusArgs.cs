/*
 * Event payload that pairs a line with the sound file being played; both constructors are
 * internal, so only the assembly creates it. Each constructor runs the shared runtime setup and
 * then the instance helper before storing any property.
 */
using System;
using System.Runtime.CompilerServices;
using SIPWrap.Enum;

namespace SIPWrap.Arguments
{
    public partial class PlayStatusArgs : EventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal PlayStatusArgs() { InitializeRuntime(); aWlVRpCE7tajEhBHM92(this); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal PlayStatusArgs(LineInfo line, SoundFileInfo sound)
        {
            InitializeRuntime();
            aWlVRpCE7tajEhBHM92(this);
            // Stored after the helper call, so any value the helper left in these fields is
            // replaced.
            Line = line;
            Sound = sound;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            mkdRdOyO0OMFHT0ChH.GZkgHpDInKpMOZ01My.sgUxlj0zQECw6();
        }

        private LineInfo _line;
        private SoundFileInfo _sound;

        public LineInfo Line
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _line;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                _line = value;
            }
        }

        public SoundFileInfo Sound
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _sound;
            }
            // Unlike Line, this setter is public, so an event handler may replace Sound on the
            // shared args object.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _sound = value;
            }
        }
    }
}
