/*
 * Event payload for a tone received on a given line, holding the line and the tone as a string;
 * only the assembly builds it. Each constructor runs the shared runtime setup, defaults the tone
 * to an empty string and calls the instance helper. The two-argument form then stores the line and
 * the tone.
 */
using System;
using System.Runtime.CompilerServices;
using SIPWrap.Enum;

namespace SIPWrap.Arguments
{
    public partial class ToneReceiveArgs : EventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ToneReceiveArgs()
        {
            InitializeRuntime();
            _tone = string.Empty;
            YuGHSPCul743JExYAOp(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ToneReceiveArgs(LineInfo line, string tone)
        {
            InitializeRuntime();
            // Set before the helper call, so Tone reads as empty rather than null unless the
            // two-argument form later assigns a null tone.
            _tone = string.Empty;
            YuGHSPCul743JExYAOp(this);
            Line = line;
            Tone = tone;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            mkdRdOyO0OMFHT0ChH.GZkgHpDInKpMOZ01My.sgUxlj0zQECw6();
        }

        private LineInfo _line;
        private string _tone;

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

        public string Tone
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _tone;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                _tone = value;
            }
        }
    }
}
