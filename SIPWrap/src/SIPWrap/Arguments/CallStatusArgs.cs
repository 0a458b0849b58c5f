/*
 * Carries the line and destination for a call status event as an EventArgs payload. Only the
 * assembly can create it, and consumers can read either value but not reset it. Construction first
 * runs the shared runtime setup, then the per-instance helper, and only then stores the arguments.
 */
using System;
using System.Runtime.CompilerServices;
using SIPWrap.Enum;

namespace SIPWrap.Arguments
{
    public partial class CallStatusArgs : EventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal CallStatusArgs(LineInfo line, DestinationInfo destination)
        {
            // Runs first, so the shared setup is done before the helper call below touches this
            // instance.
            InitializeRuntime();
            Dt7VdOCQtliuhWE9F6U(this);
            Line = line;
            Destination = destination;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            mkdRdOyO0OMFHT0ChH.GZkgHpDInKpMOZ01My.sgUxlj0zQECw6();
        }

        private LineInfo _line;
        private DestinationInfo _destination;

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

        public DestinationInfo Destination
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _destination;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                _destination = value;
            }
        }
    }
}
